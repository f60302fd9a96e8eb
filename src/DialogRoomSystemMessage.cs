/*
 * A timed message dialog: ShowDialog sets the text and vertical position, opens it, drops the
 * shade unless asked to keep it, and for a positive showTime starts a coroutine that closes it
 * after that many seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class DialogRoomSystemMessage : DialogBase {
  // ダイアログ枠
  [SerializeField]
  private UIWidget dialog_frame;
  // ダイアログ文
  [SerializeField]
  private UILabel dialog_text;

  protected override void OverStart() {
  }

  /// <summary>
  /// 秒数で閉じるダイアログ
  /// </summary>
  /// <param name="message"></param>
  /// <param name="position"></param>
  public void ShowDialog(string message, float position, float showTime, bool showShadow = false) {
    // ダイアログ開ける
    this.transform.Find("All").localPosition = Utility.setVectorY(this.transform.Find("All").localPosition, position);
    this.dialog_text.text = message;
    this.OpenDialog();
    if (!showShadow) {
      this.CloseShade();
    }

    // 時間経てば自動で閉じる
    if (showTime > 0f) {
      // The timer is never cancelled, so a message shown while an earlier timer is waiting is
      // closed when that earlier timer fires.
      StartCoroutine(this.WatchClose(showTime));
    }
  }

  private IEnumerator WatchClose(float time) {
    yield return new WaitForSeconds(time);
    CloseDialog();
  }
}
