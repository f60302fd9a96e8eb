/*
 * Adds two action buttons to DialogBase. Each button plays the decision sound and then runs
 * execAAction or execBAction, doing nothing when that action is null.
 */
using UnityEngine;

public class DialogThreeButton : DialogBase {
	[SerializeField]
	private MyInputDetector btn_execA;
	[SerializeField]
	private MyInputDetector btn_execB;

    public System.Action execAAction = null;
    public System.Action execBAction = null;

	protected override void OverStart() {
		btn_execA.EntryTapAction (() => {
			PlaySe (SoundStore.LIST.SE_DECISION);
		}, () => {
			if (execAAction != null) execAAction();
		});
		btn_execB.EntryTapAction (() => {
			PlaySe (SoundStore.LIST.SE_DECISION);
		}, () => {
			if (execBAction != null) execBAction();
		});
	}
}
