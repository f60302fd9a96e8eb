/*
 * Holds a process-wide table of character master records keyed by character id, filled by AddData
 * and persisted to a binary file. SaveMaster writes a version number, a record count and then each
 * record's length-prefixed bytes. LoadMaster reads the same layout back and appends into the
 * dictionary, so it expects the table to start empty. When the file is absent or its version is
 * not 3, LoadMaster stops and records a master version of 0 in UserStatus. Lookups for unknown ids
 * return a fresh, default-filled record rather than null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class MasterCharacter
{
	// MasterCharacterData.open の値 (GameConst.CHARAOPEN と同じ並び)
	public static class OPEN_FLAG
	{
		public const byte UNUSED = (byte)GameConst.CHARAOPEN.CLOSE;
		public const byte OPEN_NET = (byte)GameConst.CHARAOPEN.OPEN_NETWORK;
		public const byte OPEN_LOCAL = (byte)GameConst.CHARAOPEN.OPEN_LOCAL;
	}

	private static MasterCharacter _instance;

	private Dictionary<int, MasterCharacterData> dataList;

	public MasterCharacter()
	{
	}

	/// <summary>
	/// Creates the single instance on first access and allocates its dictionary at that point. An
	/// object built with new MasterCharacter() directly has a null dataList, so every member that
	/// touches it would throw.
	/// </summary>
	public static MasterCharacter Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new MasterCharacter();
				_instance.dataList = new Dictionary<int, MasterCharacterData>();
			}
			return _instance;
		}
	}

	/// <summary>
	/// Inserts or replaces the record for charaId, so a later call with the same id wins.
	/// isMustJoin is passed through as the packed int stored in mustJoin, not as a bool; isMustJoin
	/// and defaultJoinNum show how its nibbles are read.
	/// </summary>
	public void AddData(int charaId, string charaName, string charaInfo, string goalText, byte open, bool useDefault, bool subCharacter, int actCharaId, int groupId, int alivecountGroupId, int termWin, int termAddwin, int pointWin, int isMustJoin, int addNumJoin, int maxJoinType, int maxJoinCount, bool talnetFirstDay, byte sort, int asset, byte countVote, byte countYouko, byte talentId, byte seeOther, byte boardJinrow, byte resultVote, byte resulrWolf, byte resultFortune, byte resultPsychic, byte deadSteal)
	{
		if (dataList.ContainsKey(charaId))
		{
			dataList.Remove(charaId);
		}
		dataList.Add(charaId, new MasterCharacterData(charaId, charaName, charaInfo, goalText, open, useDefault, subCharacter, actCharaId, groupId, alivecountGroupId, termWin, termAddwin, pointWin, isMustJoin, addNumJoin, maxJoinType, maxJoinCount, talnetFirstDay, sort, asset, countVote, countYouko, talentId, seeOther, boardJinrow, resultVote, resulrWolf, resultFortune, resultPsychic, deadSteal));
	}

	/// <summary>
	/// Returns the stored record, or a new default record (charaId 0, strings null, flags false)
	/// that is not added to the table. Callers can read fields without a null check, but changes to
	/// that object do not persist.
	/// </summary>
	public MasterCharacterData GetData(int charaId)
	{
		if (dataList.ContainsKey(charaId))
		{
			return dataList[charaId];
		}
		return new MasterCharacterData();
	}

	public void ClearData()
	{
		dataList.Clear();
	}

	/// <summary>
	/// Returns the dictionary's live key view, which reflects later AddData or ClearData calls;
	/// changing the table while enumerating this view throws.
	/// </summary>
	public Dictionary<int, MasterCharacterData>.KeyCollection GetDataKeyList()
	{
		return dataList.Keys;
	}

	/// <summary>
	/// Record order follows dictionary enumeration. LoadMaster does not depend on that order
	/// because it keys each record by its own charaId.
	/// </summary>
	public void SaveMaster()
	{
		List<byte> list = new List<byte>();
		// Format version written as the header. LoadMaster accepts only this value, so the two
		// must change together whenever the record layout changes incompatibly.
		Utility.WriteByteFromInt(list, 3);
		Utility.WriteByteFromInt(list, dataList.Count);
		foreach (MasterCharacterData value in dataList.Values)
		{
			value.SaveData(list);
		}
		string savePath = Utility.getSavePath("/mc.bin");
		if (File.Exists(savePath))
		{
			File.Delete(savePath);
		}
		File.WriteAllBytes(savePath, list.ToArray());
	}

	public void LoadMaster()
	{
		string savePath = Utility.getSavePath("/mc.bin");
		if (!File.Exists(savePath))
		{
			UserStatus.Instance.setMasterCharacterVersion(0);
			return;
		}
		int offset = 0;
		List<byte> list = new List<byte>(File.ReadAllBytes(savePath));
		int version = Utility.ReadByteToInt(list, ref offset);
		if (version != 3)
		{
			UserStatus.Instance.setMasterCharacterVersion(0);
			return;
		}
		int listCount = Utility.ReadByteToInt(list, ref offset);
		for (int i = 0; i < listCount; i++)
		{
			MasterCharacterData masterCharacterData = new MasterCharacterData();
			masterCharacterData.LoadData(list, ref offset);
			// Dictionary.Add throws on a duplicate id, so this assumes the table holds none of the
			// ids being loaded, for example after ClearData or DeleteMaster.
			dataList.Add(masterCharacterData.charaId, masterCharacterData);
		}
	}

	/// <summary>
	/// Removes both the saved file and the in-memory records; the version kept in UserStatus is
	/// left untouched here.
	/// </summary>
	public void DeleteMaster()
	{
		string savePath = Utility.getSavePath("/mc.bin");
		if (File.Exists(savePath))
		{
			File.Delete(savePath);
		}
		dataList.Clear();
	}

	/// <summary>
	/// Counts records whose open value has the 2 bit set and whose useDefault is false. For
	/// example, open = 2 with useDefault false counts, while open = 2 with useDefault true, or open
	/// = 1, does not.
	/// </summary>
	public int countEnablePurchase()
	{
		int num = 0;
		foreach (MasterCharacterData value in dataList.Values)
		{
			if ((value.open & 2u) != 0 && !value.useDefault)
			{
				num++;
			}
		}
		return num;
	}

	/// <summary>
	/// One character's master fields. Setters are private, so values enter only through the full
	/// constructor or LoadData.
	/// </summary>
	public class MasterCharacterData
	{
		/// <summary>
		/// Packed join setting: the low four bits decide isMustJoin and bits 4 to 7 give
		/// defaultJoinNum.
		/// </summary>
		private int mustJoin;

		private byte _talentId;

		public byte open
		{
			get;
			private set;
		}

		public bool useDefault
		{
			get;
			private set;
		}

		public int charaId
		{
			get;
			private set;
		}

		public string charaName
		{
			get;
			private set;
		}

		public string charaNameShort
		{
			get;
			private set;
		}

		public string charaInfo
		{
			get;
			private set;
		}

		public string goalText
		{
			get;
			private set;
		}

		public int groupId
		{
			get;
			private set;
		}

		public int alivecountGroupId
		{
			get;
			private set;
		}

		public int termWin
		{
			get;
			private set;
		}

		public int termAddwin
		{
			get;
			private set;
		}

		public int pointWin
		{
			get;
			private set;
		}

		public int addNumJoin
		{
			get;
			private set;
		}

		public int maxJoinType
		{
			get;
			private set;
		}

		public int maxJoinCount
		{
			get;
			private set;
		}

		public string talentIcon
		{
			get;
			private set;
		}

		public bool talnetFirstDay
		{
			get;
			private set;
		}

		public byte sortOrder
		{
			get;
			private set;
		}

		public int asset
		{
			get;
			private set;
		}

		public byte countVote
		{
			get;
			private set;
		}

		public byte countYouko
		{
			get;
			private set;
		}

		/// <summary>
		/// Casts the stored byte to the enum without a range check, so an unknown byte yields an
		/// unnamed enum value rather than an error.
		/// </summary>
		public GameConst.TALENT_MASTER talentId
		{
			get
			{
				return (GameConst.TALENT_MASTER)_talentId;
			}
		}

		public byte seeOther
		{
			get;
			private set;
		}

		public byte boardJinrow
		{
			get;
			private set;
		}

		public byte resultVote
		{
			get;
			private set;
		}

		public byte resultWolf
		{
			get;
			private set;
		}

		public byte resultFortune
		{
			get;
			private set;
		}

		public byte resultPsychic
		{
			get;
			private set;
		}

		public byte deadSteal
		{
			get;
			private set;
		}

		public bool subCharacter
		{
			get;
			private set;
		}

		public int actCharaId
		{
			get;
			private set;
		}

		public bool isMustJoin
		{
			get
			{
				// Example: mustJoin = 0x31 has low nibble 1, so isMustJoin is true and minJoin is
				// 1; mustJoin = 0x30 or 0x32 gives false.
				return (mustJoin & 0xF) == 1;
			}
		}

		public int minJoin
		{
			get
			{
				return (!isMustJoin) ? 0 : 1;
			}
		}

		public int defaultJoinNum
		{
			get
			{
				// With mustJoin = 0x31, (0x31 & 0xF0) >> 4 = 3. Bits above the low byte are
				// ignored here and by isMustJoin.
				return (mustJoin & 0xF0) >> 4;
			}
		}

		public bool useLeast
		{
			get
			{
				// False for charaId 1 and for every sub character, true for all other records.
				return charaId != 1 && !subCharacter;
			}
		}

		public MasterCharacterData()
		{
		}

		public MasterCharacterData(int charaId, string charaName, string charaInfo, string goalText, byte open, bool useDefault, bool subCharacter, int actCharaId, int groupId, int alivecountGroupId, int termWin, int termAddwin, int pointWin, int isMustJoin, int addNumJoin, int maxJoinType, int maxJoinCount, bool talnetFirstDay, byte sortOrder, int asset, byte countVote, byte countYouko, byte talentId, byte seeOther, byte boardJinrow, byte resultVote, byte resultWolf, byte resultFortune, byte resultPsychic, byte deadSteal)
		{
			this.charaId = charaId;
			this.charaName = charaName;
			this.charaInfo = charaInfo;
			this.goalText = goalText;
			this.groupId = groupId;
			this.open = open;
			this.useDefault = useDefault;
			this.alivecountGroupId = alivecountGroupId;
			this.termWin = termWin;
			this.termAddwin = termAddwin;
			this.pointWin = pointWin;
			mustJoin = isMustJoin;
			this.addNumJoin = addNumJoin;
			this.maxJoinType = maxJoinType;
			this.maxJoinCount = maxJoinCount;
			this.talnetFirstDay = talnetFirstDay;
			this.sortOrder = sortOrder;
			this.asset = asset;
			this.countVote = countVote;
			this.countYouko = countYouko;
			_talentId = talentId;
			this.seeOther = seeOther;
			this.boardJinrow = boardJinrow;
			this.resultVote = resultVote;
			this.resultWolf = resultWolf;
			this.resultFortune = resultFortune;
			this.resultPsychic = resultPsychic;
			this.deadSteal = deadSteal;
			this.subCharacter = subCharacter;
			this.actCharaId = actCharaId;
		}

		/// <summary>
		/// Serializes the fields into a temporary list first, so that their byte length can be
		/// written ahead of them. That prefix lets LoadData skip unknown trailing bytes and
		/// tolerate shorter records. The field order here differs from the constructor order and
		/// must match LoadData exactly.
		/// </summary>
		public void SaveData(List<byte> datas)
		{
			List<byte> list = new List<byte>();
			Utility.WriteByteFromInt(list, charaId);
			Utility.WriteByteFromString(list, charaName);
			Utility.WriteByteFromString(list, charaInfo);
			Utility.WriteByteFromString(list, goalText);
			Utility.WriteByteFromInt(list, groupId);
			Utility.WriteByteFromInt(list, alivecountGroupId);
			Utility.WriteByteFromInt(list, termWin);
			Utility.WriteByteFromInt(list, termAddwin);
			Utility.WriteByteFromInt(list, pointWin);
			Utility.WriteByteFromInt(list, mustJoin);
			Utility.WriteByteFromInt(list, addNumJoin);
			Utility.WriteByteFromBool(list, talnetFirstDay);
			Utility.WriteByteFromByte(list, sortOrder);
			Utility.WriteByteFromInt(list, asset);
			Utility.WriteByteFromByte(list, countVote);
			Utility.WriteByteFromByte(list, countYouko);
			Utility.WriteByteFromByte(list, _talentId);
			Utility.WriteByteFromByte(list, seeOther);
			Utility.WriteByteFromByte(list, boardJinrow);
			Utility.WriteByteFromByte(list, resultWolf);
			Utility.WriteByteFromByte(list, resultFortune);
			Utility.WriteByteFromByte(list, resultPsychic);
			Utility.WriteByteFromBool(list, subCharacter);
			Utility.WriteByteFromByte(list, deadSteal);
			Utility.WriteByteFromByte(list, open);
			Utility.WriteByteFromByte(list, resultVote);
			Utility.WriteByteFromInt(list, actCharaId);
			// maxJoinType and maxJoinCount are written as single bytes, so only their low 8 bits
			// survive a save and load; for example, 300 comes back as 44.
			Utility.WriteByteFromByte(list, (byte)maxJoinType);
			Utility.WriteByteFromByte(list, (byte)maxJoinCount);
			Utility.WriteByteFromBool(list, useDefault);
			// The length prefix counts only this record's own bytes, not the prefix itself.
			Utility.WriteByteFromInt(datas, list.Count);
			datas.AddRange(list);
		}

		/// <summary>
		/// Reads one record starting at offset and uses its length prefix to leave offset just past
		/// the record.
		/// </summary>
		public void LoadData(List<byte> datas, ref int offset)
		{
			int length = Utility.ReadByteToInt(datas, ref offset);
			int sOffset = offset;
			charaId = Utility.ReadByteToInt(datas, ref offset);
			charaName = Utility.ReadByteToString(datas, ref offset);
			charaInfo = Utility.ReadByteToString(datas, ref offset);
			goalText = Utility.ReadByteToString(datas, ref offset);
			groupId = Utility.ReadByteToInt(datas, ref offset);
			alivecountGroupId = Utility.ReadByteToInt(datas, ref offset);
			termWin = Utility.ReadByteToInt(datas, ref offset);
			termAddwin = Utility.ReadByteToInt(datas, ref offset);
			pointWin = Utility.ReadByteToInt(datas, ref offset);
			mustJoin = Utility.ReadByteToInt(datas, ref offset);
			addNumJoin = Utility.ReadByteToInt(datas, ref offset);
			talnetFirstDay = Utility.ReadByteToBool(datas, ref offset);
			sortOrder = Utility.ReadByteToByte(datas, ref offset);
			asset = Utility.ReadByteToInt(datas, ref offset);
			countVote = Utility.ReadByteToByte(datas, ref offset);
			countYouko = Utility.ReadByteToByte(datas, ref offset);
			_talentId = Utility.ReadByteToByte(datas, ref offset);
			seeOther = Utility.ReadByteToByte(datas, ref offset);
			boardJinrow = Utility.ReadByteToByte(datas, ref offset);
			resultWolf = Utility.ReadByteToByte(datas, ref offset);
			resultFortune = Utility.ReadByteToByte(datas, ref offset);
			resultPsychic = Utility.ReadByteToByte(datas, ref offset);
			subCharacter = Utility.ReadByteToBool(datas, ref offset);
			deadSteal = Utility.ReadByteToByte(datas, ref offset);
			open = Utility.ReadByteToByte(datas, ref offset);
			resultVote = Utility.ReadByteToByte(datas, ref offset);
			actCharaId = Utility.ReadByteToInt(datas, ref offset);
			// The last three fields are read only while the record still has bytes left. A shorter
			// record that ends after actCharaId leaves maxJoinType and maxJoinCount at 0 and
			// useDefault at false.
			if (offset - sOffset < length)
			{
				maxJoinType = Utility.ReadByteToByte(datas, ref offset);
			}
			if (offset - sOffset < length)
			{
				maxJoinCount = Utility.ReadByteToByte(datas, ref offset);
			}
			if (offset - sOffset < length)
			{
				useDefault = Utility.ReadByteToBool(datas, ref offset);
			}
			// Skips any bytes beyond the fields known here, one at a time, so the next record
			// starts at the right place. If the known fields already reach or pass length, nothing
			// is skipped.
			while (offset - sOffset < length)
			{
				Utility.ReadByteToByte(datas, ref offset);
			}
		}
	}
}
