/*
 * Holds one talent use, made up of talent id, target user, parameter and result, with setters for
 * the parameter and the result and a length-prefixed byte form. GetSaveData writes the fields in a
 * fixed order, and LoadSaveData reads them back in that same order, stopping once the block's byte
 * count has been consumed.
 */
using UnityEngine;
using System.Collections.Generic;

public class TalentTarget
{
	public TalentTarget(GameConst.TALENT_USE useTalentId, int targetUserId, string targetUserName, int execParam, int execResult)
	{
		this.useTalentId = useTalentId;
		this.targetUserId = targetUserId;
		this.targetUserName = targetUserName;
		this.execParam = execParam;
		this.execResult = execResult;
	}

	public GameConst.TALENT_USE useTalentId { get; private set; }

	public int targetUserId { get; private set; }

	public string targetUserName { get; private set; }

	public int execParam { get; private set; }

	public int execResult { get; private set; }



	public void UpdateParam(int execParam)
	{
		this.execParam = execParam;
	}

	public void UpdateResult(int execResult)
	{
		this.execResult = execResult;
	}


	public List<byte> GetSaveData()
	{
		List<byte> data = new List<byte>();

		List<byte> data2 = new List<byte>();

		// The enum is stored as its int value, so renumbering TALENT_USE changes what existing
		// saved data loads as.
		Utility.WriteByteFromInt(data2, (int)useTalentId);
		Utility.WriteByteFromInt(data2, targetUserId);
		Utility.WriteByteFromString(data2, targetUserName);
		Utility.WriteByteFromInt(data2, execParam);
		Utility.WriteByteFromInt(data2, execResult);

		// The byte count is written before the fields so a reader can bound its reads to this
		// block.
		Utility.WriteByteFromInt(data, data2.Count);
		data.AddRange(data2);

		return data;
	}


	public void LoadSaveData(List<byte> datas, ref int offset)
	{
		int dataSize = Utility.ReadByteToInt(datas, ref offset);
		int readOffset = offset;

		// The guards let a shorter block load its leading fields and keep the values from the
		// constructor for the later ones.
		if (offset - readOffset < dataSize)
		{
			useTalentId = (GameConst.TALENT_USE)Utility.ReadByteToInt(datas, ref offset);
		}

		if (offset - readOffset < dataSize)
		{
			targetUserId = Utility.ReadByteToInt(datas, ref offset);
		}

		if (offset - readOffset < dataSize)
		{
			targetUserName = Utility.ReadByteToString(datas, ref offset);
		}

		if (offset - readOffset < dataSize)
		{
			execParam = Utility.ReadByteToInt(datas, ref offset);
		}

		if (offset - readOffset < dataSize)
		{
			execResult = Utility.ReadByteToInt(datas, ref offset);
		}
	}
}
