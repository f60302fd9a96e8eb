// Stand-in for the small types of Photon PUN classic: the state and option enums, TypedLobby,
// RoomOptions, AuthenticationValues and the [PunRPC] attribute.
using System;

/// <summary>The connection as a whole.</summary>
public enum ConnectionState
{
    Disconnected,
    Connecting,
    Connected,
    Disconnecting,
}

/// <summary>Where the client is in its work with the servers.</summary>
public enum ClientState
{
    PeerCreated,
    ConnectingToMasterserver,
    ConnectedToMaster,
    JoinedLobby,
    Joining,
    Joined,
    Leaving,
    Disconnecting,
    Disconnected,
}

public enum ServerConnection
{
    MasterServer,
    GameServer,
}

/// <summary>Why a connection failed or was lost (the values are Photon's status codes).</summary>
public enum DisconnectCause
{
    ExceptionOnConnect = 1023,
    DisconnectByServer = 1041,
}

public enum PhotonLogLevel
{
    ErrorsOnly,
}

public enum PhotonTargets
{
    All,
    MasterClient,
}

public enum LobbyType : byte
{
    Default = 0,
}

public enum CustomAuthenticationType : byte
{
    Custom = 0,
    None = byte.MaxValue,
}

/// <summary>A lobby: its name and type. The default lobby has an empty name.</summary>
public class TypedLobby
{
    public string Name;
    public LobbyType Type;

    public static readonly TypedLobby Default = new TypedLobby(string.Empty, LobbyType.Default);

    public TypedLobby(string name, LobbyType type)
    {
        Name = name ?? string.Empty;
        Type = type;
    }

    public override string ToString()
    {
        return "lobby '" + Name + "'[" + Type + "]";
    }
}

/// <summary>How a room is created. The lobby lists only the properties named in CustomRoomPropertiesForLobby.</summary>
public class RoomOptions
{
    public byte MaxPlayers;
    public bool IsOpen = true;
    public bool IsVisible = true;
    public int EmptyRoomTtl;
    public ExitGames.Client.Photon.Hashtable CustomRoomProperties;
    public string[] CustomRoomPropertiesForLobby = new string[0];
    public bool CleanupCacheOnLeave = true;
    public bool PublishUserId;
}

/// <summary>Who the client says it is. The stand-in's server has no authentication service.</summary>
public class AuthenticationValues
{
    public string UserId { get; set; }
    public CustomAuthenticationType AuthType { get; set; } = CustomAuthenticationType.None;

    public AuthenticationValues(string userId)
    {
        UserId = userId;
    }
}

/// <summary>Marks a method that PhotonNetwork.RPC may call.</summary>
[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute
{
}
