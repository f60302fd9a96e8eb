/*
 * Keeps matchmaking state for the online mode in Photon custom properties: short string keys on
 * the room (status, type, environment, owner, rules, the photon-id join order, the game-user-id
 * list, permit, block and NG lists) and two keys on each player (game id and status). Static
 * getters read either the joined PhotonNetwork.room or a RoomInfo from a lobby listing, and
 * setters push single keys through PhotonManager.UpdateRoomProperty or UpdatePlayerProperty. The
 * singleton instance hooks PhotonManager's enter and leave delegates so the master client can
 * maintain the join-order array and move the room status between OUTGAME and MATCHING as its count
 * crosses zero. Initialize must run before those hooks and the connection error dialogs take
 * effect. Reset, ClearRoomActions and DisconnectPhoton undo that wiring. Room creation writes the
 * full property set in one table, in one of three typed lobbies.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using System;
using System.Text;

/// <summary>
/// Used through SingletonMonoBehaviour, so DisconnectPhoton's call to Instance.Reset reaches this
/// same object.
/// </summary>
public class JrPhotonUtility : SingletonMonoBehaviour<JrPhotonUtility>
{
    /// <summary>
    /// useCustomRoomPropertiesForLobby
    /// photonViewを使わない特殊なゲーム状態の変更公表をしている為@RoomInfoを再取得する都合上必須
    /// </summary>
    public enum GAME_STATUS : int
    {
        /// <summary>
        /// Also the fallback that every status getter here returns when the key or the room is
        /// missing, so "unknown" and "not in a game" read the same.
        /// </summary>
        OUTGAME = 0,      //ゲーム未参加,マッチング終了/キャンセル
        /// <summary>
        /// Room creation and MatcingRoom both use this value, so new rooms start out matchable.
        /// </summary>
        MATCHING = 1,      //マッチング中,ゲーム開始前
        PREPAREGAME = 2,   //ゲーム開始してまだ全員が状態を取れていない等何らかの理由で開始していない状態
        /// <summary>
        /// GetRoomInGame treats this and PREPAREGAME together as "in game".
        /// </summary>
        INGAME = 3,        //ゲーム開始
        RESULT = 4,        //ゲーム終了/途中退室/切断,リザルト中
        /// <summary>
        /// Only SetRoomForceClose writes it, together with a changed keyword.
        /// </summary>
        FORCE_CLOSE = 5,   //ゲーム強制終了
    }
    /// <summary>
    /// Stored as an int under PR_TY, so the numeric order matters: WORLD 0, FRIEND 1, KEYWORD 2.
    /// </summary>
    public enum GAME_TYPE : int
    {
        WORLD = 0,  //全国対戦
        FRIEND,     //友達対戦
        KEYWORD     //合言葉対戦
    }
    /// <summary>
    /// Room list filter, compared with GetRoomType (the PR_TY value).
    /// </summary>
    public static class ROOM_TYPE
    {
        /// <summary>
        /// ROOM_TYPE has no constant for KEYWORD (2), so a filter built only from these two never
        /// matches keyword rooms.
        /// </summary>
        public const int WORLD_ROOM = (int)GAME_TYPE.WORLD;
        public const int LIST_ROOM = (int)GAME_TYPE.FRIEND;
    }

    //ルームプロパティ
    private const string PROPERTY_APP_ENVIROMENT = "PA_ENV";
    /// <summary>
    /// Every key below is a literal stored in Photon; renaming one breaks reading rooms or players
    /// that still carry the old key.
    /// </summary>
    private const string PROPERTY_ROOM_ID = "PR_RID";
    private const string PROPERTY_ROOM_NAME = "PR_RN";
    /// <summary>
    /// Holds a GAME_STATUS value; getters cast it straight back to the enum.
    /// </summary>
    private const string PROPERTY_ROOM_STATUS = "PR_S";
    /// <summary>
    /// Photon player ids in join order, kept by the enter/leave handlers on the master client;
    /// created as an empty array.
    /// </summary>
    private const string PROPERTY_ROOM_USER_SEQUENCE = "PR_US";
    /// <summary>参加したUserId配列</summary>
    private const string PROPERTY_ROOM_JOINUSERID_SEQUENCE = "PR_JUIS";
    /// <summary>ルームタイプ(GAME_TYPE)WORLD/FRIEND/KEYWORD</summary>
    private const string PROPERTY_ROOM_TYPE = "PR_TY";
    /// <summary>最大数</summary>
    private const string PROPERTY_ROOM_MAX_PLAYER = "PR_MP";
    /// <summary>
    /// Starts at 1 on creation and changes only through SetRoomJoinPlayer, not through the enter or
    /// leave handlers.
    /// </summary>
    private const string PROPERTY_ROOM_JOIN_PLAYER = "PR_JP";
    //部屋主情報
    private const string PROPERTY_ROOM_OWNER_PLAYERID = "PR_OID";
    /// <summary>
    /// Owner data is written once at creation from UserStatus and is not updated here afterwards.
    /// </summary>
    private const string PROPERTY_ROOM_OWNER_PLAYERNAME = "PR_ONA";
    /// <summary>
    /// Starts at the owner's received-good count; TOTAL starts at the same value and grows through
    /// UpdateRoomTotalGoodCount.
    /// </summary>
    private const string PROPERTY_ROOM_OWNER_GODDCOUNT = "PR_OGC";
    //Friend
    private const string PROPERTY_ROOM_FRIEND_PERMIT_IDS = "PRFPI";
    /// <summary>
    /// May hold a null array when the creator passed none, which is why the block checks test for
    /// null after ContainsKey.
    /// </summary>
    private const string PROPERTY_ROOM_BLOCK_IDS = "PRBI";
    /// <summary>
    /// Created with a null value and filled through AddUserToRoomNGUserList.
    /// </summary>
    private const string PROPERTY_ROOM_NG_IDS = "PRNI";
    /// <summary>
    /// Running total that starts equal to the owner count and is increased by read-modify-write.
    /// </summary>
    private const string PROPERTY_ROOM_TOTAL_GODDCOUNT = "PR_TGC";

    /// <summary>ルール：部屋のバージョン</summary>
    private const string PROPERTY_ROOM_RULE_VERSION = "PRR_V";
    /// <summary>ルール：キャラクター範囲</summary>
    private const string PROPERTY_ROOM_RULE_CHARA = "PRR_C";
    /// <summary>ルール：最低保証人数</summary>
    private const string PROPERTY_ROOM_LEASTPLAYER = "PRR_LP";
    /// <summary>ルール：開始するを時間指定させる方法</summary>
    private const string PROPERTY_ROOM_TIME_GAMESTART = "PRR_TGS";
    /// <summary>
    /// World and friend rooms store an empty string; keyword rooms store their room name;
    /// SetRoomForceClose overwrites it.
    /// </summary>
    private const string PROPERTY_ROOM_KEYWORD = "PR_K";
    /// <summary>その他のルール</summary>
    private const string PROPERTY_ROOM_RULE_OTHER = "PRR_O";

    /// <summary>
    /// Player-scoped keys live in each PhotonPlayer's customProperties rather than in the room.
    /// </summary>
    private const string PROPERTY_PLAYER_GAME_ID = "PP_ID";
    /// <summary>
    /// Same GAME_STATUS values as the room status, but set per player, so room and player status
    /// can disagree.
    /// </summary>
    private const string PROPERTY_PLAYER_GAME_STATUS = "PP_GS";

    /// <summary>
    /// Three separate default-type lobbies, so world, friend and keyword rooms are listed apart and
    /// each Create method names its own lobby.
    /// </summary>
    private static TypedLobby worldLobby = new TypedLobby("jrworld", LobbyType.Default);
    private static TypedLobby friendLobby = new TypedLobby("jrfriend", LobbyType.Default);
    private static TypedLobby keywordLobby = new TypedLobby("jrkeyword", LobbyType.Default);
    /// <summary>
    /// Photon-level cap passed on every create and random join; the game's own limit is the rule
    /// value in PR_MP.
    /// </summary>
    private const int MAXPLAYER_JOIN = 99;
    /// <summary>
    /// Passed as the room TTL at creation; the inline note says the room should be removed at once
    /// when empty.
    /// </summary>
    private const int TTL_ROOMDELETE = 0;//すぐ消す

    /// <summary>
    /// Guards against subscribing the two sequence handlers twice; Reset clears it so the next
    /// Initialize subscribes again.
    /// </summary>
    private bool isSetCallBack = false;

    /// <summary>
    /// Text trace of each join-order change, appended by the sequence methods; nothing in this
    /// class clears it.
    /// </summary>
    public List<string> devlogs = new List<string>();

    /// <summary>
    /// Subscribes the join-order handlers once per Reset cycle, then registers the two connection
    /// error handlers on every call.
    /// </summary>
    public void Initialize()
    {
        if (!isSetCallBack)
        {
            isSetCallBack = true;
            // With these attached, every enter and leave that PhotonManager reports flows into the
            // join-order bookkeeping below.
            SingletonMonoBehaviour<PhotonManager>.Instance.dPhotonUserEnterRoomAction += EnterRoomUserSequence;
            SingletonMonoBehaviour<PhotonManager>.Instance.dPhotonUserLeaveRoomAction += LeaveRoomUserSequence;
        }
        // The error code is folded into the dialog text: a code of 3 gives "[600-3]".
        PhotonManager.EntryConnectionError((int c) =>
        {
            // Marks the local player OUTGAME before anything else so its status is not left at
            // MATCHING or INGAME.
            SetPlayerGameStatusOutGame();
            SingletonMonoBehaviour<ErrorDialog>.Instance.ShowDialog("通信障害が発生しました\nタイトルに戻ります\n[600-" + c + "]", ErrorDialog.ButtonText.TITLE, () =>
            {
                // The loading overlay stays up across the disconnect and is hidden only in the
                // Disconnect callback, just before the scene change.
                SingletonMonoBehaviour<Loading>.Instance.Show(true, true, false);
                JrAssetBundleManager.Instance.UnloadRoomAssetBundles();
                // Reset runs first and unsubscribes the two sequence handlers. ClearRoomActions
                // then nulls all five PhotonManager delegates, including handlers that other
                // classes added.
                this.Reset();
                ClearRoomActions();
                PhotonManager.Disconnect(() =>
                {
                    SingletonMonoBehaviour<Loading>.Instance.Show(false, false, true);
                    SceneController.instance.NextScene(SceneController.SCENE.TITLE);
                });
            });
        });
        // Same teardown as the connection error path with a fixed "[601]" code; the two lambdas
        // must stay in step if one changes.
        PhotonManager.EntryMaxccuError(() =>
         {
             SetPlayerGameStatusOutGame();
             SingletonMonoBehaviour<ErrorDialog>.Instance.ShowDialog("通信障害が発生しました\nタイトルに戻ります\n[601]", ErrorDialog.ButtonText.TITLE, () =>
            {
                SingletonMonoBehaviour<Loading>.Instance.Show(true, true, false);
                JrAssetBundleManager.Instance.UnloadRoomAssetBundles();
                this.Reset();
                ClearRoomActions();
                PhotonManager.Disconnect(() =>
                {
                    SingletonMonoBehaviour<Loading>.Instance.Show(false, false, true);
                    SceneController.instance.NextScene(SceneController.SCENE.TITLE);
                });
            });
         });
    }

    /// <summary>
    /// Undoes Initialize's subscriptions and clears the room-list delegate; the owner and room-info
    /// delegates are left as they are.
    /// </summary>
    public void Reset()
    {
        SingletonMonoBehaviour<PhotonManager>.Instance.dPhotonUserEnterRoomAction -= EnterRoomUserSequence;
        SingletonMonoBehaviour<PhotonManager>.Instance.dPhotonUserLeaveRoomAction -= LeaveRoomUserSequence;
        SingletonMonoBehaviour<PhotonManager>.Instance.dPhotonRoomListUpdateAction = null;
        // Without clearing this, a later Initialize would skip re-subscribing and the join-order
        // array would stop being maintained.
        isSetCallBack = false;
    }

    /// <summary>
    /// Nulls every PhotonManager room delegate, including handlers that other classes added.
    /// </summary>
    private void ClearRoomActions()
    {
        // Plain assignment instead of -=, so this drops every subscriber of each delegate, not
        // just this class's.
        SingletonMonoBehaviour<PhotonManager>.Instance.dPhotonUserEnterRoomAction = null;
        SingletonMonoBehaviour<PhotonManager>.Instance.dPhotonUserLeaveRoomAction = null;
        SingletonMonoBehaviour<PhotonManager>.Instance.dPhotonRoomInfoUpdateAction = null;
        SingletonMonoBehaviour<PhotonManager>.Instance.dPhotonRoomListUpdateAction = null;
        SingletonMonoBehaviour<PhotonManager>.Instance.dPhotonRoomOwnerUpdateAction = null;
    }

    /// <summary>
    /// Orderly leave: publish OUTGAME, drop the delegates, swap the error handlers for null, then
    /// hand endAction to PhotonManager.Disconnect.
    /// </summary>
    public void DisconnectPhoton(Action endAction)
    {
        // Sent while still connected, so other clients can still receive the player's final
        // status.
        SetPlayerGameStatusOutGame();
        SingletonMonoBehaviour<JrPhotonUtility>.Instance.Reset();
        // Repeats what Reset just did; the owner delegate on the next line is the one Reset leaves
        // alone.
        SingletonMonoBehaviour<PhotonManager>.Instance.dPhotonRoomListUpdateAction = null;
        SingletonMonoBehaviour<PhotonManager>.Instance.dPhotonRoomOwnerUpdateAction = null;
        // Null goes in place of the handlers Initialize registered, so this deliberate disconnect
        // does not reach the error dialog lambdas.
        PhotonManager.EntryConnectionError(null);
        PhotonManager.EntryMaxccuError(null);
        PhotonManager.Disconnect(endAction);
    }

    /// <summary>
    /// Connection state captured when the app is paused, compared on resume to detect a drop while
    /// in the background.
    /// </summary>
    private bool photonConnected;
    /// <summary>
    /// Unity calls this with true on pause and false on resume; only the resume branch acts.
    /// </summary>
    public void OnApplicationPause(bool pause)
    {
        if (pause == true)
        {
            // Offline mode counts as not connected, so a paused offline session never triggers the
            // dialog on resume.
            photonConnected = (PhotonNetwork.connecting || PhotonNetwork.connected) && !PhotonNetwork.offlineMode;
        }
        else
        {
            // Fires only when a live connection existed at pause and neither connected nor
            // connecting now, e.g. the OS closed the socket while in the background.
            if (photonConnected && !PhotonNetwork.connecting && !PhotonNetwork.connected && !PhotonNetwork.offlineMode)
            {
                SingletonMonoBehaviour<ErrorDialog>.Instance.ShowDialog("通信が切断されました\nタイトルに戻ります", ErrorDialog.ButtonText.TITLE, () =>
                {
                    // Unlike the error handlers, this path shows no loading overlay and does not
                    // call Disconnect, since the link is already gone.
                    Reset();
                    ClearRoomActions();
                    JrAssetBundleManager.Instance.UnloadRoomAssetBundles();
                    SceneController.instance.NextScene(SceneController.SCENE.TITLE);
                });
            }
        }
    }

    /// <summary>
    /// Bound to PhotonManager's enter delegate; only the master client writes, so the array has a
    /// single writer.
    /// </summary>
    public void EnterRoomUserSequence(int photonPlayerId)
    {
        if (PhotonNetwork.room != null && PhotonNetwork.isMasterClient == true)
        {
            List<int> sequence = new List<int>();
            // A room without the key starts from an empty list, so the first entrant creates the
            // array as [id].
            if (PhotonNetwork.room.customProperties.ContainsKey(PROPERTY_ROOM_USER_SEQUENCE))
            {
                int[] users = ((int[])PhotonNetwork.room.customProperties[PROPERTY_ROOM_USER_SEQUENCE]);
                sequence.AddRange(users);
            }
            int prevPlayerCount = sequence.Count;
            bool updateFlag = false;
            // A repeated enter for the same id changes nothing: counts stay equal and
            // UpdateRoomGameStatus returns at once.
            if (sequence.Contains(photonPlayerId) == false)
            {
                updateFlag = true;
                sequence.Add(photonPlayerId);
            }

            if (updateFlag == true)
            {
                // Sends the whole array, not a delta; every client reading PR_US sees the full
                // join order.
                PhotonManager.UpdateRoomProperty(PROPERTY_ROOM_USER_SEQUENCE, sequence.ToArray());
            }
            devlogs.Add("EnterRoom photonId=" + photonPlayerId + " => " + string.Join(",", sequence.ConvertAll<string>((i) => { return i.ToString(); }).ToArray()));
            //新規参加者用にGameStatus更新用を実行
            int currentPlayerCount = sequence.Count;
            // Example: status OUTGAME and array [] → [5] gives counts 0 → 1, which sets the room
            // back to MATCHING.
            UpdateRoomGameStatus(prevPlayerCount, currentPlayerCount);
        }
    }

    /// <summary>
    /// Bound to the leave delegate; also master-only, and a room without PR_US is left as is.
    /// </summary>
    public void LeaveRoomUserSequence(int photonPlayerId)
    {
        if (PhotonNetwork.room != null && PhotonNetwork.isMasterClient == true)
        {
            if (PhotonNetwork.room.customProperties.ContainsKey(PROPERTY_ROOM_USER_SEQUENCE))
            {
                int[] users = ((int[])PhotonNetwork.room.customProperties[PROPERTY_ROOM_USER_SEQUENCE]);

                List<int> result = new List<int>();
                result.AddRange(users);
                int prevPlayerCount = result.Count;
                bool updateFlag = false;
                if (result.Contains(photonPlayerId) == true)
                {
                    updateFlag = true;
                    // List.Remove takes out the first match only, which is enough because the
                    // enter handler never adds an id twice.
                    result.Remove(photonPlayerId);
                }

                if (updateFlag == true)
                {
                    PhotonManager.UpdateRoomProperty(PROPERTY_ROOM_USER_SEQUENCE, result.ToArray());
                }
                devlogs.Add("LeaveRoom photonId=" + photonPlayerId + " => " + string.Join(",", result.ConvertAll<string>((i) => { return i.ToString(); }).ToArray()));

                //新規参加者用にGameStatus更新用を実行
                int currentPlayerCount = result.Count;
                // Example: status MATCHING and [5] → [] gives counts 1 → 0, which sets the room to
                // OUTGAME.
                UpdateRoomGameStatus(prevPlayerCount, currentPlayerCount);
            }
        }
    }

    /// <summary>
    /// Same removal as the leave handler but with no master-client check, so any client that calls
    /// it writes PR_US.
    /// </summary>
    public void RemoveRoomUserSequence(int photonPlayerId)
    {
        if (PhotonNetwork.room != null)
        {
            if (PhotonNetwork.room.customProperties.ContainsKey(PROPERTY_ROOM_USER_SEQUENCE))
            {
                int[] users = ((int[])PhotonNetwork.room.customProperties[PROPERTY_ROOM_USER_SEQUENCE]);

                List<int> result = new List<int>();
                result.AddRange(users);
                //新規参加者用にGameStatus更新用向けのカウント
                int prevPlayerCount = result.Count;
                // The property is sent only when the id was present; otherwise counts stay equal
                // and the status step below does nothing.
                if (result.Contains(photonPlayerId) == true)
                {
                    result.Remove(photonPlayerId);
                    PhotonManager.UpdateRoomProperty(PROPERTY_ROOM_USER_SEQUENCE, result.ToArray());
                }
                devlogs.Add("RemoveRoom photonId=" + photonPlayerId + " => " + string.Join(",", result.ConvertAll<string>((i) => { return i.ToString(); }).ToArray()));

                //新規参加者用にGameStatus更新用を実行
                int currentPlayerCount = result.Count;
                UpdateRoomGameStatus(prevPlayerCount, currentPlayerCount);
            }
        }
    }

    /// <summary>
    /// Removes several photon ids in one write; ids not in the array are skipped.
    /// </summary>
    public void RemoveRoomUserSequence(List<int> photonPlayerIds)
    {
        if (PhotonNetwork.room != null)
        {
            if (PhotonNetwork.room.customProperties.ContainsKey(PROPERTY_ROOM_USER_SEQUENCE))
            {
                int[] users = ((int[])PhotonNetwork.room.customProperties[PROPERTY_ROOM_USER_SEQUENCE]);
                List<int> result = new List<int>();
                result.AddRange(users);
                //新規参加者用にGameStatus更新用向けのカウント
                int prevPlayerCount = result.Count;
                foreach (int pId in photonPlayerIds)
                {
                    if (result.Contains(pId) == true)
                    {
                        result.Remove(pId);
                    }
                }
                devlogs.Add("RemoveList (" + string.Join(",", photonPlayerIds.ConvertAll<string>((i) => { return i.ToString(); }).ToArray()) + ") => " + string.Join(",", result.ConvertAll<string>((i) => { return i.ToString(); }).ToArray()));
                int currentPlayerCount = result.Count;
                // Unlike the single-id overload, this always sends the array, even when nothing
                // was removed.
                PhotonManager.UpdateRoomProperty(PROPERTY_ROOM_USER_SEQUENCE, result.ToArray());
                //新規参加者用にGameStatus更新用を実行
                UpdateRoomGameStatus(prevPlayerCount, currentPlayerCount);
            }
        }
    }

    /// <summary>
    /// 前後の人数を比較して状況に応じてルーム側のGameStatusの変更
    /// </summary>
    /// <param name="prevPlayerCount"></param>
    /// <param name="currentPlayerCount"></param>
    private static void UpdateRoomGameStatus(int prevPlayerCount, int currentPlayerCount)
    {
        //人数が変わっていない場合は無視
        if (prevPlayerCount == currentPlayerCount)
        {
            return;
        }
        int roomMaxPlayer = GetRoomMaxPlayer();
        // Reads the status from the local copy of the room properties.
        GAME_STATUS roomStatus = GetRoomGameStatus();
        //マッチング入り口でいない場合は復活させる
        if (roomStatus == GAME_STATUS.OUTGAME)
        {
            if (currentPlayerCount > 0)
            {
                SetRoomWaitPlayer();
            }
        }
        else if (roomStatus == GAME_STATUS.MATCHING)
        {
            if (currentPlayerCount == 0)
            {
                SetRoomOutGame();
            }
        }
    }

    //=================================
    //ルーム情報
    //=================================
    /// <summary>
    /// ルームIDを取得
    /// </summary>
    public static int GetRoomId()
    {
        // This and the following current-room getters return a default (0, empty string, null or
        // OUTGAME) when not in a room or the key is absent.
        if (PhotonNetwork.room != null && PhotonNetwork.room.customProperties.ContainsKey(PROPERTY_ROOM_ID))
        {
            return ((int)PhotonNetwork.room.customProperties[PROPERTY_ROOM_ID]);
        }
        return 0;
    }
    /// <summary>
    /// ルームIDを取得
    /// </summary>
    public static int GetRoomId(RoomInfo info)
    {
        // The RoomInfo overloads use info.customProperties without a null check, so they expect a
        // listed room object.
        if (info.customProperties.ContainsKey(PROPERTY_ROOM_ID))
        {
            return ((int)info.customProperties[PROPERTY_ROOM_ID]);
        }
        return 0;
    }
    /// <summary>
    /// ルーム名を取得
    /// </summary>
    public static string GetRoomName()
    {
        if (PhotonNetwork.room != null && PhotonNetwork.room.customProperties.ContainsKey(PROPERTY_ROOM_NAME))
        {
            return ((string)PhotonNetwork.room.customProperties[PROPERTY_ROOM_NAME]);
        }
        return string.Empty;
    }
    /// <summary>
    /// ルーム名を取得
    /// </summary>
    public static string GetRoomName(RoomInfo info)
    {
        if (info.customProperties.ContainsKey(PROPERTY_ROOM_NAME))
        {
            return ((string)info.customProperties[PROPERTY_ROOM_NAME]);
        }
        return string.Empty;
    }
    /// <summary>
    /// 判断するルームの遊んでいるアプリケーション環境を取得する
    /// </summary>
    /// <returns></returns>
    public static BuildConst.ENV GetRoomEnv()
    {
        // A room with no environment key is treated as matching this build's own environment.
        BuildConst.ENV result = BuildConst.APP_ENV;
        if (PhotonNetwork.room != null && PhotonNetwork.room.customProperties.ContainsKey(PROPERTY_APP_ENVIROMENT))
        {
            // Stored as an int by the create and match methods and cast back to the enum here.
            result = (BuildConst.ENV)PhotonNetwork.room.customProperties[PROPERTY_APP_ENVIROMENT];
        }
        return result;
    }
    /// <summary>
    /// RoomInfoのアプリケーション環境を取得する
    /// </summary>
    public static BuildConst.ENV GetRoomEnv(RoomInfo info)
    {
        BuildConst.ENV result = BuildConst.APP_ENV;
        if (info.customProperties.ContainsKey(PROPERTY_APP_ENVIROMENT))
        {
            result = (BuildConst.ENV)info.customProperties[PROPERTY_APP_ENVIROMENT];
        }
        return result;
    }

    /// <summary>
    /// Overwrites PR_K on the joined room; SearchRoom compares against this same key.
    /// </summary>
    public static void UpdateRoomKeyword(string roomKeyward)
    {
        PhotonManager.UpdateRoomProperty(PROPERTY_ROOM_KEYWORD, roomKeyward);
    }

    /// <summary>
    /// 全プロパティ取得
    /// </summary>
    /// <returns></returns>
    public static string GetRoomProperties(RoomInfo info)
    {
        // Debug dump in "key:value. " form for each entry; a null property table gives "NULL".
        StringBuilder sp = new StringBuilder();

        if (info.customProperties != null)
        {
            var keys = info.customProperties.Keys;
            foreach (var key in keys)
            {
                sp.Append(key.ToString());
                sp.Append(":");
                sp.Append(info.customProperties[key].ToString());
                sp.Append(". ");
            }
        }
        else
        {
            sp.Append("NULL");
        }

        return sp.ToString();
    }

    //******自動生成部屋の管理*******
    /// <summary>
    /// ゲームの状態を未参加に変更
    /// </summary>
    public static void SetRoomOutGame()
    {
        // The setters below each write only PR_S; the matching player status is set separately by
        // the SetPlayerGameStatus methods.
        PhotonManager.UpdateRoomProperty(PROPERTY_ROOM_STATUS, GAME_STATUS.OUTGAME);
    }

    /// <summary>
    /// ゲームの状態を他キャラクターのマッチング待ちに変更
    /// </summary>
    public static void SetRoomWaitPlayer()
    {
        PhotonManager.UpdateRoomProperty(PROPERTY_ROOM_STATUS, GAME_STATUS.MATCHING);
    }

    /// <summary>
    /// ゲームの状態を開始前の準備中に変更
    /// </summary>
    public static void SetRoomPrepare()
    {
        PhotonManager.UpdateRoomProperty(PROPERTY_ROOM_STATUS, GAME_STATUS.PREPAREGAME);
    }

    /// <summary>
    /// ゲームの状態をゲーム中に変更
    /// </summary>
    public static void SetRoomInGame()
    {
        PhotonManager.UpdateRoomProperty(PROPERTY_ROOM_STATUS, GAME_STATUS.INGAME);
    }

    /// <summary>
    /// ゲームの状態をゲーム終了に変更
    /// </summary>
    public static void SetRoomResult()
    {
        PhotonManager.UpdateRoomProperty(PROPERTY_ROOM_STATUS, GAME_STATUS.RESULT);
    }

    /// <summary>
    /// ゲームの状態をFORCE CLOSEに変更
    /// </summary>
    public static void SetRoomForceClose()
    {
        // The keyword becomes the room name plus "_CLOSE_" and an 18-digit local timestamp, e.g.
        // "abc_CLOSE_" followed by yyyyMMddHHmmssffff, so PR_K no longer equals the keyword the
        // room was created with.
        UpdateRoomKeyword(PhotonNetwork.room.name + "_CLOSE_" + DateTime.Now.ToString("yyyyMMddHHmmssffff"));
        // Written after the keyword change; PhotonNetwork.room must be non-null here, since
        // room.name is read without a check.
        PhotonManager.UpdateRoomProperty(PROPERTY_ROOM_STATUS, GAME_STATUS.FORCE_CLOSE);
    }

    /// <summary>
    /// ゲームの状態を取得
    /// </summary>
    public static GAME_STATUS GetRoomGameStatus()
    {
        // Missing room or key yields OUTGAME, which UpdateRoomGameStatus then treats as a room to
        // revive.
        GAME_STATUS result = GAME_STATUS.OUTGAME;
        if (PhotonNetwork.room != null && PhotonNetwork.room.customProperties.ContainsKey(PROPERTY_ROOM_STATUS))
        {
            result = (GAME_STATUS)PhotonNetwork.room.customProperties[PROPERTY_ROOM_STATUS];
        }
        return result;
    }
    /// <summary>
    /// ゲームの状態を取得
    /// </summary>
    public static GAME_STATUS GetRoomGameStatus(RoomInfo info)
    {
        GAME_STATUS result = GAME_STATUS.OUTGAME;
        if (info.customProperties.ContainsKey(PROPERTY_ROOM_STATUS))
        {
            result = (GAME_STATUS)info.customProperties[PROPERTY_ROOM_STATUS];
        }
        return result;
    }

    /// <summary>
    /// ゲーム中かどうか
    /// </summary>
    public static bool GetRoomInGame()
    {
        // PREPAREGAME counts as in game, so a room that started but has not confirmed every player
        // is already treated as busy.
        GAME_STATUS status = GetRoomGameStatus();
        return status == GAME_STATUS.PREPAREGAME || status == GAME_STATUS.INGAME;
    }
    /// <summary>
    /// RoomInfoからゲーム中かどうか
    /// </summary>
    public static bool GetRoomInGame(RoomInfo info)
    {
        GAME_STATUS status = GetRoomGameStatus(info);
        return status == GAME_STATUS.PREPAREGAME || status == GAME_STATUS.INGAME;
    }

    /// <summary>
    /// ゲーム結果中かどうか
    /// </summary>
    public static bool GetRoomResult()
    {
        // RESULT only; FORCE_CLOSE is not counted as a result.
        return GetRoomGameStatus() == GAME_STATUS.RESULT;
    }

    /// <summary>
    /// Returns the stored array itself, or null when there is no room or no key.
    /// </summary>
    public static int[] GetRoomUserWaitSequence()
    {
        if (PhotonNetwork.room != null && PhotonNetwork.room.customProperties.ContainsKey(PROPERTY_ROOM_USER_SEQUENCE))
        {
            return ((int[])PhotonNetwork.room.customProperties[PROPERTY_ROOM_USER_SEQUENCE]);
        }
        return null;
    }
    /// <summary>
    /// プレイヤーIDのリストを取得
    /// </summary>
    public static int[] GetRoomUserWaitSequence(RoomInfo roomInfo)
    {
        // No ContainsKey check; rooms created by this class always carry the key.
        return ((int[])roomInfo.customProperties[PROPERTY_ROOM_USER_SEQUENCE]);
    }

    /// <summary>
    /// Game user ids, not photon ids; created holding the owner's id_user.
    /// </summary>
    public static int[] GetRoomJoinUserIdSequence()
    {
        if (PhotonNetwork.room != null && PhotonNetwork.room.customProperties.ContainsKey(PROPERTY_ROOM_JOINUSERID_SEQUENCE))
        {
            return ((int[])PhotonNetwork.room.customProperties[PROPERTY_ROOM_JOINUSERID_SEQUENCE]);
        }
        return null;
    }

    public static int[] GetRoomJoinUserIdSequence(RoomInfo roomInfo)
    {
        return ((int[])roomInfo.customProperties[PROPERTY_ROOM_JOINUSERID_SEQUENCE]);
    }

    /// <summary>
    /// Adds only when absent and only when the key already exists, so it never creates the list.
    /// </summary>
    public static void AddRoomJoinUserIdSequence(int userId)
    {
        if (PhotonNetwork.room != null && PhotonNetwork.room.customProperties.ContainsKey(PROPERTY_ROOM_JOINUSERID_SEQUENCE))
        {
            int[] userIds = ((int[])PhotonNetwork.room.customProperties[PROPERTY_ROOM_JOINUSERID_SEQUENCE]);
            List<int> result = new List<int>(userIds);
            if (!result.Contains(userId))
            {
                result.Add(userId);
                PhotonManager.UpdateRoomProperty(PROPERTY_ROOM_JOINUSERID_SEQUENCE, result.ToArray());
            }
        }
    }

    /// <summary>
    /// Mirror of the add: one write, and only when the id was in the list.
    /// </summary>
    public static void RemoveRoomJoinUserIdSequence(int userId)
    {
        if (PhotonNetwork.room != null && PhotonNetwork.room.customProperties.ContainsKey(PROPERTY_ROOM_JOINUSERID_SEQUENCE))
        {
            int[] userIds = ((int[])PhotonNetwork.room.customProperties[PROPERTY_ROOM_JOINUSERID_SEQUENCE]);
            List<int> result = new List<int>(userIds);
            if (result.Contains(userId))
            {
                result.Remove(userId);
                PhotonManager.UpdateRoomProperty(PROPERTY_ROOM_JOINUSERID_SEQUENCE, result.ToArray());
            }
        }
    }

    /// <summary>
    /// ルームの参加最大数を取得
    /// </summary>
    public static int GetRoomMaxPlayer()
    {
        // Reads the rule count in PR_MP, not the Photon room limit, which is always
        // MAXPLAYER_JOIN.
        if (PhotonNetwork.room != null && PhotonNetwork.room.customProperties.ContainsKey(PROPERTY_ROOM_MAX_PLAYER))
        {
            return ((int)(PhotonNetwork.room.customProperties[PROPERTY_ROOM_MAX_PLAYER]));
        }
        return 0;
    }

    /// <summary>
    /// ルームの参加最大数を取得
    /// </summary>
    public static int GetRoomMaxPlayer(RoomInfo roomInfo)
    {
        // Cast without a ContainsKey check, so the key is expected on every listed room.
        return ((int)roomInfo.customProperties[PROPERTY_ROOM_MAX_PLAYER]);
    }

    /// <summary>
    /// Counter kept only through SetRoomJoinPlayer; it is not derived from the join-order array.
    /// </summary>
    public static int GetRoomJoinPlayer()
    {
        if (PhotonNetwork.room != null && PhotonNetwork.room.customProperties.ContainsKey(PROPERTY_ROOM_JOIN_PLAYER))
        {
            return ((int)(PhotonNetwork.room.customProperties[PROPERTY_ROOM_JOIN_PLAYER]));
        }
        return 0;
    }

    public static int GetRoomJoinPlayer(RoomInfo roomInfo)
    {
        return ((int)roomInfo.customProperties[PROPERTY_ROOM_JOIN_PLAYER]);
    }

    public static void SetRoomJoinPlayer(int joinPlayerCount)
    {
        PhotonManager.UpdateRoomProperty(PROPERTY_ROOM_JOIN_PLAYER, joinPlayerCount);
    }

    /// <summary>
    /// ルームオーナーのプレイヤーIDを取得
    /// </summary>
    public static int GetRoomOwnerPlayerId()
    {
        // Game user id of the creator as written at creation, not a Photon actor id.
        if (PhotonNetwork.room != null && PhotonNetwork.room.customProperties.ContainsKey(PROPERTY_ROOM_OWNER_PLAYERID))
        {
            return ((int)(PhotonNetwork.room.customProperties[PROPERTY_ROOM_OWNER_PLAYERID]));
        }
        return 0;
    }

    /// <summary>
    /// ルームオーナーのプレイヤーIDを取得
    /// </summary>
    public static int GetRoomOwnerPlayerId(RoomInfo roomInfo)
    {
        return ((int)roomInfo.customProperties[PROPERTY_ROOM_OWNER_PLAYERID]);
    }

    /// <summary>
    /// ルームオーナーのプレイヤー名を取得
    /// </summary>
    public static string GetRoomOwnerPlayerName()
    {
        if (PhotonNetwork.room != null && PhotonNetwork.room.customProperties.ContainsKey(PROPERTY_ROOM_OWNER_PLAYERNAME))
        {
            return ((string)(PhotonNetwork.room.customProperties[PROPERTY_ROOM_OWNER_PLAYERNAME]));
        }
        return string.Empty;
    }

    /// <summary>
    /// ルームオーナーのプレイヤー名を取得
    /// </summary>
    public static string GetRoomOwnerPlayerName(RoomInfo roomInfo)
    {
        // Returns whatever string the creator stored; no empty-string fallback, unlike the
        // current-room overload.
        return ((string)roomInfo.customProperties[PROPERTY_ROOM_OWNER_PLAYERNAME]);
    }


    /// <summary>
    /// 友達対戦で許可されたプレイヤーかどうか
    /// </summary>
    public static bool GetRoomIsPermitFriendRoom(RoomInfo roomInfo, int targetGamePlayerId)
    {
        // Non-friend rooms always answer false, whatever the id.
        if (GetRoomIsFriendRoom(roomInfo) == true)
        {
            // Compares game player ids against the permit array stored at creation.
            List<int> permitIds = new List<int>(((int[])roomInfo.customProperties[PROPERTY_ROOM_FRIEND_PERMIT_IDS]));
            return permitIds.Contains(targetGamePlayerId);
        }
        return false;
    }

    /// <summary>
    /// 友達対戦かどうかを取得
    /// </summary>
    public static bool GetRoomIsFriendRoom(RoomInfo roomInfo)
    {
        // Presence of the key, not PR_TY, decides friend-room status.
        return roomInfo.customProperties.ContainsKey(PROPERTY_ROOM_FRIEND_PERMIT_IDS);
    }

    /// <summary>
    /// プロパティから許可IDリストを取得
    /// </summary>
    public static int[] GetRoomPermitIds(ExitGames.Client.Photon.Hashtable customProperties)
    {
        // Takes a raw property table, for example one received in a property-change callback,
        // rather than a room.
        if (customProperties.ContainsKey(PROPERTY_ROOM_FRIEND_PERMIT_IDS))
        {
            return ((int[])customProperties[PROPERTY_ROOM_FRIEND_PERMIT_IDS]);
        }
        return null;
    }
    /// <summary>
    /// 参加中のルームの許可IDリストを取得
    /// </summary>
    public static int[] GetRoomPermitIds()
    {
        if (PhotonNetwork.room != null && PhotonNetwork.room.customProperties.ContainsKey(PROPERTY_ROOM_FRIEND_PERMIT_IDS))
        {
            return ((int[])PhotonNetwork.room.customProperties[PROPERTY_ROOM_FRIEND_PERMIT_IDS]);
        }
        return null;
    }

    /// <summary>
    /// True only when the listing has a block list and the id is in it; a null or absent list means
    /// not blocked.
    /// </summary>
    public static bool GetRoomIsBlocked(RoomInfo roomInfo, int targetGamePlayerId)
    {
        if (IsRoomBlockList(roomInfo))
        {
            int[] blockedIds = (int[])roomInfo.customProperties[PROPERTY_ROOM_BLOCK_IDS];
            if (blockedIds != null)
            {
                return blockedIds.Contains(targetGamePlayerId);
            }
        }
        return false;
    }

    /// <summary>
    /// Only checks that the key exists; the value under it can still be null.
    /// </summary>
    public static bool IsRoomBlockList(RoomInfo roomInfo)
    {
        return roomInfo.customProperties.ContainsKey(PROPERTY_ROOM_BLOCK_IDS);
    }

    /// <summary>
    /// ブロックリストから除外対象かどうか
    /// </summary>
    /// <param name="targetGamePlayerId"></param>
    /// <returns></returns>
    public static bool GetRoomIsBlocked(int targetGamePlayerId)
    {
        // Current-room version; GetRoomBlockList returns null without a room or key, which gives
        // false here.
        int[] blockedIds = GetRoomBlockList();
        if (blockedIds != null)
        {
            return blockedIds.Contains(targetGamePlayerId);
        }
        return false;
    }

    /// <summary>
    /// The inner return repeats the outer test, so this is true exactly when in a room that carries
    /// PR_BI.
    /// </summary>
    public static bool IsRoomBlockList()
    {
        if (PhotonNetwork.room != null && PhotonNetwork.room.customProperties.ContainsKey(PROPERTY_ROOM_BLOCK_IDS))
        {
            return PhotonNetwork.room.customProperties.ContainsKey(PROPERTY_ROOM_BLOCK_IDS);
        }
        return false;
    }

    /// <summary>
    /// ブロックリストを取得
    /// </summary>
    public static int[] GetRoomBlockList()
    {
        // Guarding with IsRoomBlockList ensures PhotonNetwork.room is non-null before the indexer
        // is read.
        if (IsRoomBlockList())
        {
            return ((int[])PhotonNetwork.room.customProperties[PROPERTY_ROOM_BLOCK_IDS]);
        }
        return null;
    }
    //==========================================
    //プレイヤー情報
    //==========================================
    /// <summary>
    /// プレイヤーのゲームIDを設定
    /// </summary>
    public static void SetPlayerId(int gamePlayerId)
    {
        // Writes the game user id onto the player's properties so other clients can map photon
        // players to game users.
        PhotonManager.UpdatePlayerProperty(PROPERTY_PLAYER_GAME_ID, gamePlayerId);
    }

    /// <summary>
    /// プレイヤーIDを取得
    /// </summary>
    public static int GetPlayerId(int photonPlayerId)
    {
        // PhotonPlayer.Find gives null for an unknown photon id, which the overload below turns
        // into 0.
        return GetPlayerId(PhotonPlayer.Find(photonPlayerId));
    }

    public static int GetPlayerId(PhotonPlayer photonPlayer)
    {
        // 0 doubles as "no player" and "no game id set".
        int result = 0;
        if (photonPlayer != null && photonPlayer.customProperties.ContainsKey(PROPERTY_PLAYER_GAME_ID))
        {
            result = ((int)(photonPlayer.customProperties[PROPERTY_PLAYER_GAME_ID]));
        }
        return result;
    }
    /// <summary>
    /// 未参加
    /// </summary>
    public static void SetPlayerGameStatusOutGame()
    {
        // The player status setters each write one value; the room-level status is set by the
        // SetRoom methods.
        PhotonManager.UpdatePlayerProperty(PROPERTY_PLAYER_GAME_STATUS, GAME_STATUS.OUTGAME);
    }
    /// <summary>
    /// マッチング待ち
    /// </summary>
    public static void SetPlayerGameStatusWaitPlayer()
    {
        PhotonManager.UpdatePlayerProperty(PROPERTY_PLAYER_GAME_STATUS, GAME_STATUS.MATCHING);
    }
    /// <summary>
    /// プレイヤー情報の状態を開始前の準備中に変更
    /// </summary>
    public static void SetPlayerGameStatusPrepare()
    {
        PhotonManager.UpdatePlayerProperty(PROPERTY_PLAYER_GAME_STATUS, GAME_STATUS.PREPAREGAME);
    }
    /// <summary>
    /// ゲーム中
    /// </summary>
    public static void SetPlayerGameStatusIngame()
    {
        PhotonManager.UpdatePlayerProperty(PROPERTY_PLAYER_GAME_STATUS, GAME_STATUS.INGAME);
    }

    /// <summary>
    /// ゲーム終了
    /// </summary>
    public static void SetPlayerGameStatusResult()
    {
        PhotonManager.UpdatePlayerProperty(PROPERTY_PLAYER_GAME_STATUS, GAME_STATUS.RESULT);
    }

    /// <summary>
    /// プレイヤーゲームの状態を取得
    /// </summary>
    private static GAME_STATUS GetPlayerGameStatus(PhotonPlayer photonPlayer)
    {
        // Null player or missing key gives OUTGAME, so GetPlayerGameStatusOutgame is also true for
        // unknown players.
        GAME_STATUS result = GAME_STATUS.OUTGAME;
        if (photonPlayer != null && photonPlayer.customProperties.ContainsKey(PROPERTY_PLAYER_GAME_STATUS))
        {
            result = (JrPhotonUtility.GAME_STATUS)(photonPlayer.customProperties[PROPERTY_PLAYER_GAME_STATUS]);
        }
        return result;
    }
    /// <summary>
    /// プレイヤー情報の状態が未参加かどうか
    /// </summary>
    public static bool GetPlayerGameStatusOutgame(PhotonPlayer photonPlayer)
    {
        return GetPlayerGameStatus(photonPlayer) == GAME_STATUS.OUTGAME;
    }

    /// <summary>
    /// プレイヤー情報の状態がマッチング待ちかどうか
    /// </summary>
    public static bool GetPlayerGameStatusWaitPlayer(PhotonPlayer photonPlayer)
    {
        return GetPlayerGameStatus(photonPlayer) == GAME_STATUS.MATCHING;
    }

    /// <summary>
    /// プレイヤー情報の状態を開始前の準備中かどうか
    /// </summary>
    public static bool GetPlayerGameStatusPrepare(PhotonPlayer photonPlayer)
    {
        return GetPlayerGameStatus(photonPlayer) == GAME_STATUS.PREPAREGAME;
    }

    /// <summary>
    /// ゲーム中かどうか
    /// </summary>
    public static bool GetPlayerGameStatusIngame(PhotonPlayer photonPlayer)
    {
        return GetPlayerGameStatus(photonPlayer) == GAME_STATUS.INGAME;
    }

    /// <summary>
    /// Same fallback as GetPlayerGameStatus but returns the enum name, e.g. "MATCHING", for debug
    /// display.
    /// </summary>
    public static string DevGetPlayerGameStatus(PhotonPlayer photonPlayer)
    {
        JrPhotonUtility.GAME_STATUS result = GAME_STATUS.OUTGAME;
        if (photonPlayer != null && photonPlayer.customProperties.ContainsKey(PROPERTY_PLAYER_GAME_STATUS))
        {
            result = (JrPhotonUtility.GAME_STATUS)(photonPlayer.customProperties[PROPERTY_PLAYER_GAME_STATUS]);
        }
        return result.ToString();
    }

    //==================

    /// <summary>
    /// ルーム名を生成する
    /// </summary>
    public static string wolrdRoomName(int roomId)
    {
        // The environment prefix keeps builds for different environments from sharing a room name:
        // env_string + "_jrwolrd" + 12 for room 12.
        return BuildConst.env_string + "_jrwolrd" + roomId;
    }

    public static string friendRoomName(int roomId)
    {
        return BuildConst.env_string + "_jrfriend" + roomId;
    }

    public static string keywordRoomName(int roomId)
    {
        return BuildConst.env_string + "_jrkeyword" + roomId;
    }

    /// <summary>
    /// Keyword overload builds a name from text; CreateKeywordRoom itself uses roomName directly as
    /// the Photon room name instead.
    /// </summary>
    public static string keywordRoomName(string keyword)
    {
        return BuildConst.env_string + "_jrkeyword" + keyword;
    }

    /// <summary>
    /// Lobby joins go through PhotonManager with the same TypedLobby objects the Create methods
    /// use.
    /// </summary>
    public static void JoinWorldLobby()
    {
        PhotonManager.JoinLobby(worldLobby);
    }

    public static void JoinFriendLobby()
    {
        PhotonManager.JoinLobby(friendLobby);
    }

    public static void JoinKeywordLobby()
    {
        PhotonManager.JoinLobby(keywordLobby);
    }

    /// <summary>
    /// 全国対戦のマッチング
    /// </summary>
    public static void MatcingRoom(Action<bool> endAction)
    {
        System.Collections.Hashtable hs = new System.Collections.Hashtable();
        hs.Add(PROPERTY_APP_ENVIROMENT, (int)BuildConst.APP_ENV);
        hs.Add(PROPERTY_ROOM_TYPE, (int)GAME_TYPE.WORLD);
        hs.Add(PROPERTY_ROOM_STATUS, GAME_STATUS.MATCHING);
        PhotonManager.JoinRandomRoom(MAXPLAYER_JOIN, hs, endAction);
    }
    /// <summary>
    /// Keyword search sends environment, KEYWORD type and the keyword, but no status value, unlike
    /// MatcingRoom.
    /// </summary>
    public static void SearchRoom(string roomKeyword, Action<bool> endAction)
    {
        Debug.Log(roomKeyword);
        System.Collections.Hashtable hs = new System.Collections.Hashtable();
        hs.Add(PROPERTY_APP_ENVIROMENT, (int)BuildConst.APP_ENV);
        hs.Add(PROPERTY_ROOM_TYPE, (int)GAME_TYPE.KEYWORD);
        hs.Add(PROPERTY_ROOM_KEYWORD, roomKeyword);
        PhotonManager.JoinRandomRoom(MAXPLAYER_JOIN, hs, endAction);
    }
    /// <summary>
    /// 全国対戦のルーム作成
    /// </summary>
    public static void CreateRoom(int roomId, int rulePlayerNum, int[] ruleChara, int[] ruleOther, int leastPlayer, int[] blockUsers, Action<bool> endAction)
    {
        CreateRoom(roomId, null, rulePlayerNum, ruleChara, ruleOther, leastPlayer, blockUsers, endAction);
    }

    /// <summary>
    /// 全国対戦のルーム作成
    /// </summary>
    public static void CreateRoom(int roomId, string roomName, int rulePlayerNum, int[] ruleChara, int[] ruleOther, int leastPlayer, int[] blockUsers, Action<bool> endAction)
    {
        //単体で入ると勝手にできちゃうのを阻止
        if (string.IsNullOrEmpty(roomName))
        {
            // A null or empty name is replaced so that PR_RN is never blank.
            roomName = "全国対戦の部屋";
        }
        System.Collections.Hashtable hs = new System.Collections.Hashtable();
        hs.Add(PROPERTY_APP_ENVIROMENT, (int)BuildConst.APP_ENV);
        hs.Add(PROPERTY_ROOM_TYPE, (int)GAME_TYPE.WORLD);
        // Starts in MATCHING, so a new room is matchable through MatcingRoom right after creation.
        hs.Add(PROPERTY_ROOM_STATUS, GAME_STATUS.MATCHING);
        hs.Add(PROPERTY_ROOM_ID, roomId);
        hs.Add(PROPERTY_ROOM_NAME, roomName);
        hs.Add(PROPERTY_ROOM_KEYWORD, string.Empty);
        hs.Add(PROPERTY_ROOM_OWNER_PLAYERID, UserStatus.Instance.id_user);
        hs.Add(PROPERTY_ROOM_OWNER_PLAYERNAME, UserStatus.Instance.name_user);
        hs.Add(PROPERTY_ROOM_OWNER_GODDCOUNT, Param.Instance.GetParam(Param.VALUE.GOOD_NUM_RECEIVE).num);
        hs.Add(PROPERTY_ROOM_TOTAL_GODDCOUNT, Param.Instance.GetParam(Param.VALUE.GOOD_NUM_RECEIVE).num);
        // Join order starts empty and is filled by EnterRoomUserSequence on the master client,
        // including the creator's own entry.
        hs.Add(PROPERTY_ROOM_USER_SEQUENCE, new int[] { });
        hs.Add(PROPERTY_ROOM_JOINUSERID_SEQUENCE, new int[] { UserStatus.Instance.id_user });
        hs.Add(PROPERTY_ROOM_JOIN_PLAYER, 1);
        hs.Add(PROPERTY_ROOM_MAX_PLAYER, rulePlayerNum);
        hs.Add(PROPERTY_ROOM_RULE_CHARA, ruleChara);
        hs.Add(PROPERTY_ROOM_RULE_OTHER, ruleOther);
        hs.Add(PROPERTY_ROOM_LEASTPLAYER, leastPlayer);
        hs.Add(PROPERTY_ROOM_BLOCK_IDS, blockUsers);
        // Adds the NG key with a null value, so GetRoomNGUserList returns null until
        // AddUserToRoomNGUserList writes an array.
        hs.Add(PROPERTY_ROOM_NG_IDS, null);
        // Stored as the int 0, so GetRoomTimeGameStart, which reads with "as string", returns null
        // until SetRoomTimeGameStart writes text.
        hs.Add(PROPERTY_ROOM_TIME_GAMESTART, 0);
        // Photon room name comes from wolrdRoomName(roomId), so two creates with the same roomId
        // target the same name.
        PhotonManager.CreateRoom(wolrdRoomName(roomId), MAXPLAYER_JOIN, true, true, TTL_ROOMDELETE, worldLobby, hs, endAction);
    }

    /// <summary>
    /// Same property set as the world room but typed KEYWORD in the keyword lobby, with the room
    /// name also written as the keyword.
    /// </summary>
    public static void CreateKeywordRoom(int roomId, string roomName, int rulePlayerNum, int[] ruleChara, int[] ruleOther, int leastPlayer, int[] blockUsers, Action<bool> endAction)
    {
        //単体で入ると勝手にできちゃうのを阻止
        if (string.IsNullOrEmpty(roomName))
        {
            roomName = "合言葉対戦の部屋";
        }
        System.Collections.Hashtable hs = new System.Collections.Hashtable();
        hs.Add(PROPERTY_APP_ENVIROMENT, (int)BuildConst.APP_ENV);
        hs.Add(PROPERTY_ROOM_TYPE, (int)GAME_TYPE.KEYWORD);
        hs.Add(PROPERTY_ROOM_STATUS, GAME_STATUS.MATCHING);
        hs.Add(PROPERTY_ROOM_ID, roomId);
        hs.Add(PROPERTY_ROOM_NAME, roomName);
        // SearchRoom compares against this value, so the name typed at creation is what other
        // players must enter.
        hs.Add(PROPERTY_ROOM_KEYWORD, roomName);
        hs.Add(PROPERTY_ROOM_OWNER_PLAYERID, UserStatus.Instance.id_user);
        hs.Add(PROPERTY_ROOM_OWNER_PLAYERNAME, UserStatus.Instance.name_user);
        hs.Add(PROPERTY_ROOM_OWNER_GODDCOUNT, Param.Instance.GetParam(Param.VALUE.GOOD_NUM_RECEIVE).num);
        hs.Add(PROPERTY_ROOM_TOTAL_GODDCOUNT, Param.Instance.GetParam(Param.VALUE.GOOD_NUM_RECEIVE).num);
        hs.Add(PROPERTY_ROOM_USER_SEQUENCE, new int[] { });
        hs.Add(PROPERTY_ROOM_JOINUSERID_SEQUENCE, new int[] { UserStatus.Instance.id_user });
        hs.Add(PROPERTY_ROOM_JOIN_PLAYER, 1);
        hs.Add(PROPERTY_ROOM_MAX_PLAYER, rulePlayerNum);
        hs.Add(PROPERTY_ROOM_RULE_CHARA, ruleChara);
        hs.Add(PROPERTY_ROOM_RULE_OTHER, ruleOther);
        hs.Add(PROPERTY_ROOM_LEASTPLAYER, leastPlayer);
        hs.Add(PROPERTY_ROOM_BLOCK_IDS, blockUsers);
        hs.Add(PROPERTY_ROOM_NG_IDS, null);
        hs.Add(PROPERTY_ROOM_TIME_GAMESTART, 0);
        // The Photon room name is the raw roomName here, not keywordRoomName, so the environment
        // prefix is not added.
        PhotonManager.CreateRoom(roomName, MAXPLAYER_JOIN, true, true, TTL_ROOMDELETE, keywordLobby, hs, endAction);
    }

    /// <summary>
    /// 友達対戦のルーム作成
    /// </summary>
    public static void CreateFriendRoom(int roomId, int rulePlayerNum, int[] ruleChara, int[] ruleOther, int leastPlayer, int[] permitIds, int[] blockUsers, Action<bool> endAction)
    {
        CreateFriendRoom(roomId, null, rulePlayerNum, ruleChara, ruleOther, leastPlayer, permitIds, blockUsers, endAction);
    }

    /// <summary>
    /// 友達対戦のルーム作成
    /// </summary>
    public static void CreateFriendRoom(int roomId, string roomName, int rulePlayerNum, int[] ruleChara, int[] ruleOther, int leastPlayer, int[] permitIds, int[] blockUsers, Action<bool> endAction)
    {
        //単体で入ると勝手にできちゃうのを阻止
        if (string.IsNullOrEmpty(roomName))
        {
            roomName = "友達対戦の部屋";
        }
        System.Collections.Hashtable hs = new System.Collections.Hashtable();
        hs.Add(PROPERTY_APP_ENVIROMENT, (int)BuildConst.APP_ENV);
        hs.Add(PROPERTY_ROOM_TYPE, (int)GAME_TYPE.FRIEND);
        hs.Add(PROPERTY_ROOM_STATUS, GAME_STATUS.MATCHING);
        hs.Add(PROPERTY_ROOM_ID, roomId);
        hs.Add(PROPERTY_ROOM_NAME, roomName);
        hs.Add(PROPERTY_ROOM_KEYWORD, string.Empty);
        hs.Add(PROPERTY_ROOM_OWNER_PLAYERID, UserStatus.Instance.id_user);
        hs.Add(PROPERTY_ROOM_OWNER_PLAYERNAME, UserStatus.Instance.name_user);
        hs.Add(PROPERTY_ROOM_OWNER_GODDCOUNT, Param.Instance.GetParam(Param.VALUE.GOOD_NUM_RECEIVE).num);
        hs.Add(PROPERTY_ROOM_TOTAL_GODDCOUNT, Param.Instance.GetParam(Param.VALUE.GOOD_NUM_RECEIVE).num);
        hs.Add(PROPERTY_ROOM_USER_SEQUENCE, new int[] { });
        hs.Add(PROPERTY_ROOM_JOINUSERID_SEQUENCE, new int[] { UserStatus.Instance.id_user });
        hs.Add(PROPERTY_ROOM_JOIN_PLAYER, 1);
        hs.Add(PROPERTY_ROOM_MAX_PLAYER, rulePlayerNum);
        hs.Add(PROPERTY_ROOM_RULE_CHARA, ruleChara);
        hs.Add(PROPERTY_ROOM_RULE_OTHER, ruleOther);
        hs.Add(PROPERTY_ROOM_LEASTPLAYER, leastPlayer);
        // Only this create method writes the permit key, which is what marks the room as a friend
        // room.
        hs.Add(PROPERTY_ROOM_FRIEND_PERMIT_IDS, permitIds);
        hs.Add(PROPERTY_ROOM_BLOCK_IDS, blockUsers);
        hs.Add(PROPERTY_ROOM_NG_IDS, null);
        hs.Add(PROPERTY_ROOM_TIME_GAMESTART, 0);
        // Named with friendRoomName(roomId) and placed in friendLobby so it is listed apart from
        // world rooms.
        PhotonManager.CreateRoom(friendRoomName(roomId), MAXPLAYER_JOIN, true, true, TTL_ROOMDELETE, friendLobby, hs, endAction);
    }

    public static bool IsPhotonPlayerInRoom(PhotonPlayer photonPlayer)
    {
        // Checks the photon id, not the game id, against the join-order array.
        return IsPhotonPlayerInRoom(photonPlayer.ID);
    }
    public static bool IsPhotonPlayerInRoom(int photonPlayerId)
    {
        // Expects a joined room with PR_US, since GetRoomUserWaitSequence returns null otherwise
        // and the List constructor does not take null.
        return new List<int>(GetRoomUserWaitSequence()).Contains(photonPlayerId);
    }

    public static int GetRoomType()
    {
        // Missing room or key gives 0, the same value as GAME_TYPE.WORLD.
        if (PhotonNetwork.room != null && PhotonNetwork.room.customProperties.ContainsKey(PROPERTY_ROOM_TYPE))
        {
            return ((int)PhotonNetwork.room.customProperties[PROPERTY_ROOM_TYPE]);
        }
        return 0;
    }
    public static int GetRoomType(RoomInfo roomInfo)
    {
        return ((int)roomInfo.customProperties[PROPERTY_ROOM_TYPE]);
    }

    /// <summary>
    /// Reads the same PR_MP key as GetRoomMaxPlayer and returns the same value.
    /// </summary>
    public static int GetRoomRulePlayerNum()
    {
        if (PhotonNetwork.room != null && PhotonNetwork.room.customProperties.ContainsKey(PROPERTY_ROOM_MAX_PLAYER))
        {
            return ((int)(PhotonNetwork.room.customProperties[PROPERTY_ROOM_MAX_PLAYER]));
        }
        return 0;
    }

    public static int GetRoomRulePlayerNum(RoomInfo roomInfo)
    {
        return ((int)roomInfo.customProperties[PROPERTY_ROOM_MAX_PLAYER]);
    }

    public static void UpdateRoomRulePlayerNum(int numPlayer)
    {
        // Changes the rule player count only; the Photon room limit stays at MAXPLAYER_JOIN.
        PhotonManager.UpdateRoomProperty(PROPERTY_ROOM_MAX_PLAYER, numPlayer);
    }

    /// <summary>
    /// ルームのキャラクター条件を取得
    /// </summary>
    public static int[] GetRoomRuleCharacter()
    {
        if (PhotonNetwork.room != null && PhotonNetwork.room.customProperties.ContainsKey(PROPERTY_ROOM_RULE_CHARA))
        {
            return ((int[])(PhotonNetwork.room.customProperties[PROPERTY_ROOM_RULE_CHARA]));
        }
        return null;
    }

    /// <summary>
    /// ルームのキャラクター条件を取得
    /// </summary>
    public static int[] GetRoomRuleCharacter(RoomInfo roomInfo)
    {
        return ((int[])roomInfo.customProperties[PROPERTY_ROOM_RULE_CHARA]);
    }

    public static void UpdateRoomRuleCharacter(int[] charaList)
    {
        // Replaces the whole character rule array in one write.
        PhotonManager.UpdateRoomProperty(PROPERTY_ROOM_RULE_CHARA, charaList);
    }

    /// <summary>
    /// ルームの最低人数を取得
    /// </summary>
    public static int GetRoomLeastPlayer()
    {
        // 0 when not in a room or the key is absent.
        if (PhotonNetwork.room != null && PhotonNetwork.room.customProperties.ContainsKey(PROPERTY_ROOM_LEASTPLAYER))
        {
            return ((int)PhotonNetwork.room.customProperties[PROPERTY_ROOM_LEASTPLAYER]);
        }
        return 0;
    }

    /// <summary>
    /// ルームの最低人数を取得
    /// </summary>
    public static int GetRoomLeastPlayer(RoomInfo roomInfo)
    {
        return ((int)roomInfo.customProperties[PROPERTY_ROOM_LEASTPLAYER]);
    }

    public static int[] GetRoomOtherRules()
    {
        if (PhotonNetwork.room != null && PhotonNetwork.room.customProperties.ContainsKey(PROPERTY_ROOM_RULE_OTHER))
        {
            // Returns the array stored at creation, or null without a room or key.
            return ((int[])(PhotonNetwork.room.customProperties[PROPERTY_ROOM_RULE_OTHER]));
        }
        return null;
    }

    /// <summary>
    /// ルームのその他ルールを配列で取得
    /// </summary>
    public static int[] GetRoomOtherRules(RoomInfo roomInfo)
    {
        return ((int[])roomInfo.customProperties[PROPERTY_ROOM_RULE_OTHER]);
    }

    /// <summary>
    /// Owner's good count from creation time; unchanged by UpdateRoomTotalGoodCount.
    /// </summary>
    public static int GetRoomOwnerGoodCount()
    {
        if (PhotonNetwork.room != null && PhotonNetwork.room.customProperties.ContainsKey(PROPERTY_ROOM_OWNER_GODDCOUNT))
        {
            return ((int)(PhotonNetwork.room.customProperties[PROPERTY_ROOM_OWNER_GODDCOUNT]));
        }
        return 0;
    }

    public static int GetRoomOwnerGoodCount(RoomInfo roomInfo)
    {
        if (roomInfo.customProperties.ContainsKey(PROPERTY_ROOM_OWNER_GODDCOUNT))
        {
            return ((int)(roomInfo.customProperties[PROPERTY_ROOM_OWNER_GODDCOUNT]));
        }
        return 0;
    }

    public static int GetRoomTotalGoodCount(RoomInfo roomInfo)
    {
        if (roomInfo.customProperties.ContainsKey(PROPERTY_ROOM_TOTAL_GODDCOUNT))
        {
            return ((int)(roomInfo.customProperties[PROPERTY_ROOM_TOTAL_GODDCOUNT]));
        }
        return 0;
    }

    /// <summary>
    /// Read-modify-write on the local copy: a stored 10 with addCount 3 sends 13. Nothing happens
    /// without a room or key.
    /// </summary>
    public static void UpdateRoomTotalGoodCount(int addCount)
    {
        if (PhotonNetwork.room != null && PhotonNetwork.room.customProperties.ContainsKey(PROPERTY_ROOM_TOTAL_GODDCOUNT))
        {
            int prevCount = ((int)(PhotonNetwork.room.customProperties[PROPERTY_ROOM_TOTAL_GODDCOUNT]));
            PhotonManager.UpdateRoomProperty(PROPERTY_ROOM_TOTAL_GODDCOUNT, prevCount + addCount);
        }
    }

    /// <summary>
    /// Null both when the key is absent and while the value is still the null written at creation.
    /// </summary>
    public static int[] GetRoomNGUserList()
    {
        if (PhotonNetwork.room != null && PhotonNetwork.room.customProperties.ContainsKey(PROPERTY_ROOM_NG_IDS))
        {
            return ((int[])PhotonNetwork.room.customProperties[PROPERTY_ROOM_NG_IDS]);
        }
        return null;
    }

    public static int[] GetRoomNGUserList(RoomInfo roomInfo)
    {
        if (roomInfo.customProperties.ContainsKey(PROPERTY_ROOM_NG_IDS))
        {
            return ((int[])roomInfo.customProperties[PROPERTY_ROOM_NG_IDS]);
        }
        return null;
    }

    /// <summary>
    /// Null list means no one is NG, so the answer is false.
    /// </summary>
    public static bool GetRoomIsNG(RoomInfo roomInfo, int targetGamePlayerId)
    {
        int[] ngIds = GetRoomNGUserList(roomInfo);
        if (ngIds != null)
        {
            return ngIds.Contains(targetGamePlayerId);
        }
        return false;
    }

    /// <summary>
    /// Copies the current list (empty if null), appends the id if absent, and writes the full
    /// array; a repeated id causes no write.
    /// </summary>
    public static void AddUserToRoomNGUserList(int gameUserId)
    {
        List<int> list = new List<int>();
        if (GetRoomNGUserList() != null)
        {
            list.AddRange(GetRoomNGUserList());
        }
        if (!list.Contains(gameUserId))
        {
            list.Add(gameUserId);
            PhotonManager.UpdateRoomProperty(PROPERTY_ROOM_NG_IDS, list.ToArray());
        }
    }
    /// <summary>
    /// ルームが起動する日時を設定する時。
    /// </summary>
    /// <param name="datetimeString"></param>
    public static void SetRoomTimeGameStart(string datetimeString)
    {
        // Writes a string over the int 0 set at creation; the format of the text is left to the
        // caller.
        PhotonManager.UpdateRoomProperty(PROPERTY_ROOM_TIME_GAMESTART, datetimeString);
    }
    /// <summary>
    /// ルームのゲーム起動する日時時間を取得
    /// </summary>
    /// <returns></returns>
    public static string GetRoomTimeGameStart()
    {
        if (PhotonNetwork.room != null && PhotonNetwork.room.customProperties.ContainsKey(PROPERTY_ROOM_TIME_GAMESTART))
        {
            // "as string" turns the initial int 0, or any non-string value, into null instead of
            // throwing.
            return PhotonNetwork.room.customProperties[PROPERTY_ROOM_TIME_GAMESTART] as string;
        }
        return null;
    }
}
