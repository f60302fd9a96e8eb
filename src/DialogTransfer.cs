/*
 * Collects a user name and a customer code and hands both to transferAction. Each change button
 * opens the keyboard bound to its label and keeps the text only when the keyboard reports r as
 * true. The transfer button checks the name and then the code, and shows a prompt for the first
 * empty one instead of calling back.
 */
using UnityEngine;

public class DialogTransfer : DialogBase {
	[SerializeField]
	private MyInputDetector btn_change_name;
	[SerializeField]
	private MyInputDetector btn_change_code;
	[SerializeField]
	private MyInputDetector btn_transfer;
	[SerializeField]
	private UILabel label_userName;
	[SerializeField]
	private UILabel label_code;

	public System.Action<string, string> transferAction;

	/// <summary>
	/// Kept apart from the labels; only these values are checked and sent on transfer.
	/// </summary>
	private string input_name = string.Empty;
	private string input_code = string.Empty;

	protected override void OverStart() {
		btn_change_name.EntryTapAction (() => {
			SoundManager.PlaySe (SoundStore.getSound (SoundStore.LIST.SE_DECISION), false);
		}, () => {
			SingletonMonoBehaviour<KeyboardManager>.Instance.OpenKeyboard(input_name, label_userName
			                                        , ConfigConst.USERNAME_LENGTH, (bool r, string s) => { 
				if (r) input_name = s;
			});
		});
		btn_change_code.EntryTapAction (() => {
			SoundManager.PlaySe (SoundStore.getSound (SoundStore.LIST.SE_DECISION), false);
		}, () => {
			SingletonMonoBehaviour<KeyboardManager>.Instance.OpenKeyboard(input_code, label_code
			                                        , 32, (bool r, string s) => { 
				if (r) input_code = s;
			});
		});
		btn_transfer.EntryTapAction (() => {
			SoundManager.PlaySe (SoundStore.getSound (SoundStore.LIST.SE_DECISION), false);
		}, () => {
			// Order matters: an empty name is reported before the code is checked, and only one
			// prompt shows per tap.
			if (string.IsNullOrEmpty(input_name)) {
				SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("ユーザー名を入力してください");
				return;
			}
			if (string.IsNullOrEmpty(input_code)) {
				SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("お客様コードを入力してください");
				return;
			}
			if (transferAction != null) transferAction(input_name, input_code);
		});
		// The labels start empty to match the empty initial inputs.
		label_userName.text = string.Empty;
		label_code.text = string.Empty;
    }
}
