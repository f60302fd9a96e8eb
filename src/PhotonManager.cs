/*
 * Wraps PUN's static PhotonNetwork API in a singleton component: its static methods start connect,
 * lobby, room and disconnect requests, and its Photon callback methods pass results on to
 * delegates that callers register. Room create and join requests run as coroutines on Instance.
 * Each one sets a private status field to CONNECT, sends the request, and polls every frame until
 * the matching success or failure callback moves the status on; it then reports InRoom() to the
 * caller's endAction. Disconnect sets callDisconnect for the length of its coroutine, so
 * OnDisconnectedFromPhoton skips the error callback during a shutdown the app asked for. Instance
 * must exist before the coroutine-based methods are called.
 */
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PhotonManager : SingletonMonoBehaviour<PhotonManager> {
	#region Unity API

	/// <summary>
	/// Configures the client once at startup: errors-only logging, 30 sends and 30 serializations
	/// per second, and a 5 second background timeout. Subscribing PhotonEventCall here means every
	/// raised event is logged by this component.
	/// </summary>
	void Start() {
		PhotonNetwork.logLevel = PhotonLogLevel.ErrorsOnly;
		PhotonNetwork.sendRate = 30;
		PhotonNetwork.sendRateOnSerialize = 30;
		PhotonNetwork.BackgroundTimeout = 5.0f;
		PhotonNetwork.OnEventCall += PhotonEventCall;
	}

	private void OnConnectedToPhoton() {
		// Stops the screen from sleeping for as long as the connection lasts; the disconnect
		// callback below restores the system setting.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
	}

	private void OnDisconnectedFromPhoton() {
		Screen.sleepTimeout = SleepTimeout.SystemSetting;

		// callDisconnect is true only while _Disconnect runs, so a disconnect the app requested
		// does not reach connectErrorAction.
		if (!callDisconnect) {
			// OnConnectionFail and OnFailedToConnectToPhoton clear this flag after reporting their
			// own cause, so this report is skipped once. The flag is then set back to true for the
			// next disconnect.
			if (showDisconnectedFromPhotonDialog) {
				Log("OnDisconnectedFromPhoton "+(connectErrorAction == null));
				if (connectErrorAction != null) {
					// 620 is the error code passed when no failure callback has already reported a
					// cause.
					connectErrorAction(620);
				}
			}
			showDisconnectedFromPhotonDialog = true;
		}
	}
	
    private void OnConnectionFail(DisconnectCause cause) {
        // Clears the flag so that OnDisconnectedFromPhoton, if it runs next, does not also report
        // 620 on top of the cause reported here.
        showDisconnectedFromPhotonDialog = false;

        Log("OnConnectionFail cause:" + cause.ToString());

        if (connectErrorAction != null) {
			// The DisconnectCause value is cast to int and passed as the error code.
			connectErrorAction((int)cause);
		}
    }

    private void OnFailedToConnectToPhoton(DisconnectCause cause) {
        showDisconnectedFromPhotonDialog = false;

        Log("OnFailedToConnectToPhoton cause:" + cause.ToString());

		if (connectErrorAction != null) {
			connectErrorAction((int)cause);
		}
    }
	
	private void OnPhotonMaxCccuReached() {
		Log("OnPhotonMaxCccuReached");
	}

	void OnJoinedLobby() {
		Log("OnJoinedLobby");
		AddLog("-ロビーに入室しました。");
	}

	void OnLeftLobby() {
		Log("OnLeftLobby");
		AddLog("-ロビーから退室しました。");
	}

    void OnCreatedRoom() {
		Log("OnCreatedRoom");
		AddLog("-部屋を作成しました。");
		// Moving off CONNECT ends the wait loop in _CreateRoom; OnPhotonCreateRoomFailed sets
		// ERROR instead.
		statusCreateRoom = STATUS.SUCCESS;
    }

	void OnReceivedRoomListUpdate() {
		Log("OnReceivedRoomListUpdate");

		// The delegate takes no arguments, so this call only signals that a room list update
		// arrived.
		if(dPhotonRoomListUpdateAction != null) {
			dPhotonRoomListUpdateAction();
		}
	}

    void OnJoinedRoom() {
		Log("OnJoinedRoom");
		AddLog("-あなたが部屋に入室しました。");
		// Ends the wait loop in _JoinRoom or _JoinRandomRoom. The local player's ID goes through
		// the same enter delegate that OnPhotonPlayerConnected uses for other players, so
		// listeners get one enter event for each member, including this client.
		statusJoinRoom = STATUS.SUCCESS;

		if (dPhotonUserEnterRoomAction != null) {
			dPhotonUserEnterRoomAction(PhotonNetwork.player.ID);
		}
    }

    void OnLeftRoom() {
		Log("OnLeftRoom");
		AddLog("-あなたが部屋から退室しました。");
		
		if(dPhotonUserLeaveRoomAction != null) {
			// Reports the local player's own ID through the leave delegate, in the same way
			// OnPhotonPlayerDisconnected reports other players.
			dPhotonUserLeaveRoomAction(PhotonNetwork.player.ID);
		}
	}

	private void OnPhotonPlayerConnected(PhotonPlayer newPlayer) {
		Log("OnPhotonPlayerConnected name=" + newPlayer.name);
		AddLog("-" + newPlayer.name + "が部屋に入室しました。");

		if (dPhotonUserEnterRoomAction != null) {
			dPhotonUserEnterRoomAction(newPlayer.ID);
		}
	}

	private void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer) {
		Log("OnPhotonPlayerDisconnected name=" + otherPlayer.name);
		AddLog("-" + otherPlayer.name + "が部屋から退室しました。");
		
		if(dPhotonUserLeaveRoomAction != null) {
			dPhotonUserLeaveRoomAction(otherPlayer.ID);
		}
	}

	private void OnMasterClientSwitched(PhotonPlayer newMasterClient) {
		Log("OnMasterClientSwitched name=" + newMasterClient.name);
		AddLog("-" + newMasterClient.name + "が部屋のオーナーになりました。");
		
		if (dPhotonRoomOwnerUpdateAction != null) {
			// Passes only the new master client's ID; IsRoomOwner reads the current owner state
			// directly.
			dPhotonRoomOwnerUpdateAction(newMasterClient.ID);
		}
	}
	
	void OnPhotonCustomRoomPropertiesChanged(ExitGames.Client.Photon.Hashtable propertiesThatChanged) {
		Log("OnPhotonCustomRoomPropertiesChanged");
		AddLog("-部屋のプロパティに変更が発生");
		
		if (dPhotonRoomInfoUpdateAction != null) {
			// The changed keys are not passed on; listeners receive the whole current room from
			// PhotonNetwork.room.
			dPhotonRoomInfoUpdateAction(PhotonNetwork.room);
		}
	}

    void OnPhotonCreateRoomFailed(object[] codeAndMsg) {
        // codeAndMsg holds the error code at index 0 and the message at index 1. Setting ERROR
        // below ends the wait in _CreateRoom, which then reports InRoom().
        Log("OnPhotonCreateRoomFailed code=" + codeAndMsg[0] + " msg=" + codeAndMsg[1]);
		AddLog("-部屋の作成に失敗 code=" + codeAndMsg[0] + " msg=" + codeAndMsg[1]);
		statusCreateRoom = STATUS.ERROR;
    }

    void OnPhotonJoinRoomFailed(object[] codeAndMsg) {
        Log("OnPhotonJoinRoomFailed code=" + codeAndMsg[0] + " msg=" + codeAndMsg[1]);
		AddLog("-部屋の入室に失敗 code=" + codeAndMsg[0] + " msg=" + codeAndMsg[1]);
		// Setting ERROR ends the wait in _JoinRoom; the same status field also serves random
		// joins, handled just below.
		statusJoinRoom = STATUS.ERROR;
    }
	
    void OnPhotonRandomJoinFailed(object[] codeAndMsg) {
        Log("OnPhotonRandomJoinFailed code=" + codeAndMsg[0] + " msg=" + codeAndMsg[1]);
		AddLog("-ランダム部屋の入室に失敗 code=" + codeAndMsg[0] + " msg=" + codeAndMsg[1]);
		statusJoinRoom = STATUS.ERROR;
    }

	private void PhotonEventCall(byte eventCode, object content, int senderId) {
		// Logs each raised event's code, content and sender without acting on it.
		Log("OnEventCall eventCode=" + eventCode + " content=" + content + " senderId=" + senderId);
	}
	
	void OnApplicationQuit() {
		// LeaveRoom and Disconnect each start a coroutine on this instance; _Disconnect also
		// leaves the room itself if one is still joined.
		if (InRoom()) {
			LeaveRoom();
		}

		Disconnect(null);
	}

	#endregion
	
	#region 内部定義
	
	/// <summary>
	/// Passed to ConnectUsingSettings as the game version; Photon matches players only with clients
	/// that connect using the same version string.
	/// </summary>
	private const string PhotonAppVersion = "v0.9.7";
	
	/// <summary>
	/// Developer log lines joined by GetDevLog. Connect clears the list on each call.
	/// </summary>
	private List<string> list_devlog = new List<string>();

	/// <summary>デバッグログ</summary>
    public const bool LOG = true;

	/// <summary>
	/// True unless a failure callback has already reported its cause; see OnDisconnectedFromPhoton.
	/// </summary>
	private bool showDisconnectedFromPhotonDialog = true;
	/// <summary>
	/// State of the pending create request. _CreateRoom sets it to CONNECT before sending the
	/// request, and the callbacks move it to SUCCESS or ERROR.
	/// </summary>
	private STATUS statusCreateRoom;
	/// <summary>
	/// Shared by _JoinRoom and _JoinRandomRoom. The join success and join failure callbacks set
	/// SUCCESS or ERROR.
	/// </summary>
	private STATUS statusJoinRoom;
	/// <summary>
	/// Set only while _Disconnect runs.
	/// </summary>
	private bool callDisconnect;
	
	/// <summary>
	/// Receives either a DisconnectCause cast to int or 620. Each call to EntryConnectionError
	/// replaces the stored value.
	/// </summary>
	private System.Action<int> connectErrorAction;
	private System.Action connectMaxccuAction;
	
	/// <summary>ルームにユーザが入室した時のアクション</summary>
	public PhotonUserEnterRoom dPhotonUserEnterRoomAction;
	/// <summary>ルームからユーザが退出した時のアクション</summary>
	public PhotonUserLeaveRoom dPhotonUserLeaveRoomAction;
	/// <summary>ルームリストが更新された時のアクション</summary>
	public PhotonRoomListUpdate dPhotonRoomListUpdateAction;
	/// <summary>ルーム情報が更新された時のアクション</summary>
	public PhotonRoomInfoUpdate dPhotonRoomInfoUpdateAction;
	/// <summary>ルームオーナーが更新された時のアクション</summary>
	public PhotonRoomOwnerUpdate dPhotonRoomOwnerUpdateAction;

	#endregion

	#region 公開定数・enum・構造体

	/// <summary>通常タイムアウト時間</summary>
	public const float TIMEOUT_DEFAULT  = 5f;
	/// <summary>動画再生時のタイムアウト時間</summary>
	public const float TIMEOUT_MOVIE    = 180f;
	/// <summary>アイテム購入時のタイムアウト時間</summary>
	public const float TIMEOUT_PURCHASE = 180f;
	/// <summary>フレンド招待時のタイムアウト時間</summary>
	public const float TIMEOUT_INVITE   = 180f;
	/// <summary>問い合わせ時のタイムアウト時間</summary>
	public const float TIMEOUT_TOIAWASE = 180f;

	/// <summary>
	/// ルームにユーザが入室した時のアクション
	/// </summary>
	/// <param name="photonPlayerId">ユーザのID</param>
	public delegate void PhotonUserEnterRoom(int photonPlayerId);
	/// <summary>
    /// ルームから退出した時のアクション
	/// </summary>
	/// <param name="photonPlayerId">ユーザのID</param>
	public delegate void PhotonUserLeaveRoom(int photonPlayerId);
	/// <summary>
	/// ルームリスト情報が更新された時のアクション
	/// </summary>
	public delegate void PhotonRoomListUpdate();
	/// <summary>
	/// ルーム情報が更新された時のアクション
	/// </summary>
    /// <param name="room">ルーム情報</param>
	public delegate void PhotonRoomInfoUpdate(Room room);
	/// <summary>
	/// ルームオーナーが更新された時のアクション
	/// </summary>
	/// <param name="photonPlayerId">ユーザのID</param>
	public delegate void PhotonRoomOwnerUpdate(int photonPlayerId);

	/// <summary>
	/// CONNECT marks a request in flight; NONE is the default value before any request has been
	/// made.
	/// </summary>
	private enum STATUS {
		NONE = 0,
		CONNECT,
		SUCCESS,
		ERROR
	};
	#endregion
	
	#region 公開メソッド(フレームワーク側から本ファイルクラス外へアクセスする)

	/// <summary>
	/// Connect処理
	/// </summary>
	public static void Connect() {
		// Connecting only from Disconnected keeps a repeated call from starting a second
		// connection. The dev log is cleared in either case.
		if (PhotonNetwork.connectionState == ConnectionState.Disconnected) {
			PhotonNetwork.ConnectUsingSettings(PhotonAppVersion);
		}

		Instance.list_devlog.Clear();
	}
	
	/// <summary>
	/// Connect処理(authValueあり)
	/// </summary>
	/// <param name="authValue">認証ID</param>
	public static void Connect(string authValue) {

        // A null or empty authValue leaves any earlier AuthValues in place rather than clearing
        // them.
        if (!string.IsNullOrEmpty(authValue)) {
			// Sends authValue as the user ID, with the authentication type set to custom.
			PhotonNetwork.AuthValues = new AuthenticationValues(authValue);
			PhotonNetwork.AuthValues.AuthType = CustomAuthenticationType.Custom;
		}

		Connect();
	}

	/// <summary>
	/// 切断リクエスト(切断処理が終了したらendActionコールバック実行)
	/// </summary>
	/// <param name="endAction">切断終了コールバック</param>
	public static void Disconnect(System.Action endAction = null) {

		// Runs on the singleton so the waits for leave and disconnect can span frames. endAction
		// runs when the coroutine ends, even when there was nothing to close.
		Instance.StartCoroutine(Instance._Disconnect(endAction));
	}

	/// <summary>
	/// 接続エラーの時のコールバック
	/// </summary>
	/// <param name="errorAction">接続エラーコールバック</param>
	public static void EntryConnectionError(System.Action<int> errorAction) {
		Instance.connectErrorAction = errorAction;
	}
	
	/// <summary>
	/// maxccuエラーの時のコールバック
	/// </summary>
	/// <param name="errorAction">maxccuエラーコールバック</param>
	public static void EntryMaxccuError(System.Action errorAction) {
		Instance.connectMaxccuAction = errorAction;
	}
	
	/// <summary>
	/// 接続済みかどうか
	/// </summary>
	/// <returns>true:接続済み</returns>
	public static bool OnConnect() {
		// True only in the ConnectedToMaster state; once a lobby or room is joined, this returns
		// false.
		return (PhotonNetwork.connectionStateDetailed == ClientState.ConnectedToMaster);
	}

	/// <summary>
	/// ロビーに入室可能かどうか
	/// </summary>
	/// <returns></returns>
	public static bool EnableJoinLobby(){
		// Checks which server the client is on rather than the detailed state, because joining a
		// lobby is a master-server operation.
		return (PhotonNetwork.Server == ServerConnection.MasterServer);
	}

	/// <summary>
	/// ロビーに入室しているかどうか
	/// </summary>
	/// <returns>true:ロビーに入室済み</returns>
	public static bool InLobby() {
		return (PhotonNetwork.connectionStateDetailed == ClientState.JoinedLobby);
	}
	
	/// <summary>
	/// ルームに入室しているかどうか
	/// </summary>
	/// <returns>true:ルームに入室済み</returns>
	public static bool InRoom() {
		return (PhotonNetwork.connectionStateDetailed == ClientState.Joined);
	}
	
	/// <summary>
	/// ルームのオーナーかどうか
	/// </summary>
	/// <returns>true:ルームのオーナー</returns>
	public static bool IsRoomOwner() {
		// The master client is the room member that Photon treats as the owner;
		// OnMasterClientSwitched reports when it changes.
		return PhotonNetwork.isMasterClient;
	}
	
	/// <summary>
	/// ロビーに入室するリクエスト
	/// </summary>
	public static void JoinLobby() {
		PhotonNetwork.JoinLobby();
	}

	/// <summary>
	/// ロビーに入室するリクエスト
	/// </summary>
	public static void JoinLobby(TypedLobby typedLobby) {
		PhotonNetwork.JoinLobby(typedLobby);
	}
	
	/// <summary>
	/// ロビーを退出するリクエスト
	/// </summary>
	public static void LeaveLobby() {
		PhotonNetwork.LeaveLobby();
	}
	
	/// <summary>
	/// ルームを作成するリクエスト
	/// </summary>
	/// <param name="roomName">ルーム名</param>
	/// <param name="maxPlayer">最大入室人数</param>
	/// <param name="isOpen">任意の参加可能</param>
	/// <param name="isVisible">ロビーから見えるかどうか</param>
	/// <param name="emptyRoomTtl">参加者0人で指定秒数経過後ルーム削除</param>
	/// <param name="typedLobby">作成したルームを公開するロビー</param>
	/// <param name="endAction">結果通知コールバック</param>
	public static void CreateRoom(
		string roomName, int maxPlayer, bool isOpen, bool isVisible,
		int emptyRoomTtl, TypedLobby typedLobby,
		System.Action<bool> endAction) {

		// Passes null properties, so the room gets no custom properties and lists none for the
		// lobby.
		CreateRoom(roomName, maxPlayer, isOpen, isVisible, emptyRoomTtl, typedLobby, null, endAction);
	}

	/// <summary>
	/// ルームを作成するリクエスト
	/// </summary>
	/// <param name="roomName">ルーム名</param>
	/// <param name="maxPlayer">最大入室人数</param>
	/// <param name="isOpen">任意の参加可能</param>
	/// <param name="isVisible">ロビーから見えるかどうか</param>
	/// <param name="emptyRoomTtl">参加者0人で指定秒数経過後ルーム削除</param>
	/// <param name="typedLobby">作成したルームを公開するロビー</param>
	/// <param name="properties">ルームプロパティ</param>
	/// <param name="endAction">結果通知コールバック</param>
	public static void CreateRoom(
		string roomName, int maxPlayer, bool isOpen, bool isVisible,
		int emptyRoomTtl, TypedLobby typedLobby,
		System.Collections.Hashtable properties,
		System.Action<bool> endAction)
	{
        // Each key is turned into a string, and every key is also listed for the lobby, so lobby
        // filters can match it. For example, {"mode": 1} gives the room property "mode"=1 and the
        // lobby key list ["mode"].
        ExitGames.Client.Photon.Hashtable roomProperty = new ExitGames.Client.Photon.Hashtable();
        List<string> customRoomPropertiesForLobby = new List<string>();

        if(properties != null) {
            foreach(System.Collections.DictionaryEntry d in properties) {
                // Photon's Hashtable.Add throws if two keys give the same ToString() text, such as
                // 1 and "1".
                roomProperty.Add(d.Key.ToString(), d.Value);
                customRoomPropertiesForLobby.Add(d.Key.ToString());
            }
        }

        // MaxPlayers is a byte, so values above 255 wrap around: 256 becomes 0.
        // CleanupCacheOnLeave removes a leaving player's cached events, and PublishUserId lets
        // members see each other's user IDs.
        RoomOptions roomOptions = new RoomOptions() {
            MaxPlayers = (byte)maxPlayer,
            IsOpen = isOpen,
            IsVisible = isVisible,
            EmptyRoomTtl = emptyRoomTtl,
            CustomRoomProperties = roomProperty,
            CustomRoomPropertiesForLobby = customRoomPropertiesForLobby.ToArray(),
			CleanupCacheOnLeave = true,
			PublishUserId = true,
        };
        
        // The coroutine waits for the connection and the lobby before it creates the room.
        Instance.StartCoroutine(
            Instance._CreateRoom(roomName,typedLobby,roomOptions,endAction));
	}
	
	/// <summary>
	/// ルームにランダムに入室するリクエスト
	/// </summary>
	/// <param name="maxPlayer">最大入室人数</param>
	/// <param name="endAction">結果通知コールバック</param>
	public static void JoinRandomRoom(int maxPlayer, System.Action<bool> endAction) {

		JoinRandomRoom(maxPlayer, null, endAction);
	}
	/// <summary>
	/// ルームにランダムに入室するリクエスト
	/// </summary>
	/// <param name="maxPlayer">最大入室人数</param>
	/// <param name="properties">ルームプロパティ</param>
	/// <param name="endAction">結果通知コールバック</param>
	public static void JoinRandomRoom(int maxPlayer, System.Collections.Hashtable properties, System.Action<bool> endAction)
    {
        ExitGames.Client.Photon.Hashtable roomProperty = new ExitGames.Client.Photon.Hashtable();

        if ( properties != null ) {
    		foreach(System.Collections.DictionaryEntry d in properties) {
    			// Keys are kept as given here, unlike CreateRoom, which turns them into strings. A
    			// filter key must therefore match the string key the room was created with.
    			roomProperty.Add(d.Key ,d.Value);
    		}
        }
		
        // Unlike _JoinRoom and _CreateRoom, this coroutine does not join a lobby first.
        Instance.StartCoroutine(Instance._JoinRandomRoom(roomProperty, maxPlayer, endAction));
	}

    /// <summary>
    /// ルームに入室するリクエスト
    /// </summary>
    /// <param name="roomName">ルーム名</param>
    /// <param name="endAction">結果通知コールバック</param>
    public static void JoinRoom(string roomName, System.Action<bool> endAction) {
        
        Instance.StartCoroutine(Instance._JoinRoom(roomName, endAction));
    }
	
	/// <summary>
	/// ルームのプロパティを更新する
	/// </summary>
	/// <param name="key">キー</param>
	/// <param name="value">値</param>
	public static void UpdateRoomProperty(object key, object value) {

		// Outside a room the update is dropped without any notice.
		if (InRoom()) {
			var _hashtable = new ExitGames.Client.Photon.Hashtable();
			_hashtable.Add(key, value);
			// Members, including this client, are notified through
			// OnPhotonCustomRoomPropertiesChanged.
			PhotonNetwork.room.SetCustomProperties(_hashtable);
		}
	}
	
	/// <summary>
	/// ルームの名前を更新する
	/// </summary>
	/// <param name="roomName">ルーム名</param>
	public static void UpdateRoomName(string roomName) {
		Debug.Log("UpdateRoomName room is null ?"+(PhotonNetwork.room == null));

		if (PhotonNetwork.room != null) {
			PhotonNetwork.room.name = roomName;
		}
	}
	
    /// <summary>
    /// ルームから退室するリクエスト
    /// </summary>
    public static void LeaveRoom() {
        LeaveRoom(null);
    }

    /// <summary>
    /// ルームから退室するリクエスト
    /// </summary>
    /// <param name="endAction">結果通知コールバック</param>
    public static void LeaveRoom(System.Action endAction) {

		// The coroutine waits until the client has left the room before it calls endAction.
		Instance.StartCoroutine(Instance._LeaveRoom(endAction));
    }
	
	/// <summary>
	/// プレイヤー名を設定する
	/// </summary>
	/// <param name="playerName">プレイヤー名</param>
	public static void SetPlayerName(string playerName) {
		PhotonNetwork.playerName = playerName;
	}
	
	/// <summary>
	/// プレイヤーのプロパティを更新する
	/// </summary>
	/// <param name="key">キー</param>
	/// <param name="value">値</param>
	public static void UpdatePlayerProperty(object key, object value) {
		
		ExitGames.Client.Photon.Hashtable hashtable = new ExitGames.Client.Photon.Hashtable();
		hashtable.Add(key, value);
		
		// Unlike UpdateRoomProperty, this does not check for a room first.
		PhotonNetwork.player.SetCustomProperties(hashtable);
	}
	
	#endregion
	
	#region 内部用メソッド(フレームワーク用)

	/// <summary>
	/// 切断リクエスト用のコルーチン
	/// </summary>
	/// <param name="endAction">切断終了コールバック</param>
    private IEnumerator _Disconnect(System.Action endAction) {

		// Set before any wait so that OnDisconnectedFromPhoton, when it fires during this
		// coroutine, reports no error.
		callDisconnect = true;

		#region オフラインでないとき切断する

        // Skipped when the client is already disconnected or disconnecting; in that case endAction
        // runs straight away.
        if(PhotonNetwork.connectionState != ConnectionState.Disconnected &&
		   PhotonNetwork.connectionState != ConnectionState.Disconnecting) {

			#region 部屋に入っているならば部屋から抜ける
			
			if (InRoom()) {
				PhotonNetwork.LeaveRoom();
			}

			// Polls each frame until the leave completes.
			while(InRoom()) {
				yield return null;
			}
			
			#endregion

			#region 切断

			// In offline mode there is no server connection to close, so Disconnect is called only
			// for an online, connected client.
			if (PhotonNetwork.offlineMode == false && PhotonNetwork.connected == true) {

				PhotonNetwork.Disconnect();

				while (PhotonNetwork.offlineMode == false && PhotonNetwork.connected == true) {
					yield return null;
				}
			}
			#endregion
		}
		#endregion
		
		// Cleared before endAction, so a reconnect started from the callback gets normal error
		// reporting.
		callDisconnect = false;

		if(endAction != null) {
			endAction();
		}

		yield break;
	}
		
	/// <summary>
	/// ルームの作成リクエスト用のコルーチン
	/// </summary>
	/// <param name="roomName">ルーム名</param>
	/// <param name="typedLobby">作成したルームを公開するロビー</param>
	/// <param name="roomOptions">ルームオプション</param>
	/// <param name="endAction">結果通知コールバック</param>
    private IEnumerator _CreateRoom(string roomName, TypedLobby typedLobby, RoomOptions roomOptions, System.Action<bool> endAction) {

		// Waits for any Connect still in progress, because lobby and room requests need an
		// established connection.
		while(PhotonNetwork.connectionState == ConnectionState.Connecting) {
			yield return null;
		}

		#region ロビーに入室
		
		// Joins the default lobby even when a TypedLobby was passed; the room itself is still
		// created in typedLobby.
		if (!InLobby()) {
			
			PhotonNetwork.JoinLobby();
			
			// There is no timeout; the loop ends only when the state reaches JoinedLobby.
			while(PhotonNetwork.connectionStateDetailed != ClientState.JoinedLobby) {
				yield return null;
			}			
		}
		
		#endregion

		#region 部屋を作成

		// Set before CreateRoom is sent, so the callback's SUCCESS or ERROR is not overwritten
		// afterwards.
		statusCreateRoom = STATUS.CONNECT;

		PhotonNetwork.CreateRoom(roomName, roomOptions, typedLobby);
		
		while(statusCreateRoom == STATUS.CONNECT) {
			yield return null;
		}
		#endregion

		if (endAction != null) {
			// The result is InRoom() at the moment the wait ends, not the status value.
			endAction(InRoom());
		}
		
		yield break;
	}

	/// <summary>
	/// ルームにランダムに入るリクエスト用のコルーチン
	/// </summary>
	/// <param name="roomProperties">ルームプロパティ</param>
	/// <param name="maxPlayer">最大入室人数</param>
	/// <param name="endAction">結果通知コールバック</param>
	private IEnumerator _JoinRandomRoom(ExitGames.Client.Photon.Hashtable roomProperties, int maxPlayer, System.Action<bool> endAction) {

		while (PhotonNetwork.connectionState == ConnectionState.Connecting) {
			yield return null;
		}

		#region 部屋に入る
		
		statusJoinRoom = STATUS.CONNECT;

		// maxPlayer is cast to byte, as in CreateRoom.
		PhotonNetwork.JoinRandomRoom(roomProperties, (byte)maxPlayer);
		
		while(statusJoinRoom == STATUS.CONNECT) {
			yield return null;
		}
		#endregion

		if (endAction != null) {
			endAction(InRoom());
		}
		
		yield break;
	}

    /// <summary>
    /// ルームに入室するリクエスト用のコルーチン
	/// </summary>
	/// <param name="roomName">ルーム名</param>
	/// <param name="endAction">結果通知コールバック</param>
    private IEnumerator _JoinRoom(string roomName, System.Action<bool> endAction) {

        while (PhotonNetwork.connectionState == ConnectionState.Connecting) {
            yield return null;
        }
		
		#region ロビーに入室

		if (!InLobby()) {
			
			PhotonNetwork.JoinLobby();
			
			while(PhotonNetwork.connectionStateDetailed != ClientState.JoinedLobby) {
				yield return null;
			}

			// A one second pause after a fresh lobby join, before the join request; it is skipped
			// when the client was already in a lobby.
			yield return new WaitForSeconds(1.0f);
		}
		
		#endregion
		
		#region 部屋に入室
		
		statusJoinRoom = STATUS.CONNECT;

        PhotonNetwork.JoinRoom(roomName);
		
		while(statusJoinRoom == STATUS.CONNECT) {
			yield return null;
		}
		#endregion

		if (endAction != null) {
			endAction(InRoom());
		}
		
		yield break;
	}

    /// <summary>
    /// ルーム退出リクエスト用のコルーチン
    /// </summary>
    /// <param name="endAction">結果通知コールバック</param>
    private IEnumerator _LeaveRoom(System.Action endAction) {
        
		#region 部屋から抜ける
        
        if (InRoom()) {
			PhotonNetwork.LeaveRoom();

			// Leaving the room goes back through the master server, so wait until that move settles.
			while(PhotonNetwork.connectionStateDetailed != ClientState.ConnectedToMaster &&
			      PhotonNetwork.connectionStateDetailed != ClientState.JoinedLobby &&
			      PhotonNetwork.connectionStateDetailed != ClientState.Disconnected &&
			      PhotonNetwork.connectionStateDetailed != ClientState.PeerCreated) {
				yield return null;
			}
		}
        
        // Also covers a leave that was already in progress: if the client is not in a room on
        // entry, this ends at once.
        while(InRoom()) {
			yield return null;
		}
		
		#endregion

		// endAction runs even when no room was joined.
		if (endAction != null) {
            endAction();
		}
	}

    #endregion

	private void AddLog(string message) {
	}

	private void ClearLog() {
		list_devlog.Clear();
	}

	private string GetDevLog() {

		StringBuilder builder = new StringBuilder();

		// Each entry is followed by a newline, so a list of two entries gives "a\nb\n".
		foreach(string str in list_devlog) {
			builder.Append( str );
			builder.AppendLine();
		}

		return builder.ToString();
	}

	/// <summary>
	/// ログ
	/// </summary>
	/// <param name="message">メッセージ</param>
	private void  Log( string message) {
		// The [PHOTON] prefix marks these lines in the Unity console.
		Debug.Log("[PHOTON]" + message);
	}
}
