/*
 * Wraps a nend full-board ad for AdManager. SetParameter takes the key and spot, and Ready makes
 * the ad once and loads it. The SDK's loaded, clicked and dismissed callbacks are queued through
 * the AdManager on the same GameObject, so the base-class events run on the main thread.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zensatra.Ad
{
	/// <summary>
	/// nend full-board interstitial. AdPluginInterstitialNendVideo on the same object also reads
	/// spotId and apiKey from here for its fallback.
	/// </summary>
	public class AdPluginInterstitialNendFullBoard : AdPluginInterstitial
	{
		private NendUnityPlugin.AD.FullBoard.NendAdFullBoard fullBoardAd;

		// パラメータ
		public string apiKey { get; private set; }
		public string spotId { get; private set; }

		private AdManager adManager;

		private bool enableLog;

		// 初期化
		private void Awake()
		{
			enableLog = Debug.isDebugBuild;
			// Found on the same object, because AdManager adds its adapters to itself; every
			// callback needs it.
			adManager = GetComponent<AdManager>();
		}

		//============================================================================================
		// コールバック
		//

		private void OnAdLoaded(NendUnityPlugin.AD.FullBoard.NendAdFullBoard instance)
		{
			if (enableLog) Debug.LogFormat("NendFullBoard:AdLoaded");
			adManager.EnqueueEvent(OnFinishReady);
		}
		private void OnAdClicked(NendUnityPlugin.AD.FullBoard.NendAdFullBoard instance)
		{
			if (enableLog) Debug.LogFormat("NendFullBoard:AdClicked");
			adManager.EnqueueEvent(OnClick);
		}
		private void OnAdDismissed(NendUnityPlugin.AD.FullBoard.NendAdFullBoard instance)
		{
			if (enableLog) Debug.LogFormat("NendFullBoard:AdDismissed");
			// Any dismissal counts as a finished show and reports true.
			adManager.EnqueueEvent(() => { OnFinishShow(true); });
		}

		//============================================================================================
		// インタースティシャル広告のAPIメソッド
		//

		// パラメータ設定（アダプタごとの固有版）
		public override void SetParameter(List<object> parameter)
		{
			// The list holds the API key first and the spot id second, both strings; a shorter
			// list or another type throws.
			apiKey = (string)parameter[0];
			spotId = (string)parameter[1];
		}

		// 準備
		public override void Ready()
		{
			if (fullBoardAd == null)
			{
				// パラメータが足りない時は準備終了のみ
				if (string.IsNullOrEmpty(spotId) || string.IsNullOrEmpty(apiKey))
				{
					// Readiness is reported at once, and directly, with nothing loaded. IsReady
					// stays false, while a waiting ReadyInterstitial still counts this adapter as
					// done.
					OnFinishReady();
					return;
				}
				fullBoardAd = NendUnityPlugin.AD.FullBoard.NendAdFullBoard.NewFullBoardAd(spotId, apiKey);
				fullBoardAd.AdLoaded += OnAdLoaded;
				fullBoardAd.AdClicked += OnAdClicked;
				fullBoardAd.AdDismissed += OnAdDismissed;
			}
			// Later calls reuse the same ad object and only load it again.
			fullBoardAd.Load();
		}

		// 準備出来ているか？
		public override bool IsReady()
		{
			if (fullBoardAd == null) return false;
			return fullBoardAd.IsLoaded();
		}

		// 表示
		public override void Show()
		{
			if (!IsReady())
			{
				// A show on an ad that is not loaded ends at once with false.
				OnFinishShow(false);
				return;
			}
			fullBoardAd.Show();
		}

		// 終了
		private void OnDestroy()
		{
			// The handlers are removed so the SDK's ad no longer calls into a destroyed component.
			if (fullBoardAd == null) return;
			fullBoardAd.AdLoaded -= OnAdLoaded;
			fullBoardAd.AdClicked -= OnAdClicked;
			fullBoardAd.AdDismissed -= OnAdDismissed;
			fullBoardAd = null;
		}
	}
}
