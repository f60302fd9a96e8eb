/*
 * Turns a NGUI widget tree into a pressable button that is driven by the events of the
 * MyInputDetector on the same object. Awake records the base and push sprite sizes (width and
 * height, not transform scale) and the rest position, sizes the collider, and subscribes the
 * handlers. A press shows the push sprite, enlarges both sprites by changeScale and shifts the
 * button by changePosition. A release, or a drag past thresholdTouchEnd, starts MyTween tweens
 * that run baseTweenParam and pushTweenParam from 0 to 1, and their callbacks ease everything back
 * to rest. A tap toggles the selected look, and SetActive switches between the enabled and
 * disabled look according to activeType.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Awake subscribes to MyInputDetector's events, and updateColliderSize casts the Collider2D to
/// BoxCollider2D, so both components must be present.
/// </summary>
[RequireComponent(typeof(MyInputDetector))]
[RequireComponent(typeof(BoxCollider2D))]
public class NGUIButton : MonoBehaviour
{
	[SerializeField]
	protected NGUIButton.ActiveType activeType;

	[SerializeField]
	protected UIWidget baseSprite;

	[SerializeField]
	protected bool isPushSprite;

	[SerializeField]
	protected UIWidget pushSprite;

	[SerializeField]
	protected List<UIWidget> activeColorTargetWidgets;

	[SerializeField]
	protected List<NGUIButton.ActiveTypeWidget> activeWidgets;

	[SerializeField]
	protected List<NGUIButton.ActiveTypeSpriteName> activeSpriteNames;

	private bool currentActive;

	[SerializeField]
	protected NGUIButton.SelectedType selectedType;

	[SerializeField]
	protected List<NGUIButton.SelectedWidget> selectedWidgets;

	[SerializeField]
	protected List<NGUIButton.SelectedSpriteName> selectedSpriteNames;

	[SerializeField]
	protected List<NGUIButton.SelectedObjects> selectedObjects;

	private bool currentSelected;

	[SerializeField]
	protected bool isChangeScale;

	[SerializeField]
	protected bool isChangePosition;

	/// <summary>
	/// Move compares this value against the squared drag distance, so 100 ends the touch after a
	/// drag of 10 units; zero or less turns the check off.
	/// </summary>
	[SerializeField]
	protected float thresholdTouchEnd;

	private MyTween endBaseTween;

	/// <summary>
	/// TouchEnd names this field by the string "baseTweenParam" when it starts the tween, so
	/// renaming the field means changing that string as well; 1 means the release has finished.
	/// </summary>
	[HideInInspector]
	public float baseTweenParam;

	private MyTween endPushTween;

	[HideInInspector]
	public float pushTweenParam;

	[SerializeField]
	protected bool isAutoColliderSize = true;

	[SerializeField]
	protected Color negativeColor = Color.gray;

	[SerializeField]
	protected float changeScale = 1.025f;

	/// <summary>
	/// Holds the sprite width in x and the height in y, with z fixed at 1, so it is a pixel size
	/// and not a transform scale.
	/// </summary>
	protected Vector3 orgBaseScale = Vector3.one;

	protected Vector3 orgActiveScale = Vector3.one;

	[SerializeField]
	protected Vector3 changePosition = Vector3.down * 4f;

	protected Vector3 orgPosition = Vector3.zero;

	protected Vector2 touchStartPosition = Vector3.zero;

	/// <summary>
	/// Copied to the detector only when it is positive; otherwise the detector keeps its own delay.
	/// </summary>
	[SerializeField]
	protected float tapExecDelay = 0.05f;

	public float touchEndTweenTime = 0.05f;

	[SerializeField]
	private UILabel labelText;

	[SerializeField]
	private UISprite labelSprite;

	/// <summary>
	/// Holds the push sprite's alpha as it was in Awake; the release fade starts from this value
	/// and restores it when the fade ends.
	/// </summary>
	protected float activeButtonAlpha = 1f;

	/// <summary>
	/// Uses the serialized label first, then the UILabel on a child named "Text", and returns null
	/// when neither exists.
	/// </summary>
	public UILabel label
	{
		get
		{
			if (this.labelText != null)
			{
				return this.labelText;
			}
			if (base.transform.Find("Text") != null)
			{
				return base.transform.Find("Text").GetComponent<UILabel>();
			}
			return null;
		}
	}

	/// <summary>
	/// Looks up the same "Text" child as label, so a single child can supply both the text and the
	/// graphic text.
	/// </summary>
	public UISprite labelSp
	{
		get
		{
			if (this.labelSprite != null)
			{
				return this.labelSprite;
			}
			if (base.transform.Find("Text") != null)
			{
				return base.transform.Find("Text").GetComponent<UISprite>();
			}
			return null;
		}
	}

	/// <summary>
	/// Hides the push sprite so that an object re-enabled part way through a press does not come
	/// back showing its pressed look.
	/// </summary>
	private void OnEnable()
	{
		if (this.isPushSprite && this.pushSprite != null)
		{
			this.pushSprite.enabled = false;
		}
	}

	/// <summary>
	/// Without a base sprite the component disables itself before subscribing to any input, so the
	/// button never reacts.
	/// </summary>
	private void Awake()
	{
		if (this.baseSprite == null)
		{
			base.enabled = false;
			return;
		}
		// For a base sprite of 200 by 80 this stores (200, 80, 1).
		this.orgBaseScale = Vector3.right * (float)this.baseSprite.width + Vector3.up * (float)this.baseSprite.height + Vector3.forward;
		if (this.pushSprite == null)
		{
			// Clearing the flag here keeps TouchStart and TouchEnd from reaching for a push sprite
			// that does not exist.
			this.isPushSprite = false;
		}
		else
		{
			this.orgActiveScale = Vector3.right * (float)this.pushSprite.width + Vector3.up * (float)this.pushSprite.height + Vector3.forward;
			this.activeButtonAlpha = this.pushSprite.alpha;
			this.pushSprite.enabled = false;
		}
		// Both sprites are adjusted before the collider is measured, so the collider fits the
		// adjusted sizes.
		if (this.baseSprite != null && this.baseSprite.GetComponent<UISprite>() && this.pushSprite != null && this.pushSprite.GetComponent<UISprite>())
		{
			NGUIButtonSizeAdjuster.SizeAdjsut((UISprite)this.baseSprite, (UISprite)this.pushSprite);
		}
		this.orgPosition = base.transform.localPosition;
		if (this.isAutoColliderSize)
		{
			this.updateColliderSize();
		}
		// The active state is read back from how the widgets currently look, rather than assumed.
		this.currentActive = this.CheckButtonActive();
		MyInputDetector myInputDetector = base.GetComponent<MyInputDetector>();
		myInputDetector.onTouch += new MyInputDetector.OnTouchDelegate(this.TouchStart);
		myInputDetector.onTouchEnd += new MyInputDetector.OnTouchEndDelegate(this.TouchEnd);
		myInputDetector.onTap += new MyInputDetector.OnTapDelegate(this.Tap);
		myInputDetector.onMove += new MyInputDetector.OnMoveDelegate(this.Move);
		if (this.tapExecDelay > 0f)
		{
			myInputDetector.tapExecDelay = this.tapExecDelay;
		}
	}

	/// <summary>
	/// Measures every widget under this transform, relative to it, and pads the box by 1 unit on
	/// each side; for bounds of 200 by 80 centred at (0, 5), the collider becomes 202 by 82 with
	/// offset (0, 5).
	/// </summary>
	public void updateColliderSize()
	{
		Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(base.transform);
		((BoxCollider2D)base.GetComponent<Collider2D>()).size = bounds.size + Vector3.one * 2f;
		base.GetComponent<Collider2D>().offset = bounds.center;
	}

	/// <summary>
	/// Walks the whole subtree depth-first, including the starting transform, and adds add to the
	/// depth of each widget it finds.
	/// </summary>
	private void AddDepthChildWidgets(Transform child, int add)
	{
		UIWidget component = child.GetComponent<UIWidget>();
		if (component != null)
		{
			component.depth += add;
		}
		for (int i = 0; i < child.childCount; i++)
		{
			this.AddDepthChildWidgets(child.GetChild(i), add);
		}
	}

	protected void Tap(Vector2 current)
	{
		this.SetSelected(!this.currentSelected);
	}

	/// <summary>
	/// Scaling truncates to an int, so with changeScale 1.025 a width of 200 becomes 205 and a
	/// height of 80 becomes 82.
	/// </summary>
	protected void TouchStart(Vector2 current)
	{
		if (this.isPushSprite)
		{
			this.pushSprite.enabled = true;
			this.pushSprite.alpha = this.activeButtonAlpha;
		}
		if (this.isChangeScale)
		{
			this.baseSprite.width = (int)(this.orgBaseScale.x * this.changeScale);
			this.baseSprite.height = (int)(this.orgBaseScale.y * this.changeScale);
			if (this.pushSprite != null)
			{
				this.pushSprite.width = (int)(this.orgActiveScale.x * this.changeScale);
				this.pushSprite.height = (int)(this.orgActiveScale.y * this.changeScale);
			}
		}
		if (this.isChangePosition)
		{
			// Capture the rest position at each press that does not interrupt a release, so a
			// button that was moved since Awake returns to where it was touched rather than to its
			// old spot.
			if (this.endBaseTween == null || this.baseTweenParam >= 1f)
			{
				this.orgPosition = base.transform.localPosition;
			}
			base.transform.localPosition = this.orgPosition + this.changePosition;
		}
		this.touchStartPosition = current;
		// Any running release tween is stopped after the pressed state is applied, so its
		// callbacks stop easing the sprites and position back toward rest while the button is
		// held.
		if (this.endBaseTween != null)
		{
			this.endBaseTween.Stop();
		}
		if (this.endPushTween != null)
		{
			this.endPushTween.Stop();
		}
	}

	/// <summary>
	/// Each call creates new tweens and attaches its callbacks only to them; with a tween time of
	/// zero or less, every effect snaps straight back instead.
	/// </summary>
	protected void TouchEnd(Vector2 current)
	{
		if (this.touchEndTweenTime > 0f)
		{
			this.baseTweenParam = 0f;
			this.endBaseTween = MyTween.Add(this.baseSprite.gameObject, this.touchEndTweenTime, 0f, MyTween.Loop.ONCE).Tween(this, "baseTweenParam", 1f, MyTween.EaseLiner);
			if (this.pushSprite != null)
			{
				this.pushTweenParam = 0f;
				this.endPushTween = MyTween.Add(this.pushSprite.gameObject, this.touchEndTweenTime, 0f, MyTween.Loop.ONCE).Tween(this, "pushTweenParam", 1f, MyTween.EaseLiner);
			}
		}
		if (this.isPushSprite)
		{
			if (this.touchEndTweenTime > 0f)
			{
				// The alpha falls linearly toward 0; with activeButtonAlpha 0.8, a parameter of
				// 0.5 gives 0.4.
				this.endPushTween.OnUpdate += delegate
				{
					this.pushSprite.alpha = this.activeButtonAlpha * (1f - this.pushTweenParam);
				};
				// Restoring the alpha before hiding the sprite means the next press starts at full
				// alpha.
				this.endPushTween.OnFinish += delegate
				{
					this.pushSprite.alpha = this.activeButtonAlpha;
					this.pushSprite.enabled = false;
				};
			}
			else
			{
				this.pushSprite.enabled = false;
			}
		}
		if (this.isChangeScale)
		{
			if (this.touchEndTweenTime > 0f)
			{
				// The factor 1 + (changeScale - 1) * (1 - t) runs from changeScale down to 1; a
				// width of 200 at t = 0.5 gives 202.5, which is truncated to 202.
				this.endBaseTween.OnUpdate += delegate
				{
					this.baseSprite.width = (int)(this.orgBaseScale.x * (1f + (this.changeScale - 1f) * (1f - this.baseTweenParam)));
					this.baseSprite.height = (int)(this.orgBaseScale.y * (1f + (this.changeScale - 1f) * (1f - this.baseTweenParam)));
				};
			}
			else
			{
				this.baseSprite.width = (int)this.orgBaseScale.x;
				this.baseSprite.height = (int)this.orgBaseScale.y;
			}
			if (this.pushSprite != null)
			{
				if (this.touchEndTweenTime > 0f)
				{
					this.endPushTween.OnUpdate += delegate
					{
						this.pushSprite.width = (int)(this.orgActiveScale.x * (1f + (this.changeScale - 1f) * (1f - this.pushTweenParam)));
						this.pushSprite.height = (int)(this.orgActiveScale.y * (1f + (this.changeScale - 1f) * (1f - this.pushTweenParam)));
					};
				}
				else
				{
					this.pushSprite.width = (int)this.orgActiveScale.x;
					this.pushSprite.height = (int)this.orgActiveScale.y;
				}
			}
		}
		if (this.isChangePosition)
		{
			if (this.touchEndTweenTime > 0f)
			{
				// The offset shrinks in step with the tween; a changePosition of (0, -4, 0) at t =
				// 0.25 leaves (0, -3, 0).
				this.endBaseTween.OnUpdate += delegate
				{
					base.transform.localPosition = this.orgPosition + this.changePosition * (1f - this.baseTweenParam);
				};
			}
			else
			{
				base.transform.localPosition = this.orgPosition;
			}
		}
	}

	/// <summary>
	/// Every move event past the threshold calls TouchEnd again, and each call starts fresh release
	/// tweens.
	/// </summary>
	protected void Move(Vector2 current, Vector2 delta)
	{
		if (this.thresholdTouchEnd > 0f && (current - this.touchStartPosition).sqrMagnitude >= this.thresholdTouchEnd)
		{
			this.TouchEnd(current);
		}
	}

	public void SetActive(bool isActive)
	{
		this.SetActive(isActive, isActive);
	}

	/// <summary>
	/// The collider is switched separately from the look, so a button can appear disabled and still
	/// take touches, or the reverse.
	/// </summary>
	public void SetActive(bool isActive, bool isColliderActive)
	{
		this.SetCollider(isColliderActive);
		this.currentActive = isActive;
		if (this.activeType == NGUIButton.ActiveType.COLOR)
		{
			// With no target widgets listed, every widget in the subtree is recoloured; white
			// means active and negativeColor means inactive.
			if (this.activeColorTargetWidgets.Count == 0)
			{
				this.SetActiveWidgets(base.transform, isActive);
			}
			else
			{
				for (int i = 0; i < this.activeColorTargetWidgets.Count; i++)
				{
					this.activeColorTargetWidgets[i].color = ((!isActive) ? this.negativeColor : Color.white);
				}
			}
		}
		else if (this.activeType == NGUIButton.ActiveType.WIDGET)
		{
			if (this.activeWidgets != null && this.activeWidgets.Count > 0)
			{
				foreach (NGUIButton.ActiveTypeWidget activeTypeWidget in this.activeWidgets)
				{
					if (activeTypeWidget.on != null)
					{
						activeTypeWidget.on.enabled = isActive;
					}
					if (activeTypeWidget.off != null)
					{
						activeTypeWidget.off.enabled = !isActive;
					}
				}
			}
		}
		else if (this.activeType == NGUIButton.ActiveType.SPRITE_NAME && this.activeSpriteNames != null && this.activeSpriteNames.Count > 0)
		{
			foreach (NGUIButton.ActiveTypeSpriteName activeTypeSpriteName in this.activeSpriteNames)
			{
				activeTypeSpriteName.target.spriteName = ((!isActive) ? activeTypeSpriteName.off : activeTypeSpriteName.on);
			}
		}
	}

	public void SetCollider(bool isColliderActive)
	{
		base.GetComponent<Collider2D>().enabled = isColliderActive;
	}

	/// <summary>
	/// Recursively recolours the starting transform and all of its descendants.
	/// </summary>
	private void SetActiveWidgets(Transform child, bool isActive)
	{
		UIWidget component = child.GetComponent<UIWidget>();
		if (component != null)
		{
			component.color = ((!isActive) ? this.negativeColor : Color.white);
		}
		for (int i = 0; i < child.childCount; i++)
		{
			this.SetActiveWidgets(child.GetChild(i), isActive);
		}
	}

	/// <summary>
	/// Returns the first widget found in a depth-first search that checks the transform itself
	/// before its children; CheckButtonActive reads its colour.
	/// </summary>
	private UIWidget GetActiveWidgets(Transform child)
	{
		UIWidget component = child.GetComponent<UIWidget>();
		if (component != null)
		{
			return component;
		}
		for (int i = 0; i < child.childCount; i++)
		{
			component = this.GetActiveWidgets(child.GetChild(i));
			if (component != null)
			{
				return component;
			}
		}
		return null;
	}

	/// <summary>
	/// Only the on widget of each entry is touched; IsActiveByOn decides whether that widget is
	/// shown when selected or when not selected.
	/// </summary>
	public void SetSelected(bool enable)
	{
		this.currentSelected = enable;
		if (this.selectedType == NGUIButton.SelectedType.WIDGET)
		{
			if (this.selectedWidgets != null && this.selectedWidgets.Count > 0)
			{
				foreach (NGUIButton.SelectedWidget selectedWidget in this.selectedWidgets)
				{
					if (selectedWidget.IsActiveByOn)
					{
						selectedWidget.on.enabled = enable;
					}
					else
					{
						selectedWidget.on.enabled = !enable;
					}
				}
			}
		}
		else if (this.selectedType == NGUIButton.SelectedType.SPRITE_NAME)
		{
			if (this.selectedSpriteNames != null && this.selectedSpriteNames.Count > 0)
			{
				foreach (NGUIButton.SelectedSpriteName selectedSpriteName in this.selectedSpriteNames)
				{
					selectedSpriteName.target.spriteName = ((!enable) ? selectedSpriteName.off : selectedSpriteName.on);
				}
			}
		}
		else if (this.selectedType == NGUIButton.SelectedType.OBJECTS && this.selectedObjects != null && this.selectedObjects.Count > 0)
		{
			foreach (NGUIButton.SelectedObjects selectedObjects in this.selectedObjects)
			{
				selectedObjects.target.SetActive(enable);
			}
		}
	}

	/// <summary>
	/// Reads the state back from the current visuals and looks at only the first entry of each
	/// list; it returns true for NONE, for empty lists, and when the first WIDGET entry has no on
	/// widget.
	/// </summary>
	protected bool CheckButtonActive()
	{
		if (this.activeType == NGUIButton.ActiveType.COLOR)
		{
			UIWidget activeWidgets = this.GetActiveWidgets(base.transform);
			return activeWidgets != null && activeWidgets.color == Color.white;
		}
		if (this.activeType == NGUIButton.ActiveType.WIDGET)
		{
			return (this.activeWidgets == null || this.activeWidgets.Count <= 0 || !(this.activeWidgets[0].on != null)) || this.activeWidgets[0].on.enabled;
		}
		return this.activeType != NGUIButton.ActiveType.SPRITE_NAME || (this.activeSpriteNames == null || this.activeSpriteNames.Count <= 0 || this.activeSpriteNames[0].target.spriteName.CompareTo(this.activeSpriteNames[0].on) == 0);
	}

	public void SetFlagPushSprite(bool flag)
	{
	}

	/// <summary>
	/// Call this after moving the button, so that release tweens bring it back to its new position.
	/// </summary>
	public void ResetOrgPosition()
	{
		this.orgPosition = base.transform.localPosition;
	}

	public bool getPushSprite()
	{
		return this.isPushSprite;
	}

	public Vector2 getTouchStartPosition()
	{
		return this.touchStartPosition;
	}

	public float getThresholdTouchEnd()
	{
		return this.thresholdTouchEnd;
	}

	/// <summary>
	/// Plays the press at once and the release 0.1 seconds later; Invoke finds _ForceTouchEnd by
	/// its name, and touchStartPosition ends up as zero.
	/// </summary>
	public void ForceTouchEnd()
	{
		this.TouchStart(Vector2.zero);
		base.Invoke("_ForceTouchEnd", 0.1f);
	}

	private void _ForceTouchEnd()
	{
		this.TouchEnd(Vector2.zero);
	}

	/// <summary>
	/// MakePixelPerfect resizes the sprite to the new sprite's native size, but orgBaseScale keeps
	/// the Awake size, so the next press scales from that older size.
	/// </summary>
	public void SetBaseSprite(string spriteName)
	{
		if (this.baseSprite != null && this.baseSprite.GetComponent<UISprite>() != null)
		{
			this.baseSprite.GetComponent<UISprite>().spriteName = spriteName;
			this.baseSprite.GetComponent<UISprite>().MakePixelPerfect();
		}
	}

	public void SetTextLabel(string label)
	{
		this.label.text = label;
	}

	public void SetTextSpriteName(string spName)
	{
		this.labelSp.spriteName = spName;
	}

	public void SetText(GraphicTextMap.ID id)
	{
		NGUIUtility.SetGraphicTextMap(this.labelSp, this.label, id);
	}

	/// <summary>
	/// Sets the graphic text first and then scales the sprite to scaleWidth, keeping its aspect
	/// ratio from the width.
	/// </summary>
	public void SetText(GraphicTextMap.ID id, int scaleWidth)
	{
		NGUIUtility.SetGraphicTextMap(this.labelSp, this.label, id);
		NGUIUtility.SetPixelScale(this.labelSp, UIWidget.AspectRatioSource.BasedOnWidth, scaleWidth);
	}

	/// <summary>
	/// With NONE, SetActive changes only the collider and CheckButtonActive reports the button as
	/// active.
	/// </summary>
	public enum ActiveType
	{
		COLOR,
		WIDGET,
		SPRITE_NAME,
		NONE
	}

	/// <summary>
	/// on is enabled while active and off while inactive; either one may be left null.
	/// </summary>
	[Serializable]
	protected class ActiveTypeWidget
	{
		public UIWidget on;

		public UIWidget off;
	}

	[Serializable]
	protected class ActiveTypeSpriteName
	{
		public UISprite target;

		public string on;

		public string off;
	}

	public enum SelectedType
	{
		NONE,
		WIDGET,
		SPRITE_NAME,
		OBJECTS
	}

	/// <summary>
	/// A single widget whose visibility follows the selected state, inverted when IsActiveByOn is
	/// false.
	/// </summary>
	[Serializable]
	protected class SelectedWidget
	{
		public UIWidget on;

		public bool IsActiveByOn;
	}

	[Serializable]
	protected class SelectedSpriteName
	{
		public UISprite target;

		public string on;

		public string off;
	}

	/// <summary>
	/// Each target GameObject is activated while selected and deactivated otherwise.
	/// </summary>
	[Serializable]
	protected class SelectedObjects
	{
		public GameObject target;
	}
}
