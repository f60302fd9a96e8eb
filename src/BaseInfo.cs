/// <summary>
/// Room states as the room list reports them. A room in the lobby is still gathering players,
/// the same value as GameConst.ROOMSTATUS.LOBBY and the matching game status.
/// </summary>
public class BaseInfo
{
	public enum ROOM_STATUS
	{
		LOBBY = (int)GameConst.ROOMSTATUS.LOBBY,
	}
}
