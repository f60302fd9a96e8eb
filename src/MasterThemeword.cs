/*
 * Holds theme words by id in a lazily created singleton, saves them to their own binary file and
 * picks words at random. The file holds version 1, a count, then records that each start with
 * their body length; LoadMaster reads them in the order SaveMaster writes them. A missing file or
 * any other version sets the theme word master version in UserStatus to 0 and loads nothing.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

public class MasterThemeword
{

	private static MasterThemeword _instance;

	public static MasterThemeword Instance
	{
		get
		{
			if (MasterThemeword._instance == null) {
				MasterThemeword._instance = new MasterThemeword ();
				MasterThemeword._instance.dataList = new Dictionary<int, MasterThemewordData> ();
			}
			return MasterThemeword._instance;
		}
	}

	/// <summary>
	/// One word record. LoadData skips body bytes past the two known fields, so longer records
	/// still line up.
	/// </summary>
	public class MasterThemewordData
	{
		public int wordId { get; private set; }

		public string word { get; private set; }

		public MasterThemewordData ()
		{
		}

		public MasterThemewordData (
			int wordId,
			string word
		)
		{
			this.wordId = wordId;
			this.word = word;
		}

		//ファイルから読み込む
		public void LoadData(List<byte> datas,ref int offset)
		{	
			int size = Utility.ReadByteToInt(datas, ref offset);

			int offsetBase = offset;

			this.wordId = Utility.ReadByteToInt (datas, ref offset);
			this.word = Utility.ReadByteToString (datas, ref offset);

			while (offset-offsetBase < size) {
				Utility.ReadByteToByte (datas, ref offset);
			}
		}

		//ファイルへ保存
		public void SaveData (List<byte> datas)
		{
			List<byte> cache = new List<byte>();

			Utility.WriteByteFromInt (cache, this.wordId);
			Utility.WriteByteFromString (cache, this.word);

			Utility.WriteByteFromInt (datas, cache.Count);
			datas.AddRange (cache);
		}
	}

	private Dictionary<int, MasterThemewordData> dataList;

	public void AddData(
		int wordId,
		string word
	)
	{
		// A repeated id replaces the previous word.
		if (this.dataList.ContainsKey (wordId)) {
			this.dataList.Remove (wordId);
		}
		this.dataList.Add (wordId, new MasterThemewordData (wordId, word));
	}

	/// <summary>
	/// Collects every word and picks an index through Utility.getRandom with 0 and list.Count as
	/// bounds. A word stored under two ids appears twice and is drawn more often.
	/// </summary>
	public string SelectWord(){
		List<string> list = new List<string>();
		foreach(MasterThemewordData data in dataList.Values){
			list.Add (data.word);
		}
		return list [Utility.getRandom (0, list.Count)];
	}

	/// <summary>
	/// Same as the parameterless overload but leaves out every word found in tillList, compared by
	/// string equality. For example, words A, B and C with tillList [B] choose between A and C.
	/// </summary>
	public string SelectWord(List<string> tillList){
		List<string> list = new List<string>();
		foreach(MasterThemewordData data in dataList.Values){
			if (!tillList.Contains (data.word)) {
				list.Add (data.word);
			}
		}
		return list [Utility.getRandom (0, list.Count)];
	}

	public void ClearData(){
		this.dataList.Clear ();
	}

	/*	--	MASTERの保存/読み込み・削除	--	*/
	//SaveMaster
	public void SaveMaster()
	{
		List<byte> cache = new List<byte>();

		Utility.WriteByteFromInt (cache, 1);//version

		Utility.WriteByteFromInt (cache, this.dataList.Count);//データ数
		foreach (MasterThemewordData data in this.dataList.Values) {
			data.SaveData (cache);
		}

		string path = Utility.getSavePath ("/mtw.bin");//セーブファイルパス
		if(System.IO.File.Exists(path)){
			System.IO.File.Delete (path);
		}
		System.IO.File.WriteAllBytes (path, cache.ToArray());
	}

	//LoadMaster
	public void LoadMaster()
	{
		string path = Utility.getSavePath ("/mtw.bin");//セーブファイルパス
		if(!System.IO.File.Exists(path)){
			UserStatus.Instance.setMasterThemewordVersion (0);
			return;
		}

		int offset = 0;
		List<byte> datas = new List<byte>(System.IO.File.ReadAllBytes (path));
		int version = Utility.ReadByteToInt(datas, ref offset);

		//バージョンチェック
		if(version != 1){
			UserStatus.Instance.setMasterThemewordVersion(0);
			return;
		}

		int dataNum = 0;

		dataNum = Utility.ReadByteToInt(datas, ref offset);
		for(int i=0;i<dataNum;i++){
			MasterThemewordData data = new MasterThemewordData();
			data.LoadData (datas, ref offset);
			// Dictionary.Add throws if wordId is already present, so dataList must not hold these
			// ids before loading.
			this.dataList.Add (data.wordId, data);
		}

		//ロード完了！

	}

	//DeleteMaster
	public void DeleteMaster()
	{
		string path = Utility.getSavePath ("/mtw.bin");//セーブファイルパス
		if(System.IO.File.Exists(path)){
			System.IO.File.Delete (path);
		}

		this.dataList.Clear ();
	}


}
