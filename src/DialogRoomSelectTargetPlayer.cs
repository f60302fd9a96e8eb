/*
 * A confirm dialog showing a player icon with a main and a sub text, and either one centered
 * decide button or decide and close side by side. SetInfo fills the texts and places the buttons
 * below the sub text; close plays the cancel sound, closes and calls closeAction, while decide
 * plays the decision sound and only calls decideAction. OpenDialogForLocalSelect is a coroutine
 * that opens the dialog and flies the icon from a given world position into its place while the
 * shade fades in over half a second. The shade's resting alpha is captured in OverStart and
 * restored when the animation ends and on close.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class DialogRoomSelectTargetPlayer : DialogBase {
  // ケッテイボタン
  [SerializeField]
  private MyInputDetector btn_decide;
  // アイコン
  [SerializeField]
  private PlayerRect iconAll;
  // その他
  [SerializeField]
  private Transform other;
  // 本文
  [SerializeField]
  private UILabel text_main;
  // 副文
  [SerializeField]
  private UILabel text_sub;

  // 決定
  public Action decideAction;

  // シャドウ透明度
  private float shadeAlpha;

  // アイコン位置
  public Vector3 iconPosition {
    get { return this.iconAll.transform.position; }
  }

	protected override void OverStart() {
    this.btn_close.EntryTapAction(
    // 押した
    delegate {
      this.PlaySe(SoundStore.LIST.SE_CANCEL);
    },
    // 押して離した
    delegate {
      this.CloseDialog();
      if (this.closeAction != null) {
        this.closeAction();
      }
    }
    );

    this.btn_decide.EntryTapAction(
    // 押した
    delegate {
      this.PlaySe(SoundStore.LIST.SE_DECISION);
    },
    // 押して離した
    delegate {
      if (this.decideAction != null) {
        this.decideAction();
      }
    }
    );

    // Until this runs shadeAlpha is 0, which the animation and CloseDialog would then apply.
    this.shadeAlpha = this.shade.GetComponent<UIWidget>().alpha;
	}

  public void SetInfo(int userId, int playerId, string mainText, string subText, bool onebutton) {
    this.text_main.text = mainText;
    this.text_sub.text = subText;

    // Buttons drop 6 units for every 28 units of printed sub text height: a sub text 56 high gives
    // -214 - 12 = -226.
    float buttonY = -214.0f - (this.text_sub.printedSize.y / 28.0f * 6.0f);

    JrUtility.SetRectPlayerIcon(userId == UserStatus.Instance.id_user, userId, playerId, this.iconAll.icon, this.iconAll.frame, 100);
    this.iconAll.Mem();

    if (onebutton) {
      this.btn_decide.transform.localPosition = Utility.setVectorX(this.btn_decide.transform.localPosition, 0.0f);
      this.btn_decide.transform.localPosition = Utility.setVectorY(this.btn_decide.transform.localPosition, buttonY);
      this.btn_close.gameObject.SetActive(false);
    } else {
      this.btn_decide.transform.localPosition = Utility.setVectorX(this.btn_decide.transform.localPosition, 100.0f);
      this.btn_decide.transform.localPosition = Utility.setVectorY(this.btn_decide.transform.localPosition, buttonY);
      this.btn_close.transform.localPosition = Utility.setVectorX(this.btn_close.transform.localPosition, -100.0f);
      this.btn_close.transform.localPosition = Utility.setVectorY(this.btn_close.transform.localPosition, buttonY);
      this.btn_close.gameObject.SetActive(true);
    }
  }

  public IEnumerator OpenDialogForLocalSelect(Vector3 iconOrgPosition, int iconOrgWidth) {
    this.OpenDialog();
    this.other.gameObject.SetActive(false);

    // The icon's laid-out position and scale are kept as the animation's end state before it is
    // moved to the start point at scale 1.
    Vector3 iconTargetPosition = this.iconAll.transform.position;
    Vector3 lastScale = this.iconAll.transform.localScale;
    this.iconAll.transform.position = iconOrgPosition;
    this.iconAll.transform.localScale = Vector3.one;

    this.shade.GetComponent<UIWidget>().alpha = 0.01f;

    float startTime = Time.time;
    float execTime = 0.5f;
    while (Time.time - startTime < execTime) {
      // At 0.25 s progress is 0.5: the icon is halfway there and the shade alpha is half its
      // resting value, never below 0.01.
      float progress = (Time.time - startTime) / execTime;
      this.iconAll.transform.position = Vector3.Lerp(iconOrgPosition, iconTargetPosition, progress);
      this.iconAll.transform.localScale = Vector3.Lerp(Vector3.one, lastScale, progress);
      this.shade.GetComponent<UIWidget>().alpha = Mathf.Max(0.01f, (progress * this.shadeAlpha));

      yield return null;
    }

    // The loop exits with progress still below 1, so the exact end state is set here before the
    // rest of the dialog is shown again.
    this.iconAll.transform.position = iconTargetPosition;
    this.iconAll.transform.localScale = lastScale;
    this.shade.GetComponent<UIWidget>().alpha = this.shadeAlpha;
    this.other.gameObject.SetActive(true);
  }
  
  public override void CloseDialog() {
    this.transform.Find("All").gameObject.SetActive(false);
    if (this.shade != null) {
      // Puts back the resting alpha in case the animation left the shade partly faded.
      this.shade.GetComponent<UIWidget>().alpha = this.shadeAlpha;
    }
    this.CloseShade();
  }
}
