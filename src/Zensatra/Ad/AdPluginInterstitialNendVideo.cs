/*
 * Wraps a Nend interstitial video ad behind the AdPluginInterstitial API. SetParameter stores the
 * key and spot, Ready creates the native instance on first need and starts a load, and IsReady and
 * Show pass through to that instance. Every plugin callback reaches the inherited OnFinishReady,
 * OnFinishShow or OnClick through AdManager.EnqueueEvent, not directly. When a show ends, by close
 * or by play failure, the instance is released through the same queue, so the next Ready builds
 * and loads a fresh one. An AdManager must sit on the same GameObject.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zensatra.Ad
{
	public class AdPluginInterstitialNendVideo : AdPluginInterstitial
	{
		// 動画ネイティブプラグイン
		private NendUnityPlugin.AD.Video.NendAdInterstitialVideo interstitialVideoAd;

		// パラメータ
		private string apiKey;
		private string spotId;

		/// <summary>
		/// Fetched from this GameObject in Awake; every callback below is queued through it, so
		/// this is null-referenced if no AdManager is attached.
		/// </summary>
		private AdManager adManager;

		private bool enableLog;



		//============================================================================================
		// MonoBehaviour
		// 

		// 初期化
		private void Awake()
		{
			enableLog = Debug.isDebugBuild;
			adManager = GetComponent<AdManager>();
		}

		// 終了
		private void OnDestroy()
		{
			// A no-op when no instance exists; otherwise it unsubscribes the handlers and releases
			// the native ad.
			ReleaseRewardedVideoAd();
		}



		//============================================================================================
		// コールバック
		//

		private void OnAdLoaded(NendUnityPlugin.AD.Video.NendAdVideo instance)
		{
			if (enableLog) Debug.LogFormat("NendInterstitial:AdLoaded");
			adManager.EnqueueEvent(OnFinishReady);
		}
		private void OnAdFailedToLoad(NendUnityPlugin.AD.Video.NendAdVideo instance, int errorCode)
		{
			if (enableLog) Debug.LogFormat("NendInterstitial:AdFailedToLoad(errorCode={0})\n", errorCode);
			// A load failure is reported the same way as a load success, so a listener can only
			// tell them apart by asking IsReady afterwards.
			adManager.EnqueueEvent(OnFinishReady);
		}
		private void OnAdFailedToPlay(NendUnityPlugin.AD.Video.NendAdVideo instance)
		{
			if (enableLog) Debug.LogFormat("NendInterstitial:AdFailedToPlay");
			// A play failure ends the show with false and, like a close, releases the instance.
			FinishShow(false);
		}
		private void OnAdShown(NendUnityPlugin.AD.Video.NendAdVideo instance)
		{
			if (enableLog) Debug.LogFormat("NendInterstitial:AdShown");
		}
		private void OnAdStarted(NendUnityPlugin.AD.Video.NendAdVideo instance)
		{
			if (enableLog) Debug.LogFormat("NendInterstitial:AdStarted");
		}
		private void OnAdStopped(NendUnityPlugin.AD.Video.NendAdVideo instance)
		{
			if (enableLog) Debug.LogFormat("NendInterstitial:AdStopped");
		}
		private void OnAdCompleted(NendUnityPlugin.AD.Video.NendAdVideo instance)
		{
			if (enableLog) Debug.LogFormat("NendInterstitial:AdCompleted");
		}
		private void OnAdClicked(NendUnityPlugin.AD.Video.NendAdVideo instance)
		{
			if (enableLog) Debug.LogFormat("NendInterstitial:AdClicked");
			// The click is the only tracking event forwarded; the other informational callbacks
			// just log.
			adManager.EnqueueEvent(OnClick);
		}
		private void OnInformationClicked(NendUnityPlugin.AD.Video.NendAdVideo instance)
		{
			if (enableLog) Debug.LogFormat("NendInterstitial:InformationClicked");
		}
		private void OnAdClosed(NendUnityPlugin.AD.Video.NendAdVideo instance)
		{
			if (enableLog) Debug.LogFormat("NendInterstitial:AdClosed");
			FinishShow(true);
		}

		// 広告終了
		private void FinishShow(bool result)
		{
			// Queued before the release, so the show result is delivered while the instance still
			// exists; the release then runs as a separate queued event.
			adManager.EnqueueEvent(() => { OnFinishShow(result); });

			// ビデオは一回使いきり。解放しないとおかしくなるので解放しリロードさせる。
			adManager.EnqueueEvent(ReleaseRewardedVideoAd);
		}



		//============================================================================================
		// 動画広告のAPIメソッド
		//

		// パラメータ設定（アダプタごとの固有版）
		public override void SetParameter(List<object> parameter)
		{
			// Expects index 0 to be the api key and index 1 the spot id, both strings; a shorter
			// list or another type throws.
			apiKey = (string)parameter[0];
			spotId = (string)parameter[1];
		}

		// 準備
		public override void Ready()
		{
			// If either parameter is empty, no instance is created and Ready returns without
			// firing any callback.
			CreateRewardedVideoAd();
			if (interstitialVideoAd == null) return;
			interstitialVideoAd.Load();
		}

		// インスタンス生成
		private void CreateRewardedVideoAd()
		{
			// 生成済みだったり、パラメータが足りない時は無効
			if (interstitialVideoAd != null || string.IsNullOrEmpty(spotId) || string.IsNullOrEmpty(apiKey)) return;

			// インスタンス作成
			interstitialVideoAd = NendUnityPlugin.AD.Video.NendAdInterstitialVideo.NewVideoAd(spotId, apiKey);

			// イベント委譲
			interstitialVideoAd.AdLoaded += OnAdLoaded;
			interstitialVideoAd.AdFailedToLoad += OnAdFailedToLoad;
			interstitialVideoAd.AdFailedToPlay += OnAdFailedToPlay;
			interstitialVideoAd.AdShown += OnAdShown;
			interstitialVideoAd.AdStarted += OnAdStarted;
			interstitialVideoAd.AdStopped += OnAdStopped;
			interstitialVideoAd.AdCompleted += OnAdCompleted;
			interstitialVideoAd.AdClicked += OnAdClicked;
			interstitialVideoAd.InformationClicked += OnInformationClicked;
			interstitialVideoAd.AdClosed += OnAdClosed;

			// フォールバック登録
			var fullboard = GetComponent<AdPluginInterstitialNendFullBoard>();
			if (fullboard != null)
			{
				// The fallback uses the spot and key of a sibling
				// AdPluginInterstitialNendFullBoard, read once at creation; later changes to them
				// do not reach an existing instance.
				interstitialVideoAd.AddFallbackFullboard(fullboard.spotId, fullboard.apiKey);
			}
		}

		// インスタンス解放
		private void ReleaseRewardedVideoAd()
		{
			// The null check makes repeated calls harmless; this runs both from OnDestroy and
			// after each finished show.
			if (interstitialVideoAd == null) return;

			// イベント委譲解除
			interstitialVideoAd.AdLoaded -= OnAdLoaded;
			interstitialVideoAd.AdFailedToLoad -= OnAdFailedToLoad;
			interstitialVideoAd.AdFailedToPlay -= OnAdFailedToPlay;
			interstitialVideoAd.AdShown -= OnAdShown;
			interstitialVideoAd.AdStarted -= OnAdStarted;
			interstitialVideoAd.AdStopped -= OnAdStopped;
			interstitialVideoAd.AdCompleted -= OnAdCompleted;
			interstitialVideoAd.AdClicked -= OnAdClicked;
			interstitialVideoAd.InformationClicked -= OnInformationClicked;
			interstitialVideoAd.AdClosed -= OnAdClosed;

			// 破棄
			interstitialVideoAd.Release();
			// Clearing the field is what makes the next Ready create a new instance instead of
			// reusing the spent one.
			interstitialVideoAd = null;
		}

		// 準備出来ているか？
		public override bool IsReady()
		{
			if (interstitialVideoAd == null) return false;
			// False before Ready, while loading, and after every show, because the instance has
			// been released.
			return interstitialVideoAd.IsLoaded();
		}

		// 表示
		public override void Show()
		{
			// Before Ready or after a release this does nothing and no finish callback follows.
			if (interstitialVideoAd == null) return;
			interstitialVideoAd.Show();
		}
	}
}
