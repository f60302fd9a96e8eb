/*
 * Abstract base for movie ad adapters: subclasses implement SetParameter, Ready, IsReady and Show,
 * and call OnFinishReady and OnFinishShow when the network reports back. Both events fire once:
 * each handler list is cleared after invoking, so callers subscribe again before every Ready or
 * Show.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zensatra.Ad
{
	// dllプラグインラッパー基底クラス
	public abstract class AdPluginMovie : MonoBehaviour
	{
		// 動画広告イベント
		public event Action onFinishReady;
		public event Action<bool> onFinishShow;

		//============================================================================================
		// コールバック
		//
		protected void OnFinishReady()
		{
			if (onFinishReady != null)
			{
				onFinishReady.Invoke();
				// Because the list is cleared, a second report for the same request finds no
				// handlers and is dropped.
				onFinishReady = null;
			}
		}
		protected void OnFinishShow(bool complete)
		{
			if (onFinishShow != null)
			{
				onFinishShow.Invoke(complete);
				onFinishShow = null;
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
