/*
 * Asset holding an ordered array of NaviSet entries, each pairing a NaviData with per-entry flags
 * and a blank float, plus list-wide back and skip flags.
 */
using UnityEngine;

[CreateAssetMenu]
public class NaviList : ScriptableObject {

	[System.Serializable]
	public class NaviSet
	{
		public NaviData data;
		public bool textWithNext;
		public float blank;
		public bool enableSkipForRule; //ルール説明の場合のみ、スキップできるといいかな
	}

	public NaviSet[] dataList;
	public bool enableBack;
	public bool enableSkipForRuleAll; //ルール説明の場合のみ、スキップできるといいかな
}
