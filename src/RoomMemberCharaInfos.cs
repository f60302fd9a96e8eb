/*
 * Shows one info badge for a room member. infoType, set in the inspector, decides whether Set
 * writes a label or a sprite name and which background SetColor picks.
 */
using UnityEngine;

public class RoomMemberCharaInfos : MonoBehaviour
{
    public enum TYPE
    {
        CO = 0 ,
        FORTUNE = 1 ,
        ROLE= 2 ,
        SUBROLE = 3 ,
    }

    const string SPNAME_ROLEBG_BLUE = "yksyk_base_blue";
    const string SPNAME_ROLEBG_RED = "yksyk_base_red";
    const string SPNAME_FORTUNEBG_GLAY = "urni_base_gray";
    const string SPNAME_FORTUNEBG_RED = "urni_base_red";

    [SerializeField]
    UISprite bg;

    [SerializeField]
    UILabel label;

    [SerializeField]
    UISprite labelSp;

    [SerializeField]
    TYPE infoType;

    public void Set( string text )
    {
        if( infoType == TYPE.FORTUNE )
        {
            labelSp.spriteName = text;
            // Fortune sprites are scaled to a height of 20, while role and subrole sprites are
            // scaled to a width of 75.
            NGUIUtility.SetPixelScale( labelSp , UIWidget.AspectRatioSource.BasedOnHeight , 20 );
        }
        else if( infoType == TYPE.CO )
        {
            label.text = text;

            float rate = 1f;

            // CO text wider than 100 is squeezed horizontally to fit; a width of 125 gives an x
            // scale of 100 / 125 = 0.8.
            if( label.width > 100 )
            {
                rate = 100f / label.width;
            }

            label.transform.localScale = new Vector3( rate , 1f , 1f );
        }
        else
        {
            labelSp.spriteName = text;
            NGUIUtility.SetPixelScale( labelSp , UIWidget.AspectRatioSource.BasedOnWidth , 75 );
        }
    }

    public void SetColor( bool isWolf )
    {
        // CO badges keep their background unchanged.
        if( infoType == TYPE.FORTUNE )
        {
            bg.spriteName = isWolf ? SPNAME_FORTUNEBG_RED : SPNAME_FORTUNEBG_GLAY;
        }
        else if( infoType == TYPE.ROLE || infoType == TYPE.SUBROLE)
        {
            bg.spriteName = isWolf ? SPNAME_ROLEBG_RED : SPNAME_ROLEBG_BLUE;
        }
    }
}
