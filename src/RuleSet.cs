/*
 * Rule list asset: GetRuleData returns the first entry with the id, else a new empty RuleData;
 * Sort orders entries in place by ascending sortValue.
 */
using System;
using UnityEngine;

[CreateAssetMenu]
public class RuleSet : ScriptableObject {

    public RuleData[] datas;

    public RuleData GetRuleData(GameConst.RULEID ruleId) {
        for ( int ii=0; ii<datas.Length; ii++ ) {
            if ( datas[ii].ruleId == ruleId ) {
                return datas[ii];
            }
        }
        return new RuleData();
    }

    public void Sort() {
        Array.Sort(this.datas, (RuleData d1, RuleData d2)=>{ return d1.sortValue - d2.sortValue; });
    }
    
}
