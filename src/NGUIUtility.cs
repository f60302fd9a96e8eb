/*
 * Helpers for NGUI widgets: setting alpha down a whole hierarchy, capping a sprite's pixel-perfect
 * size along one axis, and showing a graphic-text entry either as an atlas sprite or as label
 * text. SetGraphicTextMap tries the sprite first, then the label, and otherwise hides both, so at
 * most one of the pair stays active.
 */
using UnityEngine;
public static class NGUIUtility
{
    public static void SetNguiAlphaWithChildren(Transform trn, float alpha)
    {
        // Only this node's own UIWidget is changed, but children are visited even when it has
        // none, so the whole subtree is covered.
        if (trn.GetComponent<UIWidget>())
        {
            trn.GetComponent<UIWidget>().alpha = alpha;
        }
        for (int i = 0; i < trn.childCount; i++)
        {
            SetNguiAlphaWithChildren(trn.GetChild(i), alpha);
        }
    }

    public static void SetPixelScale(this UISprite target, UIWidget.AspectRatioSource targetRatio, int targetSize)
    {
        // Aspect is freed first so MakePixelPerfect restores native size on both axes; the ratio
        // is reapplied only when shrinking, e.g. native width 300 with targetSize 200 becomes
        // width 200.
        target.keepAspectRatio = UIWidget.AspectRatioSource.Free;
        target.MakePixelPerfect();
        if (targetRatio == UIWidget.AspectRatioSource.BasedOnWidth && target.width > targetSize)
        {
            target.keepAspectRatio = targetRatio;
            target.width = targetSize;
        }
        else if (targetRatio == UIWidget.AspectRatioSource.BasedOnHeight && target.height > targetSize)
        {
            target.keepAspectRatio = targetRatio;
            target.height = targetSize;
        }


    }


    public static bool HaveNamedSpriteInAtlas(UISprite targetSprite, string spriteName)
    {
        // Requires targetSprite and its atlas to be non-null.
        return targetSprite.atlas.GetSprite(spriteName) != null;
    }

    public static void SetGraphicTextMap(UISprite targetSprite, UILabel targetLabel, GraphicTextMap.ID targetMapId)
    {
        // The sprite is used only when the entry names a sprite that exists in this sprite's
        // atlas.
        if (!string.IsNullOrEmpty(GraphicTextMap.DATA[targetMapId].spriteName) && targetSprite != null && HaveNamedSpriteInAtlas(targetSprite, GraphicTextMap.DATA[targetMapId].spriteName))
        {
            targetSprite.spriteName = GraphicTextMap.DATA[targetMapId].spriteName;
            targetSprite.gameObject.SetActive(true);
            targetSprite.MakePixelPerfect();
            if (targetLabel != null)
            {
                targetLabel.gameObject.SetActive(false);
            }
        }
        else if (!string.IsNullOrEmpty(GraphicTextMap.DATA[targetMapId].text) && targetLabel != null)
        {
            targetLabel.text = GraphicTextMap.DATA[targetMapId].text;
            targetLabel.gameObject.SetActive(true);
            if (targetSprite != null)
            {
                targetSprite.gameObject.SetActive(false);
            }
        }
        else
        {
            // Neither a usable sprite nor label text is available, so both are hidden.
            if (targetLabel != null)
            {
                targetLabel.gameObject.SetActive(false);
            }
            if (targetSprite != null)
            {
                targetSprite.gameObject.SetActive(false);
            }
        }
    }
}
