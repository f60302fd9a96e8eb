/*
 * Builds an invitation text for the chosen mode and shares it through one of three buttons. While
 * the dialog is open it clears ResumeChecker.resumeConnect and puts back the saved value on close,
 * so OpenDialog must come before CloseDialog. Each share tap raises
 * PhotonNetwork.BackgroundTimeout to 180 and leaves a resumeAction that sets it back to 5 once
 * ResumeChecker runs it. SetMode and SetKeyword only store values; getMessage reads them at tap
 * time.
 */
using System.Text;
using UnityEngine;

public class DialogInviteFriend : DialogBase
{
    public enum MODE
    {
        INVITE_KEYWORD,        // 言葉CP
        INVITE_FRIEND,         // 友達CP
        INVITE_ROOM,           // 友達対戦招待
    }

    /// <summary>
    /// Without a SetMode call the message is the friend-code invitation.
    /// </summary>
    private MODE currentMode = MODE.INVITE_FRIEND;

    [SerializeField]
    private MyInputDetector btn_line;
    [SerializeField]
    private MyInputDetector btn_twitter;
    [SerializeField]
    private MyInputDetector btn_mail;

    public void SetMode(MODE setMode)
    {
        currentMode = setMode;
    }

    private bool currentResumeConnect;
    private string roomKeyword;

    /// <summary>
    /// 合言葉表示時の合言葉
    /// </summary>
    /// <param name="roomKeyword"></param>
    public void SetKeyword(string roomKeyword)
    {
        this.roomKeyword = roomKeyword;
    }

    public override void OpenDialog()
    {
        currentResumeConnect = SingletonMonoBehaviour<ResumeChecker>.Instance.resumeConnect;
        SingletonMonoBehaviour<ResumeChecker>.Instance.resumeConnect = false;
        OpenShade();
        // The dialog content must sit under a direct child named All; Transform.Find returns null
        // when there is none.
        base.transform.Find("All").gameObject.SetActive(true);
    }

    public override void CloseDialog()
    {
        SingletonMonoBehaviour<ResumeChecker>.Instance.resumeConnect = currentResumeConnect;
        CloseShade();
        base.transform.Find("All").gameObject.SetActive(false);
    }

    private string getTitle()
    {
        return "【人狼】で遊ぼう！";
    }
    /// <summary>
    /// The header line is followed by the mode lines (the player's friend code, the room keyword,
    /// or a fixed room line), a blank line, two fixed lines, and a final line with a link and
    /// hashtag that has no trailing newline.
    /// </summary>
    private string getMessage()
    {
        StringBuilder sb = new StringBuilder();

        sb.AppendLine("【人狼】で遊ぼう！");

        if (currentMode == MODE.INVITE_FRIEND)
        {
            sb.AppendLine("人狼をネットで対戦できるアプリがでたよ");
            sb.Append("ID:「 ");
            sb.Append(UserStatus.Instance.friend_code);
            sb.AppendLine(" 」で友達検索してね");
        }
        else if (currentMode == MODE.INVITE_KEYWORD)
        {
            sb.AppendLine("【合言葉対戦】モードで部屋をつくって待ってるよ。");
            sb.Append("合言葉は「 ");
            // A null roomKeyword appends nothing, leaving the quotes empty.
            sb.Append(roomKeyword);
            sb.AppendLine(" 」だよ");
        }
        else if (currentMode == MODE.INVITE_ROOM)
        {
            sb.AppendLine("【友達対戦】モードで部屋をつくって待ってるよ。");
        }

        sb.AppendLine();
        sb.AppendLine("役職５０種類以上＆２０人対戦可能！");
        sb.AppendLine("友達と通信対戦で人狼をしよう！");
        sb.Append("【");
        sb.Append("人狼ジャッジメント");
        sb.Append("】=> ");
        sb.Append("https://www.game.example/sns/jrvs.html");
        sb.Append(" #");
        sb.Append("人狼ジャッジメント");

        return sb.ToString();
    }

    protected override void OverStart()
    {

        btn_line.EntryTapAction(() =>
        {
            SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION));
        },
        () =>
        {
            // ロスト回避のためにデフォルト値を設定
            PhotonNetwork.BackgroundTimeout = 180f;

            SingletonMonoBehaviour<ResumeChecker>.Instance.resumeAction = () =>
            {
                // ロスト回避の設定を解除
                PhotonNetwork.BackgroundTimeout = 5f;
            };

            // The timeout is raised before the share call and lowered only by resumeAction, so it
            // stays at 180 until ResumeChecker runs that action.
            HttpConnecter.TsubuyakiLine(getTitle(), getMessage());
        });

        btn_twitter.EntryTapAction(() =>
        {
            SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION));
        },
        () => {
            // ロスト回避のためにデフォルト値を設定
            PhotonNetwork.BackgroundTimeout = 180f;

            SingletonMonoBehaviour<ResumeChecker>.Instance.resumeAction = () =>
            {
                // ロスト回避の設定を解除
                PhotonNetwork.BackgroundTimeout = 5f;
            };

            HttpConnecter.TsubuyakiTwitter(getTitle(), getMessage());
        });

        btn_mail.EntryTapAction(() =>
        {
            SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION));
        },
        () =>
        {
            // ロスト回避のためにデフォルト値を設定
            PhotonNetwork.BackgroundTimeout = 180f;

            SingletonMonoBehaviour<ResumeChecker>.Instance.resumeAction = () =>
            {
                // ロスト回避の設定を解除
                PhotonNetwork.BackgroundTimeout = 5f;
            };

            HttpConnecter.TsubuyakiMail(getTitle(), getMessage());
        });
    }
}
