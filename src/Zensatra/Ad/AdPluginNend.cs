/*
 * Nend banner adapter. SetParameter stores an api key and a numeric spot id. CreateBanner
 * remembers the position and, if no banner exists yet, builds a child GameObject: it first adds a
 * NendAdBannerParams carrying the settings, then adds the NendAdBanner component. Reload destroys
 * that child and builds a new one with the current settings, and SetVisible resumes and shows or
 * pauses and hides it. NendAdBannerParams.MakeParams turns the settings into one colon-separated
 * string.
 */
using System.Text;
using UnityEngine;

namespace Zensatra.Ad
{
	public class AdPluginNend : AdPlugin
	{
		// バナー
		private NendUnityPlugin.AD.NendAdBanner banner;

		// パラメータ
		private string apiKey;
		private int spotID;

		private Position position;

		//============================================================================================
		// バナー広告のAPIメソッド
		//

		// パラメータ設定（アダプタごとの固有版）
		public override void SetParameter(System.Collections.Generic.List<object> parameter)
		{
			apiKey = (string)parameter[0];
			// The spot id must be a boxed int here; a string element makes the cast throw.
			spotID = (int)parameter[1];
		}

		// バナー生成要求
		public override void CreateBanner(Position position)
		{
			// Stored before the early return, so calling CreateBanner again on an existing banner
			// changes the position that the next Reload uses.
			this.position = position;

			// 生成済みだったり、パラメータが足りない時は無効
			if (banner != null || string.IsNullOrEmpty(apiKey)) return;

			// 生成
			banner = CreateNendAdBanner();
		}

		private NendUnityPlugin.AD.NendAdBanner CreateNendAdBanner()
		{
			// 生成先を作成
			GameObject go = new GameObject("NendAdBanner" + Time.time);

			// 管理用オブジェクトの下にくっつける
			Transform t = go.transform;
			t.SetParent(transform);
			t.localPosition = Vector3.zero;
			t.localScale = Vector3.one;
			t.localRotation = Quaternion.identity;

			// パラメータ設定
			var banner_params = go.AddComponent<NendAdBannerParams>();
			// The params component is filled before the banner component is added to the same
			// GameObject.
			banner_params.apiKey = apiKey;
			banner_params.spotID = spotID;
			banner_params.position = position;

			// コンポーネントを追加してインスタンスを作成
			return go.AddComponent<NendUnityPlugin.AD.NendAdBanner>();
		}

		// バナー破棄要求
		public override void DestroyBanner()
		{
			if (banner == null) return;
			// Destroying the GameObject also removes its NendAdBannerParams, so nothing is left
			// behind.
			Destroy(banner.gameObject);
			banner = null;
		}

		// 広告読み直し
		public override void Reload()
		{
			if (banner == null) return;

			// Recreation reads apiKey, spotID and position as they are now, not as they were for
			// the old banner.
			Destroy(banner.gameObject);
			banner = CreateNendAdBanner();
		}

		// バナー表示
		public override void SetVisible(bool visible)
		{
			if (banner == null) return;

			if (visible)
			{
				banner.Resume();
				banner.Show();
			}
			else
			{
				banner.Pause();
				banner.Hide();
			}
		}
	}

	// パラメータ設定用コンポーネント
	public class NendAdBannerParams : MonoBehaviour
	{
		[System.NonSerialized]
		public string apiKey;        // 管理画面より取得した「api-key」
		[System.NonSerialized]
		public int spotID;            // 管理画面より取得した「spot-id」
		[System.NonSerialized]
		public AdPlugin.Position position;    // 広告位置

		public string MakeParams()
		{
			StringBuilder builder = new StringBuilder();
			// Worked case: spot id 123 at Bottom gives name:apiKey:123:true:0:40:0:0:0:0:0:0:0,
			// thirteen fields, where 40 is the gravity and the eighth field is the top margin.
			builder.Append(gameObject.name);
			builder.Append(":");
			builder.Append(apiKey);
			builder.Append(":");
			builder.Append(spotID);
			builder.Append(":");
			builder.Append("true");  // マナー モードで読み込み中断するかどうか
			builder.Append(":");
			builder.Append(0);       // 最後に読み込んだ広告を保持するかどうか
			builder.Append(":");
			builder.Append(PositionToGravity(position)); // 広告位置
			builder.Append(":");
			builder.Append(0);       // 広告位置オフセット左
			builder.Append(":");
			builder.Append(GetMarginTop(position));       // 広告位置オフセット上
			builder.Append(":");
			builder.Append(0);       // 広告位置オフセット右
			builder.Append(":");
			builder.Append(0);       // 広告位置オフセット下
			builder.Append(":");
			builder.Append(0);       // ロード時のアニメーション
			builder.Append(":");
			builder.Append(0);       // 表示時アニメーション
			builder.Append(":");
			builder.Append(0);       // 広告非表示の時にゼロで詰める

			return builder.ToString();
		}

		private int GetMarginTop(AdPlugin.Position position)
		{
			switch(position)
			{
			case AdPlugin.Position.Top://上は必ずステータスバーの下に配置されるので、マージンは0で
			case AdPlugin.Position.TopLeft:
			case AdPlugin.Position.TopRight:
				return 0;
			}

			// Non-top positions would use the status bar height, but GetStatusBarHeightNative
			// returns 0f, so every position gets a margin of 0.
			float h = AdPluginNative.GetStatusBarHeightNative();
			if(h == 0f)
				return 0;

			return Mathf.RoundToInt(h);
		}

		// ポジションをグラビティへ変換
		private int PositionToGravity(AdPlugin.Position position)
		{
			switch (position)
			{
				// Each supported position maps to a fixed integer code that is written into
				// MakeParams.
				case AdPlugin.Position.Top: return 0x00000022;  // 34
				case AdPlugin.Position.Bottom: return 0x00000028;  // 40
				case AdPlugin.Position.TopLeft: return 0x00000003;  // 3
				case AdPlugin.Position.TopRight: return 0x00000006;  // 6
				case AdPlugin.Position.BottomLeft: return 0x00000009;  // 9
				case AdPlugin.Position.BottomRight: return 0x0000000C;  // 12
				default:
					// Any other Position value throws, so MakeParams fails for it.
					throw new System.Exception("position=" + position);
			}
		}
	}
}
