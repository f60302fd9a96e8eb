/*
 * A row view for a RecordRoomData that shows the room name and date. Each of its two buttons plays
 * the decision sound and sends this row to messageTarget, as OnTapRoomEnter or OnTapRoomDelete.
 * The target and id come from Set, which RecordRoomData.SetObject calls, so a tap before Set has
 * no target.
 */
using UnityEngine;

public class RecordRoomObject : ScrollUnitObject
{
    //ラベル
    [SerializeField] private UILabel roomname;
    [SerializeField] private UILabel roomdate;

    //ボタン
    [SerializeField] private MyInputDetector btn_enter;
    [SerializeField] private MyInputDetector btn_delete;


    private void Awake()
    {
        btn_enter.EntryTapAction(
            () => { SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION), false); },
            OnTapEnter);
        btn_delete.EntryTapAction(
            () => { SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION), false); },
            OnTapDelete);
    }

    void OnTapEnter()
    {
        this.messageTarget.SendMessage("OnTapRoomEnter", this, SendMessageOptions.DontRequireReceiver);
    }

    void OnTapDelete()
    {
        this.messageTarget.SendMessage("OnTapRoomDelete", this, SendMessageOptions.DontRequireReceiver);
    }

    public override void Set(GameObject messageTarget, ScrollUnitData unitData)
    {
        this.messageTarget = messageTarget;

        // The cast throws an InvalidCastException if any other kind of ScrollUnitData is passed.
        this.Set((RecordRoomData) unitData);
    }

    public void Set(RecordRoomData roomData)
    {
        // The row's id takes the room id, so a receiver of the tap messages can tell which room
        // the sent row shows.
        this.id = roomData.roomId;

        roomname.text = roomData.roomName;
        roomdate.text = roomData.roomDate;
    }
}
