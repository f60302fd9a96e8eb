/*
 * Shows a countdown as a number label and a radially filled sprite, and calls back when time runs
 * out. Reset sets up the sprite, stops any earlier count, shows the widgets and starts the _Count
 * coroutine. Each frame, _Count updates the fill through UpdateCircle and the label through
 * UpdateNum until the limit passes, then hides the widgets and calls endAction. Stop cancels the
 * count and hides everything without calling endAction.
 */
using System;
using System.Collections;
using UnityEngine;

public class TimeGauge : MonoBehaviour {

	public enum TYPE {
		CIRCLE_ALL,
		CIRCLE_UNIT,
	}

	public enum NUM_ANIM {
		NONE,
		SCALE,
	}

	[SerializeField]
	private UILabel num;

	[SerializeField]
	private UISprite	off;

	[SerializeField]
	private UISprite	gauge;

	private IEnumerator	enumCount;

	public TYPE		type;

	public NUM_ANIM		numAnim;

	//=========================================================
	//	公開
	//=========================================================
	public void Reset( float limitTime , Action endAction ) {
		// Starts a count with the whole limit remaining.
		this.Reset(limitTime,limitTime,endAction);
	}
	public void Reset( float limitTime, float restTime, Action endAction ) {

		switch( this.type ) {
		case TYPE.CIRCLE_ALL:
		case TYPE.CIRCLE_UNIT:
			this.gauge.type				= UIBasicSprite.Type.Filled;
			this.gauge.fillDirection	= UIBasicSprite.FillDirection.Radial360;
			break;
		}

		// Stopping first keeps only one coroutine running, so a replaced count never calls its
		// endAction.
		this.Stop();

		this.ShowAll();
		this.UpdateNum(Mathf.CeilToInt(limitTime),false);
		// With a limit of 10 and a rest of 4, the fill is 0.4 before the first frame.
		this.gauge.fillAmount	= restTime / limitTime;
		this.enumCount			= this._Count(limitTime,restTime,endAction);
		this.StartCoroutine(this.enumCount);
	}

	public void Stop() {

		if( this.enumCount != null ) {
			this.StopCoroutine(this.enumCount);
			this.enumCount	= null;
		}

		this.num.enabled	= false;
		this.off.enabled	= false;
		this.gauge.enabled	= false;
	}

	public bool IsCount() {
		return this.enumCount != null;
	}


	//------------------------------------------------------
	//	終了まで更新
	//------------------------------------------------------
	private	IEnumerator _Count( float limitTime, float restTime, Action endAction ) {

		// Backdates the start by the time already used, so a limit of 10 and a rest of 4 make
		// progressTime begin at 6.
		float	startTime	= Time.time - (limitTime - restTime);
		int		currentNum	= Mathf.CeilToInt(limitTime - (Time.time - startTime));
		while( true ) {
			float	progressTime	= Time.time - startTime;
			if( progressTime >= limitTime ) {
				break;
			}

			this.UpdateCircle(progressTime,limitTime);

			// The label changes only when the rounded-up remaining time changes, for example from
			// 4 at 3.2 s left to 3 at 2.9 s left, and only then does the scale animation play.
			if( currentNum != Mathf.CeilToInt(limitTime - progressTime) ) {
				currentNum	= Mathf.CeilToInt(limitTime - progressTime);
				this.UpdateNum(currentNum,true);
			}

			yield return null;
		}

		this.HideAll();

		if( endAction != null ) {
			endAction();
		}
	}

	//------------------------------------------------------
	//	サークルを更新
	//------------------------------------------------------
	public void UpdateCircle( float progressTime, float limitTime ) {

		switch( this.type ) {
		case TYPE.CIRCLE_ALL: {
			// CIRCLE_ALL empties once over the whole limit, so 2.5 s into a 10 s limit leaves a
			// fill of 0.75.
			float	rate	= progressTime / limitTime;
			this.gauge.fillAmount	= 1f - rate;
			break;
		}
		case TYPE.CIRCLE_UNIT: {
			// CIRCLE_UNIT empties once per second and refills, so at 2.25 s the fill is 0.75.
			this.gauge.fillAmount	= 1f - progressTime % 1f;
			break;
		}
		}
	}

	//------------------------------------------------------
	//	数字を更新
	//------------------------------------------------------
	public void UpdateNum( int currentNum,bool anim ) {

		this.num.text		= currentNum.ToString();

		if( anim ) {
			switch( this.numAnim ) {
			case NUM_ANIM.SCALE:
				// Without an Animator on this object, the number changes with no animation.
				if( this.GetComponent<Animator>() != null ) {
					this.GetComponent<Animator>().Play("Base Layer.TextScale");
				}
				break;
			}
		}
	}

	//------------------------------------------------------
	//	表示
	//------------------------------------------------------
	public void ShowAll() {

		this.num.enabled	= true;
		this.off.enabled	= true;
		this.gauge.enabled	= true;
	}

	//------------------------------------------------------
	//	非表示
	//------------------------------------------------------
	public void HideAll() {

		this.num.enabled	= false;
		this.off.enabled	= false;
		this.gauge.enabled	= false;
	}

}
