/// <summary>
/// Schema of the check events that the room shares. NIGHT is the room check event that ends the
/// night, the counterpart of the evening's 16; NIGHT_END the per-user event after it. The room's
/// other check events are 0-2, 12-14, 16, 18-22 and 101, its per-user events 1, 2, 5-8 and 101.
/// </summary>
public class CallBackApi
{
	public class CheckEventJsonData
	{
		public class Data
		{
			public enum TYPE
			{
				NIGHT_END = 9,
				NIGHT = 17,
			}
		}
	}
}
