using UnityEngine;

/// <summary>
/// NGUI's drag scroll view for the project's NGUIScrollView; callers set scrollView to the
/// NGUIScrollView that a drag on this object moves.
/// </summary>
[AddComponentMenu("NGUI/Interaction/NGUI Drag Scroll View Ex")]
public class NGUIDragScrollView : UIDragScrollView {
}
