/*
 * Asset that holds the list of character set presets.
 */
using UnityEngine;
using System.Collections.Generic;

public class CharaSetList : ScriptableObject
{
	public List<CharaSetData> dataList;
}
