/*
 * Builds and drives the lobby's rule settings list. Initialize wires the back and next buttons and
 * creates one rule row for each rule kind allowed in the current local or network mode, ordered by
 * sortValue. ResetValues copies stored values into the rows, SetActive decides which rows apply to
 * the chosen characters and lays them out, and a per-frame coroutine scrolls the list only while
 * the state is ACTIVE. Row edits are written straight into UserRule's current rule, and the next
 * button either saves that rule as the user's own or asks the lobby to create a room.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// ロビールール設定コントローラ
/// </summary>
public class LobbyRuleController : BaseMonoBehaviour
{
    //--------------------------------------------------
    // プライベート変数
    //--------------------------------------------------
    /** オーナー */
    [SerializeField]
    private LobbyController owner;
    /** ルートオブジェクト */
    [SerializeField]
    private Transform root;
    //--------------------------------------------------
    /** 戻るボタン */
    [SerializeField]
    private MyInputDetector btn_rule_back;
    /** 次へボタン */
    [SerializeField]
    private MyInputDetector btn_rule_next;
    //--------------------------------------------------
    /** ルールオブジェクトルートオブジェクト */
    [SerializeField]
    private Transform root_ruleObject;
    /** ルールオブジェクトプレハブ */
    [SerializeField]
    private RuleObjectNum prefab_ruleObjectNum;
    /** ルールオブジェクトプレハブ */
    [SerializeField]
    private RuleObjectNum prefab_ruleObjectDifficulty;
    /** 状態遷移 */
    public enum STATE
    {
        /** 何もしていない */
        ACTIVE = 0,
        /** 機能停止中 */
        SLEEP,
    }

    /** 現在の状態 */
    private LobbyRuleController.STATE currentState;
    /** ルールスクロールビュー */
    [SerializeField]
    private ScrollView ruleView;
    /** ルール読み込み可能フラグ */
    private bool enableLoadRule = true;
    /** スクロールフラグ */
    private bool enableScroll = true;
    /** ルール差分確認用ヘルプダイアログ */
    [SerializeField]
    private DialogRuleHelp dialog_ruleHelp;
    /** ルールオブジェクトリスト */
    private Dictionary<GameConst.RULEID, RuleObject> ruleObjectList = new Dictionary<GameConst.RULEID, RuleObject>();

    //--------------------------------------------------
    // パブリック関数
    //--------------------------------------------------
    /**
     * 初期化
     */
    public void Initialize(LobbyController owner)
    {
        this.owner = owner;
        // EntryTapAction takes two callbacks. Here the first plays a sound and the second does the
        // work, so the back button returns the lobby to role creation.
        btn_rule_back.EntryTapAction(() =>
        {
            SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_CANCEL));
        }, () =>
        {
            owner.ChangeState(LobbyController.STATE.ROLE_CREATE);
        });
        btn_rule_next.EntryTapAction(() =>
        {
            if (TemporaryData.Instance.isEditRuleMode)
                SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION_MAIN));
            else
                SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION));
        }, () =>
        {
            // In rule edit mode, the chosen characters are stored in the current rule, which is
            // then copied into myRule and saved before leaving. If none of the keyword, list or
            // world checks holds, no state change happens.
            if (TemporaryData.Instance.isEditRuleMode)
            {
                TemporaryData.Instance.isEditRuleMode = false;
                UserRule.Instance.currentRule.SetRuleChara(TemporaryData.Instance.usedCharaList().ToArray());
                UserRule.Instance.myRule.Copy(UserRule.Instance.currentRule);
                UserRule.Instance.Save();
                if (TemporaryData.Instance.IsKeywordGame())
                    owner.ChangeState(LobbyController.STATE.KEYWORD);
                else if (TemporaryData.Instance.IsListGame())
                    owner.ChangeState(LobbyController.STATE.ROOMLIST);
                else if (TemporaryData.Instance.IsWorldGame())
                    owner.ChangeState(LobbyController.STATE.ROOMLIST);
            }
            else
            {
                owner.ConfirmCreateRoom();
            }
        });
        //--------------------------------------------------
        currentState = STATE.SLEEP;
        // The state starts as SLEEP, so the coroutine does no scrolling until SetActive(ACTIVE) is
        // called. One RuleData is collected per RULEID value and the list is sorted ascending by
        // sortValue; the comparer subtracts, so a row with sortValue 3 lands before one with 7.
        List<RuleData> list = new List<RuleData>();
        foreach (GameConst.RULEID checkId in Enum.GetValues(typeof(GameConst.RULEID)))
        {
            RuleData data = MasterRules.Instance.ruleSet.GetRuleData(checkId);
            list.Add(data);
        }
        list.Sort((RuleData r1, RuleData r2) =>
        {
            return r1.sortValue - r2.sortValue;
        });
        int step = 0;
        foreach (RuleData data in list)
        {
            //ローカル・ネットワークの制限
            if (TemporaryData.Instance.IsLocalGame() && data.skipLocal)
                continue;
            // Rules flagged skipLocal are left out of local games and skipOnline ones out of
            // network games. A skipped rule gets no row and no dictionary entry, so ResetValues
            // and SetActive never see it.
            if (TemporaryData.Instance.IsNetworkGame() && data.skipOnline)
                continue;
            //ルールオブジェクトの表示
            RuleObjectNum newRule = null;
            switch (data.ruleType)
            {
                case GameConst.RULETYPE.RULEOBJ_NUM:
                    newRule = Instantiate(prefab_ruleObjectNum, root_ruleObject);
                    break;
                case GameConst.RULETYPE.RULEOBJ_NUM_SP:
                    newRule = Instantiate(prefab_ruleObjectDifficulty, root_ruleObject);
                    break;
            }
            //新しいルール選択オブジェクトを生成する。
            newRule.gameObject.layer = root_ruleObject.gameObject.layer;
            newRule.transform.localScale = Vector3.one;
            // step advances only for rows that are built, giving 210 units per row here; SetActive
            // later re-spaces the rows at 205.
            newRule.transform.localPosition = (Vector3.down * 210f * step++);
            if (data.valueText != null)
                newRule.SetLabels(data.valueText);
            // For rows tied to talents, the talent list is turned into character ids for the
            // icons. Rows tied to characters take their ids as they are.
            if (data.dedicates != null)
            {
                if (data.dedicateType == GameConst.RULE_DEDICATETYPE.TALENT)
                {
                    newRule.SetCharaIconList(JrUtility.convertTalent2Character(data.dedicates));
                }
                else if (data.dedicateType == GameConst.RULE_DEDICATETYPE.CHARA)
                {
                    newRule.SetCharaIconList(new List<int>(data.dedicates));
                }
            }
            // Each row starts at the stored current value with its min and max bounds. It also
            // receives this controller's GameObject and the change message name it calls back
            // with.
            newRule.Set(gameObject, (int)data.ruleId, data.title, data.unit,
                UserRule.Instance.currentRule.GetValue(data.ruleId), data.minValue, data.maxValue, data.changeMessage);
            ruleObjectList.Add(data.ruleId, newRule);
        }
        ruleView.Initialize();
        StartCoroutine(ExecUpdate());
    }

    /**
     * フレーム更新
     */
    private IEnumerator ExecUpdate()
    {
        // The loop yields one frame per pass, so FrameUpdate runs at most once per frame, and only
        // while the state is ACTIVE and scrolling is enabled.
        while (true)
        {
            if (currentState == STATE.ACTIVE)
            {
                if (enableScroll)
                    ruleView.FrameUpdate();
            }
            yield return null;
        }
    }

    /**
     * ルールリストの読み込み
     */
    public void LoadList()
    {
        bool isCreateMode = (owner.currentState == LobbyController.STATE.RULE_CREATE);
        // Edit mode shows detail_back. Otherwise, the lobby's RULE_CREATE state shows lobby_rooms
        // and any other state shows lobby_create5.
        btn_rule_next.GetComponent<NGUIButton>().SetText((TemporaryData.Instance.isEditRuleMode) ? GraphicTextMap.ID.detail_back : (isCreateMode) ? GraphicTextMap.ID.lobby_rooms : GraphicTextMap.ID.lobby_create5);
        ruleView.GetComponent<NGUIScrollView>().UpdateScrollbars();
    }

    /**
     * ベース値の更新
     */
    public void ResetValues()
    {
        foreach (RuleObject obj in ruleObjectList.Values)
        {
            int param = UserRule.Instance.currentRule.GetValue((GameConst.RULEID)obj.ruleId);
            // World games cap the NG word rule at 1. A stored 3 is shown as 1 and written back to
            // the current rule as 1, while a stored 0 or 1 is kept.
            if (TemporaryData.Instance.IsWorldGame() && obj.ruleId == (byte)GameConst.RULEID.NGWORD)
            {
                int maxValue = 1;
                obj.SetMaxValue(maxValue);
                if (param > maxValue)
                {
                    param = maxValue;
                    UserRule.Instance.currentRule.SetRuleValue(GameConst.RULEID.NGWORD, (byte)maxValue);
                }
            }
            obj.UpdateParam(param);
        }
    }

    /**
     * 表示・非表示の切り替え
     */
    public void SetActive(LobbyRuleController.STATE nextState)
    {
        int step = 0;
        foreach (RuleObject obj in ruleObjectList.Values)
        {
            RuleData data = MasterRules.Instance.ruleSet.GetRuleData((GameConst.RULEID)obj.ruleId);
            bool isActive = true;
            // World games hide the hoped-character rule and show its value as 0, without changing
            // the stored value.
            if (TemporaryData.Instance.IsWorldGame() && obj.ruleId == (byte)GameConst.RULEID.HOPE_CHARACTER)
            {
                isActive = false;
                obj.SetParamView(0);
            }
            // A row tied to talents or characters is hidden when the JrUtility check against the
            // used character list fails. Rows without dedicates stay visible.
            if (data.dedicateType == GameConst.RULE_DEDICATETYPE.TALENT && data.dedicates != null)
            {
                if (!JrUtility.useTalentCharacter(TemporaryData.Instance.usedCharaList(), data.dedicates))
                    isActive = false;
            }
            else if (data.dedicateType == GameConst.RULE_DEDICATETYPE.CHARA && data.dedicates != null)
            {
                if (!JrUtility.useCharacter(TemporaryData.Instance.usedCharaList(), new List<int>(data.dedicates)))
                    isActive = false;
            }
            obj.UpdateActive(isActive);
            obj.SetShowCharaIcon(TemporaryData.Instance.usedCharaList());
            // step counts every row, shown or hidden, so rows are spaced 205 units apart in the
            // dictionary's enumeration order.
            obj.transform.localPosition = Vector3.down * 205f * step++;
        }
        // currentState is set last, and from the next frame ExecUpdate scrolls only if it is
        // ACTIVE.
        root.gameObject.SetActive(nextState == STATE.ACTIVE);
        ruleView.SetActive(nextState == STATE.ACTIVE);
        currentState = nextState;
    }

    /**
     * ヘルプダイアログをオープンする
     */
    private void OnTapHelp(RuleObject ruleObject)
    {
        dialog_ruleHelp.SetInfo(ruleObject.ruleId, null);
        // closeAction is cleared so that no action left by an earlier opening runs when this help
        // closes.
        dialog_ruleHelp.closeAction = null;
        dialog_ruleHelp.OpenDialog();
    }

    /**
     * ルール値の変更
     */
    private void msgRuleChange(RuleObject ruleObject)
    {
        // The row's new parameter goes straight into the current rule. Nothing is saved here;
        // saving happens in the next button's edit-mode path.
        UserRule.Instance.currentRule.SetRuleValue((GameConst.RULEID)ruleObject.ruleId, ruleObject.ruleParam);
    }
}
