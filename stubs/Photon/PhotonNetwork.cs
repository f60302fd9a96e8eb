// Stand-in for PhotonNetwork (Photon PUN classic): the client's connection states, lobbies, room
// lists, rooms, properties and RPCs, worked by the Photon part of the GameServer stand-in over a
// loopback WebSocket. Answers and events are handled on the main thread during a frame, and the
// callbacks (OnJoinedRoom, ...) go by name to every active GameObject, as PUN sends them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.Networking;

public static class PhotonNetwork
{
    public delegate void EventCallback(byte eventCode, object content, int senderId);

    /// <summary>Raised for custom events; nothing sends one here (the code raises none).</summary>
    public static EventCallback OnEventCall;

    public static PhotonLogLevel logLevel = PhotonLogLevel.ErrorsOnly;

    /// <summary>Seconds a paused app keeps its connection. Nothing pauses the stand-in.</summary>
    public static float BackgroundTimeout = 60.0f;

    /// <summary>
    /// Nothing in this class reads sendRate or sendRateOnSerialize, so setting them changes no
    /// timing, unlike PUN, where they set how often the client sends and serializes.
    /// </summary>
    public static int sendRate { get; set; } = 20;

    public static int sendRateOnSerialize { get; set; } = 10;

    /// <summary>
    /// The values are kept but never read here and are not sent on connect, unlike PUN, which uses
    /// them to authenticate the client.
    /// </summary>
    public static AuthenticationValues AuthValues { get; set; }

    static PhotonConnection connection;
    static ClientState state = ClientState.PeerCreated;
    static ClientState stateBeforeRequest;
    static bool wasConnected;
    static Room currentRoom;
    static int masterId;
    static readonly Dictionary<int, PhotonPlayer> players = new Dictionary<int, PhotonPlayer>();
    static RoomInfo[] roomList = new RoomInfo[0];

    public static PhotonPlayer player { get; } = new PhotonPlayer(true, -1, string.Empty);

    public static string playerName
    {
        get { return player.name; }
        set { player.name = value; }
    }

    /// <summary>
    /// This is always false and cannot be set, unlike PUN's offlineMode, which can be set to true
    /// to run rooms and RPCs without a server.
    /// </summary>
    public static bool offlineMode { get { return false; } }

    public static ClientState connectionStateDetailed { get { return state; } }

    public static ConnectionState connectionState
    {
        get
        {
            switch (state)
            {
                case ClientState.PeerCreated:
                case ClientState.Disconnected: return ConnectionState.Disconnected;
                case ClientState.ConnectingToMasterserver: return ConnectionState.Connecting;
                case ClientState.Disconnecting: return ConnectionState.Disconnecting;
                default: return ConnectionState.Connected;
            }
        }
    }

    public static bool connected
    {
        get { return connection != null && state != ClientState.PeerCreated && state != ClientState.Disconnected && state != ClientState.ConnectingToMasterserver; }
    }

    public static bool connecting { get { return state == ClientState.ConnectingToMasterserver; } }

    public static bool connectedAndReady
    {
        get { return connected && (state == ClientState.ConnectedToMaster || state == ClientState.JoinedLobby || state == ClientState.Joined); }
    }

    /// <summary>The game server while in a room, otherwise the master server.</summary>
    public static ServerConnection Server
    {
        get { return state == ClientState.Joined || state == ClientState.Leaving ? ServerConnection.GameServer : ServerConnection.MasterServer; }
    }

    public static Room room { get { return state == ClientState.Joined || state == ClientState.Leaving ? currentRoom : null; } }

    public static bool inRoom { get { return state == ClientState.Joined; } }

    public static bool isMasterClient { get { return inRoom && masterId == player.ID; } }

    #region connection

    public static bool ConnectUsingSettings(string gameVersion)
    {
        if (connectionState != ConnectionState.Disconnected)
        {
            Debug.LogWarning("ConnectUsingSettings() failed. Can only connect while in state 'Disconnected'. Current state: " + state);
            return false;
        }
        state = ClientState.ConnectingToMasterserver;
        wasConnected = false;
        var c = new PhotonConnection(Opened, Received, Closed);
        connection = c;
        if (string.IsNullOrEmpty(NetworkSettings.serverUrl))
        {
            EngineLoop.RunOnMainThread(() => Closed(c, false, "no server configured"));
            return true;
        }
        c.Open(PhotonConnection.Address(NetworkSettings.serverUrl, gameVersion));
        return true;
    }

    public static void Disconnect()
    {
        if (connection == null || state == ClientState.Disconnected || state == ClientState.PeerCreated) return;
        state = ClientState.Disconnecting;
        connection.Close();
    }

    static void Opened(PhotonConnection c)
    {
        if (c != connection) return;
        if (c.closing) return;
        wasConnected = true;
        state = ClientState.ConnectedToMaster;
        SendMonoMessage("OnConnectedToPhoton");
        SendMonoMessage("OnConnectedToMaster");
    }

    static void Closed(PhotonConnection c, bool wasOpen, string reason)
    {
        if (c != connection) return;
        bool requested = c.closing;
        bool hadConnection = wasConnected;
        bool wasInRoom = currentRoom != null;
        connection = null;
        wasConnected = false;
        state = ClientState.Disconnected;
        LeftRoomCleanup();
        roomList = new RoomInfo[0];
        if (!hadConnection && !requested)
        {
            Debug.LogWarning("[Photon] connect failed: " + reason);
            SendMonoMessage("OnFailedToConnectToPhoton", DisconnectCause.ExceptionOnConnect);
        }
        else if (!requested)
        {
            Debug.LogWarning("[Photon] connection lost: " + (reason ?? "closed by the server"));
            SendMonoMessage("OnConnectionFail", DisconnectCause.DisconnectByServer);
        }
        if (wasInRoom) SendMonoMessage("OnLeftRoom");
        SendMonoMessage("OnDisconnectedFromPhoton");
    }

    #endregion

    #region lobby

    public static bool JoinLobby()
    {
        return JoinLobby(null);
    }

    public static bool JoinLobby(TypedLobby typedLobby)
    {
        if (!connected || (state != ClientState.ConnectedToMaster && state != ClientState.JoinedLobby))
        {
            Debug.LogError("JoinLobby() failed. Can only join a lobby on the master server, when connected and not in a room. State: " + state);
            return false;
        }
        if (typedLobby == null) typedLobby = TypedLobby.Default;
        Send("joinLobby", new JsonObject { ["lobby"] = LobbyNode(typedLobby) }, true);
        return true;
    }

    public static bool LeaveLobby()
    {
        if (!connected || state != ClientState.JoinedLobby) return false;
        Send("leaveLobby", new JsonObject(), true);
        return true;
    }

    /// <summary>The rooms of the joined lobby, as last listed by the server.</summary>
    public static RoomInfo[] GetRoomList()
    {
        return (RoomInfo[])roomList.Clone();
    }

    #endregion

    #region rooms

    static bool ReadyForMatchmaking(string operation)
    {
        if (connected && (state == ClientState.ConnectedToMaster || state == ClientState.JoinedLobby)) return true;
        Debug.LogError(operation + " failed. Client is not on the master server or not yet ready to call operations. Wait for callback: OnJoinedLobby or OnConnectedToMaster. State: " + state);
        return false;
    }

    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        if (!ReadyForMatchmaking("CreateRoom")) return false;
        if (roomOptions == null) roomOptions = new RoomOptions();
        var m = new JsonObject
        {
            ["name"] = roomName,
            ["maxPlayers"] = (int)roomOptions.MaxPlayers,
            ["open"] = roomOptions.IsOpen,
            ["visible"] = roomOptions.IsVisible,
            ["ttl"] = roomOptions.EmptyRoomTtl,
            ["props"] = PhotonWire.EncodeProperties(roomOptions.CustomRoomProperties),
            ["lobbyProps"] = new JsonArray((roomOptions.CustomRoomPropertiesForLobby ?? new string[0]).Select(k => (JsonNode)JsonValue.Create(k)).ToArray()),
            ["player"] = LocalPlayerNode(),
        };
        if (typedLobby != null) m["lobby"] = LobbyNode(typedLobby);
        Request("create", m);
        return true;
    }

    public static bool JoinRoom(string roomName)
    {
        if (!ReadyForMatchmaking("JoinRoom")) return false;
        if (string.IsNullOrEmpty(roomName))
        {
            Debug.LogError("JoinRoom failed. A roomname is required. If you don't know one, how will you join?");
            return false;
        }
        Request("join", new JsonObject { ["name"] = roomName, ["player"] = LocalPlayerNode() });
        return true;
    }

    /// <summary>Joins the first open, visible room of the current lobby (the default lobby outside
    /// one) whose lobby-listed properties match every expected one.</summary>
    public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers)
    {
        if (!ReadyForMatchmaking("JoinRandomRoom")) return false;
        Request("joinRandom", new JsonObject
        {
            ["expected"] = PhotonWire.EncodeProperties(expectedCustomRoomProperties),
            ["maxPlayers"] = (int)expectedMaxPlayers,
            ["player"] = LocalPlayerNode(),
        });
        return true;
    }

    public static bool LeaveRoom()
    {
        if (state != ClientState.Joined)
        {
            Debug.LogWarning("PhotonNetwork.LeaveRoom() called while not in a room. State: " + state);
            return false;
        }
        state = ClientState.Leaving;
        Send("leave", new JsonObject(), true);
        return true;
    }

    static void Request(string op, JsonObject m)
    {
        stateBeforeRequest = state;
        state = ClientState.Joining;
        Send(op, m, true);
    }

    internal static int PlayerCountInRoom()
    {
        return players.Count;
    }

    internal static PhotonPlayer FindPlayer(int id)
    {
        if (currentRoom == null) return id == player.ID ? player : null;
        PhotonPlayer p;
        return players.TryGetValue(id, out p) ? p : null;
    }

    static void LeftRoomCleanup()
    {
        currentRoom = null;
        players.Clear();
        masterId = 0;
        player.ID = -1;
    }

    #endregion

    #region properties

    internal static void SetRoomProperties(Room target, Hashtable properties)
    {
        if (target != currentRoom || state != ClientState.Joined)
        {
            Debug.LogWarning("SetCustomProperties on a room the client is not in: ignored");
            return;
        }
        var changed = new Hashtable();
        foreach (var kv in properties)
        {
            if (!(kv.Key is string)) continue;
            target.customProperties[kv.Key] = kv.Value;
            changed[kv.Key] = kv.Value;
        }
        Send("roomProps", new JsonObject { ["props"] = PhotonWire.EncodeProperties(changed) });
        EngineLoop.RunOnMainThread(() => SendMonoMessage("OnPhotonCustomRoomPropertiesChanged", changed));
    }

    internal static void SetPlayerProperties(PhotonPlayer target, Hashtable properties)
    {
        var changed = new Hashtable();
        foreach (var kv in properties)
        {
            if (!(kv.Key is string)) continue;
            target.customProperties[kv.Key] = kv.Value;
            changed[kv.Key] = kv.Value;
        }
        if (state != ClientState.Joined) return;
        Send("playerProps", new JsonObject { ["id"] = target.ID, ["props"] = PhotonWire.EncodeProperties(changed) });
        EngineLoop.RunOnMainThread(() => SendMonoMessage("OnPhotonPlayerPropertiesChanged", target, changed));
    }

    internal static void SendPlayerName(PhotonPlayer target)
    {
        if (state == ClientState.Joined) Send("playerName", new JsonObject { ["name"] = target.name });
    }

    #endregion

    #region RPC

    /// <summary>Calls the method on the view with the same view ID on each target: All runs it here at
    /// once and on every other player; MasterClient runs it on the master client only.</summary>
    public static void RPC(PhotonView view, string methodName, PhotonTargets target, bool encrypt, params object[] parameters)
    {
        // Only All and MasterClient do anything here: any other target, such as Others or a
        // buffered or via-server target, sends and runs nothing, where PUN delivers them. The
        // encrypt flag is ignored, while PUN sends the call encrypted when it is true.
        if (!CanSendRpc(view, methodName)) return;
        switch (target)
        {
            case PhotonTargets.All:
                SendRpc(view, methodName, "others", parameters);
                ExecuteRpc(view.viewID, methodName, parameters, player);
                break;
            case PhotonTargets.MasterClient:
                if (isMasterClient) ExecuteRpc(view.viewID, methodName, parameters, player);
                else SendRpc(view, methodName, "master", parameters);
                break;
        }
    }

    /// <summary>Calls the method on the view with the same view ID on one player.</summary>
    public static void RPC(PhotonView view, string methodName, PhotonPlayer targetPlayer, bool encrypt, params object[] parameters)
    {
        // The encrypt flag is ignored here as well, unlike PUN, which sends an encrypted call when
        // it is true.
        if (!CanSendRpc(view, methodName)) return;
        if (targetPlayer == null)
        {
            Debug.LogError("RPC " + methodName + " has no target player: not sent");
            return;
        }
        if (targetPlayer.ID == player.ID) ExecuteRpc(view.viewID, methodName, parameters, player);
        else SendRpc(view, methodName, targetPlayer.ID, parameters);
    }

    static bool CanSendRpc(PhotonView view, string methodName)
    {
        if (view == null || view.viewID == 0)
        {
            Debug.LogError("RPC " + methodName + ": the PhotonView has no view ID");
            return false;
        }
        if (!inRoom)
        {
            Debug.LogWarning("RPCs can only be sent in rooms. Call of \"" + methodName + "\" is not sent.");
            return false;
        }
        return true;
    }

    /// <summary>Sends an RPC through the server. One to the master client asks it something:
    /// frames wait (a few seconds at most) for an RPC to come back.</summary>
    static void SendRpc(PhotonView view, string methodName, JsonNode to, object[] parameters)
    {
        var m = new JsonObject
        {
            ["to"] = to,
            ["view"] = view.viewID,
            ["method"] = methodName,
            ["args"] = PhotonWire.EncodeArguments(parameters),
        };
        if (connection == null) return;
        m["op"] = "rpc";
        if (to is JsonValue v && v.TryGetValue(out string name) && name == "master") connection.Ask(m);
        else connection.Send(m);
    }

    /// <summary>Finds the view and calls each [PunRPC] method of that name on its GameObject whose
    /// parameters take the arguments.</summary>
    static void ExecuteRpc(int viewId, string methodName, object[] args, PhotonPlayer sender)
    {
        PhotonView view = PhotonView.Find(viewId);
        if (view == null)
        {
            Debug.LogWarning("Received RPC \"" + methodName + "\" for viewID " + viewId + " but this PhotonView does not exist!");
            return;
        }
        args = args ?? new object[0];
        bool found = false;
        foreach (Component c in view.GetComponents<Component>())
        {
            if (!(c is MonoBehaviour) || c == null) continue;
            for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != methodName || m.GetCustomAttribute<PunRPC>() == null) continue;
                    object[] call = Fit(m.GetParameters(), args);
                    if (call == null) continue;
                    found = true;
                    try { m.Invoke(c, call); }
                    catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
                }
            }
        }
        if (!found)
            Debug.LogError("PhotonView with ID " + viewId + " has no method \"" + methodName + "\" marked with the [PunRPC] attribute that takes " + args.Length + " arguments (from " + sender + ")");
    }

    static object[] Fit(ParameterInfo[] ps, object[] args)
    {
        // A method matches only when its parameter count equals the argument count, so a [PunRPC]
        // method with a trailing PhotonMessageInfo parameter never matches here, unlike PUN, which
        // fills that parameter in. Conversion is also narrower: an int can become an enum, and
        // otherwise each argument must already be of the parameter's type, so for example an int
        // argument is not widened to a float parameter.
        if (ps.Length != args.Length) return null;
        var call = new object[args.Length];
        for (int i = 0; i < ps.Length; i++)
        {
            Type p = ps[i].ParameterType;
            object a = args[i];
            if (a == null)
            {
                if (p.IsValueType && Nullable.GetUnderlyingType(p) == null) return null;
            }
            else if (p.IsEnum && a is int n) a = Enum.ToObject(p, n);
            else if (!p.IsInstanceOfType(a)) return null;
            call[i] = a;
        }
        return call;
    }

    #endregion

    #region server messages

    /// <summary>Sends an operation; one the server answers (awaitsReply) holds frames until the answer.</summary>
    static void Send(string op, JsonObject m, bool awaitsReply = false)
    {
        if (connection == null) return;
        m["op"] = op;
        if (awaitsReply) connection.Request(m);
        else connection.Send(m);
    }

    static JsonObject LobbyNode(TypedLobby lobby)
    {
        return new JsonObject { ["name"] = lobby.Name ?? string.Empty, ["type"] = (int)lobby.Type };
    }

    static JsonObject LocalPlayerNode()
    {
        return new JsonObject { ["name"] = player.name, ["props"] = PhotonWire.EncodeProperties(player.customProperties) };
    }

    static void Received(PhotonConnection c, JsonObject m)
    {
        if (c != connection) return;
        switch ((string)m["ev"])
        {
            case "joinedLobby":
                state = ClientState.JoinedLobby;
                roomList = new RoomInfo[0];
                SendMonoMessage("OnJoinedLobby");
                break;
            case "leftLobby":
                if (state == ClientState.JoinedLobby) state = ClientState.ConnectedToMaster;
                roomList = new RoomInfo[0];
                SendMonoMessage("OnLeftLobby");
                break;
            case "roomList":
                if (state != ClientState.JoinedLobby) break;
                roomList = m["rooms"].AsArray().Select(n => ListedRoom(n.AsObject())).ToArray();
                SendMonoMessage("OnReceivedRoomListUpdate");
                break;
            case "joined":
                EnterRoom(m["room"].AsObject(), (int)m["actor"]);
                if ((bool)m["created"]) SendMonoMessage("OnCreatedRoom");
                SendMonoMessage("OnJoinedRoom");
                break;
            case "createFailed":
            case "joinFailed":
            case "randomFailed":
                state = stateBeforeRequest;
                string callback = (string)m["ev"] == "createFailed" ? "OnPhotonCreateRoomFailed" : (string)m["ev"] == "joinFailed" ? "OnPhotonJoinRoomFailed" : "OnPhotonRandomJoinFailed";
                SendMonoMessage(callback, (short)(int)m["code"], (string)m["msg"]);
                break;
            case "left":
                LeftRoomCleanup();
                state = ClientState.ConnectedToMaster;
                SendMonoMessage("OnLeftRoom");
                SendMonoMessage("OnConnectedToMaster");
                break;
            case "playerJoined":
                if (currentRoom == null) break;
                PhotonPlayer joined = RemotePlayer(m["player"].AsObject());
                players[joined.ID] = joined;
                SendMonoMessage("OnPhotonPlayerConnected", joined);
                break;
            case "playerLeft":
            {
                if (currentRoom == null) break;
                int id = (int)m["id"];
                PhotonPlayer gone;
                if (!players.TryGetValue(id, out gone)) break;
                players.Remove(id);
                int master = (int)m["master"];
                if (master != masterId)
                {
                    masterId = master;
                    PhotonPlayer newMaster = FindPlayer(master);
                    if (newMaster != null) SendMonoMessage("OnMasterClientSwitched", newMaster);
                }
                SendMonoMessage("OnPhotonPlayerDisconnected", gone);
                break;
            }
            case "roomProps":
            {
                if (currentRoom == null) break;
                Hashtable changed = PhotonWire.DecodeProperties(m["props"].AsObject());
                foreach (var kv in changed) currentRoom.customProperties[kv.Key] = kv.Value;
                SendMonoMessage("OnPhotonCustomRoomPropertiesChanged", changed);
                break;
            }
            case "playerProps":
            {
                PhotonPlayer p = currentRoom == null ? null : FindPlayer((int)m["id"]);
                if (p == null) break;
                Hashtable changed = PhotonWire.DecodeProperties(m["props"].AsObject());
                foreach (var kv in changed) p.customProperties[kv.Key] = kv.Value;
                SendMonoMessage("OnPhotonPlayerPropertiesChanged", p, changed);
                break;
            }
            case "playerName":
            {
                PhotonPlayer p = currentRoom == null ? null : FindPlayer((int)m["id"]);
                if (p != null) p.SetNameFromServer((string)m["name"]);
                break;
            }
            case "rpc":
            {
                if (currentRoom == null) break;
                object[] args;
                try { args = PhotonWire.DecodeArguments(m["args"].AsArray()); }
                catch (Exception e) { Debug.LogException(e); break; }
                ExecuteRpc((int)m["view"], (string)m["method"], args, FindPlayer((int)m["sender"]));
                break;
            }
            default:
                Debug.LogWarning("[Photon] unknown message from the server: " + m.ToJsonString());
                break;
        }
    }

    static RoomInfo ListedRoom(JsonObject n)
    {
        var info = new RoomInfo((string)n["name"], PhotonWire.DecodeProperties(n["props"].AsObject()));
        info.listedPlayerCount = (int)n["players"];
        return info;
    }

    static PhotonPlayer RemotePlayer(JsonObject n)
    {
        var p = new PhotonPlayer(false, (int)n["id"], (string)n["name"]);
        p.customProperties = PhotonWire.DecodeProperties(n["props"].AsObject());
        return p;
    }

    static void EnterRoom(JsonObject r, int actor)
    {
        roomList = new RoomInfo[0];
        players.Clear();
        currentRoom = new Room((string)r["name"], PhotonWire.DecodeProperties(r["props"].AsObject()));
        player.ID = actor;
        players[actor] = player;
        foreach (JsonNode n in r["players"].AsArray())
        {
            if ((int)n["id"] == actor) continue;
            PhotonPlayer p = RemotePlayer(n.AsObject());
            players[p.ID] = p;
        }
        masterId = (int)r["master"];
        state = ClientState.Joined;
    }

    #endregion

    /// <summary>Sends a callback by name to every active GameObject, as PUN does: one argument goes
    /// as itself, several as one object[].</summary>
    static void SendMonoMessage(string methodName, params object[] parameters)
    {
        object value = parameters.Length == 0 ? null : parameters.Length == 1 ? parameters[0] : parameters;
        foreach (GameObject go in EngineLoop.AllObjects())
            if (go != null && go.activeInHierarchy) go.SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
    }
}
