using UnityEngine;

/// <summary>
/// 注意喚起(ダイアログ)のクラス
/// </summary>
public class DialogMannerAttension : DialogBase {
	/// <summary>
	/// ヘルプボタン
	/// </summary>
	[SerializeField]
	MyInputDetector btn_help;

	/// <summary>
	/// 初期化
	/// </summary>
	protected override void OverStart() {
		// 決定音を鳴らしヘルプページを開く
		btn_help.EntryTapAction (() => {
			SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION));
		}, () => {
			// Opens the manner help page without closing the dialog.
			HttpConnecter.OpenHelpManner();
		});
	}
}
