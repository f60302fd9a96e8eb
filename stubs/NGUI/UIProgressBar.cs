// Stand-in for NGUI's UIProgressBar and UIScrollBar: a bar drawn by a foreground widget
// over a background widget, with an optional thumb.
using UnityEngine;

public class UIProgressBar : MonoBehaviour
{
    public Transform thumb;

    [SerializeField] protected UIWidget mBG;
    [SerializeField] protected UIWidget mFG;

    public UIWidget backgroundWidget
    {
        get { return mBG; }
        set { mBG = value; }
    }

    public UIWidget foregroundWidget
    {
        get { return mFG; }
        set { mFG = value; }
    }
}

public class UIScrollBar : UIProgressBar
{
}
