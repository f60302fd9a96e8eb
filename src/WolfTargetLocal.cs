/*
 * Fills one row describing a player's night action choices: player and character name, a first
 * action with its target, and an optional second action placed right below the first. Each action
 * can show an importance sprite picked from its execParam.
 */
using System.Text;
using UnityEngine;

public class WolfTargetLocal : MonoBehaviour {

    [SerializeField] UILabel text_playerName;
    [SerializeField] Transform target1;
    [SerializeField] UILabel text_targetName1;
    [SerializeField] UISprite sp_importance1;

    [SerializeField] Transform target2;
    [SerializeField] UILabel text_targetName2;
    [SerializeField] UISprite sp_importance2;
    
    public void Clear() {
        target2.gameObject.SetActive(false);
        // Stacks target2 on target1 and hides it, the same reset SetInfo applies before deciding
        // on a second action.
        target2.transform.localPosition = target1.transform.localPosition;
    }

    public void SetInfo(TalentInfo info) {

        text_playerName.text = info.execUserName + "(" + MasterCharacter.Instance.GetData(info.execUserId).charaName + ")";
        
        // もっと良いやり方あるでしょおお！！ でも動いてんのこれ……
        StringBuilder sb = new StringBuilder();
        sb.Append(this.talentName(info.useTalent1.useTalentId));
        sb.Append(" ");
        sb.Append(info.useTalent1.targetUserName);
        text_targetName1.text = sb.ToString();
        text_targetName1.gameObject.SetActive(true);
        // The importance sprite shows only for a positive execParam; its name is set either way
        // and is empty outside 1 to 3.
        sp_importance1.gameObject.SetActive(info.useTalent1.execParam > 0);
        sp_importance1.spriteName = this.spriteName(info.useTalent1.execParam);

        target2.transform.localPosition = target1.transform.localPosition;
        target2.gameObject.SetActive(false);

        // 2つ目の対象
        if ( info.useTalent2.useTalentId != GameConst.TALENT_USE.NONE ) {

            // The builder is emptied and reused for the second line.
            sb.Remove(0, sb.Length);
            sb.Append(this.talentName(info.useTalent2.useTalentId));
            sb.Append(" ");
            sb.Append(info.useTalent2.targetUserName);
            text_targetName2.text = sb.ToString();
            target2.gameObject.SetActive(true);
            sp_importance2.gameObject.SetActive(info.useTalent2.execParam > 0);
            sp_importance2.spriteName = this.spriteName(info.useTalent2.execParam);
            
            // 位置調整
            float height = NGUIMath.CalculateRelativeWidgetBounds(target1.transform, true).size.y;
            // Placed one target1 height below target1, with the bounds also counting inactive
            // children.
            target2.transform.localPosition = Utility.setVectorY(target2.transform.localPosition, target1.transform.localPosition.y - height);
            
        }

    }

    string talentName(GameConst.TALENT_USE useTalentId) {

        switch( useTalentId ) {
            case GameConst.TALENT_USE.RADE:
                return "襲撃希望";
            case GameConst.TALENT_USE.WOLF_RIVIVE_FAKE:
                return "仮死";
            case GameConst.TALENT_USE.WOLF_TALENTED_SILENT:
                return "襲撃しない";
            case GameConst.TALENT_USE.LOCAL_ATTEND_WOLF:
                return "気になる";
            case GameConst.TALENT_USE.NONE:
                return "未選択";
        }

        // Any other action id gives an empty label.
        return string.Empty;
    }

    string spriteName(int param) {

        switch( param ) {
            case 1: return "icon_tsume_1";
            case 2: return "icon_tsume_2";
            case 3: return "icon_tsume_3";
        }

        return string.Empty;
    }

}
