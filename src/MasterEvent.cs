/*
 * Holds a process-wide table of timed events keyed by event id and answers whether an event of a
 * given type is currently running for a game mode. getEvent scans the records and filters them by
 * os value, event type and the mode bit mask in param1. It returns the first record whose start
 * and end dates enclose the present, according to Utility.inTerm. InEvent and getEndDate build on
 * getEvent and treat an eventId of 0 as no event. Persistence uses version 1 and a length-prefixed
 * record layout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class MasterEvent
{
	public enum EVENT
	{
		FREEPLAY = 1,
		FREEROLE
	}

	/// <summary>
	/// Bit flags tested against MasterEventData.param1. NETWORK is WORLD, FRIEND and KEYWORD
	/// together (1 | 2 | 4 = 7), and ALL adds LOCAL (15).
	/// </summary>
	public enum PARAM
	{
		WORLD = 1,
		FRIEND,
		KEYWORD = 4,
		LOCAL = 8,
		NETWORK = 0x7,
		ALL = 0xF
	}

	private static MasterEvent _instance;

	private Dictionary<int, MasterEventData> dataList;

	public static MasterEvent Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new MasterEvent();
				_instance.dataList = new Dictionary<int, MasterEventData>();
			}
			return _instance;
		}
	}

	public void AddData(int eventId, int eventType, string startDate, string endDate, int os, int param1, int param2, int param3, int param4, int param5, string title, string body)
	{
		if (dataList.ContainsKey(eventId))
		{
			dataList.Remove(eventId);
		}
		dataList.Add(eventId, new MasterEventData(eventId, eventType, startDate, endDate, os, param1, param2, param3, param4, param5, title, body));
	}

	/// <summary>
	/// The argument is used as the event id key despite its name. Unknown ids yield a new record
	/// with eventId 0.
	/// </summary>
	public MasterEventData GetData(int charaId)
	{
		if (dataList.ContainsKey(charaId))
		{
			return dataList[charaId];
		}
		return new MasterEventData();
	}

	public void ClearData()
	{
		dataList.Clear();
	}

	public Dictionary<int, MasterEventData>.KeyCollection GetDataKeyList()
	{
		return dataList.Keys;
	}

	/// <summary>
	/// True only when getEvent finds a match, which relies on stored event ids being greater than
	/// 0.
	/// </summary>
	public bool InEvent(EVENT eventType, GameConst.GAMEMODE targetGameMode)
	{
		return getEvent(eventType, targetGameMode).eventId > 0;
	}

	private bool containParam(MasterEventData eventData, PARAM targetParam)
	{
		// True if any bit is shared, not all. For example, param1 = 2 tested with NETWORK gives 2
		// & 7 = 2, a match, while param1 = 8 gives 0 and fails.
		return (eventData.param1 & (int)targetParam) > 0;
	}

	public string getEndDate(EVENT eventType, GameConst.GAMEMODE targetGameMode)
	{
		MasterEventData masterEventData = getEvent(eventType, targetGameMode);
		// Returns string.Empty instead of null when no event matches.
		return (masterEventData.eventId > 0) ? masterEventData.endDate : string.Empty;
	}

	private MasterEventData getEvent(EVENT eventType, GameConst.GAMEMODE targetGameMode)
	{
		// Returns the first match in dictionary enumeration order. When several events of one type
		// overlap in time, nothing in this code decides which one wins.
		foreach (MasterEventData value in dataList.Values)
		{
			// Only records whose os is 0 or 1 are considered, and only if their type equals the
			// requested one.
			if ((value.os != 0 && value.os != 1) || value.eventType != (int)eventType)
			{
				continue;
			}
			// A param1 of 0, or a target mode whose value is not positive, skips the mode filter,
			// so such an event matches every mode. Modes not named in the checks below also pass
			// unfiltered.
			if (value.param1 > 0 && (int)targetGameMode > 0)
			{
				if (targetGameMode == GameConst.GAMEMODE.WORLD && !containParam(value, PARAM.WORLD))
				{
					continue;
				}
				if (targetGameMode == GameConst.GAMEMODE.FRIEND_LIST && !containParam(value, PARAM.FRIEND))
				{
					continue;
				}
				if (targetGameMode == GameConst.GAMEMODE.FRIEND_KEYWORD && !containParam(value, PARAM.KEYWORD))
				{
					continue;
				}
				if (targetGameMode == GameConst.GAMEMODE.LOCAL && !containParam(value, PARAM.LOCAL))
				{
					continue;
				}
				// With ALL as the target, any record whose param1 has one of the low four bits set
				// passes.
				if (targetGameMode == GameConst.GAMEMODE.ALL && !containParam(value, PARAM.ALL))
				{
					continue;
				}
				if (targetGameMode == GameConst.GAMEMODE.NETWORK && !containParam(value, PARAM.NETWORK))
				{
					continue;
				}
			}
			// Mode filtering comes before the date test, so an event that is in term but excluded
			// for this mode is never returned.
			if (Utility.inTerm(value.startDate, value.endDate))
			{
				return value;
			}
		}
		// No match: an empty record whose eventId of 0 is what InEvent and getEndDate test.
		return new MasterEventData();
	}

	public void SaveMaster()
	{
		List<byte> list = new List<byte>();
		Utility.WriteByteFromInt(list, 1);
		Utility.WriteByteFromInt(list, dataList.Count);
		foreach (MasterEventData value in dataList.Values)
		{
			value.SaveData(list);
		}
		string savePath = Utility.getSavePath("/mev.bin");
		if (File.Exists(savePath))
		{
			File.Delete(savePath);
		}
		File.WriteAllBytes(savePath, list.ToArray());
	}

	public void LoadMaster()
	{
		string savePath = Utility.getSavePath("/mev.bin");
		if (!File.Exists(savePath))
		{
			UserStatus.Instance.setMasterEventVersion(0);
			return;
		}
		int offset = 0;
		List<byte> list = new List<byte>(File.ReadAllBytes(savePath));
		int version = Utility.ReadByteToInt(list, ref offset);
		if (version != 1)
		{
			UserStatus.Instance.setMasterEventVersion(0);
			return;
		}
		int listCount = Utility.ReadByteToInt(list, ref offset);
		for (int i = 0; i < listCount; i++)
		{
			MasterEventData masterEventData = new MasterEventData();
			masterEventData.LoadData(list, ref offset);
			// Dictionary.Add throws on an id that is already present, so loading expects an empty
			// table.
			dataList.Add(masterEventData.eventId, masterEventData);
		}
	}

	public void DeleteMaster()
	{
		string savePath = Utility.getSavePath("/mev.bin");
		if (File.Exists(savePath))
		{
			File.Delete(savePath);
		}
		dataList.Clear();
	}

	public class MasterEventData
	{
		public int eventId
		{
			get;
			private set;
		}

		public int eventType
		{
			get;
			private set;
		}

		public string startDate
		{
			get;
			private set;
		}

		public string endDate
		{
			get;
			private set;
		}

		public int os
		{
			get;
			private set;
		}

		public int param1
		{
			get;
			private set;
		}

		public int param2
		{
			get;
			private set;
		}

		public int param3
		{
			get;
			private set;
		}

		public int param4
		{
			get;
			private set;
		}

		public int param5
		{
			get;
			private set;
		}

		public string title
		{
			get;
			private set;
		}

		public string body
		{
			get;
			private set;
		}

		/// <summary>
		/// The explicit eventId of 0 marks this record as "no event" for InEvent and getEndDate.
		/// </summary>
		public MasterEventData()
		{
			eventId = 0;
		}

		public MasterEventData(int eventId, int eventType, string startDate, string endDate, int os, int param1, int param2, int param3, int param4, int param5, string title, string body)
		{
			this.eventId = eventId;
			this.eventType = eventType;
			this.startDate = startDate;
			this.endDate = endDate;
			this.os = os;
			this.param1 = param1;
			this.param2 = param2;
			this.param3 = param3;
			this.param4 = param4;
			this.param5 = param5;
			this.title = title;
			this.body = body;
		}

		/// <summary>
		/// Writes the record's byte length before its fields. The field order must match LoadData
		/// exactly.
		/// </summary>
		public void SaveData(List<byte> datas)
		{
			List<byte> list = new List<byte>();
			Utility.WriteByteFromInt(list, eventId);
			Utility.WriteByteFromInt(list, eventType);
			Utility.WriteByteFromString(list, startDate);
			Utility.WriteByteFromString(list, endDate);
			Utility.WriteByteFromInt(list, os);
			Utility.WriteByteFromInt(list, param1);
			Utility.WriteByteFromInt(list, param2);
			Utility.WriteByteFromInt(list, param3);
			Utility.WriteByteFromInt(list, param4);
			Utility.WriteByteFromInt(list, param5);
			Utility.WriteByteFromString(list, title);
			Utility.WriteByteFromString(list, body);
			Utility.WriteByteFromInt(datas, list.Count);
			datas.AddRange(list);
		}

		/// <summary>
		/// Reads one record and skips any unread bytes counted by its length prefix, leaving offset
		/// at the start of the next record.
		/// </summary>
		public void LoadData(List<byte> datas, ref int offset)
		{
			int length = Utility.ReadByteToInt(datas, ref offset);
			int sOffset = offset;
			eventId = Utility.ReadByteToInt(datas, ref offset);
			eventType = Utility.ReadByteToInt(datas, ref offset);
			startDate = Utility.ReadByteToString(datas, ref offset);
			endDate = Utility.ReadByteToString(datas, ref offset);
			os = Utility.ReadByteToInt(datas, ref offset);
			param1 = Utility.ReadByteToInt(datas, ref offset);
			param2 = Utility.ReadByteToInt(datas, ref offset);
			param3 = Utility.ReadByteToInt(datas, ref offset);
			param4 = Utility.ReadByteToInt(datas, ref offset);
			param5 = Utility.ReadByteToInt(datas, ref offset);
			title = Utility.ReadByteToString(datas, ref offset);
			body = Utility.ReadByteToString(datas, ref offset);
			while (offset - sOffset < length)
			{
				Utility.ReadByteToByte(datas, ref offset);
			}
		}
	}
}
