/*
 * Shows the user's name and transfer code, with mail, screenshot and copy buttons. Each button
 * plays the decision sound first. Mail opens the transfer-code mail through HttpConnecter, and
 * copy puts the code on the clipboard and confirms with a message. The optional callbacks run
 * last, after any built-in work.
 */
using UnityEngine;

public class DialogConfirmCode : DialogBase
{
    [SerializeField] private MyInputDetector btn_mail;
    [SerializeField] private MyInputDetector btn_shot;
    [SerializeField] private MyInputDetector btn_copy;
    [SerializeField] private UILabel label_userName;
    [SerializeField] private UILabel label_code;
    public System.Action mailAction;
    public System.Action shotAction;
    public System.Action copyAction;

    // ==================================================================.
    protected override void OverStart()
    {
        btn_mail.EntryTapAction(() => { SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION), false); }, () => { HttpConnecter.OpenMailTransferCode(); if(mailAction != null) { mailAction(); } });
        btn_shot.EntryTapAction(() => { SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION), false); }, () => { if(shotAction != null) { shotAction(); } });
        // Copies UserStatus.code_transfer directly, not the text shown in label_code.
        btn_copy.EntryTapAction(() => { SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION), false); }, () => { PluginUtility.instance.CopyText(UserStatus.Instance.code_transfer); SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("お客様コードをコピーしました", null); if(copyAction != null) { copyAction(); } });
    }
    /// <summary>
    /// Only sets the two labels; the copy button reads its code from UserStatus instead.
    /// </summary>
    public void SetInfo(string userName, string code)
    {
        label_userName.text = userName;
        label_code.text = code;
    }
}
