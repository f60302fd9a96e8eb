/*
 * Drives the friend screen: at start it shows a loading overlay, wires button and tab handlers,
 * fetches the friend list from the server, then fills a scroll view with either friend-tab users
 * or blocked users. CreateList rebuilds the view from Friend.Instance state filtered by the
 * current tab, and most server actions end by rerunning it for the tab that is still shown. When
 * Friend holds users to check, ReserveCheck opens one friend dialog per user and waits on the
 * waitReserveCheck flag. Dialog handlers and server callbacks clear that flag so it can move to
 * the next user.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Text;

public class FriendController : SceneBehaviour
{
    /// <summary>
    /// Selects which list CreateList builds; FRIEND pairs with tab_friend and BLOCK with tab_block.
    /// </summary>
    private enum SHOW
    {
        FRIEND,
        BLOCK,
    }

    [SerializeField]
    private MyInputDetector btn_back;
    [SerializeField]
    private MyInputDetector btn_search;
    [SerializeField]
    private MyInputDetector btn_game;
    [SerializeField]
    private MyInputDetector btn_invite;

    [SerializeField]
    private MyInputDetector tab_friend;
    [SerializeField]
    private MyInputDetector tab_block;

    [SerializeField]
    private UITexture selfIcon;
    [SerializeField]
    private UILabel selfUserName;
    [SerializeField]
    private UILabel selfFriendCode;

    [SerializeField]
    private UILabel label_noDatas;
    [SerializeField]
    private ScrollView friendView;
    [SerializeField]
    private FriendObject prefab_friendObject;

    [SerializeField]
    private DialogInviteFriend dialog_inviteFriend;
    [SerializeField]
    private DialogFriendSearch dialog_searchFriend;
    [SerializeField]
    private DialogFriend dialog_friend;
    [SerializeField]
    private DialogBlock dialog_block;

    /// <summary>
    /// Tab last passed to CreateList; server callbacks read it so they rebuild only the list on
    /// screen.
    /// </summary>
    private SHOW currentShow = SHOW.FRIEND;

    /// <summary>
    /// Gate for ReserveCheck: set true before each check dialog opens, and ReserveCheck stays on
    /// that user until a close, reserve, apply or cancel outcome sets it back to false.
    /// </summary>
    private bool waitReserveCheck = false;

    protected override IEnumerator LateExecStart()
    {
        // The overlay stays up through the server fetch and the first list build, and is hidden
        // just before BGM starts.
        SingletonMonoBehaviour<Loading>.Instance.Show(true, true);

        // Each EntryTapAction gets two callbacks: one that plays a sound effect and one that does
        // the work.
        btn_back.EntryTapAction(() =>
        {
            SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_CANCEL), false);
        }, () =>
         {
             SceneController.instance.NextScene(SceneController.SCENE.TITLE);
         });
        btn_invite.EntryTapAction(() =>
        {
            SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION), false);
        }, () =>
        {
            dialog_inviteFriend.SetMode(DialogInviteFriend.MODE.INVITE_FRIEND);
            dialog_inviteFriend.OpenDialog();
        });
        btn_search.EntryTapAction(() =>
        {
            SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION), false);
        }, () =>
        {
            dialog_searchFriend.SetInfo();
            dialog_searchFriend.OpenDialog();
        });
        btn_game.EntryTapAction(() =>
        {
            SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION), false);
        }, () =>
        {
            // Online play is gated per platform. If the master value for this platform's key
            // exceeds APP_VERSION, e.g. 12 against 11, a notice is shown and the scene stays. An
            // equal or lower value lets the lobby transition go ahead.
            string key = Application.platform == RuntimePlatform.Android ? "ntw_opn_and" : "ntw_opn_ios";
            if (MasterDefine.Instance.GetIntValue(key) > BuildConst.APP_VERSION)
            {
                SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("大変申し訳ありませんが\n現在一時的にオンライン対戦を\n停止させていただいております\nご了承下さい");
                return;
            }

            // Records this scene as the origin before entering the lobby in FRIEND_LIST mode.
            TemporaryData.Instance.fromSceneForLobbyFriend = SceneController.SCENE.FRIEND;
            TemporaryData.Instance.SetGameMode(GameConst.GAMEMODE.FRIEND_LIST);
            SceneController.instance.NextScene(SceneController.SCENE.LOBBY);
        });

        tab_friend.EntryTapAction(() =>
        {
            SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION), false);
        }, () =>
        {
            StartCoroutine(CreateList(SHOW.FRIEND));
        });
        tab_block.EntryTapAction(() =>
        {
            SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION), false);
        }, () =>
        {
            StartCoroutine(CreateList(SHOW.BLOCK));
        });

        // The search dialog hands a typed code to Search and a picked recent opponent to
        // OnTapRecentObject.
        this.dialog_searchFriend.searchAction = Search;
        this.dialog_searchFriend.recentAction = OnTapRecentObject;

        SingletonMonoBehaviour<IconManager>.Instance.GetIconSelf(selfIcon);
        selfUserName.text = UserStatus.Instance.name_user;
        selfFriendCode.text = Utility.convertFriendCode(UserStatus.Instance.friend_code);

        // Both the success and the failure callback clear enumWait, so after a failed fetch the
        // screen still carries on and builds the list from whatever Friend.Instance already holds.
        enumWait = true;
        // 友達リスト取得
        HttpConnecter.ConnectFriendList(
            0,
            (rc) =>
            {
                enumWait = false;
            },
            (rc, s) =>
            {
                enumWait = false;
            }
        );
        while (enumWait)
        {
            yield return null;
        }

        // The view is initialized before the first CreateList, and the start sequence waits for
        // that build to finish.
        friendView.Initialize();
        yield return StartCoroutine(this.CreateList(SHOW.FRIEND));

        SingletonMonoBehaviour<Loading>.Instance.Show(false, false);

        SoundManager.PlayBGM(this.bgm, 0.0f, true);

        // Cleared only once the list, overlay and BGM are all set.
        waitFade = false;

        // From here on the scroll view's FrameUpdate runs once per frame in an endless loop.
        StartCoroutine(this.ExecUpdate());

        // The check pass runs only when Friend holds users to check, and only after the screen is
        // already visible.
        if (Friend.Instance.GetFriendShouldCheckList().Count > 0)
        {
            // Started by method name, which also lets Unity's StopCoroutine(string) stop it by
            // that name.
            yield return this.StartCoroutine("ReserveCheck");
        }
    }

    private IEnumerator ExecUpdate()
    {
        while (true)
        {
            this.friendView.FrameUpdate();
            yield return null;
        }
    }

    /// <summary>
    /// Rebuilds the scroll view for loadShow. It tears down existing items, marks the matching tab,
    /// and adds one data object per user that passes the tab's filter. It then shows the empty-list
    /// label when nothing was added.
    /// </summary>
    private IEnumerator CreateList(SHOW loadShow)
    {
        SingletonMonoBehaviour<Loading>.Instance.Show(true, true);

        // View updates are off while old unit objects are torn down and data reset, and on again
        // before new data is added.
        friendView.enableUpdateView = false;

        // 設定済みの項目を破棄
        yield return StartCoroutine(friendView.UnsetUnitObjects());

        friendView.ResetScrollDatas();
        friendView.ResetData();

        friendView.enableUpdateView = true;

        currentShow = loadShow;
        tab_friend.GetComponent<NGUITab>().SetSelected(currentShow == SHOW.FRIEND);
        tab_block.GetComponent<NGUITab>().SetSelected(currentShow == SHOW.BLOCK);

        var count = 0;
        enumTime = Time.time;

        var list = Friend.Instance.GetFriendUserIdList();
        foreach (var userId in list)
        {
            GameConst.FRIEND_STATUS friendStatus = Friend.Instance.GetFriendStatus(userId);
            GameConst.BLOCK_STATUS blockStatus = Friend.Instance.GetBlockStatus(userId);
            // Friend tab drops SELF, NOT, CANCEL and CANCELED friend statuses, and anyone with a
            // BLOCKING or EACH block status. Block tab keeps only BLOCKING or EACH, whatever the
            // friend status.
            if (currentShow == SHOW.FRIEND)
            {
                // 文字通り「友人」なら表示
                if (friendStatus == GameConst.FRIEND_STATUS.SELF ||
                    friendStatus == GameConst.FRIEND_STATUS.NOT ||
                    friendStatus == GameConst.FRIEND_STATUS.CANCEL ||
                    friendStatus == GameConst.FRIEND_STATUS.CANCELED)
                {
                    continue;
                }
                // ブロックしていたら「友人」リストには表示しない
                if (blockStatus == GameConst.BLOCK_STATUS.BLOCKING ||
                    blockStatus == GameConst.BLOCK_STATUS.EACH)
                {
                    continue;
                }
            }
            else if (currentShow == SHOW.BLOCK)
            {
                // ブロック以外は除外
                if (blockStatus != GameConst.BLOCK_STATUS.BLOCKING &&
                    blockStatus != GameConst.BLOCK_STATUS.EACH)
                {
                    continue;
                }
            }

            friendView.CreateDataObject(gameObject, Friend.Instance.GetFriend(userId));
            if (Time.time - enumTime >= 0.5f)
            {
                enumTime = Time.time;
                yield return null;
            }

            // count tallies only users actually added, so the empty-list label reflects the
            // filtered tab rather than the whole friend list.
            ++count;
        }

        // The search dialog's friend statuses are refreshed after each rebuild.
        dialog_searchFriend.UpdateFriendStatus();

        if (currentShow == SHOW.FRIEND)
        {
            label_noDatas.text = "友達がいません";
        }
        else if (currentShow == SHOW.BLOCK)
        {
            label_noDatas.text = "ブロックデータがありません";
        }
        // The label text is chosen per tab, but the label is shown only when count is zero.
        label_noDatas.gameObject.SetActive(count == 0);

        friendView.UpdateScrollbars();

        SingletonMonoBehaviour<Loading>.Instance.Show(false, false);
    }

    /// <summary>
    /// Works through the users to check one at a time. After a 0.15-second pause it takes the first
    /// entry, removes it, and opens the friend dialog in RESERVECHECK mode. It hides the overlay
    /// and waits until waitReserveCheck is false, then shows the overlay again for the next entry.
    /// The loop ends when the fetched list is empty.
    /// </summary>
    private IEnumerator ReserveCheck()
    {
        var checkList = Friend.Instance.GetFriendShouldCheckList();

        SingletonMonoBehaviour<Loading>.Instance.Show(true, true);

        while (checkList.Count > 0)
        {
            yield return new WaitForSeconds(0.15f);
            // Set before the dialog opens, so a handler clearing it from that dialog is not
            // overwritten afterwards.
            waitReserveCheck = true;

            int targetUserId = checkList[0];
            checkList.RemoveAt(0);

            dialog_friend.SetInfo(gameObject, Friend.Instance.GetFriend(targetUserId), true, false, DialogFriend.FROM.RESERVECHECK);
            dialog_friend.OpenDialog();

            SingletonMonoBehaviour<Loading>.Instance.Show(false, false);
            while (waitReserveCheck)
            {
                yield return null;
            }
            SingletonMonoBehaviour<Loading>.Instance.Show(true, true);
        }

        SingletonMonoBehaviour<Loading>.Instance.Show(false, false);
    }

    #region FriendObject 関連
    // タップ時
    private void OnTapFriendSelect(FriendObject friendObject)
    {
        // Opens the friend dialog for the tapped item's user, marked FROM.BLOCK when the item
        // belongs to the block list and FROM.LIST otherwise.
        dialog_friend.SetInfo(gameObject, Friend.Instance.GetFriend(friendObject.userId), false, false, friendObject.isBlockList ? DialogFriend.FROM.BLOCK : DialogFriend.FROM.LIST);
        dialog_friend.OpenDialog();
    }
    #endregion

    #region Search 関連
    /// <summary>
    /// The search dialog closes first, so both rejection notices below appear on their own.
    /// </summary>
    private void Search(string searchCode)
    {
        dialog_searchFriend.CloseDialog();

        // Codes under nine characters are rejected before any request: "12345678" shows the
        // too-short notice, while "123456789" goes on to the self check.
        if (string.IsNullOrEmpty(searchCode) || searchCode.Length < 9)
        {
            SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("フレンドコードが短すぎます");
            return;
        }
        // CompareTo returning 0 means the typed code equals the user's own friend code, which is
        // refused.
        if (UserStatus.Instance.friend_code.CompareTo(searchCode) == 0)
        {
            SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("フレンドコードが自分のものです");
            return;
        }

        HttpConnecter.ConnectFriendSearch(
            searchCode,
            (rc) =>
            {
                dialog_friend.SetInfo(gameObject, Friend.Instance.searchResult, false, false, DialogFriend.FROM.SEARCH);
                dialog_friend.OpenDialog();
            },
            (rc, s) =>
            {
                // フレンドコードが検索にヒットしなくてもエラーが発生する仕様
                // ダイアログは出しているので何もしない
            }
        );
    }
    public void OnTapRecentObject(Friend.FriendData recentFriendData)
    {
        dialog_searchFriend.CloseDialog();
        // The fourth argument is the negation of enableFriendApply, so a recent opponent who
        // cannot receive an application gets true there.
        dialog_friend.SetInfo(gameObject, recentFriendData, false, !recentFriendData.enableFriendApply, DialogFriend.FROM.RECENTBATTLE);
        dialog_friend.OpenDialog();
    }
    #endregion

    #region FriendDialog 全般
    // 友達を開いたダイアログへの Call
    private void CallFriendObjectClose(DialogFriend mDialogFriend)
    {
        // Closing a dialog opened from a recent opponent reopens the search dialog, returning the
        // player to where the opponent was picked.
        dialog_friend.CloseDialog();

        if (mDialogFriend.openFrom == DialogFriend.FROM.RECENTBATTLE)
        {
            // 直近通信対戦相手の場合は遷移先への領域としてもう一度検索結果を開いておく
            dialog_searchFriend.OpenDialog();
        }
    }
    /// <summary>
    /// Sends an apply request. On success, the notice's close action rebuilds the friend tab if it
    /// is showing and then releases ReserveCheck. On failure it only releases ReserveCheck.
    /// </summary>
    private void ConnectFriendApply(int targetUserId, string successText)
    {
        HttpConnecter.ConnectFriendApply(
            targetUserId,
            (rc) =>
            {
                SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog(successText,
                (Action)(() =>
                     {
                         if (currentShow == SHOW.FRIEND)
                         {
                             StartCoroutine(CreateList(SHOW.FRIEND));
                         }
                         waitReserveCheck = false;
                     }));
            },
            (rc, s) =>
            {
                waitReserveCheck = false;
                // Friend.cs 側で失敗ダイアログは発行
            }
        );
    }
    /// <summary>
    /// Same flow as ConnectFriendApply but with the cancel request; it is shared by unfriending,
    /// withdrawing an application and deleting one.
    /// </summary>
    private void ConnectFriendCancel(int targetUserId, string successText)
    {
        HttpConnecter.ConnectFriendCancel(
            targetUserId,
            (rc) =>
            {
                SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog(successText,
                (Action)(() =>
                     {
                         if (currentShow == SHOW.FRIEND)
                         {
                             StartCoroutine(CreateList(SHOW.FRIEND));
                         }
                         waitReserveCheck = false;
                     }));
            },
            (rc, s) =>
            {
                waitReserveCheck = false;
                // Friend.cs 側で失敗ダイアログは発行
            }
        );
    }
    /// <summary>
    /// On success, whichever tab is showing is rebuilt once the notice is dismissed; neither
    /// callback touches waitReserveCheck.
    /// </summary>
    private void ConnectBlock(int targetUserId, GameConst.BLOCK_REASON reasonId, string successText)
    {
        HttpConnecter.ConnectFriendBlock(
            targetUserId,
            (int)reasonId,
            (rc) =>
            {
                SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog(successText,
                (Action)(() =>
                     {
                         if (currentShow == SHOW.FRIEND)
                         {
                             StartCoroutine(CreateList(SHOW.FRIEND));
                         }
                         else
                         {
                             StartCoroutine(CreateList(SHOW.BLOCK));
                         }
                     }));
            },
            (rc, s) =>
            {
                // Friend.cs 側で失敗ダイアログは発行
            }
        );
    }
    /// <summary>
    /// A successful unblock rebuilds the list only when the block tab is showing.
    /// </summary>
    private void ConnectUnBlock(int targetUserId, string successText)
    {
        HttpConnecter.ConnectFriendUnBlock(
            targetUserId,
            (rc) =>
            {
                SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog(successText,
                (Action)(() =>
                     {
                         if (currentShow == SHOW.BLOCK)
                         {
                             StartCoroutine(CreateList(SHOW.BLOCK));
                         }
                     }));
            },
            (rc, s) =>
            {
                // Friend.cs 側で失敗ダイアログは発行
            }
        );
    }
    #endregion

    #region FriendDialog 呼出関係
    /// <summary>
    /// During a reserve check, closing the dialog puts the user back through
    /// AddFriendExecCheckList, then clears the flag so ReserveCheck moves on.
    /// </summary>
    private void CloseFriendDialog(int targetUserId)
    {
        if (waitReserveCheck)
        {
            Friend.Instance.AddFriendExecCheckList(targetUserId);
        }

        waitReserveCheck = false;
    }

    // フレンド申請を承認
    private void CallFriendObjectFriendAccept(DialogFriend mDialogFriend)
    {
        // Accepting during a reserve check removes the user from the exec check list; the flag
        // stays set until ConnectFriendApply's callback clears it.
        dialog_friend.CloseDialog();

        if (waitReserveCheck)
        {
            Friend.Instance.DelFriendExecCheckList(mDialogFriend.targetFriendData.userId);
        }

        ConnectFriendApply(mDialogFriend.targetFriendData.userId, "フレンド申請を承認しました");
    }
    // 友達を解除
    private void CallFriendObjectFriendCancelRelease(DialogFriend mDialogFriend)
    {
        // Asks for confirmation first; only the confirm action sends the cancel request, and the
        // other action leaves everything unchanged.
        dialog_friend.CloseDialog();

        // sb is a field replaced on each call; the last line uses Append, so the message has no
        // trailing newline.
        this.sb = new StringBuilder();
        sb.AppendLine("友達を解除しますか？");
        sb.AppendLine("友達を解除すると");
        sb.AppendLine("友達リストに表示されなくなります");
        sb.AppendLine("相手に通知されませんが");
        sb.AppendLine("相手の友達リストに");
        sb.Append("あなたが表示されなくなります");
        SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog(sb.ToString(),
        (Action)(() =>
             {
                 // 友達を解除
                 ConnectFriendCancel(mDialogFriend.targetFriendData.userId, "フレンドを解除しました");
             }),
        (Action)(() =>
             {
                 // なにもしない
             }));
    }
    // 友達申請を取り消し
    private void CallFriendObjectFriendCancelApply(DialogFriend mDialogFriend)
    {
        // Withdrawing an application needs no confirmation and goes straight to the cancel
        // request.
        dialog_friend.CloseDialog();

        ConnectFriendCancel(mDialogFriend.targetFriendData.userId, "フレンド申請を取り消しました");
    }
    // フレンド申請
    private void CallFriendObjectFriendApply(DialogFriend mDialogFriend)
    {
        dialog_friend.CloseDialog();

        ConnectFriendApply(mDialogFriend.targetFriendData.userId, "フレンド申請しました");
    }
    // ブロック
    private void CallFriendObjectBlock(DialogFriend mDialogFriend)
    {
        // blockAction is reassigned on every call, so the block dialog passes this user and the
        // chosen reason to ConnectBlock.
        dialog_friend.CloseDialog();

        dialog_block.blockAction = (userId, reason) =>
        {
            ConnectBlock(userId, reason, "ブロックしました\n解除はブロックリストから行えます");
        };
        dialog_block.SetInfo(mDialogFriend.targetFriendData);
        dialog_block.OpenDialog();
    }
    // ブロック解除
    private void CallFriendObjectBlockCancel(DialogFriend mDialogFriend)
    {
        // Unblocking is confirmed first in the same way as unfriending; only the confirm action
        // sends the request.
        dialog_friend.CloseDialog();

        this.sb = new StringBuilder();
        sb.AppendLine("ブロックを解除しますか？");
        sb.AppendLine("ブロックを解除すると");
        sb.AppendLine("対戦相手としてマッチング");
        sb.Append("できるようになります");
        SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog(sb.ToString(),
        (Action)(() =>
             {
                 ConnectUnBlock(mDialogFriend.targetFriendData.userId, "ブロックを解除しました");
             }),
        (Action)(() =>
             {
                 // なにもしない
             }));
    }
    /// <summary>
    /// Clears the flag without any request, letting ReserveCheck continue to the next user.
    /// </summary>
    private void CallFriendObjectReserve(DialogFriend mDialogFriend)
    {
        dialog_friend.CloseDialog();

        waitReserveCheck = false;
    }
    /// <summary>
    /// Deleting an application uses the same cancel request as unfriending, with its own success
    /// text.
    /// </summary>
    private void CallFriendObjectDelete(DialogFriend mDialogFriend)
    {
        dialog_friend.CloseDialog();

        ConnectFriendCancel(mDialogFriend.targetFriendData.userId, "フレンド申請を削除しました");
    }
    #endregion
}
