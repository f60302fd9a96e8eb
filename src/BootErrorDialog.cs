using System;
using UnityEngine;

/// <summary>
/// Shown at boot when the previous boot stopped part way. Close goes on with the boot; help and
/// contact run their actions with the dialog left open.
/// </summary>
public class BootErrorDialog : DialogBase
{
	[SerializeField]
	private MyInputDetector btn_help;

	[SerializeField]
	private MyInputDetector btn_toiawase;

	public Action helpAction;
	public Action toiawaseAction;

	protected override void OverStart()
	{
		btn_help.EntryTapAction(() => {
			PlaySe(SoundStore.LIST.SE_DECISION);
		}, () => {
			if (helpAction != null) {
				helpAction();
			}
		});

		btn_toiawase.EntryTapAction(() => {
			PlaySe(SoundStore.LIST.SE_DECISION);
		}, () => {
			if (toiawaseAction != null) {
				toiawaseAction();
			}
		});
	}
}
