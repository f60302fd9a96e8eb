/*
 * Base for interstitial adapters. Subclasses implement loading and showing, and report back
 * through the protected OnFinishReady, OnFinishShow and OnClick, which raise the public events
 * that AdManager subscribes to.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zensatra.Ad
{
	// インタースティシャル広告プラグインラッパー基底クラス
	public abstract class AdPluginInterstitial : MonoBehaviour
	{
		/// <summary>
		/// onFinishReady and onFinishShow are one-shot, as in AdPluginMovie. onClick stays
		/// subscribed.
		/// </summary>
		public event Action onFinishReady;
		public event Action<bool> onFinishShow;
		public event Action onClick;

		//============================================================================================
		// コールバック
		//
		protected void OnFinishReady()
		{
			if (onFinishReady != null)
			{
				// The handlers are taken and the event cleared before the call. A handler that
				// subscribes again for the next load is kept and is not run now.
				var action = onFinishReady;
				onFinishReady = null;
				action.Invoke();
			}
		}
		protected void OnFinishShow(bool result)
		{
			if (onFinishShow != null)
			{
				var action = onFinishShow;
				onFinishShow = null;
				action.Invoke(result);
			}
		}
		protected void OnClick()
		{
			if (onClick != null)
			{
				// onClick is never cleared, so a handler added once fires on every click.
				onClick.Invoke();
			}
		}


		//============================================================================================
		// APIメソッド
		//

		// パラメータ設定（アダプタごとの固有版）
		public abstract void SetParameter(List<object> parameter);

		// 準備
		public abstract void Ready();

		// 準備出来ているか？
		public abstract bool IsReady();

		// 表示
		public abstract void Show();
	}
}
