/*
 * Keeps MasterFukidashiData records (text, sort value, texture name and scale) keyed by id in a
 * lazily created singleton and saves them to one binary file. AddData and LoadMaster fill the
 * dictionary and GetData reads it. SaveMaster writes a version int, a count and one
 * length-prefixed record per entry, and LoadMaster reads them back in the same order.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

//吹き出しマスターデータ (mfd.bin)
public class MasterFukidashi {
	/// <summary>
	/// One record; SaveData and LoadData must keep the same field order: id, text, sort, texName,
	/// scale.
	/// </summary>
	public class MasterFukidashiData {
		public MasterFukidashiData() {}
		public MasterFukidashiData(int fukidashiId,string text,int sort,string texName,int scale) {
			this.fukidashiId = fukidashiId;
			this.text = text;
			this.sort = sort;
			this.texName = texName;
			this.scale = scale;
		}
		public int fukidashiId { get; private set; }
		public string text { get; private set; }
		public int sort { get; private set; }
		public string texName { get; private set; }
		public int scale { get; private set; }
		/// <summary>
		/// Builds the fields in a scratch list so their byte count can be written ahead of them in
		/// datas.
		/// </summary>
		public void SaveData(List<byte> datas) {
			List<byte> saveList = new List<byte>();
			#region WRITE
			Utility.WriteByteFromInt(saveList,fukidashiId);
			Utility.WriteByteFromString(saveList,text);
			Utility.WriteByteFromInt(saveList,sort);
			Utility.WriteByteFromString(saveList,texName);
			Utility.WriteByteFromInt(saveList,scale);
			#endregion//WRITE
			Utility.WriteByteFromInt(datas,saveList.Count);
			datas.AddRange(saveList);
		}
		/// <summary>
		/// Reads the length prefix, then the fields in write order, advancing offset.
		/// </summary>
		public void LoadData(List<byte> datas,ref int offset) {
			int length = Utility.ReadByteToInt(datas,ref offset);
			int sOffset = offset;
			#region READ
			fukidashiId = Utility.ReadByteToInt(datas,ref offset);
			text = Utility.ReadByteToString(datas,ref offset);
			sort = Utility.ReadByteToInt(datas,ref offset);
			texName = Utility.ReadByteToString(datas,ref offset);
			scale = Utility.ReadByteToInt(datas,ref offset);
			#endregion//READ
			// Drops any bytes left inside the declared length, so offset lands on the next record
			// even when a record has extra trailing fields.
			while(offset-sOffset<length) {
				Utility.ReadByteToByte(datas,ref offset);
			}
		}
	};
	
	//-----------------
	private static MasterFukidashi _instance;
	private Dictionary<int,MasterFukidashiData> dataList;
	/// <summary>
	/// Creates the instance and its dictionary on first access.
	/// </summary>
	public static MasterFukidashi Instance {
		get {
			if(_instance==null) {
				_instance = new MasterFukidashi();
				_instance.dataList = new Dictionary<int,MasterFukidashiData>();
			}
			return _instance;
		}
	}
	
	/// <summary>
	/// Replaces an existing record with the same id instead of throwing on a duplicate key.
	/// </summary>
	public void AddData(int fukidashiId,string text,int sort,string texName,int scale) {
		if(dataList.ContainsKey(fukidashiId)) {
			dataList.Remove(fukidashiId);
		}
		dataList.Add(fukidashiId,new MasterFukidashiData(fukidashiId,text,sort,texName,scale));
	}
	/// <summary>
	/// An unknown id yields an empty record (id 0, null strings), never null.
	/// </summary>
	public MasterFukidashiData GetData(int fukidashiId) {
		if(dataList.ContainsKey(fukidashiId))
			return dataList[fukidashiId];
		return new MasterFukidashiData();
	}
	/// <summary>
	/// Live key view of the dictionary; it changes with later adds or clears.
	/// </summary>
	public Dictionary<int,MasterFukidashiData>.KeyCollection GetKeyList() {
		return dataList.Keys;
	}
	public void ClearData() {
		dataList.Clear();
	}
	
	/// <summary>
	/// Writes version 1, the count and every record, and replaces any existing file.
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

		string path = Utility.getSavePath("/mfd.bin");
		if(File.Exists(path)) {
			File.Delete(path);
		}
		File.WriteAllBytes(path, saveList.ToArray());
	}
	
	/// <summary>
	/// Appends to the current dictionary, which must not already hold a loaded id or Dictionary.Add
	/// throws. A missing file or a version other than 1 loads nothing and sets a version of 0
	/// through UserStatus.
	/// </summary>
	public void LoadMaster() {
		string path = Utility.getSavePath("/mfd.bin");
		if(!File.Exists(path)) {
			UserStatus.Instance.setMasterStampVersion(0);
			return;
		}
		int offset = 0;
		List<byte> datas = new List<byte>(File.ReadAllBytes(path));

		#region READ
		int version = Utility.ReadByteToInt(datas,ref offset);//バージョン情報
		if(version!=0x01) {
			UserStatus.Instance.setMasterStampVersion(0);
			return;
		}

		int listCount = Utility.ReadByteToInt(datas,ref offset);
		for(int i = 0;i<listCount;i++) {
			MasterFukidashiData data = new MasterFukidashiData();
			data.LoadData(datas,ref offset);
			dataList.Add(data.fukidashiId,data);
		}
		#endregion//READ
	}
	/// <summary>
	/// Removes the file and empties the in-memory records.
	/// </summary>
	public void DeleteMaster() {
		string path = Utility.getSavePath("/mfd.bin");
		if(File.Exists(path)) {
			File.Delete(path);
		}
		dataList.Clear();
	}
};
