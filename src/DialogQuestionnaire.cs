using UnityEngine;
using System;

/// <summary>
/// アンケート用のダイアログのクラス
/// </summary>
public class DialogQuestionnaire : DialogBase {
	/// <summary>
	/// はい
	/// </summary>
	[SerializeField]
	MyInputDetector btn_yes;

	/// <summary>
	/// 表示するテキスト
	/// </summary>
	[SerializeField]
	UILabel label_text;

	/// <summary>
	/// 「はい」を選んだ際に呼ばれるコールバック
	/// </summary>
	public Action yesAction;

	/// <summary>
	/// 初期化
	/// </summary>
	protected override void OverStart() {
		// ボタン初期化
		btn_yes.EntryTapAction (() => {
			SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION) );
		}, () => {
			// Closes before yesAction, matching the other confirmation dialogs.
			CloseDialog();
			if(yesAction != null) {
				yesAction();
			}
		});

		// テキスト
		label_text.text = "「人狼ジャッジメント」は楽しいですか？";
	}
}
