/*
 * Asset describing one configurable rule: id and type, default value and range, display texts,
 * per-value labels and dedicate settings, with flags excluding it from local or online play.
 */
using UnityEngine;

[CreateAssetMenu]
public class RuleData : ScriptableObject {

    public GameConst.RULEID ruleId;
    public GameConst.RULETYPE ruleType;
    public int defaultValue;

    // 操作対象にならずにデフォルト固定（そんな仕様ある？）
    public bool skipLocal;
    public bool skipOnline;
    
    public string title;
    public string unit;
    public string info;

    public int sortValue;
    public int minValue;
    public int maxValue;

    public string changeMessage;    // 注意メッセージ

    public string[] valueText;

    public GameConst.RULE_DEDICATETYPE dedicateType;
    public int[] dedicates;

}
