/*
 * Sets up the shop scene. On start it wires the back button to play a cancel sound, hide the ad
 * and return to the title scene, builds a vertical list of articles and shows the current life
 * count. Tapping an article starts a purchase coroutine, and the life label is refreshed when that
 * purchase reports success.
 */
using Zensatra.Ad;
using UnityEngine;

/// <summary>
/// ショップ
/// </summary>
public class ShopController : SceneBehaviour {
	[SerializeField]
	private MyInputDetector btn_back;

	[SerializeField]
	private Transform rootArticle;
	[SerializeField]
	private ShopArticleObject org_articleObject;

	[SerializeField]
	private Transform life;
	[SerializeField]
	private UILabel label_life;

	protected override System.Collections.IEnumerator LateExecStart() {
		btn_back.EntryTapAction(() => { SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_CANCEL), false); }, () => {
			AdManager.GetInstance("zensatra").SetVisible(false);
			SceneController.instance.NextScene(SceneController.SCENE.TITLE);
		});

		// 記事
		var count = 0;
		var artilceList = MasterShop.Instance.enablePurchaseDataList();
		foreach(var data in artilceList) {
			// とりあえず生命だけ
			if(data.shopId != 1) continue;
			// Only shop 1 articles within their start and end term get a row; skipped entries
			// don't increase count, so the rows stay contiguous.
			if(!Utility.inTerm(data.startDate, data.endDate)) continue;

			var article = Instantiate(org_articleObject);
			article.transform.parent = rootArticle.transform;
			article.transform.localScale = Vector3.one;
			// Each row sits 110 units below the previous one, so the third kept article (count 2)
			// is at y = -220.
			article.transform.localPosition = Vector3.down * 110.0f * count;
			article.execAction = OnTapArticle;
			article.SetInfo(data.articleId);

			++count;
		}

		life.gameObject.SetActive(false);
		SetLife();

		// 音
		SoundManager.PlayBGM(bgm, 0, true);

		waitFade = false;
		yield return null;

		StartCoroutine(ExecUpdate());
	}

	private void OnTapArticle(int articleId) {
		StartCoroutine(_Purchase(articleId, r => {
			// The label is redrawn only on a true result, so a failed purchase leaves the shown
			// count unchanged.
			if(r == true) { SetLife(); }
		}, null));
	}

	private System.Collections.IEnumerator ExecUpdate() {
		while(true) {
			yield return null;
		}
	}

	private void SetLife() {
		label_life.text = Ticket.Instance.GetCurrentTicket() + "/" + Ticket.Instance.maxTicket;
	}
}
