/*
 * Confirmation dialog with a main text, a subtext and one button; tapping the button closes the
 * dialog and then runs progressAction. SetText resizes the frame to fit the printed text and
 * positions the labels and buttons around its center.
 */
using System;
using UnityEngine;


/// <summary>
/// DialogRoomConfirmTalent
/// </summary>
public class DialogRoomConfirmTalent : DialogBase
{
	[SerializeField] private UIWidget frame = default;
	[SerializeField] private MyInputDetector btn_progress = default;

	public UILabel label_text;
	public UILabel label_text_sub;
	public System.Action progressAction;

	//=========================================================================================
	//=========================================================================================
	//=========================================================================================

	/// <summary>
	/// 上位で勝手に呼ばれる
	/// </summary>
	protected override void OverStart()
	{
		btn_progress.EntryTapAction(
			() => {
			},
			() => {
				CloseDialog();
				progressAction?.Invoke();
			}
		);
	}

	/// <summary>
	/// テキストセット
	/// </summary>
	/// <param name="text"></param>
	public void SetText(string text, string subText)
	{
		label_text.text = text;
		label_text_sub.text = subText;

		//サイズ調整
		float spaceTop = 35;
		float spaceBottom = 20;
		float spaceNextText = 20;

		int heightText  = (int)label_text.printedSize.y;
		int heightText2 = (int)label_text_sub.printedSize.y;
		int heightBtn   = (int)NGUIMath.CalculateRelativeWidgetBounds(btn_progress.transform, true).size.y;

		// Height is both text heights, top and bottom margins, three text gaps and the button,
		// e.g. texts of 40 and 30 with a 60 button give 40+30+35+20+60+60 = 245, placing the main
		// text at 87.5, the subtext at 27.5 and both buttons at -72.5.
		int totalHeight = heightText + heightText2 + (int)spaceTop + (int)spaceBottom + (int)spaceNextText*3 + heightBtn;

		frame.height = totalHeight;

		//Y位置調整
		label_text.transform.localPosition = label_text.transform.localPosition.setVectorY(totalHeight/2.0f - spaceTop);
		label_text_sub.transform.localPosition = label_text_sub.transform.localPosition.setVectorY(totalHeight/2.0f - spaceTop - heightText - spaceNextText);
		btn_progress.transform.localPosition = btn_progress.transform.localPosition.setVectorY(-totalHeight/2.0f + spaceBottom + heightBtn/2.0f);

		btn_close.transform.localPosition = btn_close.transform.localPosition.setVectorY(-totalHeight/2.0f + spaceBottom + heightBtn/2.0f);

		
	}

}
