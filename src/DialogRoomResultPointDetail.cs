/*
 * Fills the point breakdown labels with a "pt" suffix. The win bonus label shows winBonusNum plus
 * addWinBonusNum, so values of 3 and 2 display as "5pt".
 */
using UnityEngine;

public class DialogRoomResultPointDetail : DialogBase {

    [SerializeField]
    private UILabel text_winPointNum;
    [SerializeField]
    private UILabel text_winBonusNum;
    [SerializeField]
    private UILabel text_aliveBonusNum;
    [SerializeField]
    private UILabel text_addWinBonusNum;

    protected override void OverStart()
    {
    }

    public void SetValue(int winPointNum,int winBonusNum,int aliveBonusNum,int addWinBonusNum){
        text_winPointNum.text = winPointNum + "pt";
        text_winBonusNum.text = (winBonusNum + addWinBonusNum) + "pt";
        text_aliveBonusNum.text = aliveBonusNum + "pt";
    }
}
