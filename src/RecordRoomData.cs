/*
 * A scroll-list entry for a saved room, holding an id, a name and a date string. It is built from
 * values or read from a byte list. SetObject binds it to a row object and places that row by
 * yposition.
 */
using System.Collections.Generic;
using UnityEngine;

public class RecordRoomData : ScrollUnitData
{
    public RecordRoomData()
    {
    }

    /// <summary>
    /// Reads id, name and date in that order from offset 0; each Utility read advances offset, so
    /// the bytes have to be written in the same order.
    /// </summary>
    public RecordRoomData(List<byte> savedatas)
    {
        int offset = 0;

        this.roomId = Utility.ReadByteToInt(savedatas, ref offset);
        this.roomName = Utility.ReadByteToString(savedatas, ref offset);
        this.roomDate = Utility.ReadByteToString(savedatas, ref offset);
    }

    public RecordRoomData(int roomId, string roomName, string roomDate)
    {
        this.roomId = roomId;
        this.roomName = roomName;
        this.roomDate = roomDate;
    }

    public int roomId { get; private set; }
    public string roomName { get; private set; }
    public string roomDate { get; private set; }

    public override int getId()
    {
        return this.roomId;
    }

    public override void SetObject(GameObject messageTarget, ScrollUnitObject unitObject)
    {
        // Remembers which row object shows this entry.
        this.unitObject = unitObject;
        unitObject.Set(messageTarget, this);
        unitObject.ActiveObject(true);
        // Rows stack downward: a yposition of 120 puts the row at local y -120.
        unitObject.transform.localPosition = Vector3.down * this.yposition;
    }
}
