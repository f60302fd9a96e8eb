/*
 * Reason picker that builds one button per BLOCK_REASON value on start. After closing, it reports
 * the tapped value through reasonAction.
 */
using System;
using UnityEngine;

/// <summary>
/// ブロック理由 選択ダイアログ
/// </summary>
public class DialogBlockReason : DialogBase
{
	[SerializeField]
	private MyInputDetector btn_reason_org;

	[SerializeField]
	private NGUIScrollView reasonView;

	[SerializeField]
	private Transform reasonViewOffset;

	public Action<GameConst.BLOCK_REASON> reasonAction;

	protected override void OverStart()
	{
		int j = 0;
		foreach(GameConst.BLOCK_REASON sample in System.Enum.GetValues(typeof(GameConst.BLOCK_REASON)))
		{
			MyInputDetector button = null;
			// The first value reuses the template button and later values get clones of it; for
			// example, the third button sits 160 units below the template.
			if(j == 0)
			{
				button = btn_reason_org;
			}
			else
			{
				button = Instantiate(btn_reason_org) as MyInputDetector;
			}

			button.transform.parent = reasonViewOffset;
			button.transform.localScale = Vector3.one;
			button.transform.localPosition = btn_reason_org.transform.localPosition + Vector3.down * 80 * j;

			// ボタンに各データを登録してく
			button.GetComponent<NGUIButton>().SetTextLabel(GameConst.BLOCK_REASON_TEXT(sample));

			button.EntryTapAction(()=>
			{
				PlaySe(SoundStore.LIST.SE_DECISION);
			},
			()=>
			{
				Decide(sample);
			});

			j++;
		}
	}

	public override void OpenDialog()
	{
		base.OpenDialog();

		// サイズ調整
		reasonView.transform.localPosition = Vector3.back;		// 表示上位置を調整
		// Resetting the clip offset and updating the position scrolls the list back to its start
		// on each open.
		reasonView.GetComponent<UIPanel>().clipOffset = Vector2.zero;	// スクロールの初期位置を調整
		reasonView.UpdatePosition();
	}

	private void Decide(GameConst.BLOCK_REASON reasonId)
	{
		CloseDialog();

		// アクション
		if(reasonAction != null)
		{
			reasonAction(reasonId);
		}
	}
}
