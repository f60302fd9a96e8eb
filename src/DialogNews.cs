using UnityEngine;

/// <summary>
/// お知らせを表示(ダイアログ)のクラス
/// </summary>
public class DialogNews : DialogMessageBase {	
	/// <summary>
	/// ダイアログのデータをセットする
	/// </summary>
	/// <param name="newsData">表示するお知らせのデータ</param>
	public void SetInfo(News.NewsData newsData) {
        // Same paging as messages; the news date keeps only its first word.
        SetTexts(newsData.date, newsData.title, newsData.text);
	}
}
