// Stand-in for NGUI's NGUIMath: pivot offsets, widget bounds relative to a transform, and the
// per-axis constraint that panels and scroll views use.
using UnityEngine;

public static class NGUIMath
{
    /// <summary>(0,0) for the bottom left corner up to (1,1) for the top right.</summary>
    public static Vector2 GetPivotOffset(UIWidget.Pivot pv)
    {
        Vector2 v = Vector2.zero;
        if (pv == UIWidget.Pivot.Top || pv == UIWidget.Pivot.Center || pv == UIWidget.Pivot.Bottom) v.x = 0.5f;
        else if (pv == UIWidget.Pivot.TopRight || pv == UIWidget.Pivot.Right || pv == UIWidget.Pivot.BottomRight) v.x = 1f;
        if (pv == UIWidget.Pivot.Left || pv == UIWidget.Pivot.Center || pv == UIWidget.Pivot.Right) v.y = 0.5f;
        else if (pv == UIWidget.Pivot.TopLeft || pv == UIWidget.Pivot.Top || pv == UIWidget.Pivot.TopRight) v.y = 1f;
        return v;
    }

    public static Bounds CalculateRelativeWidgetBounds(Transform trans)
    {
        return CalculateRelativeWidgetBounds(trans, trans, false);
    }

    public static Bounds CalculateRelativeWidgetBounds(Transform trans, bool considerInactive)
    {
        return CalculateRelativeWidgetBounds(trans, trans, considerInactive);
    }

    public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content)
    {
        return CalculateRelativeWidgetBounds(relativeTo, content, false);
    }

    /// <summary>The box around every widget at or below content, in relativeTo's local space.
    /// Disabled widgets and inactive objects count only with considerInactive. No widgets: an empty
    /// box at the origin.</summary>
    public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content, bool considerInactive)
    {
        if (content == null || relativeTo == null) return new Bounds(Vector3.zero, Vector3.zero);
        bool any = false;
        Vector3 min = Vector3.zero, max = Vector3.zero;
        foreach (UIWidget w in content.GetComponentsInChildren<UIWidget>(considerInactive))
        {
            if (!considerInactive && !w.enabled) continue;
            foreach (Vector3 corner in w.worldCorners)
            {
                Vector3 p = relativeTo.InverseTransformPoint(corner);
                if (!any)
                {
                    min = max = p;
                    any = true;
                }
                else
                {
                    min = new Vector3(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y), Mathf.Min(min.z, p.z));
                    max = new Vector3(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y), Mathf.Max(max.z, p.z));
                }
            }
        }
        if (!any) return new Bounds(Vector3.zero, Vector3.zero);
        var b = new Bounds(min, Vector3.zero);
        b.Encapsulate(max);
        return b;
    }

    /// <summary>The move along one axis that brings content (min..max) within the area, or, when the
    /// content is larger, makes it cover the area. Larger content is held by its left edge
    /// (horizontal) or top edge (vertical) first.</summary>
    public static float ConstrainAxis(float min, float max, float areaMin, float areaMax, bool horizontal)
    {
        if (max - min <= areaMax - areaMin)
        {
            if (min < areaMin) return areaMin - min;
            if (max > areaMax) return areaMax - max;
            return 0f;
        }
        if (horizontal)
        {
            if (min > areaMin) return areaMin - min;
            if (max < areaMax) return areaMax - max;
            return 0f;
        }
        if (max < areaMax) return areaMax - max;
        if (min > areaMin) return areaMin - min;
        return 0f;
    }
}
