// Stand-in for PhotonPlayer (Photon PUN classic): one player of the room, found by its actor ID.
// Property changes are merged at once and then shared with the room.
using ExitGames.Client.Photon;
using UnityEngine;

public class PhotonPlayer
{
    readonly bool local;
    string nameField;

    internal PhotonPlayer(bool isLocal, int id, string name)
    {
        local = isLocal;
        ID = id;
        nameField = name ?? string.Empty;
        customProperties = new Hashtable();
    }

    /// <summary>The actor number in the current room; -1 for the local player outside a room.</summary>
    public int ID { get; internal set; }

    public string name
    {
        get { return nameField; }
        set
        {
            if (!local)
            {
                Debug.LogError("Error: Cannot change the name of a remote player!");
                return;
            }
            if (nameField == value) return;
            nameField = value ?? string.Empty;
            PhotonNetwork.SendPlayerName(this);
        }
    }

    internal void SetNameFromServer(string value) { nameField = value ?? string.Empty; }

    public Hashtable customProperties { get; internal set; }

    public void SetCustomProperties(Hashtable propertiesToSet)
    {
        if (propertiesToSet == null) return;
        PhotonNetwork.SetPlayerProperties(this, propertiesToSet);
    }

    /// <summary>The player with that actor ID in the current room, or null.</summary>
    public static PhotonPlayer Find(int ID)
    {
        return PhotonNetwork.FindPlayer(ID);
    }

    public override string ToString()
    {
        return "#" + ID.ToString("00") + " '" + nameField + "'";
    }
}
