/*
 * Icon settings dialog with three buttons. A help link opens the icon help. A reset asks for
 * yes/no confirmation, then clears the temporary and own icons. A change button picks an image
 * from the camera roll and caches it. initAction and changeAction notify the owner after a reset
 * or a successful pick.
 */
using System;
using UnityEngine;

/// <summary>
/// アイコン変更ダイアログ
/// </summary>
public class DialogChangeIcon : DialogBase
{
	[SerializeField]
	private MyInputDetector btn_help;

    [SerializeField]
    private MyInputDetector btn_init;

    [SerializeField]
	private MyInputDetector btn_change;

    public Action initAction;
	public Action changeAction;

	protected override void OverStart()
	{
		btn_help.EntryTapAction(() => {
			SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION));
		}, () => {
			HttpConnecter.OpenHelpIcon();
		});

		btn_init.EntryTapAction(() => {
			SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION));
		}, () => {
			ForwardDialog.Instance.ShowDialog("アイコンを初期化します\nよろしいですか", ForwardDialog.ButtonText.YES, ForwardDialog.ButtonText.NO, () => {
				SingletonMonoBehaviour<IconManager>.Instance.ClearTmpIcon();
				SingletonMonoBehaviour<IconManager>.Instance.ClearSelfIcon();
                // アクション
                if (initAction != null) {
                    initAction();
				}
			}, null);
		});
		
		btn_change.EntryTapAction(() => {
			SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION));
		}, () => {
			// The resume-connect flag is turned off while the native picker is open and restored
			// to its earlier value in the callback, whatever the result.
			bool currentResumeConnect = SingletonMonoBehaviour<ResumeChecker>.Instance.resumeConnect;
			SingletonMonoBehaviour<ResumeChecker>.Instance.resumeConnect = false;
			PluginActivity.instance.accessCameraRoll((path, result) => {
				SingletonMonoBehaviour<ResumeChecker>.Instance.resumeConnect = currentResumeConnect;
				if(result) {
					CloseDialog();
					SingletonMonoBehaviour<IconManager>.Instance.CacheTmpIcon(path);
					// アクション
					if(changeAction != null) {
						// 変更実行（ネットワークとの兼ね合いでページャーは別でやって貰う
						changeAction();
					}
				} else {
					// A failed pick shows the photo-permission notice only on iPhone or in the
					// macOS editor; other platforms get no message.
					if(Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXEditor) {
						ForwardDialog.Instance.ShowDialog("画像の選択が行えない場合には\niPhoneの設定をご確認ください。\n\n[設定]→[プライバシー]→[写真]\nから「人狼ジャッジメント」の設定を\n「オン」にしてください。");
					}
				}
			});
		});
	}
}
