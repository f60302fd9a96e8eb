// -- C#で動作するカスタムコードを記述する。
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// DdPhoton関連処理（プレイヤー操作）.
/// </summary>
[RequireComponent(typeof(PhotonView))]
public class JrPhotonHandler : Photon.MonoBehaviour {
    /// <summary>
    /// Not referenced by any method shown here.
    /// </summary>
    public const int PRECISION = 10000;

    public const int RPCTARGET_NONE = 0;

    /// <summary>
    /// Backing field for the singleton. Instance creates it lazily, and both DestroyInstance and
    /// OnDestroy set it back to null.
    /// </summary>
    static JrPhotonHandler instance;

    /// <summary>
    /// Each id is sent as the first argument of _RPCGame and picks the branch in its switch. Every
    /// client must agree on these values because they go over the wire. The numeric gaps between
    /// groups do not matter to dispatch.
    /// </summary>
    public const int RPC_ROOM_JOIN = 1;
    public const int RPC_ROOM_JOINCANCEL = 2;
    public const int RPC_ROOM_GAMESTART = 3;
    public const int RPC_ROOM_FOOKEVENT = 4;
    public const int RPC_ROOM_FOOKEVENT_EACHUSER = 5;
    public const int RPC_ROOM_JOINWATCHER = 6;
    public const int RPC_ROOM_LEAVEWATCHER = 7;
    public const int RPC_ROOM_NEXTDAY = 11;
    public const int RPC_ROOM_NEXTTURN = 12;
    public const int RPC_ROOM_COMMENT = 21;
    public const int RPC_ROOM_VOTE = 22;
    public const int RPC_ROOM_TALENT = 23;
    public const int RPC_ROOM_DOKUSAI = 24;
    public const int RPC_ROOM_VOTERESULT = 31;
    public const int RPC_ROOM_TALENTRESULT = 32;
    public const int RPC_ROOM_OTHERRESULT = 33;
    public const int RPC_ROOM_NEXTTHEME = 41;
    public const int RPC_ROOM_REQUEST_TIMESHORTCUT = 61;
    public const int RPC_ROOM_EXEC_TIMESHORTCUT = 62;
    public const int RPC_ROOM_REQUEST_TIMEEXTENT = 63;
    public const int RPC_ROOM_EXEC_TIMEEXTENT = 64;
    public const int RPC_ROOM_NG_ENTRY = 65;
    public const int RPC_ROOM_JOIN_REQUEST = 71;
    public const int RPC_ROOM_RETURN_JOIN_REQUEST = 72;
    public const int RPC_ROOM_REQUESTRPC = 91;
    public const int RPC_ROOM_RETURNRPC = 92;
    public const int RPC_ROOM_REQUESTCURRENT = 93;
    public const int RPC_ROOM_RETURNCURRENT = 94;
    public const int RPC_ROOM_REQUEST_DAYTIMELIMIT = 95;
    public const int RPC_ROOM_RETURN_DAYTIMELIMIT = 96;
    public const int RPC_ROOM_FORCECLOSE = 101;

    /// <summary>
    /// This controller receives every decoded RPC. While it is null, ordinary game RPCs are parked
    /// in unableRpcList instead of being executed.
    /// </summary>
    private RoomController roomController;
    /// <summary>
    /// This is the global receive gate. While it is false, live game RPCs are parked in
    /// unableRpcList. SetController clears it through Init, and SetEnableGameRpc sets it.
    /// </summary>
    private bool enableRpc;
    /// <summary>
    /// Sequence number of this client's outgoing game RPCs, placed at intParams[1]. Receivers drop
    /// any RPC whose number is not above the last one they saw from that sender. Init sets it to 0,
    /// and execRpcRetrunRpcs resyncs it.
    /// </summary>
    private int ownCountPlayerRpc;
    /// <summary>
    /// Handle of the running ExecReservedRpc coroutine. A non-null value means the coroutine is
    /// already running, so SetPlayerRpc and AddReserveGameRpc do not start a second one. Init stops
    /// it and clears it.
    /// </summary>
    private IEnumerator enumExecReservedRpc;
    /// <summary>
    /// Built by setRpcTurnResult and sent straight away by the three result senders. Each build
    /// allocates a new array.
    /// </summary>
    private int[] commonIntParams;
    private int[] commonStrParams;
    /// <summary>
    /// These two are filled by parseRpcTurnResult from header slots 3 and 4 of a result RPC. The
    /// exec*Result methods then read them.
    /// </summary>
    private int commonTurnDay;
    private int commonTargetStateGame;
    /// <summary>
    /// Hold counter for each game player id. A value above 0 means incoming comments, votes and
    /// talents for that player are queued instead of executed.
    /// </summary>
    private Dictionary<int, int> enablePlayerRpc = new Dictionary<int, int>();
    /// <summary>
    /// Highest sequence number accepted so far from each sender. The key is intParams[0], which is
    /// the sender's id_user.
    /// </summary>
    private Dictionary<int, int> countPlayerRpc = new Dictionary<int, int>();
    /// <summary>
    /// Game RPCs that arrived before a controller was set or while the gate was closed.
    /// ExecUnableRPCRequest replays them oldest first.
    /// </summary>
    private List<RPCData> unableRpcList = new List<RPCData>();
    /// <summary>
    /// FIFO queue of deferred RPCs for each game player id. Only ExecReservedRpc drains it, and it
    /// takes the head item only.
    /// </summary>
    private Dictionary<int, List<RPCData>> reservedRpcList = new Dictionary<int, List<RPCData>>();
    /// <summary>
    /// Every game RPC that passed the gate and was not force-executed, in arrival order. When
    /// another client asks for a resync, execRpcReqeustRpcs resends these entries to it.
    /// </summary>
    private List<RPCData> logRpcList = new List<RPCData>();
    /// <summary>
    /// Decoded result of the last turn-result RPC. parseRpcTurnResult replaces all four collections
    /// with new instances each time, so each controller call gets fresh objects.
    /// </summary>
    private Dictionary<int, int> commonAttackedIds = new Dictionary<int, int>();
    private List<int> commonExTalnetDatas = new List<int>();
    private List<int> commonWinGroupIds = new List<int>();
    private List<int> commonAddWinUserIds = new List<int>();

    /// <summary>
    /// Creates the handler on a new GameObject on first access. Because of RequireComponent,
    /// AddComponent also attaches a PhotonView. DontDestroyOnLoad keeps the object alive across
    /// scene loads.
    /// </summary>
    public static JrPhotonHandler Instance {
        get {
            if (instance == null) {
                GameObject obj = new GameObject("JrPhotonHandler");
                instance = obj.AddComponent<JrPhotonHandler>();
                DontDestroyOnLoad(obj);
            }

            return instance;
        }
    }

    /// <summary>
    /// Lets callers test for the singleton without the side effect of Instance, which would create
    /// one.
    /// </summary>
    public static bool HasInstance() {
        return (instance != null);
    }

    /// <summary>
    /// シーン遷移でPhotonViewが無くなった時に呼び出して消す.
    /// </summary>
    public static void DestroyInstance() {
        // The GameObject is destroyed at the end of the frame. The static field is cleared at
        // once, so a later Instance call builds a new handler instead of returning the dying one.
        if (instance != null) {
            GameObject.DestroyObject(instance.gameObject);
            instance = null;
        }
    }

    /// <summary>
    /// Clears the static field when Unity destroys the object some other way, so Instance never
    /// hands out a destroyed component.
    /// </summary>
    void OnDestroy() {
        instance = null;
    }

    void Start() {
        // ViewIDの指定をしないとProjectLibraryの指定が反映されない.
        this.photonView.viewID = 1;
        // 常用の同期型名前付きRPCを指定
        if (this.photonView.ObservedComponents == null) {
            // The list may be null on a freshly added PhotonView. Creating it here keeps the Add
            // below from throwing.
            this.photonView.ObservedComponents = new List<Component>();
        }
        this.photonView.ObservedComponents.Add(this);

    }

    /// <summary>
    /// システム初期化.
    /// </summary>
    public void Init() {
        // Resets all receive-side state for a new room, leaving only the controller reference.
        // Anything parked, queued or logged from the previous session is dropped. The gate starts
        // closed.
        enableRpc = false;
        enablePlayerRpc.Clear();
        ownCountPlayerRpc = 0;

        countPlayerRpc.Clear();
        unableRpcList.Clear();
        reservedRpcList.Clear();
        logRpcList.Clear();

        // The drain coroutine is stopped so it does not keep iterating the cleared queues. Setting
        // the handle to null lets the next reserve start a fresh coroutine.
        if (enumExecReservedRpc != null) {
            StopCoroutine(enumExecReservedRpc);
            enumExecReservedRpc = null;
        }
    }


    /// <summary>
    /// 該当ゲームモードのコントローラーを登録 : 通常起動.
    /// </summary>
    /// <param name="roomController">Room controller.</param>
    public void SetController(RoomController roomController) {
        // Init runs after the assignment. A new controller therefore starts with the gate closed
        // and empty queues, and the caller must call SetEnableGameRpc(true) before live RPCs reach
        // it.
        this.roomController = roomController;

        Init();
    }

    /// <summary>
    /// RPC受付指定.
    /// </summary>
    /// <param name="enable">If set to <c>true</c> enable.</param>
    public void SetEnableGameRpc(bool enable) {
        AddDevLogs("SetEnbaleGame " + enable +  " "+Time.frameCount);
        // Opening the gate does not replay unableRpcList. Callers use ExecUnableRPCRequest for
        // that.
        enableRpc = enable;
    }

    /// <summary>
    /// ユーザー毎のRPC受付指定.
    /// </summary>
    /// <param name="gamePlayerId">Game player identifier.</param>
    /// <param name="reserve">If set to <c>true</c> reserve.</param>
    public void SetPlayerRpc(int gamePlayerId, bool reserve) {
        AddDevLogs("SetPlayer " + gamePlayerId + "," + reserve);
        // The counter nests. Two reserves followed by one release leave 1, so the player stays
        // held. An extra release is floored at 0 by Mathf.Max.
        if (!enablePlayerRpc.ContainsKey(gamePlayerId)) {
            enablePlayerRpc.Add(gamePlayerId, 0);
        }
        if (reserve) {
            enablePlayerRpc[gamePlayerId]++;
        } else {
            enablePlayerRpc[gamePlayerId] = Mathf.Max(enablePlayerRpc[gamePlayerId] - 1, 0);
        }

        // The drain coroutine is started only on a reserve. A release needs no start, because
        // anything queued already started it through AddReserveGameRpc.
        if (reserve && enumExecReservedRpc == null) {
            enumExecReservedRpc = ExecReservedRpc();
            StartCoroutine(enumExecReservedRpc);
        }
    }

    private bool CheckReserveGameRpc(int gamePlayerId, bool includeReserve) {
        // Player id 0 means "any player". It returns true as soon as one player's hold counter is
        // positive.
        if (gamePlayerId == 0) {
            return CheckAllPlayereRpc();

        }
        bool result = false;
        // A pending queue counts as held only when includeReserve is true. New arrivals pass true,
        // so they line up behind earlier queued items from the same player and keep their order.
        // The drain passes false, so its own queue does not block it.
        if (enablePlayerRpc.ContainsKey(gamePlayerId)) {
            result |= (enablePlayerRpc[gamePlayerId] > 0);
        }
        if (includeReserve && reservedRpcList.ContainsKey(gamePlayerId) && reservedRpcList[gamePlayerId] != null) {
            result |= (reservedRpcList[gamePlayerId].Count > 0);

        }
        return result;
    }

    ///  全プレイヤーにRPC実行が出来るか.
    private bool CheckAllPlayereRpc() {
        // Returns false for an empty dictionary. It also returns false when every counter is 0.
        foreach (int key in enablePlayerRpc.Keys) {
            if (enablePlayerRpc[key] > 0) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// RPCに掲示する送信者自身のカウント.
    /// </summary>
    /// <returns>The player rpc count.</returns>
    private int GetPlayerRpcCount() {
        // Pre-increment makes the first value sent 1. A receiver with no entry for this sender
        // starts at 0, so 0 < 1 accepts it.
        return ++ownCountPlayerRpc;
    }

    /// <summary>
    /// 指定ユーザーの適切なカウント判定.
    /// </summary>
    /// <returns><c>true</c>, if player rpc count was checked, <c>false</c> otherwise.</returns>
    /// <param name="gamePlayerId">Game player identifier.</param>
    /// <param name="count">Count.</param>
    private bool CheckPlayerRpcCount(int gamePlayerId, int count) {
        // Accepts only a number strictly greater than the last one recorded, then records it.
        // Suppose the last value was 5. Receiving 7 is accepted and stores 7. A later 6 or a
        // repeated 7 is rejected. Gaps are allowed.
        if (!countPlayerRpc.ContainsKey(gamePlayerId)) {
            countPlayerRpc.Add(gamePlayerId, 0);
        }
        bool exec = (countPlayerRpc[gamePlayerId] < count);
        if (exec) {
            countPlayerRpc[gamePlayerId] = count;
        }
        return exec;
    }

    //----------------------------------------------------------------
    // サーバー送信
    //---------------------------------

    /// <summary>
    /// RPC : ルーム参加送信.
    /// </summary>
    public void CallRPCJoinRoom(int gameUserId,
                                string userName,
                                int playerId,
                                int hopeCharaId,
                                int hopeSubCharaId,
                                int goodCount,
                                string record,
                                bool devPlayer) {
        // Game RPC layout: [0] is the sender's id_user and [1] is its sequence number. Payload
        // starts at [2]. execRpcJoinRoom reads these same slots, so the order must stay in step
        // with it. hopeSubCharaId sits last at [7].
        int[] intParams = new int[] {
            UserStatus.Instance.id_user, GetPlayerRpcCount(),
            gameUserId, playerId, hopeCharaId, devPlayer ? 1 : 0, goodCount, hopeSubCharaId
        };
        string[] strParams = new string[] {
            userName, record
        };
        // PhotonTargets.All also runs the RPC on the sender. The local state therefore changes
        // through the same receive path, and the sender's own number is recorded in
        // countPlayerRpc. The three trailing booleans become _RPCGame's execForce, isRequestRPCs
        // and unableRPCs.
        PhotonNetwork.RPC(this.photonView, "_RPCGame", PhotonTargets.All, false, RPC_ROOM_JOIN, intParams, strParams, false, false, false);
    }
    public void CallRPCRequestJoinRoom(int gameUserId,
                                    string userName,
                                    int playerId,
                                    int hopeCharaId,
                                    int hopeSubCharaId,
                                    int goodCount,
                                    string record,
                                    bool devPlayer) {
        // Same layout as CallRPCJoinRoom but sent under RPC_ROOM_JOIN_REQUEST, so the receiver
        // routes it to photonRequestJoinRoom.
        int[] intParams = new int[] {
            UserStatus.Instance.id_user, GetPlayerRpcCount(),
            gameUserId, playerId, hopeCharaId, devPlayer ? 1 : 0, goodCount, hopeSubCharaId
        };
        string[] strParams = new string[] {
            userName, record
        };
        PhotonNetwork.RPC(this.photonView, "_RPCGame", PhotonTargets.All, false, RPC_ROOM_JOIN_REQUEST, intParams, strParams, false, false, false);
    }

    public void CallRPCReturnRequestJoinRoom(int gameUserId,int returnCode) {
        // Payload: [2] is the user being answered and [3] is the return code.
        // execRpcReturnRequestJoinRoom reads them.
        int[] intParams = new int[] {        UserStatus.Instance.id_user, GetPlayerRpcCount(),            gameUserId,            returnCode        };
        PhotonNetwork.RPC(this.photonView, "_RPCGame", PhotonTargets.All, false, RPC_ROOM_RETURN_JOIN_REQUEST, intParams, null, false, false, false);
    }






    /// <summary>
    /// RPC : ルーム参加キャンセル送信.
    /// </summary>
    public void CallRPCJoinCancelRoom(int gameUserId, int goodCount) {
        // Payload: [2] is gameUserId and [3] is goodCount.
        int[] intParams = new int[] { UserStatus.Instance.id_user, GetPlayerRpcCount(), gameUserId, goodCount };
        PhotonNetwork.RPC(this.photonView, "_RPCGame", PhotonTargets.All, false, RPC_ROOM_JOINCANCEL, intParams, null, false, false, false);
    }


    /// <summary>
    /// RPC : ウォッチャー参加送信.
    /// </summary>
    public void CallRPCJoinWatchRoom(int gameUserId, string showName) {
        int[] intParams = new int[] { UserStatus.Instance.id_user, GetPlayerRpcCount(), gameUserId };
        // The display name travels as strParams[0].
        string[] strParams = new string[] { showName };
        PhotonNetwork.RPC(this.photonView, "_RPCGame", PhotonTargets.All, false, RPC_ROOM_JOINWATCHER, intParams, strParams, false, false, false);
    }

    /// <summary>
    /// RPC : ウォッチャー参加キャンセル送信.
    /// </summary>
    public void CallRPCLeaveWatchRoom(int gameUserId) {
        // Only the leaving watcher's id travels, at [2].
        int[] intParams = new int[] { UserStatus.Instance.id_user, GetPlayerRpcCount(), gameUserId };
        PhotonNetwork.RPC(this.photonView, "_RPCGame", PhotonTargets.All, false, RPC_ROOM_LEAVEWATCHER, intParams, null, false, false, false);
    }


    /// <summary>
    /// RPC : ゲーム開始.
    /// </summary>
    public void CallRPCStartGame(int gameUserId, Dictionary<int, int> characterList, Dictionary<int, int> subCharacterList, List<int> buddyInfos, List<int> subBuddyInfos) {
        // Layout: 7 header slots, then key/value pairs for each dictionary, then the two lists.
        // With 2 characters, 1 sub-character, 3 buddies and 0 sub-buddies, the size is 7 + 4 + 2 +
        // 3 + 0 = 16. The counts in [3]–[6] tell execRpcGameStart how far each section runs.
        int[] intParams = new int[7 + characterList.Count * 2 + subCharacterList.Count * 2 + buddyInfos.Count + subBuddyInfos.Count];
        intParams[0] = UserStatus.Instance.id_user;
        intParams[1] = GetPlayerRpcCount();
        intParams[2] = gameUserId;
        intParams[3] = characterList.Count;
        intParams[4] = subCharacterList.Count;
        intParams[5] = buddyInfos.Count;
        intParams[6] = subBuddyInfos.Count;
        int idx = 7;
        // Pair order follows the dictionary's enumeration. The receiver rebuilds a dictionary, so
        // only the key/value pairing matters.
        foreach (int key in characterList.Keys) {
            intParams[idx] = key;
            intParams[idx + 1] = characterList[key];
            idx += 2;
        }
        foreach (int key in subCharacterList.Keys) {
            intParams[idx] = key;
            intParams[idx + 1] = subCharacterList[key];
            idx += 2;
        }
        foreach (int number in buddyInfos) {
            intParams[idx] = number;
            idx += 1;
        }
        foreach (int number in subBuddyInfos) {
            intParams[idx] = number;
            idx += 1;
        }
        PhotonNetwork.RPC(this.photonView, "_RPCGame", PhotonTargets.All, false, RPC_ROOM_GAMESTART, intParams, null, false, false, false);
    }

    /// <summary>
    /// RPC : 生存者シフト送信.
    /// </summary>
    public void CallRPCFookEvent(int gameUserId, int eventId, int turnDay) {
        // Payload: [3] is the event id and [4] is turnDay. execRpcFookEvent forwards both.
        int[] intParams = new int[] { UserStatus.Instance.id_user, GetPlayerRpcCount(), gameUserId, eventId, turnDay };
        PhotonNetwork.RPC(this.photonView, "_RPCGame", PhotonTargets.All, false, RPC_ROOM_FOOKEVENT, intParams, null, false, false, false);
    }

    /// <summary>
    /// RPC : 生存者シフト送信（他ユーザーごと）.
    /// </summary>
    public void CallRPCFookEventEachUser(int gameUserId, int eventId, int turnDay) {
        // Same layout as CallRPCFookEvent. The receiver routes it to photonReceiveEventEachUser,
        // which also takes gameUserId.
        int[] intParams = new int[] { UserStatus.Instance.id_user, GetPlayerRpcCount(), gameUserId, eventId, turnDay };
        PhotonNetwork.RPC(this.photonView, "_RPCGame", PhotonTargets.All, false, RPC_ROOM_FOOKEVENT_EACHUSER, intParams, null, false, false, false);
    }

    /// <summary>
    /// 次テーマ開始.
    /// </summary>
    /// <param name="gameUserId"></param>
    /// <param name="targetTurnDay"></param>
    /// <param name="nextTheme"></param>
    public void CallRPCNextTheme(int gameUserId, int targetTurnDay, string nextTheme) {
        // Payload: [2] is gameUserId and [3] is targetTurnDay. The theme text is strParams[0].
        int[] intParams = new int[] { UserStatus.Instance.id_user, GetPlayerRpcCount(), gameUserId, targetTurnDay };
        string[] strParams = new string[] { nextTheme };
        PhotonNetwork.RPC(this.photonView, "_RPCGame", PhotonTargets.All, false, RPC_ROOM_NEXTTHEME, intParams, strParams, false, false, false);
    }

    /// <summary>
    /// 新しい日へ.
    /// </summary>
    public void CallRPCNextDay(int gameUserId, int turnDay, string dayLimitTime) {
        // The day limit time travels as a string in strParams[0]. The receiver passes it through
        // unchanged.
        int[] intParams = new int[] { UserStatus.Instance.id_user, GetPlayerRpcCount(), gameUserId, turnDay };
        string[] strParams = new string[] { dayLimitTime };
        PhotonNetwork.RPC(this.photonView, "_RPCGame", PhotonTargets.All, false, RPC_ROOM_NEXTDAY, intParams, strParams, false, false, false);
    }


    /// <summary>
    /// 次ターンへ（投票など）.
    /// </summary>
    public void CallRPCNextTurn(int gameUserId, int turnDay, int nextTurnState, string limitTime) {
        // Payload: [3] is turnDay and [4] is the next turn state. The limit time is strParams[0].
        int[] intParams = new int[] { UserStatus.Instance.id_user, GetPlayerRpcCount(), gameUserId, turnDay, nextTurnState };
        string[] strParams = new string[] { limitTime };
        PhotonNetwork.RPC(this.photonView, "_RPCGame", PhotonTargets.All, false, RPC_ROOM_NEXTTURN, intParams, strParams, false, false, false);
    }

    /// <summary>
    /// RPC : コメントを送る.
    /// </summary>
    public void CallRPCSendComment(int gameUserId, int playerId, string userName, 
        int commentDay, int commentStateGame, int commentType, int frameType, int gropuId, int showTalentId,
        int[] showUserIds, bool showGrave, int delay, string text, string date, int commentExParam, int userRowId, int targetPhotonId ) {
        // Layout: 15 fixed slots [0]–[14], where [14] holds the number of show-user ids, followed
        // by the ids from [15]. Three ids give an array of 18 with the ids at 15–17. A null list
        // gives 15 slots with [14] = 0.
        int addNum = (showUserIds == null ? 0 : showUserIds.Length);
        int[] intParams = new int[14 + 1 + addNum /*共通プロパティ＋ユーザーid数＋ユーザーid*/];
        intParams[0] = UserStatus.Instance.id_user; intParams[1] = GetPlayerRpcCount();
        intParams[2] = gameUserId; intParams[3] = playerId;
        // The slot order differs from the parameter order, for example commentDay is at [11].
        // execRpcComment maps the slots back into the controller's parameter order.
        intParams[4] = commentType;
        intParams[5] = frameType;
        intParams[6] = gropuId;
        intParams[7] = showTalentId;
        intParams[8] = delay;
        intParams[9] = userRowId;
        intParams[10] = (showGrave) ? 1 : 0;
        intParams[11] = commentDay;
        intParams[12] = commentStateGame;
        intParams[13] = commentExParam;
        if (showUserIds == null) {
            intParams[14] = 0;
        } else {
            intParams[14] = showUserIds.Length;
            for (int i = 0; i < showUserIds.Length; ++i) {
                intParams[15 + i] = showUserIds[i];
            }
        }
        string[] strParams = new string[] { userName, text, date };
        // A positive Photon player id sends the comment only to that player. Any other value sends
        // it to everyone, including this client.
        if (targetPhotonId > 0) {
            PhotonNetwork.RPC(this.photonView, "_RPCGame", PhotonPlayer.Find(targetPhotonId), false, RPC_ROOM_COMMENT, intParams, strParams, false, false, false);
        } else {
            PhotonNetwork.RPC(this.photonView, "_RPCGame", PhotonTargets.All, false, RPC_ROOM_COMMENT, intParams, strParams, false, false, false);
		}
    }

    /// <summary>
    /// RPC : 4:投票.
    /// </summary>
    /// <param name="gameUserId"></param>
    /// <param name="targetUserId"></param>
    /// <param name="turnDay"></param>
    public void CallRPCVote(int gameUserId, int targetUserId, int turnDay) {
        // Payload: [2] is the voter, [3] is the target and [4] is turnDay.
        int[] intParams = new int[] { UserStatus.Instance.id_user, GetPlayerRpcCount(),
            gameUserId,
            targetUserId,
            turnDay
        };
        PhotonNetwork.RPC(this.photonView, "_RPCGame", PhotonTargets.All, false, RPC_ROOM_VOTE, intParams, null, false, false, false);
    }


    /// <summary>
    /// RPC : 5:特殊.
    /// </summary>
    /// <param name="gameUserId"></param>
    /// <param name="targetUserId"></param>
    /// <param name="useTalentId"></param>
    /// <param name="turnDay"></param>
    /// <param name="talentParam"></param>
    public void CallRPCTalent(int gameUserId, int targetUserId,
        GameConst.TALENT_USE useTalentId, int turnDay, int talentParam = 0) {
        // The talent enum travels as its int value at [4]. The optional talentParam defaults to 0
        // at [6].
        int[] intParams = new int[] { UserStatus.Instance.id_user, GetPlayerRpcCount(),
            gameUserId,
            targetUserId,
            (int)useTalentId,
            turnDay,
            talentParam
        };
        PhotonNetwork.RPC(this.photonView, "_RPCGame", PhotonTargets.All, false, RPC_ROOM_TALENT, intParams, null, false, false, false);
    }


    /// <summary>
    /// RPC : 6:投票結果.
    /// </summary>
    public void CallRPCVoteResult(int gameUserId, Dictionary<int,int> dayAttackedIds, List<int> exTalents, List<int> winGroupIds, List<int> addWinUserIds, 
        int currentTurnDay, int currentStateGame) {
        // setRpcTurnResult must run first. It fills commonIntParams and consumes a sequence
        // number, and that array is what gets sent.
        setRpcTurnResult(gameUserId, dayAttackedIds, exTalents, winGroupIds, addWinUserIds, currentTurnDay, currentStateGame);

        PhotonNetwork.RPC(this.photonView, "_RPCGame", PhotonTargets.All, false, RPC_ROOM_VOTERESULT, commonIntParams, commonStrParams, false, false, false);
    }

    
    /// <summary>
    /// RPC : ７:夜会議結果.
    /// </summary>
    public void CallRPCTalentResult(int gameUserId, Dictionary<int, int> nightAttackedIds, List<int> exTalents, List<int> winGroupIds, List<int> addWinUserIds,
        int currentTurnDay, int currentStateGame) {
        // Same encoding as the vote result, sent under the talent-result id.
        setRpcTurnResult(gameUserId, nightAttackedIds, exTalents, winGroupIds, addWinUserIds, currentTurnDay, currentStateGame);

        PhotonNetwork.RPC(this.photonView, "_RPCGame", PhotonTargets.All, false, RPC_ROOM_TALENTRESULT, commonIntParams, commonStrParams, false, false, false);
    }

    /// <summary>
    /// RPC : ２０：その他結果.
    /// </summary>
    public void CallRPCOtherResult(int gameUserId, Dictionary<int, int> dayAttackedIds, List<int> exTalents, List<int> winGroupIds, List<int> addWinUserIds, 
        int currentTurnDay, int currentStateGame) {
        // Same encoding again. For this id the receiver also forwards currentStateGame, taken from
        // slot [4].
        setRpcTurnResult(gameUserId, dayAttackedIds, exTalents, winGroupIds, addWinUserIds, currentTurnDay, currentStateGame);

        PhotonNetwork.RPC(this.photonView, "_RPCGame", PhotonTargets.All, false, RPC_ROOM_OTHERRESULT, commonIntParams, commonStrParams, false, false, false);
    }

    private void setRpcTurnResult(int gameUserId, Dictionary<int, int> attackedIds, List<int> exTalents, List<int> winGroupIds, List<int> addWinUserIds,
        int currentTurnDay, int currentStateGame) {
        // Layout: 9 header slots ([3] turnDay, [4] state, [5]–[8] section counts), then attacked
        // pairs, exTalents, winGroupIds and addWinUserIds. With 2 attacked, 1 ex, 0 groups and 1
        // add-win, the size is 9 + 4 + 1 + 0 + 1 = 15. The pairs sit at 9–12, ex at 13 and add-win
        // at 14.
        commonIntParams = new int[9 + attackedIds.Count * 2 + exTalents.Count + winGroupIds.Count + addWinUserIds.Count];
        commonIntParams[0] = UserStatus.Instance.id_user; commonIntParams[1] = GetPlayerRpcCount();
        commonIntParams[2] = gameUserId;
        commonIntParams[3] = currentTurnDay;
        commonIntParams[4] = currentStateGame;
        commonIntParams[5] = attackedIds.Count;
        commonIntParams[6] = exTalents.Count;
        commonIntParams[7] = winGroupIds.Count;
        commonIntParams[8] = addWinUserIds.Count;
        int idx = 9;
        // Inside each section, ranking offsets from the section start. idx then moves past the
        // section by its count, so an empty section takes no slots.
        if (attackedIds.Count > 0) {
            int ranking = 0;
            foreach (int characterId in attackedIds.Keys) {
                commonIntParams[idx + ranking * 2 + 0] = characterId;
                commonIntParams[idx + ranking * 2 + 1] = attackedIds[characterId];
                ranking++;
            }
        }
        idx += attackedIds.Count * 2;
        if (exTalents.Count > 0) {
            int ranking = 0;
            foreach (int exTalentId in exTalents) {
                commonIntParams[idx + ranking] = exTalentId;
                ranking++;
            }
        }
        idx += exTalents.Count;
        if (winGroupIds.Count > 0) {
            int ranking = 0;
            foreach (int winGroupId in winGroupIds) {
                commonIntParams[idx + ranking] = winGroupId;
                ranking++;
            }
        }
        idx += winGroupIds.Count;
        if (addWinUserIds.Count > 0) {
            int ranking = 0;
            foreach (int winUserId in addWinUserIds) {
                commonIntParams[idx + ranking] = winUserId;
                ranking++;
            }
        }
        // idx now equals the array length. parseRpcTurnResult walks the same order.
        idx += addWinUserIds.Count;
    }


    /// <summary>
    /// RPC : 脅迫使用.
    /// </summary>
    /// <param name="gameUserId"></param>
    /// <param name="turnDay"></param>
    public void CallRPCUseDokusai(int gameUserId, int turnDay) {
        // Payload: [2] is gameUserId and [3] is turnDay.
        int[] intParams = new int[] { UserStatus.Instance.id_user, GetPlayerRpcCount(),
            gameUserId, turnDay
        };
        PhotonNetwork.RPC(this.photonView, "_RPCGame", PhotonTargets.All, false, RPC_ROOM_DOKUSAI, intParams, null, false, false, false);
    }


    // 57411 短縮
    public void CallRPCRequestTimeShortcut(int gameUserId, int turnDay, bool isCancel) {

        // The flag at [4] is inverted: 1 for a request and 0 for a cancel.
        // execRpcRequestTimeShortcut turns it back with > 0.
        int[] intParams = new int[] {UserStatus.Instance.id_user, GetPlayerRpcCount(),
            gameUserId,            turnDay ,isCancel ? 0 : 1 };

        PhotonNetwork.RPC(this.photonView, "_RPCGame", PhotonTargets.All, false, RPC_ROOM_REQUEST_TIMESHORTCUT, intParams, null, false, false, false);
    }

    public void CallRPCExecTimeShortcut(int gameUserId, int turnDay) {

        // Only turnDay at [3] is used on receipt. [2] serves as the sender field.
        int[] intParams = new int[] {UserStatus.Instance.id_user, GetPlayerRpcCount(),
            gameUserId,            turnDay};

        PhotonNetwork.RPC(this.photonView, "_RPCGame", PhotonTargets.All, false, RPC_ROOM_EXEC_TIMESHORTCUT, intParams, null, false, false, false);
    }

    // 57411 延長
    public void CallRPCRequestTimeExtent(int gameUserId, int turnDay, bool isCancel) {

        // Same inverted flag as the shortcut request: 1 means request and 0 means cancel.
        int[] intParams = new int[] {UserStatus.Instance.id_user, GetPlayerRpcCount(),
            gameUserId,            turnDay ,isCancel ? 0 : 1 };

        PhotonNetwork.RPC(this.photonView, "_RPCGame", PhotonTargets.All, false, RPC_ROOM_REQUEST_TIMEEXTENT, intParams, null, false, false, false);
    }

    // 60636 リモートワーク
    public void CallRPCExecTimeExtent(int gameUserId, int turnDay, string execUserIds ) {

        int[] intParams = new int[] {UserStatus.Instance.id_user, GetPlayerRpcCount(),
            gameUserId,            turnDay};
        // The executing users are passed as a single string. The receiver forwards it unparsed
        // along with turnDay.
        string[] strParams = new string[] { execUserIds };

        PhotonNetwork.RPC(this.photonView, "_RPCGame", PhotonTargets.All, false, RPC_ROOM_EXEC_TIMEEXTENT, intParams, strParams, false, false, false);
    }

    // 59344 未参加者でもNGできるが
    public void CallRPCEntryNg(int gameUserId,int turnDay) {

        // Payload: [2] is gameUserId and [3] is turnDay.
        int[] intParams = new int[] {UserStatus.Instance.id_user, GetPlayerRpcCount(),
            gameUserId,            turnDay     };

        PhotonNetwork.RPC(this.photonView, "_RPCGame", PhotonTargets.All, false, RPC_ROOM_NG_ENTRY, intParams, null, false, false, false);
    }


    //58925 全念押し＆通信エラーで.
    public void CallRPCRequestRPCs() {
        AddDevLogs("RequestRPC ");
        // This RPC carries no id_user/sequence header, only the requester's Photon player ID.
        // _RPCGame skips the gate and the sequence check for this id. The master client answers by
        // replaying its log.
        int[] intParams = new int[] { PhotonNetwork.player.ID };
        PhotonNetwork.RPC(this.photonView, "_RPCGame", PhotonTargets.MasterClient, false, RPC_ROOM_REQUESTRPC, intParams, null, false, false, false);
    }
    public void CallRPCReturnRPCs(int photonTargetId, int currentStateGame, int currentTurnDay ,string nextTurnDate, int extentNum) {
        // No sender/sequence header here either. The state, turn day and extension count start at
        // [0]. The isRequestRPCs flag is set.
        int[] intParams = new int[] { currentStateGame, currentTurnDay, extentNum };
        string[] strParams = new string[] { nextTurnDate };
        PhotonNetwork.RPC(this.photonView, "_RPCGame", PhotonPlayer.Find(photonTargetId), false, RPC_ROOM_RETURNRPC, intParams, strParams, false,true,false );
    }

    /// <summary>
    /// RPC: 58939その他端末の現状確認
    /// </summary>
    public void CallRPCRequestCurrent(int gameUserId) {
        AddDevLogs("RequestCurrent ");
        // The isRequestRPCs flag lets this pass the closed gate on the master. [0] is the
        // requester's Photon ID, so the answer can be addressed back to it.
        int[] intParams = new int[] { PhotonNetwork.player.ID, gameUserId };
        PhotonNetwork.RPC(this.photonView, "_RPCGame", PhotonTargets.MasterClient, false, RPC_ROOM_REQUESTCURRENT, intParams, null, false, true, false);
    }

    public void CallRPCReturnCurrent(int photonTargetId ,int currentTurnDay,  int gameState, bool joinGame,int commentCount) {
        // Slot order differs from the parameters: [0] is state, [1] is the join flag, [2] is
        // turnDay and [3] is commentCount. execRpcRetrunCurrent forwards the slots in this order.
        int[] intParams = new int[] { gameState, joinGame ? 1 : 0, currentTurnDay, commentCount };
        PhotonNetwork.RPC(this.photonView, "_RPCGame", PhotonPlayer.Find(photonTargetId), false, RPC_ROOM_RETURNCURRENT, intParams, null, false, true, false);
    }


    // 強制終了(主催者のみ)
    public void CallRPCRoomForceClose(int gameUserId, string userName,string friendCode ) {
        // The user name and friend code travel as strParams[0] and [1]. Only gameUserId is in the
        // int payload.
        int[] intParams = new int[] { UserStatus.Instance.id_user, GetPlayerRpcCount(), gameUserId };
        string[] strParams = new string[] { userName, friendCode };
        PhotonNetwork.RPC(this.photonView, "_RPCGame", PhotonTargets.All, false, RPC_ROOM_FORCECLOSE, intParams, strParams, false, false, false);
    }

    //----------------------------------------------------------------
    // 受信処理
    //-----------------------

    /// <summary>
    /// 名前付き通信用受信.
    /// </summary>
    /// <param name="intParams">Int parameters.</param>
    /// <param name="strParams">String parameters.</param>
    [PunRPC]
    void _RPCGame(int rpcId, int[] intParams, string[] strParams, bool execForce, bool isRequestRPCs,bool unableRPCs) {
        // unableRPCs is true only for replays from ExecUnableRPCRequest. The path runs in order:
        // parking gate, history log, sequence check, then dispatch.
        if ( unableRPCs ) { AddDevLogs("UNABLE " + rpcId); }

        // Resync request/return RPCs bypass parking and logging, so they work while the gate is
        // closed and are never replayed.
        if ( rpcId != RPC_ROOM_REQUESTRPC && rpcId != RPC_ROOM_RETURNRPC ) {
            if ((roomController == null || !enableRpc)) {
                // Only live RPCs are parked. Master replays (isRequestRPCs) and parked-list
                // replays (unableRPCs) fall through even while the gate is closed, so a replay is
                // never parked again.
                if (!isRequestRPCs && !unableRPCs) {
                    unableRpcList.Add(new RPCData(rpcId, intParams, strParams));
                    return;
                }
            }

            // execForce is set only by the reserve drain. An RPC logged when it first arrived is
            // therefore not logged a second time when the drain re-enters.
            if (!execForce) {
                logRpcList.Add(new RPCData(rpcId, intParams, strParams));
            }
        }


        // These four ids carry no id_user/sequence header, so the check is skipped for them. For
        // every other id, a stale or duplicate number ends processing here before any exec method
        // runs.
        if ( rpcId != RPC_ROOM_REQUESTRPC && rpcId != RPC_ROOM_RETURNRPC && rpcId != RPC_ROOM_REQUESTCURRENT && rpcId != RPC_ROOM_RETURNCURRENT) { 
            int gameUserId = intParams[0];
            int countRPC = intParams[1];
            if (!CheckPlayerRpcCount(gameUserId, countRPC)) {
                if (unableRPCs) { AddDevLogs(" => UNABLE EXECED" + rpcId); }
                return;
            }
        }

        // An id with no case here is accepted and logged but has no effect.
        switch (rpcId) {
            case RPC_ROOM_JOIN:         //ルーム参加 
                execRpcJoinRoom(intParams, strParams, execForce);
                break;
            case RPC_ROOM_JOIN_REQUEST:
                execRpcRequestJoinRoom(intParams, strParams, execForce);
                break;
            case RPC_ROOM_RETURN_JOIN_REQUEST:
                execRpcReturnRequestJoinRoom(intParams, strParams, execForce);
                break;

            case RPC_ROOM_JOINCANCEL:
                execRpcJoinCancelRoom(intParams, strParams, execForce);
                break;


            case RPC_ROOM_JOINWATCHER:         //ルーム参加 
                execRpcJoinWatcherRoom(intParams, strParams, execForce);
                break;
            case RPC_ROOM_LEAVEWATCHER:     //ルーム退室 
                execRpcLeaveWatcherRoom(intParams, strParams, execForce);
                break;

            case RPC_ROOM_GAMESTART:
                execRpcGameStart(intParams, strParams, execForce);
                break;
            case RPC_ROOM_FOOKEVENT:
                execRpcFookEvent(intParams, strParams, execForce);
                break;
            case RPC_ROOM_FOOKEVENT_EACHUSER:
                execRpcFookEventEachUser(intParams, strParams, execForce);
                break;

            case RPC_ROOM_NEXTTHEME:
                execRpcNextTheme(intParams, strParams, execForce);
                break;

            case RPC_ROOM_NEXTDAY:
                execRpcNextDay(intParams, strParams, execForce);
                break;
            case RPC_ROOM_NEXTTURN:
                execRpcNextTurn(intParams, strParams, execForce);
                break;

            case RPC_ROOM_COMMENT:
                execRpcComment(intParams, strParams, execForce);
                break;
            case RPC_ROOM_VOTE:
                execRpcVote(intParams, strParams, execForce);
                break;
            case RPC_ROOM_TALENT:
                execRpcTalent(intParams, strParams, execForce);
                break;
            case RPC_ROOM_VOTERESULT:
                execRpcVoteResult(intParams, strParams, execForce);
                break;
            case RPC_ROOM_TALENTRESULT:
                execRpcTalentResult(intParams, strParams, execForce);
                break;
            case RPC_ROOM_OTHERRESULT:
                execRpcOtherResult(intParams, strParams, execForce);
                break;
            case RPC_ROOM_DOKUSAI:
                execRpcUseDokusai(intParams, strParams, execForce);
                break;
            case RPC_ROOM_REQUEST_TIMESHORTCUT:
                execRpcRequestTimeShortcut(intParams, strParams, execForce);
                break;
            case RPC_ROOM_EXEC_TIMESHORTCUT:
                execRpcExecTimeShortcut(intParams, strParams, execForce);
                break;
            case RPC_ROOM_REQUEST_TIMEEXTENT:
                execRpcRequestTimeExtent(intParams, strParams, execForce);
                break;
            case RPC_ROOM_EXEC_TIMEEXTENT:
                execRpcExecTimeExtent(intParams, strParams, execForce);
                break;
            case RPC_ROOM_NG_ENTRY:
                execRpcEntryNg(intParams, strParams, execForce);
                break;

            case RPC_ROOM_REQUESTRPC:
                execRpcReqeustRpcs(intParams, strParams, execForce);
                break;
            case RPC_ROOM_RETURNRPC:
                execRpcRetrunRpcs(intParams, strParams, execForce);
                break;
            case RPC_ROOM_REQUESTCURRENT:
                execRpcReqeustCurrent(intParams, strParams, execForce);
                break;
            case RPC_ROOM_RETURNCURRENT:
                execRpcRetrunCurrent(intParams, strParams, execForce);
                break;

            case RPC_ROOM_FORCECLOSE:
                execRpcRoomForceClose(intParams, strParams, execForce);
                break;
        }
    }

	private void execRpcJoinRoom(int[] intParams, string[] strParams, bool execForce) {
		// Reads back the slots written by CallRPCJoinRoom: [2] gameUserId, [3] playerId, [4]
		// hopeCharaId, [5] dev flag, [6] goodCount, [7] hopeSubCharaId.
		int gameUserId = intParams[2];
		string userName = strParams[0];
		int playerId = intParams[3];
		int hopeCharaId = intParams[4];
		int goodCount = intParams[6];
		string record = strParams[1];
		bool devPlayer = (intParams[5] > 0);
        int hopeSubCharaId = intParams[7];
        roomController.photonJoinRoom(gameUserId, userName, playerId, hopeCharaId, goodCount, record, devPlayer, hopeSubCharaId);
	}
    private void execRpcRequestJoinRoom(int[] intParams, string[] strParams, bool execForce) {
        // Same slot layout as execRpcJoinRoom, routed to the request handler.
        int gameUserId = intParams[2];
        string userName = strParams[0];
        int playerId = intParams[3];
        int hopeCharaId = intParams[4];
        int goodCount = intParams[6];
        string record = strParams[1];
        bool devPlayer = (intParams[5] > 0);
        int hopeSubCharaId = intParams[7];
        roomController.photonRequestJoinRoom(gameUserId, userName, playerId, hopeCharaId, goodCount, record, devPlayer, hopeSubCharaId);
    }
    private void execRpcReturnRequestJoinRoom( int[] intParams, string[] strParams, bool execForce) {
        // Slot [3] carries the return code set by CallRPCReturnRequestJoinRoom.
        int gameUserId = intParams[2];
        int returnCode = intParams[3];
        roomController.photonReturnRequestJoinRoom(gameUserId, returnCode);
    }





    private void execRpcJoinCancelRoom(int[] intParams, string[] strParams, bool execForce) {
		// Reads back CallRPCJoinCancelRoom's [2] gameUserId and [3] goodCount.
		int gameUserId = intParams[2];
		int goodCount = intParams[3];
		roomController.photonJoinCancelRoom(gameUserId, goodCount);
	}
	private void execRpcJoinWatcherRoom(int[] intParams, string[] strParams, bool execForce) {
		int gameUserId = intParams[2];
		// The watcher's display name comes from strParams[0].
		string showName = strParams[0];
		roomController.photonJoinWatcher(gameUserId, showName);
	}
	private void execRpcLeaveWatcherRoom(int[] intParams, string[] strParams, bool execForce) {
		int gameUserId = intParams[2];
		// Only the watcher id at [2] is needed.
		roomController.photonJoinCancelWatcher(gameUserId);
    }
	private void execRpcGameStart(int[] intParams, string[] strParams, bool execForce) {
		// The counts at [3]–[6] bound each section. The cursor starts at 7, the same as the
		// encoder, so the sections must be read in the same order: characters, sub-characters,
		// buddies, sub-buddies.
		int gameUserId = intParams[2];
		int numChara = intParams[3];
		int numSubChara = intParams[4];
		int numBuddy = intParams[5];
		int numSubBuddy = intParams[6];
		// The counts are only capacity hints. Add throws on a duplicate key, which the encoder
		// cannot produce because it reads keys from a dictionary.
		Dictionary<int, int> characterList = new Dictionary<int, int>(numChara);
		Dictionary<int, int> subCharacterList = new Dictionary<int, int>(numSubChara);
		List<int> buddyInfos = new List<int>(numBuddy);
	    List<int> subBuddyInfos = new List<int>(numSubBuddy);
	    int idx = 7;
		for (int i = 0; i < numChara; ++i) {
			characterList.Add(intParams[idx], intParams[idx + 1]);
			idx += 2;
		}
		for (int i = 0; i < numSubChara; ++i) {
			subCharacterList.Add(intParams[idx], intParams[idx + 1]);
			idx += 2;
		}
		for (int i = 0; i < numBuddy; ++i) {
			buddyInfos.Add(intParams[idx]);
			idx += 1;
		}
        for (int i = 0; i < numSubBuddy; ++i) {
            subBuddyInfos.Add(intParams[idx]);
            idx += 1;
        }
		roomController.photonRoomStart(characterList, subCharacterList, buddyInfos, subBuddyInfos);
	}

	private void execRpcNextTheme(int[] intParams, string[] strParams, bool execForce) {
		// Slots [2] and [3] are gameUserId and targetTurnDay. The theme is strParams[0].
		roomController.photonRoomNextTheme(intParams[2], intParams[3], strParams[0]);
	}

	private void execRpcNextDay(int[] intParams, string[] strParams, bool execForce) {
        AddDevLogs("NextDay " + intParams[2] +"," + intParams[3] +"," + strParams[0]);
        // Only turnDay [3] and the limit string reach the controller. [2] appears only in the log
        // line.
        roomController.photonRoomNextDay(intParams[3], strParams[0]);
	}

    private void execRpcNextTurn(int[] intParams, string[] strParams, bool execForce) {
        AddDevLogs("NextTurn " + intParams[2] + "," + intParams[3] + "," + intParams[4] + "," + strParams[0]);
        // Forwards [2] user, [3] turnDay and [4] next state, plus the limit string.
        roomController.photonReceiveNextTurn(intParams[2], intParams[3], intParams[4], strParams[0]);
    }

    private void execRpcComment(int[] intParams, string[] strParams, bool execForce) {
        // [2] is the queue key for deferral. Passing includeReserve = true makes a new comment
        // wait behind any queued RPCs from the same player while that player is held.
        int reserveGamePlayerId = intParams[2];
        if (!execForce && CheckReserveGameRpc(reserveGamePlayerId, true)) {
            AddReserveGameRpc(reserveGamePlayerId, new RPCData(RPC_ROOM_COMMENT, intParams, strParams));
        } else {
            int[] showUserIds = null;
            if (intParams[14] > 0) {
                showUserIds = new int[intParams[14]];
                // Copies intParams[14] ids starting at offset 15, which is the tail written by
                // CallRPCSendComment. With [14] = 0, showUserIds stays null.
                System.Array.Copy(intParams, 15, showUserIds, 0, intParams[14]);
            }
            // The arguments are reordered back into the controller's parameter order, for example
            // [11] commentDay and [12] state come before [4] comment type.
            roomController.photonReceiveComment(intParams[2], intParams[3], strParams[0], intParams[11], intParams[12], intParams[4], intParams[5], intParams[6], intParams[7], showUserIds, (intParams[10] > 0), intParams[8], strParams[1], strParams[2], intParams[13], intParams[9]);
        }
    }
	private void execRpcVote(int[] intParams, string[] strParams, bool execForce) {
        int reserveGamePlayerId = intParams[2];
        // Deferral works as for comments and shares the same queue for each player.
        if (!execForce && CheckReserveGameRpc(reserveGamePlayerId, true)) {
            AddReserveGameRpc(reserveGamePlayerId, new RPCData(RPC_ROOM_VOTE, intParams, strParams));
		} else {
			roomController.photonReceiveVote(intParams[2], intParams[3], intParams[4]);
		}
	}

    
    /// <summary>
    /// Deferral works as for comments. [4] is the talent id as an int and [6] is talentParam.
    /// </summary>
    private void execRpcTalent(int[] intParams, string[] strParams, bool execForce) {
        int reserveGamePlayerId = intParams[2];
        if (!execForce && CheckReserveGameRpc(reserveGamePlayerId, true)) {
            AddReserveGameRpc(reserveGamePlayerId, new RPCData(RPC_ROOM_TALENT, intParams, strParams));
        } else {
            roomController.photonReceiveTalent(intParams[2], intParams[3], intParams[4], intParams[5], intParams[6]);
        }
    }
    
    
	private void execRpcVoteResult(int[] intParams, string[] strParams, bool execForce) {
		// Parsing replaces the shared common* collections, and the controller receives those new
		// references.
		parseRpcTurnResult(intParams, strParams, execForce);
		roomController.photonReceiveVoteResult(commonAttackedIds, commonExTalnetDatas, commonWinGroupIds, commonAddWinUserIds, commonTurnDay);
        AddDevLogs("VoteResult " + commonTurnDay +" "+Time.frameCount);
    }

    private void execRpcTalentResult(int[] intParams, string[] strParams, bool execForce) {
        parseRpcTurnResult(intParams, strParams, execForce);
        roomController.photonReceiveTalentResult(commonAttackedIds, commonExTalnetDatas, commonWinGroupIds, commonAddWinUserIds, commonTurnDay);
        // Same decode as the vote result, routed to the talent-result handler.
        AddDevLogs("TalentResult " + commonTurnDay +" "+Time.frameCount);
    }


    private void execRpcOtherResult(int[] intParams, string[] strParams, bool execForce) {
        parseRpcTurnResult(intParams, strParams, execForce);
        // Of the three result receivers, only this one forwards commonTargetStateGame, which
        // parseRpcTurnResult takes from slot [4].
        roomController.photonReceiveOtherResult(commonAttackedIds, commonExTalnetDatas, commonWinGroupIds, commonAddWinUserIds, commonTurnDay, commonTargetStateGame);
    }

    /// <summary>
    /// The cursor walks setRpcTurnResult's layout. With counts 2, 1, 0, 1 in [5]–[8], the pairs are
    /// read from 9–12, ex from 13 and add-win from 14.
    /// </summary>
    private void parseRpcTurnResult(int[] intParams, string[] strParams, bool execForce) {
        int iidx = 0;
        int gameUserId = intParams[iidx]; iidx++;
        int rpcId = intParams[iidx]; iidx++;
        int userId = intParams[iidx]; iidx++;
        commonTurnDay = intParams[iidx]; iidx++;
        commonTargetStateGame = intParams[iidx]; iidx++;

        int numAttackUser = intParams[iidx]; iidx++;
        int numExTalent = intParams[iidx]; iidx++;
        int numWinGroup = intParams[iidx]; iidx++;
        int numAddWinUser = intParams[iidx]; iidx++;

        // New collections are allocated rather than cleared. Collections already handed to the
        // controller are left as they were.
        commonAttackedIds = new Dictionary<int, int>(numAttackUser);
        commonExTalnetDatas = new List<int>(numExTalent);
        commonWinGroupIds = new List<int>(numWinGroup);
        commonAddWinUserIds = new List<int>(numAddWinUser);

        for ( int i=0; i<numAttackUser; i++ ) {
            commonAttackedIds.Add(intParams[iidx ], intParams[iidx + 1]);
            iidx += 2;
        }
        for ( int i=0; i<numExTalent; i++ ) {
            commonExTalnetDatas.Add(intParams[iidx]);
            iidx++;
        }
        for ( int i=0; i<numWinGroup; i++ ) {
            commonWinGroupIds.Add(intParams[iidx]);
            iidx++;
        }
        for ( int i=0; i<numAddWinUser; i++ ) {
            commonAddWinUserIds.Add(intParams[iidx]);
            iidx++;
        }
    }

    private void execRpcUseDokusai(int[] intParams, string[] strParams, bool execForce) {
        roomController.photonReceiveUseDokusai(intParams[2], intParams[3]);
    }


    private void execRpcFookEvent(int[] intParams, string[] strParams, bool execForce) {
        // Event ids listed in GameConst.EVE_deleteSoonReceived are not logged. For the rest, a few
        // ids get a short label and any other id is logged as its number.
        if (!GameConst.EVE_deleteSoonReceived.Contains(intParams[3])) {
            string evetnName = intParams[3].ToString();
            switch(intParams[3] ) {
                case 1: evetnName = "爺コメ1";break;
                case 2: evetnName = "爺コメ2"; break;
                case 11: evetnName = "開始"; break;
                case 15: evetnName = "翌日"; break;
                case 16: evetnName = "夕終"; break;
                case 17: evetnName = "夜終"; break;
                case 101: evetnName = "終"; break;
                case 19: evetnName = "次ターン"; break;
            }
            AddDevLogs("FookEvent " + intParams[2] +"  "+ evetnName+" "+ intParams[4]);
        }

        // The event is forwarded whether or not it was logged.
        roomController.photonReceiveEvent(intParams[3], intParams[4]);
    }
    private void execRpcFookEventEachUser(int[] intParams, string[] strParams, bool execForce) {
        int gameUserId = intParams[2];
        int eventId = intParams[3];
        int turnDay = intParams[4];
        // The controller takes eventId before gameUserId, which is the reverse of the slot order.
        roomController.photonReceiveEventEachUser(eventId, gameUserId, turnDay);
        AddDevLogs("FookEventEach " + gameUserId + "  " + eventId+ "  "+ turnDay );
    }

    private void execRpcRequestTimeShortcut(int[] intParams, string[] strParams, bool execForce) {
        // [4] > 0 is true for a request and false for a cancel, matching the sender's inverted
        // flag.
        roomController.photonReceiveRequestTimeShortcut(intParams[2], intParams[3], intParams[4] > 0);
    }
    private void execRpcExecTimeShortcut(int[] intParams, string[] strParams, bool execForce) {
        // Only turnDay at [3] is passed on.
        roomController.photonReceiveExecTimeShortcut(intParams[3]);
    }

    private void execRpcRequestTimeExtent(int[] intParams, string[] strParams, bool execForce) {
        roomController.photonReceiveRequestTimeExtent(intParams[2], intParams[3], intParams[4] > 0);
    }
    private void execRpcExecTimeExtent(int[] intParams, string[] strParams, bool execForce) {
        // Forwards turnDay and the executing-user string unchanged.
        roomController.photonReceiveExecTimeExtent(intParams[3],strParams[0]);
    }

    private void execRpcEntryNg(int[] intParams, string[] strParams, bool execForce) {
        // Forwards [2] gameUserId and [3] turnDay.
        roomController.photonReceiveEntryNg(intParams[2], intParams[3]);
    }



    private void execRpcRoomForceClose(int[] intParams, string[] strParams, bool execForce) {
        // Forwards the closer's id and the two strings in sender order.
        roomController.photonReceiveForceClose(intParams[2], strParams[0], strParams[1]);
    }
    private void execRpcReqeustRpcs(int[] intParams, string[] strParams, bool execForce) {
        // Slot [0] holds the requester's Photon player ID, not an id_user. Each logged game RPC is
        // resent only to that player with isRequestRPCs set, so it passes that client's closed
        // gate. The client's sequence check then drops anything it already has.
        int gameUserId = intParams[0];
        
        for ( int i=0; i<logRpcList.Count; i++ ) {
            switch ( logRpcList[i].rpcId ) {
                case RPC_ROOM_JOIN: //ルーム参加
                case RPC_ROOM_JOINCANCEL:     //ルーム退室 
                case RPC_ROOM_GAMESTART:
                case RPC_ROOM_FOOKEVENT:
                case RPC_ROOM_FOOKEVENT_EACHUSER:
                case RPC_ROOM_JOINWATCHER:
                case RPC_ROOM_LEAVEWATCHER:
                case RPC_ROOM_NEXTDAY:
                case RPC_ROOM_NEXTTURN:
                case RPC_ROOM_COMMENT:
                case RPC_ROOM_VOTE:
                case RPC_ROOM_TALENT:
                case RPC_ROOM_DOKUSAI:
                case RPC_ROOM_REQUEST_TIMESHORTCUT:
                case RPC_ROOM_EXEC_TIMESHORTCUT:
                case RPC_ROOM_REQUEST_TIMEEXTENT:
                case RPC_ROOM_EXEC_TIMEEXTENT:
                case RPC_ROOM_VOTERESULT:
                case RPC_ROOM_TALENTRESULT:
                case RPC_ROOM_OTHERRESULT:
                case RPC_ROOM_JOIN_REQUEST:
                case RPC_ROOM_RETURN_JOIN_REQUEST:
                case RPC_ROOM_NEXTTHEME:
                case RPC_ROOM_FORCECLOSE:
                    PhotonNetwork.RPC(this.photonView, "_RPCGame", PhotonPlayer.Find(gameUserId), false, logRpcList[i].rpcId, logRpcList[i].intParams, logRpcList[i].strParams, false,true,false);
                    break;

                // Control ids found in the log are not resent. An id listed in neither group, such
                // as RPC_ROOM_NG_ENTRY, matches no case and is not resent either.
                case RPC_ROOM_REQUESTRPC:
                case RPC_ROOM_RETURNRPC:
                case RPC_ROOM_REQUESTCURRENT:
                case RPC_ROOM_RETURNCURRENT:
                    break;
            }
        }

        // The controller is notified after the whole log has been queued to the requester.
        roomController.photonReceiveRpcRequest(gameUserId);
    }
    
    private void execRpcRetrunRpcs(int[] intParams, string[] strParams, bool execForce) {
        int ex = 0;
        // ex stays 0 if the array holds only two values. CallRPCReturnRPCs always sends three.
        if ( intParams.Length>2) { ex= intParams[2]; }
        AddDevLogs("RETURNRPC " + intParams[0] + "  " + intParams[1] + "  " + strParams[0] + " " + ex);
        roomController.photonReceiveRpcReturnRequest(intParams[0], intParams[1], strParams[0], ex);
        // This resyncs the local sequence counter from the highest number accepted for this
        // client's own id_user. For example, after Init has reset it to 0 and the replay showed
        // 12, the counter becomes 12. The next send then uses 13 and is not rejected as stale.
        if ( countPlayerRpc.ContainsKey(UserStatus.Instance.id_user)) {
            ownCountPlayerRpc = countPlayerRpc[UserStatus.Instance.id_user];
        }
    }
    //58939対応
    private void execRpcReqeustCurrent(int[] intParams, string[] strParams, bool execForce) {
        // [0] is the requester's Photon ID and [1] is its gameUserId, both passed on unchanged.
        AddDevLogs("RETURNCURRENT " + intParams[0] + "  " + intParams[1] );
        roomController.photonReceiveRpcRequestCurrent(intParams[0], intParams[1]);
    }

    private void execRpcRetrunCurrent(int[] intParams, string[] strParams, bool execForce) {
        // The slots are passed in wire order: state, join flag, turnDay, commentCount.
        roomController.photonReceiveRpcReturnCurrent(intParams[0], intParams[1],intParams[2],intParams[3] );
    }

    /// <summary>
    /// Holds one received RPC for parking, queueing or logging. The arrays are stored by reference.
    /// </summary>
    public class RPCData {
        public RPCData(int rpcId, int[] intParams, string[] strParams) {
            this.rpcId = rpcId; this.intParams = intParams; this.strParams = strParams;
        }
        public int rpcId { get; private set; }
        public int[] intParams { get; private set; }
        public string[] strParams { get; private set; }
    }

    /// <summary>
    /// ハッシュ（タイムアウト監視用）.
    /// </summary>
    /// <returns>The hash.</returns>
    /// <param name="rpcId">Rpc identifier.</param>
    /// <param name="gameUserId">Game user identifier.</param>
    string hash(int rpcId, int gameUserId) {
        // Joins rpcId, gameUserId and the server time formatted with day, hour, minute, second and
        // milliseconds, separated by underscores.
        return rpcId + "_" + gameUserId + "_" + TemporaryData.Instance.serverDateTime.ToString("dHmsfff");
    }


    void AddReserveGameRpc(int gamePlayerId, RPCData rpcData) {
        // Creates the per-player queue on first use. The item is then appended at the tail, which
        // keeps arrival order.
        if (!reservedRpcList.ContainsKey(gamePlayerId)) {
            reservedRpcList.Add(gamePlayerId, new List<RPCData>());
        }
        reservedRpcList[gamePlayerId].Add(rpcData);

        // Starts the drain only when none is running. The handle stays set until Init clears it.
        if (enumExecReservedRpc == null) {
            enumExecReservedRpc = ExecReservedRpc();
            StartCoroutine(enumExecReservedRpc);
        }
    }
    /// <summary>
    /// RPC取得失敗。切断再接続時に利用
    /// </summary>
    public bool ExecUnableRPCRequest() {
        // Replays one parked RPC per call, oldest first. It returns true while items remain, so a
        // caller can loop until false. The unableRPCs flag keeps the replay from being parked
        // again.
        if ( unableRpcList.Count >0) {
            RPCData buff = unableRpcList[0];
            unableRpcList.RemoveAt(0);
            _RPCGame(buff.rpcId, buff.intParams, buff.strParams, false, false, true);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Runs once per frame until Init stops it. Each pass looks only at the head of each player's
    /// queue.
    /// </summary>
    IEnumerator ExecReservedRpc() {
        while (true) {
            int count = 0;
            //59277 プレイヤーごとに実行するとの間違えで止まる

            foreach (int gameUserId in reservedRpcList.Keys) {
                if (reservedRpcList[gameUserId]!=null && reservedRpcList[gameUserId ].Count>0) { 
                    RPCData buff = reservedRpcList[gameUserId][0];

                    // includeReserve is false so the player's own queue does not block it. Only
                    // the hold counter does. The head is removed before re-entering _RPCGame with
                    // execForce set, so it cannot be taken twice.
                    if (!CheckReserveGameRpc(gameUserId, false)) {
                        reservedRpcList[gameUserId].RemoveAt(0);
                        _RPCGame(buff.rpcId, buff.intParams, buff.strParams, true, false,false);
                    }
                    count += reservedRpcList[gameUserId].Count;
                }
            }
            // Yields one frame between passes, so each player's queue gives up at most one item
            // per frame.
            yield return null;
        }
    }

    // グローバルログ
    public List<string> devLogs = new List<string>();
    /// <summary>
    /// Appends without any limit. Init does not clear this list.
    /// </summary>
    public void AddDevLogs(string log) {
        devLogs.Add(log);
    }
}
