/*
 * Stores NG words, each with a bit field, and works out which words apply to a level by testing
 * those bits against a mask from GameConst.NGWORD_BIT. Words come from AddData or from LoadMaster,
 * which reads the version, count and records layout that SaveMaster writes.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

//NGワードマスターデータ (mng.bin)
public class MasterNgword {
	/// <summary>
	/// One word with its id and status bits; fields are saved and loaded in the order id, word,
	/// statusBit.
	/// </summary>
	public class MasterNgwordData {
		public MasterNgwordData() {}
		public MasterNgwordData(int wordId,string word,int statusBit) {
			this.wordId = wordId;
			this.word = word;
			this.statusBit = statusBit;
		}
		public int wordId { get; private set; }
		public string word { get; private set; }
		public int statusBit { get; private set; }

		/// <summary>
		/// Writes a length int, then the fields collected in a scratch list.
		/// </summary>
		public void SaveData(List<byte> datas) {
			List<byte> saveList = new List<byte>();
			#region WRITE
			Utility.WriteByteFromInt(saveList,wordId);
			Utility.WriteByteFromString(saveList,word);
			Utility.WriteByteFromInt(saveList,statusBit);
			#endregion//WRITE
			Utility.WriteByteFromInt(datas,saveList.Count);
			datas.AddRange(saveList);
		}
		/// <summary>
		/// Reads one record and skips any bytes left inside its declared length so offset ends at
		/// the next record.
		/// </summary>
		public void LoadData(List<byte> datas,ref int offset) {
			int length = Utility.ReadByteToInt(datas,ref offset);
			int sOffset = offset;
			#region READ
			wordId = Utility.ReadByteToInt(datas,ref offset);
			word = Utility.ReadByteToString(datas,ref offset);
			statusBit = Utility.ReadByteToInt(datas,ref offset);
			#endregion//READ
			while(offset-sOffset<length) {
				Utility.ReadByteToByte(datas,ref offset);
			}
		}
	};
	//-----------------
	private static MasterNgword _instance;
	private Dictionary<int,MasterNgwordData> dataList;

	public static MasterNgword Instance {
		get {
			if(_instance==null) {
				_instance = new MasterNgword();
				_instance.dataList = new Dictionary<int,MasterNgwordData>();
			}
			return _instance;
		}
	}

	/// <summary>
	/// Replaces a word with the same id instead of throwing on a duplicate key.
	/// </summary>
	public void AddData(int wordId,string word,int statusBit) {
		if(dataList.ContainsKey(wordId)) {
			dataList.Remove(wordId);
		}
		dataList.Add(wordId,new MasterNgwordData(wordId,word,statusBit));
	}

	/// <summary>
	/// Uses the enum's int value as the index into NGWORD_BIT.
	/// </summary>
	public List<string> GetData(GameConst.NGWORD_TYPE level) {
		return GetData((int)level);
	}
	/// <summary>
	/// Collects every word whose statusBit shares at least one bit with the level's mask: with mask
	/// 4, a word with statusBit 5 is kept and one with statusBit 2 is skipped. level must be a
	/// valid index into NGWORD_BIT. The order follows dictionary enumeration.
	/// </summary>
	public List<string> GetData(int level) {
		List<string> list = new List<string>();
		int value = GameConst.NGWORD_BIT[level];
		foreach(var data in dataList.Values) {
			if((data.statusBit&value)==0) {
				continue;
			}
			list.Add(data.word);
		}
		return list;
	}

	public void ClearData() {
		dataList.Clear();
	}

	/// <summary>
	/// Writes version 1, the count and every record, replacing any existing file.
	/// </summary>
	public void SaveMaster() {
		List<byte> saveList = new List<byte>();
		#region WRITE
		Utility.WriteByteFromInt(saveList,0x01);//バージョン情報

		Utility.WriteByteFromInt(saveList,dataList.Count);
		foreach(var data in dataList.Values) {
			data.SaveData(saveList);
		}
		#endregion//WRITE

		string path = Utility.getSavePath("/mng.bin");
		if(File.Exists(path)) {
			File.Delete(path);
		}
		File.WriteAllBytes(path,saveList.ToArray());
	}

	/// <summary>
	/// Appends to the dictionary, which must not already contain a loaded id. A missing file or a
	/// version other than 1 loads nothing and records version 0 through UserStatus.
	/// </summary>
	public void LoadMaster() {
		string path = Utility.getSavePath("/mng.bin");
		if(!File.Exists(path)) {
			UserStatus.Instance.setMasterNgwordVersion(0);
			return;
		}
		int offset = 0;
		List<byte> datas = new List<byte>(File.ReadAllBytes(path));

		#region READ
		int version = Utility.ReadByteToInt(datas,ref offset);//バージョン情報
		if(version!=0x01) {
			UserStatus.Instance.setMasterNgwordVersion(0);
			return;
		}

		int listCount = Utility.ReadByteToInt(datas,ref offset);
		for(int i = 0;i<listCount;i++) {
			MasterNgwordData data = new MasterNgwordData();
			data.LoadData(datas,ref offset);
			dataList.Add(data.wordId,data);
		}
		#endregion//READ
	}
	/// <summary>
	/// Removes the file and empties the in-memory words.
	/// </summary>
	public void DeleteMaster() {
		string path = Utility.getSavePath("/mng.bin");
		if(File.Exists(path)) {
			File.Delete(path);
		}
		dataList.Clear();
	}
};
