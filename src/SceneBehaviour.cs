/*
 * Shared base for scene scripts. It handles scene start-up sequencing, joining the Photon lobby
 * and rejoining an interrupted room, and master-data refresh. It also covers screenshots,
 * purchases, rewarded videos, maintenance checks, and name or icon changes. Start-up runs
 * ExecStart, which waits for LateExecStart to clear waitFade and for the screen fade to finish
 * before it starts CompExecStart. Most network steps are coroutines that share the enumWait and
 * enumSuccess flags: a request's callbacks clear enumWait, and the coroutine polls it once per
 * frame. Because the flags are shared, two such coroutines running at once on the same object
 * would interfere with each other.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;
using System.Text;
using Zensatra.Ad;

public class SceneBehaviour : BaseMonoBehaviour
{
    /// <summary>
    /// Cameras registered with the gesture manager at scene start, each paired with the layer mask
    /// it should detect on.
    /// </summary>
    [SerializeField] private List<RefCamera> activateRefCameras = null;
    [SerializeField] protected AudioClip bgm;

    /// <summary>
    /// Holds ExecStart back until LateExecStart, or a subclass override of it, sets this to false.
    /// </summary>
    public bool waitFade { get; protected set; }
    protected void ActivationRefCameras() {
        foreach (RefCamera refCamera in activateRefCameras) {
            // The layer mask is cast to int because AddRefCamera takes the mask as an int.
            SingletonMonoBehaviour<FingerGestureManager>.Instance.AddRefCamera(refCamera.camera, (int)refCamera.detectLayerMask);
        }
    }

    protected override IEnumerator ExecStart()
    {
        // Waits one frame before touching anything, so other objects in the scene have run their
        // own start-up first.
        yield return null;
        // Set before LateExecStart starts; the base LateExecStart clears it at once. An override
        // that never sets it to false leaves ExecStart waiting forever.
        waitFade = true;
        ActivationRefCameras();
        // Started by name, so a subclass override of LateExecStart is the one that runs.
        StartCoroutine("LateExecStart");

        while (waitFade) { yield return null; }
        // Even after waitFade clears, CompExecStart is held until the global fade has finished.
        while (SingletonMonoBehaviour<Fade>.Instance.fading) { yield return null; }

        StartCoroutine("CompExecStart");
    }

    /// <summary>
    /// Default implementation releases ExecStart immediately. Overrides that need to load something
    /// before the fade ends should clear waitFade only when they are done.
    /// </summary>
    protected virtual IEnumerator LateExecStart() {
        waitFade = false;
        yield return null;
    }

    protected virtual IEnumerator CompExecStart()
    {
        yield return null;
    }

    protected virtual IEnumerator ConnectPhoton()
    {
        // Clears the utility's log list and reinitialises it on every call, even when the client
        // is already in a lobby and nothing else happens.
        SingletonMonoBehaviour<JrPhotonUtility>.Instance.devlogs.Clear();
        SingletonMonoBehaviour<JrPhotonUtility>.Instance.Initialize();

        // All of the connection work is skipped when the client is already in a lobby.
        if (!PhotonManager.InLobby())
        {
            SingletonMonoBehaviour<Loading>.Instance.Show(true, true);
            // One start time covers both the connect wait and the lobby wait. The 15-second limit
            // is therefore the total for both: if connecting takes 10 s, the lobby join has only 5
            // s left.
            float connectStartTime = Time.time;
            PhotonManager.Connect(JrUtility.photonAuthValue(UserStatus.Instance.id_user));
            while (!PhotonManager.OnConnect()) {
                // On timeout, the client disconnects, hides the loading indicator and resets the
                // utility. It then shows a dialog whose only button returns to the title scene.
                if ((Time.time - connectStartTime) > 15.0f) {
                    PhotonManager.Disconnect();
                    SingletonMonoBehaviour<Loading>.Instance.Show(false, false);
                    SingletonMonoBehaviour<JrPhotonUtility>.Instance.Reset();
                    SingletonMonoBehaviour<ErrorDialog>.Instance.ShowDialog(
                        "通信が切断されました\nタイトルへ戻ります",
                        ErrorDialog.ButtonText.TITLE,
                        ()=> {
                            SceneController.instance.NextScene(SceneController.SCENE.TITLE);
                        }
                    );
                    yield break;
                }
                yield return null;
            }

            // Issued only after OnConnect reports true, because a lobby can only be joined once
            // connected.
            JoinLobbyRequest();

            while (!PhotonManager.InLobby()) {
                if ((Time.time - connectStartTime) > 15.0f) {
                    PhotonManager.Disconnect();
                    SingletonMonoBehaviour<Loading>.Instance.Show(false, false);
                    SingletonMonoBehaviour<JrPhotonUtility>.Instance.Reset();
                    SingletonMonoBehaviour<ErrorDialog>.Instance.ShowDialog(
                        "通信が切断されました\nタイトルへ戻ります",
                        ErrorDialog.ButtonText.TITLE,
                        ()=> {
                            SceneController.instance.NextScene(SceneController.SCENE.TITLE);
                        }
                    );
                    yield break;
                }
                yield return null;
            }

            // Player id and name are set only after the lobby is reached, followed by handler
            // initialisation.
            JrPhotonUtility.SetPlayerId(UserStatus.Instance.id_user);
            PhotonManager.SetPlayerName(UserStatus.Instance.name_user);
            JrPhotonHandler.Instance.Init();
            SingletonMonoBehaviour<Loading>.Instance.Show(false, false);
        }
    }

    protected void JoinLobbyRequest()
    {
        // Picks the lobby from the current game mode. When no mode is set, it logs a warning and
        // falls back to the world lobby.
        if (TemporaryData.Instance.IsWorldGame()) {
            JrPhotonUtility.JoinWorldLobby();
        } else if (TemporaryData.Instance.IsListGame()) {
            JrPhotonUtility.JoinFriendLobby();
        } else if (TemporaryData.Instance.IsKeywordGame()) {
            JrPhotonUtility.JoinKeywordLobby();
        } else {
            Debug.LogWarning("[WARN]GameMode Is Not Selected");
            JrPhotonUtility.JoinWorldLobby();
        }
    }

    /// <summary>
    /// Checks whether the player still belongs to a room recorded in joinRoomId. If they do, it
    /// moves to the room scene. If not, it cancels the join on the server and clears the stored
    /// room ids. A progress dialog stays visible for at least 2 seconds in the failure case.
    /// </summary>
    protected virtual IEnumerator ConnectBreakGame()
    {
        SingletonMonoBehaviour<Loading>.Instance.SetPosition(Loading.POSITION.RB);
        SingletonMonoBehaviour<Loading>.Instance.Show(true, true);
        SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("参加中の屋敷がないか\n確認しています");

        // enumTime marks the start so the failure path can pad the dialog out to 2 seconds.
        enumTime = Time.time;
        enumWait = true;
        enumSuccess = false;
        string searchRoomName = string.Empty;

        if (TemporaryData.Instance.IsWorldGame()) {
            searchRoomName = JrPhotonUtility.wolrdRoomName(TemporaryData.Instance.joinRoomId);
        } else if (TemporaryData.Instance.IsListGame()) {
            searchRoomName = JrPhotonUtility.friendRoomName(TemporaryData.Instance.joinRoomId);
        } else if (TemporaryData.Instance.IsKeywordGame()) {
            // Keyword games look the room up by the user's last keyword instead of by joinRoomId.
            searchRoomName = JrPhotonUtility.keywordRoomName(UserStatus.Instance.last_friend_keyword);
        }

        PhotonManager.JoinRoom(searchRoomName, (r)=> {
            // enumSuccess stays false unless the join callback reports true.
            if (r) { enumSuccess = true; }
            enumWait = false;
        });
        while (enumWait) { yield return null; }

        if (enumSuccess) {
            bool leaveRoom = false;

            // Even a successful join is undone when the room is empty, when this user is on the
            // room's NG user list, or when the room id does not match joinRoomId.
            if (PhotonNetwork.room != null)
            {
                if (PhotonNetwork.room.playerCount == 0)
                {
                    leaveRoom = true;
                }
                else if (JrPhotonUtility.GetRoomNGUserList() != null && JrPhotonUtility.GetRoomNGUserList().Contains(UserStatus.Instance.id_user))
                {
                    leaveRoom = true;
                }
                else if (JrPhotonUtility.GetRoomId() != TemporaryData.Instance.joinRoomId)
                {
                    leaveRoom = true;
                }
            }

            if (leaveRoom)
            {
                enumWait = true;
                // The leave callback also clears enumSuccess, so a room left here falls through to
                // the cancel path below.
                PhotonManager.LeaveRoom(() => {
                    enumWait = false;
                    enumSuccess = false;
                });
                while (enumWait) { yield return null; }
            }
        }

        if (enumSuccess)
        {
            SingletonMonoBehaviour<ForwardDialog>.Instance.SetActive(false);
            // joinRoomId becomes the entered room. The update flags and the boot error record are
            // cleared and saved before the scene change.
            TemporaryData.Instance.enterRoomId = TemporaryData.Instance.joinRoomId;
            TemporaryData.Instance.flagUpdateResourceData = false;
            TemporaryData.Instance.flagUpdateMasterData = false;
            BootError.Instance.ClearBootError();
            BootError.Instance.Save();
            SingletonMonoBehaviour<Loading>.Instance.Show(false, false, true);
            // _ProgressRoom stops all coroutines on this object before changing scene. The wait
            // loop that follows keeps the coroutine parked, so it does not reach the loading
            // cleanup at the end.
            _ProgressRoom();
            enumWait = true;
            while (enumWait) { yield return null; }
        } else {
            enumWait = true;
            // Both the success and the error callback only release the wait, so the ids below are
            // cleared whatever the cancel request returns.
            HttpConnecter.ConnectRoomJoinCacnel(TemporaryData.Instance.joinRoomId, true, (r)=> {
                enumWait = false;
            }, (r, c)=> {
                enumWait = false;
            });
            while (enumWait) { yield return null; }

            // Pads the wait to 2 seconds from enumTime. For example, if the cancel request returns
            // 0.6 s after the start, this waits about 1.4 s more before the dialog closes.
            while ((Time.time - enumTime) < 2.0f) { yield return null; }
            SingletonMonoBehaviour<ForwardDialog>.Instance.SetActive(false);
            TemporaryData.Instance.joinRoomId = 0;
            TemporaryData.Instance.enterRoomId = 0;
        }

        SingletonMonoBehaviour<Loading>.Instance.Show(false, false, true);
        SingletonMonoBehaviour<Loading>.Instance.SetPosition(Loading.POSITION.CENTER);
    }

    /// <summary>
    /// Stops every coroutine on this behaviour, including the one that called it, then loads the
    /// room scene.
    /// </summary>
    protected virtual void _ProgressRoom()
    {
        StopAllCoroutines();
        SceneController.instance.NextScene(SceneController.SCENE.ROOM);
    }

    /// <summary>
    /// Fetches master data, then saves each master table whose version in TemporaryData is above
    /// zero and records that version in UserStatus. UserStatus is saved once if any table was
    /// saved.
    /// </summary>
    protected IEnumerator _GetMaster()
    {
        enumWait = true;
        HttpConnecter.ConnectGetMaster((r)=> {
            enumWait = false;
        }, (r, c)=> {
            enumWait = false;
        });
        while (enumWait) { yield return null; }
        // Parsing continues after the request returns; the counter must reach zero before the
        // parsed tables are saved.
        while (SingletonMonoBehaviour<HttpConnecter>.Instance.enumCountParseMaster > 0) { yield return null; }

        bool flagSaveUserStatus = false;

        // A version of zero or below means the table was not updated, so it is neither saved nor
        // recorded.
        if (TemporaryData.Instance.mst_versionDefine > 0)
        {
            MasterDefine.Instance.SaveMaster();
            UserStatus.Instance.setMasterDefineVersion(TemporaryData.Instance.mst_versionDefine);
            flagSaveUserStatus = true;
        }
        if (TemporaryData.Instance.mst_versionCharacter > 0)
        {
            MasterCharacter.Instance.SaveMaster();
            UserStatus.Instance.setMasterCharacterVersion(TemporaryData.Instance.mst_versionCharacter);
            flagSaveUserStatus = true;
        }
        if (TemporaryData.Instance.mst_versionPlayer > 0)
        {
            MasterPlayer.Instance.SaveMaster();
            UserStatus.Instance.setMasterPlayerVersion(TemporaryData.Instance.mst_versionPlayer);
            flagSaveUserStatus = true;
        }
        if (TemporaryData.Instance.mst_versionExplain > 0)
        {
            MasterExplain.Instance.SaveMaster();
            UserStatus.Instance.setMasterExplainVersion(TemporaryData.Instance.mst_versionExplain);
            flagSaveUserStatus = true;
        }
        if (TemporaryData.Instance.mst_versionStamp > 0)
        {
            MasterStamp.Instance.SaveMaster();
            UserStatus.Instance.setMasterStampVersion(TemporaryData.Instance.mst_versionStamp);
            flagSaveUserStatus = true;
        }
        if (TemporaryData.Instance.mst_versionNgword > 0)
        {
            MasterNgword.Instance.SaveMaster();
            UserStatus.Instance.setMasterNgwordVersion(TemporaryData.Instance.mst_versionNgword);
            flagSaveUserStatus = true;
        }
        if (TemporaryData.Instance.mst_versionThemeword > 0)
        {
            MasterThemeword.Instance.SaveMaster();
            UserStatus.Instance.setMasterThemewordVersion(TemporaryData.Instance.mst_versionThemeword);
            flagSaveUserStatus = true;
        }
        if (TemporaryData.Instance.mst_versionShop > 0)
        {
            MasterShop.Instance.SaveMaster();
            UserStatus.Instance.setMasterShopVersion(TemporaryData.Instance.mst_versionShop);
            flagSaveUserStatus = true;
        }
        if (TemporaryData.Instance.mst_versionEvent > 0)
        {
            MasterEvent.Instance.SaveMaster();
            UserStatus.Instance.setMasterEventVersion(TemporaryData.Instance.mst_versionEvent);
            flagSaveUserStatus = true;
        }

        if (flagSaveUserStatus)
        {
            // mst_version_first is set to 1 whenever at least one table was saved in this call.
            UserStatus.Instance.mst_version_first = 1;
            UserStatus.Instance.Save();
        }
    }

    /// <summary>
    /// Guards _ScreenShot against running twice at once; every exit path after the guard is set
    /// resets it.
    /// </summary>
    bool isScreenShot = false;
    protected IEnumerator _ScreenShot()
    {
        // A second request while one is in progress simply ends.
        if (isScreenShot) { yield break; }
        isScreenShot = true;

        string tmpFileName = "tmp.png";
        // CaptureScreenshot is given a bare file name, and the file is then looked for under
        // persistentDataPath.
        string tmpFilePath = Application.persistentDataPath + "/tmp.png";
        // A leftover file from an earlier capture is deleted first, so the existence check below
        // only sees the new capture.
        if (File.Exists(tmpFilePath)) { File.Delete(tmpFilePath); yield return null; }

        Application.CaptureScreenshot(tmpFileName);

        float start = Time.time;
        // The capture is written asynchronously; if the file does not appear within 2 seconds,
        // error dialog [1] is shown.
        while (!File.Exists(tmpFilePath))
        {
            if ((Time.time - start) > 2.0f) {
                isScreenShot = false;
                SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("スクリーンショットを撮影するのに\n失敗しました[1]");
                yield break;
            }
            yield return null;
        }

        bool wait = true;
        bool success = false;
        string rcode = string.Empty;
        start = Time.time;
        PluginUtility.instance.SaveScreenShot(tmpFilePath, (rc) => {
            wait = false;
            // A null, empty or "SUCCESS" result code counts as success; any other code is shown in
            // debug builds.
            success = string.IsNullOrEmpty(rc) || "SUCCESS".CompareTo(rc) == 0;
            rcode = rc;
        });
        // Stops waiting after 2 seconds. If the callback has not fired by then, success is still
        // false and the failure dialog is shown.
        while (wait && ((Time.time - start) < 2.0f)) { yield return null; }

        if (!success) {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("スクリーンショットを撮影するのに");
            sb.Append("失敗しました[2]");
            // iPhone and macOS editor builds add instructions for enabling photo access for the
            // app in the privacy settings.
            if (Application.platform == RuntimePlatform.IPhonePlayer
            || Application.platform == RuntimePlatform.OSXEditor) {
                sb.AppendLine();
                sb.AppendLine();
                sb.AppendLine("何度も失敗する場合は");
                sb.AppendLine("iPhoneの設定をご確認ください。");
                sb.AppendLine("[設定]→[プライバシー]→[写真]");
                sb.Append("から「");
                sb.Append("人狼ジャッジメント");
                sb.AppendLine("」の設定を");
                sb.Append("「オン」にしてください。");
            }
            if (BuildConst.APP_DEBUG) {
                sb.AppendLine();
                sb.Append(rcode);
            }
            SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog(ForwardDialog.TYPE.OK, sb.ToString(), ForwardDialog.ButtonText.OK, ForwardDialog.ButtonText.NULL);
        }
        else
        {
            SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_SCREENSHOT));
            SingletonMonoBehaviour<Fade>.Instance.Flush();
            // The temporary file is deleted only on success; after a failure it stays until the
            // next capture removes it.
            File.Delete(tmpFilePath);
        }

        isScreenShot = false;
    }

    /// <summary>
    /// Runs a purchase of articleId through the server. The user's choice reaches the caller
    /// through endAction(true/false). On iPhone, an already-owned product leads instead to
    /// toRestoreAction.
    /// </summary>
    protected IEnumerator _Purchase(int articleId, Action<bool> endAction, Action toRestoreAction)
    {
        // Purchasing is switched off when the platform's master value is above the app version.
        // For example, a value of 120 against APP_VERSION 110 blocks the purchase.
        string key = (Application.platform == RuntimePlatform.Android) ? "shp_opn_and" : "shp_opn_ios";
        if (MasterDefine.Instance.GetIntValue(key) > BuildConst.APP_VERSION) {
            SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("大変申し訳ありませんが\n現在一時的に課金機能を\n停止させていただいております\nご了承下さい");
            yield break;
        }

        string productCode = MasterShop.Instance.GetData(articleId).code;
        if (string.IsNullOrEmpty(productCode))
        {
            SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("商品が存在しません", ()=> {
                endAction(false);
            });
            yield break;
        }

        // A product the store still reports as owned is not bought again.
        if (Zensatra.IAP.IAPManager.instance.TillHaveProduct(productCode))
        {
            sb = new System.Text.StringBuilder();
            sb.AppendLine("既に購入済みの商品です");

            if (Application.platform == RuntimePlatform.IPhonePlayer) {
                sb.AppendLine("ダイアログ下部にある");
                sb.Append("役職購入の復元をお試しください");
                SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog(sb.ToString(), ()=>{
                    if (toRestoreAction != null) {
                        toRestoreAction();
                    }
                });
            } else {
                sb.Append("アプリの再起動をお試しください");
                SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog(sb.ToString(), ()=>{
                    endAction(false);
                });
            }
            yield break;
        }

        // Resume reconnection is suspended during the purchase and restored to its earlier value
        // at the end.
        bool flagResume = SingletonMonoBehaviour<ResumeChecker>.Instance.resumeConnect;
        SingletonMonoBehaviour<ResumeChecker>.Instance.resumeConnect = false;
        SingletonMonoBehaviour<Loading>.Instance.Show(true, true);

        enumWait = true;
        enumSuccess = true;
        // Starts at 200 and is overwritten by whichever callback fires. Only this code, not
        // enumSuccess, picks the dialog below.
        int returnCode = 200;
        HttpConnecter.ConnectPurchase(articleId, (rc)=> {
            enumWait = false;
            returnCode = rc;
        }, (rc, t)=> {
            enumWait = false;
            enumSuccess = false;
            returnCode = rc;
        });
        while (enumWait) { yield return null; }

        switch (returnCode) {
            case 200: SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("購入に成功しました", ()=> {
                endAction(true);
            }); break;

            // Codes 342 and 344 both mean the product does not exist.
            case 342:
            case 344: SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("商品が存在しません\n[" + returnCode + "]", ()=> {
                endAction(false);
            }); break;

            case 343: SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("制限を超えた購入のため\n実行できません\n[" + returnCode + "]", ()=> {
                endAction(false);
            }); break;

            default: SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("購入に失敗しました\nアプリの再起動をお試しください\n[" + returnCode + "]", ()=> {
                endAction(false);
            }); break;
        }

        SingletonMonoBehaviour<Loading>.Instance.Show(false, false);
        SingletonMonoBehaviour<ResumeChecker>.Instance.resumeConnect = flagResume;
    }

    /// <summary>
    /// Starts a rewarded video on the server, plays the ad if one is ready, and then reports the
    /// end to the server. endAction runs only when the end request's success callback fired.
    /// </summary>
    protected IEnumerator _showReward(Action endAction) {
        SingletonMonoBehaviour<Loading>.Instance.Show(true, true);

        enumWait = true;
        enumSuccess = true;
        HttpConnecter.ConnectRewardStart((r)=> {
            enumWait = false;
        }, (r, c)=> {
            enumWait = false;
            enumSuccess = false;
        });
        while (enumWait) { yield return null; }

        if (enumSuccess)
        {
            // A transport success with a non-200 code still counts as a failure to start.
            if (SingletonMonoBehaviour<HttpConnecter>.Instance.return_code != 200) {
                SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog(
                    "動画視聴を開始できませんでした\n[" + SingletonMonoBehaviour<HttpConnecter>.Instance.return_code + "]"
                );
                enumSuccess = false;
                SingletonMonoBehaviour<Loading>.Instance.Show(false, false);
            }
        }

        if (!enumSuccess) { yield break; }

        SingletonMonoBehaviour<ResumeChecker>.Instance.resumeConnect = false;
        // While the video plays, the Photon background timeout is raised to 180 s and resume
        // reconnection is switched off. Both are restored below.
        PhotonNetwork.BackgroundTimeout = 180.0f;
        // When no movie is ready, the end request is still sent without anything being shown.
        if (AdManager.instance.IsReadyMovie())
        {
            enumWait = true;
            AdManager.instance.ShowMovie((r)=> {
                enumWait = false;
            });
            while (enumWait) { yield return null; }
        }

        enumWait = true;
        enumSuccess = true;
        HttpConnecter.ConnectRewardEnd((r)=> {
            enumWait = false;
        }, (r, c)=> {
            enumWait = false;
            enumSuccess = false;
        });
        while (enumWait) { yield return null; }

        if (enumSuccess)
        {
            if (SingletonMonoBehaviour<HttpConnecter>.Instance.return_code == 200) {
                // enumWait is held until the recovery dialog is closed. That wait happens after
                // the loading indicator and network settings are restored below.
                enumWait = true;
                SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("ライフを１個回復しました。", ()=> {
                    enumWait = false;
                });
            } else {
                SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog(
                    "動画視聴を完了できませんでした\n[" + SingletonMonoBehaviour<HttpConnecter>.Instance.return_code + "]"
                );
            }
        }

        SingletonMonoBehaviour<Loading>.Instance.Show(false, false);
        PhotonNetwork.BackgroundTimeout = 5.0f;
        SingletonMonoBehaviour<ResumeChecker>.Instance.resumeConnect = true;
        while (enumWait) { yield return null; }

        // enumSuccess remains true when the end request returns a non-200 code, so endAction still
        // runs in that case.
        if (enumSuccess) {
            if (endAction != null) endAction();
        }
    }

    /// <summary>
    /// Returns true when it is fine to continue. During maintenance, it shows a dialog that quits
    /// the app. Shortly before maintenance, it returns false and lets the dialog's buttons set
    /// enumSuccess (continue or not) and clear enumWait. Setting enumWait beforehand and waiting on
    /// it is left to the caller.
    /// </summary>
    protected bool CheckMaint()
    {
        if (Maint.Instance.InMaint())
        {
            SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("現在メンテナンス中です\nアプリを終了します", () => {
                Application.Quit();
            });
            return false;
        }
        else if (Maint.Instance.PrevMaint())
        {
            int minute = Maint.Instance.GetMinuteToMaint();
            // If the pre-maintenance minute count is zero or below, no dialog is shown and the
            // method returns true.
            if (minute > 0)
            {
                SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("メンテナンス開始まで\nあと" + minute + "分です\nこのまま続けますか？", () => {
                    enumWait = false;
                    enumSuccess = true;
                }, () => {
                    enumWait = false;
                    enumSuccess = false;
                });
                return false;
            }
        }

        return true;
    }

    [SerializeField] private DialogConfirmChangeName dialog_confirmChangeName;

    /// <summary>
    /// Runs execAction only when online and name changes are not banned for this account; otherwise
    /// it shows the reason.
    /// </summary>
    protected void _ConfirmChangeName(Action execAction)
    {
        if (SingletonMonoBehaviour<HttpConnecter>.Instance.playOffline) {
            SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("通信できる場所でないと\n選択できません");
            return;
        }
        if (UserStatus.Instance.isBanName) {
            SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("禁止行為が確認されたため\nこのアカウントでは\n名前が変更できません");
            return;
        }

        if (execAction != null) execAction();
    }

    /// <summary>
    /// Confirms and submits a new user name. The name is sent to the server only if the user
    /// confirms and it differs from the current one. nameLabel is updated only on a 200 code, and
    /// successAction runs only on a 200 code.
    /// </summary>
    protected IEnumerator _ChangeName(string name, UILabel nameLabel, Action successAction)
    {
        if (string.IsNullOrEmpty(name)) {
            SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("1文字以上の名前を\n入力してください");
            yield break;
        }

        enumWait = true;
        dialog_confirmChangeName.SetInfo(name);
        // The yes and close buttons both release the wait; only yes sets enumSuccess.
        dialog_confirmChangeName.yesAction = ()=> {
            enumWait = false;
            enumSuccess = true;
        };
        dialog_confirmChangeName.closeAction = ()=> {
            enumWait = false;
            enumSuccess = false;
        };
        dialog_confirmChangeName.OpenDialog();
        while (enumWait) { yield return null; }

        if (!enumSuccess) { yield break; }

        // An unchanged name closes the dialog without a server request.
        if (name.CompareTo(UserStatus.Instance.name_user) == 0) {
            dialog_confirmChangeName.CloseDialog();
            yield break;
        }

        enumWait = true;
        // Neither callback touches enumSuccess, so the return code alone decides the result below.
        enumSuccess = true;
        HttpConnecter.ConnectModifyUser(name, (r)=> {
            enumWait = false;
        }, (r, c)=> {
            enumWait = false;
        });
        while (enumWait) { yield return null; }

        dialog_confirmChangeName.CloseDialog();

        if (enumSuccess)
        {
            // 211, 212, 214 and 414 each get a specific message; any other non-200 code shows the
            // code itself.
            switch (SingletonMonoBehaviour<HttpConnecter>.Instance.return_code) {
                case 200:
                    nameLabel.text = name;
                    break;

                case 211: enumSuccess = false;
                    SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("一文字以上入力してください");
                    break;

                case 212: enumSuccess = false;
                    SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("ユーザー名が長すぎます");
                    break;

                case 214: enumSuccess = false;
                    SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("禁止文字を含んでいます");
                    break;

                case 414: enumSuccess = false;
                    SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("一日の制限回数を超えました");
                    break;

                default: enumSuccess = false;
                    SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("エラーが発生しました[" + SingletonMonoBehaviour<HttpConnecter>.Instance.return_code + "]");
                    break;
            }
        }

        if (enumSuccess) {
            // checkNameNg is cleared and saved after a successful change.
            UserStatus.Instance.checkNameNg = false;
            UserStatus.Instance.Save();
            if (successAction != null) successAction();
        }
    }

    [SerializeField] private DialogConfirmChangeIcon dialog_confirmChangeIcon;

    /// <summary>
    /// Runs the same offline and ban checks as name changes. It then points the icon dialog's reset
    /// and change actions at selfIcon before opening it.
    /// </summary>
    protected void _ConfirmChangeIcon(DialogChangeIcon dialogChangeIcon, UITexture selfIcon)
    {
        if (SingletonMonoBehaviour<HttpConnecter>.Instance.playOffline) {
            SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("通信できる場所でないと\n選択できません");
            return;
        }
        if (UserStatus.Instance.isBanIcon) {
            SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("禁止行為が確認されたため\nこのアカウントでは\nアイコンが変更できません");
            return;
        }

        dialogChangeIcon.initAction = ()=> { InitIcon(selfIcon, dialogChangeIcon); };
        dialogChangeIcon.changeAction = ()=> { ChangeIcon(selfIcon, dialogChangeIcon); };
        dialogChangeIcon.closeAction = null;
        dialogChangeIcon.OpenDialog();
    }

    protected void InitIcon(UITexture icon, DialogChangeIcon dialogChangeIcon)
    {
        StartCoroutine(_InitIcon(icon, dialogChangeIcon));
    }

    /// <summary>
    /// Asks the server to reset the icon. The default icon is loaded only if the request succeeds,
    /// and the dialog closes either way.
    /// </summary>
    protected IEnumerator _InitIcon(UITexture icon, DialogChangeIcon dialogChangeIcon)
    {
        enumWait = true;
        enumSuccess = false;
        HttpConnecter.ConnectIconInit((r) => {
            enumWait = false;
            enumSuccess = true;
        }, (r, c) => {
            enumWait = false;
        });
        while (enumWait) { yield return null; }

        if (enumSuccess)
        {
            SingletonMonoBehaviour<IconManager>.Instance.GetIconDefault(icon);
        }
        dialogChangeIcon.CloseDialog();
    }

    protected void ChangeIcon(UITexture icon, DialogChangeIcon dialogChangeIcon)
    {
        StartCoroutine(_ChangeIcon(icon, dialogChangeIcon));
    }

    /// <summary>
    /// After confirmation, uploads the pending temporary icon. On a 200 code, it shows the icon,
    /// makes it current and saves it under the user's id. The temporary icon is cleared whether or
    /// not the upload worked.
    /// </summary>
    protected IEnumerator _ChangeIcon(UITexture icon, DialogChangeIcon dialogChangeIcon)
    {
        enumWait = true;
        dialog_confirmChangeIcon.SetInfo();
        dialog_confirmChangeIcon.yesAction = ()=> {
            enumWait = false;
            enumSuccess = true;
        };
        dialog_confirmChangeIcon.closeAction = () => {
            enumWait = false;
            enumSuccess = false;
        };
        dialog_confirmChangeIcon.OpenDialog();
        while(enumWait) { yield return null; }

        if (!enumSuccess) { yield break; }

        // With no temporary icon bytes, nothing is sent and only the dialog is closed.
        if (SingletonMonoBehaviour<IconManager>.Instance.icon_bytes_tmp != null)
        {
            enumWait = true;
            enumSuccess = false;
            HttpConnecter.ConnectIconSet((r)=> {
                enumWait = false;
                enumSuccess = true;
            }, (r, c)=> {
                enumWait = false;
            });
            while (enumWait) { yield return null; }

            if (enumSuccess)
            {
                switch (SingletonMonoBehaviour<HttpConnecter>.Instance.return_code)
                {
                    case 200: break;
                    // 415 means the daily change limit was reached.
                    case 415: enumSuccess = false;
                        SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("一日の制限回数を超えました");
                        break;
                    default: enumSuccess = false;
                        SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("エラーが発生しました[" + SingletonMonoBehaviour<HttpConnecter>.Instance.return_code + "]");
                        break;
                }
                if (enumSuccess)
                {
                    // checkIconNg is cleared and saved only after a successful upload.
                    UserStatus.Instance.checkIconNg = false;
                    UserStatus.Instance.Save();

                    icon.mainTexture = SingletonMonoBehaviour<IconManager>.Instance.icon_tmp;
                    SingletonMonoBehaviour<IconManager>.Instance.UseTmpIcon();
                    SingletonMonoBehaviour<IconManager>.Instance.SaveIcon(UserStatus.Instance.id_user, SingletonMonoBehaviour<IconManager>.Instance.icon_bytes_tmp);
                }
            }

            SingletonMonoBehaviour<IconManager>.Instance.ClearTmpIcon();
        }
        dialog_confirmChangeIcon.CloseDialog();
    }

    /// <summary>
    /// Marks as purchased every character that is usable but not owned, when it has been bought
    /// individually or when the role set has been bought.
    /// </summary>
    protected void UpdateTemporaryCharaList()
    {
        foreach (int charaIndex in TemporaryData.Instance.charaList.Keys)
        {
            if (TemporaryData.Instance.charaList[charaIndex].own == false
            && TemporaryData.Instance.charaList[charaIndex].enableUse == true) {
                if (PurchaseChara.Instance.IsPurchase(charaIndex) || JrUtility.IsPurchaseRoleSet()) {
                    TemporaryData.Instance.charaList[charaIndex].Purchase();
                }
            }
        }
    }
}
