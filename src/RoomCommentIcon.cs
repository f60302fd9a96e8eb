/*
 * Draws the round face icon and its frame beside a room comment. Set chooses the mask texture,
 * icon size, vertical offset, image source and frame sprite from playerId. 1001 shows the
 * commenting user's icon through IconManager, and 3002 and every other id show the master player
 * image. Ids other than 1001 and 3002 use a 100-pixel image, and only 0 gets the icon_frm_gm
 * frame. The icon sits at x = +270 for the current user and -270 for others, matching the bubble
 * side chosen in RoomCommentObject.
 */
using UnityEngine;

public class RoomCommentIcon : MonoBehaviour
{
    [SerializeField]
    UISprite frame;

    [SerializeField]
    NGUICustomUITexture icon;

    [SerializeField]
    Texture2D maskPlayer;

    [SerializeField]
    Texture2D maskUser;

    /// <summary>
    /// Per-instance copy of the icon material, made on the first Set so that setting _MaskTex does
    /// not change a material that other icons share. It is destroyed in OnDestroy.
    /// </summary>
    Material createMaterial;

    void OnDestroy()
    {
        if( createMaterial != null )
        {
            // Detaches the copy from the texture widget before destroying it, so the widget is not
            // left holding a destroyed material.
            icon.material = null;
            GameObject.DestroyImmediate( createMaterial );
        }
    }

    public void Set( int userId , int playerId )
    {
        if( createMaterial == null )
        {
            createMaterial = new Material( icon.material );
            icon.material = createMaterial;
        }

        string frSp = string.Empty;
        float posY = 0f;
        int frSize = 96;

        if( playerId == 1001 )
        {
            posY = 6f;

            icon.material.SetTexture( "_MaskTex" , maskUser );
            icon.width = 75;
            icon.height = 75;
            SingletonMonoBehaviour<IconManager>.Instance.GetIcon( userId , Friend.Instance.GetFriendStatus( userId ) , icon , TemporaryData.Instance.IsListGame() );
            frSp = "icon_frm_sir";
        }
        else if( playerId == 3002 )
        {
            posY = 6f;

            icon.material.SetTexture( "_MaskTex" , maskUser );
            icon.width = 75;
            icon.height = 75;
            int imgIdx = MasterPlayer.Instance.GetData( playerId ).playerImgIdx;
            icon.mainTexture = JrAssetBundleManager.Instance.GetPlayerTexture( imgIdx );
            
            frSp = "icon_frm_sir";

			// In a list game, the player image just assigned is followed by an IconManager request
			// for the user's icon.
			if( TemporaryData.Instance.IsListGame() )
			{
                SingletonMonoBehaviour<IconManager>.Instance.GetIcon( userId , Friend.Instance.GetFriendStatus( userId ) , icon , TemporaryData.Instance.IsListGame(), false );
                frSp = "icon_frm_sir";
			}
        }
        else if( playerId == 0 )
        {
            posY = 10f;

            icon.material.SetTexture( "_MaskTex" , maskPlayer );
            icon.width = 100;
            icon.height = 100;
            int imgIdx = MasterPlayer.Instance.GetData( playerId ).playerImgIdx;
            icon.mainTexture = JrAssetBundleManager.Instance.GetPlayerTexture( imgIdx );

            frSp = "icon_frm_gm";
        }
        else
        {
            posY = 10f;

            icon.material.SetTexture( "_MaskTex" , maskPlayer );
            icon.width = 100;
            icon.height = 100;
            int imgIdx = MasterPlayer.Instance.GetData( playerId ).playerImgIdx;
            icon.mainTexture = JrAssetBundleManager.Instance.GetPlayerTexture( imgIdx );

            frSp = "icon_frm_sir";
        }
        
        icon.transform.localPosition = Utility.setVectorY( icon.transform.localPosition , posY );
        // Comments by the current user put the icon on the right; everyone else's go on the left.
        transform.localPosition = (userId == UserStatus.Instance.id_user ? Vector3.right : Vector3.left) * 270f;
        
        frame.spriteName = frSp;
        frame.width = frSize;
        frame.height = frSize;
    }
}
