/*
 * Shows a player's role as a main character card, an optional sub-character card offset from it,
 * and a name label. Awake hides all of these and wires taps on the main card and detail button to
 * OpenDetail. OpenDetail calls selectCharaDetailAction with both ids when a sub character is set,
 * and charaDetailAction with the main id otherwise. SetInfo places the cards at once, SetInfoAnim
 * slides the sub card out from under the main card, and SetEnableTouch turns tapping on or off.
 */
using System;
using UnityEngine;
using DG.Tweening;

/// <summary>
/// 役職表示オブジェクト
/// </summary>
public class RoleCard : MonoBehaviour {
    [SerializeField]
    private CharaCard mainCard;

    [SerializeField]
    private MyInputDetector btn_roleDetail;

    [SerializeField]
    private Transform role;

    [SerializeField]
    private UISprite label_role;

    [SerializeField]
    private CharaCard subCard;

    /// <summary>
    /// Assigned from outside; OpenDetail skips it while it is null.
    /// </summary>
    public Action<int,GameConst.CHARADETAIL_FROM> charaDetailAction;

    public Action<int, int, GameConst.CHARADETAIL_FROM> selectCharaDetailAction;

    /// <summary>
    /// World position of the main card, for callers that place other objects relative to it.
    /// </summary>
    public Vector3 wolrdPosition { get { return mainCard.transform.position; } }

    private int mainCharaId;
    private int subCharaId;

    void Awake() {
        btn_roleDetail.gameObject.SetActive(false);
        role.gameObject.SetActive(false);
        // subCharaId is still 0 here, so the card starts at the no-sub position.
        mainCard.transform.localPosition = JrUtility.GetPosMainCard(subCharaId);
        mainCard.SetScale(0.5f);
        mainCard.gameObject.SetActive(false);
        subCard.gameObject.SetActive(false);

        // The sub card's collider is off, so only the main card and the detail button react to
        // taps.
        subCard.GetComponent<BoxCollider2D>().enabled = false;
        mainCard.GetComponent<MyInputDetector>().EntryTapAction(
            () => { },
            () => OpenDetail()
            );

        btn_roleDetail.GetComponent<MyInputDetector>().EntryTapAction(
            () => { },
            () => OpenDetail()
            );
    }

    /// <summary>
    /// Chooses the callback by subCharaId, so it follows the last SetInfo or SetInfoAnim.
    /// </summary>
    void OpenDetail() {
        if (subCharaId > 0) {
            if(selectCharaDetailAction != null) {
                selectCharaDetailAction(mainCharaId, subCharaId,GameConst.CHARADETAIL_FROM.NONE);
            }
        }
        else {
            if(charaDetailAction != null) {
                charaDetailAction(mainCharaId,GameConst.CHARADETAIL_FROM.NONE);
            }
        }
    }

    //キャラカードのセット
    public void SetInfo(int mainCharaId, int subCharaId) {
        // subCharaId must be stored before SetMain, because SetMain positions the main card from
        // it.
        this.subCharaId = subCharaId;
        SetMain(mainCharaId);
        if (subCharaId > 0) {
            subCard.SetCard(subCharaId);
            subCard.gameObject.SetActive(true);
            // The sub card sits at +10 x and +12 y from the main card.
            subCard.transform.localPosition = Utility.setVectorX(subCard.transform.localPosition, mainCard.transform.localPosition.x + 10);
            subCard.transform.localPosition = Utility.setVectorY(subCard.transform.localPosition, mainCard.transform.localPosition.y + 12);
        }
    }

    /// <summary>
    /// Can be called alone to swap the main character; it keeps the current subCharaId for
    /// positioning.
    /// </summary>
    public void SetMain(int mainCharaId) {
        this.mainCharaId = mainCharaId;
        mainCard.SetCard(mainCharaId);
        mainCard.gameObject.SetActive(true);
        mainCard.transform.localPosition = JrUtility.GetPosMainCard(subCharaId);
        SetLabelChara(mainCharaId);
    }

    public void SetInfoAnim(int mainCharaId, int subCharaId) {
        this.mainCharaId = mainCharaId;
        this.subCharaId = subCharaId;
        mainCard.SetCard(mainCharaId);
        mainCard.gameObject.SetActive(true);
        mainCard.transform.localPosition = JrUtility.GetPosMainCard(subCharaId);
        if (subCharaId > 0) {
            subCard.SetCard(subCharaId);
            subCard.gameObject.SetActive(true);
            subCard.transform.localPosition = mainCard.transform.localPosition;
            // Starts on top of the main card and slides to the same +10, +12 offset SetInfo uses,
            // over 0.2 s with linear easing.
            subCard.transform.DOLocalMove(subCard.transform.localPosition + new Vector3(10, 12, 0), 0.2f).SetEase(Ease.Linear);
        }
        SetLabelChara(mainCharaId);
    }

    private void SetLabelChara(int charaId) {
        label_role.spriteName = GameConst.SPNAME_CHARATEXT[charaId];
        // Sizes the label from a width base of 90, then shows the label and the detail button that
        // Awake hid.
        NGUIUtility.SetPixelScale(label_role, UIWidget.AspectRatioSource.BasedOnWidth, 90);
        role.gameObject.SetActive(true);
        btn_roleDetail.gameObject.SetActive(true);
    }

    /// <summary>
    /// Enables or disables the main card's collider and the detail button together, so both tap
    /// paths stay in step.
    /// </summary>
    public void SetEnableTouch(bool enable) {
        mainCard.GetComponent<BoxCollider2D>().enabled = enable;
        btn_roleDetail.GetComponent<NGUIButton>().SetActive(enable, enable);
    }
}
