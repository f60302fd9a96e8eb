/*
 * Runs first-time user setup. OverStart writes the welcome text, shows a placeholder name and
 * disables the close button until a name is typed. The name button opens the keyboard; its
 * callback shows the name or a warning, enables close only for a non-empty name, and passes the
 * name to changeNameAction when r is true. The icon and transfer buttons only forward to their
 * callbacks, while SetIcon and InitIcon fill the icon from IconManager.
 */
using UnityEngine;
using System.Text;

public class DialogCreateUser : DialogBase
{
    [SerializeField] private MyInputDetector btn_changeName;
    [SerializeField] private MyInputDetector btn_changeIcon;
    [SerializeField] private MyInputDetector btn_transfer;
    [SerializeField] private UILabel label_firstText;
    [SerializeField] private UILabel label_secondText;
    [SerializeField] private UILabel label_userName;
    [SerializeField] private UITexture icon;
    public System.Action<string> changeNameAction;
    public System.Action changeIconAction;
    public System.Action transferAction;

    // ==================================================================.
    protected override void OverStart()
    {
        StringBuilder sb = new StringBuilder();
        sb.Append("ようこそ 「");
        sb.Append("人狼ジャッジメント");
        sb.Append("」へ");
        label_firstText.text = sb.ToString();
        sb = new StringBuilder();
        sb.AppendLine("あなたのアイコンと名前を決めてください");
        sb.AppendLine("以前のデータ（お客様コード）を");
        sb.AppendLine("お持ちの方は「引継ぎ」を");
        sb.Append("選択してください");
        label_secondText.text = sb.ToString();
        label_userName.text = UserStatus.Instance.name_user;
        label_userName.text = "(ニックネーム)";
        btn_close.GetComponent<NGUIButton>().SetActive(false, true);
        btn_changeName.EntryTapAction(() => { SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION), false); }, () => {
            // The keyboard edits label_userName, limited to ConfigConst.USERNAME_LENGTH
            // characters.
            SingletonMonoBehaviour<KeyboardManager>.Instance.OpenKeyboard(string.Empty, label_userName, ConfigConst.USERNAME_LENGTH, (r, s) => {
                // Empty input shows a warning, restores the placeholder and keeps close disabled.
                if(string.IsNullOrEmpty(s))
                {
                    SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("1文字以上の名前を\n入力してください", null);
                    label_userName.text = "(ニックネーム)";
                }
                else
                {
                    label_userName.text = s;
                }
                btn_close.GetComponent<NGUIButton>().SetActive(!string.IsNullOrEmpty(s), true);
                // The name is reported only when r is true, even though the label already shows
                // it.
                if(r && changeNameAction != null) { changeNameAction(s); }
            }, TouchScreenKeyboardType.Default);
        });
        btn_changeIcon.EntryTapAction(() => { SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION), false); }, () => { if(changeIconAction != null) { changeIconAction(); } });
        btn_transfer.EntryTapAction(() => { SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION), false); }, () => { if(transferAction != null) { transferAction(); } });
        // Registers a close handler that refuses to close while the label is empty, and otherwise
        // closes the dialog and then calls closeAction.
        if(btn_close != null)
        {
            btn_close.EntryTapAction(
            () => { PlaySe(SoundStore.LIST.SE_CANCEL); },
            () => {
                if(string.IsNullOrEmpty(label_userName.text))
                {
                    SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("名前を入力してください", null);
                    return;
                }
                CloseDialog();
                if(closeAction != null) { closeAction(); }
            });
        }
    }
    public void SetIcon()
    {
        // Shows IconManager's temporary icon; InitIcon below asks it for the default icon instead.
        icon.mainTexture = SingletonMonoBehaviour<IconManager>.Instance.icon_tmp;
    }
    public void InitIcon()
    {
        SingletonMonoBehaviour<IconManager>.Instance.GetIconDefault(icon);
    }
}
