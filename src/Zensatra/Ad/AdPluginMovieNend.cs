/*
 * Adapts a Nend rewarded video to AdPluginMovie. Ready creates the native instance once, if both
 * the key and the spot are set, subscribes its events and loads. Without parameters it reports
 * ready-finished at once. Show marks the view as skipped, and only AdCompleted clears that mark. A
 * close or a play failure then queues OnFinishShow with the opposite of the mark and reloads the
 * same instance. Unlike the interstitial adapter, the instance is kept across shows and is
 * released only in OnDestroy.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zensatra.Ad
{
	// 動画ネイティブプラグイン
	public class AdPluginMovieNend : AdPluginMovie
	{
		// 動画ネイティブプラグイン
		private NendUnityPlugin.AD.Video.NendAdRewardedVideo rewardedVideoAd;

		// パラメータ
		private string apiKey;
		private string spotId;

		/// <summary>
		/// True from Show until AdCompleted; read when the show ends to decide the result.
		/// </summary>
		private bool skipped;
		/// <summary>
		/// Found on this GameObject in Awake; the callbacks and FinishShow queue their work through
		/// it.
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
			ReleaseRewardedVideoAd();
		}



		//============================================================================================
		// コールバック
		//

		private void OnAdLoaded(NendUnityPlugin.AD.Video.NendAdVideo instance)
		{
			if (enableLog) Debug.LogFormat("NendMovie:AdLoaded");
			adManager.EnqueueEvent(OnFinishReady);
		}
		private void OnAdFailedToLoad(NendUnityPlugin.AD.Video.NendAdVideo instance, int errorCode)
		{
			if (enableLog) Debug.LogFormat("NendMovie:AdFailedToLoad(errorCode={0})\n", errorCode);
			// A load failure completes Ready exactly like a load success; the caller checks
			// IsReady to tell them apart.
			adManager.EnqueueEvent(OnFinishReady);
		}
		private void OnAdFailedToPlay(NendUnityPlugin.AD.Video.NendAdVideo instance)
		{
			if (enableLog) Debug.LogFormat("NendMovie:AdFailedToPlay");
			// Unless AdCompleted fired first, skipped is still true here, so a play failure
			// reports false.
			FinishShow();
		}
		private void OnAdShown(NendUnityPlugin.AD.Video.NendAdVideo instance)
		{
			if (enableLog) Debug.LogFormat("NendMovie:AdShown");
		}
		private void OnAdStarted(NendUnityPlugin.AD.Video.NendAdVideo instance)
		{
			if (enableLog) Debug.LogFormat("NendMovie:AdStarted");
		}
		private void OnAdStopped(NendUnityPlugin.AD.Video.NendAdVideo instance)
		{
			if (enableLog) Debug.LogFormat("NendMovie:AdStopped");
		}
		private void OnAdCompleted(NendUnityPlugin.AD.Video.NendAdVideo instance)
		{
			if (enableLog) Debug.LogFormat("NendMovie:AdCompleted");
			// The only place skipped is cleared, so only a fully played video counts as complete.
			skipped = false;
		}
		private void OnAdClicked(NendUnityPlugin.AD.Video.NendAdVideo instance)
		{
			if (enableLog) Debug.LogFormat("NendMovie:AdClicked");
		}
		private void OnInformationClicked(NendUnityPlugin.AD.Video.NendAdVideo instance)
		{
			if (enableLog) Debug.LogFormat("NendMovie:InformationClicked");
		}
		private void OnAdClosed(NendUnityPlugin.AD.Video.NendAdVideo instance)
		{
			if (enableLog) Debug.LogFormat("NendMovie:AdClosed");
			FinishShow();
		}
		private void OnRewarded(NendUnityPlugin.AD.Video.NendAdVideo instance, NendUnityPlugin.AD.Video.NendAdRewardedItem rewardedItem)
		{
			// The reward item is only logged; the reward decision comes from skipped.
			if (enableLog) Debug.LogFormat("NendMovie:Rewarded(currencyName={0},currencyAmount={1})\n", rewardedItem.currencyName, rewardedItem.currencyAmount);
		}

		// 広告終了
		private void FinishShow()
		{
			// Worked case: Show, then AdCompleted, then AdClosed gives OnFinishShow(true); Show,
			// then AdClosed alone gives false. The lambda reads skipped and the instance when the
			// queue runs it, not when it is queued.
			adManager.EnqueueEvent(() =>
				{
					OnFinishShow(!skipped);
					// Reloads the same instance so the next ad is prepared without another Ready
					// call.
					rewardedVideoAd.Load();        // 次の動画の読み込み
				});
		}



		//============================================================================================
		// 動画広告のAPIメソッド
		//

		// パラメータ設定（アダプタごとの固有版）
		public override void SetParameter(List<object> parameter)
		{
			// Index 0 is the api key and index 1 the spot id, both strings; a shorter list or
			// another type throws.
			apiKey = (string)parameter[0];
			spotId = (string)parameter[1];
		}

		// 準備
		public override void Ready()
		{
			CreateRewardedVideoAd();
			if (rewardedVideoAd == null)
			{
				// Reported directly, not queued, so the listener runs inside this Ready call.
				OnFinishReady();
				return;
			}
			rewardedVideoAd.Load();
		}

		// インスタンス生成
		private void CreateRewardedVideoAd()
		{
			// 生成済みだったり、パラメータが足りない時は無効
			if (rewardedVideoAd != null || string.IsNullOrEmpty(spotId) || string.IsNullOrEmpty(apiKey)) return;

			// インスタンス作成
			rewardedVideoAd = NendUnityPlugin.AD.Video.NendAdRewardedVideo.NewVideoAd(spotId, apiKey);

			// イベント委譲
			rewardedVideoAd.AdLoaded += OnAdLoaded;
			rewardedVideoAd.AdFailedToLoad += OnAdFailedToLoad;
			rewardedVideoAd.AdFailedToPlay += OnAdFailedToPlay;
			rewardedVideoAd.AdShown += OnAdShown;
			rewardedVideoAd.AdStarted += OnAdStarted;
			rewardedVideoAd.AdStopped += OnAdStopped;
			rewardedVideoAd.AdCompleted += OnAdCompleted;
			rewardedVideoAd.AdClicked += OnAdClicked;
			rewardedVideoAd.InformationClicked += OnInformationClicked;
			rewardedVideoAd.AdClosed += OnAdClosed;
			rewardedVideoAd.Rewarded += OnRewarded;
		}

		// インスタンス解放
		private void ReleaseRewardedVideoAd()
		{
			// A no-op when nothing was created; otherwise it removes every handler added in
			// CreateRewardedVideoAd and releases the native ad.
			if (rewardedVideoAd == null) return;

			// イベント委譲解除
			rewardedVideoAd.AdLoaded -= OnAdLoaded;
			rewardedVideoAd.AdFailedToLoad -= OnAdFailedToLoad;
			rewardedVideoAd.AdFailedToPlay -= OnAdFailedToPlay;
			rewardedVideoAd.AdShown -= OnAdShown;
			rewardedVideoAd.AdStarted -= OnAdStarted;
			rewardedVideoAd.AdStopped -= OnAdStopped;
			rewardedVideoAd.AdCompleted -= OnAdCompleted;
			rewardedVideoAd.AdClicked -= OnAdClicked;
			rewardedVideoAd.InformationClicked -= OnInformationClicked;
			rewardedVideoAd.AdClosed -= OnAdClosed;
			rewardedVideoAd.Rewarded -= OnRewarded;

			// 破棄
			rewardedVideoAd.Release();
			rewardedVideoAd = null;
		}

		// 準備出来ているか？
		public override bool IsReady()
		{
			// False before Ready, while a load is pending, and after a load failure.
			if (rewardedVideoAd == null) return false;
			return rewardedVideoAd.IsLoaded();
		}

		// 表示
		public override void Show()
		{
			if (rewardedVideoAd == null)
			{
				// Without an instance the show fails immediately, so the listener is never left
				// waiting.
				OnFinishShow(false);
				return;
			}

			// 完了するまではスキップ扱い
			skipped = true;

			// The result arrives later through AdClosed or AdFailedToPlay.
			rewardedVideoAd.Show();
		}
	}
}
