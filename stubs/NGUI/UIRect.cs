// Stand-in for NGUI's UIRect: the base of widgets and panels (alpha, OnInit/OnStart, Invalidate).
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
    protected bool mStarted;

    public abstract float alpha { get; set; }

    /// <summary>Marks this rectangle (and optionally its children) for a rebuild.</summary>
    public virtual void Invalidate(bool includeChildren)
    {
        if (!includeChildren) return;
        foreach (UIRect r in GetComponentsInChildren<UIRect>(true))
            if (r != this) r.Invalidate(false);
    }

    /// <summary>Runs when the rectangle is enabled once it has started.</summary>
    protected virtual void OnInit() { }

    /// <summary>Runs once, on the first frame.</summary>
    protected virtual void OnStart() { }

    /// <summary>A new or cloned rectangle starts over: nothing of the original's run state is kept.</summary>
    protected virtual void Awake()
    {
        mStarted = false;
    }

    protected virtual void OnEnable()
    {
        if (mStarted) OnInit();
    }

    protected virtual void OnDisable() { }

    protected void Start()
    {
        mStarted = true;
        OnInit();
        OnStart();
    }
}
