/*
 * Holds one help button, which plays the decision sound and opens the icon help through
 * HttpConnecter.
 */
using UnityEngine;

public class DialogConfirmNgIcon : DialogBase
{
    [SerializeField] private MyInputDetector btn_help;

    // ==================================================================.
    protected override void OverStart()
    {
        btn_help.EntryTapAction(() => { SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION), false); }, () => { HttpConnecter.OpenHelpIcon(); });
    }
}
