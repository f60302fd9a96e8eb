/*
 * Keeps the player's friend data in one shared instance: a friend map keyed by user id, the latest
 * search result, a list of user ids awaiting a friend check, and a map of recent opponents. The
 * friend map is filled from server values and read through status filters. The check list is
 * written to a comma-separated file on every change and is read back only by LoadExecCheckList.
 * The recent-opponent map goes to a versioned byte file only through SaveRecentBattle and
 * LoadRecentBattle, and UpdateRecentBattleDataStatus copies statuses onto it from the friend map.
 */
using UnityEngine;
using System.Collections.Generic;

// 友達リスト
public class Friend
{
	private static Friend _instance = null;
	/// <summary>
	/// Created on first access, which also creates the three collections; every other member
	/// assumes they are non-null, so the class is only usable through Instance.
	/// </summary>
	public static Friend Instance {
		get {
			if (_instance == null)
			{
				_instance = new Friend();
				_instance.friendList = new Dictionary<int, FriendData>();
				_instance.execCheckList = new List<int>();
				_instance.recentBattleList = new Dictionary<int, FriendData>();
			}
			return _instance;
		}
	}
	
	/// <summary>
	/// Friend entries keyed by user id; each id appears at most once because AddFriend replaces an
	/// old entry.
	/// </summary>
	private Dictionary<int, FriendData> friendList = null;

	/// <summary>
	/// User ids in insertion order without duplicates, mirrored to the save file by
	/// SaveExecCheckList whenever Add or Del changes it.
	/// </summary>
	private List<int> execCheckList = null;

	/// <summary>
	/// Holds only the latest SearchFriend result, overwritten on each call; it is never added to
	/// the friend map.
	/// </summary>
	public FriendData searchResult { get; private set; }



	/// <summary>
	/// 友達情報追加
	/// </summary>
	public void AddFriend(int userId, string userName, string deviceName, string friendCode, int friendStatus, int blockStatus, int nameStatus, int iconStatus, int totalWinCount, int totalLoseCount,int scoreWorld, int scoreKeyword, int scoreFriend)
	{
		// The replacement is a new FriendData, so a replaced friend loses its isGameSelect flag
		// and its bound scroll object.
		if (friendList.ContainsKey(userId))
		{
			friendList.Remove(userId);
		}
		
		friendList.Add(userId, new FriendData(userId, userName, deviceName, friendCode, friendStatus, blockStatus, nameStatus, iconStatus, totalWinCount, totalLoseCount, scoreWorld, scoreKeyword, scoreFriend));
	}

	/// <summary>
	/// 友達情報削除
	/// </summary>
	public void DelFriend(int userId)
	{
		if (friendList.ContainsKey(userId))
		{
			friendList.Remove(userId);
		}
	}

	/// <summary>
	/// サーチ結果追加
	/// </summary>
	public void SearchFriend(int userId, string userName, string deviceName, string friendCode, int friendStatus, int blockStatus, int nameStatus, int iconStatus, int totalWinCount, int totalLoseCount,int scoreWorld, int scoreKeyword, int scoreFriend)
	{
		searchResult = new FriendData(userId, userName, deviceName, friendCode, friendStatus, blockStatus, nameStatus, iconStatus, totalWinCount, totalLoseCount, scoreWorld, scoreKeyword, scoreFriend);
	}

	/// <summary>
	/// 友達情報取得
	/// </summary>
	public FriendData GetFriend(int userId)
	{
		if (friendList.ContainsKey(userId))
		{
			return friendList[userId];
		}
		// A missing user yields a fresh FriendData with userId 0 rather than null;
		// CheckFriendExecCheckList relies on that 0 to spot users no longer in the map.
		return new FriendData();
	}

	/// <summary>
	/// 友達リスト数取得
	/// </summary>
	public int GetFriendListCount()
	{
		return friendList.Count;
	}

	/// <summary>
	/// 友達成立数取得
	/// </summary>
	public int GetFriendCount()
	{
		int cnt = 0;
		// Counts only entries in REACH status, whereas GetFriendListCount counts every entry,
		// including pending or blocked ones.
		foreach(int userId in friendList.Keys)
		{
			if (friendList[userId].friendStatus == GameConst.FRIEND_STATUS.REACH)
			{
				cnt++;
			}
		}
		return cnt;
	}

	/// <summary>
	/// 友達リスト取得
	/// </summary>
	public Dictionary<int, FriendData>.KeyCollection GetFriendUserIdList()
	{
		// Returns the live key view, not a copy: it reflects later changes, and changing the map
		// while a caller enumerates it throws InvalidOperationException.
		return friendList.Keys;
	}

	/// <summary>
	/// ブロックリスト取得
	/// </summary>
	public List<int> GetBlockList()
	{
		List<int> blockList = new List<int>();
		foreach(int userId in friendList.Keys)
		{
			// Both BLOCKING and EACH count as blocked; entries with any other block status are
			// left out.
			if (friendList[userId].blockStatus == GameConst.BLOCK_STATUS.BLOCKING ||
				friendList[userId].blockStatus == GameConst.BLOCK_STATUS.EACH)
			{
				blockList.Add(userId);
			}
		}
		return blockList;
	}

	/// <summary>
	/// ゲーム選択リスト取得
	/// </summary>
	public List<int> GetSelectFriendList()
	{
		List<int> selectList = new List<int>();
		foreach (int userId in friendList.Keys)
		{
			if (friendList[userId].isGameSelect)
			{
				selectList.Add(userId);
			}
		}
		return selectList;
	}
	

	/// <summary>
	/// 友達リスト削除
	/// </summary>
	public void ClearFriendList()
	{
		friendList.Clear();
	}

	/// <summary>
	/// 対象ユーザの友達ステータスを取得
	/// </summary>
	public GameConst.FRIEND_STATUS GetFriendStatus(int userId)
	{
		// A user absent from the map reports NONE instead of throwing.
		GameConst.FRIEND_STATUS status = GameConst.FRIEND_STATUS.NONE;

		if (friendList.ContainsKey(userId))
		{
			status = friendList[userId].friendStatus;
		}
		return status;
	}

	/// <summary>
	/// 対象ユーザのブロックステータスを取得
	/// </summary>
	public GameConst.BLOCK_STATUS GetBlockStatus(int userId)
	{
		GameConst.BLOCK_STATUS status = GameConst.BLOCK_STATUS.NONE;

		if (friendList.ContainsKey(userId))
		{
			status = friendList[userId].blockStatus;
		}
		return status;
	}

	/// <summary>
	/// 友達確認リストに追加
	/// </summary>
	public void AddFriendExecCheckList(int userId)
	{
		// Duplicates are ignored, and the file is rewritten only when the list really changes.
		if (!execCheckList.Contains(userId))
		{
			execCheckList.Add(userId);
			SaveExecCheckList();
		}
	}

	/// <summary>
	/// 友達確認リストから削除
	/// </summary>
	public void DelFriendExecCheckList(int userId)
	{
		if (execCheckList.Contains(userId))
		{
			execCheckList.Remove(userId);
			SaveExecCheckList();
		}
	}

	/// <summary>
	/// 友達確認リストのチェック
	/// </summary>
	public void CheckFriendExecCheckList()
	{
		// Ids to drop are gathered first and removed afterwards, since removing from execCheckList
		// inside its own foreach would throw.
		List<int> checkList = new List<int>();
		foreach (int userId in execCheckList)
		{
			FriendData data = GetFriend(userId);

			// An id is dropped when its user has left the friend map (userId 0 from GetFriend), is
			// no longer APPLIED, or is blocked either way; only APPLIED, unblocked users stay.
			if (data.userId == 0)
			{
				checkList.Add(userId);
				continue;
			}
			if (data.friendStatus != GameConst.FRIEND_STATUS.APPLIED)
			{
				checkList.Add(userId);
				continue;
			}
			if (data.blockStatus == GameConst.BLOCK_STATUS.BLOCKING || data.blockStatus == GameConst.BLOCK_STATUS.EACH)
			{
				checkList.Add(userId);
				continue;
			}
		}
		
		foreach (int userId in checkList)
		{
			execCheckList.Remove(userId);
		}

		// Saves even when nothing was removed, so the file matches the list afterwards.
		SaveExecCheckList();
	}

	/// <summary>
	/// 友達登録すべき相手リスト取得
	/// </summary>
	public List<int> GetFriendShouldCheckList()
	{
		List<int> shouldCheckList = new List<int>();
		foreach (FriendData data in friendList.Values)
		{
			// Lists APPLIED users not yet in the check list; once an id is added with
			// AddFriendExecCheckList it drops out of this result.
			if (data.friendStatus == GameConst.FRIEND_STATUS.APPLIED && !execCheckList.Contains(data.userId))
			{
				shouldCheckList.Add(data.userId);
			}
		}
		return shouldCheckList;
	}



	/// <summary>
	/// 友達確認リストをファイルに保存
	/// </summary>
	private void SaveExecCheckList()
	{
		string path = Utility.getSavePath("/fecl.bin");
		
		// The old file is removed first and a new one written only for a non-empty list, so an
		// empty list leaves no file, which LoadExecCheckList reads as empty.
		if (System.IO.File.Exists(path))
		{
			System.IO.File.Delete(path);
		}
		
		if (execCheckList.Count > 0)
		{
			// Example: ids 12, 7 and 30 are stored as the text 12,7,30.
			System.IO.File.WriteAllText(path, string.Join(",", execCheckList.ConvertAll(i => i.ToString()).ToArray()));
		}
	}

	/// <summary>
	/// 友達確認リストをファイルから読み出し
	/// </summary>
	public void LoadExecCheckList()
	{
		string path = Utility.getSavePath("/fecl.bin");
		
		if (System.IO.File.Exists(path))
		{
			string data = System.IO.File.ReadAllText(path);

			// Loaded ids are appended to whatever the list already holds, without clearing it or
			// removing duplicates; int.Parse throws FormatException on any piece that is not an
			// integer.
			if (!string.IsNullOrEmpty(data))
			{
				string[] ids = data.Split(new string[]{ "," }, System.StringSplitOptions.None);
				foreach (string id in ids)
				{
					execCheckList.Add(int.Parse(id));
				}
			}
		}
	}

	/// <summary>
	/// 友達確認リストをファイル削除
	/// </summary>
	public void ClearExecCheckList()
	{
		string path = Utility.getSavePath("/fecl.bin");
		
		if (System.IO.File.Exists(path))
		{
			System.IO.File.Delete(path);
		}

		execCheckList.Clear();
	}



	/// <summary>
	/// 最近の対戦を追加
	/// </summary>
	public void AddRecentBattle(int userId, string userName, bool enableFriendApply)
	{
		// The player's own id is never recorded as a recent opponent.
		if (userId == UserStatus.Instance.id_user) return;
		
		//既に登録されている場合は名前とAPP可否だけ更新
		if (recentBattleList.ContainsKey(userId))
		{
			// Refreshing an existing entry also resets its _created time to now, making it the
			// newest in the age sort below; the final ContainsKey check then keeps it instead of
			// adding it again.
			recentBattleList[userId].UpdateRecentData(userName, enableFriendApply);
		}

		//100人を超えた場合は、古い方から削除していく
		if (recentBattleList.Count >= 100)
		{
			List<KeyValuePair<int, FriendData>> pairList = new List<KeyValuePair<int, FriendData>>(recentBattleList);
			// Sorts a copy of the entries by parsing _created back to DateTime, oldest first, so
			// removal starts from the front of pairList.
			pairList.Sort((KeyValuePair<int, FriendData> d1, KeyValuePair<int, FriendData> d2) => {
				return System.DateTime.Compare(System.DateTime.Parse(d1.Value._created), System.DateTime.Parse(d2.Value._created));
			});
			
			for (int i = 0; i < recentBattleList.Count - 100; i++)
			{
				recentBattleList.Remove(pairList[i].Key);
			}
		}

		if (!recentBattleList.ContainsKey(userId))
		{
			recentBattleList.Add(userId, new FriendData(userId, userName, enableFriendApply));
		}
	}

	/// <summary>
	/// 最近の対戦を削除
	/// </summary>
	public bool DeleteRecentBattle(int userId)
	{
		// Returns whether an entry was actually removed.
		if (recentBattleList.ContainsKey(userId))
		{
			recentBattleList.Remove(userId);
			return true;
		}
		return false;
	}

	/// <summary>
	/// 最近の対戦リストをファイルに保存
	/// </summary>
	public void SaveRecentBattle()
	{
		List<byte> datas = new List<byte>();
		// File layout: an int version (1), an int entry count, then each entry as written by
		// FriendData.SaveData.
		Utility.WriteByteFromInt(datas, 1);
		Utility.WriteByteFromInt(datas, recentBattleList.Count);

		foreach (FriendData data in recentBattleList.Values)
		{
			data.SaveData(datas);
		}

		string path = Utility.getSavePath("/frb.bin");
		
		// The previous file is deleted before writing; with an empty map the file still holds the
		// version and a count of 0.
		if (System.IO.File.Exists(path))
		{
			System.IO.File.Delete(path);
		}
		
		System.IO.File.WriteAllBytes(path, datas.ToArray());
	}

	/// <summary>
	/// 最近の対戦リストをファイルから読み出し
	/// </summary>
	public void LoadRecentBattle()
	{
		string path = Utility.getSavePath("/frb.bin");
		
		if (! System.IO.File.Exists(path))
		{
			return;
		}

		int offset = 0;

		List<byte> datas = new List<byte>(System.IO.File.ReadAllBytes(path));
		// A file shorter than 4 bytes is flagged as broken in TemporaryData and ignored; a version
		// other than 1 is ignored without that flag.
		if (datas.Count < 4)
		{
			TemporaryData.Instance.flagBreakSaveFile_RecentBattle = true;
			return;
		}
		
		int ver = Utility.ReadByteToInt(datas, ref offset);
		if (ver != 1)
		{
			return;
		}
		
		int recentBattleNum = Utility.ReadByteToInt(datas, ref offset);
		// Entries are added to the current map without clearing it; Dictionary.Add throws
		// ArgumentException if a loaded userId is already present.
		for (int i = 0; i < recentBattleNum; i++)
		{
			FriendData recentBattle = new FriendData();
			recentBattle.LoadData(datas, ref offset);

			recentBattleList.Add(recentBattle.userId, recentBattle);
		}

	}

	/// <summary>
	/// 最近の対戦リストをファイル削除
	/// </summary>
	public void ClearRecentBattle()
	{
		string path = Utility.getSavePath("/frb.bin");
		
		if (System.IO.File.Exists(path))
		{
			System.IO.File.Delete(path);
		}

		recentBattleList.Clear();
	}

	/// <summary>
	/// 最近の対戦リスト数取得
	/// </summary>
	public int GetRecentBattleCount()
	{
		return recentBattleList.Count;
	}

	/// <summary>
	/// 整数値で最近の対戦リストを指定し、FriendData返却
	/// </summary>
	public FriendData GetRecentBattleData(int index)
	{
		if(recentBattleList.Count <= index)
		{
			return null;
		}
		return recentBattleList[index];
	}

	/// <summary>
	/// 対戦リスト取得(Key:userId, Value:FriendData)
	/// </summary>
	public Dictionary<int, FriendData> recentBattleList { get; private set; }

	/// <summary>
	/// 対戦リストユーザーの状態情報更新
	/// </summary>
	public void UpdateRecentBattleDataStatus()
	{
		// Only the entries' fields change, not the keys, so mutating inside this foreach is
		// allowed; a user missing from the friend map receives the status fields of a fresh
		// FriendData.
		foreach (int userId in recentBattleList.Keys)
		{
			FriendData data = GetFriend(userId);
			recentBattleList[userId].UpdateRecentData(data.friendStatus, data.blockStatus);
		}
	}



	/// <summary>
	/// One user entry used three ways: a friend row from server values, a recent opponent with only
	/// id, name, apply flag and timestamp, and a row shown in a scroll list through SetObject.
	/// </summary>
	public class FriendData : ScrollUnitData
	{
		protected string userName;

		/// <summary>
		/// userId 0 marks an empty or not-found entry; all other fields keep their defaults, so
		/// strings are null.
		/// </summary>
		public FriendData()
		{
			userId = 0;
		}

		public FriendData(int userId, string userName)
		{
			this.userId = userId;
			this.userName = userName;
			winCount = 0;
			loseCount = 0;
			enableFriendApply = false;
			// _created is the server time formatted as yyyy/MM/dd HH:mm:ss; AddRecentBattle parses
			// it back with DateTime.Parse to order entries by age.
			_created = TemporaryData.Instance.serverDateTime.ToString("yyyy/MM/dd HH:mm:ss");
		}

		public FriendData(int userId, string userName, bool enableFriendApply)
		{
			this.userId = userId;
			this.userName = userName;
			this.enableFriendApply = enableFriendApply;
			_created = TemporaryData.Instance.serverDateTime.ToString("yyyy/MM/dd HH:mm:ss");
		}


		/// <summary>
		/// Status ints are cast straight to the GameConst enums with no range check, so a server
		/// value outside the enum is kept as an unnamed enum value.
		/// </summary>
		public FriendData(int userId, string userName, string deviceName, string friendCode, int friendStatus, int blockStatus, int nameStatus, int iconStatus, int totalWinCount, int totalLoseCount, int scoreWorld, int scoreKeyword, int scoreFriend)
		{
			this.userId = userId;
			this.userName = userName;
			this.deviceName = deviceName;
			this.friendCode = friendCode;
			this.friendStatus = (GameConst.FRIEND_STATUS)friendStatus;
			this.blockStatus = (GameConst.BLOCK_STATUS)blockStatus;
			this.nameStatus = (GameConst.NAME_STATUS)nameStatus;
			this.iconStatus = (GameConst.ICON_STATUS)iconStatus;
			this.totalWinCount = totalWinCount;
			this.totalLoseCount = totalLoseCount;
			this.scoreWorld = scoreWorld;
			this.scoreKeyword = scoreKeyword;
			this.scoreFriend = scoreFriend;
			enableFriendApply = false;
			_created = TemporaryData.Instance.serverDateTime.ToString("yyyy/MM/dd HH:mm:ss");
		}

		public int userId { get; private set; }
		public string deviceName { get; private set; }
		public string friendCode { get; private set; }
		public GameConst.FRIEND_STATUS friendStatus { get; private set; }
		public GameConst.BLOCK_STATUS blockStatus { get; private set; }
		public GameConst.NAME_STATUS nameStatus { get; private set; }
		public GameConst.ICON_STATUS iconStatus { get; private set; }
		public int winCount { get; private set; }
		public int loseCount { get; private set; }
		public short streakCurrent { get; private set; }
		public int totalWinCount { get; private set; }
		public int totalLoseCount { get; private set; }
		public int scoreWorld { get; private set; }
		public int scoreKeyword { get; private set; }
		public int scoreFriend { get; private set; }
		public bool enableFriendApply { get; private set; }
		public string _created { get; private set; }

		// ユーザ名
		public string viewName
		{
			get
			{
				// The display name comes from Utility.getViewName, which also receives deviceName
				// and nameStatus.
				return Utility.getViewName(userName, deviceName, nameStatus);
			}
		}

		public void UpdateRecentData(string updateUserName, bool enableFriendApply)
		{
			userName = updateUserName;
			// OR-ing lets the apply flag turn on but never off here: stored true plus incoming
			// false stays true.
			this.enableFriendApply |= enableFriendApply;
			_created = TemporaryData.Instance.serverDateTime.ToString("yyyy/MM/dd HH:mm:ss");
		}
		
		/// <summary>
		/// Leaves name, apply flag and _created untouched.
		/// </summary>
		public void UpdateRecentData(GameConst.FRIEND_STATUS friendStatus, GameConst.BLOCK_STATUS blockStatus)
		{
			this.friendStatus = friendStatus;
			this.blockStatus = blockStatus;
		}

		/// <summary>
		/// Each record is an int byte-length prefix followed by userId, userName, enableFriendApply
		/// and _created; statuses, scores and other fields are not saved.
		/// </summary>
		public void SaveData(List<byte> datas)
		{
			List<byte> elements = new List<byte>();
			Utility.WriteByteFromInt(elements, userId);
			Utility.WriteByteFromString(elements, userName);
			Utility.WriteByteFromBool(elements, enableFriendApply);
			Utility.WriteByteFromString(elements, _created);
			
			Utility.WriteByteFromInt(datas, elements.Count);
			datas.AddRange(elements);
		}
		
		public void LoadData(List<byte> datas, ref int offset)
		{
			// The length prefix lets the loop below skip any bytes past the four known fields, so
			// the next record starts at the right offset even if a record holds more data.
			int sizeOfData = Utility.ReadByteToInt(datas, ref offset);
			int tmpOffset = offset;
			
			userId = Utility.ReadByteToInt(datas, ref offset);
			userName = Utility.ReadByteToString(datas, ref offset);
			enableFriendApply = Utility.ReadByteToBool(datas, ref offset);
			_created = Utility.ReadByteToString(datas, ref offset);

			while (offset - tmpOffset < sizeOfData)
			{
				Utility.ReadByteToByte(datas, ref offset);
			}
		}

		override public int getId()
		{
			return userId;
		}

		/// <summary>
		/// Binds this entry to a scroll object, shows it, then calls ReflectPosition; the stored
		/// unitObject is what UpdateGameSelect later updates.
		/// </summary>
		override public void SetObject(GameObject messageTarget, ScrollUnitObject unitObject)
		{
			this.unitObject = unitObject;
			unitObject.Set(messageTarget, this);
			unitObject.ActiveObject(true);

			this.ReflectPosition();
		}



		public bool isGameSelect { get; private set; }

		public void UpdateGameSelect(bool isSelect)
		{
			isGameSelect = isSelect;
			// With no bound object only the flag changes; a bound object that is not a
			// LobbyFriendObject makes the cast throw InvalidCastException.
			if(unitObject != null)
			{
				((LobbyFriendObject)unitObject).UpdateSelect(isSelect);
			}
		}	
	}
}
