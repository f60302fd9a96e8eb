// Stand-in for NGUI's UIWidget: a rectangle with color, alpha, size, pivot and depth, drawn by the
// panel above it (nothing is drawn here). Sizes keep the aspect ratio when asked to.
using UnityEngine;

public class UIWidget : UIRect
{
    public enum Pivot
    {
        TopLeft,
        Top,
        TopRight,
        Left,
        Center,
        Right,
        BottomLeft,
        Bottom,
        BottomRight
    }

    public enum AspectRatioSource
    {
        Free,
        BasedOnWidth,
        BasedOnHeight
    }

    [SerializeField] protected Color mColor = Color.white;
    [SerializeField] protected Pivot mPivot = Pivot.Center;
    [SerializeField] protected int mWidth = 100;
    [SerializeField] protected int mHeight = 100;
    [SerializeField] protected int mDepth = 0;

    /// <summary>Which side drives the other when the size changes.</summary>
    public AspectRatioSource keepAspectRatio = AspectRatioSource.Free;

    /// <summary>Width divided by height, kept while the ratio is free.</summary>
    internal float aspectRatio = 1f;

    [System.NonSerialized] public UIPanel panel;

    [System.NonSerialized] public UIGeometry geometry = new UIGeometry();

    protected bool mChanged = true;

    public Color color
    {
        get { return mColor; }
        set
        {
            if (mColor == value) return;
            mColor = value;
            mChanged = true;
        }
    }

    public override float alpha
    {
        get { return mColor.a; }
        set
        {
            Color c = mColor;
            c.a = value;
            color = c;
        }
    }

    public Pivot pivot
    {
        get { return mPivot; }
        set { mPivot = value; mChanged = true; }
    }

    /// <summary>Where the pivot sits inside the rectangle: (0,0) bottom left to (1,1) top right.</summary>
    internal Vector2 pivotOffset { get { return NGUIMath.GetPivotOffset(mPivot); } }

    public int depth
    {
        get { return mDepth; }
        set { mDepth = value; mChanged = true; }
    }

    internal int minWidth { get { return 2; } }

    internal int minHeight { get { return 2; } }

    public int width
    {
        get { return mWidth; }
        set
        {
            int w = Mathf.Max(value, minWidth);
            if (keepAspectRatio == AspectRatioSource.BasedOnWidth)
                SetDimensions(w, Mathf.Max(Mathf.RoundToInt(w / aspectRatio), minHeight));
            else
                SetDimensions(w, mHeight);
        }
    }

    public int height
    {
        get { return mHeight; }
        set
        {
            int h = Mathf.Max(value, minHeight);
            if (keepAspectRatio == AspectRatioSource.BasedOnHeight)
                SetDimensions(Mathf.Max(Mathf.RoundToInt(h * aspectRatio), minWidth), h);
            else
                SetDimensions(mWidth, h);
        }
    }

    protected void SetDimensions(int w, int h)
    {
        if (mWidth == w && mHeight == h) return;
        mWidth = w;
        mHeight = h;
        if (keepAspectRatio == AspectRatioSource.Free && h > 0) aspectRatio = (float)w / h;
        mChanged = true;
        OnResize();
    }

    protected virtual void OnResize() { }

    /// <summary>The four corners in the widget's local space: bottom left, top left, top right, bottom right.</summary>
    internal Vector3[] localCorners
    {
        get
        {
            Vector2 po = pivotOffset;
            float x0 = -po.x * mWidth, y0 = -po.y * mHeight;
            float x1 = x0 + mWidth, y1 = y0 + mHeight;
            return new[] { new Vector3(x0, y0), new Vector3(x0, y1), new Vector3(x1, y1), new Vector3(x1, y0) };
        }
    }

    internal Vector3[] worldCorners
    {
        get
        {
            Vector3[] c = localCorners;
            for (int i = 0; i < c.Length; i++) c[i] = transform.TransformPoint(c[i]);
            return c;
        }
    }

    public virtual Material material
    {
        get { return null; }
        set { }
    }

    public virtual Texture mainTexture
    {
        get { Material m = material; return m != null ? m.mainTexture : null; }
        set { }
    }

    public virtual void MarkAsChanged() { mChanged = true; }

    public void SetDirty() { mChanged = true; }

    public override void Invalidate(bool includeChildren)
    {
        mChanged = true;
        base.Invalidate(includeChildren);
    }

    /// <summary>Sizes the widget to its content's pixels; a plain widget has none.</summary>
    public virtual void MakePixelPerfect()
    {
        Vector3 pos = transform.localPosition;
        transform.localPosition = new Vector3(Mathf.Round(pos.x), Mathf.Round(pos.y), pos.z);
    }

    /// <summary>Finds the panel above this widget (making one on the root if there is none) and joins it.</summary>
    public UIPanel CreatePanel()
    {
        if (panel == null && enabled && gameObject.activeInHierarchy)
        {
            panel = UIPanel.Find(transform, true);
            if (panel != null) panel.AddWidget(this);
        }
        return panel;
    }

    public void RemoveFromPanel()
    {
        if (panel != null)
        {
            panel.RemoveWidget(this);
            panel = null;
        }
    }

    protected override void Awake()
    {
        base.Awake();
        panel = null;
        geometry = new UIGeometry();
    }

    protected override void OnInit()
    {
        base.OnInit();
        RemoveFromPanel();
        CreatePanel();
        mChanged = true;
    }

    protected override void OnDisable()
    {
        RemoveFromPanel();
        base.OnDisable();
    }
}
