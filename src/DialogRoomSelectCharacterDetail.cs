/*
 * A dialog showing two character cards, a main one and a related one, which SetInfo fills in
 * together with where the detail view was opened from. Tapping either card plays the decision
 * sound on press, then on release closes this dialog and passes that card's id and the stored
 * origin to detailAction.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class DialogRoomSelectCharacterDetail : DialogBase {
  // 前提キャラカード
  [SerializeField]
  private CharaCard cardMain;
  // 関連キャラカード
  [SerializeField]
  private CharaCard cardSub;
  // 前提ナマエ
  [SerializeField]
  private UISprite label_name_main;
  // 関連ナマエ
  [SerializeField]
  private UISprite label_name_sub;

  // 前提キャラID
  private int mainCharaId;
  // 関連キャラID
  private int subCharaId;
  // 詳細を見る場所
  private GameConst.CHARADETAIL_FROM detailFrom;

  // 詳細を見る
  public Action<int, GameConst.CHARADETAIL_FROM> detailAction;

  protected override void OverStart() {
    this.cardMain.GetComponent<MyInputDetector>().EntryTapAction(
      // 押した
      delegate {
        this.PlaySe(SoundStore.LIST.SE_DECISION);
      },
        // 押して離した
        delegate {
          // The dialog is closed before the callback runs; until SetInfo is called both ids are 0
          // and the origin is the enum's default value.
          this.CloseDialog();
          if (this.detailAction != null) {
            this.detailAction(this.mainCharaId, this.detailFrom);
          }
        }
      );

    this.cardSub.GetComponent<MyInputDetector>().EntryTapAction(
      // 押した
      delegate {
        this.PlaySe(SoundStore.LIST.SE_DECISION);
      },
        // 押して離した
        delegate {
          this.CloseDialog();
          if (this.detailAction != null) {
            this.detailAction(this.subCharaId, this.detailFrom);
          }
        }
      );
  }

  /// <summary>
  /// 情報をセットする
  /// </summary>
  /// <param name="mainCharaId"></param>
  /// <param name="subCharaId"></param>
  public void SetInfo(int mainCharaId, int subCharaId, GameConst.CHARADETAIL_FROM detailFrom) {
    this.mainCharaId = mainCharaId;
    this.subCharaId = subCharaId;
    this.detailFrom = detailFrom;

    // Both ids index SPNAME_CHARATEXT directly, so each must be a valid key there.
    this.label_name_main.spriteName = GameConst.SPNAME_CHARATEXT[mainCharaId];
    this.cardMain.SetCard(mainCharaId);
    this.label_name_sub.spriteName = GameConst.SPNAME_CHARATEXT[subCharaId];
    this.cardSub.SetCard(subCharaId);
  }
}
