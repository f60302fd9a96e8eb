using UnityEngine;
using System;

/// <summary>
/// お知らせ、メッセージを表示(ダイアログ)の基底クラス
/// </summary>
public class DialogMessageBase : DialogBase {
	/// <summary>
	/// 次のページへ行く用のボタン
	/// </summary>
	[SerializeField]
	protected MyInputDetector btn;

	/// <summary>
	/// 日付表示用のテキストラベル
	/// </summary>
	[SerializeField]
	protected UILabel label_date;

	/// <summary>
	/// タイトル表示用のテキストラベル
	/// </summary>
	[SerializeField]
	protected UILabel label_title;

	/// <summary>
	/// テキストを表示するテキストラベル
	/// </summary>
	[SerializeField]
	protected UILabel label_text;

	/// <summary>
	/// すべてのページを表示した際に呼ばれるコールバック
	/// </summary>
	public Action endAction;

	/// <summary>
	/// 各ページのテキスト
	/// </summary>
	protected string[] textEachPage;
	/// <summary>
	/// 現在のページ
	/// </summary>
	protected int currentPage;

	/// <summary>
	/// 初期化
	/// </summary>
	protected override void OverStart() {
		btn.EntryTapAction(() => {
			SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION));
		}, () => {
			NextPage();
		});
	}

	/// <summary>
	/// テキストをセットする
	/// </summary>
	/// <param name="date">表示する日付</param>
	/// <param name="title">表示するタイトル</param>
	/// <param name="text">表示するテキスト</param>
	protected void SetTexts(string date, string title, string text) {
		// Only the part before the first space is shown, such as the date from a "date time"
		// string.
		label_date.text = date.Split(new char[] { ' ' })[0];
		label_title.text = title;
		// The page separator is "$PAGE$"; text without it becomes a single page.
		textEachPage = text.Split(new string[] { "$PAGE$" }, StringSplitOptions.None);
		currentPage = 0;
		ShowPage();
	}

	/// <summary>
	/// ページを表示する
	/// </summary>
	protected void ShowPage() {
		label_text.text = textEachPage[currentPage];
		// Every page but the last shows "next"; the last shows OK.
		GraphicTextMap.ID btnTextId = currentPage < textEachPage.Length - 1 ? GraphicTextMap.ID.ID_BTN_NEXT : GraphicTextMap.ID.OK;
		btn.GetComponent<NGUIButton>().SetText(btnTextId, 110);
	}

	/// <summary>
	/// 次のページへ行く
	/// </summary>
	protected void NextPage() {
		currentPage++;
		// Past the last page, endAction runs and the dialog stays open unless the callback closes
		// it.
		if(currentPage >= textEachPage.Length) {
			if(endAction != null) {
				endAction();
			}
		}
		else {
			ShowPage();
		}
	}

}
