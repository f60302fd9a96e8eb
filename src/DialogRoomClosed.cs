/*
 * Tells a user that the host force-closed the room, showing the host's icon and name in a fixed
 * message. Two buttons play the decision sound and call their callbacks if set. Neither button
 * closes the dialog.
 */
using UnityEngine;
using System;
using System.Text;

/// <summary>
/// 屋敷の閉鎖(ユーザ)用のダイアログのクラス
/// </summary>
public class DialogRoomClosed : DialogBase {
    #region Inspector

    /// <summary>
    /// ブロックするためのボタン
    /// </summary>
    [SerializeField]
    MyInputDetector btn_block;

    /// <summary>
    /// 「はい」が押された際にコールバックされる
    /// </summary>
    public Action onTapBlockAction;

    /// <summary>
    /// 問い合わせ画面への誘導を行う
    /// </summary>
    [SerializeField]
    MyInputDetector btn_toiawase;

    /// <summary>
    /// 問い合わせ画面への誘導が押された際にコールバックされる
    /// </summary>
    public Action onTapToiawaseAction;

    /// <summary>
    /// 追い出したユーザのアイコン
    /// </summary>
    [SerializeField]
    UITexture icon;

    /// <summary>
    /// 追い出したユーザの名前
    /// </summary>
    [SerializeField]
    UILabel label_username;

    /// <summary>
    /// 追い出したユーザの名前の下にあるメッセージ
    /// </summary>
    [SerializeField]
    UILabel label_texttop;

    #endregion

    /// <summary>
    /// 初期化
    /// </summary>
    protected override void OverStart() {
        // Block and inquiry taps leave the dialog open; whatever happens next depends only on the
        // callbacks.
        btn_block.EntryTapAction(() => {
            PlaySe(SoundStore.LIST.SE_DECISION);
        }, () => {
            if(onTapBlockAction != null) {
                onTapBlockAction();
            }
        });
        btn_toiawase.EntryTapAction(() => {
            PlaySe(SoundStore.LIST.SE_DECISION);
        }, () => {
            if(onTapToiawaseAction != null) {
                onTapToiawaseAction();
            }
        });
    }

    /// <summary>
    /// ダイアログのデータをセットする
    /// </summary>
    /// <param name="userId">追い出したユーザのID</param>
    /// <param name="userName">追い出したユーザの名前</param>
    public void SetInfo(int userId, string userName) {
        label_username.text = userName;
        // The icon request gets the user's friend status and TemporaryData's IsListGame flag.
        IconManager.Instance.GetIcon(userId, Friend.Instance.GetFriendStatus(userId), icon, TemporaryData.Instance.IsListGame());

        // Builds the message with userName between fixed lines; the last line uses Append, so no
        // trailing newline is added.
        StringBuilder stb = new StringBuilder();
        stb.AppendLine("不具合があったため");
        stb.Append("ホストの");
        stb.Append(userName);
        stb.AppendLine("によって");
        stb.Append("屋敷が強制的に閉鎖されました");
        label_texttop.text = stb.ToString();
    }
}
