/*
 * Shows a character card with up to three talent buttons, and passes the chosen
 * GameConst.TALENT_USE to talentAction after the dialog closes. SetInfo sizes the frame around the
 * text and buttons. SetInfoForWolf instead fixes the frame at 500 units and fills the space left
 * over with a scrollable, vertically stacked list of WolfTargetLocal rows, which are pooled the
 * same way across calls. Awake must run before either setup method or OpenAnimDialog, because it
 * records the scroll panel's start position and the shadow's alpha, and both are read later.
 * Either OpenDialog or the OpenAnimDialog coroutine makes the dialog visible.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class DialogRoomLocalTalentSelect : MonoBehaviour {
    [SerializeField] private Transform all = null;
    [SerializeField] private CharaCard charaCard = null;
    [SerializeField] private UIWidget shadow = null;
    [SerializeField] private Transform dialogAll = null;
    [SerializeField] private UIWidget frame = null;
    [SerializeField] private UILabel dialog_text = null;
    [SerializeField] private MyInputDetector btn_talent1 = null;
    [SerializeField] private MyInputDetector btn_talent2 = null;
    [SerializeField] private MyInputDetector btn_talent3 = null;

    
    [SerializeField] private Transform wolf_infos = null;
    [SerializeField] private UIPanel wolf_unit_panel = null;
    [SerializeField] private BoxCollider2D wolf_scroll_collider = null;
    [SerializeField] private NGUIScrollBar wolf_scroll_bar = null;
    [SerializeField] private UIWidget wolf_scroll_bg = null;
    [SerializeField] private Transform wolf_tail = null;
    [SerializeField] private WolfTargetLocal wolf_target_local = null;

    /// <summary>
    /// Hidden WolfTargetLocal clones kept for reuse; wolf_target_local itself is always the first
    /// row and is never pooled.
    /// </summary>
    private List<WolfTargetLocal> poolWolfTargets = new List<WolfTargetLocal>();
    private List<WolfTargetLocal> viewWolfTargets = new List<WolfTargetLocal>();
    /// <summary>
    /// Talents chosen in the last SetInfo or SetInfoForWolf call; button n reports talent n.
    /// </summary>
    private GameConst.TALENT_USE talent1;
    private GameConst.TALENT_USE talent2;
    private GameConst.TALENT_USE talent3;
    public System.Action<GameConst.TALENT_USE> talentAction;

    private Vector3 initScrollPosition;
    private float orgShadowAlpha;

    // Use this for initialization
    void Awake () {
        // Each button closes the dialog first and then reports its talent, so the callback runs
        // with the dialog already hidden.
        btn_talent1.EntryTapAction(() => {

        }, () => {
            this.CloseDialog();
            if (this.talentAction != null)
            {
                this.talentAction(this.talent1);
            }
        });
        btn_talent2.EntryTapAction(() => {

        }, () => {
            this.CloseDialog();
            if (this.talentAction != null)
            {
                this.talentAction(this.talent2);
            }
        });
        btn_talent3.EntryTapAction(() => {

        }, () => {
            this.CloseDialog();
            if (this.talentAction != null)
            {
                this.talentAction(this.talent3);
            }
        });
        // Captured once so SetInfoForWolf can reset the scroll panel to where it started, and
        // OpenAnimDialog can fade the shadow back to its designed alpha.
        this.initScrollPosition = wolf_unit_panel.transform.localPosition;
        this.orgShadowAlpha = shadow.alpha;
    }

    public void SetInfo(int showCharaId,Vector3 startTexWorldPosition, GameConst.TALENT_USE talentId1, GameConst.TALENT_USE talentId2, GameConst.TALENT_USE talentId3, string text)
    {
        charaCard.transform.position = startTexWorldPosition;
        charaCard.SetCard(showCharaId);

        dialog_text.text = text;

        wolf_infos.gameObject.SetActive(false);
        this.talent1 = talentId1;
        this.talent2 = talentId2;
        this.talent3 = talentId3;

        // The frame grows to fit the text: with a text height of 100 and a button height of 60, it
        // is 100 + 60 + 68 + 10 = 238.
        float dialogTextHeight = dialog_text.height;
        float btnTextHeight = NGUIMath.CalculateRelativeWidgetBounds(btn_talent1.transform, true).size.y;
        float space = 34;
        float margin = 10;
        float frameHeight = dialogTextHeight + btnTextHeight + (space * 2f) + margin;
        frame.height = (int)frameHeight;

        dialog_text.transform.localPosition = dialog_text.transform.localPosition.setVectorY(-space);

        // Every button shares one row near the bottom of the frame; in the example above, y = -238
        // + 34 + 30 - 10 = -184.
        btn_talent1.transform.localPosition = btn_talent1.transform.localPosition.setVectorY(-frameHeight + space + (btnTextHeight / 2f) - 10);
        btn_talent2.transform.localPosition = btn_talent2.transform.localPosition.setVectorY(-frameHeight + space + (btnTextHeight / 2f) - 10);
        btn_talent3.transform.localPosition = btn_talent3.transform.localPosition.setVectorY (-frameHeight + space + (btnTextHeight / 2f) - 10f);
        // SetButton runs after the y placement because it then sets each visible button's x
        // according to how many are shown.
        this.SetButton();
    }

    public void SetInfoForWolf(int showCharaId, Vector3 startTexWorldPosition, GameConst.TALENT_USE talentId1, GameConst.TALENT_USE talentId2, GameConst.TALENT_USE talentId3, string text, List<TalentInfo> talentInfos)
    {
        charaCard.transform.position = startTexWorldPosition;
        charaCard.SetCard(showCharaId);

        dialog_text.text = text;

        wolf_infos.gameObject.SetActive(true);
        this.talent1 = talentId1;
        this.talent2 = talentId2;
        this.talent3 = talentId3;

        float dialogTextHeight = dialog_text.height;
        float btnTextHeight = NGUIMath.CalculateRelativeWidgetBounds(btn_talent1.transform, true).size.y;
        float space = 34;
        float margin = 10;
        // The frame height is fixed here, and the wolf list gets whatever is left: with a text
        // height of 100 and a button height of 60, that is 500 - (100 + 60 + 68 + 20) = 252.
        float frameHeight = 500;
        float wolfInfoHeight = 500 - (dialogTextHeight + btnTextHeight + (space * 2f) + (margin*2f));
            
        frame.height = (int)frameHeight;

        dialog_text.transform.localPosition = dialog_text.transform.localPosition.setVectorY(-space);
        wolf_infos.transform.localPosition = wolf_infos.transform.localPosition.setVectorY(-space - dialogTextHeight -margin);

        wolf_unit_panel.transform.localPosition = wolf_infos.transform.localPosition.setVectorY(-40);

        btn_talent1.transform.localPosition = btn_talent1.transform.localPosition.setVectorY(-frameHeight + space + (btnTextHeight / 2f) - 10);
        btn_talent2.transform.localPosition = btn_talent1.transform.localPosition.setVectorY(-frameHeight + space + (btnTextHeight / 2f) - 10);
        btn_talent3.transform.localPosition = btn_talent1.transform.localPosition.setVectorY(-frameHeight + space + (btnTextHeight / 2f) - 10);
        this.SetButton();

        // The scroll panel goes back to its Awake position with no clip offset, so each call
        // starts with the list scrolled to the top.
        wolf_unit_panel.transform.localPosition = initScrollPosition;
        wolf_unit_panel.clipOffset = Vector2.zero;
        // The visible list area is 40 units shorter than the space left over (252 becomes 212 in
        // the example). The clip region is centred at -106 so it hangs down from the panel origin.
        float bgHeight = wolfInfoHeight - 40;
        Vector4 clipRegion = wolf_unit_panel.baseClipRegion;
        clipRegion.y = -bgHeight / 2f;
        clipRegion.w = bgHeight;
        wolf_unit_panel.baseClipRegion = clipRegion;
        wolf_scroll_bg.height = (int)bgHeight;
        wolf_scroll_bg.transform.localPosition = wolf_scroll_bg.transform.localPosition.setVectorY(wolf_unit_panel.transform.localPosition.y -bgHeight / 2f);

        // The scrollbar, its background and the drag collider all get the same height and vertical
        // centre as the clip area; the collider is 560 units wide.
        wolf_scroll_bar.foregroundWidget.height = (int)bgHeight - 10;
        wolf_scroll_bar.backgroundWidget.height = (int)bgHeight - 10;
        wolf_scroll_bar.transform.localPosition = wolf_scroll_bar.transform.localPosition.setVectorY(wolf_unit_panel.transform.localPosition.y - bgHeight / 2f);
        wolf_scroll_collider.transform.localPosition = wolf_scroll_collider.transform.localPosition.setVectorY(wolf_unit_panel.transform.localPosition.y - bgHeight / 2f);
        wolf_scroll_collider.size = Vector2.up * bgHeight + Vector2.right * 560;

        // Return the rows from the previous call to the pool before building the new list.
        for (var i=0;i<this.viewWolfTargets.Count;i++)
        {
            this.viewWolfTargets[i].gameObject.SetActive(false);
            this.poolWolfTargets.Add(this.viewWolfTargets[i]);
        }
        this.viewWolfTargets.Clear();

        
        int countIndex = 0;
        float nextY = -20;

        foreach (var info in talentInfos)
        {
            WolfTargetLocal wolfTargetLocal = null;

            if (countIndex == 0)
            {
                wolfTargetLocal = this.wolf_target_local;
            }
            else
            {
                if (poolWolfTargets.Count > 0)
                {
                    wolfTargetLocal = poolWolfTargets[0];
                    poolWolfTargets.RemoveAt(0);
                }
                else
                {
                    wolfTargetLocal = GameObject.Instantiate<WolfTargetLocal>(wolf_target_local, wolf_unit_panel.transform);
                    wolfTargetLocal.gameObject.layer = wolf_target_local.gameObject.layer;
                    wolfTargetLocal.transform.localScale = Vector3.one;
                }
                this.viewWolfTargets.Add(wolfTargetLocal);
            }
            // Clear runs before SetInfo because a pooled row may still hold data from an earlier
            // call.
            wolfTargetLocal.Clear();
            wolfTargetLocal.SetInfo(info);
            wolfTargetLocal.gameObject.SetActive(true);

            // Rows stack downward from y = -20, with a 10-unit gap after each row's measured
            // height; rows 50 and 70 units tall land at -20 and -80, and the tail ends at -160.
            wolfTargetLocal.transform.localPosition = wolfTargetLocal.transform.localPosition.setVectorY(nextY);
            nextY -= NGUIMath.CalculateRelativeWidgetBounds(wolfTargetLocal.transform,true).size.y + 10;

            countIndex++;
        }

        this.wolf_tail.transform.localPosition = wolf_tail.transform.localPosition.setVectorY(nextY);

        // The scrollbar refresh is run 0.03 seconds later rather than at once.
        this.Invoke("UpdateScrollBar", 0.03f);

    }

    private void UpdateScrollBar()
    {
        this.wolf_unit_panel.GetComponent<NGUIScrollView>().UpdateScrollbars();
    }

    public void OpenDialog()
    {
        this.all.gameObject.SetActive(true);
        this.shadow.gameObject.SetActive(true);
    }

    /// <summary>
    /// Coroutine: hides the card and the dialog body, fades the shadow from 0.01 up to its original
    /// alpha over 0.5 seconds, and waits while the card moves in. Then it sets the final alpha
    /// directly and shows the dialog body.
    /// </summary>
    public IEnumerator OpenAnimDialog()
    {
        charaCard.gameObject.SetActive(false);
        dialogAll.gameObject.SetActive(false);

        float alpha = 0.01f;
        shadow.alpha = alpha;
        this.shadow.gameObject.SetActive(true);
        this.all.gameObject.SetActive(true);
        DOTween.To(() => alpha, (a) => shadow.alpha = a, orgShadowAlpha, 0.5f);
        yield return JrUtility.MoveCharacterTexCenterIn(charaCard, charaCard.transform.position, true, true, 1.75f, 220f);
        shadow.alpha = orgShadowAlpha;
        dialogAll.gameObject.SetActive(true);
    }

    /// <summary>
    /// Removes any SpringPanel on the scroll panel straight away, so the panel is not left carrying
    /// one the next time the dialog is shown.
    /// </summary>
    private void CloseDialog()
    {
        if (wolf_unit_panel.GetComponent<SpringPanel>() != null)
        {
            DestroyImmediate( wolf_unit_panel.GetComponent<SpringPanel>());
        }

        this.all.gameObject.SetActive(false);
        this.shadow.gameObject.SetActive(false);
    }

    /// <summary>
    /// Button 1 is always shown. Buttons 2 and 3 are shown only when their talent's integer value
    /// is above zero.
    /// </summary>
    private void SetButton()
    {
        this.btn_talent1.gameObject.SetActive(false);
        this.btn_talent2.gameObject.SetActive(false);
        this.btn_talent3.gameObject.SetActive(false);
        int buttonCount = 0;

        this.btn_talent1.gameObject.SetActive(true);
        this.btn_talent1.GetComponent<NGUIButton>().SetText(this.btnLabel(this.talent1));
        this.btn_talent1.GetComponent<NGUIButton>().labelSp.SetPixelScale(UIWidget.AspectRatioSource.BasedOnWidth, 150);
        buttonCount++;

        if ((int)this.talent2 > 0)
        {
            this.btn_talent2.gameObject.SetActive(true);
            this.btn_talent2.GetComponent<NGUIButton>().SetText(this.btnLabel(this.talent2));
            this.btn_talent2.GetComponent<NGUIButton>().labelSp.SetPixelScale(UIWidget.AspectRatioSource.BasedOnWidth, 150);
            buttonCount++;
        }

        if ((int)this.talent3 > 0)
        {
            this.btn_talent3.gameObject.SetActive(true);
            this.btn_talent3.GetComponent<NGUIButton>().SetText(this.btnLabel(this.talent3));
            this.btn_talent3.GetComponent<NGUIButton>().labelSp.SetPixelScale(UIWidget.AspectRatioSource.BasedOnWidth, 150);
            buttonCount++;
        }

        // Centre the visible buttons: three sit at -182, 0 and 182; two at -108 and 108; one at 0.
        // The two-button case sets x only on the first two buttons.
        if (buttonCount == 3)
        {
            this.btn_talent1.transform.localPosition = btn_talent1.transform.localPosition.setVectorX(-182);
            this.btn_talent2.transform.localPosition = btn_talent2.transform.localPosition.setVectorX(0);
            this.btn_talent3.transform.localPosition = btn_talent3.transform.localPosition.setVectorX(182);

        }
        else if ( buttonCount == 2)
        {
            this.btn_talent1.transform.localPosition = btn_talent1.transform.localPosition.setVectorX(-108);
            this.btn_talent2.transform.localPosition = btn_talent2.transform.localPosition.setVectorX(108);
        }
        else if (buttonCount == 1)
        {
            this.btn_talent1.transform.localPosition = btn_talent1.transform.localPosition.setVectorX(0);
        }
    }

    /// <summary>
    /// Maps each talent to its button graphic. HOLYGUARD and MIKOGUARD share one label, and any
    /// talent not listed gets the OK label.
    /// </summary>
    private GraphicTextMap.ID btnLabel(GameConst.TALENT_USE talentId)
    {
        switch ( talentId )
        {
            case GameConst.TALENT_USE.HOLYGUARD:
            case GameConst.TALENT_USE.MIKOGUARD: return GraphicTextMap.ID.BUTTON_ROOM_TALENT_KAGO;
            case GameConst.TALENT_USE.MURDER: return GraphicTextMap.ID.BUTTON_ROOM_TALENT_MURDER;
            case GameConst.TALENT_USE.RADE: return GraphicTextMap.ID.BUTTON_ROOM_TALENT_RAID;
            case GameConst.TALENT_USE.DOG_BITE: return GraphicTextMap.ID.BUTTON_ROOM_TALENT_BITE;
            case GameConst.TALENT_USE.WOLF_TALENTED_SILENT: return GraphicTextMap.ID.BUTTON_ROOM_TALENT_WOLF_SILENT;
            case GameConst.TALENT_USE.NOUSE: return GraphicTextMap.ID.BUTTON_ROOM_TALENT_NOUSE;
            case GameConst.TALENT_USE.WOLF_RIVIVE_FAKE: return GraphicTextMap.ID.BUTTON_ROOM_TALENT_WOLR_RIVIVE_FAKE;
            case GameConst.TALENT_USE.WITCH_POISON: return GraphicTextMap.ID.BUTTON_ROOM_TALENT_WITCH_POISON;
            case GameConst.TALENT_USE.WITCH_RAISE: return GraphicTextMap.ID.BUTTON_ROOM_TALENT_WITCH_RAISE;
            case GameConst.TALENT_USE.WOLF_GOUYOKU: return GraphicTextMap.ID.BUTTON_ROOM_TALENT_WOLF_GOUYOKU;

            default: return GraphicTextMap.ID.BUTTON_ROOM_TALENT_OK;
        }
    }
}
