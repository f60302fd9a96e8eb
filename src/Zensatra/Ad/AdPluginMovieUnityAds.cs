/*
 * Wraps Unity Ads. Ready only records Advertisement.isSupported and reports ready-finished at
 * once. Show reports false when Unity Ads is unsupported; otherwise it shows the default placement
 * and reports true only for ShowResult.Finished, so Skipped and Failed both give false.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Advertisements;

namespace Zensatra.Ad
{
	public class AdPluginMovieUnityAds : AdPluginMovie
	{
		// サポートされているか？
		private bool isSupportedUnityAds;

		public override void SetParameter(List<object> parameter) { }
		public override void Ready()
		{
			isSupportedUnityAds = Advertisement.isSupported;
			OnFinishReady();
		}
		public override bool IsReady()
		{
			if (!isSupportedUnityAds) return false;
			return Advertisement.IsReady();
		}
		public override void Show()
		{
			if (!isSupportedUnityAds)
			{
				OnFinishShow(false);
				return;
			}

			var options = new ShowOptions();
			options.resultCallback = result =>
			{
				if (Debug.isDebugBuild) Debug.Log("ShowUnityAds resultCallback(result=" + result + ")");
				OnFinishShow(result == ShowResult.Finished);
			};
			// A null placement id asks Unity Ads for its default placement.
			Advertisement.Show(null, options);
		}
	}
}
