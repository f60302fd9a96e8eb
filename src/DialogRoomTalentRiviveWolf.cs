/*
 * A talent dialog with a use button and a not-use button. SetInfo stores the user and talent, and
 * only for WOLF_RIVIVE_FAKE relabels the use button and, depending on enableFakeNotUse, resizes
 * the frame and shows or hides the not-use button. SetPosition places the dialog from that same
 * flag, so it must run after SetInfo. Neither button closes the dialog; both only call their
 * Action.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// 能力キャンセルダイアログ
/// </summary>
public class DialogRoomTalentRiviveWolf : DialogBase {
  // 背景枠白
  [SerializeField]
  private UIWidget frame;
  // 能力使用ボタン
  [SerializeField]
  private MyInputDetector btn_talent;
  // 使用しないボタン
  [SerializeField]
  private MyInputDetector btn_noUse;

  // レイドアクション
  public Action<int, GameConst.TALENT_USE> talentAction = null;
  // フェイク人狼復活を使用しないアクション
  public Action<int, GameConst.TALENT_USE, GameConst.TALENT_USE> noUseAction = null;

  // フェイク使用しないボタンを有効にするか
  private bool enableFakeNotUse = false;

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
        this.talentAction(this.useUserId, this.useTalent);
      }
    }
    );

    this.btn_noUse.EntryTapAction(
      // 押した
      delegate {
    },
      // 押して離した
      delegate {
      if (this.noUseAction != null) {
        // The third argument is RADE here, whatever talent was stored.
        this.noUseAction(this.useUserId, GameConst.TALENT_USE.NOUSE, GameConst.TALENT_USE.RADE);
      }
    }
    );
  }

  /// <summary>
  /// 情報をセットする
  /// </summary>
  /// <param name="useUserId"></param>
  /// <param name="useTalent"></param>
  /// <param name="enableFakeNotUse">フェイクの使用しないボタンを有効にするか</param>
  public void SetInfo(int useUserId, GameConst.TALENT_USE useTalent, bool enableFakeNotUse) {
    this.enableFakeNotUse = enableFakeNotUse;

    this.useUserId = useUserId;
    this.useTalent = useTalent;

    if (useTalent == GameConst.TALENT_USE.WOLF_RIVIVE_FAKE) {
      // フェイク人狼復活の場合
      this.btn_talent.GetComponent<NGUIButton>().SetText(GraphicTextMap.ID.BUTTON_ROOM_TALENT_WOLR_RIVIVE_FAKE);
      // With the not-use button the frame is 200 high and the buttons sit at y 40 and -40; without
      // it the frame is 120 and the use button is centered at y 0.
      if (enableFakeNotUse) {
        this.frame.height = 200;
        this.btn_talent.transform.localPosition = Utility.setVectorY(this.btn_talent.transform.localPosition, 40.0f);
        this.btn_noUse.transform.localPosition = Utility.setVectorY(this.btn_noUse.transform.localPosition, -40.0f);
        this.btn_noUse.gameObject.SetActive(true);
      } else {
        this.frame.height = 120;
        this.btn_talent.transform.localPosition = Utility.setVectorY(this.btn_talent.transform.localPosition, 0.0f);
        this.btn_noUse.gameObject.SetActive(false);
      }
    }
  }

  /// <summary>
  /// 位置の調整
  /// </summary>
  public void SetPosition() {
    // A local game goes to y 466; otherwise the flag from the last SetInfo picks -55 or -98, even
    // when that talent was not the fake one.
    if (TemporaryData.Instance.IsLocalGame()) {
      this.transform.localPosition = Utility.setVectorY(this.transform.localPosition, 466.0f);
    } else if (this.enableFakeNotUse) {
      this.transform.localPosition = Utility.setVectorY(this.transform.localPosition, -55.0f);
    } else {
      this.transform.localPosition = Utility.setVectorY(this.transform.localPosition, -98.0f);
    }
  }
}
