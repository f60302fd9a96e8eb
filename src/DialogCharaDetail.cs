/*
 * Shows a character's detail dialog. SetInfo fills a two-page panel from the character master data
 * and stacks the result and rule sections vertically. SetPage switches which page is visible.
 * Inside a room, it lists which room characters a fortune or psychic talent would report, and
 * shows each matching rule's current room value; outside a room, it shows the character's own
 * results and may offer purchase. ScaleTexture toggles a tweened zoom of the card icon, and
 * CloseDialog snaps the icon back to the position and scale captured in OverStart. SetInfo hides
 * the jump button, so callers must call EnableJump after it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class DialogCharaDetail : DialogBase
{
    // ==================================================================.
    [SerializeField] private CharaCard iconAll;
    [SerializeField] private UISprite sp_zoomIcon;
    [SerializeField] private UISprite sp_charaName;
    [SerializeField] private GroupView groupView;
    [SerializeField] private MyInputDetector btn_scale;
    [SerializeField] private MyInputDetector btn_purchase;
    [SerializeField] private MyInputDetector btn_jump;
    [SerializeField] private MyInputDetector btn_left;
    [SerializeField] private MyInputDetector btn_right;
    [SerializeField] private UILabel label_page;
    [SerializeField] private Transform page_1;
    [SerializeField] private UILabel label_charaInfo;
    [SerializeField] private UILabel label_goal;
    [SerializeField] private Transform page_2;
    [SerializeField] private Transform trn_groupCount;
    [SerializeField] private UILabel label_groupCount;
    [SerializeField] private Transform trn_attacked;
    [SerializeField] private UILabel label_attacked;
    [SerializeField] private Transform trn_fortuneResult;
    [SerializeField] private UILabel label_fortuneResult;
    [SerializeField] private Transform trn_psychicResult;
    [SerializeField] private UILabel label_psychicResult;
    // キャラルール
    [SerializeField] private Transform trn_characterRules;
    [SerializeField] private UILabel label_characterRules;
    [SerializeField] private UIWidget detailShade;
    /// <summary>
    /// Invoked with charaId when the purchase button is tapped; if it is left unset, the tap only
    /// plays the sound.
    /// </summary>
    public System.Action<int> purchaseAction;
    /// <summary>
    /// Receives charaId after the jump button has already closed the dialog.
    /// </summary>
    public System.Action<int> jumpAction;
    public int charaId { get; private set; }
    /// <summary>
    /// The card icon's local position and scale as captured in OverStart; both zoom-out and
    /// CloseDialog restore the icon to these values.
    /// </summary>
    private Vector3 orgIconLocalPosition = Vector3.zero;
    private Vector3 orgIconScale = Vector3.one;
    /// <summary>
    /// World-space target of the zoom-in tween, applied to transform.position rather than
    /// localPosition.
    /// </summary>
    private Vector3 scaleIconPosition = Vector3.up * 0.01f + Vector3.back * 5f;
    /// <summary>
    /// Highest page index: 0 for sub characters, which keeps the right arrow hidden so only page 1
    /// is reachable, otherwise 1.
    /// </summary>
    private int maxPage;
    private int currentPage;
    /// <summary>
    /// True while the icon is zoomed in; ScaleTexture uses it to choose a direction and CloseDialog
    /// clears it.
    /// </summary>
    private bool isScaling;
    /// <summary>
    /// MyTween drives this field through the name string "scaleProgress", so renaming it breaks
    /// both zoom tweens; each toggle runs it from 0 to 1.
    /// </summary>
    [HideInInspector] public float scaleProgress;

    // ==================================================================.
    protected override void OverStart()
    {
        // Each button takes a sound callback, then an action. The arrows step currentPage, and
        // SetPage hides the arrow at either end, which keeps the page within 0..maxPage.
        btn_left.GetComponent<MyInputDetector>().EntryTapAction(
            () => { PlaySe(SoundStore.LIST.SE_SCROLL); },
            () => { SetPage(currentPage - 1); });
        btn_right.GetComponent<MyInputDetector>().EntryTapAction(
            () => { PlaySe(SoundStore.LIST.SE_SCROLL); },
            () => { SetPage(currentPage + 1); });
        btn_scale.GetComponent<MyInputDetector>().EntryTapAction(
            () => { PlaySe(SoundStore.LIST.SE_SCROLL); },
            () => { ScaleTexture(); });
        btn_purchase.GetComponent<MyInputDetector>().EntryTapAction(
            () => { PlaySe(SoundStore.LIST.SE_DECISION); },
            () => { if(purchaseAction != null) { purchaseAction(charaId); } });
        // Closes the dialog first, then passes charaId to jumpAction.
        btn_jump.GetComponent<MyInputDetector>().EntryTapAction(
            () => { PlaySe(SoundStore.LIST.SE_DECISION); },
            () => { CloseDialog(); if(jumpAction != null) { jumpAction(charaId); } });

        // Captured once at start, so these values reflect the prefab layout before any zoom.
        orgIconLocalPosition = iconAll.transform.localPosition;
        orgIconScale = iconAll.transform.localScale;
        sp_zoomIcon.gameObject.SetActive(true);
    }
    public override void CloseDialog()
    {
        CloseShade();
        // Hides the child named "All"; Transform.Find returns null if no such child exists, and
        // this line would then throw.
        transform.Find("All").gameObject.SetActive(false);
        sp_zoomIcon.gameObject.SetActive(true);
        detailShade.gameObject.SetActive(false);
        // Resets the zoom state instantly, without a tween, so a reopened dialog starts unzoomed.
        isScaling = false;
        iconAll.transform.localPosition = orgIconLocalPosition;
        iconAll.transform.localScale = orgIconScale;
        iconAll.SetColliderScale();
    }
    public void EnableJump()
    {
        btn_jump.gameObject.SetActive(true);
    }
    /// <summary>
    /// Fills every field for charaId. roomCharaIds and ruleList are read only when InRoom is true,
    /// and roomCharaIds is sorted in place.
    /// </summary>
    public void SetInfo(int charaId, bool InRoom, List<int> roomCharaIds, int[] ruleList)
    {
        MasterCharacter.MasterCharacterData data = MasterCharacter.Instance.GetData(charaId);
        this.charaId = charaId;
        maxPage = data.subCharacter ? 0 : 1;
        iconAll.SetCard(charaId);
        // The name sprite comes from a table indexed directly by charaId.
        sp_charaName.spriteName = GameConst.SPNAME_CHARATEXT[charaId];
        groupView.SetAll(data.groupId);
        // Both pages are active while the sections are filled and measured; SetPage(0) at the end
        // decides which one stays visible.
        page_1.gameObject.SetActive(true);
        label_charaInfo.text = data.charaInfo;
        label_goal.text = data.goalText;
        page_2.gameObject.SetActive(true);
        // Each section is placed spaceY below the one above it: new y = previous y - previous
        // height - 15. With the group count at y 0 and 40 high, the attack row lands at -55.
        float spaceY = 15;
        float height = 0;
        label_groupCount.text = GameConst.ALIVEGROUP_STR[data.alivecountGroupId];
        height = NGUIMath.CalculateRelativeWidgetBounds(trn_groupCount.transform, true).size.y;
        //人狼
        label_attacked.text = GameConst.ATTACKRESULT_STR[(int)data.resultWolf];
        trn_attacked.transform.localPosition = Utility.setVectorY(trn_attacked.transform.localPosition, trn_groupCount.transform.localPosition.y - height - spaceY);
        // t tracks the lowest section placed so far; each later section is positioned under it and
        // then becomes the new t.
        Transform t = trn_attacked.transform;
        if(InRoom)
        {
            // Inside a room there is no purchase, and both result rows stay hidden unless the
            // character's talent matches.
            btn_purchase.gameObject.SetActive(false);
            trn_fortuneResult.gameObject.SetActive(false);
            trn_psychicResult.gameObject.SetActive(false);
            if(data.talentId == GameConst.TALENT_MASTER.FORTUNE)
            {
                trn_fortuneResult.gameObject.SetActive(true);
                StringBuilder sb = new StringBuilder();
                sb.Append(GameConst.FORTUNERESULT_STR_ATINFO[1]);
                sb.Append(":");
                StringBuilder sb2 = new StringBuilder();
                sb2.Append(GameConst.FORTUNERESULT_STR_ATINFO[0]);
                sb2.Append(":その他");
                List<int> filter = new List<int>();
                // Sorting in place plus the filter list skips repeated ids, so each room
                // character's name appears once.
                roomCharaIds.Sort();
                foreach(int roomCharaId in roomCharaIds)
                {
                    if(filter.Contains(roomCharaId)) { continue; }
                    filter.Add(roomCharaId);
                    if(MasterCharacter.Instance.GetData(roomCharaId).resultFortune == 1)
                    {
                        sb.Append(MasterCharacter.Instance.GetData(roomCharaId).charaName);
                        sb.Append(",");
                    }
                }
                // Drops the last appended character, the comma after the final name, so "X:A,B,"
                // becomes "X:A,B".
                sb.Remove(sb.Length - 1, 1);

                // The label reads as the matching names on the first line, then the other-result
                // label followed by the fixed text covering everyone else.
                sb.AppendLine();
                sb.Append(sb2.ToString());
                label_fortuneResult.text = sb.ToString();
                height = NGUIMath.CalculateRelativeWidgetBounds(t, true).size.y;
                trn_fortuneResult.transform.localPosition = Utility.setVectorY(trn_fortuneResult.transform.localPosition, t.localPosition.y - height - spaceY);
                t = trn_fortuneResult.transform;
            }
            if(data.talentId == GameConst.TALENT_MASTER.PSYCHIC)
            {
                // Set only when some room character has psychic result 2, so the middle line is
                // added only when it has names.
                bool isPsychic = false;
                trn_psychicResult.gameObject.SetActive(true);
                StringBuilder sb = new StringBuilder();
                sb.Append(GameConst.PSYCHICRESULT_STR[1]);
                sb.Append(":");
                StringBuilder sb2 = new StringBuilder();
                sb2.Append(GameConst.PSYCHICRESULT_STR[2]);
                sb2.Append(":");
                StringBuilder sb3 = new StringBuilder();
                sb3.Append(GameConst.PSYCHICRESULT_STR[0]);
                sb3.Append(":その他");
                List<int> filter = new List<int>();
                roomCharaIds.Sort();
                foreach(int roomCharaId in roomCharaIds)
                {
                    if(filter.Contains(roomCharaId)) { continue; }
                    filter.Add(roomCharaId);
                    if(MasterCharacter.Instance.GetData(roomCharaId).resultPsychic == 1)
                    {
                        sb.Append(MasterCharacter.Instance.GetData(roomCharaId).charaName);
                        sb.Append(",");
                    }
                    // A character with result 1 goes on the first line and result 2 on the second;
                    // other values fall only under the closing catch-all line.
                    if(MasterCharacter.Instance.GetData(roomCharaId).resultPsychic == 2)
                    {
                        isPsychic = true;
                        sb2.Append(MasterCharacter.Instance.GetData(roomCharaId).charaName);
                        sb2.Append(",");
                    }
                }
                sb.Remove(sb.Length - 1, 1);

                sb.AppendLine();
                if(isPsychic)
                {
                    // Trims sb2's trailing comma before it becomes the middle line.
                    sb2.Remove(sb2.Length - 1, 1);
                    sb.AppendLine(sb2.ToString());
                }
                sb.Append(sb3.ToString());
                label_psychicResult.text = sb.ToString();
                height = NGUIMath.CalculateRelativeWidgetBounds(t, true).size.y;
                trn_psychicResult.transform.localPosition = Utility.setVectorY(trn_psychicResult.transform.localPosition, t.localPosition.y - height - spaceY);
                t = trn_psychicResult.transform;
            }
        }
        else
        {
            //占い
            label_fortuneResult.text = GameConst.FORTUNERESULT_STR_ATINFO[(int)data.resultFortune];
            //霊媒
            label_psychicResult.text = GameConst.PSYCHICRESULT_STR[(int)data.resultPsychic];
            // Outside a room, both rows show the character's own results, looked up by its result
            // values, and both are stacked under the attack row.
            height = NGUIMath.CalculateRelativeWidgetBounds(t, true).size.y;
            trn_fortuneResult.transform.localPosition = Utility.setVectorY(trn_fortuneResult.transform.localPosition, t.localPosition.y - height - spaceY);
            t = trn_fortuneResult.transform;
            height = NGUIMath.CalculateRelativeWidgetBounds(t, true).size.y;
            trn_psychicResult.transform.localPosition = Utility.setVectorY(trn_psychicResult.transform.localPosition, t.localPosition.y - height - spaceY);
            t = trn_psychicResult.transform;

            // Purchase shows only in a local game, for a character that is usable but not yet
            // owned; charaList is indexed by charaId.
            bool canPurchase = (TemporaryData.Instance.IsLocalGame() && TemporaryData.Instance.charaList[charaId].enableUse && !TemporaryData.Instance.charaList[charaId].own);
            btn_purchase.gameObject.SetActive(canPurchase);
        }
        // Collects each master rule that applies to this character, one bulleted line per rule.
        StringBuilder specialRule = new StringBuilder();
        int count = 0;
        for(int i = 0; i < MasterRules.Instance.ruleSet.datas.Length; ++i)
        {
            RuleData d = MasterRules.Instance.ruleSet.datas[i];
            // A rule with no dedicate type or no dedicate list is skipped.
            if(d.dedicateType == GameConst.RULE_DEDICATETYPE.NONE) { continue; }
            if(d.dedicates == null) { continue; }
            if(d.dedicateType == GameConst.RULE_DEDICATETYPE.TALENT)
            {
                // In a room, a talent rule counts only if some room character uses one of its
                // talents; in any case, this character's own talent must be listed.
                if(InRoom && !JrUtility.useTalentCharacter(roomCharaIds, d.dedicates)) { continue; }
                if(!d.dedicates.Contains((int)data.talentId)) { continue; }
            }
            else if(d.dedicateType == GameConst.RULE_DEDICATETYPE.CHARA)
            {
                // The same two checks for character-specific rules: the room test first, then this
                // charaId.
                if(InRoom && !JrUtility.useCharacter(roomCharaIds, new List<int>(d.dedicates))) { continue; }
                if(!d.dedicates.Contains(data.charaId)) { continue; }
            }
            // count doubles as a separator flag, so lines are joined by newlines with no trailing
            // newline.
            if(count > 0) { specialRule.AppendLine(); }
            specialRule.Append("・");
            specialRule.Append(d.title);
            if(InRoom)
            {
                // Looks up the room's chosen value for this rule and appends its text after a tab
                // inside brackets.
                int val = JrUtility.getRoomRules(ruleList, d.ruleId);
                specialRule.Append("\t【");
                specialRule.Append(d.valueText[val]);
                specialRule.Append("】");
            }
            ++count;
        }

        // Hidden by default, so a character with no matching rules shows no empty section.
        trn_characterRules.gameObject.SetActive(false);
        if(count > 0)
        {
            label_characterRules.text = specialRule.ToString();
            trn_characterRules.gameObject.SetActive(true);
            height = NGUIMath.CalculateRelativeWidgetBounds(t, true).size.y;
            trn_characterRules.transform.localPosition = Utility.setVectorY(trn_characterRules.transform.localPosition, t.localPosition.y - height - spaceY);
            t = trn_characterRules.transform;
        }
        // Ends on page 1 with jump hidden; EnableJump must be called afterwards to show it.
        SetPage(0);
        btn_jump.gameObject.SetActive(false);
    }
    /// <summary>
    /// Shows page nextPage with a 1-based label (index 0 shows "1") and toggles the arrows. The
    /// value is not clamped; only arrow visibility keeps it in range.
    /// </summary>
    private void SetPage(int nextPage)
    {
        currentPage = nextPage;
        label_page.text = (currentPage + 1).ToString();
        btn_left.gameObject.SetActive(currentPage > 0);
        btn_right.gameObject.SetActive(currentPage < maxPage);
        page_1.gameObject.SetActive(currentPage == 0);
        page_2.gameObject.SetActive(currentPage == 1);
    }

    // ==================================================================.
    protected void ScaleTexture()
    {
        // When zoomed in, tweens back to the captured local position and scale.
        if(isScaling)
        {
            // Starts from wherever the icon currently sits, so zoom-out begins at the zoomed spot.
            Vector3 orgLocalPosition = iconAll.transform.localPosition;

            isScaling = false;
            scaleProgress = 0;
            // A 0.1-duration tween moves scaleProgress from 0 to 1. At 0.5, the shade alpha is
            // (1-0.5)*0.6 = 0.3 and the scale is halfway between 3.5 and the original.
            MyTween tween = MyTween.Add(gameObject, 0.1f).Tween(this, "scaleProgress", 1f);
            tween.OnUpdate += () => {
                detailShade.alpha = (1 - scaleProgress) * 0.6f;

                iconAll.transform.localPosition = Vector3.Lerp(orgLocalPosition, orgIconLocalPosition, scaleProgress);

                iconAll.transform.localScale = Vector3.Lerp(Vector3.one * 3.5f, orgIconScale, scaleProgress);
            };
            // The zoom button and shade are restored, and the collider reset to normal scale, only
            // after the tween finishes.
            tween.OnFinish += () => {
                sp_zoomIcon.gameObject.SetActive(true);
                detailShade.gameObject.SetActive(false);
                iconAll.SetColliderScale();
            };
        }
        else
        {
            // Zoom-in works in world position, moving the icon to scaleIconPosition and scaling it
            // up to 3.5.
            Vector3 orgPosition = iconAll.transform.position;

            isScaling = true;
            scaleProgress = 0;
            sp_zoomIcon.gameObject.SetActive(false);
            detailShade.gameObject.SetActive(true);
            // The shade starts faint at 0.06, then follows scaleProgress * 0.6 up to 0.6.
            detailShade.alpha = 0.06f;
            MyTween.Add(gameObject, 0.1f).Tween(this, "scaleProgress", 1f).OnUpdate += () => {
                detailShade.alpha = scaleProgress * 0.6f;

                iconAll.transform.position = Vector3.Lerp(orgPosition, scaleIconPosition, scaleProgress);

                iconAll.transform.localScale = Vector3.Lerp(orgIconScale, Vector3.one * 3.5f, scaleProgress);
                // Collider scale is set on every update, with no finish handler, so it stays at 2
                // while zoomed.
                iconAll.SetColliderScale(2f);
            };
        }

    }
}
