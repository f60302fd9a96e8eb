using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using System.Reflection;
using System.Diagnostics;
using System.IO;
using UnityEngine;

/// <summary>
/// Static helpers. Every WriteByteFrom* method has a matching ReadByteTo* method, and data must be
/// read back in the same order and with the same types it was written.
/// </summary>
public static class Utility
{
	private const bool IsReverse = false;
	
	//パラメータ省略用にメソッド定義
	public static int getRandom(int min, int max)
	{
		// [min max)の範囲での乱数取得
		float value = UnityEngine.Random.Range((float)min, (float)max);

		// 取得した値をmin以上max未満に保証
		return Mathf.Clamp(Mathf.FloorToInt(value), min, max - 1);
	}

	public static float getRandom(float min, float max)
	{
		// [min max)の範囲での乱数取得
		return UnityEngine.Random.Range(min, max);
	}

	/// <summary>
	/// 配列をシャッフルする。
	/// </summary>
	public static void ShuffleArray<T>(List<T> array)
	{
		// The swap partner is always at a later index, so the element that ends up at index 0
		// always comes from elsewhere. The loop stops at Count - 1 because the last slot has no
		// later partner. Lists with zero or one element are left unchanged.
		for (int i = 0; i < array.Count - 1; ++i)
		{
			//スワップ相手は自分より後ろの要素から選ぶ。
			int swapIndex = getRandom(i + 1, array.Count);

			T work = array [i];
			array [i] = array [swapIndex];
			array [swapIndex] = work;
		}
	}

	/// <summary>
	/// Vector2をVector3に変換する。
	/// </summary>
	/// <returns>Vector3に変換された値</returns>
	public static Vector3 convertVector(Vector2 org)
	{
		// z is always 0 in the result.
		return new Vector3(org.x, org.y, 0);
	}

	/// <summary>
	/// Vector3をVector2に変換する。
	/// </summary>
	/// <returns>Vector2に変換された値</returns>
	public static Vector2 convertVector(Vector3 org)
	{
		// z is dropped.
		return new Vector2(org.x, org.y);
	}

	/// <summary>
	/// Vector3Xを設定したVector3を返す。
	/// </summary>
	/// <returns>The vector x.</returns>
	/// <param name="org">Org.</param>
	public static Vector3 setVectorX(this Vector3 org, float x)
	{
		// Vector3 is a struct, so org is a copy. The caller's vector is not changed; use the
		// returned value. The same holds for setVectorY and setVectorZ.
		org.x = x;
		return org;
	}

	/// <summary>
	/// Vector3Yを設定したVector3を返す。
	/// </summary>
	/// <returns>The vector y.</returns>
	/// <param name="org">Org.</param>
	public static Vector3 setVectorY(this Vector3 org, float y)
	{
		org.y = y;
		return org;
	}

	/// <summary>
	/// Vector3Zを設定したVector3を返す。
	/// </summary>
	/// <returns>The vector z.</returns>
	/// <param name="org">Org.</param>
	public static Vector3 setVectorZ(Vector3 org, float z)
	{
		org.z = z;
		return org;
	}
	
	/// <summary>
	/// 与えられたベクトルの角度を求める.
	/// </summary>
	/// <returns>角度</returns>
	/// <param name="v">対象ベクトル</param>
	public static float Angle(Vector2 v) 
	{
		// This normalizes the local copy only. A zero vector stays zero, and it ends up as -90
		// because the two sign candidates tie.
		v.Normalize();

		// cosから角度を求めた結果、-180～180度になっていない 0～-180度で逆になっている
		float cosAngle = Mathf.Acos(v.x) / Mathf.PI * 180;
		
		// Asinから角度を求めた結果
		float sinAngle = Mathf.Asin(v.y) / Mathf.PI * 180;
		
		// 符号を決める
		float degrees = Mathf.Abs(cosAngle - sinAngle) < Mathf.Abs(-cosAngle - sinAngle) ? cosAngle : -cosAngle;
		
		// The result is in degrees, counted from +x, with the sign taken from y. For example,
		// (1,0) gives 0, (0,1) gives 90 and (0,-1) gives -90.
		return degrees;
	}
	
	/// <summary>
	/// fromからtoのベクトルの角度を求める.
	/// </summary>
	/// <returns>角度</returns>
	/// <param name="from">開始ベクトル</param>
	/// <param name="to">終了ベクトル</param>
	public static float Angle(Vector2 from, Vector2 to)
	{
		// Each angle lies in -180..180, so the difference lies between -360 and 360. Only values
		// above 180 are folded: 350 becomes 10, while -350 is returned unchanged.
		float degrees = Angle(to) - Angle(from);
		
		//角度が180度を超えている場合は範囲を０から１８０に収める
		if (degrees > 180)
		{
			degrees = 360 - degrees;
		}
		
		return degrees;
	}

	/// <summary>
	/// GetColor
	/// </summary>
	/// <returns>The color.</returns>
	/// <param name="xValue">Value.</param>
	public static Color GetColor(uint xValue)
	{
		// The value is packed as 0xRRGGBBAA. For example, 0xFF000080 gives red 1, green 0, blue 0
		// and alpha 128/255, about 0.502.
		float r = (float)((xValue & 0xff000000) >> 24) / 0xff;
		float g = (float)((xValue & 0x00ff0000) >> 16) / 0xff;
		float b = (float)((xValue & 0x0000ff00) >> 8) / 0xff;
		float a = (float)((xValue & 0x000000ff) >> 0) / 0xff;

		return new Color(r, g, b, a);
	}

	/// <summary>
	/// クローン-Instantiate祭り回避用
	/// </summary>
	/// <returns>The instantiate.</returns>
	/// <param name="org">Org.</param>
	public static GameObject Instantiate(GameObject org)
	{
		// change cloned data
		GameObject cloneGameObject = GameObject.Instantiate (org) as GameObject;

		// The name is copied so the clone does not keep Unity's "(Clone)" suffix. The layer is
		// also applied to every child.
		cloneGameObject.name = org.name;
		cloneGameObject.layer = org.layer;
		NGUITools.SetChildLayer(cloneGameObject.transform, org.layer);
		// The parent must be set before the local values. Otherwise position, scale and rotation
		// would be relative to the old parent.
		cloneGameObject.transform.parent = org.transform.parent;
		cloneGameObject.transform.localPosition = org.transform.localPosition;
		cloneGameObject.transform.localScale = org.transform.localScale;
		cloneGameObject.transform.localEulerAngles = org.transform.localEulerAngles;

		return cloneGameObject;
	}

	/// <summary>
	/// オブジェクトのパス
	/// </summary>
	/// <returns>The path.</returns>
	/// <param name="trn">Trn.</param>
	public static string ObjectPath(Transform trn)
	{
		// Recursion climbs to the root, giving a path such as "Root/Panel/Button".
		string path = trn.name;
		if (trn.parent != null)
		{
			path = (ObjectPath(trn.parent) + "/" + path);
		}

		return path;
	}

	/**
	* StreamingAssetsベース
	* https://developer.android.com/samples/ApkExpansion/index.html?hl=ja
	 */
	public static string getStreamingAssetPath()
	{
		StringBuilder sb = new StringBuilder ();
		// This is a jar URL into the APK's assets folder, not a file path. File and Directory APIs
		// cannot open it.
		sb.Append("jar:file://" + Application.dataPath + "/!/assets");
		return sb.ToString();
	}

	/// <summary>
	/// /storage/emulated/0/Android/data/パッケージ名/files
	/// </summary>
	/// <returns>The persistent data path.</returns>
	public static string getPersistentDataPath()
	{
		return Application.persistentDataPath;
	}

	/// <summary>
	/// /data/user/0/パッケージ名/files/filename
	/// </summary>
	/// <returns>The save path.</returns>
	/// <param name="filename">Filename.</param>
	public static string getSavePath(string filename)
	{
		string basePath = getPersistentDataPath ();
		string env = BuildConst.env_path;
		// env_path is joined with no separator added here, so env_path and filename must carry
		// their own slashes. Only the two directory levels below are created; folders inside
		// filename are not.
		string path = basePath + "/jrvs" + env + filename;

		if (!Directory.Exists(basePath + "/jrvs"))
		{
			Directory.CreateDirectory (basePath + "/jrvs");
		}

		if (!Directory.Exists(basePath + "/jrvs" + env))
		{
			Directory.CreateDirectory (basePath + "/jrvs" + env);
		}

		return path;
	}

	/// <summary>
	/// /storage/emulated/0/Android/data/パッケージ名/cache
	/// </summary>
	/// <returns>The cached path.</returns>
	public static string getCachedPath()
	{
		StringBuilder sb = new StringBuilder ();
		sb.Append("file://" + Application.temporaryCachePath);
		return sb.ToString();
	}

	/// <summary>
	/// Wites the byte from bool.
	/// </summary>
	/// <param name="data">Data.</param>
	/// <param name="v">V.</param>
	public static void WriteByteFromBool(List<byte> data, bool v)
	{
		// BitConverter writes in the device's byte order. A bool takes 1 byte, a short 2, an int
		// and a float 4, and a long 8. The Read methods use the same sizes.
		byte[] vData = System.BitConverter.GetBytes(v);
		data.AddRange(vData);
	}

	/// <summary>
	/// Wites the byte from byte.
	/// </summary>
	/// <param name="data">Data.</param>
	/// <param name="v">V.</param>
	public static void WriteByteFromByte(List<byte> data, byte v)
	{
		data.Add(v);
	}

	/// <summary>
	/// Wites the byte from short.
	/// </summary>
	/// <param name="data">Data.</param>
	/// <param name="v">V.</param>
	public static void WriteByteFromShort(List<byte> data, short v)
	{
		byte[] vData = System.BitConverter.GetBytes(v);
		data.AddRange(vData);
	}

	/// <summary>
	/// Wites the byte from int.
	/// </summary>
	/// <param name="data">Data.</param>
	/// <param name="v">V.</param>
	public static void WriteByteFromInt(List<byte> data, int v)
	{
		byte[] vData = System.BitConverter.GetBytes(v);
		data.AddRange(vData);
	}

	/// <summary>
	/// Wites the byte from long.
	/// </summary>
	/// <param name="data">Data.</param>
	/// <param name="v">V.</param>
	public static void WriteByteFromLong(List<byte> data, long v)
	{
		byte[] vData = System.BitConverter.GetBytes(v);
		data.AddRange(vData);
	}

	/// <summary>
	/// Wites the byte from float.
	/// </summary>
	/// <param name="data">Data.</param>
	/// <param name="v">V.</param>
	public static void WriteByteFromFloat(List<byte> data, float v)
	{
		byte[] vData = System.BitConverter.GetBytes(v);
		data.AddRange(vData);
	}

	/// <summary>
	/// Wites the byte from string.
	/// </summary>
	/// <param name="data">Data.</param>
	/// <param name="v">V.</param>
	public static void WriteByteFromString(List<byte> data, string v)
	{
		// null and "" are both written as length 0, so reading them back gives "", never null.
		if (string.IsNullOrEmpty(v))
		{
			// データサイズのみ0で送る
			WriteByteFromInt(data, 0);
		}
		else
		{
			// The length prefix counts UTF-8 bytes, not characters. For example, "あ" is stored as
			// 3 bytes after the prefix.
			byte[] vData = System.Text.Encoding.UTF8.GetBytes(v);

			// サイズ送信
			WriteByteFromInt(data, vData.Length);

			// データ送信
			data.AddRange(vData);
		}
	}

	/// <summary>
	/// byteをboolに変換
	/// </summary>
	/// <returns><c>true</c>, if byte to bool was read, <c>false</c> otherwise.</returns>
	/// <param name="data">Data.</param>
	/// <param name="offset">Offset.</param>
	public static bool ReadByteToBool(List<byte> data, ref int offset)
	{
		// Each Read method advances offset by the bytes it consumed. If too few bytes remain,
		// GetRange throws and offset is left unchanged.
		byte[] byteData = data.GetRange(offset, 1).ToArray();
		offset += 1;
		// Any nonzero byte reads back as true.
		return System.BitConverter.ToBoolean(byteData, 0);
	}

	/// <summary>
	/// byteをbyteに変換 useless
	/// </summary>
	/// <returns>The byte to byte.</returns>
	/// <param name="data">Data.</param>
	/// <param name="offset">Offset.</param>
	public static byte ReadByteToByte(List<byte> data, ref int offset)
	{
		byte ret = data[offset];
		offset += 1;
		return ret;
	}

	/// <summary>
	/// byteをshortに変換
	/// </summary>
	/// <returns>The byte to short.</returns>
	/// <param name="data">Data.</param>
	/// <param name="offset">Offset.</param>
	public static short ReadByteToShort(List<byte> data, ref int offset)
	{
		byte[] byteData = data.GetRange(offset, 2).ToArray();
		offset += 2;
		return System.BitConverter.ToInt16(byteData, 0);
	}

	/// <summary>
	/// byteをintに変換
	/// </summary>
	/// <returns>The byte to int.</returns>
	/// <param name="data">Data.</param>
	/// <param name="offset">Offset.</param>
	public static int ReadByteToInt(List<byte> data, ref int offset)
	{
		byte[] byteData = data.GetRange(offset, 4).ToArray();
		offset += 4;
		return System.BitConverter.ToInt32(byteData, 0);
	}

	/// <summary>
	/// byteをlongに変換
	/// </summary>
	/// <returns>The byte to long.</returns>
	/// <param name="data">Data.</param>
	/// <param name="offset">Offset.</param>
	public static long ReadByteToLong(List<byte> data, ref int offset)
	{
		byte[] byteData = data.GetRange(offset, 8).ToArray();
		offset += 8;
		return System.BitConverter.ToInt64(byteData, 0);
	}

	/// <summary>
	/// byteをfloatに変換
	/// </summary>
	/// <returns>The byte to float.</returns>
	/// <param name="data">Data.</param>
	/// <param name="offset">Offset.</param>
	public static float ReadByteToFloat(List<byte> data, ref int offset)
	{
		byte[] byteData = data.GetRange(offset, 4).ToArray();
		offset += 4;
		return System.BitConverter.ToSingle(byteData, 0);
	}

	/// <summary>
	/// byteをstringに変換
	/// </summary>
	/// <returns>The byte to string.</returns>
	/// <param name="data">Data.</param>
	/// <param name="offset">Offset.</param>
	public static string ReadByteToString(List<byte> data, ref int offset)
	{
		// This reads the 4-byte length written by WriteByteFromString and then that many bytes. A
		// negative length makes GetRange throw.
		int readLength = ReadByteToInt(data, ref offset);
		return ReadByteToString(data, readLength, ref offset);
	}

	/// <summary>
	/// byteをstringに変換
	/// </summary>
	/// <returns>The byte to string.</returns>
	/// <param name="data">Data.</param>
	/// <param name="length">文字列長（バイト数）</param>
	/// <param name="offset">Offset.</param>
	public static string ReadByteToString(List<byte> data, int length, ref int offset)
	{
		byte[] byteData = data.GetRange(offset, length).ToArray();
		offset += length;
		return System.Text.Encoding.UTF8.GetString(byteData);
	}

	/// <summary>
	/// byteをbyte配列に変換
	/// </summary>
	/// <returns>The bytetobytes.</returns>
	/// <param name="data">Data.</param>
	/// <param name="length">バイト配列長（バイト数）</param>
	/// <param name="offset">Offset.</param>
	public static byte[] ReadBytetoBytes(List<byte> data, int length, ref int offset)
	{
		byte[] byteData = data.GetRange(offset, length).ToArray();
		offset += length;
		return byteData;
	}

	/// <summary>
	/// 文字列を整数のカンマ区切りの文字列から配列に変換
	/// </summary>
	/// <returns>The array.</returns>
	/// <param name="inputAry">入力文字列</param>
	/// <param name="separator">区切り文字</param>
	/// <typeparam name="T">int, long, floatなど</typeparam>
	public static T[] ConvertArray<T>(string inputAry, string separator)
	{
		//型情報とコンバーターを取得
		TypeConverter converter = TypeDescriptor.GetConverter(typeof(T));
		T[] returnAry = null;
		// Split receives the separator as a char array, so each character splits on its own: ", "
		// splits on both ',' and ' '. A null input throws here.
		if (inputAry.Contains(separator))
		{
			string[] strAry = inputAry.Split(separator.ToCharArray());
			returnAry = new T[strAry.Length];

			for (int i = 0; i < strAry.Length; i++)
			{
				//convert
				returnAry[i] = (T)converter.ConvertFromString(strAry[i]);
			}
		}
		else
		{
			// When no separator is present, the whole string becomes a single element.
			returnAry = new T[1];
			returnAry[0] = (T)converter.ConvertFromString(inputAry);
		}

		return returnAry;
	}

	/// <summary>
	/// 文字列をUnicodeに変換
	/// </summary>
	/// <param name="org">元文字列</param>
	/// <returns>The unicode escape string.</returns>
	public static string getUnicodeEscapeString(string org)
	{
		var bs = Encoding.BigEndianUnicode.GetBytes(org);
		string unicode = string.Empty;
		for (int i = 0; i < bs.Length / 2; i++)
		{
			unicode += "\\u" + Convert.ToString(bs[i * 2], 16) + Convert.ToString(bs[(i * 2) + 1], 16);
		}

		return unicode;
	}

	/// <summary>
	/// 指定の桁数になるように半角スペースを左に付ける
	/// </summary>
	/// <returns>The space number string.</returns>
	/// <param name="number">元文字列</param>
	/// <param name="keta">桁数</param>
	public static string getSpaceNumberString(int number, int keta)
	{
		string str = number.ToString();
		// This pads on the left until the length reaches keta; longer strings are returned as they
		// are. The minus sign counts toward the length. For example, (42, 5) gives "   42".
		for (; str.Length < keta; str = " " + str)
		{
		}

		return str;
	}

	/// <summary>
	/// カンマ付きのString型に変換
	/// </summary>
	/// <returns>The comma number string.</returns>
	/// <param name="number">Number.</param>
	public static string setCommaNumberString(int number)
	{
		// The group separator follows the current culture. For example, 1234567 gives "1,234,567"
		// under en or ja, and 0 gives "0".
		return number.ToString("#,0");
	}

	/// <summary>
	/// 大文字に見せるための随分違法な文字列変換
	/// </summary>
	/// <returns>The upper.</returns>
	/// <param name="org">Org.</param>
	public static string convertUpper(string org)
	{
		return org.ToUpper();
	}

	/// <summary>
	/// 小文字に見せるための随分違法な文字列変換
	/// </summary>
	/// <returns>The lower.</returns>
	/// <param name="org">Org.</param>
	public static string convertLower(string org)
	{
		return org.ToLower();
	}

	/// <summary>
	/// フレンドコードを見た目揃える処理
	/// </summary>
	/// <returns>The friend code.</returns>
	/// <param name="code">Code.</param>
	public static string convertFriendCode(string code)
	{
		if (string.IsNullOrEmpty(code))
		{
			return string.Empty;
		}

		// Codes of 6 characters or fewer are returned unchanged. The space at 6 goes in first so
		// that index 3 still points into the original text. For example, "123456789" becomes "123
		// 456 789".
		if (code.Length > 6)
		{
			// 後ろからスペースを差す処理にしないと
			code = code.Insert(6, " ");
			code = code.Insert(3, " ");
		}

		return code;
	}

	/// <summary>
	/// 配列内の各要素をString型で
	/// 区切り文字で連結した文字列を返す。
	/// </summary>
	/// <returns>
	/// 配列内の各要素を連結した文字列
	/// </returns>
	/// <param name="array">Array.</param>
	/// <param name="separator">Separator.</param>
	public static string convertArrayToString<T>(T[] array, string separator)
	{
		return convertArrayToString<T>(new List<T>(array), separator);
	}

	/// <summary>
	/// List内の各要素をString型で
	/// 区切り文字で連結した文字列を返す。
	/// </summary>
	/// <returns>
	/// List内の各要素を連結した文字列
	/// </returns>
	/// <param name="array">Array.</param>
	/// <param name="separator">Separator.</param>
	public static string convertArrayToString<T>(List<T> array, string separator)
	{
		// A null element throws when ToString is called on it.
		return string.Join (separator, array.ConvertAll<string> (i => i.ToString ()).ToArray ());
	}

	/// <summary>
	/// 絵文字が含まれているかチェック。
	/// AssetBundleのerror対応で未使用
	/// </summary>
	/// <returns><c>true</c>, if use emoji was ised, <c>false</c> otherwise.</returns>
	/// <param name="input">Input.</param>
	public static bool isUseEmoji(string input)
	{
		// Always returns false, whatever the input.
		return false;
	}

	/// <summary>
	/// 文字列ビルダの最後の改行を削除
	/// </summary>
	/// <returns>The string builder last return code.</returns>
	/// <param name="sb">Sb.</param>
	public static string trimStringBuilderLastReturnCode(StringBuilder sb)
	{
		// All trailing CR and LF characters are removed, not just one. For example, "a\r\n\r\n"
		// becomes "a".
		return sb.ToString().TrimEnd(new char[] {'\r', '\n'});
	}

	/// <summary>
	/// パーティクルの色を変更（遺物。現在は何もしない）
	/// </summary>
	/// <param name="ps">Ps.</param>
	/// <param name="color">Color.</param>
	public static void SetParticleStartColor(ParticleSystem ps, Color color)
	{
	}

	/// <summary>
	/// 日時文字列を月日と時刻の文字列に整形する。
	/// </summary>
	/// <param name="datetime">Datetime.</param>
	public static string parseDate(string datetime)
	{
		// DateTime.Parse uses the current culture. It throws on null or on text it cannot parse.
		return DateTime.Parse(datetime).ToString("MM/dd HH:mm");
	}

	/// <summary>
	/// 年付きの日時をパース
	/// </summary>
	/// <returns>The year date.</returns>
	/// <param name="datetime">Datetime.</param>
	public static string parseYearDate(string datetime)
	{
		return DateTime.Parse(datetime).ToString("yyyy/MM/dd HH:mm");
	}

	/// <summary>
	/// 秒数から03:33:33のような文字列に整形する。
	/// </summary>
	/// <returns>The time.</returns>
	/// <param name="time">Time.</param>
	public static string parseTime(float time)
	{
		// The fraction of a second is truncated. For example, 3725.9 gives "1:02:05". Hours are
		// capped at 99 while minutes and seconds keep their real values: 400000 gives "99:06:40".
		int s = (int)time % 60;
		int m = (int)(time / 60) % 60;
		int h = (int)time / 60 / 60;
		if (h > 99) { h = 99; }

		return h.ToString("d1") + ":" +
		m.ToString("d2") + ":" +
		s.ToString("d2");
	}

	/// <summary>
	/// 秒数から03:33のような文字列に整形する。
	/// </summary>
	/// <returns>The t time ms.</returns>
	/// <param name="time">Time.</param>
	public static string parseTimeMS(float time)
	{
		// Minutes are not wrapped into hours. For example, 3725 gives "62:05".
		int s = (int)time % 60;
		int m = (int)time / 60;

		return m + ":" + s.ToString("d2");
	}

	/// <summary>
	/// ミリ秒を03:33:33.333のような時間に整形する。
	/// </summary>
	/// <returns>The time se M se.</returns>
	/// <param name="time">Time.</param>
	/// <param name="round">Round.</param>
	public static string parseTimeSeMSe(float time, int round)
	{
		// time is in seconds, and round is the number of units per second. For example, 12.3456
		// with round 1000 gives 12346, shown as "12.346". The fraction is always padded to three
		// digits.
		int disttime = Mathf.RoundToInt(time * round);
		return parseTimeSeMSe(disttime, round);
	}

	/// <summary>
	/// ミリ秒を03:33:33.333のような時間に整形する。
	/// </summary>
	/// <returns>The time se M se.</returns>
	/// <param name="time">Time.</param>
	/// <param name="round">Round.</param>
	public static string parseTimeSeMSe(int time, int round)
	{
		int s = time % round;
		return (time / round) + "." + s.ToString("d3");
	}

	/// <summary>
	/// ミリ秒を03:33.333のような時間に整形する。
	/// </summary>
	/// <returns>The time mi se M se.</returns>
	/// <param name="time">Time.</param>
	/// <param name="round">Round.</param>
	public static string parseTimeMiSeMSe(float time, int round)
	{
		int disttime = Mathf.RoundToInt(time * round);
		return parseTimeMiSeMSe(disttime, round);
	}

	/// <summary>
	/// ミリ秒を03:33.333のような時間に整形する。
	/// </summary>
	/// <returns>The time mi se M se.</returns>
	/// <param name="time">Time.</param>
	/// <param name="round">Round.</param>
	public static string parseTimeMiSeMSe(int time, int round)
	{
		// For example, 75123 with round 1000 gives "1:15.123".
		int s = time % round;
		int m = time / round;

		return m / 60 + ":" +
		(m % 60).ToString("d2") + "." +
		s.ToString("d3");
	}

	/// <summary>
	/// ミリ秒を03:33.333のような文字列にして返す。
	/// </summary>
	/// <returns>The time mi se M se.</returns>
	/// <param name="disttime">Time.</param>
	/// <param name="round">Round.</param>
	public static string distTimeMiSeMSe(int disttime, int round)
	{
		// The minutes part is left out when it is 0. For example, 5123 gives "5.123" and 65123
		// gives "1:05.123".
		int miliSeconds = disttime % round;
		int seconds = (disttime / round) % 60;
		int minutes = (disttime / round) / 60;

		StringBuilder sb = new StringBuilder();
		if (minutes > 0)
		{
			sb.Append(minutes);
			sb.Append(":");
			sb.Append(seconds.ToString("d2"));
		}
		else
		{
			sb.Append(seconds);
		}
		sb.Append(".");
		sb.Append(miliSeconds.ToString("d3"));

		return sb.ToString();
	}

	/// <summary>
	/// 現在日時取得
	/// </summary>
	/// <returns>The now.</returns>
	public static DateTime getNow()
	{
		return DateTime.Now;
	}

	/// <summary>
	/// ミリ秒取得
	/// </summary>
	/// <returns>The mill seconds.</returns>
	public static long getMillSeconds()
	{
		// Ticks count 100 ns steps of local time since 0001-01-01, not since the Unix epoch. The
		// value jumps when the device clock or time zone changes.
		return (getNow().Ticks / TimeSpan.TicksPerMillisecond);
	}

	/// <summary>
	/// 秒取得
	/// </summary>
	/// <returns>The seconds.</returns>
	public static long getSeconds()
	{
		// This equals Ticks / TicksPerSecond, with the same base as getMillSeconds.
		return (getNow().Ticks / TimeSpan.TicksPerMillisecond / 1000L);
	}

	/// <summary>
	/// 日付が変わっているかどうか
	/// </summary>
	/// <returns><c>true</c>, if change date was ised, <c>false</c> otherwise.</returns>
	/// <param name="baseDate">Base date.</param>
	/// <param name="borderHour">Border hour.</param>
	public static bool isChangeDate(DateTime baseDate, int borderHour)
	{
		return isChangeDate(baseDate, getNow(), borderHour);
	}

	/// <summary>
	/// 日付変更しちゃってるか比較する
	/// </summary>
	/// <returns><c>true</c>, if change date was ised, <c>false</c> otherwise.</returns>
	/// <param name="baseDate">最初のデート.</param>
	/// <param name="compareDate">比較デート.</param>
	/// <param name="borderHour">何時から日付が変わったことにするか.JST基準</param>
	public static bool isChangeDate(DateTime baseDate, DateTime compareDate, int borderHour)
	{
		// With border 0, only the dates are compared.
		if (borderHour == 0)
		{
			return baseDate.Date != compareDate.Date;
		}

		// 0<n<24の時間の場合

		// 基準時間がborder時間より前
		if (baseDate.Hour < borderHour)
		{
			// When baseDate is before the border hour, the border of its own day is the next one.
			// For example, with border 4, base 02:00 and compare 05:00 on the same day, the result
			// is true, and so is compare 03:00 on any later day.
			return compareDate.Hour >= borderHour || compareDate.Date > baseDate.Date;
		}

		// 差分が存在する、且つ比較対象がborder時間を超えている
		return ((baseDate.Day != compareDate.Day) && (compareDate.Hour >= borderHour)) || (compareDate.Date - baseDate.Date).Days > 1;
	}

	/// <summary>
	/// 開始と終了の中にいっちゃってるかどうか
	/// </summary>
	/// <returns><c>true</c>, if term was ised, <c>false</c> otherwise.</returns>
	/// <param name="start">Start.</param>
	/// <param name="end">End.</param>
	public static bool inTerm(string start, string end)
	{
		return inTerm(start, end, getNow());
	}

	/// <summary>
	/// 開始と終了の中にいっちゃってるかどうか
	/// </summary>
	/// <returns><c>true</c>, if term was ised, <c>false</c> otherwise.</returns>
	/// <param name="start">Start.</param>
	/// <param name="end">End.</param>
	/// <param name="current">Current.</param>
	public static bool inTerm(string start, string end, DateTime current)
	{
		// nullは、最小または最大日付で補正
		DateTime startDate = emptyDateString(start) ? DateTime.MinValue : DateTime.Parse(start);
		DateTime endDate = emptyDateString(end) ? DateTime.MaxValue : DateTime.Parse(end);

		// An empty or zero date means an open end. Both ends are inclusive, so current equal to
		// start or end counts as in term.
		return inTerm(startDate, endDate, current);
	}

	/// <summary>
	/// 開始と終了の中にいっちゃってるかどうか
	/// </summary>
	/// <returns><c>true</c>, if term was ised, <c>false</c> otherwise.</returns>
	/// <param name="start">Start.</param>
	/// <param name="end">End.</param>
	public static bool inTerm(DateTime start, DateTime end)
	{
		return inTerm(start, end, getNow());
	}

	/// <summary>
	/// 開始と終了の中にいっちゃってるかどうか
	/// </summary>
	/// <returns><c>true</c>, if term was ised, <c>false</c> otherwise.</returns>
	/// <param name="start">Start.</param>
	/// <param name="end">End.</param>
	/// <param name="current">Current.</param>
	public static bool inTerm(DateTime start, DateTime end, DateTime current)
	{
		// 比較対象より開始日が未来ならfalseを返してくる
		if (start.CompareTo(current) > 0) { return false; }

		// 比較対象より終了日が過去ならfalseを返してくる
		if (end.CompareTo(current) < 0) { return false; }

		// ここまで来たらtrue
		return true;
	}

	/// <summary>
	/// 終了日時ルールを満たしているかチェックする
	/// </summary>
	/// <returns><c>true</c>, if term was beforeed, <c>false</c> otherwise.</returns>
	/// <param name="end">End.</param>
	public static bool beforeTerm(string end)
	{
		return beforeTerm(end, getNow());
	}

	/// <summary>
	/// 終了日時ルールを満たしているかチェックする
	/// </summary>
	/// <returns><c>true</c>, if term was beforeed, <c>false</c> otherwise.</returns>
	/// <param name="end">End.</param>
	/// <param name="current">Current.</param>
	public static bool beforeTerm(string end, DateTime current)
	{
		// nullは、最大日付で補正
		DateTime endDate = emptyDateString(end) ? DateTime.MaxValue : DateTime.Parse(end);

		// An empty end becomes MaxValue, so the result is always true.
		return beforeTerm(endDate, current);
	}

	/// <summary>
	/// 終了日時ルールを満たしているかチェックする
	/// </summary>
	/// <returns><c>true</c>, if term was beforeed, <c>false</c> otherwise.</returns>
	/// <param name="end">End.</param>
	public static bool beforeTerm(DateTime end)
	{
		return beforeTerm(end, getNow());
	}

	/// <summary>
	/// 終了日時ルールを満たしているかチェックする
	/// </summary>
	/// <returns><c>true</c>, if term was beforeed, <c>false</c> otherwise.</returns>
	/// <param name="end">End.</param>
	/// <param name="current">Current.</param>
	public static bool beforeTerm(DateTime end, DateTime current)
	{
		// 比較対象より終了日が過去ならfalseを返してくる
		if (end.CompareTo(current) < 0) { return false; }

		// ここまで来たらtrue
		return true;
	}

	/// <summary>
	/// 指定した時間以降がどうかチェック
	/// </summary>
	/// <returns><c>true</c>, if time was aftered, <c>false</c> otherwise.</returns>
	/// <param name="baseTime">Base time.</param>
	/// <param name="addHour">Add hour.</param>
	public static bool afterTime(string baseTime, int addHour)
	{
		return afterTime(DateTime.Parse(baseTime), addHour, getNow());
	}

	/// <summary>
	/// 指定した時間以降がどうかチェック
	/// </summary>
	/// <returns><c>true</c>, if time was aftered, <c>false</c> otherwise.</returns>
	/// <param name="baseTime">Base time.</param>
	/// <param name="addHour">Add hour.</param>
	/// <param name="current">Current.</param>
	public static bool afterTime(string baseTime, int addHour, DateTime current)
	{
		if (emptyDateString(baseTime))
		{
			// An empty base time counts as already passed.
			return true;
		}

		return afterTime(DateTime.Parse(baseTime), addHour, current);
	}

	/// <summary>
	/// 指定した時間以降がどうかチェック
	/// </summary>
	/// <returns><c>true</c>, if time was aftered, <c>false</c> otherwise.</returns>
	/// <param name="baseTime">Base time.</param>
	/// <param name="addHour">Add hour.</param>
	public static bool afterTime(DateTime baseTime, int addHour, DateTime current)
	{
		// The comparison is strict: exactly baseTime + addHour gives false. For example, base
		// 10:00 with addHour 2 is true from just after 12:00.
		long diffTicks = (current - baseTime.AddHours(addHour)).Ticks;
		return diffTicks > 0;
	}

	/// <summary>
	/// 入力文字列が空か0000-00-00 00:00:00かどうかチェック
	/// </summary>
	/// <returns><c>true</c>, if date string was emptyed, <c>false</c> otherwise.</returns>
	/// <param name="target">Target.</param>
	public static bool emptyDateString(string target)
	{
		// nullまたは空文字は相当
		if (string.IsNullOrEmpty(target))
		{
			return true;
		}

		// 0000-00-00 00:00:00も相当
		if ("0000-00-00 00:00:00".CompareTo(target) == 0)
		{
			// Only this exact text counts as empty. "0000-00-00" on its own does not.
			return true;
		}

		// 他は非相当
		return false;
	}

	/// <summary>
	/// デバイス名取得
	/// </summary>
	/// <returns>The device name.</returns>
	public static string getDeviceName()
	{
		return getDeviceName(0);
	}

	/// <summary>
	/// デバイス名取得
	/// </summary>
	/// <returns>The device name.</returns>
	/// <param name="length">Length.</param>
	public static string getDeviceName(int length)
	{
		return getDeviceName(SystemInfo.deviceModel, length);
	}

	/// <summary>
	/// デバイス名取得
	/// </summary>
	/// <returns>The device name.</returns>
	/// <param name="device">Device.</param>
	public static string getDeviceName(string device)
	{
		return getDeviceName(device, 0);
	}

	/// <summary>
	/// デバイス名取得
	/// </summary>
	/// <returns>The device name.</returns>
	/// <param name="deviceName">Device name.</param>
	/// <param name="limit">Limit.</param>
	public static string getDeviceName(string deviceName, int limit)
	{
		// '<', '>' and spaces are removed before truncating, so the limit applies to the cleaned
		// name. For example, "ab c<d>" becomes "abcd". A null deviceName throws.
		if (deviceName.Contains("<"))
		{
			deviceName = deviceName.Replace("<", string.Empty);
		}

		if (deviceName.Contains(">"))
		{
			deviceName = deviceName.Replace(">", string.Empty);
		}

		if (deviceName.Contains(" "))
		{
			deviceName = deviceName.Replace(" ", string.Empty);
		}

		// A limit of 0 or below means no limit. Truncation counts UTF-16 chars.
		if ((limit > 0) && (deviceName.Length > limit))
		{
			deviceName = deviceName.Substring(0, limit);
		}

		return deviceName;
	}

	/// <summary>
	/// ユーザー名ステータスに応じて端末名を返す
	/// </summary>
	/// <returns>The view name.</returns>
	/// <param name="userName">User name.</param>
	/// <param name="deviceName">Device name.</param>
	/// <param name="nameStatus">Name status.</param>
	public static string getViewName(string userName, string deviceName, GameConst.NAME_STATUS nameStatus)
	{
		// On NG status, the device name cut to 6 chars is shown instead of userName.
		if (GameConst.NAME_STATUS.NG == nameStatus)
		{
			// 名前NG時は6文字制限した端末名に変更
			return getDeviceName(deviceName, 6);
		}

		return userName;
	}

	/// <summary>
	/// 2次関数で最大値から最小値に移行するような移動距離を求める。
	/// </summary>
	/// <returns>The quad digree in time.</returns>
	/// <param name="lt">左端の時間</param>
	/// <param name="rt">右端の時間</param>
	/// <param name="bt">最も値が小さくなる時間</param>
	/// <param name="minDigree">最小の値</param>
	/// <param name="totalDigree">最大と最小の差</param>
	public static float getQuadDigreeInTime(float lt, float rt, float bt, float minDigree, float totalDigree)
	{
		// The result is the integral from lt to rt of a(t-bt)^2 + minDigree. a is chosen so that
		// the integral over 0..1 equals totalDigree. The denominator is at least 0.25, reached at
		// bt = 0.5, so it is never zero. For example, bt 0.5, total 10 and min 1 give a = 108, and
		// the integral from 0 to 1 is 36 - 54 + 28 = 10.
		float coefA = (totalDigree - minDigree) * 3f / (3.0f * bt * bt - 3.0f * bt + 1.0f); //a
		return coefA / 3f * (rt * rt * rt - lt * lt * lt) - coefA * bt * (rt * rt - lt * lt) + (coefA * bt * bt + minDigree) * (rt - lt);
	}

	/// <summary>
	/// 減衰正弦波を計算する
	/// </summary>
	/// <returns>The depress sin.</returns>
	/// <param name="numShake">横跳びの回数</param>
	/// <param name="maxAmplitude">最大振幅</param>
	/// <param name="depressPower">減衰率</param>
	/// <param name="totalTime">処理時間</param>
	/// <param name="pastTime">経過時間</param>
	public static float getDepressSin(int numShake, float maxAmplitude, float depressPower, float totalTime, float pastTime)
	{
		return getDepressSin(numShake, maxAmplitude, depressPower, 1.0f, totalTime, pastTime);
	}

	/// <summary>
	/// 減衰正弦波を計算する
	/// </summary>
	/// <returns>The depress sin.</returns>
	/// <param name="numShake">Number shake.</param>
	/// <param name="maxAmplitude">Max amplitude.</param>
	/// <param name="depressPower">Depress power.</param>
	/// <param name="depressPowerHalf">Depress power half.</param>
	/// <param name="totalTime">Total time.</param>
	/// <param name="pastTime">Past time.</param>
	public static float getDepressSin(int numShake, float maxAmplitude, float depressPower, float depressPowerHalf, float totalTime, float pastTime)
	{
		// One full sine cycle lasts totalTime / numShake, and the second variable holds half of
		// that. With numShake 0 the cycle becomes infinite and the result is 0.
		float timeForHalfPeriod = totalTime / numShake;
		float timeForFullPeriod = timeForHalfPeriod / 2.0f;

		int numFullCompletedInPast = (int)(pastTime / timeForHalfPeriod);
		// After n whole cycles this is n in the first half of a cycle and n+1 in the second. For
		// example, with a cycle of 0.5, t = 0.6 gives n = 1 and half = 1, while t = 0.8 gives half
		// = 2.
		int numHalfCompletedInPast = (int)(pastTime / timeForFullPeriod) - numFullCompletedInPast;

		float amplitudeAdjusted = maxAmplitude 
			* Mathf.Pow(depressPower, numFullCompletedInPast) 
			* Mathf.Pow(depressPowerHalf, numHalfCompletedInPast);

		float diffTime = pastTime - (timeForHalfPeriod * numFullCompletedInPast);

		return amplitudeAdjusted * Mathf.Sin(2.0f * Mathf.PI * (diffTime / timeForHalfPeriod));
	}

	/// <summary>
	/// 呼び出しメソッドを表示
	/// </summary>
	/// <returns>The calling method name.</returns>
	public static string GetCallingMethodName()
	{
		System.Diagnostics.StackFrame[] frames = new System.Diagnostics.StackTrace().GetFrames();
		StringBuilder sb = new StringBuilder();

		// The loop starts at 1 to skip this method's own frame. Frames whose type name contains
		// "UnityEngine" are left out.
		for (int i = 1; i < frames.Length; i++)
		{
			if (frames [i].GetMethod ().DeclaringType.FullName.Contains ("UnityEngine")) {
				continue;
			}

			sb.Append ("    ");
			sb.Append (frames [i].GetMethod ().DeclaringType.FullName);
			sb.Append (" - ");
			sb.AppendLine (frames [i].GetMethod ().Name);
		}

		return sb.ToString ();
	}

	private static string convertToString<T>(T i)
	{
		return i.ToString ();
	}
}
