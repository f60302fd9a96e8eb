/*
 * Lays out one room comment row in the scrolling chat list from a RoomCommentData. The public Set
 * resolves the display name. The private Set resets per-comment state, then places the icon, name,
 * speech bubble, text and stamp image by commentType, measures the bubble and passes its size to
 * the FukidashiObject. Every horizontal position is mirrored by own, so the current user's
 * comments sit on the right. Stamp textures for type 2 load asynchronously and are requested again
 * in OnActive while still pending. isInScreen drives a one-time sound per comment, and FrameIn and
 * FrameOut slide the row off and back horizontally.
 */
using UnityEngine;

public class RoomCommentObject : ScrollUnitObject
{
    public int userId{ get; private set; }

    public int stampId{ get; private set; }

    public int stampGroupId{ get; private set; }

    public int coCharaId{ get; private set; }

    [SerializeField]
    Transform scaleTarget;

    [SerializeField]
    RoomCommentIcon icon;

    [SerializeField]
    FukidashiObject frame;

    [SerializeField]
    UILabel viewname;

    [SerializeField]
    Transform viewcontents;

    [SerializeField]
    UILabel viewtext;

    [SerializeField]
    UITexture viewStamp;

    [SerializeField]
    Transform dateFrame;

    bool own;

    /// <summary>
    /// The bound data. SetInScreen reads and sets its flagSound and reads its group, type and user
    /// id.
    /// </summary>
    RoomCommentData orgData;

    /// <summary>
    /// True from the moment a type 2 stamp load is requested until its callback runs. OnActive
    /// requests again while it is set.
    /// </summary>
    bool needLoadStamp;

    /// <summary>
    /// Counts consecutive isInScreen calls that found the row visible; it is reset to 0 when the
    /// row is not visible.
    /// </summary>
    int countFrameInScreen;

    public override void Set( GameObject messageTarget , ScrollUnitData unitData )
    {
        this.messageTarget = messageTarget;
        RoomCommentData data = (RoomCommentData)unitData;
        orgData = data;
        string usrName = data.userName;
        // playerId 0 takes its name from master player 0. 3002, 1001 and 2001 keep the name sent
        // with the comment, and any other id takes the master player name for that id.
        if (data.playerId == 0)
        {
            usrName = MasterPlayer.Instance.GetData(0).playerName;
        }
        else if(data.playerId == 3002 || data.playerId == 1001 || data.playerId == 2001 )
        {
            usrName = data.userName;
        }
        else
        {
            usrName =  MasterPlayer.Instance.GetData(data.playerId).playerName;
        }
        Set( data.rowId , data.userId , data.playerId , data.commentGroupId ,data.commentType , data.frameType , usrName , data.comment );
    }

    void Set( int rowId , int userId , int playerId , int commentGroupId , int commentType , int frameType , string name , string text )
    {
        // Every per-comment field is reset because the same object can be given another comment.
        // Values from the previous one must not leak into layout, sound or the stale-stamp check.
        id = rowId;
        gruopId = commentGroupId;

        stampId = 0;
        stampGroupId = 0;
        coCharaId = 0;
        countFrameInScreen = 0;
        needLoadStamp = false;

        this.userId = userId;
        own = userId == UserStatus.Instance.id_user;
        
        int fukidashiLine = 1;
        // commentType 21 shows only the date frame and a large centered text; the icon, name and
        // bubble are hidden.
        icon.gameObject.SetActive( commentType != 21 );
        viewname.gameObject.SetActive( commentType != 21 );
        frame.gameObject.SetActive( commentType != 21 );
        dateFrame.gameObject.SetActive( commentType == 21 );
        viewtext.fontSize = 24;
        // fukidashiDist is the bubble's horizontal offset and offsetY its vertical one. frameWidth
        // and frameHeight start at 16 by 16 and are enlarged by the branches below.
        float fukidashiDist = 204f;
        float offsetY = 25f;
        int frameWidth = 16 ;
        int frameHeight = 16 ;
        Rect uvRect = new Rect( 0f , 0f , 1f , 1f );

        viewStamp.width = 1;
        viewStamp.height = 1;
        viewStamp.transform.localPosition = Vector3.zero;

        //↑装飾なしでもフレームの大きさに影響与えるように初期化↑

        if( frameType == 0 )
        {
            // frameType 0 lowers the bubble and plain text by 7, from 25 to 18.
            offsetY -= 7f;
        }

        if( commentType != 21 )
        {
            icon.Set( userId , playerId );
            frame.transform.localPosition = (own ? Vector3.right : Vector3.left) * fukidashiDist + Vector3.up * offsetY;

            viewname.text = name;
            viewname.pivot = UIWidget.Pivot.Center;
            viewname.transform.localPosition = (own ? Vector3.right : Vector3.left) * 270f + Vector3.down * 50f;

            
            this.viewStamp.transform.localPosition = (own ? Vector3.right : Vector3.left ) * 172 + Vector3.up * 8f;
        }

        viewtext.overflowMethod = UILabel.Overflow.ResizeFreely;
        viewtext.text = string.Empty;
        viewtext.color = commentType == 21 ? Color.white : Color.black;
        viewtext.transform.localPosition = (own ? Vector3.right : Vector3.left) * 88f + Vector3.up * (19f);

        bool textError = false;

        // 스탬프
        if( commentType == 2 ||
            commentType == 4 ||
            commentType == 5 ||
            commentType == 6 )
        {
            int grp = 0 , sid = 0;
            string stampText = string.Empty;
            // Splits the comment text into stamp group, stamp id and accompanying text. A stamp id
            // of 0 or less sends the row to the error text path below.
            JrUtility.parseStampIdFromComment( text , ref grp , ref sid , ref stampText );
            stampGroupId = grp;
            stampId = sid;
            viewtext.text = stampText;

            if( stampId > 0 )
            {
                viewtext.overflowMethod = UILabel.Overflow.ShrinkContent;

                if( commentType == 2 )
                {
                    viewStamp.gameObject.SetActive( false );
                    needLoadStamp = true;
                    JrAssetBundleManager.Instance.GetStampTextureAsync( stampGroupId , MasterStamp.Instance.GetData( stampId ).texName ,
                        stampId , gameObject , (int id , Texture tex) => {
                            needLoadStamp = false;
                            if( stampId == id )
                            {
                                viewStamp.mainTexture = tex;
                                viewStamp.gameObject.SetActive( true );
                            }
                        } );
                    viewStamp.pivot = UIWidget.Pivot.Center;

                    viewStamp.transform.localPosition = (own ? Vector3.right : Vector3.left ) * (fukidashiDist - 87f) + Vector3.down * 32f;
                    viewStamp.height = 100;
                    viewStamp.width = 100;
                    viewtext.overflowMethod = UILabel.Overflow.ShrinkContent;
                    viewtext.pivot = UIWidget.Pivot.Center;
                    viewtext.text = MasterStamp.Instance.GetData( stampId ).text;
                    viewtext.transform.localPosition = (own ? Vector3.right : Vector3.left ) * (fukidashiDist - 87f) + Vector3.down * 100f;
                    viewtext.width = 170;

                    // Bubble size is padding plus content: 16 + 152 + 12 = 180 wide and 16 + 114 +
                    // 16 = 146 high for a stamp and its caption.
                    frameWidth = 16 + 152 + 12;
                    frameHeight = 16 + 114 + 16;
                }
                else if( commentType == 4 )
                {
                    viewStamp.gameObject.SetActive( true );
                    // Type 4 treats stampId as a character id and shows that character's image and
                    // name.
                    viewStamp.mainTexture = JrAssetBundleManager.Instance.GetCharacterTexture( stampId );
                    viewStamp.pivot = UIWidget.Pivot.Center;

                    viewStamp.transform.localPosition = (own ? Vector3.right : Vector3.left ) * (fukidashiDist - 98f) + Vector3.down * 72f;
                    viewStamp.width = 120;
                    viewStamp.height = 160;
                    viewtext.overflowMethod = UILabel.Overflow.ShrinkContent;
                    viewtext.pivot = UIWidget.Pivot.Center;
                    viewtext.text = MasterCharacter.Instance.GetData(stampId).charaName;
                    viewtext.width = 170;
                    viewtext.transform.localPosition = (own ? Vector3.right : Vector3.left ) * (fukidashiDist - 98f) + Vector3.down * 168f;

                    frameWidth = 16 + 172 + 12;
                    frameHeight = 16 + 178 + 16;
                }
                else if( commentType == 5 || commentType == 6 )
                {
                    if( commentType == 5 )
                    {
                        viewStamp.mainTexture = JrAssetBundleManager.Instance.GetPlayerTexture( MasterPlayer.Instance.GetData( stampId ).playerImgIdx );
                        viewtext.text = MasterPlayer.Instance.GetData( stampId ).playerName;
                        uvRect.Set( 0.1f , 0.1f , 0.8f , 0.8f );        // トリミングを考慮して再調整
                    }
                    else
                    {
                        // Type 6 treats stampId as a user id and fetches that user's icon, keeping
                        // the parsed text as the caption.
                        SingletonMonoBehaviour<IconManager>.Instance.GetIcon( stampId , Friend.Instance.GetFriendStatus( stampId ) , viewStamp , TemporaryData.Instance.IsListGame() );
                        viewtext.text = stampText;
                    }

                    viewStamp.gameObject.SetActive( true );
                    viewStamp.pivot = UIWidget.Pivot.Center;

                    viewStamp.transform.localPosition = (own ? Vector3.right : Vector3.left ) * (fukidashiDist - 97f) + Vector3.down * 46f;
                    viewStamp.height = 120;
                    viewStamp.width = 120;
                    viewtext.overflowMethod = UILabel.Overflow.ShrinkContent;
                    viewtext.pivot = UIWidget.Pivot.Center;
                    viewtext.transform.localPosition = (own ? Vector3.right : Vector3.left ) * (fukidashiDist - 97f) + Vector3.down * 125f;
                    viewtext.width = 170;

                    frameWidth = 16 + 162 + 12;
                    frameHeight = 16 + 138 + 16;
                }
            }
            else
            {
                textError = true;
                // Because textError is set, this replacement text is laid out by the plain text
                // block below.
                text = "（存在しないスタンプです）";
            }
        }
        else if( commentType == 3 )
        {
            // Type 3 reads a character id from the text and shows its image with the character
            // name followed by CO. An id of 0 or less falls back to error text.
            coCharaId = JrUtility.parseCOCharaIdFromComment( text );

            if( coCharaId > 0 )
            {
                viewStamp.gameObject.SetActive( true );
                viewStamp.mainTexture = JrAssetBundleManager.Instance.GetCharacterTexture( coCharaId );
                viewStamp.pivot = UIWidget.Pivot.Center;

                viewStamp.transform.localPosition = (own ? Vector3.right : Vector3.left ) * (fukidashiDist - 98f) + Vector3.down * 67f;
                viewStamp.width = 120;
                viewStamp.height = 160;
                viewtext.overflowMethod = UILabel.Overflow.ShrinkContent;
                viewtext.pivot = UIWidget.Pivot.Center;
                viewtext.text = MasterCharacter.Instance.GetData(coCharaId).charaName + "CO";
                viewtext.transform.localPosition = (own ? Vector3.right : Vector3.left ) * (fukidashiDist - 98f) + Vector3.down * 163f;
                viewtext.width = 170;

                frameWidth = 16 + 172 + 12;
                frameHeight = 16 + 178 + 16;
            }
            else
            {
                textError = true;
                text = "（COに失敗しました）";
            }
        }

        // Plain text for types 1 and 11 and for failed stamps or CO. The label first resizes
        // freely so its natural width can be measured. A width of 392 or more is capped at 392,
        // and the label then grows in height so the text wraps.
        if( commentType == 1 || commentType == 11 || textError )
        {
            viewStamp.gameObject.SetActive( false );
            viewtext.overflowMethod = UILabel.Overflow.ResizeFreely;
            viewtext.text = text;
            viewtext.pivot = UIWidget.Pivot.TopLeft;
            
            if( viewtext.width >= 392 )
            {
                viewtext.overflowMethod = UILabel.Overflow.ResizeHeight;
                viewtext.width = 392;
            }

            if( own )
            {
                // The own bubble is right-aligned: the text's left edge sits at 189 minus its
                // printed width, so its right edge lands at 189. Other comments start at -189.
                viewtext.transform.localPosition = Vector3.right * (fukidashiDist - 10f - 5f - viewtext.printedSize.x) + Vector3.up * (offsetY - 14f);
            }
            else
            {
                viewtext.transform.localPosition = Vector3.left * (fukidashiDist - 10f - 5f) + Vector3.up * (offsetY - 14f);
            }
            
            // Line count and bubble size come from the printed size. For example, 300 by 48 at
            // font size 24 gives 2 lines, 16 + 300 + 12 = 328 wide and 16 + 48 + 14 = 78 high.
            fukidashiLine = Mathf.RoundToInt( viewtext.printedSize.y / viewtext.fontSize );
            frameWidth = 16 + Mathf.RoundToInt(viewtext.printedSize.x) + 12;
            frameHeight = 16 + (viewtext.fontSize * fukidashiLine) + 14;
        }
        
        // Applied for every type, so the full rect replaces any crop left by an earlier type 5
        // comment on this object.
        viewStamp.uvRect = uvRect;

        frame.Set( own , (GameConst.COM_GROUP)commentGroupId , (GameConst.FRAMETYPE)frameType , frameWidth , frameHeight , viewcontents );

        //DEATH装飾がある場合は埋め込む↓

        if( commentType == 21 )
        {
            // Type 21 text is set only here, after the layout above. It is centered at font size
            // 38, with the name and contents moved to the origin.
            this.viewStamp.gameObject.SetActive( false );
            this.viewStamp.transform.localPosition = Vector3.zero;
            this.viewtext.overflowMethod = UILabel.Overflow.ResizeFreely;
            this.viewtext.pivot = UIWidget.Pivot.Center;
            this.viewtext.fontSize = 38;
            this.viewtext.transform.localPosition = Vector3.zero;
            this.viewtext.text = text;
            this.viewname.transform.localPosition = Vector3.zero;
            this.viewcontents.transform.localPosition = Vector3.zero;
        }
    }

    protected override void OnActive()
    {
        if( needLoadStamp )
        {
                // A stamp load still marked pending when the object becomes active is requested
                // again, with the same stale-id check.
                JrAssetBundleManager.Instance.GetStampTextureAsync( stampGroupId , MasterStamp.Instance.GetData( stampId ).texName ,
                                                                    stampId , gameObject , (int id , Texture tex) => {
                        needLoadStamp = false;
                        if( stampId == id )
                        {
                                viewStamp.mainTexture = tex;
                                viewStamp.gameObject.SetActive(true);
                        }
                } );
        }
    }

    public override void FrameOut( float duration , float delay )
    {
        // Rows whose id is 0 or less stay where they are.
        if( id > 0 )
        {
            Vector3 targetPosition = Vector3.one;

            if( own )
            {
                // Own rows leave to the right and others to the left, by one full ScreenWidth from
                // the current position. A duration of 0 or less jumps there at once.
                targetPosition = Utility.setVectorX( transform.localPosition , transform.localPosition.x + SingletonMonoBehaviour<UIForward>.Instance.ScreenWidth );
            }
            else
            {
                targetPosition = Utility.setVectorX( transform.localPosition , transform.localPosition.x - SingletonMonoBehaviour<UIForward>.Instance.ScreenWidth );
            }
            if( duration > 0 )
            {
                MyTween.Add( gameObject , duration , delay ).Move( targetPosition , MyTween.EaseExpoIn , Space.Self );
            }
            else
            {
                transform.localPosition = targetPosition;
            }
        }
    }

    public override void FrameIn( float duration , float delay )
    {
        if( id > 0 )
        {
            // Returns to orgPosition, tweening only when the object is active and the duration is
            // positive; otherwise it snaps there.
            if( gameObject.activeSelf && duration > 0 )
            {
                MyTween.Add( gameObject , duration , delay ).Move( orgPosition , MyTween.EaseExpoOut , Space.Self );
            }
            else
            {
                transform.localPosition = orgPosition;
            }
        }
    }

    public override bool isInScreen( float objectY , Rect targetRect )
    {
        // Takes the bounds of all widgets under this row relative to its transform. The row counts
        // as in screen only when objectY plus the half height is at most targetRect.yMin and
        // objectY minus the half height is at least targetRect.yMax.
        Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds (transform);
        bool dist = targetRect.yMin >= objectY + bounds.extents.y && targetRect.yMax <= objectY - bounds.extents.y;
        SetInScreen( dist );

        return dist;
    }

    void SetInScreen( bool currentInScreen )
    {
        if( currentInScreen )
        {
            //==============================================================================
            // １フレーム目にSE鳴らすと大量発音でiPhone4が落ちる状態なので発音を遅らせている
            //==============================================================================
            countFrameInScreen ++;

            // The sound waits for the second consecutive visible call, and flagSound on the data
            // makes it play only once per comment.
            if( countFrameInScreen > 1 && !orgData.flagSound )
            {
                orgData.flagSound = true;
                // Wolf and grave comments never play a sound.
                bool playSound = orgData.commentGroupId != (int)GameConst.COM_GROUP.WOLF &&
                            !(orgData.commentGroupId == (int)GameConst.COM_GROUP.GRAVE);

                if( playSound )
                {
                    // Only one sound is chosen, in this order: CO, then stamp, then the frame
                    // sound for a type 1 comment with a positive user id.
                    if( coCharaId > 0 )
                    {
                        JrUtility.playCommnetCOSe();
                    }
                    else if( stampGroupId > 0 && stampId > 0 )
                    {
                        JrUtility.playCommnetStampSe( stampGroupId , stampId );
                    }
                    else if( orgData.commentType == 1 && orgData.userId > 0 )
                    {
                        JrUtility.playCommnetFrameSe( (GameConst.FRAMETYPE)orgData.frameType );
                    }
                }
            }
        }
        else
        {
            // Leaving the screen restarts the count, so the next appearance again waits one extra
            // call.
            countFrameInScreen = 0;
        }
    }
}
