/*
 * Shows a purchase prompt for one role together with an offer to buy every purchasable role as one
 * bundle. SetInfo finds the shop article for the chosen role, with werewolf folded into madman and
 * shown as a pair. It fills the labels and picks up to five roles for the bundle preview. It also
 * works out what buying each role separately would cost. It stores the character, article and
 * bundle IDs in fields, and the button handlers set up in OverStart later pass those IDs to the
 * public callbacks. Each purchase button closes the dialog before calling its callback, and the
 * restore button appears only on iPhone.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// ロビー用役職購入ダイアログ
/// </summary>
public class DialogLobbyPurchaseRole : DialogBase {
    #region Inspector

    /// <summary>
    /// 「メイン」役職のルート
    /// </summary>
    [SerializeField]
    private Transform charaCardMainAll;

    /// <summary>
    /// 「メイン」役職のキャラクターカード
    /// </summary>
    [SerializeField]
    private CharaCard charaCardMain;
    /// <summary>
    /// 「メイン」役職(おまけ)のルート
    /// </summary>
    [SerializeField]
    private Transform charaCardMainOmakeAll;

    /// <summary>
    /// 「メイン」役職(おまけ)のキャラクターカード
    /// </summary>
    [SerializeField]
    private CharaCard charaCardMainOmake;

    /// <summary>
    /// 役職の名前の表示ラベル
    /// </summary>
    [SerializeField]
    private UILabel text_role;

    /// <summary>
    /// 役職の値段の表示ラベル
    /// </summary>
    [SerializeField]
    private UILabel text_price_role;

    /// <summary>
    /// 役職購入ボタン
    /// </summary>
    [SerializeField]
    private MyInputDetector btn_purchase_role;


    /// <summary>
    /// 役職購入ボタンDev
    /// </summary>
    [SerializeField]
    private MyInputDetector btn_purchase_role_dev;


    /// <summary>
    /// 一括購入の表示部の「メイン」のカード
    /// </summary>
    [SerializeField]
    private CharaCard charaCardSet;
    /// <summary>
    /// 一括購入の表示部の「左1」のカード
    /// </summary>
    [SerializeField]
    private CharaCard charaCardSetL1;
    /// <summary>
    /// 一括購入の表示部の「左2」のカード
    /// </summary>
    [SerializeField]
    private CharaCard charaCardSetL2;
    /// <summary>
    /// 一括購入の表示部の「右1」のカード
    /// </summary>
    [SerializeField]
    private CharaCard charaCardSetR1;
    /// <summary>
    /// 一括購入の表示部の「右2」のカード
    /// </summary>
    [SerializeField]
    private CharaCard charaCardSetR2;

    /// <summary>
    /// 説明のテキストラベル
    /// </summary>
    [SerializeField]
    private UILabel text_set;

    /// <summary>
    /// 個別に全部購入した場合の値段の表示ラベル
    /// </summary>
    [SerializeField]
    private UILabel text_set_price_prev;

    /// <summary>
    /// 一括購入の値段の表示ラベル
    /// </summary>
    [SerializeField]
    private UILabel text_set_price_after;

    /// <summary>
    /// 一括購入対象の役職数のラベル
    /// </summary>
    [SerializeField]
    private UILabel text_set_price_roleCount;

    /// <summary>
    /// 全役職購入ボタン
    /// </summary>
    [SerializeField]
    private MyInputDetector btn_purchase_set;


    /// <summary>
    /// 全役職購入ボタンDev
    /// </summary>
    [SerializeField]
    private MyInputDetector btn_purchase_set_dev;

    /// <summary>
    /// リストア購入ボタン
    /// </summary>
    [SerializeField]
    MyInputDetector btn_restore;
    #endregion

    /// <summary>
    /// Character ID stored by a successful SetInfo (madman when werewolf was chosen) and passed by
    /// both single-role purchase buttons.
    /// </summary>
    private int charaId;
    /// <summary>
    /// Shop article ID of that role; it is set only when SetInfo finds a nonzero article and
    /// otherwise keeps its previous value.
    /// </summary>
    private int articleId;
    /// <summary>
    /// Article ID of the all-role bundle from the lookup with first argument 10, passed as is by
    /// both bundle buttons even when it is 0.
    /// </summary>
    private int articleSetId;

    /// <summary>
    /// 役職の購入ボタンをタップした際に呼ばれるコールバック
    /// </summary>
    public System.Action<int, int, bool> tapPurchaseRoleAction;
    /// <summary>
    /// 一括購入ボタンをタップした際に呼ばれるコールバック
    /// </summary>
    public System.Action<int, bool> tapPurchaseSetAction;
    /// <summary>
    /// リストアボタンをタップした際に呼ばれるコールバック
    /// </summary>
    public System.Action tapRestoreAction;

    protected override void OverStart() {
        // Each button registers two handlers: the first plays the decision sound and the second
        // does the work. Here the dialog closes, then tapPurchaseRoleAction receives the stored
        // IDs with true as its last argument.
        btn_purchase_role.EntryTapAction(() => {
            SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION));
        }, () => {
            CloseDialog();
            if (tapPurchaseRoleAction != null) {
                tapPurchaseRoleAction(charaId, articleId, true);
            }
        });

        // Same as the button above but passes false as the last argument; it is visible only in
        // debug builds, see below.
        btn_purchase_role_dev.EntryTapAction(() => {
            SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION));
        }, () => {
            CloseDialog();
            if (tapPurchaseRoleAction != null) {
                tapPurchaseRoleAction(charaId, articleId, false);
            }
        });

        // The bundle button closes the dialog, then passes the stored bundle article ID with true;
        // its debug twin below passes false.
        btn_purchase_set.EntryTapAction(() => {
            SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION));
        }, () => {
            CloseDialog();
            if (tapPurchaseSetAction != null) {
                tapPurchaseSetAction(articleSetId, true);
            }
        });

        btn_purchase_set_dev.EntryTapAction(() => {
            SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION));
        }, () => {
            CloseDialog();
            if (tapPurchaseSetAction != null) {
                tapPurchaseSetAction(articleSetId, false);
            }
        });
        // Both debug purchase buttons are shown only when BuildConst.APP_DEBUG and Unity's
        // Debug.isDebugBuild are both true.
        btn_purchase_role_dev.gameObject.SetActive(BuildConst.APP_DEBUG && Debug.isDebugBuild);
        btn_purchase_set_dev.gameObject.SetActive(BuildConst.APP_DEBUG && Debug.isDebugBuild);

        btn_restore.EntryTapAction(() => {
            SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION));
        }, () => {
            CloseDialog();
            if(tapRestoreAction != null) {
                tapRestoreAction();
            }
        });
        // On iPhone the restore button is shown and the close button shifts to x=-130 to make
        // room; elsewhere restore is hidden and close sits at x=0.
        if(Application.platform == RuntimePlatform.IPhonePlayer) {
            btn_restore.gameObject.SetActive(true);
            btn_close.transform.localPosition = Utility.setVectorX(btn_close.transform.localPosition, -130.0f);
        }
        else {
            btn_restore.gameObject.SetActive(false);
            btn_close.transform.localPosition = Utility.setVectorX(btn_close.transform.localPosition, 0.0f);
        }
    }

    /// <summary>
    /// ダイアログのデータをセットする
    /// </summary>
    /// <param name="purchaseCharaId">購入対象とする役職のID</param>
    /// <returns>判定ができたらtrue、できなければfalse</returns>
    public bool SetInfo(int purchaseCharaId) {
        // Undoes the madman-pair layout below at the start of every call, so an earlier madman
        // dialog does not leave the main card shifted or the bonus card visible.
        charaCardMainAll.transform.localPosition = Utility.setVectorX(charaCardMainAll.transform.localPosition, 0.0f);
        charaCardMainOmakeAll.gameObject.SetActive(false);
        //狼の場合は、ショップのID は狂人で指定する。
        if(purchaseCharaId == GameConst.CHARA_ID.WEREWOLF) {
            // From here on a werewolf request is handled entirely as madman: the shop lookup, the
            // main card, the stored charaId and the pair branch below.
            purchaseCharaId = GameConst.CHARA_ID.MADMAN;
        }
        // Looks up the single-role article with first argument 9; an articleId of 0 means not for
        // sale, and that is checked only after the layout below is set.
        MasterShop.MasterShopData articleData = MasterShop.Instance.GetArticle(9, purchaseCharaId);
        string charaName = MasterCharacter.Instance.GetData(purchaseCharaId).charaName;
        //狂人は狼とセット品で1個
        if(purchaseCharaId == GameConst.CHARA_ID.MADMAN) {
            // Madman is sold with werewolf as one item: the name becomes both names joined by ・,
            // the main card moves to x=-90 and the bonus werewolf card appears at x=90.
            charaName = MasterCharacter.Instance.GetData(GameConst.CHARA_ID.MADMAN).charaName + "・" + MasterCharacter.Instance.GetData(GameConst.CHARA_ID.WEREWOLF).charaName;
            charaCardMainAll.transform.localPosition = Utility.setVectorX(charaCardMainAll.transform.localPosition, -90.0f);
            charaCardMainOmakeAll.gameObject.SetActive(true);
            charaCardMainOmake.SetCard(GameConst.CHARA_ID.WEREWOLF);
            charaCardMainOmakeAll.transform.localPosition = Utility.setVectorX(charaCardMainOmakeAll.transform.localPosition, 90.0f);
        }

        // On a 0 article the madman layout changes stay applied, a notice is shown, and false
        // returns without touching charaId or articleId.
        if(articleData.articleId == 0) {
            // アイテムが売っていないとき
            ForwardDialog.Instance.ShowDialog("選択したアイテムは\n現在購入できません");
            return false;
        }
        int articlePrice = articleData.articlePrice;
        charaId = purchaseCharaId;
        articleId = articleData.articleId;
        charaCardMain.SetCard(purchaseCharaId);
        text_role.text = "対面対戦用の追加役職\n「" + charaName + "」を購入しますか";
        // The price text is a single backslash character followed by the integer price.
        text_price_role.text = "\\" + articleData.articlePrice;

        // Copies the character dictionary's entries into a list so the sort leaves the source
        // alone, then orders them ascending by master sortOrder by subtraction; List.Sort is
        // unstable, so the order of ties is not fixed.
        List<KeyValuePair<int, CharaData>> sortedList
            = new List<KeyValuePair<int, CharaData>>(TemporaryData.Instance.charaList);
        sortedList.Sort((KeyValuePair<int, CharaData> p1, KeyValuePair<int, CharaData> p2)
            => MasterCharacter.Instance.GetData(p1.Key).sortOrder - MasterCharacter.Instance.GetData(p2.Key).sortOrder);
        // Fills the five bundle preview slots in sort order. It skips IDs of 0 or less, default
        // roles, roles whose open value lacks the 2 bit and roles already owned, and it stops once
        // five are placed.
        int purchaseRoleCount = 0;
        for(int i = 0; i < sortedList.Count; i++) {
            if(purchaseRoleCount >= 5)
                break;
            KeyValuePair<int, CharaData> p = sortedList[i];
            MasterCharacter.MasterCharacterData charaMasterData = MasterCharacter.Instance.GetData(p.Key);
            if(charaMasterData.charaId <= 0)
                continue;
            if(charaMasterData.useDefault)
                continue;
            if((charaMasterData.open & 2) == 0)
                continue;
            if(p.Value.own)
                continue;

            SetRoleSetCharacter(ref purchaseRoleCount, p.Key);
        }
        // If fewer than five qualified, the remaining slots take the last seedNum entries of the
        // sorted list, whether owned or not. Example: 3 placed gives seedNum 2, so the last two
        // entries fill slots 3 and 4. The list must hold at least seedNum entries.
        if(purchaseRoleCount < 5) {
            int seedNum = 5 - purchaseRoleCount;
            for(int i = 0; i < seedNum; i++) {
                KeyValuePair<int, CharaData> p = sortedList[sortedList.Count - seedNum + i];
                SetRoleSetCharacter(ref purchaseRoleCount, p.Key);
            }
        }

        // The separate-purchase total uses the selected role's price for every purchasable role.
        // With 10 roles at 120 the earlier price reads 1200, while the bundle label shows the
        // bundle article's own price.
        int countEnablePurchase = MasterCharacter.Instance.countEnablePurchase();
        // セットのアイテムが売っていないときはスルー
        articleData = MasterShop.Instance.GetArticle(10, 0);
        articleSetId = articleData.articleId;
        text_set.text = "今なら対面対戦用の全役職を\nまとめて購入できます";
        text_set_price_prev.text = "\\" + countEnablePurchase * articlePrice;
        text_set_price_after.text = "\\" + articleData.articlePrice;
        text_set_price_roleCount.text = countEnablePurchase.ToString();


        return true;
    }


    /// <summary>
    /// Maps the running count to a preview slot from left to right: 0 to L2, 1 to L1, 2 to the
    /// centre, 3 to R1 and 4 to R2. The count always goes up, so a call at 5 or more sets no card
    /// but still advances it.
    /// </summary>
    private void SetRoleSetCharacter(ref int index, int charaId) {
        if(index == 0) {
            charaCardSetL2.SetCard(charaId);
        }
        else if(index == 1) {
            charaCardSetL1.SetCard(charaId);
        }
        else if(index == 2) {
            charaCardSet.SetCard(charaId);
        }
        else if(index == 3) {
            charaCardSetR1.SetCard(charaId);
        }
        else if(index == 4) {
            charaCardSetR2.SetCard(charaId);
        }
        index++;
    }
}
