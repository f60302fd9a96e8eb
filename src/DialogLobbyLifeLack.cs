/*
 * Offers ways to deal with the shortage: purchase articles, a reward article, an ad-watch button
 * and, outside production, a heal button. SetInfo positions the buttons on every call but builds
 * the article list only on the first. Every article tap goes through ExecTapButton to
 * tapButtonAction with that article's id, while watchAction and devHealAction run from their own
 * buttons when set.
 */
using UnityEngine;

/// <summary>
/// 生命力不足ダイアログ
/// </summary>
public class DialogLobbyLifeLack : DialogBase
{
    [SerializeField]
    private ArticleObject prefab_article;
    [SerializeField]
    private Transform root_article;

    [SerializeField]
    private ArticleObject rewardArticle;

    private bool created;

    [SerializeField]
    private MyInputDetector btn_watch;

    // ！注意！手動アイテム
    [SerializeField]
    private MyInputDetector btn_dev_heal;

    /// <summary>
    /// 購入ボタン反応時
    /// </summary>
    public System.Action<int> tapButtonAction;

    /// <summary>
    /// 広告視聴時
    /// </summary>
    public System.Action watchAction;

    // ！注意！手動アイテム
    /// <summary>
    /// 開発者ハートボタン反応時
    /// </summary>
    public System.Action devHealAction;

    protected override void OverStart()
    {
        btn_watch.EntryTapAction(() =>
        {
            SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION));
        },
        () =>
        {
            if (watchAction != null)
            {
                watchAction();
            }
        }
        );

        // ！注意！手動アイテム
        btn_dev_heal.EntryTapAction(() =>
        {
            SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION));
        },
        () =>
        {
            if (devHealAction != null)
            {
                devHealAction();
            }
        }
        );
    }

    /// <summary>
    /// createRoom true hides the watch button and centres close at x 0; otherwise watch and close
    /// sit at x 110 and -110.
    /// </summary>
    public void SetInfo(bool createRoom)
    {
        if (createRoom)
        {
            btn_watch.gameObject.SetActive(false);
            btn_close.transform.localPosition = Utility.setVectorX(btn_close.transform.localPosition, 0);
        }
        else
        {
            btn_watch.gameObject.SetActive(true);
            btn_watch.transform.localPosition = Utility.setVectorX(btn_watch.transform.localPosition, 110);
            btn_close.transform.localPosition = Utility.setVectorX(btn_close.transform.localPosition, -110);
        }

        // ！注意！手動アイテム
        btn_dev_heal.gameObject.SetActive(BuildConst.APP_ENV != BuildConst.ENV.PRODUCTION);

        // Articles are created only once, so later calls do not stack duplicates; a tapped article
        // runs the tapButtonAction set for this opening.
        if (!created)
        {
            created = true;

            var list = MasterShop.Instance.enablePurchaseDataList();
            int count = 0;
            foreach (var item in list)
            {
                // **注意：5.3まではアイテムの購入はノーマルのみ
                if (item.itemId != 1)
                {
                    continue;
                }

                var article = createArticleObject();
                // Rows step 125 units down: the first at y 0, the second at -125.
                article.transform.localPosition = Vector3.down * count * 125;
                article.SetInfo(item.articleId);
                article.execAction = ExecTapButton;
                count++;
            }

            // 今、上限に達しているかについては、ArticleObjectが判定してくれる
            rewardArticle.transform.localPosition = Vector3.down * count * 125;
            // The reward article takes id -1 and sits below the last purchase row; with two
            // purchase rows it lands at y -250.
            rewardArticle.SetInfo(-1);
            rewardArticle.execAction = ExecTapButton;
        }

        // CDNが接続出来ない場合は非表示
        rewardArticle.gameObject.SetActive(JrUtility.flagShowReward());
    }

    /// <summary>
    /// tapButtonAction is read at tap time, so articles built on the first SetInfo use whichever
    /// handler is current.
    /// </summary>
    void ExecTapButton(int articleId)
    {
        if (tapButtonAction != null)
        {
            tapButtonAction(articleId);
        }
    }

    ArticleObject createArticleObject()
    {
        var article = Instantiate(prefab_article);
        article.gameObject.layer = root_article.gameObject.layer;
        // Assigning transform.parent keeps the world transform, so localScale is reset to one
        // afterwards to take the root's scale.
        article.transform.parent = root_article;
        article.transform.localScale = Vector3.one;

        return article;
    }
}
