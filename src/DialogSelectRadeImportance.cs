/*
 * Asks the user to rate importance for one other user. SetInfo stores that user's id and draws the
 * icon, and each level button sends the id and a level to decideAction.
 */
using UnityEngine;

public class DialogSelectRadeImportance : DialogBase {
	[SerializeField]
	private MyInputDetector btn_impotance_high;
	[SerializeField]
	private MyInputDetector btn_impotance_middle;
	[SerializeField]
	private MyInputDetector btn_impotance_low;
	[SerializeField]
	private PlayerRect icon;

    public System.Action<int, int> decideAction;

	private int targetUserId = 0;

	protected override void OverStart () {
		// Close shuts the dialog first and then runs closeAction if one is set.
		btn_close.EntryTapAction (() => {}, () => {
			CloseDialog();
			if (closeAction != null) closeAction();
		});
		// High, middle and low send 3, 2 and 1. targetUserId stays 0 until SetInfo is called.
		btn_impotance_high.EntryTapAction (() => {}, () => {
			if (decideAction != null) decideAction (targetUserId, 3);
		});
		btn_impotance_middle.EntryTapAction (() => {}, () => {
			if (decideAction != null) decideAction (targetUserId, 2);
		});
		btn_impotance_low.EntryTapAction (() => {}, () => {
			if (decideAction != null) decideAction (targetUserId, 1);
		});
	}

	public void SetInfo(int userId) {
		targetUserId = userId;
		JrUtility.SetRectPlayerIcon (false, userId, 2001, icon.icon, icon.frame);
	}
}
