/*
 * Shows one shop article as a row: SetInfo fills the icon, name and price from MasterShop for an
 * article id, and a tap on the button plays the decision sound and passes that id to execAction.
 */
using UnityEngine;

public class ShopArticleObject : MonoBehaviour {
	[SerializeField]
	private MyInputDetector btn_exec = null;
	[SerializeField]
	private UIWidget wg_icon = null;
	[SerializeField]
	private UILabel label_name = null;
	[SerializeField]
	private UILabel label_price = null;

	public System.Action<int> execAction;

	private int articleId = 0;


	// Use this for initialization
	void Start () {
		btn_exec.EntryTapAction(() => {
			SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION), false);
		},() => {
			// execAction may be left unset, and a tap then only plays the sound.
			if(execAction != null){
				execAction(articleId);
			}
		});
	}

	public void SetInfo(int articleId){
		this.articleId = articleId;
		MasterShop.MasterShopData data = MasterShop.Instance.GetData(articleId);
		wg_icon.gameObject.SetActive(data.itemId == 1);
		label_name.text = data.articleName;
		// The price text is the price number with a single backslash character in front.
		label_price.text = "\\" + data.articlePrice;
	}
}
