using UnityEngine;
using System;

/// <summary>
/// 屋敷の閉鎖(ホスト)用のダイアログのクラス
/// </summary>
public class DialogRoomClose : DialogBase {
	/// <summary>
	/// 「はい」用のボタン
	/// </summary>
	[SerializeField]
	MyInputDetector btn_delete;

	/// <summary>
	/// 「はい」が押された際にコールバックされる
	/// </summary>
	public Action onTapDeleteAction;

	/// <summary>
	/// 初期化
	/// </summary>
	protected override void OverStart() {
		// ボタン設定
		btn_delete.EntryTapAction (() => {
			PlaySe(SoundStore.LIST.SE_DECISION);
		},() => {
			// Closes before the callback, so the delete handler runs with this dialog already
			// dismissed.
			CloseDialog();
			if(onTapDeleteAction != null) {
				onTapDeleteAction();
			}
		});
	}
}
