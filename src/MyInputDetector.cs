/*
 * Turns the gesture state published by FingerGestureManager into per-object callbacks for the 2D
 * collider on this GameObject. Each frame Update reads the shared fingerEvent: a touch-down whose
 * selection is this object fires onTouch, and events whose startSelection is this object fire
 * onTouching, onTap, onMove with onDrag, onFlick and onTouchEnd. If an ancestor NGUI UIPanel clips
 * content, touch, touching and tap fire only where that panel shows the point. By default onTap
 * and onTapSoon forward to parameterless actions set through EntryTapAction, and tapExecDelay can
 * postpone onTap.
 */
using UnityEngine;

public class MyInputDetector : MonoBehaviour
{
    public delegate void OnDragDelegate(Vector2 current, Vector2 delta);

    public delegate void OnFlickDelegate(Vector2 delta);

    public delegate void OnMoveDelegate(Vector2 current, Vector2 delta);

    public delegate void OnTapDelegate(Vector2 current);

    public delegate void OnTouchDelegate(Vector2 current);

    public delegate void OnTouchEndDelegate(Vector2 current);

    public delegate void OnTouchingDelegate(Vector2 current);

    public OnTouchDelegate onTouch;
    public OnTouchEndDelegate onTouchEnd;
    public OnTouchingDelegate onTouching;

    public OnTapDelegate onTap;
    public OnTapDelegate onTapSoon;

    public OnMoveDelegate onMove;
    public OnFlickDelegate onFlick;
    public OnDragDelegate onDrag;

	[HideInInspector]
	public float tapExecDelay = 0.0f;
	/// <summary>
	/// Holds the collider's enabled state from before a delayed tap, restored when the tap runs.
	/// </summary>
	bool colEnableDelay;
	Vector3 tapPosition;

    Collider2D col2D;

	UIPanel nguiClippingPanel;

	bool isFingerDown;

    private void Start()
    {
        // Later checks overwrite earlier ones, so with several colliders the Polygon, then Edge,
        // then Circle, then Box collider wins.
        if (GetComponent<BoxCollider2D>())
        {
            col2D = GetComponent<BoxCollider2D>();
        }

        if (GetComponent<CircleCollider2D>())
        {
            col2D = GetComponent<CircleCollider2D>();
        }

        if (GetComponent<EdgeCollider2D>())
        {
            col2D = GetComponent<EdgeCollider2D>();
        }

        if (GetComponent<PolygonCollider2D>())
        {
            col2D = GetComponent<PolygonCollider2D>();
        }

		// Assigning onTap or onTapSoon elsewhere replaces these forwarders, and EntryTapAction's
		// actions then no longer run.
		onTapSoon = execOnTapSoon;
		onTap = execOnTap;

		//親の親などにNguiのクリッピングエリアがあるかチェック
		checkNgui(this.transform);
    }

	/// <summary>
	/// Stops at the nearest ancestor with a UIPanel even when that panel does not clip, so only
	/// that panel is ever stored.
	/// </summary>
	void checkNgui(Transform tr){
		if (tr.GetComponent<UIPanel> () != null) {
			if ( tr.GetComponent<UIPanel>().clipping == UIDrawCall.Clipping.SoftClip ||
				tr.GetComponent<UIPanel>().clipping == UIDrawCall.Clipping.TextureMask ) {
				nguiClippingPanel = tr.GetComponent<UIPanel> ();
			}
			return;
		}

		if (tr.parent != null) {
			checkNgui (tr.parent);
		}
	}

	private event System.Action onTapSoonAction;
	private event System.Action onTapAction;

    void Update()
    {
		// Without a collider, or with it disabled or inactive, no callback fires; this also mutes
		// the object during a delayed tap.
		if (col2D == null) {
			return;
		}

		if (!col2D.enabled) {
			return;
		}

		if (!col2D.gameObject.activeSelf)
        {
            return;
        }

        if (FingerGestureManager.Instance.fingerEvent.fingerState == FGFingerEvent.STATE.DOWN)
        {
            if (FingerGestureManager.Instance.fingerEvent.selection == col2D.gameObject)
            {
				if( nguiClippingPanel == null || nguiClippingPanel.IsVisible( FingerGestureManager.Instance.fingerEvent.worldPosition ) ){
                	CallOnTouch(FingerGestureManager.Instance.fingerEvent.worldPosition);
				}
            }

            // Runs on any touch-down, whether or not this object was selected.
            FingerGestureManager.Instance.ClearGesture();
        }

        if (FingerGestureManager.Instance.fingerEvent.fingerState == FGFingerEvent.STATE.MOTION && FingerGestureManager.Instance.fingerEvent.startSelection == col2D.gameObject)
        {
			if( nguiClippingPanel == null || nguiClippingPanel.IsVisible( FingerGestureManager.Instance.fingerEvent.worldPosition ) ){
           	 CallOnTouching(FingerGestureManager.Instance.fingerEvent.worldPosition);
			}
        }

        if (FingerGestureManager.Instance.fingerEvent.gestureState == FGFingerEvent.STATE.TAP && FingerGestureManager.Instance.fingerEvent.startSelection == col2D.gameObject)
        {
			if( nguiClippingPanel == null || nguiClippingPanel.IsVisible( FingerGestureManager.Instance.fingerEvent.worldPosition ) ){
            	CallOnTap(FingerGestureManager.Instance.fingerEvent.worldPosition);
			}
        }
        if (FingerGestureManager.Instance.fingerEvent.gestureState == FGFingerEvent.STATE.DRAG &&
            FingerGestureManager.Instance.fingerEvent.fingerState == FGFingerEvent.STATE.MOTION &&
            FingerGestureManager.Instance.fingerEvent.startSelection == col2D.gameObject)
        {
            // Drag fires both onMove and onDrag with the same world position and delta, narrowed
            // to Vector2 by dropping z.
            CallOnMove(FingerGestureManager.Instance.fingerEvent.worldPosition,
                       FingerGestureManager.Instance.fingerEvent.worldDeltaPosition);
            CallOnDrag(FingerGestureManager.Instance.fingerEvent.worldPosition,
                       FingerGestureManager.Instance.fingerEvent.worldDeltaPosition);
        }

        if (FingerGestureManager.Instance.fingerEvent.gestureState == FGFingerEvent.STATE.SWIPE && FingerGestureManager.Instance.fingerEvent.startSelection == col2D.gameObject)
        {
            CallOnFlick(FingerGestureManager.Instance.fingerEvent.move);
        }

        if (FingerGestureManager.Instance.fingerEvent.fingerState == FGFingerEvent.STATE.UP && FingerGestureManager.Instance.fingerEvent.startSelection == col2D.gameObject)
        {
            CallOnTouchEnd(FingerGestureManager.Instance.fingerEvent.worldPosition);
            // Clears the event after this object's finger-up, once onTouchEnd has run.
            FingerGestureManager.Instance.ClearEvent();
        }
    }

    void CallOnTouch(Vector3 position)
    {
        if (onTouch != null)
        {
            onTouch(position);
        }
    }

    void CallOnTouching(Vector3 position)
    {
        if (onTouching != null)
        {
            onTouching(position);
        }
    }

    void CallOnTouchEnd(Vector3 position)
    {
        if (onTouchEnd != null)
        {
            onTouchEnd(position);
        }
    }

    void CallOnTap(Vector3 position)
    {
        // With no onTap set, onTapSoon does not fire either.
        if (onTap != null)
        {
			if (tapExecDelay > 0.0f) {
				colEnableDelay = col2D.enabled;
				// Disabled until DelayExecOnTap, so Update returns early and further taps are
				// ignored during the delay.
				col2D.enabled = false;
				tapPosition = position;
				// Invoke finds the method by name, so renaming DelayExecOnTap needs this string to
				// change too.
				Invoke ("DelayExecOnTap", tapExecDelay);

				if (onTapSoon != null) {
					onTapSoon (position);
				}
			} else {
				if (onTapSoon != null) {
					onTapSoon (position);
				}
				onTap (position);
			}
        }
    }

    void CallOnMove(Vector3 position, Vector3 deltaPosition)
    {
        if (onMove != null)
        {
            onMove(position, deltaPosition);
        }
    }

    void CallOnFlick(Vector3 deltaPosition)
    {
        if (onFlick != null)
        {
            onFlick(deltaPosition);
        }
    }

    void CallOnDrag(Vector3 position, Vector3 deltaPosition)
    {
        if (onDrag != null)
        {
            onDrag(position, deltaPosition);
        }
    }

	void DelayExecOnTap(){
		col2D.enabled = colEnableDelay;
		onTap (tapPosition);
	}

	/// <summary>
	/// Replaces both actions; passing null removes one.
	/// </summary>
	public void EntryTapAction(System.Action tapSoonAction,System.Action tapAction){
		onTapSoonAction = tapSoonAction;
		onTapAction = tapAction;
	}

	void execOnTapSoon(Vector2 v){
		if (onTapSoonAction != null) {
			onTapSoonAction ();
		}
	}

	void execOnTap(Vector2 v){
		if (onTapAction != null) {
			onTapAction ();
		}
	}

	/// <summary>
	/// Takes the same path as a real tap, including tapExecDelay and the collider disabling.
	/// </summary>
	public void ForceCallOnTap(Vector3 v){
		CallOnTap (v);
	}
}
