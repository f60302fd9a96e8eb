// Stand-in for NGUI's UIPanel: holds the widgets below it, an alpha and depth, and an optional clip
// region (base region plus scroll offset, in the panel's local space). Nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

public class UIPanel : UIRect
{
    public delegate Material OnCreateMaterial(UIWidget widget, Material mat);

    /// <summary>The widgets drawn by this panel.</summary>
    [System.NonSerialized] public List<UIWidget> widgets = new List<UIWidget>();

    /// <summary>Called with each widget's material when the draw calls are rebuilt.</summary>
    public OnCreateMaterial onCreateMaterial;

    [SerializeField] float mAlpha = 1f;
    [SerializeField] int mDepth = 0;
    [SerializeField] UIDrawCall.Clipping mClipping = UIDrawCall.Clipping.None;
    [SerializeField] Vector4 mClipRange = new Vector4(0f, 0f, 300f, 200f);
    [SerializeField] Vector2 mClipOffset = Vector2.zero;

    public override float alpha
    {
        get { return mAlpha; }
        set { mAlpha = Mathf.Clamp01(value); }
    }

    public int depth
    {
        get { return mDepth; }
        set { mDepth = value; }
    }

    public UIDrawCall.Clipping clipping
    {
        get { return mClipping; }
        set { mClipping = value; }
    }

    /// <summary>Center x, y and size z (width), w (height) of the clip region before scrolling.</summary>
    public Vector4 baseClipRegion
    {
        get { return mClipRange; }
        set { mClipRange = value; }
    }

    /// <summary>How far the content has been scrolled; it moves the clip region.</summary>
    public Vector2 clipOffset
    {
        get { return mClipOffset; }
        set { mClipOffset = value; }
    }

    /// <summary>The clip region in use: the base region moved by the offset. An unclipped panel
    /// spans the whole screen, in the UI root's units.</summary>
    public Vector4 finalClipRegion
    {
        get
        {
            if (mClipping != UIDrawCall.Clipping.None)
                return new Vector4(mClipRange.x + mClipOffset.x, mClipRange.y + mClipOffset.y, mClipRange.z, mClipRange.w);
            Vector2 size = GetViewSize();
            return new Vector4(mClipOffset.x, mClipOffset.y, size.x, size.y);
        }
    }

    Vector2 GetViewSize()
    {
        UIRoot root = GetComponentInParent<UIRoot>();
        float h = root != null ? root.activeHeight : Screen.height;
        return new Vector2(h * Screen.width / Screen.height, h);
    }

    protected override void Awake()
    {
        base.Awake();
        widgets = new List<UIWidget>();
    }

    /// <summary>The nearest panel at or above t; with createIfMissing, a panel is added to the root.</summary>
    internal static UIPanel Find(Transform t, bool createIfMissing)
    {
        for (Transform p = t; p != null; p = p.parent)
        {
            // GetComponents, not GetComponent: looking must not add a panel to a placeholder.
            UIPanel[] found = p.gameObject.GetComponents<UIPanel>();
            if (found.Length > 0) return found[0];
        }
        if (!createIfMissing) return null;
        return t.root.gameObject.AddComponent<UIPanel>();
    }

    internal void AddWidget(UIWidget w)
    {
        if (!widgets.Contains(w)) widgets.Add(w);
    }

    internal void RemoveWidget(UIWidget w)
    {
        widgets.Remove(w);
    }

    /// <summary>Whether a world point falls inside the clip region; an unclipped panel shows everything.</summary>
    public bool IsVisible(Vector3 worldPos)
    {
        if (mAlpha < 0.001f) return false;
        if (mClipping == UIDrawCall.Clipping.None) return true;
        Vector4 cr = finalClipRegion;
        Vector3 p = transform.InverseTransformPoint(worldPos);
        return p.x >= cr.x - cr.z * 0.5f && p.x <= cr.x + cr.z * 0.5f && p.y >= cr.y - cr.w * 0.5f && p.y <= cr.y + cr.w * 0.5f;
    }

    /// <summary>How far content spanning min..max (panel space) must move to sit within the clip
    /// region. Content larger than the region must cover it instead; it is held by its top and left
    /// edges first.</summary>
    public Vector3 CalculateConstrainOffset(Vector2 min, Vector2 max)
    {
        Vector4 cr = finalClipRegion;
        Vector2 areaMin = new Vector2(cr.x - cr.z * 0.5f, cr.y - cr.w * 0.5f);
        Vector2 areaMax = new Vector2(cr.x + cr.z * 0.5f, cr.y + cr.w * 0.5f);
        return new Vector3(
            NGUIMath.ConstrainAxis(min.x, max.x, areaMin.x, areaMax.x, true),
            NGUIMath.ConstrainAxis(min.y, max.y, areaMin.y, areaMax.y, false),
            0f);
    }

    /// <summary>Rebuilds the draw calls: each widget's material goes through onCreateMaterial.</summary>
    public void RebuildAllDrawCalls()
    {
        foreach (UIWidget w in widgets.ToArray())
        {
            if (w == null) continue;
            Material mat = w.material;
            if (onCreateMaterial != null && mat != null) onCreateMaterial(w, new Material(mat));
            w.MarkAsChanged();
        }
    }

    public void Refresh()
    {
        RebuildAllDrawCalls();
    }
}
