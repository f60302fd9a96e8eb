/*
 * Dialog of seven buttons; each plays the decision sound, closes the dialog and then raises its
 * own callback so the caller can carry out the chosen forced action. A callback left unassigned is
 * skipped.
 */
using System;
using UnityEngine;


/// <summary>
/// DialogRoomForceStage
/// </summary>
public class DialogRoomForceStage : DialogBase
{
	/// <summary>
	/// Each button is paired with the Action field declared right after it.
	/// </summary>
	[SerializeField] private MyInputDetector btn_execute = default;
	public System.Action execAction;
	[SerializeField] private MyInputDetector btn_raid = default;
	public System.Action raidAction;
	[SerializeField] private MyInputDetector btn_sibou = default;
	public System.Action sibouAction;
	[SerializeField] private MyInputDetector btn_totu = default;
	public System.Action totuAction;
	[SerializeField] private MyInputDetector btn_reviveExecute = default;
	public System.Action reviveExecuteAction;
	[SerializeField] private MyInputDetector btn_reviveRaid = default;
	public System.Action reviveRaidAction;
	[SerializeField] private MyInputDetector btn_santaWin = default;
	public System.Action santaWinAction;
	

	/// <summary>
	/// 上位で勝手に呼ばれる
	/// </summary>
	protected override void OverStart()
	{
		btn_execute.EntryTapAction(
			() => {
				PlaySe(SoundStore.LIST.SE_DECISION);
			},
			() => {
				// In every handler here, closing comes before the callback, so anything the
				// callback opens follows this dialog's close request.
				CloseDialog();
				execAction?.Invoke();
			}
		);

		btn_raid.EntryTapAction(
			() => {
				PlaySe(SoundStore.LIST.SE_DECISION);
			},
			() => {
				CloseDialog();
				raidAction?.Invoke();
			}
		);

		btn_sibou.EntryTapAction(
			() => {
				PlaySe(SoundStore.LIST.SE_DECISION);
			},
			() => {
				CloseDialog();
				sibouAction?.Invoke();
			}
		);

		btn_totu.EntryTapAction(
			() => {
				PlaySe(SoundStore.LIST.SE_DECISION);
			},
			() => {
				CloseDialog();
				totuAction?.Invoke();
			}
		);

		btn_reviveExecute.EntryTapAction(
			() => {
				PlaySe(SoundStore.LIST.SE_DECISION);
			},
			() => {
				CloseDialog();
				reviveExecuteAction?.Invoke();
			}
		);

		btn_reviveRaid.EntryTapAction(
			() => {
				PlaySe(SoundStore.LIST.SE_DECISION);
			},
			() => {
				CloseDialog();
				reviveRaidAction?.Invoke();
			}
		);

		btn_santaWin.EntryTapAction(
			() => {
				PlaySe(SoundStore.LIST.SE_DECISION);
			},
			() => {
				CloseDialog();
				santaWinAction?.Invoke();
			}
		);
	}
}
