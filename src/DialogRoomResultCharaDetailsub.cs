/*
 * Shows one result row's character chain: the first character, up to two change characters with
 * arrows between them, and an optional sub character. Each appears as a card with a name sprite.
 * SetInfo chooses which slots are visible and fills them. It then spreads their x positions by how
 * many cards were filled and binds each visible card's tap to tapAction with that card's id.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class DialogRoomResultCharaDetailsub : DialogBase {

    [SerializeField]
    private Transform charaFirst;
    [SerializeField]
    private CharaCard mCharaCardFirst;
    [SerializeField]
    private UISprite text_charaFirst;

    [SerializeField]
    private Transform charaChange1;
    [SerializeField]
    private CharaCard mCharaCardChange1;
    [SerializeField]
    private UISprite text_charaChange1;

    [SerializeField]
    private Transform charaChange2;
    [SerializeField]
    private CharaCard mCharaCardChange2;
    [SerializeField]
    private UISprite text_charaChange2;

    [SerializeField]
    private Transform charaSub;
    [SerializeField]
    private CharaCard mCharaCardSub;
    [SerializeField]
    private UISprite text_charaSub;

    [SerializeField]
    private Transform arrow1;
    [SerializeField]
    private Transform arrow2;

    public Action<int> tapAction;

    protected override void OverStart()
    {
    }

    /// <summary>
    /// charaIds[0] is read without a check, so the list needs at least one entry. A subCharaId of 0
    /// or less means there is no sub card.
    /// </summary>
    public void SetInfo(List<int> charaIds,int subCharaId){
        // setCount counts the filled cards: the first is always counted, plus any change cards and
        // the sub card, so it runs from 1 to 4.
        int setCount = 0;

        arrow1.gameObject.SetActive(charaIds.Count > 1);
        arrow2.gameObject.SetActive(charaIds.Count > 2);

        charaChange1.gameObject.SetActive(charaIds.Count > 1);
        charaChange2.gameObject.SetActive(charaIds.Count > 2);

        charaSub.gameObject.SetActive(subCharaId > 0);

        mCharaCardFirst.SetCard(charaIds[0]);
        text_charaFirst.spriteName = GameConst.SPNAME_CHARATEXT[charaIds[0]];
        setCount++;

        if (charaIds.Count > 1)
        {
            mCharaCardChange1.SetCard(charaIds[1]);
            text_charaChange1.spriteName = GameConst.SPNAME_CHARATEXT[charaIds[1]];
            setCount++;
        }
        if (charaIds.Count > 2)
        {
            mCharaCardChange2.SetCard(charaIds[2]);
            text_charaChange2.spriteName = GameConst.SPNAME_CHARATEXT[charaIds[2]];
            setCount++;
        }

        if (subCharaId > 0)
        {
            mCharaCardSub.SetCard(subCharaId);
            text_charaSub.spriteName = GameConst.SPNAME_CHARATEXT[subCharaId];
            setCount++;
        }

        // With a count of 1 no positions change. With 2 the second card is at 110 whether it is
        // the change card or the sub card, since both are placed there and only one is active.
        if (setCount == 2)
        {
            charaFirst.localPosition = Utility.setVectorX(charaFirst.localPosition, -110);
            charaChange1.localPosition = Utility.setVectorX(charaChange1.localPosition, 110);
            charaSub.localPosition = Utility.setVectorX(charaSub.localPosition, 110);
            arrow1.localPosition = Utility.setVectorX(arrow1.localPosition, 0);
        }
        else if (setCount == 3)
        {
            charaFirst.localPosition = Utility.setVectorX(charaFirst.localPosition, -182);
            charaChange1.localPosition = Utility.setVectorX(charaChange1.localPosition, 0);
            charaChange2.localPosition = Utility.setVectorX(charaChange2.localPosition, 182);
            charaSub.localPosition = Utility.setVectorX(charaSub.localPosition, 182);
            arrow1.localPosition = Utility.setVectorX(arrow1.localPosition, -88);
            arrow2.localPosition = Utility.setVectorX(arrow2.localPosition, 92);
        }
        else if (setCount == 4)
        {
            charaFirst.localPosition = Utility.setVectorX(charaFirst.localPosition, -239);
            charaChange1.localPosition = Utility.setVectorX(charaChange1.localPosition, -71);
            charaChange2.localPosition = Utility.setVectorX(charaChange2.localPosition, 98);
            charaSub.localPosition = Utility.setVectorX(charaSub.localPosition, 243);
            arrow1.localPosition = Utility.setVectorX(arrow1.localPosition, -155);
            arrow2.localPosition = Utility.setVectorX(arrow2.localPosition, 13);
        }

        // Each release handler captures charaIds and subCharaId, so a tap reports the id set when
        // SetInfo ran. Hidden cards are not rebound.
        mCharaCardFirst.GetComponent<MyInputDetector>().EntryTapAction(
            ()=>{},
            ()=>{tapAction(charaIds[0]);}
        );
        if(charaIds.Count > 1){
            mCharaCardChange1.GetComponent<MyInputDetector>().EntryTapAction(
                ()=>{},
                ()=>{tapAction(charaIds[1]);}
            );
        }
        if(charaIds.Count > 2){
            mCharaCardChange2.GetComponent<MyInputDetector>().EntryTapAction(
                ()=>{},
                ()=>{tapAction(charaIds[2]);}
            );
        }

        if (subCharaId > 0)
        {
            mCharaCardSub.GetComponent<MyInputDetector>().EntryTapAction(
                ()=>{},
                ()=>{tapAction(subCharaId);}
            );
        }
    }
}
