/*
 * Serializable scroll-list entry for a preset of characters, each with a player count. It places
 * its row object below the list origin by its y position.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[Serializable]
public class CharaSetData : ScrollUnitData
{
	public int setId;
	public string setName;
	public List<InnerData> charaData;

	[Serializable]
	public class InnerData
	{
		public int charaId;
		public int playerCount;

		public InnerData(int charaId, int playerCount)
		{
			this.charaId	 = charaId;
			this.playerCount = playerCount;
		}
	}

	public override int getId()
	{
		return setId;
	}

	public override void SetObject(GameObject messageTarget, ScrollUnitObject unitObject)
	{
		this.unitObject = unitObject;
		unitObject.Set(messageTarget, this);
		unitObject.ActiveObject(true);
		// Rows stack downward: the unit is moved yposition units below the origin.
		unitObject.transform.localPosition = (Vector3.down * yposition);
	}
}
