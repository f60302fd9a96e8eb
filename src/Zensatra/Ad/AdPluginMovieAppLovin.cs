/*
 * Adapts AppLovin rewarded interstitials to AdPluginMovie. Ready passes this GameObject's name to
 * AppLovinManager.Initialize and starts a load, and the plugin's string events arrive in
 * onAppLovinEventReceived, which maps them to the finish callbacks. In the editor nothing is
 * loaded, IsReady is false and Show reports false at once.
 */
using System.Collections.Generic;
using UnityEngine;

//============================================================================================
// アプリロビン
//
namespace Zensatra.Ad
{
	public class AdPluginMovieAppLovin : AdPluginMovie
	{
		// 受信したイベント
		private void onAppLovinEventReceived(string ev)
		{
			if (Debug.isDebugBuild) Debug.LogFormat("onAppLovinEventReceived(ev={0})", ev);

			// Events not listed here are ignored. A load failure ends Ready just like a success,
			// and a hidden ad always reports true, whether or not it was watched to the end.
			switch (ev)
			{
			case "LOADEDREWARDED":		// 動画の準備が整った
				OnFinishReady();
				break;
			case "LOADREWARDEDFAILED":	// 動画の読み込みが失敗した
				OnFinishReady();
				break;
			case "HIDDENREWARDED":		// 動画の終了
				OnFinishShow(true);

				// 終了したら、次のを読み込んでおく
				global::AppLovin.LoadRewardedInterstitial();

				break;
			}

		}


		//============================================================================================
		// 動画広告のAPIメソッド
		//
		public override void SetParameter(List<object> parameter)
		{
		}
		public override void Ready()
		{
			if(Application.isEditor)
				return;

			AppLovinManager.Initialize(gameObject.name);
			global::AppLovin.LoadRewardedInterstitial();
		}
		public override bool IsReady()
		{
			if(Application.isEditor)
				return false;

			return global::AppLovin.IsIncentInterstitialReady();
		}
		public override void Show()
		{
			if(Application.isEditor)
			{
				OnFinishShow(false);
				return;
			}

			AppLovinManager.SetMute();
			global::AppLovin.ShowRewardedInterstitial();
		}
	}
}
