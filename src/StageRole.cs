/*
 * Animates a single character card over a dimmed stage shade to reveal roles at the screen center.
 * Each public sequence first resets the card and fades in the shade. It then flies the card to the
 * center and flips it with _Rotate to the role being shown. A dialog is shown for a fixed time.
 * Finally the shade fades out, and MoveTargetFromCenter flies the card to a target before it is
 * hidden. Scale 2.0 and height 170 appear in ShowMainRole, _MoveCenter and MoveTargetFromCenter,
 * so the card leaves the center at the size it arrived with.
 */
using System;
using System.Collections;
using System.Text;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class StageRole : MonoBehaviour
{
    [SerializeField] private CharaCard stageCard                                    = null;
    [SerializeField] private UISprite stageShade                                    = null;
    [SerializeField] private DialogRoomPrologCharacter dialog_prolog_character      = null;
    [SerializeField] private DialogRoomSystemMessage dialog_system                  = null;
    /// <summary>
    /// The shade's inspector alpha, captured in Awake. Fade-ins target it and fade-outs restore it.
    /// </summary>
    private float orgStageShadeAlpha                                                = 1.0f;


    private void Awake()
    {
        orgStageShadeAlpha = stageShade.alpha;
    }


    /// <summary>
    /// Unlike the other sequences, this starts from the front of mainCharaId and leaves the card at
    /// the center without touching the shade.
    /// </summary>
    public IEnumerator ShowRole(Vector3 startPosition, int mainCharaId)
    {
        stageCard.SetCard(mainCharaId);
        stageCard.SetAlpha(0.01f);
        yield return StartCoroutine(_MoveCenter(startPosition, true, true));
    }


    /// <summary>
    /// Fades the card in at scale 0.4, grows it to 2.0 at the center, then reveals mainCharaId and
    /// its prolog dialog, and optionally subCharaId. endAction runs only when moveTo is true.
    /// </summary>
    public IEnumerator ShowMainRole(Vector3 startWorldPosition, bool moveTo, Vector3 toWorldPosition, int mainCharaId, List<DialogRoomPrologCharacterBuddy.BuddyData> mainBuddies, int subCharaId, List<DialogRoomPrologCharacterBuddy.BuddyData> subBuddies, Action endAction)
    {
        float initScale         = 0.4f;
        float targetScale       = 2.0f;
        Vector3 targetLocalPosition = Vector3.up * 170.0f; 
        SetDefaultTex();
        AnimStageShade(0.5f);
        stageCard.transform.position    = startWorldPosition;
        // Alpha is driven through NGUIParent here rather than SetAlpha, and the flag is cleared
        // once the fade is done.
        stageCard.GetComponent<NGUIParent>()._animatedAlpha = true;
        stageCard.GetComponent<NGUIParent>()._animatedAlphaValue = 0.01f;
        stageCard.SetTextureActive(true);
        stageCard.gameObject.SetActive(true);
        stageCard.SetScale(initScale);
        float execTimeForIn    = 0.3f;
        float startTime   = Time.time;
        while (Time.time - startTime < execTimeForIn)
        {
            // progress runs from 0 toward 1 over 0.3 s and is used directly as alpha. The loop
            // stops below 1, so 1.0 is set after it.
            float progress = (Time.time - startTime) / execTimeForIn;
            stageCard.GetComponent<NGUIParent>()._animatedAlphaValue = progress;
            stageCard.SetTextureActive(true);
            yield return null;
        }
        stageCard.GetComponent<NGUIParent>()._animatedAlphaValue = 1.0f;
        yield return new WaitForSeconds(0.1f);
        stageCard.GetComponent<NGUIParent>()._animatedAlpha = false;
        Vector3 moveStartLocalPosition = stageCard.transform.localPosition;
        startTime  = Time.time;
        float execTime = 0.5f;
        while (Time.time - startTime < execTime)
        {
            float progress = (Time.time - startTime) / execTime;
            // Linear in time: at progress 0.5 the scale is 0.4 + 1.6 × 0.5 = 1.2, and the card is
            // halfway to local (0, 170, 0).
            float progressScale = initScale + (targetScale - initScale) * progress;
            stageCard.transform.localPosition = Vector3.Lerp(moveStartLocalPosition, targetLocalPosition, progress);
            stageCard.SetScale(progressScale);
            yield return null;
        }
        // Snaps to the exact end values because the last loop frame stops short of progress 1.
        stageCard.transform.localPosition = targetLocalPosition;
        stageCard.SetScale(targetScale);
        yield return StartCoroutine(_Rotate(mainCharaId));
        yield return StartCoroutine(_ShowPrologDialog(mainCharaId, mainBuddies));
        // A second role is shown only when subCharaId is positive, and the card is then flipped
        // back so it ends showing mainCharaId. In that case subBuddies must be non-null, because
        // _ShowPrologDialog reads its Count.
        if (subCharaId > 0)
        {
            yield return StartCoroutine(_Rotate(subCharaId));
            yield return StartCoroutine(_ShowPrologDialog(subCharaId, subBuddies));
            yield return StartCoroutine(_Rotate(mainCharaId));
        }
        if (moveTo)
        {
            HideStageShade(0.4f);
            yield return StartCoroutine(MoveTargetFromCenter(toWorldPosition, false));
            stageCard.gameObject.SetActive(false);
            if (endAction != null)
            {
                endAction();
            }
        }
    }


    /// <summary>
    /// Flips the card from its back to stealCharaId and shows the message for 5 s. The card then
    /// goes back to its start in a local game, or to toWorldPosition otherwise.
    /// </summary>
    public IEnumerator _ShowSteal(Vector3 startWorldPosition, int stealCharaId, Vector3 toWorldPosition)
    {
        SetDefaultTex();
        AnimStageShade(0.5f);
        yield return StartCoroutine(_MoveCenter(startWorldPosition, false, true));
        yield return StartCoroutine(_Rotate(stealCharaId));
        bool stealSuccess = true;
        {
            // The message text is built from the master character name of stealCharaId.
            string dialogText = "役職【 " + MasterCharacter.Instance.GetData(stealCharaId).charaName + " 】を盗みます";
            dialogText += "\n※盗まれたプレイヤーは翌日の夜まで気づきません";
            yield return StartCoroutine(_ShowDialog(dialogText));
        }
        HideStageShade(0.4f);
        if (TemporaryData.Instance.IsLocalGame())
        {
            yield return StartCoroutine(MoveTargetFromCenter(startWorldPosition, false));
        }
        else
        {
            if (!stealSuccess)
            {
                yield return StartCoroutine(MoveTargetFromCenter(startWorldPosition, false));
            }
            else
            {
                yield return StartCoroutine(MoveTargetFromCenter(toWorldPosition, false));
            }
        }
        stageCard.gameObject.SetActive(false);
    }


    /// <summary>
    /// Same order of steps as _ShowSteal. In a local game the card returns to its start and fades
    /// out on the way; otherwise it moves to toWorldPosition at full alpha.
    /// </summary>
    public IEnumerator _ShowWraithCopy(Vector3 startWorldPosition, string targetName, int copyCharaId, Vector3 toWorldPosition)
    {
        StringBuilder sb = new StringBuilder();
        sb.Append(targetName);
        // AppendLine puts the copied role's name on a second line of the message.
        sb.AppendLine("の役職");
        sb.Append(MasterCharacter.Instance.GetData(copyCharaId).charaName);
        sb.Append("をコピーします");
        SetDefaultTex();
        AnimStageShade(0.5f);
        yield return StartCoroutine(_MoveCenter(startWorldPosition, false, true));
        yield return StartCoroutine(_Rotate(copyCharaId));
        yield return StartCoroutine(_ShowDialog(sb.ToString()));
        HideStageShade(0.4f);
        if (TemporaryData.Instance.IsLocalGame())
        {
            yield return StartCoroutine(MoveTargetFromCenter(startWorldPosition, true));
        }
        else
        {
            yield return StartCoroutine(MoveTargetFromCenter(toWorldPosition, false));
        }
        stageCard.gameObject.SetActive(false);
    }


    /// <summary>
    /// The card starts showing orgCharaId and flips to nextCharaId. With moveToCenter false, the
    /// card flips where it already is, the shade is not faded in, and animatadAlpha has no effect.
    /// A null or empty dialogText skips the 5 s dialog. With moveTo false, the card and shade stay
    /// visible.
    /// </summary>
    public IEnumerator _ShowRoleChange(Vector3 startWorldPosition, int orgCharaId, int nextCharaId, bool moveToCenter, bool startFront, bool animatadAlpha, bool moveTo, Vector3 toWorldPosition, string dialogText)
    {
        stageCard.SetCard(orgCharaId);
        if (moveToCenter)
        {
            if (animatadAlpha)
            {
                stageCard.SetAlpha(0.01f);
            }
            AnimStageShade(0.5f);
            yield return StartCoroutine(_MoveCenter(startWorldPosition, startFront, animatadAlpha));
        }
        yield return StartCoroutine(_Rotate(nextCharaId));
        if (!string.IsNullOrEmpty(dialogText))
        {
            yield return StartCoroutine(_ShowDialog(dialogText));
        }
        if (moveTo)
        {
            HideStageShade(0.4f);
            if (TemporaryData.Instance.IsLocalGame())
            {
                yield return StartCoroutine(MoveTargetFromCenter(startWorldPosition, true));
            }
            else
            {
                yield return StartCoroutine(MoveTargetFromCenter(toWorldPosition, false));
            }
            stageCard.gameObject.SetActive(false);
        }
    }


    /// <summary>
    /// The card shows its back at alpha 0.01, so it stays invisible until a move-in animation
    /// raises the alpha.
    /// </summary>
    private void SetDefaultTex()
    {
        SetBack(stageCard);
        stageCard.SetAlpha(0.01f);
    }


    private void SetBack(CharaCard targetCard)
    {
        targetCard.SetBack();
    }


    /// <summary>
    /// Starts the shade at 0.01 and tweens it to orgStageShadeAlpha. The getter returns the
    /// captured local, which the setter never updates, so it serves only as the start value.
    /// OnComplete then sets the exact final alpha.
    /// </summary>
    private void AnimStageShade(float execTime)
    {
        float paramAlpha            = 0.01f;
        stageShade.alpha            = paramAlpha;
        stageShade.gameObject.SetActive(true);
        DOTween.To(() => { return paramAlpha; }, (a) => { stageShade.alpha = a; }, orgStageShadeAlpha, execTime).OnComplete(() => { stageShade.alpha = orgStageShadeAlpha; });
    }


    public void HideStageShade(float execTime)
    {
        // A zero or negative time hides the shade at once with no tween; HideAll relies on this.
        if (execTime <= 0.0f)
        {
            stageShade.gameObject.SetActive(false);
            return;
        }
        float paramAlpha = orgStageShadeAlpha;
        // After fading to 0, the original alpha is written back before the shade is deactivated,
        // so the widget keeps its inspector value while hidden.
        DOTween.To(() => { return paramAlpha; }, (a) => { stageShade.alpha = a; }, 0.0f, execTime).OnComplete(() => { stageShade.alpha = orgStageShadeAlpha; stageShade.gameObject.SetActive(false); });
    }


    public void HideAll()
    {
        HideStageShade(0.0f);
        stageCard.gameObject.SetActive(false);
    }


    /// <summary>
    /// Shrinks the card from 2.0, the center scale, to 0.5 while it moves; alphaAnime true also
    /// fades it out.
    /// </summary>
    public IEnumerator MoveTargetFromCenter(Vector3 toWorldPosition, bool alphaAnime)
    {
        yield return StartCoroutine(_MoveTo(2.0f, toWorldPosition, 0.5f, alphaAnime));
    }


    private IEnumerator _MoveCenter(Vector3 startWolrdPosition, bool startFront, bool alphaAnime)
    {
        // Passes 2.0 and 170.0, the same values ShowMainRole uses for its center scale and height.
        yield return JrUtility.MoveCharacterTexCenterIn(stageCard, startWolrdPosition, startFront, alphaAnime, 2.0f, 170.0f);
    }


    public IEnumerator _MoveTo(float startScale, Vector3 toWorldPosition, float toScale, bool alphaAnime)
    {
        Vector3 startWorldcalPosition = stageCard.transform.position;
        // Position takes 0.4 s with OutQuad easing, while scale and alpha finish after 0.2 s, so
        // the card shrinks quickly and then glides.
        stageCard.transform.DOMove(toWorldPosition, 0.4f).SetEase(Ease.OutQuad);
        float progress      = 0.0f;
        float scaleTime     = 0.2f;
        DOTween.To(() => { return progress; }, (p) =>{ 
            stageCard.SetScale(startScale * (1.0f - p) + toScale * p); 
            if (alphaAnime) {
                // Alpha falls as 1 − p²: at p = 0.5 it is still 0.75, and it reaches 0 at p = 1.
                stageCard.SetAlpha(1.0f - p * p);
            } }, 1.0f, scaleTime).SetEase(Ease.Linear).SetDelay(0.0f);
        yield return new WaitForSeconds(0.4f);
        // Both tweens are done after the wait. Scale is snapped and alpha reset to 1, so the next
        // sequence starts from an opaque card.
        stageCard.SetScale(toScale);
        stageCard.SetAlpha(1.0f);
    }


    /// <summary>
    /// Spins the card half a turn over 0.3 s, swaps its texture at the midpoint, then pauses for
    /// 0.2 s.
    /// </summary>
    public IEnumerator _Rotate(int texCharaId)
    {
        float startTime = Time.time;
        float execTime = 0.3f;
        bool change = false;
        while (Time.time - startTime < execTime)
        {
            float progress = (Time.time - startTime) / execTime;
            // Before the swap the angle runs from 0 to 90°. After it, 180° is added, so the card
            // jumps from edge-on at 90° to edge-on at 270° and turns toward about 360°, with the
            // new face toward the viewer.
            stageCard.transform.localRotation = Quaternion.AngleAxis(180.0f * progress + (change ? 180.0f : 0.0f), Vector3.up);
            if (progress >= 0.5f && !change)
            {
                stageCard.SetCard(texCharaId);
                change = true;
            }
            yield return null;
        }
        yield return new WaitForSeconds(0.2f);
    }


    private IEnumerator _ShowPrologDialog(int texCharaId, List<DialogRoomPrologCharacterBuddy.BuddyData> buddies)
    {
        dialog_prolog_character.SetData(texCharaId, buddies);
        dialog_prolog_character.OpenDialog();
        // Open time grows with the buddy list: 2 s plus 0.75 s per buddy, so two buddies give 3.5
        // s. buddies must not be null.
        yield return new WaitForSeconds(2.0f + buddies.Count * 0.75f);
        dialog_prolog_character.CloseDialog();
    }


    public IEnumerator _ShowDialog(string msg)
    {
        // The wait matches the 5.0 passed to ShowDialog, so callers resume when that time ends.
        dialog_system.ShowDialog(msg, -210.0f, 5.0f);
        yield return new WaitForSeconds(5.0f);
    }
}
