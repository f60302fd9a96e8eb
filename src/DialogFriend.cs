/*
 * Shows one player's icon, name and friend code and turns two action buttons plus the close button
 * into friend or block operations, chosen from the page that opened the dialog and the player's
 * statuses. SetInfo stores the target, owner and page, picks each button's action through
 * GetActionFriend and GetActionBlock, and SetButton records it in execActionA, execActionB or
 * execActionC while labelling the button. The tap handlers wired in OverStart read those fields
 * only when tapped, so they follow the latest SetInfo call. OnTapAction turns the stored action
 * into a message name sent to the owner object, passing this dialog so the receiver can read
 * targetFriendData and openFrom.
 */
using UnityEngine;

/// <summary>
/// フレンドダイアログ
/// </summary>
public class DialogFriend : DialogBase
{
    /// <summary>
    /// Action a button runs; CLOSE is 0, so the three exec fields start as CLOSE and a tap before
    /// SetInfo only sends the close message.
    /// </summary>
    private enum ATCIONTYPE
    {
        CLOSE = 0,              // 閉じる

        FRIEND_ACCEPT = 1,      // 受諾
        FRIEND_CANCEL_RELEASE = 2,      // 解除
        FRIEND_CANCEL_APPLY = 3,      // 取消
        FRIEND_APPLY = 4,      // 申請

        BLOCK = 5,      // ブロック
        BLOCK_CANCEL = 6,      // ブロック解除

        RESERVE = 7,      // 保留
        DELETE = 8,      // 削除
    }

    /// <summary>
    /// ダイアログオープンのページ
    /// </summary>
    public enum FROM
    {
        LIST_FRIEND,
        LIST_BLOCK,
        SEARCH,
        RECENTBATTLE,
        RESERVECHECK,
        /// <summary>
        /// LIST and BLOCK share values with LIST_FRIEND and LIST_BLOCK, so a check against either
        /// name matches the same page.
        /// </summary>
        LIST = LIST_FRIEND,
        BLOCK = LIST_BLOCK,
    }

    public Friend.FriendData targetFriendData { get; private set; }
    public FROM openFrom { get; private set; }

    private GameObject ownerTarget;

    [SerializeField]
    private MyInputDetector btn_execA;
    [SerializeField]
    private MyInputDetector btn_execB;

    [SerializeField]
    private UITexture icon;
    [SerializeField]
    private UILabel label_name;
    [SerializeField]
    private UILabel label_code;
    [SerializeField]
    private Transform area_code;
    [SerializeField]
    private UILabel label_main;
    [SerializeField]
    private UILabel label_sub;

    /// <summary>
    /// Actions for button A, button B and the inherited close button, written through SetButton in
    /// SetInfo and read by the tap handlers.
    /// </summary>
    private ATCIONTYPE execActionA;
    private ATCIONTYPE execActionB;
    private ATCIONTYPE execActionC;

    protected override void OverStart()
    {
        // The first callback only plays the decision sound; the second runs whatever action is
        // stored when the tap happens, not when it was wired.
        btn_execA.EntryTapAction(() =>
        {
            SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION));
        },
        () =>
        {
            OnTapAction(execActionA);
        });
        btn_execB.EntryTapAction(() =>
        {
            SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION));
        },
        () =>
        {
            OnTapAction(execActionB);
        });
        // The base class's closeAction is routed through OnTapAction too, so on the reserve-check
        // page closing sends the delete message rather than a plain close.
        closeAction = () =>
        {
            OnTapAction(execActionC);
        };
    }

    public void SetInfo(GameObject owner, Friend.FriendData friendData, bool checkReserve, bool unableApply, FROM from)
    {
        targetFriendData = friendData;
        openFrom = from;
        ownerTarget = owner;
        //アイコン
        SingletonMonoBehaviour<IconManager>.Instance.GetIcon(friendData.userId, friendData.friendStatus, icon, from == FROM.SEARCH);

        //名前
        label_name.text = get_name(friendData.viewName, friendData.deviceName, friendData.friendStatus, friendData.nameStatus, from);

        //フレンドコード
        label_code.text = Utility.convertFriendCode(friendData.friendCode);


        //ページによって処理が異なるボタン
        //！注意！6.2での仕様変更：ブロックしている場合、友達かどうかの表記がされなくなります！
        bool useApplyButton = true;
        // With unableApply set, button A stays only when the live status from Friend.Instance is
        // REACH or APPLY, so an existing friendship or an outgoing request can still be released
        // or withdrawn.
        if (unableApply)
        {
            var stauts = Friend.Instance.GetFriendStatus(friendData.userId);
            if (stauts != GameConst.FRIEND_STATUS.REACH && stauts != GameConst.FRIEND_STATUS.APPLY)
            {
                useApplyButton = false;
            }
        }

        string toText = string.Empty;
        string subText = string.Empty;
        Color subTextColor = Color.white;

        // Each page fills button A from the friend status and button B from the block status; only
        // RESERVECHECK fixes accept, reserve and delete on A, B and close.
        if (from == FROM.LIST_FRIEND)
        {
            //申請
            if (friendData.friendStatus == GameConst.FRIEND_STATUS.APPLIED)
            {
                toText = "以下のプレイヤーから\n友達申請が届いています";
            }
            else if (friendData.friendStatus == GameConst.FRIEND_STATUS.APPLY)
            {
                toText = "以下のプレイヤーの承認待ちです";
            }

            SetButton(btn_execA.GetComponent<NGUIButton>(), ref execActionA, GetActionFriend());
            SetButton(btn_execB.GetComponent<NGUIButton>(), ref execActionB, GetActionBlock());
            SetButton(btn_close.GetComponent<NGUIButton>(), ref execActionC, ATCIONTYPE.CLOSE);
        }
        else if (from == FROM.LIST_BLOCK)
        {
            // The block list never shows button A, whatever unableApply says, though execActionA
            // is still set below.
            useApplyButton = false;

            SetButton(btn_execA.GetComponent<NGUIButton>(), ref execActionA, GetActionFriend());
            SetButton(btn_execB.GetComponent<NGUIButton>(), ref execActionB, GetActionBlock());
            SetButton(btn_close.GetComponent<NGUIButton>(), ref execActionC, ATCIONTYPE.CLOSE);
        }
        else if (from == FROM.SEARCH)
        {
            toText = "以下のプレイヤーが見つかりました";

            SetButton(btn_execA.GetComponent<NGUIButton>(), ref execActionA, GetActionFriend());
            SetButton(btn_execB.GetComponent<NGUIButton>(), ref execActionB, GetActionBlock());
            SetButton(btn_close.GetComponent<NGUIButton>(), ref execActionC, ATCIONTYPE.CLOSE);
        }
        else if (from == FROM.RECENTBATTLE)
        {
            // This check uses the live status from Friend.Instance, not friendData.friendStatus.
            if (Friend.Instance.GetFriendStatus(friendData.userId) == GameConst.FRIEND_STATUS.REACH)
            {
                toText = "友達です";
            }

            SetButton(btn_execA.GetComponent<NGUIButton>(), ref execActionA, GetActionFriend());
            SetButton(btn_execB.GetComponent<NGUIButton>(), ref execActionB, GetActionBlock());
            SetButton(btn_close.GetComponent<NGUIButton>(), ref execActionC, ATCIONTYPE.CLOSE);
        }
        else if (from == FROM.RESERVECHECK)
        {
            toText = "以下のプレイヤーから\n友達申請が届いています";
            subText = "「削除」すると、申請を削除します\n「保留」すると、後で処理します\n「承認」すると、友達になります";

            SetButton(btn_execA.GetComponent<NGUIButton>(), ref execActionA, ATCIONTYPE.FRIEND_ACCEPT);
            SetButton(btn_execB.GetComponent<NGUIButton>(), ref execActionB, ATCIONTYPE.RESERVE);
            SetButton(btn_close.GetComponent<NGUIButton>(), ref execActionC, ATCIONTYPE.DELETE);
        }

        btn_execA.gameObject.SetActive(useApplyButton);

        // This runs after the page branches, so it overwrites any sub text set there, including
        // the reserve-check explanation.
        if (unableApply)
        {
            subText = "※合言葉対戦、もしくは友達対戦で\n遊んだプレイヤーしか友達申請できません";
            subTextColor = Utility.GetColor(0xFF3A3AFF);
        }

        // With button A shown the three buttons sit at x = 190, 0 and -190; with it hidden, B and
        // close sit at 120 and -120.
        btn_execA.transform.localPosition = Utility.setVectorX(btn_execA.transform.localPosition, useApplyButton ? 190 : 190);
        btn_execB.transform.localPosition = Utility.setVectorX(btn_execB.transform.localPosition, useApplyButton ? 0 : 120);
        btn_close.transform.localPosition = Utility.setVectorX(btn_close.transform.localPosition, useApplyButton ? -190 : -120);

        label_main.text = toText;
        label_sub.text = subText;
        label_sub.color = subTextColor;
    }

    /// <summary>
    /// REACH maps to release, outgoing APPLY to cancel, incoming APPLIED to accept; NONE, CANCEL,
    /// CANCELED and any other value map to apply.
    /// </summary>
    private ATCIONTYPE GetActionFriend()
    {
        switch (targetFriendData.friendStatus)
        {
            case GameConst.FRIEND_STATUS.REACH:
                return ATCIONTYPE.FRIEND_CANCEL_RELEASE;
            case GameConst.FRIEND_STATUS.APPLY:
                return ATCIONTYPE.FRIEND_CANCEL_APPLY;
            case GameConst.FRIEND_STATUS.APPLIED:
                return ATCIONTYPE.FRIEND_ACCEPT;
            case GameConst.FRIEND_STATUS.NONE:
            case GameConst.FRIEND_STATUS.CANCEL:
            case GameConst.FRIEND_STATUS.CANCELED:
                return ATCIONTYPE.FRIEND_APPLY;
        }

        return ATCIONTYPE.FRIEND_APPLY;
    }

    /// <summary>
    /// BLOCKING and EACH both mean this player is blocked by the user, so they offer BLOCK_CANCEL;
    /// NONE, BLOCKED and any other value offer BLOCK.
    /// </summary>
    private ATCIONTYPE GetActionBlock()
    {
        switch (targetFriendData.blockStatus)
        {
            case GameConst.BLOCK_STATUS.BLOCKING:
            case GameConst.BLOCK_STATUS.EACH:
                return ATCIONTYPE.BLOCK_CANCEL;
            case GameConst.BLOCK_STATUS.NONE:
            case GameConst.BLOCK_STATUS.BLOCKED:
                return ATCIONTYPE.BLOCK;
        }

        return ATCIONTYPE.BLOCK;
    }

    /// <summary>
    /// Writes setAction into the caller's field through ref and sets the matching graphic text; an
    /// action with no branch leaves the button's text as it was.
    /// </summary>
    private void SetButton(NGUIButton targetButton, ref ATCIONTYPE targetAction, ATCIONTYPE setAction)
    {
        targetAction = setAction;

        if (setAction == ATCIONTYPE.CLOSE)
        {
            targetButton.SetText(GraphicTextMap.ID.BUTTON_CLOSE);
        }
        else if (setAction == ATCIONTYPE.FRIEND_ACCEPT)
        {
            targetButton.SetText(GraphicTextMap.ID.BUTTON_FRIEND_ACCEPT);
        }
        else if (setAction == ATCIONTYPE.FRIEND_CANCEL_RELEASE)
        {
            targetButton.SetText(GraphicTextMap.ID.BUTTON_FRIEND_CANCEL_RELEASE);
        }
        else if (setAction == ATCIONTYPE.FRIEND_CANCEL_APPLY)
        {
            targetButton.SetText(GraphicTextMap.ID.BUTTON_FRIEND_CANCEL_APPLY);
        }
        else if (setAction == ATCIONTYPE.FRIEND_APPLY)
        {
            targetButton.SetText(GraphicTextMap.ID.BUTTON_FRIEND_APPLY);
        }
        else if (setAction == ATCIONTYPE.BLOCK)
        {
            targetButton.SetText(GraphicTextMap.ID.BUTTON_BLOCK);
        }
        else if (setAction == ATCIONTYPE.BLOCK_CANCEL)
        {
            targetButton.SetText(GraphicTextMap.ID.BUTTON_BLOCK_CANCEL);
            // Only the block-cancel label also gets its sprite width set, to 154.
            targetButton.labelSp.width = 154;
        }
        else if (setAction == ATCIONTYPE.RESERVE)
        {
            targetButton.SetText(GraphicTextMap.ID.BUTTON_FRIEND_RESERVE);
        }
        else if (setAction == ATCIONTYPE.DELETE)
        {
            targetButton.SetText(GraphicTextMap.ID.BUTTON_DELETE);
        }

    }

    /// <summary>
    /// Maps the action to a message name and sends it to the owner with this dialog as the
    /// argument.
    /// </summary>
    private void OnTapAction(ATCIONTYPE setAction)
    {
        string callFunc = string.Empty;

        if (setAction == ATCIONTYPE.CLOSE)
        {
            callFunc = "CallFriendObjectClose";
        }
        else if (setAction == ATCIONTYPE.FRIEND_ACCEPT)
        {
            callFunc = "CallFriendObjectFriendAccept";
        }
        else if (setAction == ATCIONTYPE.FRIEND_CANCEL_RELEASE)
        {
            callFunc = "CallFriendObjectFriendCancelRelease";
        }
        else if (setAction == ATCIONTYPE.FRIEND_CANCEL_APPLY)
        {
            callFunc = "CallFriendObjectFriendCancelApply";
        }
        else if (setAction == ATCIONTYPE.FRIEND_APPLY)
        {
            callFunc = "CallFriendObjectFriendApply";
        }
        else if (setAction == ATCIONTYPE.BLOCK)
        {
            callFunc = "CallFriendObjectBlock";
        }
        else if (setAction == ATCIONTYPE.BLOCK_CANCEL)
        {
            callFunc = "CallFriendObjectBlockCancel";
        }
        else if (setAction == ATCIONTYPE.RESERVE)
        {
            callFunc = "CallFriendObjectReserve";
        }
        else if (setAction == ATCIONTYPE.DELETE)
        {
            callFunc = "CallFriendObjectDelete";
        }

        // Nothing is sent when the owner is null, and Unity's null check also counts a destroyed
        // owner as null; SendMessage with default options logs an error if no component on the
        // owner has a method of that name.
        if (!string.IsNullOrEmpty(callFunc) && ownerTarget != null)
        {
            ownerTarget.SendMessage(callFunc, this);
        }
    }

    /// <summary>
    /// 名前を取得する
    /// </summary>
    string get_name(string userName, string deviceName, GameConst.FRIEND_STATUS friendStatus, GameConst.NAME_STATUS nameStatus, FROM from)
    {
        // Recent-battle entries show viewName as it is; every other page lets Utility.getViewName
        // combine it with the device name and name status.
        if (from == FROM.RECENTBATTLE)
        {
            return userName;
        }
        else
        {
            return Utility.getViewName(userName, deviceName, nameStatus);
        }
    }
}
