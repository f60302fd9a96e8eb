/// <summary>
/// Schema of the check events that the room shares. TYPE numbers the night's events after the
/// evening's (16) and after the per-user steps (5 to 8).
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
