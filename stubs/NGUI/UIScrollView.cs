// Stand-in for NGUI's UIScrollView, UIDragScrollView and SpringPanel: a panel whose content
// moves by shifting the panel and its clip offset the opposite way, kept within the clip region
// by RestrictWithinBounds (at once, or through a spring). Nothing drags it here: there is no
// pointer, so isDragging stays false.
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class UIScrollView : MonoBehaviour
{
    /// <summary>How much of a drag moves the content along each axis.</summary>
    public Vector2 customMovement = new Vector2(1f, 0f);

    protected UIPanel mPanel;
    protected Bounds mBounds;
    protected bool mCalculatedBounds;
    protected bool mDragging;

    protected UIPanel panel
    {
        get
        {
            if (mPanel == null) mPanel = UIPanel.Find(transform, false) ?? gameObject.AddComponent<UIPanel>();
            return mPanel;
        }
    }

    /// <summary>The box around the content's widgets, in the panel's space.</summary>
    public virtual Bounds bounds
    {
        get
        {
            if (!mCalculatedBounds)
            {
                mCalculatedBounds = true;
                mBounds = NGUIMath.CalculateRelativeWidgetBounds(transform, transform);
            }
            return mBounds;
        }
    }

    public bool isDragging { get { return mDragging; } }

    protected virtual void Awake()
    {
        mPanel = null;
        mCalculatedBounds = false;
        mDragging = false;
    }

    public void InvalidateBounds()
    {
        mCalculatedBounds = false;
    }

    /// <summary>Stops a spring that is moving the content.</summary>
    public void DisableSpring()
    {
        foreach (SpringPanel sp in GetComponents<SpringPanel>()) sp.enabled = false;
    }

    /// <summary>Moves the content back within the clip region: at once, or springing there.
    /// Returns whether it had to move.</summary>
    public bool RestrictWithinBounds(bool instant)
    {
        Bounds b = bounds;
        Vector3 constraint = panel.CalculateConstrainOffset(b.min, b.max);
        if (constraint.sqrMagnitude <= 0.1f) return false;
        if (instant)
        {
            DisableSpring();
            MoveRelative(constraint);
        }
        else
        {
            SpringPanel.Begin(gameObject, transform.localPosition + constraint, 13f);
        }
        return true;
    }

    /// <summary>Moves the content by relative, in the panel's space.</summary>
    protected virtual void MoveRelative(Vector3 relative)
    {
        transform.localPosition += relative;
        Vector2 co = panel.clipOffset;
        co.x -= relative.x;
        co.y -= relative.y;
        panel.clipOffset = co;
    }

    public void UpdateScrollbars()
    {
        UpdateScrollbars(true);
    }

    /// <summary>Refreshes what depends on the content's size (there are no scroll bars to set here).</summary>
    public virtual void UpdateScrollbars(bool recalculateBounds)
    {
        if (recalculateBounds) InvalidateBounds();
    }

    /// <summary>Brings the content into place after it or the clip region changed.</summary>
    public virtual void UpdatePosition()
    {
        InvalidateBounds();
        RestrictWithinBounds(true);
    }
}

public class UIDragScrollView : MonoBehaviour
{
    /// <summary>The scroll view that a drag on this object moves.</summary>
    public UIScrollView scrollView;
}

/// <summary>Eases a panel's position toward a target, shifting its clip offset the opposite way.</summary>
[RequireComponent(typeof(UIPanel))]
public class SpringPanel : MonoBehaviour
{
    public Vector3 target = Vector3.zero;
    public float strength = 10f;

    void Update()
    {
        Vector3 before = transform.localPosition;
        Vector3 after = Vector3.Lerp(before, target, 1f - (float)System.Math.Exp(-strength * Time.deltaTime));
        if ((after - target).sqrMagnitude < 0.01f)
        {
            after = target;
            enabled = false;
        }
        transform.localPosition = after;
        UIPanel[] panels = GetComponents<UIPanel>();
        if (panels.Length > 0)
        {
            Vector3 moved = after - before;
            Vector2 co = panels[0].clipOffset;
            co.x -= moved.x;
            co.y -= moved.y;
            panels[0].clipOffset = co;
        }
    }

    public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
    {
        SpringPanel[] found = go.GetComponents<SpringPanel>();
        SpringPanel sp = found.Length > 0 ? found[0] : go.AddComponent<SpringPanel>();
        sp.target = pos;
        sp.strength = strength;
        sp.enabled = true;
        return sp;
    }
}
