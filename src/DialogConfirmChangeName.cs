/*
 * Confirms a name change: SetInfo shows the proposed user name, and tapping yes plays the decision
 * sound and calls yesAction if one is set.
 */
using UnityEngine;

public class DialogConfirmChangeName : DialogBase
{
    [SerializeField] private MyInputDetector btn_yes;
    [SerializeField] private UILabel label_userName;
    public System.Action yesAction;

    // ==================================================================.
    protected override void OverStart()
    {
        btn_yes.EntryTapAction(() => { SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION), false); }, () => { if(yesAction != null) { yesAction(); } });
    }
    public void SetInfo(string userName)
    {
        label_userName.text = userName;
    }
}
