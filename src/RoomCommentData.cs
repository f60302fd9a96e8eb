/*
 * Holds one room chat comment as scroll-list data. The constructor fills the read-only fields and
 * keeps the received text in both orgComment and comment, so the shown text can be replaced and
 * later restored. SetObject binds the data to a pooled ScrollUnitObject, which reads the data back
 * in its own Set. The receive time and delay drive PassDelay, and rowId doubles as the list id.
 */
using UnityEngine;
using System;

public class RoomCommentData : ScrollUnitData
{
    public int userId{ get; private set; }
    public int playerId{ get; private set; }
    public string userName{ get; private set; }
    public int commentGroupId{ get; private set; }
    public GameConst.TALENT_MASTER showTalentId{ get; private set; }
    public int[] showUserIds{ get; private set; }
    public int commentDay{ get; private set; }
    public int commentType{ get; private set; }
    public int frameType{ get; private set; }
    public string orgComment{ get; private set; }
    public string comment{ get; private set; }
    public string date{ get; private set; }
    public bool showGrave{ get; private set; }
    public int commentExParam{ get; private set; }
    /// <summary>
    /// Returned by getId and copied into the object's id by RoomCommentObject.Set. Objects whose id
    /// is 0 or less are never slid in or out.
    /// </summary>
    public int rowId;
    /// <summary>
    /// Kept on the data rather than the object, so the comment sound plays once per comment even
    /// when the list binds this data to another object.
    /// </summary>
    public bool flagSound;
    public bool createdOnce;
    public int devCntId;

    float delayTime;
    float receiveTime;

    public void SetOrgComment()
    {
        comment = orgComment;
    }

    public void UpdateComment( string updateComment )
    {
        comment = updateComment;
    }

    /// <summary>
    /// True once more than delayTime seconds of Time.time have passed since receiveTime. With
    /// receiveTime 10 and delay 3, it is true only after 13.
    /// </summary>
    public bool PassDelay{ get { return Time.time - receiveTime > delayTime;} }

    /// <summary>
    /// DateTime.Parse throws on a string it cannot read. The result keeps only the 24-hour hours
    /// and minutes.
    /// </summary>
    public string viewDate{ get { return System.DateTime.Parse(date).ToString("HH:mm");} }

    public RoomCommentData()
    {
    }

    public RoomCommentData( 
                           int userId , int playerId , string userName ,
                           int commentGroupId , GameConst.TALENT_MASTER showTalentId , int[] showUserIds ,
                           bool showGrave ,
                           int commentDay , int commentType , int frameType ,
                           string comment , string date , int commentExParam ,
                           int delay , float receiveTime )
    {
        this.userId = userId;
        this.playerId = playerId;
        this.userName = userName;

        this.commentGroupId = commentGroupId;
        this.showTalentId = showTalentId;
        this.showUserIds = showUserIds;

        this.showGrave = showGrave;

        this.commentDay = commentDay;
        this.commentType = commentType;
        this.frameType = frameType;
        this.orgComment = comment;
        this.comment = comment;
        this.date = date;

        this.commentExParam = commentExParam;

        this.delayTime = delay;
        this.receiveTime = receiveTime;
    }

    public override int getId()
    {
        return rowId;
    }

    public override void SetObject( GameObject messageTarget , ScrollUnitObject unitObject )
    {
        this.unitObject = unitObject;
        unitObject.Set( messageTarget , this );
        unitObject.ActiveObject( true );

        ReflectPosition();
    }
}
