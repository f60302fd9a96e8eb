/*
 * Holds explanation entries and their description texts in two dictionaries behind a lazily
 * created singleton, and saves both to one binary file and reads them back. Data arrives through
 * AddData/AddDesc or through LoadMaster. LoadMaster reads a version int, then an entry count with
 * length-prefixed entry records, then a description count with description records, which is the
 * order SaveMaster writes. Each entry splits its slash-separated search and relate strings into
 * lists when it is built or loaded. Lookups of unknown ids return an empty object rather than
 * null, and maxId tracks the largest entry id seen.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;

//解説マスターデータ (mex.bin)
public class MasterExplain {
	/// <summary>
	/// One explanation entry; descId is the key GetDesc uses to find its text, and searchList and
	/// relateList are derived from searchWord and relateWord by parseLists.
	/// </summary>
	public class MasterExplainData {
		public List<string> searchList = new List<string>();
		public List<int> relateList = new List<int>();

		public MasterExplainData() {}
		public MasterExplainData(int nameId,string name,int descId,string searchWord,string relateWord) {
			this.nameId = nameId;
			this.name = name;
			this.descId = descId;
			this.searchWord = searchWord;
			this.relateWord = relateWord;
			parseLists();
		}

		public int nameId { get; private set; }
		public string name { get; private set; }
		public int descId { get; private set; }
		public string searchWord { get; private set; }
		public string relateWord { get; private set; }
		/// <summary>
		/// Writes the fields into a scratch list first so their byte count can be written ahead of
		/// them; the record becomes a length int followed by nameId, name, descId, searchWord and
		/// relateWord.
		/// </summary>
		public void SaveData(List<byte> datas) {
			List<byte> saveList = new List<byte>();
			#region WRITE
			Utility.WriteByteFromInt(saveList,nameId);
			Utility.WriteByteFromString(saveList,name);
			Utility.WriteByteFromInt(saveList,descId);
			Utility.WriteByteFromString(saveList,searchWord);
			Utility.WriteByteFromString(saveList,relateWord);
			#endregion//WRITE
			Utility.WriteByteFromInt(datas,saveList.Count);
			datas.AddRange(saveList);
		}
		/// <summary>
		/// Reads one record in the same field order SaveData wrote it, advancing offset past the
		/// record.
		/// </summary>
		public void LoadData(List<byte> datas,ref int offset) {
			int length = Utility.ReadByteToInt(datas,ref offset);
			int sOffset = offset;
			#region READ
			nameId = Utility.ReadByteToInt(datas,ref offset);
			name = Utility.ReadByteToString(datas,ref offset);
			descId = Utility.ReadByteToInt(datas,ref offset);
			searchWord = Utility.ReadByteToString(datas,ref offset);
			relateWord = Utility.ReadByteToString(datas,ref offset);
			#endregion//READ
			// Drops any bytes still inside the declared length, so a record carrying extra
			// trailing fields still leaves offset at the start of the next record.
			while(offset-sOffset<length) {
				Utility.ReadByteToByte(datas,ref offset);
			}
			// Runs only after searchWord and relateWord have been read, since the lists are built
			// from them.
			parseLists();
		}

		/// <summary>
		/// Splits on '/' and keeps empty pieces, e.g. searchWord "a/b" gives ["a","b"] and
		/// relateWord "4/9" gives [4,9]; a value without '/' becomes one element. A relate piece
		/// that is empty (as after a trailing slash) or not an integer makes int.Parse throw. Null
		/// or empty strings add nothing.
		/// </summary>
		private void parseLists() {
			if(!string.IsNullOrEmpty(searchWord)) {
				if(searchWord.Contains("/")) {
					searchList.AddRange(searchWord.Split(new string[] { "/" },StringSplitOptions.None));//分割
				} else {
					searchList.Add(searchWord);
				}
			}
			if(!string.IsNullOrEmpty(relateWord)) {
				if(relateWord.Contains("/")) {
					var corrDatas = relateWord.Split(new string[] { "/" },StringSplitOptions.None);//分割
					relateList.AddRange(Array.ConvertAll(corrDatas,i => int.Parse(i)));
				} else {
					relateList.Add(int.Parse(relateWord));
				}
			}
		}
	};
	public class MasterExplainDesc {
		public MasterExplainDesc() {}
		public MasterExplainDesc(int descId,string text) {
			this.descId = descId;
			this.text = text;
		}
		public int descId { get; private set; }
		public string text { get; private set; }

		public void SaveData(List<byte> datas) {
			List<byte> saveList = new List<byte>();
			#region WRITE
			Utility.WriteByteFromInt(saveList,descId);
			Utility.WriteByteFromString(saveList,text);
			#endregion//WRITE
			Utility.WriteByteFromInt(datas,saveList.Count);
			datas.AddRange(saveList);
		}
		public void LoadData(List<byte> datas,ref int offset) {
			int length = Utility.ReadByteToInt(datas,ref offset);
			int sOffset = offset;
			#region READ
			descId = Utility.ReadByteToInt(datas,ref offset);
			text = Utility.ReadByteToString(datas,ref offset);
			#endregion//READ
			while(offset-sOffset<length) {
				Utility.ReadByteToByte(datas,ref offset);
			}
		}
	};


	//-----------------
	private static MasterExplain _instance;
	/// <summary>
	/// Entries keyed by nameId.
	/// </summary>
	private Dictionary<int,MasterExplainData> dataList;
	/// <summary>
	/// Descriptions keyed by descId.
	/// </summary>
	private Dictionary<int,MasterExplainDesc> descList;

	/// <summary>
	/// Creates the instance and both dictionaries on first access; every other member relies on
	/// them being non-null.
	/// </summary>
	public static MasterExplain Instance {
		get {
			if(_instance==null) {
				_instance = new MasterExplain();
				_instance.dataList = new Dictionary<int,MasterExplainData>();
				_instance.descList = new Dictionary<int,MasterExplainDesc>();
			}
			return _instance;
		}
	}
	
	/// <summary>
	/// Largest nameId added by AddData or LoadMaster; starts at 0 and is not lowered by ClearData
	/// or DeleteMaster, e.g. adding ids 5 then 2 leaves 5, and it stays 5 after clearing.
	/// </summary>
	public int maxId { get; private set; }

	/// <summary>
	/// Replaces an entry with the same nameId instead of letting Dictionary.Add throw on the
	/// duplicate key.
	/// </summary>
	public void AddData(int nameId,string name,int descId,string searchWord,string relateWord) {
		if(dataList.ContainsKey(nameId)) {
			dataList.Remove(nameId);
		}
		dataList.Add(nameId,new MasterExplainData(nameId,name,descId,searchWord,relateWord));

		maxId = Math.Max(nameId,maxId);
	}
	public void AddDesc(int descId,string text) {
		if(descList.ContainsKey(descId)) {
			descList.Remove(descId);
		}
		descList.Add(descId,new MasterExplainDesc(descId,text));
	}

	/// <summary>
	/// An unknown id yields a fresh entry with id 0, null strings and empty lists, never null.
	/// </summary>
	public MasterExplainData GetData(int nameId) {
		if(dataList.ContainsKey(nameId))
			return dataList[nameId];
		return new MasterExplainData();
	}

	public MasterExplainDesc GetDesc(int descId) {
		if(descList.ContainsKey(descId))
			return descList[descId];
		return new MasterExplainDesc();
	}

	public int CountData() {
		return dataList.Count;
	}

	public void ClearData() {
		dataList.Clear();
	}
	public void ClearDesc() {
		descList.Clear();
	}

	/// <summary>
	/// Returns the live key view, so it reflects later adds and clears and can't be enumerated
	/// while the dictionary is being changed.
	/// </summary>
	public Dictionary<int,MasterExplainData>.KeyCollection GetDataKeyList() {
		return dataList.Keys;
	}

	public Dictionary<int,MasterExplainDesc>.KeyCollection GetDescKeyList() {
		return descList.Keys;
	}

	/// <summary>
	/// Writes version 1, the entry count and records, then the description count and records, and
	/// replaces any existing file.
	/// </summary>
	public void SaveMaster() {
		List<byte> saveList = new List<byte>();
		#region WRITE
		Utility.WriteByteFromInt(saveList,0x01);//バージョン情報

		Utility.WriteByteFromInt(saveList,dataList.Count);
		foreach(var data in dataList.Values) {
			data.SaveData(saveList);
		}

		Utility.WriteByteFromInt(saveList,descList.Count);
		foreach(var data in descList.Values) {
			data.SaveData(saveList);
		}
		#endregion//WRITE

		string path = Utility.getSavePath("/mex.bin");
		if(File.Exists(path)) {
			File.Delete(path);
		}
		File.WriteAllBytes(path,saveList.ToArray());
	}

	/// <summary>
	/// Adds to the current dictionaries rather than replacing them, and Dictionary.Add throws on an
	/// id already present, so the dictionaries are expected to be empty. A missing file or a
	/// version other than 1 leaves the data unchanged and records version 0 through UserStatus.
	/// </summary>
	public void LoadMaster() {
		string path = Utility.getSavePath("/mex.bin");
		if(!File.Exists(path)) {
			UserStatus.Instance.setMasterExplainVersion(0);
			return;
		}
		int offset = 0;
		List<byte> datas = new List<byte>(File.ReadAllBytes(path));

		#region READ
		int version = Utility.ReadByteToInt(datas,ref offset);//バージョン情報
		if(version!=0x01) {
			UserStatus.Instance.setMasterExplainVersion(0);
			return;
		}

		int listCount = Utility.ReadByteToInt(datas,ref offset);
		for(int i = 0;i<listCount;i++) {
			MasterExplainData data = new MasterExplainData();
			data.LoadData(datas,ref offset);
			dataList.Add(data.nameId,data);
			maxId = Math.Max(data.nameId,maxId);
		}
		listCount = Utility.ReadByteToInt(datas,ref offset);
		for(int i = 0;i<listCount;i++) {
			MasterExplainDesc data = new MasterExplainDesc();
			data.LoadData(datas,ref offset);
			descList.Add(data.descId,data);
		}
		#endregion//READ
	}
	/// <summary>
	/// Removes the file and both in-memory dictionaries; maxId is kept.
	/// </summary>
	public void DeleteMaster() {
		string path = Utility.getSavePath("/mex.bin");
		if(File.Exists(path)) {
			File.Delete(path);
		}
		dataList.Clear();
		descList.Clear();
	}
};
