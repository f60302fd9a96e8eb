/*
 * A menu dialog whose four buttons each close the menu and open the shared log dialog in one view:
 * normal, event, state or RPC. The log dialog's closeAction points back at this menu's OpenDialog,
 * so closing any log view returns here.
 */
using UnityEngine;

public class DialogRoomPhotonLogMaster : DialogBase
{
	[SerializeField]
	protected MyInputDetector btn_open_normal;
	[SerializeField]
	protected MyInputDetector btn_open_event;
	[SerializeField]
	protected MyInputDetector btn_open_state;
	[SerializeField]
	protected MyInputDetector btn_open_rpc;
	[SerializeField]
	protected DialogRoomPhotonLog dialog;

	protected override void OverStart()
	{
		// The press callbacks are empty; only the release callback acts.
		btn_open_normal.EntryTapAction(
			() =>
			{
			},
			() =>
			{
				CloseDialog();
				dialog.OpenDialog(DialogRoomPhotonLog.SHOWTYPE.NORMAL);
			}
		);
		btn_open_event.EntryTapAction(
			() =>
			{
			},
			() =>
			{
				CloseDialog();
				dialog.OpenDialog(DialogRoomPhotonLog.SHOWTYPE.EVENT);
			}
		);
		btn_open_state.EntryTapAction(
			() =>
			{
			},
			() =>
			{
				CloseDialog();
				dialog.OpenDialog(DialogRoomPhotonLog.SHOWTYPE.STATE);
			}
		);
		btn_open_rpc.EntryTapAction(
			() =>
			{
			},
			() =>
			{
				CloseDialog();
				dialog.OpenDialog(DialogRoomPhotonLog.SHOWTYPE.RPC);
			}
		);

		dialog.closeAction = OpenDialog;
	}
}
