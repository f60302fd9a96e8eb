/*
 * Turns error and exception log messages into one crash report and, usually, a blocking error
 * dialog. JrShowErrorDialog filters out known noisy messages, scores the error, builds the report
 * text from the message, stack trace and any buffered lines, and posts it through
 * _ConnectSendErrorLog. For most errors it also drops the realtime connection and shows a dialog;
 * the dialog's main button starts SendError, which leaves the room, disconnects, then either quits
 * or loads the title scene. The sendOnce flag lets only one dialog be open at a time, and silent
 * reports reset it at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class JrBugReporter : BugReporter {
    /// <summary>
    /// Set by the first handled error. SendError's return-to-title path and silent reports clear
    /// it, so any error logged in between only hides the banner.
    /// </summary>
    private bool sendOnce;
    /// <summary>
    /// Set to true when an error dialog disconnects the realtime session.
    /// </summary>
    private bool leaveLobby;
    /// <summary>
    /// Extra lines buffered through AddTmpLog; they are attached to the next report that passes the
    /// filters and then discarded.
    /// </summary>
    private List<string> tmplogs = new List<string>();

    public JrBugReporter() {
    }

    public static new JrBugReporter Instance {
        get {
            return (JrBugReporter)(object)BugReporter._instance;
        }
    }

    /// <summary>
    /// Subscribing here and unsubscribing in OnDisable means a disabled reporter gets no log
    /// callbacks.
    /// </summary>
    public void OnEnable() {
        Application.logMessageReceivedThreaded += JrShowErrorDialog;
    }

    public void OnDisable() {
        Application.logMessageReceivedThreaded -= JrShowErrorDialog;
    }

    public void AddTmpLog(string tmpLog) {
        tmplogs.Add(tmpLog);
    }

    public void ClearTmpLog() {
        tmplogs.Clear();
    }

    /// <summary>
    /// Scores the error 1 by default, 3 for connection loss and 2 for a capacity or disk-full
    /// error. Later checks overwrite earlier ones, so a message matching both a disconnect pattern
    /// and "Max CCU" ends at 2.
    /// </summary>
    public void JrShowErrorDialog(string logString, string stackTrace, LogType type) {
        int importance = 1;
        // These message and stack-trace filters run before the type check, so a match is dropped
        // whatever its log type.
        if (logString.Contains("EGL_BAD_")) {
            return;
        }
        if (logString.Contains("UnityAdsEditor")) {
            return;
        }
        if (logString.Contains("Game does not exists")) {
            return;
        }
        if (logString.Contains("32766") && logString.Contains("already exist")) {
            return;
        }
        if (logString.Contains("Stale touch detected")) {
            return;
        }
        if (logString.Contains("NGUI because it is in no submenu")) {
            return;
        }
        if (logString.Contains("GLSL link error")) {
            return;
        }
        if (stackTrace.Contains("UnityEditor.GameObjectTreeViewDataSource")) {
            return;
        }
        // Warnings, asserts and plain logs go no further; only Error and Exception entries are
        // reported.
        if (type != LogType.Error && type != LogType.Exception) {
            return;
        }

        bool disconnected = false;
        if (logString.Contains("203.0.113.")
            || logString.Contains("The socket has been shut down")
            || logString.Contains("The socket is not connected")
            || logString.Contains("SocketException: ConnectionReset")
            || logString.Contains("Network is unreachable")
            || logString.Contains("Cannot send op")
            || logString.Contains("Connected. Server: 'ns.exitgames.com' Exception")
            || logString.Contains("Cannot send messages when not connected")
            || logString.Contains("Cannot send to: ns.exitgames.com.")
            || logString.Contains("Authentication token expired")
            || logString.Contains("could not be executed")
            || logString.Contains("PeerState: Disconnecting")) {
            disconnected = true;
            importance = 3;
        }

        bool maxCcu = false;
        if (logString.Contains("Max CCU")) {
            maxCcu = true;
            importance = 2;
        }

        bool diskFull = false;
        if (logString.Contains("Disk full")) {
            diskFull = true;
            importance = 2;
        }

        // While a dialog is pending, later errors are neither reported nor shown; the only effect
        // is hiding that banner.
        if (sendOnce) {
            if (Zensatra.Ad.AdManager.GetInstance("zensatra").isCreatedBanner) {
                Zensatra.Ad.AdManager.GetInstance("zensatra").SetVisible(false);
            }
            return;
        }
        sendOnce = true;

        bool appQuit = false;
        StringBuilder message = new StringBuilder();
        ErrorDialog.ButtonText buttonText = ErrorDialog.ButtonText.TITLE;
        // The first line of the dialog text depends on the error kind; the second line and the
        // button label depend on whether the app should quit or return to the title.
        if (disconnected || maxCcu) {
            message.AppendLine("通信が切断されました");
        } else if (diskFull) {
            message.AppendLine("端末の空き容量がありません");
        } else {
            message.AppendLine("エラーが発生しました");
        }

        if (TemporaryData.Instance.flagAppQuitAtError) {
            appQuit = true;
            message.Append("アプリを終了します");
            buttonText = ErrorDialog.ButtonText.QUIT;
        } else {
            appQuit = false;
            message.Append("タイトルへ戻ります");
            buttonText = ErrorDialog.ButtonText.TITLE;
        }

        bool showDialog = true;
        StringBuilder log = new StringBuilder();
        // Report layout: "Type:message", then the stack trace, then the buffered lines, each on
        // its own line.
        log.AppendLine(type + ":" + logString);
        log.AppendLine(stackTrace);
        foreach (string line in tmplogs) {
            log.AppendLine(line);
        }
        tmplogs.Clear();

        // When the failing message names the vote or matching sound-bundle key, that loader's
        // buffered logs are appended and then cleared, so each log set goes into at most one
        // report.
        if (logString.Contains("bgm_room_vote")) {
            foreach (string line in SingletonMonoBehaviour<AssetBundleManager>.Instance.tmpVoteLogs) {
                log.AppendLine(line);
            }
            SingletonMonoBehaviour<AssetBundleManager>.Instance.tmpVoteLogs.Clear();
        }
        if (logString.Contains("bgm_room_matching")) {
            foreach (string line in SingletonMonoBehaviour<AssetBundleManager>.Instance.tmpMatchingLogs) {
                log.AppendLine(line);
            }
            SingletonMonoBehaviour<AssetBundleManager>.Instance.tmpMatchingLogs.Clear();
        }
        if (logString.Contains("Cannot create FMOD")) {
            // For sound creation errors the last one-shot playback log is attached, or the text
            // "NULL" when it is empty.
            if (string.IsNullOrEmpty(SoundManager.Instance.logPlayOneShot)) {
                log.AppendLine("NULL");
            } else {
                log.AppendLine(SoundManager.Instance.logPlayOneShot);
                if (SoundManager.Instance.logPlayOneShot.Contains("GMG")) {
                    showDialog = false;
                    importance = 2;
                }
            }
        }
        if (stackTrace.Contains("RoomCommentObject") && stackTrace.Contains("_LoadStampTexture") && !SceneController.instance.isRoomScene()) {
            showDialog = false;
            importance = 2;
        }
        if (stackTrace.Contains("Zensatra.Notification.NotificationManager:Initialize") && stackTrace.Contains("Firebase.FirebaseApp:CreateInternal")) {
            showDialog = false;
            importance = 2;
        }

        // Pending HTTP work is cleared only when the dialog will take over. The report coroutine
        // is started after this clearing.
        if (showDialog) {
            HttpConnecter.Clean();
            HTTPManager.ClearAll();
        }
        StartCoroutine(_ConnectSendErrorLog(log.ToString(), importance));
        // Silent cases still send the report but clear sendOnce, so the next error is handled
        // normally.
        if (!showDialog) {
            sendOnce = false;
            return;
        }

        if (PhotonNetwork.connected) {
            JrPhotonHandler.Instance.SetEnableGameRpc(false);
            SingletonMonoBehaviour<JrPhotonUtility>.Instance.DisconnectPhoton(null);
            leaveLobby = true;
        }
        SingletonMonoBehaviour<KeyboardManager>.Instance.StopAllCoroutine();

        // The first callback runs on the main button and starts the disconnect sequence; the
        // second opens the contact page.
        SingletonMonoBehaviour<ErrorDialog>.Instance.ShowDialog(message.ToString(), buttonText, ErrorDialog.ButtonText.TOIAWASE, () => {
            StartCoroutine(SendError(appQuit));
        }, () => {
            HttpConnecter.OpenToiawase(HttpConnecter.ToiawaseType.DEFAULT);
        });
    }

    /// <summary>
    /// Each wait loop yields one frame at a time until the matching callback clears the flag. The
    /// flag is set back to true before the next wait so the disconnect callback is awaited
    /// separately. Leaving the room happens only when in one, and always before disconnecting.
    /// </summary>
    private IEnumerator SendError(bool appQuit) {
        SingletonMonoBehaviour<Loading>.Instance.Show(true, true, false);
        bool wait = true;
        if (PhotonManager.InRoom()) {
            PhotonManager.LeaveRoom(() => {
                wait = false;
            });
            while (wait) {
                yield return null;
            }
            wait = true;
        }
        PhotonManager.Disconnect(() => {
            wait = false;
        });
        while (wait) {
            yield return null;
        }
        wait = true;
        SingletonMonoBehaviour<Loading>.Instance.Show(false, false, false);
        // On quit the loading overlay stays hidden and sendOnce stays set, so no further dialog
        // appears before exit.
        if (appQuit) {
            Application.Quit();
        } else {
            // On the title path the main banner is shown again with the device info moved to
            // match, and the named banner is hidden.
            if (Zensatra.Ad.AdManager.instance.isCreatedBanner) {
                Zensatra.Ad.AdManager.instance.SetVisible(true);
                SingletonMonoBehaviour<UIForward>.Instance.SetDeviceInfosPosition(true);
            }
            if (Zensatra.Ad.AdManager.GetInstance("zensatra").isCreatedBanner) {
                Zensatra.Ad.AdManager.GetInstance("zensatra").SetVisible(false);
            }
            // Cleared on the title path, which lets a later error show a dialog again.
            sendOnce = false;
            SingletonMonoBehaviour<Loading>.Instance.Show(false, false, true);
            SoundManager.StopBGM(true);
            SceneController.instance.NextScene(SceneController.SCENE.TITLE);
        }
    }

    /// <summary>
    /// Posts the report as form fields: "os" is always 1 and "i" carries the importance score. The
    /// coroutine only yields until the request completes; the response is not examined.
    /// </summary>
    private IEnumerator _ConnectSendErrorLog(string log, int important) {
        WWWForm form = new WWWForm();
        form.AddField("userid", UserStatus.Instance.id_user.ToString());
        form.AddField("os", 1.ToString());
        form.AddField("appver", Application.version);
        form.AddField("appid", UserStatus.Instance.id_userappid);
        form.AddField("osver", SystemInfo.operatingSystem);
        form.AddField("device", SystemInfo.deviceModel);
        form.AddField("error", log);
        form.AddField("i", important);
        string url = HttpConnecter.GetUrl(HttpConnecter.ConnectDest.REPORT_ERROR);
        WWW www = new WWW(url, form);
        yield return www;
    }
}
