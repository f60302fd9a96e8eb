/*
 * Confirms an icon change: it shows the temporary icon held by IconManager, and tapping yes plays
 * the decision sound and then calls yesAction if one is set.
 */
using UnityEngine;

public class DialogConfirmChangeIcon : DialogBase
{
    [SerializeField] private MyInputDetector btn_yes;
    [SerializeField] private UITexture tex_icon;
    public System.Action yesAction;

    // ==================================================================.
    protected override void OverStart()
    {
        btn_yes.EntryTapAction(() => { SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION), false); }, () => { if(yesAction != null) { yesAction(); } });
    }
    public void SetInfo()
    {
        // Reads icon_tmp at call time, so the temporary icon must be set before SetInfo is called.
        tex_icon.mainTexture = SingletonMonoBehaviour<IconManager>.Instance.icon_tmp;
    }
}
