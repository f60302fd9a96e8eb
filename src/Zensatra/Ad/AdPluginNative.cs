/*
 * Base for banner adapters backed by an Android Java plugin. Awake builds an AndroidJavaObject of
 * the class named by pluginClassName, passing the GameObject's name and the debug flag. Each
 * banner API method forwards as a named Java call, pause state is forwarded too, and OnDestroy
 * tells the plugin to clean up before disposing it. Static helpers classify the screen by aspect
 * ratio to size banners; the status bar and iPhoneX helpers return fixed zero and false.
 */
using UnityEngine;

namespace Zensatra.Ad
{
	// ネイティブ側dllプラグインラッパー基底クラス
	public abstract class AdPluginNative : AdPlugin
	{
		public enum AspectType
		{
			Unknown,
			iPad,
			iPhone6p,
			iPhone6,
			iPhone5,
			iPhone4,
		}

		// アスペクト比からバナーサイズを決定
		public static Vector2 GetBannerSize()
		{
			Vector2 size;
			if (GetAspectType() == AspectType.iPad)
			{
				size = new Vector2(768f, 90f);
			}
			else
			{
				size = new Vector2(320f, 50f);
			}
			// Scales the base size so its width matches the short screen edge. Worked case:
			// 750x1334 is not iPad, so 320x50 times 750/320 = 2.34375 gives about 750x117;
			// 1536x2048 is iPad, so 768x90 times 2 gives 1536x180.
			float scale = Mathf.Min(Screen.width, Screen.height) / size.x;
			return size * scale;
		}

		/// <summary>
		/// Created in Awake and cleared in OnDestroy; the banner methods and OnApplicationPause
		/// call it without a null check, so they rely on it existing.
		/// </summary>
		protected UnityEngine.AndroidJavaObject adInstance;

		// アスペクト比で機種判定
		public static AspectType GetAspectType()
		{
			// 短かい辺と長い辺
			float min = Mathf.Min(Screen.width, Screen.height);
			float max = Mathf.Max(Screen.width, Screen.height);
			// アスペクト比
			float aspect = max / min;

			// アスペクト比定数
			float IPAD = 4f / 3f;               // 1.333  iPad
			float IPHONE4 = 3f / 2f;            // 1.5    iPhone4,4S
			float IPHONE5 = 1136f / 640f;       // 1.775  iPhone5,5S,SE 
			float IPHONE6P = 16f / 9f;          // 1.7777 iPhone6p
			float IPHONE6 = 1334f / 750f;       // 1.7787 iPhone6
			// 誤差込みでの判定マージン
			float IPAD_MAX = (IPAD + IPHONE4) * 0.5f;
			float IPHONE4_MAX = (IPHONE4 + IPHONE5) * 0.5f;
			float IPHONE5_MAX = (IPHONE5 + IPHONE6P) * 0.5f;
			float IPHONE6P_MAX = (IPHONE6P + IPHONE6) * 0.5f;
			float IPHONE6_MAX = 1.8f;

			AspectType result = AspectType.Unknown;
			// Only iPad has a lower bound, so a ratio of 1.3 or less, such as a square screen at
			// 1.0, falls through to iPhone4; a ratio of 1.8 or more, such as 2436/1125 = 2.165,
			// stays Unknown.
			if (aspect > 1.3f && aspect < IPAD_MAX)
			{
				result = AspectType.iPad;
			}
			else if (aspect < IPHONE4_MAX)
			{
				result = AspectType.iPhone4;
			}
			else if (aspect < IPHONE5_MAX)
			{
				result = AspectType.iPhone5;
			}
			else if (aspect < IPHONE6P_MAX)
			{
				result = AspectType.iPhone6p;
			}
			else if (aspect < IPHONE6_MAX)
			{
				result = AspectType.iPhone6;
			}

			Debug.Log("w=" + min + ",h=" + max + ",aspect=" + aspect + ",result=" + result);
			return result;
		}

		// ターゲットとなるネイティブ側プラグインクラス名
		public virtual string pluginClassName { get { return string.Empty; } }

		// 初期化
		protected virtual void Awake()
		{
			// The base class name is empty, so a subclass must override pluginClassName for this
			// constructor to find a Java class.
			adInstance = new UnityEngine.AndroidJavaObject(pluginClassName, gameObject.name, Debug.isDebugBuild);
		}

		//============================================================================================
		// MonoBehaviour
		//
		protected virtual void OnDestroy()
		{
			// The null check makes later calls no-ops once the Java object has been released.
			if (adInstance != null)
			{
				// プラグイン側インスタンス解放
				adInstance.Call("onDestroy");
				adInstance.Dispose();
				adInstance = null;
			}
		}

		// 一時停止状態
		protected virtual void OnApplicationPause(bool pause)
		{
			// Forwards every pause and resume to the plugin with the pause flag.
			adInstance.Call("onPause", pause);
		}

		//============================================================================================
		// バナー広告のAPIメソッド
		//

		// パラメータ設定（アダプタごとの固有版）
		public override void SetParameter(System.Collections.Generic.List<object> parameter) { }

		// バナー生成要求
		public override void CreateBanner(AdPlugin.Position position)
		{
			// The Position enum is passed as its integer value, so the Java side depends on the
			// enum order.
			adInstance.Call("createBanner", (int)position);
		}

		// バナー破棄要求
		public override void DestroyBanner()
		{
			adInstance.Call("destroyBanner");
		}

		// バナー表示
		public override void SetVisible(bool visible)
		{
			adInstance.Call("setVisibleBanner", visible);
		}

		// 広告読み直し
		public override void Reload()
		{
			adInstance.Call("reloadBanner");
		}

		//============================================================================================
		// 機種依存系
		//

		// ステータスバー高さ
		public static float GetStatusBarHeight()
		{
			return 0f;
		}
		public static float GetStatusBarHeightNative()
		{
			return 0f;
		}

		// iPhoneX判定
		public static bool IsIPhoneX()
		{
			return false;
		}
	}
}
