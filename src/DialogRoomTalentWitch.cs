/*
 * A witch talent dialog with poison, raise and not-use buttons. SetInfo takes the remaining counts
 * from JrUtility.getWitchCount, shows them, passes count > 0 to the poison and raise buttons'
 * SetActive and clears their selected look. Choosing poison or raise records it in useTalent,
 * marks only that button and calls its Action without closing; not-use clears both marks, closes
 * the dialog and reports WITCH_NOUSE.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// 能力キャンセルダイアログ
/// </summary>
public class DialogRoomTalentWitch : DialogBase {
  // 毒ボタン
  [SerializeField]
  private MyInputDetector btn_poison;
  // 復活ボタン
  [SerializeField]
  private MyInputDetector btn_raise;
  // 使用しないボタン
  [SerializeField]
  private MyInputDetector btn_noUse;

  // 毒を飲ませるアクション
  public Action poisonAction = null;
  // 復活させるアクション
  public Action raiseAction = null;
  // 使用しないアクション
  public Action<int, GameConst.TALENT_USE, GameConst.TALENT_USE> noUseAction = null;
  // 全部能力の残数
  [SerializeField]
  private UILabel label_countTotal;
  // 毒の残数
  [SerializeField]
  private UILabel label_countPoison;
  // 復活者の残数
  [SerializeField]
  private UILabel label_countRaise;

  // 使用ユーザーId
  private int useUserId = 0;
  // 使用能力
  private GameConst.TALENT_USE useTalent = 0;
  GameConst.TALENT_USE noUseTalent = 0;
  GameConst.TALENT_USE backTalent = 0;

  protected override void OverStart() {
    this.btn_poison.EntryTapAction(
      // 押した
      delegate {
    },
      // 押して離した
      delegate {
      this.SelectPoison();
    }
    );

    this.btn_raise.EntryTapAction(
      // 押した
      delegate {
    },
      // 押して離した
      delegate {
      this.SelectRaise();
    }
    );

    this.btn_noUse.EntryTapAction(
      // 押した
      delegate {
    },
      // 押して離した
      delegate {
      this.SelectNoUse();
    }
    );
  }

  /// <summary>
  /// 情報をセットする
  /// </summary>
  /// <param name="useUserId"></param>
  /// <param name="talentSelected"></param>
  public void SetInfo(int useUserId, Dictionary<int, TalentInfo> talentSelected) {
    this.useUserId = useUserId;
    this.noUseTalent = GameConst.TALENT_USE.WITCH_NOUSE;

    // 残数の取得
    Dictionary<GameConst.TALENT_USE, int> witchCount = JrUtility.getWitchCount(talentSelected);
    // The dictionary indexer throws on a missing key, so getWitchCount has to return entries for
    // all three talents.
    int raiseCount = witchCount[GameConst.TALENT_USE.WITCH_RAISE];
    int poisonCount = witchCount[GameConst.TALENT_USE.WITCH_POISON];
    int noUseCount = witchCount[GameConst.TALENT_USE.WITCH_NOUSE];

    // The total line shows the WITCH_NOUSE count: a count of 2 gives あと2回使用可能, and a poison count
    // of 1 gives x1.
    this.label_countTotal.text = "あと" + noUseCount + "回使用可能";
    this.label_countPoison.text = "x" + poisonCount;
    this.label_countRaise.text = "x" + raiseCount;

    // 使用可能ボタンの設定
    this.btn_poison.GetComponent<NGUIButton>().SetActive(poisonCount > 0);
    this.btn_raise.GetComponent<NGUIButton>().SetActive(raiseCount > 0);

    // 選択を隠しておく
    this.btn_poison.GetComponent<NGUIButton>().SetSelected(false);
    // Both marks are cleared on every SetInfo, so the previous call's selection is not shown.
    this.btn_raise.GetComponent<NGUIButton>().SetSelected(false);
  }

  /// <summary>
  /// 毒を選択した瞬間
  /// </summary>
  private void SelectPoison() {
    // Poison and raise exclude each other: each select sets its own mark and clears the other, and
    // the one tapped last is kept in useTalent.
    this.useTalent = GameConst.TALENT_USE.WITCH_POISON;
    this.btn_poison.GetComponent<NGUIButton>().SetSelected(true);
    this.btn_raise.GetComponent<NGUIButton>().SetSelected(false);
    if (this.poisonAction != null) {
      this.poisonAction();
    }
  }

  /// <summary>
  /// 復活を選択した瞬間
  /// </summary>
  private void SelectRaise() {
    this.useTalent = GameConst.TALENT_USE.WITCH_RAISE;
    this.btn_poison.GetComponent<NGUIButton>().SetSelected(false);
    this.btn_raise.GetComponent<NGUIButton>().SetSelected(true);
    if (this.raiseAction != null) {
      this.raiseAction();
    }
  }

  /// <summary>
  /// 使用しないを選択した瞬間
  /// </summary>
  private void SelectNoUse() {
    this.btn_poison.GetComponent<NGUIButton>().SetSelected(false);
    this.btn_raise.GetComponent<NGUIButton>().SetSelected(false);
    this.CloseDialog();
    if (this.noUseAction != null) {
      // Both talent arguments are WITCH_NOUSE whatever useTalent holds, and the callback runs
      // after the dialog is closed.
      this.noUseAction(this.useUserId, GameConst.TALENT_USE.WITCH_NOUSE, GameConst.TALENT_USE.WITCH_NOUSE);
    }
  }
}
