/*
 * A spectating-start dialog that runs OkAction, closing itself and calling okAction, either when
 * the OK button is released or when the time gauge, reset to 5 seconds in OpenDialog with OkAction
 * as its callback, invokes it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// 観戦開始ダイアログ
/// </summary>
public class DialogRoomWatcherStart : DialogBase {
  // 時間ゲージ
  [SerializeField]
  private TimeGauge timeGauge;
  // OKボタン
  [SerializeField]
  private MyInputDetector btn_ok;
  
  // OKボタンアクション
  public Action okAction = null;

  protected override void OverStart() {
    this.btn_ok.EntryTapAction(
      // 押した
      delegate {
    },
      // 押して離した
      delegate {
      this.OkAction();
    }
    );
  }

  // 開く
  public override void OpenDialog() {
    this.OpenShade();
    this.transform.Find("All").gameObject.SetActive(true);
    this.timeGauge.Reset(5.0f, this.OkAction);
  }

  // 閉じる
  public override void CloseDialog() {
    // The gauge is stopped and hidden first, so a manual OK does not leave it running.
    this.timeGauge.Stop();
    this.timeGauge.HideAll();
    this.CloseShade();
    this.transform.Find("All").gameObject.SetActive(false);
  }

  /// <summary>
  /// OKボタンを押した時
  /// </summary>
  private void OkAction() {
    this.CloseDialog();
    if (this.okAction != null) {
      this.okAction();
    }
  }
}
