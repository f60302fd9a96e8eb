/*
 * Builds the in-room menu dialog. It has buttons to leave, configure or delete the room, a set of
 * debug-only developer buttons, and, outside local games, a grid of glossary entries. OverStart
 * wires every button so that a tap plays the decision sound, closes the dialog and then calls the
 * matching public Action if one is set. SetRoomInfo switches between a short layout for local
 * games and a tall one with the glossary grid. It reuses glossary buttons across calls through the
 * same hide, pool and clone scheme as the other glossary dialogs.
 */
using UnityEngine;
using System.Collections.Generic;

public class DialogRoomMenu : DialogBase {

    [SerializeField] private UIWidget frame = null;
    [SerializeField] private MyInputDetector btn_leaveRoom = null;
    public System.Action onTapLeaveRoomAction;
    [SerializeField] private MyInputDetector btn_config = null;
    public System.Action onTapConfigAction;
    [SerializeField] private MyInputDetector btn_deleteRoom = null;
    public System.Action onTapDeleteRoomAction;

    [SerializeField] private MyInputDetector btn_devComJoin = null;
    public System.Action devComJoinAction;
    [SerializeField] private MyInputDetector btn_devCheck = null;
    public System.Action devCheckAction;
    [SerializeField] private MyInputDetector btn_devResult = null;
    public System.Action devResultAction;
    [SerializeField] private MyInputDetector btn_devStage = null;
    public System.Action devStageAction;
    [SerializeField] private MyInputDetector btn_devDrawEnd = null;
    public System.Action devDrawEndAction;
    [SerializeField] private MyInputDetector btn_devPhotonLog = null;
    public System.Action devPhotonLogAction;

    [SerializeField] private Transform glossaryAll = null;
    [SerializeField] private DialogGlossaryObject btn_glossary = null;
    public System.Action<int> onTapGlossaryAction;

    /// <summary>
    /// Hidden clones of btn_glossary kept for reuse; the template itself is always the first grid
    /// item and never goes in either list.
    /// </summary>
    private List<DialogGlossaryObject> poolObjects = new List<DialogGlossaryObject>();
    private List<DialogGlossaryObject> viewObjects = new List<DialogGlossaryObject>();

    protected override void OverStart()
    {
        // Each handler closes the dialog before calling its Action, so callers start from a hidden
        // menu.
        this.btn_leaveRoom.EntryTapAction(() => {
            this.PlaySe(SoundStore.LIST.SE_DECISION);

        }, () => {
            this.CloseDialog();

            if (this.onTapLeaveRoomAction != null)
            {
                this.onTapLeaveRoomAction();
            }
        });
        this.btn_config.EntryTapAction(() => {
            this.PlaySe(SoundStore.LIST.SE_DECISION);
        }, () => {

            this.CloseDialog();
            
            if(this.onTapConfigAction != null)
            {
                this.onTapConfigAction();
            }
        });
        this.btn_deleteRoom.EntryTapAction(() => {
            this.PlaySe(SoundStore.LIST.SE_DECISION);
        }, () => {

            this.CloseDialog();
            
            if (this.onTapDeleteRoomAction != null)
            {
                this.onTapDeleteRoomAction();
            }
        });

       

        this.btn_devComJoin.EntryTapAction(() => {
            this.PlaySe(SoundStore.LIST.SE_DECISION);
        }, () => {

            this.CloseDialog();

            if (this.devComJoinAction != null)
            {
                this.devComJoinAction();
            }
        });
        this.btn_devCheck.EntryTapAction(() => {
            this.PlaySe(SoundStore.LIST.SE_DECISION);
        }, () => {

            this.CloseDialog();

            if (this.devCheckAction != null)
            {
                this.devCheckAction();
            }
        });
        this.btn_devResult.EntryTapAction(() => {
            this.PlaySe(SoundStore.LIST.SE_DECISION);
        }, () => {

            this.CloseDialog();

            if (this.devResultAction != null)
            {
                this.devResultAction();
            }
        });
        this.btn_devStage.EntryTapAction(() => {
            this.PlaySe(SoundStore.LIST.SE_DECISION);
        }, () => {

            this.CloseDialog();

            if (this.devStageAction != null)
            {
                this.devStageAction();
            }
        });
        this.btn_devDrawEnd.EntryTapAction(() => {
            this.PlaySe(SoundStore.LIST.SE_DECISION);
        }, () => {

            this.CloseDialog();

            if (this.devDrawEndAction != null)
            {
                this.devDrawEndAction();
            }
        });
        this.btn_devPhotonLog.EntryTapAction(() => {
            this.PlaySe(SoundStore.LIST.SE_DECISION);
        }, () => {

            this.CloseDialog();

            if (this.devPhotonLogAction != null)
            {
                this.devPhotonLogAction();
            }
        });
        // The developer buttons appear only when APP_DEBUG is set, the build is a debug build and
        // the game is not local. This is checked once, in OverStart.
        this.btn_devComJoin.gameObject.SetActive(BuildConst.APP_DEBUG && Debug.isDebugBuild && !TemporaryData.Instance.IsLocalGame());
        this.btn_devCheck.gameObject.SetActive(BuildConst.APP_DEBUG && Debug.isDebugBuild && !TemporaryData.Instance.IsLocalGame());
        this.btn_devResult.gameObject.SetActive(BuildConst.APP_DEBUG && Debug.isDebugBuild && !TemporaryData.Instance.IsLocalGame());
        this.btn_devStage.gameObject.SetActive(BuildConst.APP_DEBUG && Debug.isDebugBuild && !TemporaryData.Instance.IsLocalGame());
        this.btn_devDrawEnd.gameObject.SetActive(BuildConst.APP_DEBUG && Debug.isDebugBuild && !TemporaryData.Instance.IsLocalGame());
        this.btn_devPhotonLog.gameObject.SetActive(BuildConst.APP_DEBUG && Debug.isDebugBuild && !TemporaryData.Instance.IsLocalGame());
    }

    public void SetRoomInfo(bool isPhotonOwner, bool isLocalGame, List<int> glossarys)
    {
        this.btn_devComJoin.GetComponent<NGUIButton>().SetActive(isPhotonOwner, isPhotonOwner);
        // A local game gets a 140-unit frame with the top buttons at y = 0 and no glossary.
        // Otherwise the frame is 840 units, the buttons sit at y = 347 and the glossary area is
        // shown.
        if ( isLocalGame)
        {
            this.frame.height = 140;

            btn_leaveRoom.transform.localPosition = btn_leaveRoom.transform.localPosition.setVectorY(0);
            btn_config.transform.localPosition = btn_config.transform.localPosition.setVectorY(0);
            btn_deleteRoom.transform.localPosition = btn_deleteRoom.transform.localPosition.setVectorY(0);
            btn_close.transform.localPosition = btn_close.transform.localPosition.setVectorY(20);
            this.glossaryAll.gameObject.SetActive(false);

        }
        else
        {
            this.frame.height = 840;

            btn_leaveRoom.transform.localPosition = btn_leaveRoom.transform.localPosition.setVectorY(347);
            btn_config.transform.localPosition = btn_config.transform.localPosition.setVectorY(347);
            btn_deleteRoom.transform.localPosition = btn_deleteRoom.transform.localPosition.setVectorY(347);
            btn_close.transform.localPosition = btn_close.transform.localPosition.setVectorY(368);
            this.glossaryAll.gameObject.SetActive(true);

        }

            


        // Local games show only leave and config, at -110 and 110. Online games place leave,
        // delete and config at -200, -26 and 147.
        if (isLocalGame)
        {
            this.btn_leaveRoom.transform.localPosition = this.btn_leaveRoom.transform.localPosition.setVectorX(-110);
            this.btn_config.transform.localPosition = this.btn_config.transform.localPosition.setVectorX(110);
            this.btn_deleteRoom.gameObject.SetActive(false);
        }
        else
        {
            this.btn_leaveRoom.transform.localPosition = this.btn_leaveRoom.transform.localPosition.setVectorX(-200);
            this.btn_config.transform.localPosition = this.btn_config.transform.localPosition.setVectorX(147);
            this.btn_deleteRoom.transform.localPosition = this.btn_deleteRoom.transform.localPosition.setVectorX(-26);
            this.btn_deleteRoom.gameObject.SetActive(true);
            // The delete button is always visible online, and isPhotonOwner is passed to its
            // NGUIButton.SetActive as the first argument.
            this.btn_deleteRoom.GetComponent<NGUIButton>().SetActive(isPhotonOwner, true);
        }

        // The glossarys list is read only in this branch, so nothing in a local game's call
        // touches it.
        if ( !isLocalGame)
        {
            foreach (DialogGlossaryObject relateObj in viewObjects)
            {
                relateObj.gameObject.SetActive(false);
                poolObjects.Add(relateObj);
            }

            viewObjects.Clear();
            // The template stays visible only if at least one glossary id exists; with an empty
            // list the grid is hidden completely.
            this.btn_glossary.gameObject.SetActive(glossarys.Count > 0);


            List<int> list = new List<int>(glossarys);

            // The grid is filled from a reversed copy, so the caller's list is left unchanged and
            // its last id takes the first slot.
            list.Reverse();
            int listCount = 0;

            foreach (int glossaryId in list)
            {
                DialogGlossaryObject relateObjct = null;
                if (listCount == 0)
                {
                    relateObjct = this.btn_glossary;
                }
                else
                {
                    if (poolObjects.Count > 0)
                    {
                        relateObjct = poolObjects[0];
                        poolObjects.RemoveAt(0);
                    }
                    else
                    {
                        relateObjct = GameObject.Instantiate<DialogGlossaryObject>(this.btn_glossary, this.btn_glossary.transform.parent);
                        relateObjct.transform.localScale = Vector3.one;
                        relateObjct.gameObject.layer = this.btn_glossary.gameObject.layer;
                    }
                    viewObjects.Add(relateObjct);
                }
                relateObjct.gameObject.SetActive(true);
                // Same four-column grid as the glossary dialog but moved 75 units down; for
                // example listCount 4 is column 0, row 1, giving (-228, -155).
                relateObjct.transform.localPosition = ((Vector3.right * (-228f + 152f * (listCount % 4))) + (Vector3.down * (75 + (80f * (listCount / 4)))));
                relateObjct.SetInfo(glossaryId);
                relateObjct.OnTapAction = this.onTapGlossaryAction;
                listCount++;
            }
        }
    }
}
