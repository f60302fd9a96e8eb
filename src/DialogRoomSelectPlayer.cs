/*
 * A selector for one player icon with left, right, decide and watch buttons, each of which only
 * forwards its tap release to a public Action. SetInfo draws the icon and name for a player id and
 * shows whether that player is already used; for id 1001 it uses the local user's own name and can
 * set selectable to false and show the restricted image. UpdateInfo later toggles the used mark
 * only when a change concerns the player shown.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class DialogRoomSelectPlayer : DialogBase {
  // ヒダリボタン
  [SerializeField]
  private MyInputDetector btn_left;
  // ミギボタン
  [SerializeField]
  private MyInputDetector btn_right;
  // ケッテイボタン
  [SerializeField]
  private MyInputDetector btn_decide;
  // オウエンボタン
  [SerializeField]
  private MyInputDetector btn_watch;
  // 選択済み画像
  [SerializeField]
  private GameObject objSelected = null;
  // 禁止画像
  [SerializeField]
  private GameObject objRestricted = null;
  // アイコン
  [SerializeField]
  private PlayerRect icon;
  // ナマエ
  [SerializeField]
  private UILabel label_name;

  // 左
  public Action leftAction;
  // 右
  public Action rightAction;
  // 観戦
  public Action watchAction;
  // 決定
  public Action decideAction;

  // プレイヤーId
  public int playerId { get; private set; }
  // 選択可能か
  public bool selectable { get; private set; }

  protected override void OverStart() {
    this.btn_left.EntryTapAction(
    // 押した
    delegate {
    },
    // 押して離した
    delegate {
      if (this.leftAction != null) {
        this.leftAction();
      }
    }
    );

    this.btn_right.EntryTapAction(
    // 押した
    delegate {
    },
    // 押して離した
    delegate {
      if (this.rightAction != null) {
        this.rightAction();
      }
    }
    );

    this.btn_decide.EntryTapAction(
    // 押した
    delegate {
    },
    // 押して離した
    delegate {
      if (this.decideAction != null) {
        this.decideAction();
      }
    }
    );
    
    this.btn_watch.EntryTapAction(
    // 押した
    delegate {
    },
    // 押して離した
    delegate {
      if (this.watchAction != null) {
        this.watchAction();
      }
    }
    );
  }

  public void SetInfo(int playerId, bool used, bool roomOwner) {
    // The watch button is offered to everyone except the room owner.
    this.btn_watch.gameObject.SetActive(!roomOwner);

    this.playerId = playerId;
    // Reset on every call so a restriction from the previously shown player never carries over.
    this.selectable = true;
    this.objRestricted.SetActive(false);
    JrUtility.SetRectPlayerIcon(false, UserStatus.Instance.id_user, playerId, this.icon.icon, this.icon.frame, 100);
    if (playerId == 1001) {
      this.label_name.text = UserStatus.Instance.name_user;
      // This entry takes its name from UserStatus and never shows the used mark, whatever used
      // says.
      this.objSelected.SetActive(false);

      // 自分だったらアクセス制限を見る
      if (UserStatus.Instance.selfIconStatus == GameConst.ICON_STATUS.FIRST || UserStatus.Instance.selfIconStatus == GameConst.ICON_STATUS.NG || UserStatus.Instance.isBanIcon) {
        // Restricted only when both hold: the icon status is FIRST or NG or the icon is banned,
        // and the current name equals GetInitName(); a changed name keeps the entry selectable.
        if (UserStatus.Instance.name_user.CompareTo(UserStatus.Instance.GetInitName()) == 0) {
          // 初期名なのでPRにいけない
          this.selectable = false;
          this.objRestricted.SetActive(true);
        }
      }
    } else {
      MasterPlayer.MasterPlayerData playerData = MasterPlayer.Instance.GetData(playerId);
      this.label_name.text = playerData.playerName;
      this.objSelected.SetActive(used);
    }
  }

  public void UpdateInfo(int selectPlayerId, bool used) {
    // Ignored unless the id matches the one SetInfo last stored.
    if (this.playerId == selectPlayerId) {
      this.objSelected.SetActive(used);
    }
  }
}
