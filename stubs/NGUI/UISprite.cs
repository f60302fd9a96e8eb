// Stand-in for NGUI's UIBasicSprite, UISprite, UITexture, UIAtlas and UISpriteData: sprites name
// an entry of an atlas, textures hold a texture and material; pixel-perfect sizes come from them.
using System.Collections.Generic;
using UnityEngine;

public abstract class UIBasicSprite : UIWidget
{
    public enum Type
    {
        Simple,
        Filled
    }

    public enum FillDirection
    {
        Radial360
    }

    [SerializeField] protected Type mType = Type.Simple;
    [SerializeField] protected FillDirection mFillDirection = FillDirection.Radial360;
    [SerializeField] protected float mFillAmount = 1f;

    public Type type
    {
        get { return mType; }
        set { mType = value; MarkAsChanged(); }
    }

    public FillDirection fillDirection
    {
        get { return mFillDirection; }
        set { mFillDirection = value; MarkAsChanged(); }
    }

    public float fillAmount
    {
        get { return mFillAmount; }
        set { mFillAmount = Mathf.Clamp01(value); MarkAsChanged(); }
    }
}

public class UISpriteData
{
    public string name = "Sprite";
    public int x, y;
    public int width, height;
    public int paddingLeft, paddingRight, paddingTop, paddingBottom;
}

/// <summary>An atlas and the sprites it holds. Art is blank here, so an atlas holds only the
/// sprites that were added to it.</summary>
public class UIAtlas : MonoBehaviour
{
    [SerializeField] List<UISpriteData> mSprites = new List<UISpriteData>();
    [SerializeField] Material material;

    internal Material spriteMaterial
    {
        get { return material; }
        set { material = value; }
    }

    /// <summary>The sprite with that name, or null.</summary>
    public UISpriteData GetSprite(string name)
    {
        if (string.IsNullOrEmpty(name)) return null;
        foreach (UISpriteData s in mSprites)
            if (s.name == name) return s;
        return null;
    }
}

public class UISprite : UIBasicSprite
{
    [SerializeField] UIAtlas mAtlas;
    [SerializeField] string mSpriteName = "";

    public UIAtlas atlas
    {
        get { return mAtlas; }
        set { mAtlas = value; MarkAsChanged(); }
    }

    public string spriteName
    {
        get { return mSpriteName; }
        set { mSpriteName = value; MarkAsChanged(); }
    }

    public override Material material
    {
        get { return mAtlas != null ? mAtlas.spriteMaterial : null; }
        set { }
    }

    /// <summary>The atlas entry for spriteName, or null.</summary>
    public UISpriteData GetAtlasSprite()
    {
        return mAtlas != null ? mAtlas.GetSprite(mSpriteName) : null;
    }

    /// <summary>Sizes the widget to the sprite's pixels and padding; a missing sprite keeps the size.</summary>
    public override void MakePixelPerfect()
    {
        base.MakePixelPerfect();
        UISpriteData sp = GetAtlasSprite();
        if (sp == null) return;
        if (mType == Type.Simple || mType == Type.Filled)
        {
            int w = sp.width + sp.paddingLeft + sp.paddingRight;
            int h = sp.height + sp.paddingTop + sp.paddingBottom;
            if (w > 0 && h > 0)
            {
                AspectRatioSource keep = keepAspectRatio;
                keepAspectRatio = AspectRatioSource.Free;
                SetDimensions(Mathf.Max(w, minWidth), Mathf.Max(h, minHeight));
                keepAspectRatio = keep;
            }
        }
    }
}

public class UITexture : UIBasicSprite
{
    [SerializeField] Texture mTexture;
    [SerializeField] Material mMat;
    [SerializeField] Rect mRect = new Rect(0f, 0f, 1f, 1f);

    public override Texture mainTexture
    {
        get
        {
            if (mTexture != null) return mTexture;
            return mMat != null ? mMat.mainTexture : null;
        }
        set
        {
            mTexture = value;
            MarkAsChanged();
        }
    }

    public override Material material
    {
        get { return mMat; }
        set { mMat = value; MarkAsChanged(); }
    }

    /// <summary>The part of the texture shown, in 0..1 texture coordinates.</summary>
    public Rect uvRect
    {
        get { return mRect; }
        set { mRect = value; MarkAsChanged(); }
    }

    /// <summary>Sizes the widget to the shown part of the texture; no texture keeps the size.</summary>
    public override void MakePixelPerfect()
    {
        base.MakePixelPerfect();
        Texture tex = mainTexture;
        if (tex == null) return;
        int w = Mathf.RoundToInt(tex.width * mRect.width);
        int h = Mathf.RoundToInt(tex.height * mRect.height);
        if (w <= 0 || h <= 0) return;
        AspectRatioSource keep = keepAspectRatio;
        keepAspectRatio = AspectRatioSource.Free;
        SetDimensions(Mathf.Max(w, minWidth), Mathf.Max(h, minHeight));
        keepAspectRatio = keep;
    }
}
