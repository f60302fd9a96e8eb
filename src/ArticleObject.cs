/*
 * Shows one shop article's name and price from the shop master data, and reports that article's id
 * through execAction when the purchase button is tapped.
 */
using System;
using UnityEngine;

/// <summary>
/// アイテムの購入オブジェクト
/// </summary>
public class ArticleObject : MonoBehaviour
{
	[SerializeField]
	private MyInputDetector btn_exec;

	[SerializeField]
	private UILabel label_info;

	[SerializeField]
	private UILabel label_name;

	[SerializeField]
	private UILabel label_price;

	public Action<int> execAction;

	private int articleId;

	void Start()
	{
		// The first callback only plays the decision sound. The second passes the stored article
		// id to whoever assigned execAction, so SetInfo must run before a tap.
		btn_exec.EntryTapAction(() => {
			SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION));
		}, () => {
			if(execAction != null) {
				execAction(articleId);
			}
		});
	}

	public void SetInfo(int articleId)
	{
		this.articleId = articleId;
		// An id of -1 leaves the labels unchanged, but a tap still reports -1.
		if(articleId != -1) {
			MasterShop.MasterShopData data = MasterShop.Instance.GetData(articleId);
			label_info.text = "ライフを購入します";
			label_name.text = data.articleName;
			label_price.text = data.articlePrice + "円";
		}
	}

}
