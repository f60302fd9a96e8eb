// Stand-in for RoomInfo and Room (Photon PUN classic): a room as the lobby lists it, and the room
// the client is in. Room property changes are merged at once and then shared with the room.
using ExitGames.Client.Photon;

public class RoomInfo
{
    internal RoomInfo(string name, Hashtable properties)
    {
        nameField = name;
        customProperties = properties ?? new Hashtable();
    }

    internal string nameField;

    public string name { get { return nameField; } }

    /// <summary>In a lobby list: only the properties the creator listed for the lobby.</summary>
    public Hashtable customProperties { get; private set; }

    public virtual int playerCount { get { return listedPlayerCount; } }

    internal int listedPlayerCount;

    public override string ToString()
    {
        return "Room: '" + nameField + "' " + playerCount + " players, props " + customProperties;
    }
}

public class Room : RoomInfo
{
    internal Room(string name, Hashtable properties) : base(name, properties) { }

    /// <summary>The name as this client knows it; setting it changes only the local copy.</summary>
    public new string name
    {
        get { return nameField; }
        set { nameField = value; }
    }

    public override int playerCount { get { return PhotonNetwork.PlayerCountInRoom(); } }

    public void SetCustomProperties(Hashtable propertiesToSet)
    {
        if (propertiesToSet == null) return;
        PhotonNetwork.SetRoomProperties(this, propertiesToSet);
    }
}
