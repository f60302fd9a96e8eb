/*
 * Records one day's talent use by one user, holding up to two talent targets, and converts it to
 * and from a length-prefixed byte list. The full constructor fills the first target and leaves the
 * second as an empty NONE entry until AddTalent replaces it. UpdateExecResult matches on talent id
 * and target user to choose which slot to update. The saved form nests each TalentTarget's own
 * length-prefixed block inside this object's block.
 */
using UnityEngine;
using System.Collections.Generic;

public class TalentInfo
{
	public TalentInfo()
	{
		
	}

	public TalentInfo(int day, GameConst.TALENT_USE talentId, int targetUserId, string targetUserName, int execParam, int execUserId, string execUserName, int execResult)
	{
		this.day = day;
		this.execUserId = execUserId;
		this.execUserName = execUserName;
		useTalent1 = new TalentTarget(talentId, targetUserId, targetUserName, execParam, execResult);
		useTalent2 = new TalentTarget(GameConst.TALENT_USE.NONE, 0, string.Empty, 0, 0);
	}


	public int day { get; private set; }
	public int execUserId { get; private set; }
	public string execUserName { get; private set; }

	public TalentTarget useTalent1 { get; private set; }
	public TalentTarget useTalent2 { get; private set; }



	public void AddTalent(GameConst.TALENT_USE talentId, int targetUserId, string targetUserName, int execParam, int execResult)
	{
		useTalent2 = new TalentTarget(talentId, targetUserId, targetUserName, execParam, execResult);
	}


	public void SetFirstExecParam(int execParam)
	{
		useTalent1.UpdateParam(execParam);
	}


	public void UpdateExecResult(GameConst.TALENT_USE talentId, int targetUserId, int execResult)
	{
		// The first slot is checked first, so if both slots hold the same talent and target, only
		// the first is updated.
		if (useTalent1.useTalentId == talentId && useTalent1.targetUserId == targetUserId)
		{
			useTalent1.UpdateResult(execResult);
		}
		else if (useTalent2.useTalentId == talentId && useTalent2.targetUserId == targetUserId)
		{
			useTalent2.UpdateResult(execResult);
		}
	}

	public static TalentInfo Copy(TalentInfo org)
	{
		TalentInfo target = new TalentInfo(org.day, org.useTalent1.useTalentId, org.useTalent1.targetUserId, org.useTalent1.targetUserName, org.useTalent1.execParam, org.execUserId, org.execUserName, org.useTalent1.execResult);
		// useTalent2 is assigned by reference, so the copy and the original share that
		// TalentTarget, and a result update through either shows in both.
		target.useTalent2 = org.useTalent2;
		return target;
	}


	public List<byte> GetSaveData()
	{
		List<byte> data = new List<byte>();

		List<byte> data2 = new List<byte>();

		// day is cast to byte, so only values 0 to 255 round-trip; for example, 300 is written as
		// 44.
		Utility.WriteByteFromByte(data2, (byte)day);
		Utility.WriteByteFromInt(data2, execUserId);
		Utility.WriteByteFromString(data2, execUserName);
		data2.AddRange(useTalent1.GetSaveData());
		data2.AddRange(useTalent2.GetSaveData());

		// The block is prefixed with its byte count so LoadSaveData can tell how many bytes belong
		// to this record.
		Utility.WriteByteFromInt(data, data2.Count);
		data.AddRange(data2);
		return data;
	}


	public void LoadSaveData(List<byte> datas, ref int offset)
	{
		// Both slots are reset first, so a block that ends early leaves the unread slots as empty
		// NONE entries instead of earlier values.
		useTalent1 = new TalentTarget(GameConst.TALENT_USE.NONE, 0, string.Empty, 0, 0);
		useTalent2 = new TalentTarget(GameConst.TALENT_USE.NONE, 0, string.Empty, 0, 0);

		int dataSize = Utility.ReadByteToInt(datas, ref offset);
		int readOffset = offset;

		// Each field is read only while the bytes consumed since the prefix are fewer than
		// dataSize, so a shorter block loads its leading fields and leaves day, execUserId and
		// execUserName unread at their prior values.
		if (offset - readOffset < dataSize)
		{
			day = Utility.ReadByteToByte(datas, ref offset);
		}

		if (offset - readOffset < dataSize)
		{
			execUserId = Utility.ReadByteToInt(datas, ref offset);
		}

		if (offset - readOffset < dataSize)
		{
			execUserName = Utility.ReadByteToString(datas, ref offset);
		}

		if (offset - readOffset < dataSize)
		{
			useTalent1.LoadSaveData(datas, ref offset);
		}

		if (offset - readOffset < dataSize)
		{
			useTalent2.LoadSaveData(datas, ref offset);
		}
	}
}
