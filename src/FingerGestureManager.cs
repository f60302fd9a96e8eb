using UnityEngine;

/// <summary>
/// The state of the first finger on the screen, as the input detectors read it each frame.
/// fingerState is DOWN on the frame the finger lands, MOTION while it stays down and UP on the frame
/// it lifts. gestureState is DRAG while a finger that has moved stays down, and TAP or SWIPE on the
/// frame it lifts. Both are NONE otherwise, or once a detector has cleared them.
/// </summary>
public class FGFingerEvent
{
	public enum STATE
	{
		NONE,
		DOWN,
		MOTION,
		UP,
		TAP,
		DRAG,
		SWIPE,
	}

	public STATE fingerState = STATE.NONE;
	public STATE gestureState = STATE.NONE;

	// Object under the finger now, and where the finger landed.
	public GameObject selection;
	public GameObject startSelection;

	public Vector3 worldPosition;
	public Vector3 worldDeltaPosition;

	// Screen travel since the finger landed.
	public Vector2 move;
}

/// <summary>
/// Turns the device's touches into finger and gesture states. The object under the finger is found
/// through the screen raycaster's cameras: the UI camera of this object, and the cameras each scene
/// adds with AddRefCamera. Only the first finger is followed.
/// </summary>
public class FingerGestureManager : SingletonMonoBehaviour<FingerGestureManager>
{
	// A tap lifts within this time without leaving the tolerance; a swipe travels at least the
	// swipe distance within the swipe time. Distances are in centimetres of screen.
	private const float TAP_TIME = 0.5f;
	private const float MOVE_TOLERANCE_CM = 0.25f;
	private const float SWIPE_DISTANCE_CM = 1.0f;
	private const float SWIPE_TIME = 0.5f;

	[SerializeField]
	private CustomScreenRaycaster screenRaycaster;

	// The camera of the UI that stays across scenes (dialogs, loading). It detects what it draws.
	[SerializeField]
	private Camera uiCamera;

	private FGFingerEvent _fingerEvent = new FGFingerEvent();

	/// <summary>
	/// Read at the first use in a frame, so every detector sees the same state whatever order they
	/// update in.
	/// </summary>
	public FGFingerEvent fingerEvent { get { Poll(); return _fingerEvent; } }

	private int polledFrame = -1;
	private bool fingerDown;
	private int fingerId;
	private float downTime;
	private Vector2 downPosition;
	private Vector2 lastPosition;
	private bool moved;
	private Camera touchCamera;

	public override void Awake()
	{
		base.Awake();
		if (uiCamera != null && screenRaycaster != null)
		{
			// NGUI draws with an orthographic camera, which the raycaster tests with 2D physics.
			uiCamera.orthographic = true;
			screenRaycaster.AddRefCamera(uiCamera, uiCamera.cullingMask);
		}
	}

	void Update()
	{
		Poll();
	}

	public void AddRefCamera(Camera camera, int layerMask)
	{
		screenRaycaster.AddRefCamera(camera, layerMask);
	}

	/// <summary>
	/// Drops the gesture only; the finger state stays.
	/// </summary>
	public void ClearGesture()
	{
		_fingerEvent.gestureState = FGFingerEvent.STATE.NONE;
	}

	/// <summary>
	/// Drops the whole event, so no other detector handles it.
	/// </summary>
	public void ClearEvent()
	{
		_fingerEvent.fingerState = FGFingerEvent.STATE.NONE;
		_fingerEvent.gestureState = FGFingerEvent.STATE.NONE;
		_fingerEvent.selection = null;
		_fingerEvent.startSelection = null;
	}

	private void Poll()
	{
		if (polledFrame == Time.frameCount)
		{
			return;
		}
		polledFrame = Time.frameCount;

		FGFingerEvent e = _fingerEvent;
		if (!fingerDown)
		{
			// What happened when the finger lifted lasts one frame.
			if (e.fingerState == FGFingerEvent.STATE.UP)
			{
				e.fingerState = FGFingerEvent.STATE.NONE;
			}
			if (e.gestureState == FGFingerEvent.STATE.TAP || e.gestureState == FGFingerEvent.STATE.SWIPE)
			{
				e.gestureState = FGFingerEvent.STATE.NONE;
			}
			if (Input.touchCount > 0)
			{
				Touch t = Input.GetTouch(0);
				if (t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled)
				{
					FingerDown(t);
				}
			}
			return;
		}

		for (int i = 0; i < Input.touchCount; i++)
		{
			Touch t = Input.GetTouch(i);
			if (t.fingerId != fingerId)
			{
				continue;
			}
			if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled)
			{
				FingerUp(t.position);
			}
			else
			{
				FingerMotion(t.position);
			}
			return;
		}
		// The finger is gone without an end phase.
		FingerUp(lastPosition);
	}

	private void FingerDown(Touch t)
	{
		fingerDown = true;
		fingerId = t.fingerId;
		downTime = Time.time;
		downPosition = t.position;
		lastPosition = t.position;
		moved = false;

		FGFingerEvent e = _fingerEvent;
		e.selection = Pick(t.position, out touchCamera);
		e.startSelection = e.selection;
		e.fingerState = FGFingerEvent.STATE.DOWN;
		e.gestureState = FGFingerEvent.STATE.NONE;
		e.worldPosition = ToWorld(t.position);
		e.worldDeltaPosition = Vector3.zero;
		e.move = Vector2.zero;
	}

	/// <summary>
	/// Follows the finger to a new point: what is under it, how far it went, and whether it has left
	/// the tap tolerance.
	/// </summary>
	private FGFingerEvent Follow(Vector2 position, FGFingerEvent.STATE fingerState)
	{
		FGFingerEvent e = _fingerEvent;
		Camera cam;
		e.selection = Pick(position, out cam);
		Vector3 world = ToWorld(position);
		e.worldDeltaPosition = world - e.worldPosition;
		e.worldPosition = world;
		e.move = position - downPosition;
		lastPosition = position;
		e.fingerState = fingerState;

		if (!moved && e.move.magnitude > Centimetres(MOVE_TOLERANCE_CM))
		{
			moved = true;
		}
		return e;
	}

	private void FingerMotion(Vector2 position)
	{
		FGFingerEvent e = Follow(position, FGFingerEvent.STATE.MOTION);
		if (moved)
		{
			e.gestureState = FGFingerEvent.STATE.DRAG;
		}
	}

	private void FingerUp(Vector2 position)
	{
		fingerDown = false;

		FGFingerEvent e = Follow(position, FGFingerEvent.STATE.UP);
		float duration = Time.time - downTime;
		if (!moved && duration <= TAP_TIME)
		{
			e.gestureState = FGFingerEvent.STATE.TAP;
		}
		else if (moved && duration <= SWIPE_TIME && e.move.magnitude >= Centimetres(SWIPE_DISTANCE_CM))
		{
			e.gestureState = FGFingerEvent.STATE.SWIPE;
		}
		else
		{
			e.gestureState = FGFingerEvent.STATE.NONE;
		}
	}

	/// <summary>
	/// The object hit at a screen point, and the camera that hit it; null when nothing is hit.
	/// </summary>
	private GameObject Pick(Vector2 position, out Camera camera)
	{
		camera = null;
		if (screenRaycaster == null)
		{
			return null;
		}
		ScreenRaycastData hit;
		if (!screenRaycaster.Raycast(position, out hit))
		{
			return null;
		}
		camera = screenRaycaster.GetHitCamera(position);
		return hit.GameObject;
	}

	/// <summary>
	/// Converts through the camera the touch began on, else the UI camera.
	/// </summary>
	private Vector3 ToWorld(Vector2 position)
	{
		Camera cam = touchCamera != null ? touchCamera : uiCamera;
		if (cam == null)
		{
			return position;
		}
		return cam.ScreenToWorldPoint(new Vector3(position.x, position.y, 0f));
	}

	private static float Centimetres(float cm)
	{
		float dpi = Screen.dpi > 0f ? Screen.dpi : 160f;
		return cm / 2.54f * dpi;
	}
}
