/*
 * Keeps a vertical NGUI scroll list whose entries are ScrollUnitData records. Each record holds a
 * visual ScrollUnitObject only while it is near the view; the others return their objects to a
 * shared pool for reuse. CreateDataObject appends a record and places it at nextPosition, then
 * moves the tail and bottom loading markers below it. FrameUpdate measures every record's distance
 * from the view to unset, hide, show or reattach its object, and tracks which ids are on screen.
 * It also damps drag overscroll and raises OverLoad, and turns the time stamp set by AutoScroll or
 * UpdateLastScrollTime into onStay. Initialize must run first, because it captures the panel
 * height, the base offset of ofs_scroll and the NGUI scroll view that the rest depends on.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class ScrollView : BaseMonoBehaviour {
	/// <summary>
	/// Chooses which overscroll sign FrameUpdate reacts to: UP handles a positive vertical
	/// constrain offset with loadingScrollOverUp, DOWN a negative one with loadingScrollOverDown,
	/// BOTH either, and NONE neither.
	/// </summary>
	public enum OVERLOAD
	{
		NONE,
		UP,
		DOWN,
		BOTH,
	}
	
	[SerializeField]
	Transform	root;
	[SerializeField]
	Transform	head_scroll;
	[SerializeField]
	Transform	tail_scroll;
	[SerializeField]
	ScrollUnitObject	prefab_object;
	[SerializeField]
	UIPanel		panel_scroll;
	/// <summary>
	/// Every unit object is instantiated under this container. AutoScroll and SetScrollOffset move
	/// it rather than the panel, so entry distances add its y to the panel's y.
	/// </summary>
	[SerializeField]
	Transform	ofs_scroll;
	[SerializeField]
	BoxCollider2D	colliderScroll;

	public OVERLOAD	overLoadType;
	
	[SerializeField]
	ScrollLoading loadingScrollOverUp;
	[SerializeField]
	ScrollLoading loadingScrollOverDown;

    NGUIScrollView nguiScrollView;

	List<ScrollUnitData>	scrollDatas = new List<ScrollUnitData>();
	List<ScrollUnitObject>	poolObjects = new List<ScrollUnitObject>();

	public float	heightPanelClip { get; private set; }
	public float	nextPosition { get; private set; }

	/// <summary>
	/// The y of ofs_scroll when Initialize ran; ResetData restores it and the offset arithmetic
	/// measures from it.
	/// </summary>
	float	initOfsScroll;
	[SerializeField]
	float	adjustOfsScroll;

	/// <summary>
	/// Content length that AutoScroll must exceed before it scrolls toward the tail, e.g. a 600
	/// clip height with adjustOfsScroll 40 gives 560.
	/// </summary>
	public float	thresholdAutoScroll { get { return this.heightPanelClip - this.adjustOfsScroll; } }
	/// <summary>
	/// Beyond this distance FrameUpdate sends an entry's object back to the pool. Initialize raises
	/// it to at least DIST_OBJECT_HIDE, so objects are always hidden before they are unset.
	/// </summary>
	public float	DIST_OBJECT_UNSET;
	public float	DIST_OBJECT_HIDE;

	/// <summary>
	/// Extra vertical gap added to nextPosition after each completed row.
	/// </summary>
	public float	DIST_OBJECT;

	/// <summary>
	/// Id of the last on-screen entry found in FrameUpdate's scan, frozen while an auto-scroll
	/// tween runs. AutoScroll compares it to check whether the user was at a given entry.
	/// </summary>
	public int	currentBottomObjectIdInView { get; private set; }
	public int	maxBottomObjectIdInView { get; private set; }
	public int	dataCount { get { return scrollDatas.Count; } }

	/// <summary>
	/// The customMovement value restored when a drag ends, since CheckLoading overwrites it during
	/// overscroll.
	/// </summary>
	Vector2			defaultCustomScroll = Vector2.up;
	float			overScroll;
	float			lastOverScroll;

	/// <summary>
	/// Entries per row; CreateDataObject spreads them horizontally and advances nextPosition only
	/// when a row fills.
	/// </summary>
	public int		lineObjectCount = 1;

	[HideInInspector]
	public bool enableUpdateView = true;

	bool	execDragging;
	bool	isAutoScrolling;

	public void	SetActive( bool isActive ) {
		this.root.gameObject.SetActive( isActive );
	}

	public void Initialize() {
		this.initOfsScroll = this.ofs_scroll.transform.localPosition.y;

		// The w component of the base clip region is the visible height used by all offset and
		// threshold arithmetic.
		this.heightPanelClip = this.panel_scroll.baseClipRegion.w;

		this.nguiScrollView = this.panel_scroll.GetComponent<NGUIScrollView>();

		this.currentBottomObjectIdInView = 0;
		this.maxBottomObjectIdInView = 0;
		this.nextPosition = 0.0f;

		this.DIST_OBJECT_UNSET = Mathf.Max( this.DIST_OBJECT_UNSET, this.DIST_OBJECT_HIDE );

		// yMin is set to the centre plus half the height and yMax to the centre minus half, so
		// yMin holds the larger value; isInScreen receives the rect in this form.
		this.viewRect = new Rect();
		this.viewRect.xMin = this.panel_scroll.GetComponent<UIPanel>().finalClipRegion.x - this.panel_scroll.GetComponent<UIPanel>().finalClipRegion.z / 2;
		this.viewRect.xMax = this.panel_scroll.GetComponent<UIPanel>().finalClipRegion.x + this.panel_scroll.GetComponent<UIPanel>().finalClipRegion.z / 2;
		this.viewRect.yMin = this.panel_scroll.GetComponent<UIPanel>().finalClipRegion.y + this.panel_scroll.GetComponent<UIPanel>().finalClipRegion.w / 2;
		this.viewRect.yMax = this.panel_scroll.GetComponent<UIPanel>().finalClipRegion.y - this.panel_scroll.GetComponent<UIPanel>().finalClipRegion.w / 2;

		this.defaultCustomScroll = this.nguiScrollView.customMovement;
	}

    /// <summary>
    /// Clears the view counters and layout cursor, and returns ofs_scroll, the panel and the clip
    /// offset to their start. Disabling the spring keeps NGUI from animating away from the reset
    /// position. Records and objects are left as they are.
    /// </summary>
    public void ResetData() {
		this.currentBottomObjectIdInView = 0;
		this.maxBottomObjectIdInView = 0;
		this.nextPosition = 0.0f;

		if( this.tail_scroll != null ) {
			this.tail_scroll.transform.localPosition = Vector3.zero;
		}

		this.ofs_scroll.transform.localPosition = Utility.setVectorY( this.ofs_scroll.transform.localPosition, this.initOfsScroll );
		this.panel_scroll.transform.localPosition = Vector3.zero;
		this.panel_scroll.clipOffset = Vector2.zero;
		this.panel_scroll.GetComponent<NGUIScrollView>().DisableSpring();
    }

    /// <summary>
    /// Same reset of counters, cursor and tail, but ofs_scroll and the panel keep their current
    /// positions.
    /// </summary>
    public void ResetDataWithoutPosition() {
		this.currentBottomObjectIdInView = 0;
		this.maxBottomObjectIdInView = 0;
		this.nextPosition = 0.0f;

		if( this.tail_scroll != null ) {
			this.tail_scroll.transform.localPosition = Vector3.zero;
		}
		this.panel_scroll.GetComponent<NGUIScrollView>().DisableSpring();
	}

    /// <summary>
    /// Returns every attached object to the pool without hiding it, and detaches it from its
    /// record; the records stay.
    /// </summary>
    public void ResetScrollObjectInvolveData() {
		foreach( ScrollUnitData unitData in this.scrollDatas ) {
			if( unitData.unitObject != null ) {
				this.PoolUnitObject( unitData.unitObject, false );
				unitData.UnsetObject( true );
			}
		}
    }

	public void ResetScrollDatas() {
		this.ResetScrollDatas( null );
	}

	/// <summary>
	/// A null or empty list clears all records without pooling their objects, so detach the objects
	/// first.
	/// </summary>
	public void ResetScrollDatas( List<int> noResetList ) {
		if( noResetList == null || noResetList.Count == 0 ) {
			this.scrollDatas.Clear();
			return;
		}
		if( this.scrollDatas.Count == noResetList.Count ) {
			return;
		}
	}

	public void SetScrollOffset( float addOffset ) {
		// Example: init 0, clip 600, addOffset 700, panel y 0, adjust 40 gives 0 - 600 + 700 - 0 +
		// 40 = 140.
		this.ofs_scroll.transform.localPosition = Utility.setVectorY( this.ofs_scroll.transform.localPosition, this.initOfsScroll - this.heightPanelClip + addOffset - this.panel_scroll.transform.localPosition.y + this.adjustOfsScroll);
	}

	public void EnableScroll( bool enable ) {
		this.colliderScroll.enabled = enable;;
	}

	public void FrameUpdate() {
        if (!root.gameObject.activeSelf) {
            return;
        }

		// The vertical correction NGUI would apply to bring the content bounds back inside the
		// clip; a nonzero value means the content is past an edge.
		this.overScroll = this.panel_scroll.CalculateConstrainOffset(this.nguiScrollView.bounds.min, this.nguiScrollView.bounds.max).y;
		if( this.nguiScrollView.isDragging ) {
			this.execDragging = true;
			// Clearing lastScrollTime while dragging cancels a pending onStay.
			this.lastScrollTime = 0.0f;
			if( OVERLOAD.UP == this.overLoadType || OVERLOAD.BOTH == this.overLoadType ) {
				if( 0.0f < this.overScroll ) {
					this.CheckLoading( this.overScroll, this.loadingScrollOverUp );
				}
			}
			if( OVERLOAD.DOWN == this.overLoadType || OVERLOAD.BOTH == this.overLoadType ) {
				if( 0.0f > this.overScroll ) {
					this.CheckLoading( Mathf.Abs( this.overScroll ), this.loadingScrollOverDown );
				}
			}
		}
		else if( this.execDragging ) {
			// When the drag ends, the movement damping from CheckLoading is undone.
			this.execDragging = false;
			this.nguiScrollView.customMovement = this.defaultCustomScroll;
		}
		// Keeps the last nonzero overscroll even after the content settles back.
		if( this.overScroll != 0.0f ) {
			this.lastOverScroll = this.overScroll;
		}

		var dataCount = this.scrollDatas.Count;
		if( this.enableUpdateView ) {
			for( var dataNum = 0; dataNum < dataCount; dataNum ++ ) {
				// Example: yposition 300, panel y 0, ofs y 100 gives -200, abs 200; with UNSET 800
				// and HIDE 400 the object is shown.
				var currentObjectDistance = -this.scrollDatas[dataNum].yposition
							+ this.panel_scroll.transform.localPosition.y
							+ this.ofs_scroll.transform.localPosition.y;
				var distanceObjectAbs = Mathf.Abs( currentObjectDistance );
				if( this.scrollDatas[dataNum].unitObject != null ) {
					if( this.DIST_OBJECT_UNSET > 0.0f && distanceObjectAbs > this.DIST_OBJECT_UNSET ) {
						// The record loses its object. When it comes back in range it gets
						// whichever object is first in the pool, not necessarily the same one.
						this.poolObjects.Add( this.scrollDatas[dataNum].unitObject );
						this.scrollDatas[dataNum].unitObject.ActiveObject( false );
						this.scrollDatas[dataNum].UnsetObject( true );
					}
					else if( this.DIST_OBJECT_HIDE > 0.0f && distanceObjectAbs > this.DIST_OBJECT_HIDE ) {
						this.scrollDatas[dataNum].unitObject.ActiveObject( false );
					}
					else {
						this.scrollDatas[dataNum].unitObject.ActiveObject( true );
					}
				}
				// With the unset step disabled (zero or less), every entry gets its visual back.
				else if( this.DIST_OBJECT_UNSET <= 0.0f || distanceObjectAbs <= this.DIST_OBJECT_UNSET ) {
					var newObject = GetUnitObject();
					this.scrollDatas[dataNum].SetObject( this.messageTarget, newObject);
				}

				// Records are scanned in list order, so the last on-screen record sets the current
				// id. The max id only grows until a reset.
				if( this.scrollDatas[dataNum].unitObject != null && this.scrollDatas[dataNum].unitObject.isInScreen( currentObjectDistance, this.viewRect ) ) {
					if(!this.isAutoScrolling) {
						this.currentBottomObjectIdInView = this.scrollDatas[dataNum].unitObject.id;
					}
					this.maxBottomObjectIdInView = Mathf.Max( this.maxBottomObjectIdInView, this.scrollDatas[dataNum].unitObject.id );
				}
			}
		}

		// Fires 1.2 s after lastScrollTime, then clears the stamp so it fires once; this class
		// only ever sets onStay to true, so its reader must clear it.
		if(this.lastScrollTime > 0.0f && Time.time - this.lastScrollTime > 1.2f) {
			this.lastScrollTime = 0.0f;
			this.onStay = true;
		}
	}

	[HideInInspector]
	public Rect		viewRect;
	GameObject	messageTarget;

	public System.Action<bool, bool> OverLoad;
    /// <summary>
    /// Over 15 units, movement is scaled by 15/overScroll, e.g. 30 gives 0.5. Over 60, full
    /// movement returns and OverLoad is invoked on every frame the drag stays past 60.
    /// </summary>
    private void CheckLoading(float overScroll, ScrollLoading loadingObject)
    {
        if (loadingObject != null)
        {
			loadingObject.ShowObject( 0.0f < overScroll );
        }
		if( 15.0f < overScroll ) {
			this.nguiScrollView.customMovement = Vector2.up * ( 15.0f / overScroll );
		}

		if( 60.0f < overScroll ) {
			this.nguiScrollView.customMovement = Vector2.up;

			if( this.OverLoad != null ) {
				OverLoad( false, false );
			}
		}
    }

    /// <summary>
    /// Hides both loading markers and asks NGUI to bring the content back within bounds with false
    /// for its instant flag, so the return is not immediate.
    /// </summary>
    public void BackScroll()
    {
        // ロード画面非アクティブ
        if (loadingScrollOverUp != null)
        {
			this.loadingScrollOverUp.ShowObject( false );
        }

		if( this.loadingScrollOverDown != null ) {
			this.loadingScrollOverDown.ShowObject( false );
		}

		this.nguiScrollView.RestrictWithinBounds(false);
    }

	/// <summary>
	/// Coroutine. Without forceScroll it runs only when lastObjectIndex lies in (0, count) and the
	/// current bottom id equals that record's id. Toward the tail it scrolls only when the content
	/// exceeds thresholdAutoScroll; toward the head it always scrolls.
	/// </summary>
	public IEnumerator AutoScroll( bool forceScroll, int lastObjectIndex, float time, bool toHead, Action<RoomController.DevCommentAutoScrollData> logSet, string logText ) {
		this.enumWait = false;

		if( logSet != null ) {
			int lastObjectId = -1;
			// Index 0 fails this check and the one below, so the first record never qualifies.
			if( this.scrollDatas.Count > lastObjectIndex && lastObjectIndex > 0 ) {
				lastObjectId = this.scrollDatas[lastObjectIndex].getId();
			}
			logSet( new RoomController.DevCommentAutoScrollData( logText, forceScroll, this.scrollDatas.Count, lastObjectIndex, currentBottomObjectIdInView, lastObjectId, toHead, this.nextPosition, this.heightPanelClip ) );
		}

		if( !forceScroll ) {
			if( this.scrollDatas.Count <= lastObjectIndex || lastObjectIndex <= 0 || this.currentBottomObjectIdInView != this.scrollDatas[lastObjectIndex].getId() ) {
				yield break;
			}
		}

		bool	execScroll = false;
		var targetPosition = Vector3.zero;
		if( !toHead ) {
			if( this.nextPosition > this.heightPanelClip - this.adjustOfsScroll ) {
				execScroll = true;
				this.currentBottomObjectIdInView = this.scrollDatas[this.scrollDatas.Count - 1].getId();

				// Example: nextPosition 1000, ofs 0, init 0, adjust 40, panel 0, clip 600 gives
				// 1000 - 560 + 80 = 520, so ofs_scroll moves up 520.
				var diffHeight = this.nextPosition - ( this.ofs_scroll.transform.localPosition.y - this.initOfsScroll - this.adjustOfsScroll + this.panel_scroll.transform.localPosition.y + this.heightPanelClip ) + 80.0f;
				targetPosition = Utility.setVectorY( this.ofs_scroll.transform.localPosition, this.ofs_scroll.transform.localPosition.y + diffHeight );
			}
		}
		else {
			execScroll = true;
			// The head target puts ofs_scroll back at its initial y plus adjustOfsScroll, less the
			// panel's y.
			targetPosition = Utility.setVectorY( this.ofs_scroll.transform.localPosition, this.initOfsScroll + this.adjustOfsScroll - this.panel_scroll.transform.localPosition.y );
		}

		if( execScroll ) {
			// With no duration the move is immediate, enumWait stays false, and the coroutine ends
			// in the same call.
			if( time <= 0.0f ) {
				this.ofs_scroll.transform.localPosition = targetPosition;
			}
			else {
				this.isAutoScrolling = true;
				this.enumWait = true;
				// The finish callback clears both flags, which ends the wait loop and lets
				// FrameUpdate update currentBottomObjectIdInView again.
				MyTween.Add(this.ofs_scroll.gameObject, time, 0.0f, MyTween.Loop.ONCE).Move(targetPosition, MyTween.EaseCircOut, Space.Self).OnFinish += delegate() {
					this.enumWait = false;
					this.isAutoScrolling = false;
				};
			}

			// Setting it ahead by the tween time means onStay is raised 1.2 s after the tween ends. It
			// is not measured from its start.
			this.lastScrollTime = Time.time + time;
		}

		while( this.enumWait ) {
			yield return null;
		}
	}
	float		lastScrollTime;

	public void UpdateLastScrollTime() {
		this.lastScrollTime = Time.time;
	}

	[HideInInspector]
	public bool onStay;

	/// <summary>
	/// Takes the oldest pooled object first and removes any leftover MyTween from it, or
	/// instantiates a new one under ofs_scroll. Position, layer (children included) and scale are
	/// reset. A pooled object is not reactivated here.
	/// </summary>
	ScrollUnitObject GetUnitObject() {
		ScrollUnitObject scrollUnitObject = null;
		if( this.poolObjects.Count > 0 ) {
			scrollUnitObject = this.poolObjects[0];
			this.poolObjects.RemoveAt( 0 );
			if( scrollUnitObject.GetComponent<MyTween>() ) {
				GameObject.Destroy( scrollUnitObject.GetComponent<MyTween>() );
			}
		}
		else {
			scrollUnitObject = GameObject.Instantiate( this.prefab_object, this.ofs_scroll) as ScrollUnitObject;
		}

		scrollUnitObject.transform.localPosition = Vector3.zero;
		scrollUnitObject.gameObject.layer = this.panel_scroll.gameObject.layer;
        NGUITools.SetChildLayer(scrollUnitObject.transform, this.panel_scroll.gameObject.layer);
		scrollUnitObject.transform.localScale = Vector3.one;

		return scrollUnitObject;
    }

	public void HideObjectInPool() {
		foreach( var unitObject in this.poolObjects ) {
			unitObject.ActiveObject( false );
		}
	}

	static MyTween.Easing baz;

	/// <summary>
	/// Pools and hides every attached object in a single call.
	/// </summary>
	public void UnsetUnitObjectsSoon() {
		this.tmpCount = this.scrollDatas.Count;
		for( var ii = 0; ii < tmpCount; ii ++ ) {
			var unitData = this.scrollDatas[ii];
			if( unitData.unitObject != null ) {
				this.PoolUnitObject( unitData.unitObject, true );
				unitData.UnsetObject( true );
			}
		}
	}

	/// <summary>
	/// Coroutine version of UnsetUnitObjectsSoon: it yields once at least 0.5 s of Time.time has
	/// passed since the last yield.
	/// </summary>
	public IEnumerator UnsetUnitObjects() {
		this.enumTime = Time.time;
		this.tmpCount = this.scrollDatas.Count;
		for( var ii = 0; ii < tmpCount; ii ++ ) {
			var unitData = this.scrollDatas[ii];
			if( unitData.unitObject != null ) {
				this.PoolUnitObject( unitData.unitObject, true );
				unitData.UnsetObject( true );
			}

			if( Time.time - this.enumTime >= 0.5f ) {
				this.enumTime = Time.time;
				yield return null;
			}
		}
	}

	public IEnumerator UnsetUnitObjectsWithExistList( List<int> existList ) {
		this.enumTime = Time.time;
		this.tmpCount = this.scrollDatas.Count;
		for( var ii = 0; ii < tmpCount; ii ++ ) {
			var unitData = this.scrollDatas[ii];
			if( unitData.unitObject != null ) {
				// Objects of records whose id is in existList stay attached; a null or empty list
				// pools all of them.
				if( existList == null || existList.Count == 0 || !existList.Contains( unitData.getId() ) ) {
					this.PoolUnitObject( unitData.unitObject, true );
					unitData.UnsetObject( true );
				}
			}

			if( Time.time - this.enumTime >= 0.5f ) {
				this.enumTime = Time.time;
				yield return null;
			}
		}
	}

	/// <summary>
	/// Nothing checks for duplicates, so detach the object from its record before pooling it, or
	/// GetUnitObject could hand it out twice.
	/// </summary>
	public void PoolUnitObject( ScrollUnitObject unitObject, bool hideObject = true ) {
		if( hideObject ) {
			unitObject.ActiveObject( false );
		}
		poolObjects.Add( unitObject );
	}

	public ScrollUnitObject CreateDataObject( GameObject messageTarget, ScrollUnitData unitData ) {
		// Stored so that FrameUpdate can reattach pooled-out records to the same target.
		this.messageTarget = messageTarget;
		scrollDatas.Add( unitData );
		var newUnitObject = GetUnitObject();
		unitData.SetObject( messageTarget, newUnitObject );

		float xpos = 0.0f;

		// extents is half the height, which is why later steps use height * 2.
		float height = NGUIMath.CalculateRelativeWidgetBounds (newUnitObject.transform, true).extents.y;
		float width = NGUIMath.CalculateRelativeWidgetBounds( newUnitObject.transform, true ).size.x;

		float widthParent = UIForward.Instance.NGUIWidth;
		if( this.lineObjectCount > 1 ) {
			if( this.panel_scroll.clipping == UIDrawCall.Clipping.SoftClip || this.panel_scroll.clipping == UIDrawCall.Clipping.TextureMask ) {
				widthParent = panel_scroll.baseClipRegion.z;
			}

			// Example: widthParent 720, width 200, three per row gives distx (720 - 600) / 5 = 24;
			// the third slot is 24 + 100 + 2 * 224 - 360 = 212.
			var distx = widthParent - width * this.lineObjectCount;
			distx /= this.lineObjectCount + 2;
			xpos = distx + width / 2 + Mathf.Repeat( this.scrollDatas.Count - 1, this.lineObjectCount ) * ( distx + width ) - widthParent / 2;
		}
		unitData.SetXPosition( xpos );
		unitData.SetYPosition( nextPosition );
		unitData.ReflectPosition();
		// The record keeps its placement but gives its object straight back; FrameUpdate
		// reattaches one when the record comes into range.
		if( unitData.soonPool ) {
			this.poolObjects.Add( newUnitObject );
			newUnitObject.ActiveObject( false );
			unitData.UnsetObject( true );
			unitData.SetSoonPool( false );
		}

		if( this.tail_scroll != null ) {
			// The tail sits two half-heights past the new entry, or 100 above the clip bottom
			// while the content is shorter than the view.
			if( this.nextPosition + height * 2.0f > this.heightPanelClip ) {
				this.tail_scroll.transform.localPosition = Vector3.down * ( this.nextPosition + height * 2.0f );
			}
			else {
				this.tail_scroll.transform.localPosition = Vector3.down * ( this.heightPanelClip - 100.0f );
			}
		}
		if( this.loadingScrollOverDown != null ) {
			if( this.nextPosition + height * 2.0f > this.heightPanelClip ) {
				this.loadingScrollOverDown.transform.localPosition = Vector3.down * ( this.nextPosition + height * 2.0f + 10.0f );
			}
			else {
				this.loadingScrollOverDown.transform.localPosition = Vector3.down * ( this.heightPanelClip + 15.0f );
			}
		}

		// nextPosition advances only after a row fills, e.g. extents 50 and DIST_OBJECT 10 add
		// 110.
		if( this.scrollDatas.Count % this.lineObjectCount == 0 ) {
			this.nextPosition += height * 2.0f + this.DIST_OBJECT;
		}

		return newUnitObject;
	}

	public void UpdateScrollbars() {
		this.panel_scroll.GetComponent<NGUIScrollView>().UpdateScrollbars();
	}

	/// <summary>
	/// The first attached object gets no delay and each later attached object waits delay longer;
	/// records without an object do not add to the stagger.
	/// </summary>
	public void FrameOutObjects( float duration, float startDelay, float delay ) {
		var dataCount = this.scrollDatas.Count;
		float nextdelay = 0.0f;
		for( var ii = 0; ii < dataCount; ii ++ ) {
			if( this.scrollDatas[ii].unitObject != null ) {
				this.scrollDatas[ii].unitObject.FrameOut( duration, nextdelay );
				nextdelay += delay;
			}
		}
	}

	/// <summary>
	/// Same stagger as FrameOutObjects, but each object plays its FrameIn animation.
	/// </summary>
	public void FrameInObjects( float duration, float startDelay, float delay ) {
		var dataCount = this.scrollDatas.Count;
		float nextdelay = 0.0f;
		for( var ii = 0; ii < dataCount; ii ++ ) {
			if( this.scrollDatas[ii].unitObject != null ) {
				this.scrollDatas[ii].unitObject.FrameIn( duration, nextdelay );
				nextdelay += delay;
			}
		}
	}
}
