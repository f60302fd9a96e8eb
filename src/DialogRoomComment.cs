/*
 * Dialog whose submit and adjust buttons forward taps to callbacks assigned by the caller, with
 * SetText filling its label. Neither button closes the dialog itself.
 */
using System;
using UnityEngine;


/// <summary>
/// DialogRoomComment
/// </summary>
public class DialogRoomComment : DialogBase
{
	[SerializeField] private MyInputDetector btn_submit = default;
	[SerializeField] private MyInputDetector btn_adjust = default;

	public UILabel label_text;
	public System.Action submitAction;
	public System.Action adjustAction;

	//===================================================

	//=========================================================================================

	/// <summary>
	/// 上位で勝手に呼ばれる
	/// </summary>
	protected override void OverStart()
	{
		// Only the second handler does anything; an unassigned submitAction or adjustAction is
		// skipped rather than treated as an error.
		btn_submit.EntryTapAction(
			() => {
			},
			() => {
				submitAction?.Invoke();
			}
		);
		btn_adjust.EntryTapAction(
			() => {
			},
			() => {
				adjustAction?.Invoke();
			}
		);
	}

	/// <summary>
	/// テキストセット
	/// </summary>
	/// <param name="text"></param>
	public void SetText(string text)
	{
		label_text.text = text;
	}
}
