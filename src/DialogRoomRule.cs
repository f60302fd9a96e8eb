/*
 * A rule dialog that sizes its frame to the room's characters and rules. In local games it also
 * centres itself and keeps the shade hidden. It slides in or out with DOTween.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

public class DialogRoomRule : DialogRuleBase
{
	[SerializeField]
	private UIWidget dialogFrame;

	float initY;
	bool inScreen = false;

	public void SetRoomInfo(int rulePlayerNum, List<int> charaList, int[] ruleList)
	{
	    SetRoomRuleCharas(charaList);
	    SetRoomRules(charaList, ruleList);
		SetDialogRect(dialogFrame);
		// ボタンの高さ調整
		btn_close.transform.localPosition = Utility.setVectorY(btn_close.transform.localPosition, ((totalHeight - buttonHeight)/2f) - edge + 22);

		// ローカルゲームの時は中央に寄せる
		if (TemporaryData.Instance.IsLocalGame())
		{
			// Centres the frame vertically: a totalHeight of 400 gives -160 + 100 = -60. Outside
			// local games initY is never set here and stays at 0, which FrameIn and FrameOut then
			// use.
			initY = -160 + ((600 - totalHeight)/2);
			transform.Find("All").localPosition = Utility.setVectorY(transform.Find("All").localPosition, initY);
		}

		// ローカルゲームの時は影を優先
		if (TemporaryData.Instance.IsLocalGame())
		{
			ruleScrollView.GetComponent<UIPanel>().depth = 7;
		}
		else
		{
			ruleScrollView.GetComponent<UIPanel>().depth = 13;
		}
	}

	public override void OpenDialog()
	{
		base.OpenDialog();

		// ローカルゲームの時は影を表示しない
		if (TemporaryData.Instance.IsLocalGame())
		{
			// Runs after base.OpenDialog, so in local games hiding the shade is the last step.
			CloseShade();
		}
	}

	// 画面内へ
	public void FrameIn(float duration, DG.Tweening.Ease useEase = DG.Tweening.Ease.OutCirc)
	{
		// inScreen turns repeat calls into no-ops. The panel jumps to 1200 below initY and tweens
		// up to it; FrameOut below does the reverse.
		if (!inScreen)
		{
			// 位置調整して実行
			transform.Find("All").localPosition = Utility.setVectorY(transform.Find("All").localPosition, initY - 1200);
			transform.Find("All").DOLocalMoveY(initY, duration).SetEase(useEase);
			inScreen = true;
		}
	}

	// 画面外へ
	public void FrameOut(float duration, DG.Tweening.Ease useEase = DG.Tweening.Ease.OutCirc)
	{
		if (inScreen)
		{
			// 位置調整して実行
			transform.Find("All").localPosition = Utility.setVectorY(transform.Find("All").localPosition, initY);
			transform.Find("All").DOLocalMoveY(initY - 1200, duration).SetEase(useEase);
			inScreen = false;
		}
	}
}
