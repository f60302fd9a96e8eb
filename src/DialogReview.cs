/*
 * Asks the player for a review with fixed text and two buttons. Each button plays the decision
 * sound, closes the dialog, then calls its callback if one is set.
 */
using System;
using System.Text;
using UnityEngine;

/// <summary>
/// レビューのお願い画面(ダイアログ)のクラス
/// </summary>
public class DialogReview : DialogBase {
	/// <summary>
	/// はい
	/// </summary>
	[SerializeField]
	MyInputDetector btn_yes;

	/// <summary>
	/// あとで
	/// </summary>
	[SerializeField]
	MyInputDetector btn_later;

	/// <summary>
	/// テキスト表示用のラベル
	/// </summary>
	[SerializeField]
	UILabel label_text;

	/// <summary>
	/// Called after the dialog closes when the yes button is tapped.
	/// </summary>
	public Action yesAction;

	/// <summary>
	/// 「あとで」を選んだ際に呼ばれるコールバック
	/// </summary>
	public Action laterAction;

	/// <summary>
	/// 初期化
	/// </summary>
	protected override void OverStart() {
		// ボタン初期化
		btn_yes.EntryTapAction (() => {
			SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION));
		}, () => {
			CloseDialog ();
			
			if (yesAction != null) {
				yesAction ();
			}
		});

		btn_later.EntryTapAction(() => {
			SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION));
		}, () => {
			CloseDialog ();

			if(laterAction != null) {
				laterAction();
			}
		});

		// テキスト
		StringBuilder stb = new StringBuilder();
		// AppendLine ends each line with a newline; the final Append adds none, so the label has
		// no trailing blank line.
		stb.AppendLine("まだ遊んでいない人々に向けて");
		stb.AppendLine("レビューをお願いします。");
		stb.AppendLine("たくさんの人が遊ぶと");
		stb.Append("「");
		stb.Append("人狼ジャッジメント");
		stb.AppendLine("」が");
		stb.Append("もっと楽しくなります！");
		label_text.text = stb.ToString();
	}
}
