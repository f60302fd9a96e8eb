/*
 * Tracks one primary touch per frame, maps it to world space through the first listed camera whose
 * 2D colliders it hits, and exposes one-frame flags (begin, end, tap, flick, move, drag) plus
 * two-finger pinch distances. Update runs CheckTouchCollider, then UpdateTouchState, then
 * UpdatePinch. The first picks the primary finger and sets _touchPosition and _deltaPos, which the
 * second reads to classify the gesture. Both share fingerIds, which holds finger ids in arrival
 * order so the earliest finger still down stays primary. SetPause(true) clears state and stops
 * updates until unpaused.
 */
using UnityEngine;
using System.Collections.Generic;

public class MyInput : SingletonMonoBehaviour<MyInput>
{
	/// <summary>
	/// Times are in seconds and ranges are squared world units, since positions come from
	/// ScreenToWorldPoint; e.g. TAP_RANGE_SQR 0.01 allows up to 0.1 units of travel for a tap.
	/// </summary>
	private const float TAP_TIME = 0.3f;
	private const float TAP_RANGE_SQR = 0.01f;
	private const float MOVE_RANGE_SQR = 0.00005f;
	private const float FLICK_RANGE_SQR = 0.0015f;
	private const float DRAG_TIME = 0.08f;

	/// <summary>
	/// Every flag but _isTouching is reset at the start of each UpdateTouchState, so each is true
	/// for a single frame.
	/// </summary>
	bool _isTouchBegin;
	bool _isTouchEnd;
	bool _isTapped;
	bool _isTouching;
	bool _isMoved;
	bool _isFlicked;
	bool _isDraged;

	Vector3 _touchPositionRaw = Vector3.zero;
	Vector3 _touchPosition = Vector3.zero;
	Vector3 _touchPosPrev = Vector3.zero;
	Vector3 _deltaPos = Vector3.zero;

	public bool isTouchBegin { get { return _isTouchBegin; } }
	public bool isTouchEnd { get { return _isTouchEnd; } }
	public bool isTapped { get { return _isTapped; } }
	public bool isTouching { get { return _isTouching; } }
	public bool isMoved { get { return _isMoved; } }
	public bool isFlicked { get { return _isFlicked; } }
	public bool isDraged { get { return _isDraged; } }

	public Vector3 position { get { return _touchPosition; } }
	public Vector3 deltaPosition { get { return _deltaPos; } }

	[System.Serializable]
	public class TargetCamera
	{
		[SerializeField]
		public Camera camera;
		[SerializeField]
		public LayerMask targetLayer;
	}

	/// <summary>
	/// Order is priority: CheckTouchCollider stops at the first camera whose point test hits.
	/// </summary>
	public List<TargetCamera> refCameras;

	Vector3 touchBeginPosition = Vector3.zero;
	float touchBeginTime;

	TargetCamera touchCamera;
	Collider2D touchCollider;

	Camera refCamera;

	bool pause = false;

	/// <summary>
	/// Ids are appended in CheckTouchCollider and removed in UpdateTouchState once their touch
	/// ends; the first entry decides the primary finger.
	/// </summary>
	private List<int> fingerIds = new List<int> ();
	float pinchStartDistance = 1.0f;

	void Update ()
	{
		if (pause) {
			return;
		}

		// Saved before the position refresh so _deltaPos measures movement since the previous
		// frame.
		_touchPosPrev = _touchPosition;

		// Must run before UpdateTouchState, which reads the _touchPosition set here.
		CheckTouchCollider ();
		UpdateTouchState ();
		UpdatePinch ();
	}

	public void SetPause (bool isPause)
	{
		// Clearing first means the flags read false for the whole pause; fingerIds and pinch
		// values are left as they are.
		if (isPause) {
			Clear ();
		}
		pause = isPause;
	}

	public void Clear ()
	{
		_isTouchBegin = false;
		_isTouchEnd = false;
		_isTapped = false;
		_isTouching = false;
		_isMoved = false;
		_isFlicked = false;
		_isDraged = false;

		_touchPositionRaw = Vector3.zero;
		_touchPosition = Vector3.zero;
		_deltaPos = Vector3.zero;

		touchBeginPosition = Vector3.zero;
		touchBeginTime = 0;

		touchCamera = null;
		touchCollider = null;
	}

	public void CheckTouchCollider ()
	{
		Vector3 targetTouchPosition = Vector3.zero;
		Vector3 offset = Vector3.zero;

		//まずタッチ判定を取る（つまむ）のが初タッチか
		if (Input.touchCount > 0) {//タッチを行っている場合
			for (int i = 0; i < Input.touchCount; i++) {
				Touch touch = Input.touches [i];

				if (!fingerIds.Contains (touch.fingerId)) {
					fingerIds.Add (touch.fingerId);
				}
			}

			// Falls back to index 0 when the oldest tracked finger is not in this frame's touches.
			Touch t = Input.touches [0];

			int fixedId = GetCurrentFirstTouch ();
			if (fixedId >= 0) {
				t = Input.touches [fixedId];
			}

			_touchPositionRaw = new Vector3 (t.position.x, t.position.y, 0.0f) + offset;
		} else {
			return;
		}

		// While held, the camera chosen at touch start keeps converting the position without a new
		// raycast, so dragging off the collider still updates position and delta.
		if (_isTouching && touchCamera != null) {
			targetTouchPosition = touchCamera.camera.ScreenToWorldPoint (_touchPositionRaw);

			_touchPosition = targetTouchPosition;
			_deltaPos = _touchPosition - _touchPosPrev;
		} else {
			// When nothing is hit, _touchPosition and _deltaPos keep their earlier values.
			touchCamera = null;
			touchCollider = null;
			foreach (TargetCamera t in refCameras) {
				if (t.camera == null) {
					continue;
				}

				if (!t.camera.enabled) {
					continue;
				}

				if (t.camera.pixelRect.width <= 0) {
					continue;
				}

				if (t.camera.pixelRect.height <= 0) {
					continue;
				}

				targetTouchPosition = t.camera.ScreenToWorldPoint (_touchPositionRaw);

				// A linecast from a point to itself tests only which collider on the layer covers
				// that point.
				RaycastHit2D hit = Physics2D.Linecast (targetTouchPosition, targetTouchPosition, t.targetLayer);

				if (hit) {
					Vector2 screenPoint = t.camera.WorldToViewportPoint (hit.collider.transform.position);

					_touchPosition = targetTouchPosition;
					_deltaPos = _touchPosition - _touchPosPrev;

					touchCamera = t;
					touchCollider = hit.collider;
					return;
				}
			}
		}
	}

	public bool isTouch (Collider2D collider)
	{
		return touchCollider == collider;
	}

	void UpdateTouchState ()
	{
		_isTouchBegin = false;
		_isTouchEnd = false;
		_isMoved = false;
		_isTapped = false;
		_isFlicked = false;
		_isDraged = false;

		//タッチ検知
		if (Input.touchCount > 0) {
			Touch t = Input.touches [0];
			int fixedId = GetCurrentFirstTouch ();
			if (fixedId >= 0) {
				t = Input.touches [fixedId];
			}

			switch (t.phase) {
			case TouchPhase.Began:
				OnTouchBegan ();
				break;

			case TouchPhase.Ended:
				OnTouchEnded ();
				break;

			case TouchPhase.Canceled:
				OnTouchEnded ();
				break;

			case TouchPhase.Moved:
			case TouchPhase.Stationary:
				if (!_isTouching) {
					_isTouching = true;
				}

				// Measured from the begin position, not from the last frame.
				if ((_touchPosition - touchBeginPosition).sqrMagnitude > MOVE_RANGE_SQR) {
					_isMoved = true;
				}

				if (Time.time - touchBeginTime > DRAG_TIME) {
					_isDraged = true;
				}

				break;
			}

			// Ended fingers are dropped only after the state above is classified, so the ending
			// finger is still primary on its last frame.
			for (int i = 0; i < Input.touchCount; i++) {
				Touch touch = Input.touches [i];

				if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled) {
					int id = touch.fingerId;
					if (fingerIds.Contains (id)) {
						fingerIds.Remove (id);
					}
				}
			}
		}
	}

	void OnTouchBegan ()
	{
		_isTouchBegin = true;
		_isTouching = true;

		touchBeginPosition = _touchPosition;
		touchBeginTime = Time.time;
	}

	void OnTouchEnded ()
	{
		_isTouchEnd = true;
		_isTouching = false;

		// Example: begin at (0,0), end at (0.05,0.05) within 0.3 s gives 0.005 < 0.01, so a tap; a
		// last-frame delta of (0.03,0.03) gives 0.0018 > 0.0015, so a flick too.
		Vector3 tapRange = _touchPosition - touchBeginPosition;
		float tapTime = Time.time - touchBeginTime;
		if (tapTime < TAP_TIME) {
			if (tapRange.sqrMagnitude < TAP_RANGE_SQR) {
				_isTapped = true;
			}

			if (_deltaPos.sqrMagnitude > FLICK_RANGE_SQR) {
				_isFlicked = true;
			}
		} else {
			if (_deltaPos.sqrMagnitude > FLICK_RANGE_SQR) {
				_isFlicked = true;
			}
		}
	}

	// ピンチ操作

	public bool isPinch { get; protected set; }

	public bool isPinchBegin { get; protected set; }

	float currentPinchDistance =1;
	float prevPinchDistance = 1;

	void UpdatePinch ()
	{
		// Pinch always uses touches 0 and 1, in screen pixels, not the fingerIds order.
		if (Input.touchCount < 2) {
			isPinch = false;
			isPinchBegin = false;

			return;
		}

		isPinch = true;
		isPinchBegin = false;

		Touch t0 = Input.touches [0];
		Touch t1 = Input.touches [1];

		Vector3 v = t0.position - t1.position;

		// On Stationary frames neither branch runs, so the previous delta is kept.
		if (t0.phase == TouchPhase.Moved || t1.phase == TouchPhase.Moved) {
			prevPinchDistance = currentPinchDistance;
			currentPinchDistance = v.magnitude;
		} else if (t0.phase == TouchPhase.Began || t1.phase == TouchPhase.Began) {
			pinchStartDistance = v.magnitude;
			currentPinchDistance = pinchStartDistance;
			prevPinchDistance = pinchStartDistance;

			isPinchBegin = true;
		}
	}

	public float GetPinchDistance ()
	{
		return currentPinchDistance;
	}

	public float GetPinchDelta ()
	{
		return currentPinchDistance - prevPinchDistance;
	}

	public float GetPinchRate ()
	{
		// Example: a pinch starting 200 px apart and now 300 px apart gives 1.5.
		return currentPinchDistance / pinchStartDistance;
	}

	/// <summary>
	/// Returns an index into Input.touches, not a finger id, or -1 when no tracked finger is
	/// present.
	/// </summary>
	int GetCurrentFirstTouch ()
	{
		if (Input.touchCount == 0) {
			fingerIds.Clear ();
		}

		if (fingerIds.Count == 0) {
			return -1;
		}

		int firstFingerId = fingerIds [0];

		for (int i = 0; i < Input.touchCount; i++) {
			Touch touch = Input.touches [i];
			if (touch.fingerId == firstFingerId) {
				return i;
			}
		}

		return -1;
	}

	public void AddRefCamera (Camera addCam, LayerMask addLayer, int addIndex)
	{
		foreach (TargetCamera t in refCameras) {
			if (t.camera == addCam && t.targetLayer == addLayer) {
				return;
			}
		}

		TargetCamera add = new TargetCamera ();
		add.camera = addCam;
		add.targetLayer = addLayer;
		// Indices past the end append; a pair with the same camera and layer already listed is
		// skipped above.
		if (addIndex >= refCameras.Count) {
			addIndex = refCameras.Count;
		}
		refCameras.Insert (addIndex, add);
	}
}
