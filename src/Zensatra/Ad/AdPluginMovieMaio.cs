/*
 * Adapts the Maio SDK to AdPluginMovie. Awake turns on test ads in debug builds and subscribes to
 * Maio's static events; OnDestroy removes the same handlers. Ready calls Maio.Start with the media
 * id, and successful initialization reports ready-finished. Show resets the skip flag, marks a
 * show as pending and calls Maio.Show. The finished callback records whether the viewer skipped,
 * and the closed callback reports the opposite as the result. A failure while a show is pending
 * reports false. Every result reaches the caller through AdManager.EnqueueEvent.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zensatra.Ad
{
	// 動画ネイティブプラグイン
	public class AdPluginMovieMaio : AdPluginMovie
	{
		// メディアID
		private string mediaId;

		// スキップされたかどうか？
		private bool skipped;

		// 表示の結果待ちかどうか？
		private bool showPending;

		/// <summary>
		/// Taken from this GameObject in Awake; every callback result is queued through it.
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

			// デバッグビルドの場合はテスト広告表示を有効にします。
			global::Maio.SetAdTestMode(Debug.isDebugBuild);

			// Maioのイベントを受け取れるようにデリゲート関数を登録しておきます。
			global::Maio.OnInitialized += Maio_OnInitialized;
			global::Maio.OnChangedCanShow += Maio_OnChangedCanShow;
			global::Maio.OnStartAd += Maio_OnStartAd;
			global::Maio.OnFinishedAd += Maio_OnFinishedAd;
			global::Maio.OnClickedAd += Maio_OnClickedAd;
			global::Maio.OnClosedAd += Maio_OnClosedAd;
			global::Maio.OnFailed += Maio_OnFailed;
		}
		private void OnDestroy()
		{
			// 登録しておいたイベント受け取り用のデリゲート関数を解除します。
			global::Maio.OnInitialized -= Maio_OnInitialized;
			global::Maio.OnChangedCanShow -= Maio_OnChangedCanShow;
			global::Maio.OnStartAd -= Maio_OnStartAd;
			global::Maio.OnFinishedAd -= Maio_OnFinishedAd;
			global::Maio.OnClickedAd -= Maio_OnClickedAd;
			global::Maio.OnClosedAd -= Maio_OnClosedAd;
			global::Maio.OnFailed -= Maio_OnFailed;
		}



		//============================================================================================
		// コールバック
		//

		// Maio.Startが成功した際に呼ばれるコールバックです。
		private void Maio_OnInitialized()
		{
			if (enableLog) Debug.LogFormat("Maio_OnInitialized()");
			adManager.EnqueueEvent(OnFinishReady);
		}

		// ゾーンが表示可能な状態、または、もう表示することができない状態になった際に呼ばれるコールバックです。
		private void Maio_OnChangedCanShow(string zoneId, bool newValue)
		{
			if (enableLog) Debug.LogFormat("Maio_OnChangedCanShow(zoneId={0},newValue={1})", zoneId, newValue);
		}

		// 広告の再生が開始した際に呼ばれるコールバックです。
		private void Maio_OnStartAd(string zoneId)
		{
			if (enableLog) Debug.LogFormat("Maio_OnStartAd(zoneId={0})", zoneId);
		}

		// 広告の再生が完了した際に呼ばれるコールバックです。
		private void Maio_OnFinishedAd(string zoneId, int playtime, bool skipped, string rewardParam)
		{
			if (enableLog) Debug.LogFormat("Maio_OnFinishedAd(zoneId={0},playtime={1},skipped={2},rewardParam={3})", zoneId, playtime, skipped, rewardParam);
			// The parameter shadows the field, hence the explicit this; the value is held until
			// the ad closes.
			this.skipped = skipped;
		}

		// 広告内のオブジェクトがクリックされた際に呼ばれるコールバックです。
		private void Maio_OnClickedAd(string zoneId)
		{
			if (enableLog) Debug.LogFormat("Maio_OnClickedAd(zoneId={0})", zoneId);
		}

		// 広告が閉じた際に呼ばれるコールバックです。
		private void Maio_OnClosedAd(string zoneId)
		{
			if (enableLog) Debug.LogFormat("Maio_OnClosedAd(zoneId={0})", zoneId);
			// Clearing the pending flag first means a later OnFailed for the same show cannot
			// report a second result.
			showPending = false;
			// Worked case: finished with skipped true, then closed, gives OnFinishShow(false);
			// closed without a finished callback keeps the false set in Show and gives true.
			adManager.EnqueueEvent(() => { OnFinishShow(!skipped); });
		}

		// 何かしらのエラーが発生した時に呼ばれるコールバックです。
		private void Maio_OnFailed(string zoneId, global::Maio.FailReason reason)
		{
			// A failure completes a pending show as not completed.
			if (enableLog) Debug.LogFormat("Maio_OnFailed(zoneId={0},reason={1})", zoneId, reason);
			// Failures with no show pending, such as during Start, produce no callback, so Ready
			// is not completed by them.
			if (showPending)
			{
				showPending = false;
				adManager.EnqueueEvent(() => { OnFinishShow(false); });
			}
		}


		//============================================================================================
		// 動画広告のAPIメソッド
		//

		// パラメータ設定（アダプタごとの固有版）
		public override void SetParameter(List<object> parameter)
		{
			// Index 0 must be a string; a missing or other-typed element throws.
			mediaId = (string)parameter[0];
		}

		// 準備
		public override void Ready()
		{
			// 動画広告の初期化処理
			global::Maio.Start(mediaId);
		}

		// 準備出来ているか？
		public override bool IsReady()
		{
			// Asks Maio directly without a zone id; no state of this class is involved.
			return global::Maio.CanShow();
		}

		// 表示
		public override void Show()
		{
			// スキップ状態の初期化
			skipped = false;

			// Set before Maio.Show so that OnFailed can attribute a failure to this show.
			showPending = true;
			global::Maio.Show();
		}
	}
}
