// Stand-in for NGUI's UILabel: holds its text and lays it out on a simple font model (a half-width
// character is half the font size wide, others the full size; lines are the font size high) to
// report the printed size and to resize itself as its overflow mode asks.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public class UILabel : UIWidget
{
    public enum Overflow
    {
        ShrinkContent,
        ResizeFreely,
        ResizeHeight
    }

    [SerializeField] string mText = "";
    [SerializeField] int mFontSize = 16;
    [SerializeField] Overflow mOverflow = Overflow.ShrinkContent;
    [SerializeField] bool mEncoding = true;
    [SerializeField] int mSpacingY = 0;

    Vector2 mPrinted = Vector2.zero;
    bool mLayoutDirty = true;

    static readonly Regex Codes = new Regex(@"\[(?:[0-9A-Fa-f]{6}|[0-9A-Fa-f]{8}|-|/?[bisu]|/?su[bp]|c|/c|/?url(?:=[^\]]*)?)\]");

    public string text
    {
        get { return mText; }
        set
        {
            string v = value ?? "";
            if (mText == v) return;
            mText = v;
            Relayout();
        }
    }

    public int fontSize
    {
        get { return mFontSize; }
        set
        {
            int v = Mathf.Max(value, 1);
            if (mFontSize == v) return;
            mFontSize = v;
            Relayout();
        }
    }

    public Overflow overflowMethod
    {
        get { return mOverflow; }
        set
        {
            if (mOverflow == value) return;
            mOverflow = value;
            Relayout();
        }
    }

    /// <summary>Whether [RRGGBB] and similar codes in the text are read as markup.</summary>
    public bool supportEncoding
    {
        get { return mEncoding; }
        set { mEncoding = value; Relayout(); }
    }

    /// <summary>The size the text takes when printed, in pixels.</summary>
    public Vector2 printedSize
    {
        get
        {
            if (mLayoutDirty) Layout();
            return mPrinted;
        }
    }

    public override Material material
    {
        get { return null; }
        set { }
    }

    void Relayout()
    {
        mLayoutDirty = true;
        MarkAsChanged();
        Layout();
    }

    protected override void OnResize()
    {
        if (mOverflow != Overflow.ResizeFreely) mLayoutDirty = true;
    }

    static float CharWidth(char c, float size)
    {
        bool half = c < 0x80 || (c >= 0xFF61 && c <= 0xFF9F);
        return half ? size * 0.5f : size;
    }

    /// <summary>Breaks the text into lines no wider than maxWidth (no limit when maxWidth is 0) and
    /// returns the widest line's width and the line count.</summary>
    static void Measure(string s, float size, float maxWidth, out float widest, out int lines)
    {
        widest = 0f;
        lines = 0;
        foreach (string line in s.Split('\n'))
        {
            float w = 0f;
            lines++;
            foreach (char c in line)
            {
                if (c == '\r') continue;
                float cw = CharWidth(c, size);
                if (maxWidth > 0f && w > 0f && w + cw > maxWidth)
                {
                    widest = Mathf.Max(widest, w);
                    w = 0f;
                    lines++;
                }
                w += cw;
            }
            widest = Mathf.Max(widest, w);
        }
    }

    void Layout()
    {
        mLayoutDirty = false;
        string shown = mEncoding ? Codes.Replace(mText, "") : mText;
        if (shown.Length == 0)
        {
            mPrinted = Vector2.zero;
            return;
        }
        float size = mFontSize;
        float wrap = mOverflow == Overflow.ResizeFreely ? 0f : mWidth;
        Measure(shown, size, wrap, out float widest, out int lines);
        float h = lines * size + (lines - 1) * mSpacingY;
        if (mOverflow == Overflow.ShrinkContent && h > mHeight && mHeight > 0)
        {
            // The font shrinks until the wrapped text fits the height.
            while (size > 1f && h > mHeight)
            {
                size -= 1f;
                Measure(shown, size, wrap, out widest, out lines);
                h = lines * size + (lines - 1) * mSpacingY;
            }
        }
        mPrinted = new Vector2(widest, h);
        if (mOverflow == Overflow.ResizeFreely)
            SetDimensions(Mathf.Max(Mathf.CeilToInt(widest), minWidth), Mathf.Max(Mathf.CeilToInt(h), minHeight));
        else if (mOverflow == Overflow.ResizeHeight)
            SetDimensions(mWidth, Mathf.Max(Mathf.CeilToInt(h), minHeight));
    }
}
