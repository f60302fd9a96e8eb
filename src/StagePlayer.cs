/*
 * Plays the centre-stage animations for one room member's events: death, a win that removes the
 * member, a fortune or psychic reveal, revival, and the outbreak and present marks. Each public
 * coroutine first calls Prepare, which puts this object over the member's icon and hides that
 * icon. EfMoveCenter then zooms the container to the screen centre behind a fading shade, the
 * event's own animation runs, and EfMoveOrg shrinks it back before the member's marks are updated
 * and the container is hidden. The death, win and revive sequences wait on a flag that only
 * _CallBackDeadAnimator clears. moveStartTime, moveTime and orgLocalPosition are shared by every
 * movement loop, and each loop overwrites them.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using System.Text;

public class StagePlayer : MonoBehaviour {
  /// <summary>
  /// ShowPresent adds the received dialog only for RECEIVE; NONE and GIFT follow the same path.
  /// </summary>
  public enum SHOWTYPE {
    NONE, GIFT, RECEIVE,
  }
  
  [SerializeField] private Transform all;
  [SerializeField] private UISprite stageShade;
	[SerializeField] private Transform iconAll;
	[SerializeField] private Transform iconRotate;
	[SerializeField] private PlayerRect mPlayerRect;
  [SerializeField] private CharaCard mCharaCard;
	[SerializeField] private RoomMemberCharaInfos resultFortune;
	[SerializeField] private UIWidget peke;
	[SerializeField] private UIWidget question;
	[SerializeField] private Transform markOutbreak;
	[SerializeField] private Transform markPresent;
	[SerializeField] private Animator deadAnimator;
	[SerializeField] private Transform deadAnimAll;
	[SerializeField] private UITexture deadText;
	/// <summary>
	/// Set true just before a waited-on clip plays, then polled once per frame. Only
	/// _CallBackDeadAnimator sets it false, so a clip that never triggers that callback leaves the
	/// coroutine waiting.
	/// </summary>
	private bool enumWaitDeadAnim = false;
	
	[SerializeField] private Transform trackBaseObject;
	[SerializeField] private Transform[] trackObjects;
	/// <summary>
	/// Requests tracking from outside; _isTracking records what LateUpdate last acted on, so the
	/// frame where tracking starts can be detected.
	/// </summary>
	[HideInInspector] public bool isTracking = false;
	private bool _isTracking = false;
  
  [SerializeField] private DialogRoomSystemMessage dialog_system;
  
	private const float defaultScale = 1.0f;
	private const float efCenterScale = 2.5f;
	/// <summary>
	/// Start time and length of whichever movement or flip loop is running, written anew by each
	/// loop.
	/// </summary>
	private float moveTime = 0;
	private float moveStartTime = 0;
  private Vector3 moveTargetPosition;
  
  private Vector3 orgWorldPosition;
  /// <summary>
  /// Captured by EfMoveIn and restored by EfMoveOrg, so EfMoveOrg returns to the right place only
  /// after an EfMoveIn has run.
  /// </summary>
  private Vector3 orgLocalPosition;
  /// <summary>
  /// Shade alpha as authored; it is the fade-in target and is put back after each fade-out.
  /// </summary>
  private float orgStageShadeAlpha = 1.0f;
  
  private Vector3 trackBasePosition = Vector3.one;
  
	/// <summary>
	/// World-space point the container moves to; EfMoveIn lerps world position toward it.
	/// </summary>
	private readonly Vector3 efCenterPositionDefault = Vector3.up * 0.2f;
	
	[SerializeField] private AudioClip se_rifle;
	[SerializeField] private AudioClip se_nail;
	[SerializeField] private AudioClip se_dead;
	[SerializeField] private AudioClip se_revive;
	
	void Awake() {
	  // Read before any tween changes the alpha, so later fades have the authored value to go back
	  // to.
	  orgStageShadeAlpha = stageShade.alpha;
	}
	
  // 死亡
  public IEnumerator Dead(RoomMemberObject targetMemberObject, int deadType, int deadDay, int option = 0) {
    // option selects the ending: 0 and 4 mark the member dead here, 1 shows the cross and returns
    // without ShowDead, and 4 goes on into a fortune reveal.
    Prepare(targetMemberObject);
    if(option == 0 || option == 4) {
      targetMemberObject.SetDead(deadType, deadDay);
      targetMemberObject.ShowWraithTargetMark(false);
    }
    yield return StartCoroutine(EfMoveCenter());
    
    //死亡原因テキスト表示
    RoomResource.Instance.SetDeadText(deadText, (targetMemberObject.userId == UserStatus.Instance.id_user), deadType, GameConst.SUSPENDDEADSTATUS.NONE);
    
    deadAnimAll.gameObject.SetActive(true);
    // The clip depends on deadType: 12, 11, and the pair 13/99 each have their own clip, and any
    // other value plays the Rade clip.
    if(deadType == 12) {
      deadAnimator.Play("Base Layer.RoomDeadEffExecute");
    } else if(deadType == 11) {
      deadAnimator.Play("Base Layer.RoomDeadTotu");
    } else if(deadType == 13 || deadType == 99) {
      deadAnimator.Play("Base Layer.RoomDeadSibou");
    } else {
      deadAnimator.Play("Base Layer.RoomDeadRade");
    }
    enumWaitDeadAnim = true;
    while(enumWaitDeadAnim) {
      yield return null;
    }
    // Here EfMoveOrg is started without waiting on it, so the icon comes back while the container
    // is still shrinking.
    if(option == 1) {
		  peke.gameObject.SetActive(true);
      yield return new WaitForSeconds(1.5f);
      deadAnimAll.gameObject.SetActive(false);
		  peke.gameObject.SetActive(false);
      StartCoroutine(EfMoveOrg());
      targetMemberObject.ShowIcon(true);
    } else if(option == 4) { // 狼死亡
      // Resets the animator, then runs WorkOut with option 1. Because the container is already
      // centred, WorkOut only flips the card, flips it back, plays RadeAfter and moves back; with
      // WOLF_INTELI it also calls ShowDead itself.
      yield return new WaitForSeconds(0.1f);
      deadAnimator.Play("Base Layer.RoomDeadEffDefault");
      //占い師の結果
      yield return StartCoroutine(WorkOut(targetMemberObject, GameConst.TALENT_USE.WOLF_INTELI, deadDay, 0, 1));
      targetMemberObject.ShowDead();
      yield return null;
      
    } else {
      yield return StartCoroutine(EfMoveOrg());
      targetMemberObject.ShowDead();
      targetMemberObject.ShowIcon(true);
      yield return null;
    }
    
    // Every branch ends here: the animator is reset to its default state and both containers are
    // hidden for the next sequence.
    deadAnimator.Play("Base Layer.RoomDeadEffDefault");
    this.all.gameObject.SetActive(false);
    deadAnimAll.gameObject.SetActive(false);
  }
  
  //サンタ勝利
  public IEnumerator WinSanta(RoomMemberObject targetMemberObject, int deadType, int deadDay) {
    StringBuilder sb = new StringBuilder();
    sb.Append(targetMemberObject.showGameName);
    if(TemporaryData.Instance.IsLocalGame()){
      sb.Append("さん ");
    }
    sb.AppendLine("が");
    sb.AppendLine("プレゼントを全員に贈ったため");
    sb.Append("屋敷を去りました");
    
    // Unlike Dead, the member is always marked dead and the text is set before the move to the
    // centre.
    Prepare(targetMemberObject);
    targetMemberObject.SetDead(deadType, deadDay);
    
    //死亡原因テキスト表示
    RoomResource.Instance.SetDeadText(deadText, (targetMemberObject.userId == UserStatus.Instance.id_user), deadType, GameConst.SUSPENDDEADSTATUS.NONE);
    
    yield return StartCoroutine(EfMoveCenter());
    yield return new WaitForSeconds(0.2f);
    
    deadAnimAll.gameObject.SetActive(true);
    deadAnimator.Play("Base Layer.RoomDeadSantaWin");
    enumWaitDeadAnim = true;
    while(enumWaitDeadAnim) {
      yield return null;
    }
    yield return StartCoroutine(EfMoveOrg());
    deadAnimAll.gameObject.SetActive(false);
    deadAnimator.Play("Base Layer.RoomDeadEffDefault");
    this.all.gameObject.SetActive(false);
    
    targetMemberObject.ShowDead();
    targetMemberObject.ShowIcon(true);
  }
  
  /// <summary>
  /// Called from outside this class when a waited-on clip ends; it releases the wait loops in Dead,
  /// WinSanta and Revive.
  /// </summary>
  public void _CallBackDeadAnimator() {
    enumWaitDeadAnim = false;
  }
	
	// 占い
  public IEnumerator WorkOut(RoomMemberObject targetMemberObject, GameConst.TALENT_USE checkTalentId, int turnDay, int talentParam, int option = 0) {
    // hideDead is true for PSYCHIC and WOLF_INTELI, so the dead mark stays hidden during the
    // reveal and is shown again by ShowDead at the end.
    Prepare(targetMemberObject, (checkTalentId == GameConst.TALENT_USE.PSYCHIC || checkTalentId == GameConst.TALENT_USE.WOLF_INTELI));
    
    // With any option other than 0, the container is assumed to be centred already, as when Dead
    // passes option 1.
    if(option == 0){
      yield return StartCoroutine(EfMoveCenter());
    }
    
    bool reverse = false;
    moveStartTime = Time.time;
    moveTime = 0.3f;
    // A 0.3 s flip: the angle rises to 90° at the midpoint and falls back to 0, e.g. progress 0.25
    // and 0.75 both give 45°. The face is swapped at the edge-on moment.
    while(Time.time - moveStartTime <= moveTime) {
      float progress = (Time.time - moveStartTime) / moveTime;
      float progressRotate = progress < 0.5f ? 180.0f * progress : 180.0f * (1.0f - progress);
      
      iconRotate.transform.localRotation = Quaternion.AngleAxis(progressRotate, Vector3.down);
      
      // reverse makes the swap happen on only one frame.
      if(!reverse && progress > 0.5f) {
        reverse = true;
        
        mPlayerRect.gameObject.SetActive(false);
        deadAnimAll.gameObject.SetActive(false);
        mCharaCard.gameObject.SetActive(true);
        
        // Cleared only for WRAITH, which shows the copied character card without result text.
        bool result_mode_is_chara = true;
        // Which card is shown depends on the talent. For 2 the cross overlay (peke) or the
        // question mark carries the result; FORTUNE_FOX with talentParam other than 1 shows the
        // question mark.
        if(checkTalentId == GameConst.TALENT_USE.KENJA || checkTalentId == GameConst.TALENT_USE.YOUJUTU) {
          mCharaCard.SetCard(targetMemberObject.charaIdForKenja(turnDay));
        } else if(checkTalentId == GameConst.TALENT_USE.WOLF_INTELI) {
          mCharaCard.SetCard(targetMemberObject.charaIdForKenrow(turnDay));
        } else if(checkTalentId == GameConst.TALENT_USE.FORTUNE_FAKE) {
          mCharaCard.SetCard(2);
          peke.gameObject.SetActive(true);
        } else if(checkTalentId == GameConst.TALENT_USE.FORTUNE_FOX) {
          mCharaCard.SetCard(2);
          if(talentParam == 1) {
            peke.gameObject.SetActive(targetMemberObject.IsHuman(GameConst.TALENT_USE.FORTUNE, turnDay));
          } else {
            question.gameObject.SetActive(true);
          }
        } else if(checkTalentId == GameConst.TALENT_USE.WRAITH) {
          mCharaCard.SetCard(targetMemberObject.copiedCharaId(turnDay));
          result_mode_is_chara = false;
        } else if(checkTalentId == GameConst.TALENT_USE.PSYCHIC && targetMemberObject.flagIsHumanForPsychic(turnDay) == 2) {
          mCharaCard.SetCard(16);
          peke.gameObject.SetActive(false);
        } else {
          mCharaCard.SetCard(2);
          peke.gameObject.SetActive(targetMemberObject.IsHuman(checkTalentId, turnDay));
        }
        if(result_mode_is_chara){
          resultFortune.gameObject.SetActive(true);
          resultFortune.Set(targetMemberObject.GetFortuneString(checkTalentId, turnDay, talentParam));
          resultFortune.SetColor(!targetMemberObject.GetFortuneColorIsHuman(checkTalentId, turnDay, talentParam));
          { // キャラ名を中央に表示
            // Lowers the label to y -59 while the card is shown; the flip back sets it to -31.
            resultFortune.transform.localPosition = Utility.setVectorY(resultFortune.transform.localPosition, -59.0f);
          }
        }
        
      }
      yield return null;
    }
    // The loop can end a little before progress 1, so the rotation is set to exactly zero.
    iconRotate.transform.localRotation = Quaternion.AngleAxis(0.0f, Vector3.down);
    yield return new WaitForSeconds(1.0f);
    
    // Options 0 and 1 flip back and return to place. Any other option skips both, and the
    // container is hidden as it is.
    if(option == 0 || option == 1) {
      // reverse is reused with its meaning inverted: true means the result side is still showing.
      reverse = true;
      moveStartTime = Time.time;
      moveTime = 0.3f;
      while(Time.time - moveStartTime <= moveTime) {
        float progress = (Time.time - moveStartTime) / moveTime;
        float progressRotate = progress < 0.5f ? 180.0f * progress : 180.0f * (1.0f - progress);
        
        iconRotate.transform.localRotation = Quaternion.AngleAxis(progressRotate, Vector3.down);
        
        if(reverse && progress > 0.5f) {
          reverse = false;
          
          mPlayerRect.gameObject.SetActive(true);
          mCharaCard.gameObject.SetActive(false);
          peke.gameObject.SetActive(false);
          question.gameObject.SetActive(false);
          
          { // プレイヤー名下に戻す
            resultFortune.transform.localPosition = Utility.setVectorY(resultFortune.transform.localPosition, -31.0f);
          }
        }
        yield return null;
      }
      if(option == 1) {
        deadAnimator.Play("Base Layer.RoomDeadRadeAfter");
      }
      iconRotate.transform.localRotation = Quaternion.AngleAxis(0.0f, Vector3.down);
      
      yield return StartCoroutine(EfMoveOrg());
    }
    // The result is applied to the member's own icon after the stage copy has moved back.
    targetMemberObject.ShowIcon(true);
    targetMemberObject.ShowFortune(checkTalentId, turnDay, talentParam, true);
    if(checkTalentId == GameConst.TALENT_USE.PSYCHIC || checkTalentId == GameConst.TALENT_USE.WOLF_INTELI ) {
      targetMemberObject.ShowDead();
    }
    resultFortune.gameObject.SetActive(false);
    all.gameObject.SetActive(false);
  }
  
  //復活
  public IEnumerator Revive(RoomMemberObject targetMemberObject) {
    Prepare(targetMemberObject, true);
    
    // The text uses the stored revive death type and suspended status instead of a passed-in type.
    RoomResource.Instance.SetDeadText(deadText, (targetMemberObject.userId == UserStatus.Instance.id_user), targetMemberObject.deadTypeForRivive, targetMemberObject.deadSuspendedStatus);
    
    // The clip before the move and the raise clip after it use the same grouping: 11 and 13 share
    // clips, 12 has its own, and anything else uses the Raid variants.
    if(targetMemberObject.deadTypeForRivive == 11 || targetMemberObject.deadTypeForRivive == 13) {
      deadAnimator.Play("Base Layer.RoomDeadEffMoveRaise");
    } else if(targetMemberObject.deadTypeForRivive == 12) {
      deadAnimator.Play("Base Layer.RoomDeadEffMoveRaiseExecute");
    } else {
      deadAnimator.Play("Base Layer.RoomDeadEffMoveRaiseRaid");
    }
    yield return StartCoroutine(EfMoveCenter());
    if(targetMemberObject.deadTypeForRivive == 11 || targetMemberObject.deadTypeForRivive == 13) {
      deadAnimator.Play("Base Layer.RoomDeadRaise");
    } else if(targetMemberObject.deadTypeForRivive == 12) {
      deadAnimator.Play("Base Layer.RoomDeadRaiseExecute");
    } else {
      deadAnimator.Play("Base Layer.RoomDeadRaiseRaid");
    }
    enumWaitDeadAnim = true;
    while(enumWaitDeadAnim) {
      yield return null;
    }
    yield return new WaitForSeconds(0.5f);
    yield return StartCoroutine(EfMoveOrg());
    // SetDead is called with no arguments only after the move back, so the member's state changes
    // once the effect is over.
    targetMemberObject.SetDead();
    targetMemberObject.ShowIcon(true);
    yield return null;
    deadAnimator.Play("Base Layer.RoomDeadEffDefault");
    all.gameObject.SetActive(false);
    deadAnimAll.gameObject.SetActive(false);
  }
	
	// 放火
  public IEnumerator ShowBreakout(RoomMemberObject targetMemberObject) {
    Prepare(targetMemberObject);
    yield return StartCoroutine(EfMoveCenter());
    markOutbreak.gameObject.SetActive(true);
    // The Animator is optional. If present, it runs for 1 s and is then disabled, which holds its
    // current pose; without it only the 0.5 s wait remains.
    if(markOutbreak.GetComponent<Animator>()){
      markOutbreak.GetComponent<Animator>().enabled = true;
      yield return new WaitForSeconds(1.0f);
      markOutbreak.GetComponent<Animator>().enabled = false;
    }
    yield return new WaitForSeconds(0.5f);
    yield return StartCoroutine(EfMoveOrg());
    targetMemberObject.ShowIcon(true);
    targetMemberObject.ShowOutbreakMark(true);
    yield return null;
    all.gameObject.SetActive(false);
    markOutbreak.gameObject.SetActive(false);
  }
	// プレゼント
  public IEnumerator ShowPresent(RoomMemberObject targetMemberObject, SHOWTYPE showType) {
    Prepare(targetMemberObject);
    yield return StartCoroutine(EfMoveCenter());
    markPresent.gameObject.SetActive(true);
    if(markPresent.GetComponent<Animator>()){
      markPresent.GetComponent<Animator>().enabled = true;
      yield return new WaitForSeconds(1.0f);
      markPresent.GetComponent<Animator>().enabled = false;
    }
    yield return new WaitForSeconds(0.5f);
    if(showType == SHOWTYPE.RECEIVE){
      // The dialog stays up for 4 s, and the 5 s wait keeps the move back from starting before it
      // closes.
      dialog_system.ShowDialog("サンタから\nプレゼントをもらいました", -145, 4.0f, false);
      yield return new WaitForSeconds(5.0f);
    }
    yield return StartCoroutine(EfMoveOrg());
    targetMemberObject.ShowIcon(true);
    targetMemberObject.ShowPresentMark(true);
    yield return null;
    all.gameObject.SetActive(false);
    markPresent.gameObject.SetActive(false);
  }
  
  /// <summary>
  /// These overloads let a caller split a sequence around its own steps. EfMoveOrg(member) relies
  /// on orgLocalPosition saved by an earlier EfMoveCenter.
  /// </summary>
  public IEnumerator EfMoveCenter(RoomMemberObject targetMemberObject) {
    Prepare(targetMemberObject);
    yield return StartCoroutine(EfMoveCenter());
  }
  public IEnumerator EfMoveOrg(RoomMemberObject targetMemberObject) {
    yield return StartCoroutine(EfMoveOrg());
    targetMemberObject.ShowIcon(true);
    yield return null;
    all.gameObject.SetActive(false);
  }
  
  private void Prepare(RoomMemberObject targetMemberObject, bool hideDead = false) {
    all.gameObject.SetActive(true);
    // This root object is moved onto the icon, while the all container keeps its local offset.
    transform.position = targetMemberObject.iconPosition;
    JrUtility.SetRectPlayerIcon((targetMemberObject.userId == UserStatus.Instance.id_user), targetMemberObject.userId, targetMemberObject.playerId, mPlayerRect.icon, mPlayerRect.frame, 100);
    mPlayerRect.Mem();
    StartCoroutine(PrepareAfterFrame(targetMemberObject, hideDead)); // 大元オブジェクトの位置を反映させるため、一瞬待つ
  }
  /// <summary>
  /// Started by Prepare and not awaited, so the caller's first move frame can run before the member
  /// icon is hidden.
  /// </summary>
  private IEnumerator PrepareAfterFrame(RoomMemberObject targetMemberObject, bool hideDead) {
    yield return new WaitForEndOfFrame();
    targetMemberObject.ShowIcon(false);
    if(hideDead) {
      targetMemberObject.HideDead();
    }
  }
  
  private IEnumerator EfMoveCenter() {
    yield return StartCoroutine(EfMoveIn(efCenterPositionDefault));
  }
  /// <summary>
  /// Moves in world space from the current position to the target and scales from 1.0 to 2.5 along
  /// the eased curve. For example, an eased value of 0.5 gives scale 1×0.5 + 2.5×0.5 = 1.75.
  /// </summary>
  private IEnumerator EfMoveIn(Vector3 targetWorldPosition) {
    // Saved in local space, so EfMoveOrg returns to the same offset under the parent.
    orgLocalPosition = all.transform.localPosition;
    moveTargetPosition = targetWorldPosition;
    
    AnimStageShade(0.7f);
    
    moveStartTime = Time.time;
    moveTime = 0.7f;
    
    Vector3 moveSrcPosition = all.transform.position;
    Vector3 startScale = all.transform.localScale;
    
    while(Time.time - moveStartTime <= moveTime) {
      float progress = (Time.time - moveStartTime) / moveTime;
      float progressQuadOut = MyTween.EaseQuadOut(0, 1, progress);
      float scale = defaultScale * (1.0f - progressQuadOut) + efCenterScale * progressQuadOut;
      
      all.transform.position = Vector3.Lerp(moveSrcPosition, moveTargetPosition, progressQuadOut);
      all.transform.localScale = Vector3.one * scale;
      
      yield return null;
    }
    // The loop can stop short of 1, so the final position and scale are set exactly.
    all.transform.position = moveTargetPosition;
    all.transform.localScale = Vector3.one * efCenterScale;
    yield return new WaitForSeconds(0.5f);
  }
  private IEnumerator EfMoveOrg() {
    moveStartTime = Time.time;
    moveTime = 0.7f;
    
    // The shade fades out over the same 0.7 s as the move back.
    HideStageShade(moveTime);
    
    Vector3 moveSrcPosition = all.transform.localPosition;
    Vector3 startScale = all.transform.localScale;
    
    while(Time.time - moveStartTime <= moveTime) {
      float progress = (Time.time - moveStartTime) / moveTime;
      float progressQuadOut = MyTween.EaseQuadOut(0, 1, progress);
      float scale = efCenterScale * (1.0f - progressQuadOut) + defaultScale * progressQuadOut;
      
      // Unlike the move in, this lerps local position, back to the offset EfMoveIn saved.
      all.transform.localPosition = Vector3.Lerp(moveSrcPosition, orgLocalPosition, progressQuadOut);
      all.transform.localScale = Vector3.one * scale;
      
      yield return null;
    }
    all.transform.localPosition = orgLocalPosition;
    all.transform.localScale = Vector3.one * defaultScale;
    yield return new WaitForSeconds(0.5f);
  }
	
	public void Se_Execute() {
	  SoundManager.PlaySe(se_rifle);
	}
	public void Se_Rade() {
	  SoundManager.PlaySe(se_nail);
	}
	public void Se_Dead() {
	  // Unlike the other sound methods, this one skips playback when no clip is assigned.
	  if(se_dead != null){
	    SoundManager.PlaySe(se_dead);
	  }
	}
  
	public void Vib() {
	  // Vibrates only in a network game and only when the user's cfg_vib setting equals 1.
	  if(TemporaryData.Instance.IsNetworkGame() && UserStatus.Instance.cfg_vib == 1){
	    PluginUtility.Vibration(1000);
	  }
	}
  
  public void Se_Revive() {
	  SoundManager.PlaySe(se_revive);
	}
	
	/// <summary>
	/// Anims the stage shade.
	/// </summary>
	/// <param name="execTime">Exec time.</param>
  private void AnimStageShade(float execTime) {
    // The getter returns this captured local, which never changes; the setter writes straight to
    // the sprite. The tween therefore goes from 0.01 to orgStageShadeAlpha.
    float paramAlpha = 0.01f;
    stageShade.alpha = paramAlpha;
    stageShade.gameObject.SetActive(true);
    DOTween.To(() => paramAlpha, (a) => stageShade.alpha = a, orgStageShadeAlpha, execTime).OnComplete(()=> {
      stageShade.alpha = orgStageShadeAlpha;
    });
  }
  /// <summary>
  /// Hides the stage shade.
  /// </summary>
  /// <param name="execTime">Exec time.</param>
  public void HideStageShade(float execTime) {
    // A time of zero or less hides the shade at once, with no tween.
    if(execTime <= 0){
      stageShade.gameObject.SetActive(false);
      return;
    }
    float paramAlpha = orgStageShadeAlpha;
    DOTween.To(() => paramAlpha, (a) => stageShade.alpha = a, 0, execTime).OnComplete(()=> {
      // The alpha is restored before the shade is deactivated, so the sprite ends up holding the
      // authored value again.
      stageShade.alpha = orgStageShadeAlpha;
      stageShade.gameObject.SetActive(false);
    });
  }
  
  /// <summary>
  /// Runs after the frame's other updates. Each trackObject is shifted by how far trackBaseObject
  /// moved since the last frame, e.g. a base move from (0,0,0) to (0.1,0,0) shifts every tracked
  /// object +0.1 on world x.
  /// </summary>
  void LateUpdate() {
    if(trackBaseObject == null) {
      return;
    }
    if(trackObjects == null || trackObjects.Length == 0) {
      return;
    }
    // On the frame tracking starts, the current base position is captured, so the first shift is
    // zero and no earlier movement is replayed.
    if(!_isTracking && isTracking) {
      trackBasePosition = trackBaseObject.transform.position;
      _isTracking = true;
    }
    if(_isTracking && !isTracking) {
      _isTracking = false;
    }
    if(isTracking) {
      Vector3 moveAmount = trackBaseObject.transform.position - trackBasePosition;
      if(moveAmount.magnitude > 0) {
        foreach(var trackObject in trackObjects) {
          trackObject.transform.Translate(moveAmount, Space.World);
        }
      }
      // The base position is updated every frame while tracking, so each shift covers only one
      // frame of movement.
      trackBasePosition = trackBaseObject.transform.position;
    }
  }
}
