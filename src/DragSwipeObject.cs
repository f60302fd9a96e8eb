/*
 * Turns MyInputDetector drag, flick and touch-end events into one latched state with a position
 * and delta, and reports it to OnMove once per frame in LateUpdate. Events only overwrite the
 * state, which persists until another event arrives or ClearTouchInfo resets it to NONE.
 */
using UnityEngine;

[RequireComponent( typeof(MyInputDetector) )]
[RequireComponent( typeof( BoxCollider2D ) )]
public class DragSwipeObject : MonoBehaviour
{
	public enum STATE
	{
		DRAG,
		SWIPE,
		RELEASE,
		NONE
	}

	private const float CLAMP_DRAG_DELTA_AFTER_SWIPE = 0.001f;
	private const float CLAMP_SWIPE_START = 105f;

	private Vector2 frameCurrent;
	private Vector2 frameDelta;
	private STATE currentState = STATE.NONE;
	private int debugCount;

	public delegate void OnMoveDelegate( STATE currentState, Vector2 current, Vector2 delta );
	public OnMoveDelegate OnMove;


	private void Awake()
	{
		MyInputDetector inputDetect = GetComponent<MyInputDetector>();
		if( inputDetect == null )
		{
			return;
		}
		inputDetect.onDrag += DragObject;
		inputDetect.onFlick += SwipeObject;
		inputDetect.onTouchEnd += TouchReleaseObject;
	}
	
	private void LateUpdate()
	{
		// OnMove is invoked every frame, even in NONE or when nothing changed, so listeners see
		// repeated reports.
		if( OnMove != null )
		{
			OnMove( currentState, frameCurrent, frameDelta );
		}

		debugCount++;
	}

	private void DragObject( Vector2 current, Vector2 delta )
	{
		// Drags with delta magnitude at or below 0.001 are ignored, leaving the earlier state in
		// place.
		if( delta.magnitude > CLAMP_DRAG_DELTA_AFTER_SWIPE )
		{
			currentState = STATE.DRAG;
			frameCurrent = current;
			frameDelta = delta;
		}
		
	}
	
	private void SwipeObject( Vector2 delta )
	{
		// A flick counts as a swipe only when its horizontal delta is at least 105; delta (100,
		// 300) is ignored.
		if(	Mathf.Abs(delta.x) >= CLAMP_SWIPE_START )	// y軸の動きは無視
		{
			currentState = STATE.SWIPE;
			frameCurrent = Vector2.zero;
			frameDelta = delta;
		}
	}

	private void TouchReleaseObject( Vector2 current )
	{
		// A release after a swipe keeps SWIPE, so the swipe delta is still reported.
		if( currentState != STATE.SWIPE )
		{
			currentState = STATE.RELEASE;
			frameCurrent = current;
			frameDelta = Vector2.zero;
		}
	}

	public void ClearTouchInfo()
	{
		currentState = STATE.NONE;
		frameCurrent = Vector2.zero;
		frameDelta = Vector2.zero;
	}
}
