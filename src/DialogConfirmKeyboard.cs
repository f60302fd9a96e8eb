/*
 * Asks the user to confirm keyboard input. SetText shows the text, and the decide and adjust
 * buttons each play the decision sound and call their own callback if set.
 */
using UnityEngine;

public class DialogConfirmKeyboard : DialogBase
{
    [SerializeField] private MyInputDetector btn_decide;
    [SerializeField] private MyInputDetector btn_adjust;
    public UILabel label_text;
    public System.Action decideAction;
    public System.Action adjustAction;

    // ==================================================================.
    protected override void OverStart()
    {
        btn_decide.EntryTapAction(() => { SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION), false); }, () => { if(decideAction != null) { decideAction(); } });
        btn_adjust.EntryTapAction(() => { SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION), false); }, () => { if(adjustAction != null) { adjustAction(); } });
    }
    /// <summary>
    /// label_text is also public, so callers may set it directly; this method does the same
    /// assignment.
    /// </summary>
    public void SetText(string text)
    {
        label_text.text = text;
    }
}
