/*
 * Base for dialogs that list a room's characters and rules. Subclasses call SetRoomRuleCharas and
 * SetRoomRules to fill the lists and SetDialogRect to lay out the frame. Both lists recycle views:
 * shown views are moved into the pool lists before the JrUtility builders refill them.
 * SetDialogRect sets totalHeight and buttonHeight for subclasses to read afterwards. Tapping a
 * rule's help button opens DialogRuleHelp; outside a local-game room scene, this dialog closes and
 * is reopened when the help closes.
 */
using UnityEngine;
using System.Collections.Generic;

public class DialogRuleBase : DialogBase {
    [SerializeField]
    private DialogRuleHelp dialogRuleHelp;
	[SerializeField]
	private Transform trnPlayer;
	[SerializeField]
	protected UILabel label_playerCount;
    [SerializeField]
    private Transform trnChara;
    [SerializeField]
    private DialogCharaObject charaView;
    [SerializeField]
    private UILabel label_groupCount;
    public System.Action<int, GameConst.CHARADETAIL_FROM> openCharaDetailAcion;

    [SerializeField]
    private Transform trnRule;
    [SerializeField]
    private DialogRuleObject ruleView;

    [SerializeField]
	protected NGUIScrollView ruleScrollView;
	[SerializeField]
	protected UISprite ruleScrollBgSprite;
	[SerializeField]
	protected NGUIScrollBar ruleScrollBar;
	[SerializeField]
	private BoxCollider2D ruleScrollCollider;
	[SerializeField]
	private float minRuleHeight;
	[SerializeField]
	private float maxRuleHeight;

    /// <summary>
    /// Reuse pools: views in the show lists are hidden and moved into the matching pool list before
    /// each rebuild.
    /// </summary>
    private List<DialogCharaObject> poolCharaView = new List<DialogCharaObject>();
    private List<DialogCharaObject> showCharaView = new List<DialogCharaObject>();
    private List<DialogRuleObject> poolRuleView = new List<DialogRuleObject>();
    private List<DialogRuleObject> showRuleView = new List<DialogRuleObject>();

    /// <summary>
    /// totalHeight and buttonHeight are written by SetDialogRect. edge is the top inset, used both
    /// in the height budget and in the top positions.
    /// </summary>
    protected float totalHeight;
    protected float buttonHeight;
    protected float edge = 32f;

    protected void SetRoomRuleCharas(List<int> charaList) {
        // Each shown view is put back at the template's position and hidden before pooling, so the
        // builder receives views in their starting state.
        foreach(DialogCharaObject co in showCharaView) {
            co.transform.localPosition = charaView.transform.localPosition;
            co.gameObject.SetActive(false);
            poolCharaView.Add(co);
        }
        showCharaView.Clear();
        // openCharaDetail is passed to the builder as the callback, so a character tap reaches
        // openCharaDetailAcion with FROM_MENU.
        JrUtility.createRoomDetailCharas(charaList, label_groupCount, charaView, openCharaDetail, showCharaView, poolCharaView, 65f,65f);
    }

    protected void SetRoomRules(List<int> charaList, int[] ruleList) {
        foreach(DialogRuleObject ro in showRuleView) {
            ro.transform.localPosition = ruleView.transform.localPosition;
            ro.gameObject.SetActive(false);
            poolRuleView.Add(ro);
        }
        showRuleView.Clear();
        // OpenRuleHelp is passed as the builder's help callback for the rule rows.
        JrUtility.createRoomDetailRules(charaList, ruleList, ruleView, showRuleView, poolRuleView, 55f, 53f, OpenRuleHelp);
    }

	protected void SetDialogRect(UIWidget dialogFrame) {
        float initmargin = 25f;
        float marginUnit = 10f;
        float playerBarHeight = 40f;

        // The frame starts from its current height. The rule area gets what is left after the
        // player bar, characters, close button, edge, initmargin and three gaps: for example 800 -
        // (40+100+80+32+25+30) = 493.
        totalHeight = dialogFrame.height;
		float playerBarHeight2 = 0f;
		// Without a player bar, its height counts as 0.
		if (trnPlayer != null) {
			playerBarHeight2 = NGUIMath.CalculateRelativeWidgetBounds (trnPlayer).size.y;
		}
        var charaHeight = NGUIMath.CalculateRelativeWidgetBounds(trnChara).size.y;
        buttonHeight = NGUIMath.CalculateRelativeWidgetBounds(btn_close.transform).size.y;
        // Centre of the close button: half the button's height above the frame's bottom edge, plus
        // 15 (25 - 10).
        float CloseButtonMargin = -totalHeight / 2f + buttonHeight / 2f + initmargin - 10f;
        var ruleHeight = totalHeight - (playerBarHeight2 + charaHeight + buttonHeight + edge + initmargin + marginUnit * 3);
        // In a local game's room scene, the close button is hidden and the frame is resized around
        // the rules instead. ruleHeight is derived from maxRuleHeight and kept no larger than
        // minRuleHeight, then totalHeight is rebuilt from it.
        if (TemporaryData.Instance.IsLocalGame() && SceneController.instance.isRoomScene()) {
            ruleHeight = maxRuleHeight - charaHeight - edge - initmargin - marginUnit * 3;
            if (ruleHeight > minRuleHeight) {
                ruleHeight = minRuleHeight;
            }
            buttonHeight = 0f;
            btn_close.gameObject.SetActive(false);
            // buttonHeight is already 0 here, so the sum leaves the button out.
            totalHeight = ruleHeight + ((playerBarHeight2 + charaHeight + buttonHeight + edge + initmargin) + marginUnit * 3);
        }
        // 各パーツの位置を決定
        dialogFrame.height = (int)totalHeight;
		// Positions run downward from the top. The top row's centre sits edge plus half of the
		// fixed 40 bar below the top edge, and the character and rule rows follow with marginUnit
		// gaps.
		if (trnPlayer == null) {
			trnChara.localPosition = trnChara.localPosition.setVectorY (totalHeight / 2f - edge - playerBarHeight / 2f);
		} else {
			trnPlayer.localPosition = trnPlayer.localPosition.setVectorY (totalHeight / 2f - edge - playerBarHeight / 2f);
			trnChara.localPosition = trnChara.localPosition.setVectorY (trnPlayer.localPosition.y - playerBarHeight2 - marginUnit);
		}
		trnRule.localPosition = trnRule.localPosition.setVectorY (trnChara.localPosition.y - charaHeight - marginUnit);
		btn_close.transform.localPosition = btn_close.transform.localPosition.setVectorY (CloseButtonMargin);
		// The scroll area loses a further 40 from the budget, and all sizes below use this reduced
		// height, for example 493 becomes 453.
		ruleHeight -= playerBarHeight;
		// ルールスクロールパーツの高さを再計算
		var scrollHeight = ruleHeight;
		// The clip region, collider and background are each centred at -30 - h/2, so their top
		// edges land at -30 locally; 600 is the fixed width.
		ruleScrollView.GetComponent<UIPanel>().baseClipRegion = new Vector4(0f, -30f - scrollHeight / 2f, 600f, scrollHeight);
        // Resetting clipOffset and the view's y clears any earlier scroll offset, so a re-layout
        // starts unscrolled.
        ruleScrollView.GetComponent<UIPanel>().clipOffset = Vector2.zero;
		ruleScrollView.transform.localPosition = ruleScrollView.transform.localPosition.setVectorY(0f);
		// The scroll bar is 10 shorter than the view: 453 gives a 443 bar centred at -251.5.
		var otherHeight = ruleHeight - 10f;
		ruleScrollBar.foregroundWidget.height = (int)otherHeight;
		ruleScrollBar.backgroundWidget.height = (int)otherHeight;
		ruleScrollBar.transform.localPosition = ruleScrollBar.transform.localPosition.setVectorY (-30f - otherHeight / 2f);
		ruleScrollCollider.size = new Vector2(600,scrollHeight);
		ruleScrollCollider.transform.localPosition = ruleScrollCollider.transform.localPosition.setVectorY(-30f - scrollHeight / 2f);
		ruleScrollBgSprite.height = (int)(scrollHeight);
		ruleScrollBgSprite.transform.localPosition = ruleScrollBgSprite.transform.localPosition.setVectorY(-30f - scrollHeight / 2f);
	}

    private void openCharaDetail(int charaId) {
        if (openCharaDetailAcion != null) openCharaDetailAcion(charaId, GameConst.CHARADETAIL_FROM.FROM_MENU);
    }

    /// <summary>
    /// After the base opens, any spring motion on the rule list is stopped and its position
    /// refreshed.
    /// </summary>
    public override void OpenDialog() {
        base.OpenDialog();

        ruleScrollView.DisableSpring();
        ruleScrollView.UpdatePosition();
    }

    /// <summary>
    /// Both the templates and every shown view are toggled; pooled views are hidden and left as
    /// they are.
    /// </summary>
    public void SetCollider(bool active) {
        charaView.SetCollider(active);
        foreach (var co in showCharaView) co.SetCollider(active);
        ruleView.SetCollider(active);
        foreach (var ro in showRuleView) ro.SetCollider(active);
    }

    /// <summary>
    /// In a local-game room scene, the help opens over this dialog with no close action. Elsewhere,
    /// this dialog closes first and OpenDialog becomes the help's closeAction to bring it back.
    /// </summary>
    private void OpenRuleHelp(GameConst.RULEID ruleId, List<int> ruleCharaIds) {
        if (TemporaryData.Instance.IsLocalGame() && SceneController.instance.isRoomScene()) dialogRuleHelp.closeAction = null;
        else {
            CloseDialog();
            dialogRuleHelp.closeAction = OpenDialog;
        }
        dialogRuleHelp.SetInfo((int)ruleId, ruleCharaIds);
        dialogRuleHelp.OpenDialog();
    }

    /// <summary>
    /// This dialog is closed only in a network game. closeAction is cleared before closing the
    /// help, so the OpenDialog set by OpenRuleHelp is no longer attached.
    /// </summary>
    public void ForceCloseDialog() {
        if (TemporaryData.Instance.IsNetworkGame()) CloseDialog();
        dialogRuleHelp.closeAction = null;
        dialogRuleHelp.CloseDialog();
    }

    protected void SetRuleFrameSprite(string spriteName) {
        ruleView.SetFrameSprite(spriteName);
    }
}
