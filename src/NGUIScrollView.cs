using UnityEngine;

/// <summary>
/// NGUI's scroll view with a fixed area for dragging: with useCustomBoundsForDrag, the content is
/// held to constraintRect (in the panel's space) instead of the bounds of its widgets.
/// </summary>
[AddComponentMenu("NGUI/Interaction/NGUI Scroll View Ex")]
public class NGUIScrollView : UIScrollView {

	public Rect constraintRect;

	public bool useCustomBoundsForDrag;

	public override Bounds bounds {
		get {
			if (useCustomBoundsForDrag) {
				return new Bounds(new Vector3(constraintRect.center.x, constraintRect.center.y, 0f), new Vector3(constraintRect.width, constraintRect.height, 0f));
			}
			return base.bounds;
		}
	}
}
