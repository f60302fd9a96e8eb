/*
 * Keeps a process-wide table of named settings, each holding a type code, a string value and an
 * int value, and persists it to its own binary file. The save layout is a version header of 2, a
 * record count, then each record prefixed by its byte length. LoadMaster adds records into the
 * existing dictionary. On a missing file or another version, LoadMaster records a master version
 * of 0 in UserStatus instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class MasterDefine
{
	/// <summary>
	/// Type codes for MasterDefineData.valueType. GetIntValue and GetStrValue return valueInt or
	/// valueStr without checking this code.
	/// </summary>
	public const int DEFINE_NUMBER = 1;

	public const int DEFINE_STRING = 2;

	/// <summary>
	/// Keys used with GetIntValue and GetStrValue.
	/// </summary>
	public const string KEY_VERSION = "VERSION";

	public const string KEY_COMMENT_LIMIT_LENGTH = "c_lmtlen";

	public const string KEY_COMMENT_SEND_INTERVAL = "c_s_i";

	public const string KEY_COMMENT_GET_INTERVAL = "c_g_i";

	public const string KEY_LIMITTIME_EVENING = "t_lmttm_tw";

	public const string KEY_LIMITTIME_NIGHT = "t_lmttm_nt";

	public const string KEY_TICKET_HEALTYPE = "tc_healtype";

	public const string KEY_TICKET_INIT = "tc_ini";

	public const string KEY_TICKET_MAX = "tc_lmt_has";

	public const string KEY_TICKET_USE = "tc_use";

	public const string KEY_AD_GIFTCOUNT = "ad_cnt_tc";

	public const string KEY_AD_LIMITCOUNT = "ad_lmt_tc";

	public const string KEY_AD_INTERVAL = "ad_interval";

	public const string KEY_TERM_UNABLE_CREATEROOM = "tm_unb_cr";

	public const string KEY_QESTIONNAIRY_NUM_OPEN = "pn_qua_op";

	public const string KEY_QUESTIONNAIRY_TICKET_AWARD = "tc_qua_awd";

	public const string KEY_REVIEW_TICKET_AWARD = "tc_rev_awd";

	public const string KEY_REVIEW_HOUR_REOPEN = "hr_rev_rop";

	public const string KEY_REVIEW_TYPE_IOS = "tp_review";

	public const string KEY_OPEN_PURCHASE_ANDROID = "shp_opn_and";

	public const string KEY_OPEN_PURCHASE_IOS = "shp_opn_ios";

	public const string KEY_OPEN_NETWORK_ANDROID = "ntw_opn_and";

	public const string KEY_OPEN_NETWORK_IOS = "ntw_opn_ios";

	private static MasterDefine _instance;

	private Dictionary<string, MasterDefineData> dataList;

	public static MasterDefine Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new MasterDefine();
				_instance.dataList = new Dictionary<string, MasterDefineData>();
			}
			return _instance;
		}
	}

	/// <summary>
	/// Replaces any existing entry with the same key.
	/// </summary>
	public void AddData(string key, int valueType, string valueStr, int valueInt)
	{
		if (dataList.ContainsKey(key))
		{
			dataList.Remove(key);
		}
		dataList.Add(key, new MasterDefineData(key, valueType, valueStr, valueInt));
	}

	public MasterDefineData GetData(string key)
	{
		if (dataList.ContainsKey(key))
		{
			return dataList[key];
		}
		return new MasterDefineData();
	}

	/// <summary>
	/// Returns 0 for an unknown key, because GetData then supplies a default record.
	/// </summary>
	public int GetIntValue(string key)
	{
		return GetData(key).valueInt;
	}

	/// <summary>
	/// Returns null for an unknown key, since the default record never sets valueStr.
	/// </summary>
	public string GetStrValue(string key)
	{
		return GetData(key).valueStr;
	}

	public void SaveMaster()
	{
		Debug.Log("MasterDefine SaveMaster");
		List<byte> list = new List<byte>();
		Utility.WriteByteFromInt(list, 2);
		Utility.WriteByteFromInt(list, dataList.Count);
		foreach (MasterDefineData value in dataList.Values)
		{
			value.SaveData(list);
		}
		string savePath = Utility.getSavePath("/md.bin");
		if (File.Exists(savePath))
		{
			File.Delete(savePath);
		}
		File.WriteAllBytes(savePath, list.ToArray());
	}

	public void LoadMaster()
	{
		string savePath = Utility.getSavePath("/md.bin");
		if (!File.Exists(savePath))
		{
			UserStatus.Instance.setMasterDefineVersion(0);
			return;
		}
		int offset = 0;
		List<byte> list = new List<byte>(File.ReadAllBytes(savePath));
		int version = Utility.ReadByteToInt(list, ref offset);
		if (version != 2)
		{
			UserStatus.Instance.setMasterDefineVersion(0);
			return;
		}
		int listCount = Utility.ReadByteToInt(list, ref offset);
		for (int i = 0; i < listCount; i++)
		{
			MasterDefineData masterDefineData = new MasterDefineData();
			masterDefineData.LoadData(list, ref offset);
			// Dictionary.Add throws if the key is already present, so this expects an empty table,
			// such as after DeleteMaster.
			dataList.Add(masterDefineData.key, masterDefineData);
		}
	}

	public void DeleteMaster()
	{
		string savePath = Utility.getSavePath("/md.bin");
		if (File.Exists(savePath))
		{
			File.Delete(savePath);
		}
		dataList.Clear();
	}

	public class MasterDefineData
	{
		public string key
		{
			get;
			private set;
		}

		public int valueType
		{
			get;
			private set;
		}

		public string valueStr
		{
			get;
			private set;
		}

		public int valueInt
		{
			get;
			private set;
		}

		public MasterDefineData()
		{
		}

		public MasterDefineData(string key, int valueType, string valueStr, int valueInt)
		{
			this.key = key;
			this.valueType = valueType;
			this.valueStr = valueStr;
			this.valueInt = valueInt;
		}

		/// <summary>
		/// Writes the record's byte length before its fields, so LoadData can step over fields it
		/// does not know.
		/// </summary>
		public void SaveData(List<byte> datas)
		{
			List<byte> list = new List<byte>();
			Utility.WriteByteFromString(list, key);
			Utility.WriteByteFromInt(list, valueType);
			Utility.WriteByteFromString(list, valueStr);
			Utility.WriteByteFromInt(list, valueInt);
			Utility.WriteByteFromInt(datas, list.Count);
			datas.AddRange(list);
		}

		/// <summary>
		/// Reads the key, the type and both values, then skips any remaining bytes of the record,
		/// so trailing fields added later do not misalign the next record.
		/// </summary>
		public void LoadData(List<byte> datas, ref int offset)
		{
			int length = Utility.ReadByteToInt(datas, ref offset);
			int sOffset = offset;
			key = Utility.ReadByteToString(datas, ref offset);
			valueType = Utility.ReadByteToInt(datas, ref offset);
			valueStr = Utility.ReadByteToString(datas, ref offset);
			valueInt = Utility.ReadByteToInt(datas, ref offset);
			while (offset - sOffset < length)
			{
				Utility.ReadByteToByte(datas, ref offset);
			}
		}
	}
}
