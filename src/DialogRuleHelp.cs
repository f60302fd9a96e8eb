/*
 * Fills the rule help dialog with the title and text from the rule master and a row of cards for
 * the rule's dedicated characters. The template card ruleCharacter shows the first character.
 * Further cards come from the pool, or are cloned from the template, and are placed leftward. Each
 * SetInfo call first hides the previous extra cards and returns them to the pool.
 */
using UnityEngine;
using System.Collections.Generic;

public class DialogRuleHelp : DialogBase {
	[SerializeField]
	protected UILabel ruleName;
	[SerializeField]
	protected UILabel ruleDesc;
    [SerializeField]
    protected CharaCard ruleCharacter;

    private List<CharaCard> poolRuleCharas = new List<CharaCard>();
    private List<CharaCard> viewRuleCharas = new List<CharaCard>();

    public void SetInfo(int ruleId, List<int> ruleCharaList) {
        foreach (CharaCard cc in viewRuleCharas) {
            cc.gameObject.SetActive(false);
            poolRuleCharas.Add(cc);
        }
        viewRuleCharas.Clear();

        var ruleDetail = MasterRules.Instance.ruleSet.GetRuleData((GameConst.RULEID)ruleId);
        ruleName.text = ruleDetail.title;
        ruleDesc.text = ruleDetail.info;

        // The template is hidden until a first character is known, so an empty list shows no
        // cards.
        ruleCharacter.gameObject.SetActive(false);
        var charaList = new List<int>();
        var charaList2 = new List<int>();
        // Talent dedicates are converted to character ids and character dedicates are used
        // directly; any other type leaves the list empty.
        if (ruleDetail.dedicateType == GameConst.RULE_DEDICATETYPE.TALENT) {
            charaList = JrUtility.convertTalent2Character(ruleDetail.dedicates);
        } else if (ruleDetail.dedicateType == GameConst.RULE_DEDICATETYPE.CHARA) {
            charaList.AddRange(ruleDetail.dedicates);
        }
        // A non-empty ruleCharaList narrows the list to its members and keeps the master order:
        // dedicates [3,5,7] with a room list [7,3] give [3,7].
        if (ruleCharaList != null && ruleCharaList.Count > 0) {
            foreach (int targetCharaId in charaList) {
                if (ruleCharaList.Contains(targetCharaId)) charaList2.Add(targetCharaId);
            }
            charaList = new List<int>(charaList2);
        }
        if (charaList.Count > 0) {
            ruleCharacter.SetCard(charaList[0]);
            ruleCharacter.gameObject.SetActive(true);
        }
        // Card n sits 55n units left of the template with parent depth n*10. Clones take the
        // template's parent and unit scale.
        for (int loop = 1; loop < charaList.Count; loop++) {
            CharaCard targetCard = null;
            if (poolRuleCharas.Count > 0) {
                targetCard = poolRuleCharas[0];
                poolRuleCharas.RemoveAt(0);
            } else {
                targetCard = Instantiate(ruleCharacter) as CharaCard;
                targetCard.transform.parent = ruleCharacter.transform.parent;
                targetCard.transform.localScale = Vector3.one;
            }
            targetCard.gameObject.SetActive(true);
            targetCard.SetCard(charaList[loop]);
            targetCard.GetComponent<NGUIParent>().changeParentDepth(loop * 10);
            targetCard.GetComponent<Transform>().localPosition = ruleCharacter.GetComponent<Transform>().localPosition + Vector3.left * 55f * loop;
            viewRuleCharas.Add(targetCard);
        }
	}
}
