/*
 * A one-button dialog that records through SetInfo who used which talent; on the button's release
 * it closes itself and reports that user, NOUSE as the choice and the stored talent as the third
 * argument.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// 能力キャンセルダイアログ
/// </summary>
public class DialogRoomTalentNoUse : DialogBase {
  // 使用しないボタン
  [SerializeField]
  private MyInputDetector btn_noUse;

  // 使用しないアクション
  public Action<int, GameConst.TALENT_USE, GameConst.TALENT_USE> noUseAction = null;

  // 使用ユーザーId
  private int useUserId = 0;
  // 使用能力
  private GameConst.TALENT_USE useTalent = 0;

  protected override void OverStart() {
    this.btn_noUse.EntryTapAction(
      // 押した
      delegate {
    },
      // 押して離した
      delegate {
      // Before SetInfo the user id is 0 and the talent is the enum's zero value.
      this.CloseDialog();
      if (this.noUseAction != null) {
        this.noUseAction(this.useUserId, GameConst.TALENT_USE.NOUSE, this.useTalent);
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
    this.useUserId = useUserId;
    this.useTalent = useTalent;
  }
}
