using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Zensatra.Ad
{
	/// <summary>
	/// The maker's own banners: each AdInfo is one banner image (an asset bundle) with its click
	/// URL, shown through an AdView made under this object. Reload moves on to the next banner,
	/// in order of priority, highest first.
	/// </summary>
	public class AdPluginZensatra : AdPlugin
	{
		public class AdInfo
		{
			public string bannerUrl;
			public string clickUrl;
			public string urlScheme;
			public int priority;
		}

		private List<AdInfo> adInfos = new List<AdInfo>();
		private int current = -1;
		private AdView adView;

		//============================================================================================
		// バナー広告のAPIメソッド
		//

		// パラメータ設定（アダプタごとの固有版）
		public override void SetParameter(List<object> parameter)
		{
			adInfos = parameter.ConvertAll(p => (AdInfo)p).OrderByDescending(i => i.priority).ToList();
			current = -1;
		}

		// バナー生成要求
		public override void CreateBanner(Position position)
		{
			if (adView == null)
				adView = CreateAdView();
			adView.SetPosition(position, AdPluginNative.GetStatusBarHeight());
			LoadNext();
		}

		// The view as its prefab holds it: a banner rect with its button, and an event system
		// that is switched on only where the scene has none.
		private AdView CreateAdView()
		{
			var go = new GameObject("AdView");
			go.transform.SetParent(transform, false);
			var banner = new GameObject("Banner");
			banner.transform.SetParent(go.transform, false);
			var eventSystem = new GameObject("EventSystem");
			eventSystem.transform.SetParent(go.transform, false);
			eventSystem.SetActive(false);
			eventSystem.AddComponent<EventSystem>();

			var view = go.AddComponent<AdView>();
			view.bannerRectT = banner.AddComponent<RectTransform>();
			view.bannerButton = banner.AddComponent<Button>();
			view.bannerButton.onClick.AddListener(view.OnClickBanner);
			view.eventSystem = eventSystem;
			return view;
		}

		// バナー破棄要求
		public override void DestroyBanner()
		{
			if (adView == null) return;
			Destroy(adView.gameObject);
			adView = null;
		}

		// 広告読み直し
		public override void Reload()
		{
			if (adView == null) return;
			LoadNext();
		}

		// バナー表示
		public override void SetVisible(bool visible)
		{
			if (adView == null) return;
			adView.SetVisible(visible);
		}

		private void LoadNext()
		{
			// With no banner listed the view stays empty.
			if (adInfos.Count == 0) return;
			current = (current + 1) % adInfos.Count;
			var info = adInfos[current];
			adView.LoadAd(info.bannerUrl, info.clickUrl, result =>
			{
				AdResult.instance.OnFinishReloadBanner(AdNetwork.Id.Zensatra, result);
			});
		}
	}
}
