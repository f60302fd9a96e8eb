/*
 * Fades a UIWidget board through a state cycle. FadeOut moves from NONE to OUT and raises alpha to
 * 1 over FADETIME, then sets FADE. FadeIn moves from FADE or OUT to IN, lowers alpha to 0, then
 * sets NONE. The collider is on while the board is shown, and each direction's callback runs when
 * its coroutine ends.
 */
using System.Collections;
using UnityEngine;
using System;

public class Fade : SingletonMonoBehaviour<Fade> {

	[SerializeField]
	private Collider2D orgCollider;
	[SerializeField]
	private UIWidget board;

	public const float FADETIME = 0.4f; //遷移演出１回ごとの時間

	private State state;
	[HideInInspector]
	public bool fading;
	private Action endFadeIn;
	private Action endFadeOut;

	/// <summary>
	/// Cleared in Awake when either serialized reference is missing; FadeOut and FadeIn then just
	/// run their callback at once.
	/// </summary>
	private bool isActive = true;

	public enum State
	{
		NONE,
		IN,
		FADE,
		OUT
	}

	// Use this for initialization
	public override void Awake () {
		base.Awake ();
		if (orgCollider == null || board == null) {
			isActive = false;
			return;
		}
		orgCollider.enabled = false;

	}

	public bool isFade()
	{
		return state != State.NONE;
	}

	//フェードアウト開始
	public void FadeOut(Action endAction = null)
	{
		if (isActive) {
			if (state == State.NONE || state == State.IN) {
				if (state == State.IN) {
					// Started by name so it can be stopped by name; a fade-in must halt before the
					// fade-out starts.
					StopCoroutine ("_FadeIn");
				}
				endFadeOut = endAction;
				fading = true;
				state = State.OUT;
				StartCoroutine ("_FadeOut");
			} else if (state == State.FADE) {
				if (endAction != null) {
					endAction.Invoke ();
				}
			} else {
				// State is OUT here, so the new callback is chained and runs when the current
				// fade-out ends.
				endFadeOut += endAction;
			}
		} else {
			if (endAction != null) {
				endAction.Invoke ();
			}
		}
	}

	private IEnumerator _FadeOut()
	{
		orgCollider.enabled = true;
		board.enabled = true;
		board.alpha = 0;

		//徐々に不透明化
		float time = Time.time;
		while(true)
		{
			if(Time.time - time > FADETIME)
				break;

			// Linear ramp: 0.2 s in, alpha is 0.2 / 0.4 = 0.5.
			board.alpha = (Time.time - time) / FADETIME;
			
			yield return null;
		}
		state = State.FADE;

		board.alpha = 1;

		if (endFadeOut != null) {
			endFadeOut.Invoke ();
			endFadeOut = null;
		}

		fading = false;

		yield break;
	}


	//フェードイン開始
	public void FadeIn(Action endAction = null)
	{
		if (isActive) {
			if (state == State.FADE || state == State.OUT) {
				endFadeIn = endAction;
				fading = true;
				state = State.IN;
				StartCoroutine ("_FadeIn");
			} else if (state == State.NONE) {
				if (endAction != null) {
					endAction.Invoke ();
				}
			} else {
				endFadeIn += endAction;
			}
		} else {
			if (endAction != null) {
				endAction.Invoke ();
			}
		}
	}

	private IEnumerator _FadeIn()
	{

		//徐々に透明化
		float time = Time.time;
		while (true) {
			if (Time.time - time > FADETIME)
				break;

			board.alpha = (FADETIME - (Time.time - time)) / FADETIME;
			yield return null;
		} 
		if (endFadeIn != null) {
			// Runs before state returns to NONE, so isFade() still reports true inside the
			// callback.
			endFadeIn.Invoke ();
			endFadeIn = null;
		}
		state = State.NONE;
		board.alpha = 0;
		board.enabled = false;
		orgCollider.enabled = false;

		fading = false;

		yield break;
	}

	public void Flush()
	{
		orgCollider.enabled = true;
		StartCoroutine ("_Flush");
	}

	private IEnumerator _Flush()
	{
		var orgColor = board.color;
		var orgAlpha = board.alpha; 
		board.color = Color.white;
		board.alpha = 1;
		board.enabled = true;

		//徐々に透明化
		float time = Time.time;
		float flushTime = 0.2f;
		while(true)
		{
			if(Time.time - time > flushTime)
				break;

			// 0.1 s in, alpha is (0.2 - 0.1) / 0.2 = 0.5.
			board.alpha = (flushTime - (Time.time - time)) / flushTime;
			
			yield return null;
		}

		// Puts back the tint saved before the white flash.
		board.alpha = orgAlpha;
		board.color = orgColor;
		board.enabled = false;
		orgCollider.enabled = false;
		yield break;
	}

	public void SetColor(Color color)
	{
		board.color = color;
	}
}
