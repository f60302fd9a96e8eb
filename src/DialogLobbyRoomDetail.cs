/*
 * Shows one room's roles and rules in a single dialog used for entering, creating, editing or
 * watching a room. SetInfo takes a TYPE and shows exactly one action button and one frame. It
 * recolours the three bands, swaps the scroll sprites, stores the room ID and name, and passes the
 * character and rule lists to routines of DialogRuleBase. It then sizes the dialog to the chosen
 * frame and lines the buttons up with the close button. Only the enter button closes the dialog
 * itself.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 各屋敷のルール詳細用のダイアログ
/// </summary>
public class DialogLobbyRoomDetail : DialogRuleBase {
    #region Inspector

    /// <summary>
    /// 「参加する」ボタン
    /// </summary>
    [SerializeField]
    private MyInputDetector btn_enter;

    /// <summary>
    /// 「編集する」ボタン
    /// </summary>
    [SerializeField]
    private MyInputDetector btn_edit;

    /// <summary>
    /// 「作成する」ボタン
    /// </summary>
    [SerializeField]
    private MyInputDetector btn_create;

    /// <summary>
    /// 「観戦する」ボタン
    /// </summary>
    [SerializeField]
    private MyInputDetector btn_watch;

    /// <summary>
    /// プレイヤー数の表示領域の背景
    /// </summary>
    [SerializeField]
    private UITexture bg_obiPlayer;

    /// <summary>
    /// 役職の表示領域の背景
    /// </summary>
    [SerializeField]
    private UITexture bg_obiChara;

    /// <summary>
    /// ルールの表示領域の背景
    /// </summary>
    [SerializeField]
    private UITexture bg_obiRule;

    /// <summary>
    /// 部屋作成時背景
    /// </summary>
    [SerializeField]
    private UIWidget dialogFrame_Create;

    /// <summary>
    /// 入室ダイアログ
    /// </summary>
    [SerializeField]
    private UIWidget dialogFrame_Enter;

    /// <summary>
    /// 観戦ダイアログ
    /// </summary>
    [SerializeField]
    private UIWidget dialogFrame_Watch;

    #endregion

    /// <summary>
    /// 屋敷に入ろうとした際に呼ばれるコールバック
    /// </summary>
    public System.Action<int, string, bool> enterAction;
    /// <summary>
    /// ルール変更しようとした際に呼ばれるコールバック
    /// </summary>
    public System.Action editAction;
    /// <summary>
    /// 屋敷を建てようとした際に呼ばれるコールバック
    /// </summary>
    public System.Action createAction;

    /// <summary>
    /// 作成時のBGカラー
    /// </summary>
    private const uint COLOR_BGOBI_CREATE = 0xDA6BACC0;
    /// <summary>
    /// 入室時のBGカラー
    /// </summary>
    private const uint COLOR_BGOBI_ENTER = 0x00A5B9C0;
    /// <summary>
    /// 観戦時のBGカラー
    /// </summary>
    private const uint COLOR_BGOBI_WATCH = 0xDA6BACC0;

    /// <summary>
    /// スクロールバー上部 作り始め
    /// </summary>
    private const string SPNAME_SCROLLBAR_TOP_CREATE = "scroll_red_top";
    /// <summary>
    /// スクロールバー上部 入る時
    /// </summary>
    private const string SPNAME_SCROLLBAR_TOP_ENTER = "scroll_blue_top";
    /// <summary>
    /// スクロールバー下部 作り始め
    /// </summary>
    private const string SPNAME_SCROLLBAR_UNDER_CREATE = "scroll_red_under";
    /// <summary>
    /// スクロールバー下部 入る時
    /// </summary>
    private const string SPNAME_SCROLLBAR_UNDER_ENTER = "scroll_blue_under";
    /// <summary>
    /// スクロールバーのBG 作り始め
    /// </summary>
    private const string SPNAME_SCROLLBG_CREATE = "sc_base";
    /// <summary>
    /// スクロールバーBG 入る時
    /// </summary>
    private const string SPNAME_SCROLLBG_ENTER = "sc_base_2";
    /// <summary>
    /// 下のBG 屋敷作り
    /// </summary>
    private const string SPNAME_BASE_CREATE = "base_setting_660";
    /// <summary>
    /// 下のBG 屋敷入り
    /// </summary>
    private const string SPNAME_BASE_ENTER = "base_setting_gr_660";

    /// <summary>
    /// 屋敷のID
    /// </summary>
    public int roomId { get; private set; }
    /// <summary>
    /// 屋敷の名前
    /// </summary>
    public string roomName { get; private set; }

    protected override void OverStart() {
        // The enter button closes the dialog, then passes the stored room ID and name with false
        // as the last argument.
        btn_enter.EntryTapAction(() => {
            PlaySe(SoundStore.LIST.SE_DECISION);
        }, () => {
            CloseDialog();
            if(enterAction != null) {
                enterAction(roomId, roomName, false);
            }
        });

        // Edit and create leave the dialog open and only call their callbacks, which take no
        // arguments.
        btn_edit.EntryTapAction(() => {
            PlaySe(SoundStore.LIST.SE_DECISION);
        }, () => {
            if(editAction != null) {
                editAction();
            }
        });

        btn_create.EntryTapAction(() => {
            PlaySe(SoundStore.LIST.SE_DECISION);
        }, () => {
            if(createAction != null) {
                createAction();
            }
        });

        // Watch reuses enterAction with true as the last argument and, unlike enter, does not
        // close the dialog.
        btn_watch.EntryTapAction(() => {
            PlaySe(SoundStore.LIST.SE_DECISION);
        }, () => {
            if(enterAction != null) {
                enterAction(roomId, roomName, true);
            }
        });
    }

    /// <summary>
    /// ダイアログのデータをセットする
    /// </summary>
    /// <param name="roomId">屋敷のID</param>
    /// <param name="roomName">屋敷の名前</param>
    /// <param name="charaList">表示する役職リスト</param>
    /// <param name="currentJoinNum">現在の参加人数</param>
    /// <param name="playerMax">最大参加人数</param>
    /// <param name="dialogType">ダイアロアを開くきっかけ</param>
    public void SetInfo(int roomId, string roomName, List<int> charaList, int[] ruleList, int currentJoinNum, int playerMax, TYPE dialogType) {
        //入室
        btn_enter.gameObject.SetActive(dialogType == TYPE.ENTER);
        //編集
        btn_edit.gameObject.SetActive(dialogType == TYPE.EDIT);
        //作成
        btn_create.gameObject.SetActive(dialogType == TYPE.CREATE);
        //観戦者
        btn_watch.gameObject.SetActive(dialogType == TYPE.WATCH);

        // CREATE and EDIT share the create frame. For the four TYPE values, each shows exactly one
        // frame and one of the four buttons above.
        dialogFrame_Create.gameObject.SetActive(dialogType == TYPE.CREATE || dialogType == TYPE.EDIT);
        dialogFrame_Enter.gameObject.SetActive(dialogType == TYPE.ENTER);
        dialogFrame_Watch.gameObject.SetActive(dialogType == TYPE.WATCH);
        // Every case, including default, assigns a frame, so dialogFrame is not null when it
        // reaches SetDialogRect.
        UIWidget dialogFrame = null;
        switch(dialogType) {
            // Only ENTER shows live occupancy: 3 joined of 8 gives "3/8", while the other types
            // show just the maximum, such as "8人". ENTER alone uses the enter colour and the enter
            // sprite set.
            case TYPE.ENTER:
                // プレイヤー数
                label_playerCount.text = currentJoinNum + "/" + playerMax;
                dialogFrame = dialogFrame_Enter;
                bg_obiPlayer.color = Utility.GetColor(COLOR_BGOBI_ENTER);
                bg_obiChara.color = Utility.GetColor(COLOR_BGOBI_ENTER);
                bg_obiRule.color = Utility.GetColor(COLOR_BGOBI_ENTER);
                ruleScrollBar.foregroundWidget.GetComponent<UISprite>().spriteName = SPNAME_SCROLLBAR_TOP_ENTER;
                ruleScrollBar.backgroundWidget.GetComponent<UISprite>().spriteName = SPNAME_SCROLLBAR_UNDER_ENTER;
                ruleScrollBgSprite.spriteName = SPNAME_SCROLLBG_ENTER;
                SetRuleFrameSprite(SPNAME_BASE_ENTER);
                break;
            // EDIT and CREATE apply identical visuals; only the button shown above differs between
            // them.
            case TYPE.EDIT:
                label_playerCount.text = playerMax + "人";
                dialogFrame = dialogFrame_Create;
                bg_obiPlayer.color = Utility.GetColor(COLOR_BGOBI_CREATE);
                bg_obiChara.color = Utility.GetColor(COLOR_BGOBI_CREATE);
                bg_obiRule.color = Utility.GetColor(COLOR_BGOBI_CREATE);
                ruleScrollBar.foregroundWidget.GetComponent<UISprite>().spriteName = SPNAME_SCROLLBAR_TOP_CREATE;
                ruleScrollBar.backgroundWidget.GetComponent<UISprite>().spriteName = SPNAME_SCROLLBAR_UNDER_CREATE;
                ruleScrollBgSprite.spriteName = SPNAME_SCROLLBG_CREATE;
                SetRuleFrameSprite(SPNAME_BASE_CREATE);
                break;
            case TYPE.CREATE:
                label_playerCount.text = playerMax + "人";
                dialogFrame = dialogFrame_Create;
                bg_obiPlayer.color = Utility.GetColor(COLOR_BGOBI_CREATE);
                bg_obiChara.color = Utility.GetColor(COLOR_BGOBI_CREATE);
                bg_obiRule.color = Utility.GetColor(COLOR_BGOBI_CREATE);
                ruleScrollBar.foregroundWidget.GetComponent<UISprite>().spriteName = SPNAME_SCROLLBAR_TOP_CREATE;
                ruleScrollBar.backgroundWidget.GetComponent<UISprite>().spriteName = SPNAME_SCROLLBAR_UNDER_CREATE;
                ruleScrollBgSprite.spriteName = SPNAME_SCROLLBG_CREATE;
                SetRuleFrameSprite(SPNAME_BASE_CREATE);
                break;
            // WATCH and any unlisted value end up here. They get the watch frame, the watch
            // colour, whose constant equals the create one, and the create sprite set.
            case TYPE.WATCH:
            default:
                label_playerCount.text = playerMax + "人";
                dialogFrame = dialogFrame_Watch;
                bg_obiPlayer.color = Utility.GetColor(COLOR_BGOBI_WATCH);
                bg_obiChara.color = Utility.GetColor(COLOR_BGOBI_WATCH);
                bg_obiRule.color = Utility.GetColor(COLOR_BGOBI_WATCH);
                ruleScrollBar.foregroundWidget.GetComponent<UISprite>().spriteName = SPNAME_SCROLLBAR_TOP_CREATE;
                ruleScrollBar.backgroundWidget.GetComponent<UISprite>().spriteName = SPNAME_SCROLLBAR_UNDER_CREATE;
                ruleScrollBgSprite.spriteName = SPNAME_SCROLLBG_CREATE;
                SetRuleFrameSprite(SPNAME_BASE_CREATE);
                break;
        }
        // Room ID and name are stored here for the enter and watch callbacks; until SetInfo runs
        // they keep their earlier values.
        this.roomId = roomId;
        this.roomName = roomName;

        // Characters are placed before the rules, which also receive the character list.
        // SetDialogRect then sizes the dialog to the chosen frame.
        SetRoomRuleCharas(charaList);
        SetRoomRules(charaList, ruleList);
        SetDialogRect(dialogFrame);
        // Yが個別の長さに依存している部分を、動的に修正
        btn_enter.transform.localPosition = Utility.setVectorY(btn_enter.transform.localPosition, btn_close.transform.localPosition.y);
        btn_create.transform.localPosition = Utility.setVectorY(btn_create.transform.localPosition, btn_close.transform.localPosition.y);
        btn_watch.transform.localPosition = Utility.setVectorY(btn_watch.transform.localPosition, btn_close.transform.localPosition.y);
        btn_edit.transform.localPosition = Utility.setVectorY(btn_edit.transform.localPosition, btn_close.transform.localPosition.y);
    }

    /// <summary>
    /// ダイアログの種類
    /// </summary>
    public enum TYPE {
        /// <summary>
        /// 入室
        /// </summary>
        ENTER,
        /// <summary>
        /// 作成
        /// </summary>
        CREATE,
        /// <summary>
        /// 編集
        /// </summary>
        EDIT,
        /// <summary>
        /// 観戦
        /// </summary>
        WATCH
    }
}
