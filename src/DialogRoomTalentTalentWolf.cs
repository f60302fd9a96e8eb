/*
 * A single-button talent dialog: SetInfo stores a user id and a talent, and each release of the
 * button passes them to talentAction with RADE as the third argument, without closing the dialog.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// 能力キャンセルダイアログ
/// </summary>
public class DialogRoomTalentTalentWolf : DialogBase {
  // 能力使用ボタン
  [SerializeField]
  private MyInputDetector btn_talent;

  // 能力使用アクション
  public Action<int, GameConst.TALENT_USE, GameConst.TALENT_USE> talentAction = null;

  // 使用ユーザーId
  private int useUserId = 0;
  // 使用能力
  private GameConst.TALENT_USE useTalent = 0;

  protected override void OverStart() {
    this.btn_talent.EntryTapAction(
      // 押した
      delegate {
    },
      // 押して離した
      delegate {
      if (this.talentAction != null) {
        this.talentAction(this.useUserId, this.useTalent, GameConst.TALENT_USE.RADE);
      }
    }
    );
  }

  /// <summary>
  /// 情報をセットする
  /// </summary>
  /// <param name="useUserId"></param>
  /// <param name="useTalent"></param>
  public void SetInfo(int useUserId, GameConst.TALENT_USE useTalent) {
    // Values stay until the next SetInfo, so repeated taps send the same pair each time.
    this.useUserId = useUserId;
    this.useTalent = useTalent;
  }
}
