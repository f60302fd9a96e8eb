/*
 * Keeps player records keyed by id, plus a separate id list used to step forward and backward
 * through players in ascending id order with wrap-around. AddData and LoadMaster add to both the
 * dictionary and the list, and ClearData and DeleteMaster empty both. Saving and loading use a
 * version, count and length-prefixed records layout.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;


//プレイヤーマスターデータ
public class MasterPlayer {
	//プレイヤーデータ
	public class MasterPlayerData {
		public MasterPlayerData() {}
		/// <summary>
		/// playerEnable becomes true for any value above 0 and false for 0 or negatives.
		/// </summary>
		public MasterPlayerData(int playerId,string playerName,int playerImgIdx,int playerEnable) {
			this.playerId = playerId;
			this.playerName = playerName;
			this.playerImgIdx = playerImgIdx;
			this.playerEnable = playerEnable>0;
		}

		public int playerId { get; private set; }//プレイヤーID
		public string playerName { get; private set; }//プレイヤーの名前
		public string playerInfo { get; private set; }//プレイヤー説明
		public int playerImgIdx { get; private set; }//プレイヤー画像
		public bool playerEnable { get; private set; }

		/// <summary>
		/// Writes a length int, then id, name, image index and the enable flag from a scratch list.
		/// </summary>
		public void SaveData(List<byte> datas) {
			List<byte> saveList = new List<byte>();
			#region WRITE
			Utility.WriteByteFromInt(saveList,playerId);
			Utility.WriteByteFromString(saveList,playerName);
			Utility.WriteByteFromInt(saveList,playerImgIdx);
			Utility.WriteByteFromBool(saveList,playerEnable);
			#endregion//WRITE
			Utility.WriteByteFromInt(datas,saveList.Count);
			datas.AddRange(saveList);
		}
		/// <summary>
		/// Reads the fields in write order, then skips any bytes left inside the declared length so
		/// offset ends at the next record.
		/// </summary>
		public void LoadData(List<byte> datas,ref int offset) {
			int length = Utility.ReadByteToInt(datas,ref offset);
			int sOffset = offset;
			#region READ
			playerId = Utility.ReadByteToInt(datas,ref offset);
			playerName = Utility.ReadByteToString(datas,ref offset);
			playerImgIdx = Utility.ReadByteToInt(datas,ref offset);
			playerEnable = Utility.ReadByteToBool(datas,ref offset);
			#endregion//READ
			while(offset-sOffset<length) {
				Utility.ReadByteToByte(datas,ref offset);
			}
		}
	};
	//-------------------------
	private static MasterPlayer _instance;
	private Dictionary<int,MasterPlayerData> dataList;
	/// <summary>
	/// Ids in insertion order until SortIdList sorts them in place; the step methods depend on it.
	/// </summary>
	private List<int> idList;

	public static MasterPlayer Instance {
		get {
			if(_instance==null) {
				_instance = new MasterPlayer();
				_instance.dataList = new Dictionary<int,MasterPlayerData>();
				_instance.idList = new List<int>();
			}
			return _instance;
		}
	}

	/// <summary>
	/// Removes any earlier copy of the id before appending, so AddData keeps each id in the list
	/// once.
	/// </summary>
	public void AddData(int playerId,string playerName,int playerImgIdx,int playerEnable) {
		if(dataList.ContainsKey(playerId)) {
			dataList.Remove(playerId);
		}
		dataList.Add(playerId,new MasterPlayerData(playerId,playerName,playerImgIdx,playerEnable));
		if(idList.Contains(playerId))
			idList.Remove(playerId);
		idList.Add(playerId);
	}

	public MasterPlayerData GetData(int playerId) {
		if(dataList.ContainsKey(playerId))
			return dataList[playerId];
		return new MasterPlayerData();
	}
	public void ClearData() {
		dataList.Clear();
		idList.Clear();
	}

	/// <summary>
	/// A dir above 0 steps forward; 0 or below steps back.
	/// </summary>
	public int GetPlayerId(int playerId,int dir) {
		if(dir>0) {
			return NextPlayerId(playerId);
		} else {
			return PrevPlayerId(playerId);
		}
	}
	//キャラID取得（次のID。末尾なら先頭に戻る）
	public int NextPlayerId(int playerId) {
		// Sorts first, so ids [7,1,3] become [1,3,7]. Next(7) finds index 2, and next 3 wraps to
		// 0, returning 1. An id not in the list gives index -1 and returns the smallest id. At
		// least one id is needed, because indexing an empty list throws.
		SortIdList();
		int index = idList.IndexOf(playerId);
		int next = index+1;
		if(next>=idList.Count)
			next = 0;
		return idList[next];
	}
	//キャラID取得（1つ前のID。先頭なら末尾に戻る）
	public int PrevPlayerId(int playerId) {
		// With [1,3,7], Prev(1) finds index 0, and prev -1 wraps to 2, returning 7. An unknown id
		// gives -2, which also wraps to the largest id. An empty list throws.
		SortIdList();
		int index = idList.IndexOf(playerId);
		int prev = index-1;
		if(prev<0)
			prev = idList.Count-1;
		return idList[prev];
	}
	
	/// <summary>
	/// Ascending numeric order of ids.
	/// </summary>
	private void SortIdList() {
		idList.Sort();//シリアルID順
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

		string path = Utility.getSavePath("/mp.bin");
		if(File.Exists(path)) {
			File.Delete(path);
		}
		File.WriteAllBytes(path,saveList.ToArray());
	}
	
	/// <summary>
	/// Appends to both collections without clearing them, so a loaded id must not already be in the
	/// dictionary. The id list stays unsorted until a step method sorts it. A missing file or a
	/// version other than 1 records version 0 through UserStatus.
	/// </summary>
	public void LoadMaster() {
		string path = Utility.getSavePath("/mp.bin");
		if(!File.Exists(path)) {
			UserStatus.Instance.setMasterPlayerVersion(0);
			return;
		}
		int offset = 0;
		List<byte> datas = new List<byte>(File.ReadAllBytes(path));

		#region READ
		int version = Utility.ReadByteToInt(datas,ref offset);//バージョン情報
		if(version!=0x01) {
			UserStatus.Instance.setMasterPlayerVersion(0);
			return;
		}

		int listCount = Utility.ReadByteToInt(datas,ref offset);
		for(int i = 0;i<listCount;i++) {
			MasterPlayerData data = new MasterPlayerData();
			data.LoadData(datas,ref offset);
			dataList.Add(data.playerId,data);
			idList.Add(data.playerId);
		}
		#endregion//READ
	}
	/// <summary>
	/// Removes the file and empties both the dictionary and the id list.
	/// </summary>
	public void DeleteMaster() {
		string path = Utility.getSavePath("/mp.bin");
		if(File.Exists(path)) {
			File.Delete(path);
		}
		dataList.Clear();
		idList.Clear();
	}
};
