/*
 * Lays out a speech bubble around a content node. The frame type and comment group choose the
 * frame and tail sprite names, and per-type padding is added to the given content size to size the
 * frame. The content is then placed inside it. Own comments are mirrored by flipping the x scale,
 * and the content's x offset changes sign with them. The content position is reset on every call,
 * so calling Set again does not add to the previous placement.
 */
using UnityEngine;

public class FukidashiObject : MonoBehaviour
{
    //------------------------------
    [SerializeField] private UISprite kuti;
    [SerializeField] private UISprite frame;

    public void Set(bool ownComment, GameConst.COM_GROUP comenntGroup, GameConst.FRAMETYPE fukidashiType, int width,
        int height, Transform content)
    {
        // A negative x scale mirrors the whole bubble, tail included, for the player's own
        // comments.
        transform.localScale = Utility.setVectorX(Vector3.one, ownComment ? -1.0f : 1.0f);

        Vector3 fdPos = Vector3.zero;

        float addWidth = 0.0f;
        float addHeight = 0.0f;
        float offSetContentX = 0.0f;
        float offSetContentY = 0.0f;
        // Any frame type not listed keeps the current sprite names and tail position and gets no
        // padding or content offset.
        switch (fukidashiType)
        {
            case GameConst.FRAMETYPE.GM:
                frame.spriteName = "hkds_GM_1";
                kuti.spriteName = "hkds_GM_tail";
                // MakePixelPerfect sizes the tail to its sprite's native pixels before it is
                // positioned.
                kuti.MakePixelPerfect();
                kuti.transform.localPosition = new Vector3(6.0f, -7.5f, 0.0f);
                break;
            case GameConst.FRAMETYPE.NORMAL:
                if (comenntGroup == GameConst.COM_GROUP.WOLF)
                {
                    frame.spriteName = "hkds_jinro_norm_1";
                    kuti.spriteName = "hkds_jinro_norm_tial";
                }
                else if (comenntGroup == GameConst.COM_GROUP.GRAVE)
                {
                    frame.spriteName = "hkds_hkb_norm_1";
                    kuti.spriteName = "hkds_hkb_norm_tial";
                }
                else
                {
                    frame.spriteName = "hkds_norm_1";
                    kuti.spriteName = "hkds_norm_tial";
                }

                kuti.MakePixelPerfect();
                kuti.transform.localPosition = new Vector3(6.0f, -7.5f, 0.0f);
                break;
            case GameConst.FRAMETYPE.AFFIRME:
                if (comenntGroup == GameConst.COM_GROUP.WOLF)
                {
                    frame.spriteName = "hkds_jinro_toge_1_";
                    kuti.spriteName = "hkds_jinro_toge_tail_";
                }
                else if (comenntGroup == GameConst.COM_GROUP.GRAVE)
                {
                    frame.spriteName = "hkds_hkb_toge_1_";
                    kuti.spriteName = "hkds_hkb_toge_tail_";
                }
                else
                {
                    frame.spriteName = "hkds_toge_1_";
                    kuti.spriteName = "hkds_toge_tail_";
                }

                kuti.MakePixelPerfect();

                addWidth = 16;
                addHeight = 8;
                offSetContentX = 5.0f;
                offSetContentY = -7f;

                // width and height already include the padding here, and it is added again further
                // down, so content of 100x40 yields a 132x56 frame.
                width = width + (int) addWidth;
                height = height + (int) addHeight;

                fdPos = Vector3.left * 10.0f;
                kuti.transform.localPosition = new Vector3(9.0f, -9.0f, 0.0f);
                break;
            case GameConst.FRAMETYPE.THINK:
                if (comenntGroup == GameConst.COM_GROUP.WOLF)
                {
                    frame.spriteName = "hkds_jinro_moya_1_";
                    kuti.spriteName = "hkds_jinro_moya_tail_";
                }
                else if (comenntGroup == GameConst.COM_GROUP.GRAVE)
                {
                    frame.spriteName = "hkds_hkb_moya_1_";
                    kuti.spriteName = "hkds_hkb_moya_tail_";
                }
                else
                {
                    frame.spriteName = "hkds_moya_1_";
                    kuti.spriteName = "hkds_moya_tail_";
                }

                kuti.MakePixelPerfect();

                // Only the width is padded. The content moves by half that, 5 units, which keeps
                // it centred in the wider frame.
                addWidth = 10;
                offSetContentX = addWidth / 2.0f;
                offSetContentY = 1.0f;

                kuti.transform.localPosition = new Vector3(4.0f, -3.0f, 0.0f);
                break;
        }

        // For GM and NORMAL the padding is zero, so the frame matches the passed size exactly.
        frame.width = width + (int) addWidth;
        frame.height = height + (int) addHeight;

        // The frame sits 12 units up; AFFIRME also shifts it 10 units left in local space.
        frame.transform.localPosition = fdPos + Vector3.up * 12.0f;

        // Zeroing first makes the offsets below absolute instead of stacking on the previous
        // call's position.
        content.transform.localPosition = Vector3.zero;

        // Own comments subtract the x offset and others add it, so AFFIRME puts the content at -5
        // or +5.
        content.transform.localPosition = Utility.setVectorX(content.transform.localPosition,
            content.transform.localPosition.x + (ownComment ? -offSetContentX : offSetContentX));

        // The 12-unit lift matches the frame's, so the final y is 5 for AFFIRME, 13 for THINK and
        // 12 otherwise.
        content.transform.localPosition = Utility.setVectorY(content.transform.localPosition,
            content.transform.localPosition.y + offSetContentY + 12.0f);
    }
}
