/*
 * Holds one ranking snapshot in a shared instance: entries added one by one, the player's own
 * rank, and the run date and user count. Each entry can then receive per-game records and per-user
 * parameters, found by a linear search on user id. GetRanking sorts the shared list by rank in
 * place and returns it, so callers see the same list.
 */
using UnityEngine;
using System.Collections.Generic;

// ランキング
public class Ranking
{
	private static Ranking _instance = null;
	public static Ranking Instance {
		get {
			if (_instance == null)
			{
				_instance = new Ranking();
				_instance.rankingList = new List<RankingData>();
			}
			return _instance;
		}
	}
	
	/// <summary>
	/// A list, not a map: AddRanking does not check for an existing user, so one user can appear
	/// more than once and GetRankingData returns the first match.
	/// </summary>
	private List<RankingData> rankingList = null;



	public RankingData selfRankData { get; private set; }

	public string execDate { get; private set; }
	public int execUserNum { get; private set; }



	/// <summary>
	/// ランキングの基本情報設定
	/// </summary>
	public void SetRankingInfos(string execDate, int execUserNum)
	{
		this.execDate = execDate;
		this.execUserNum = execUserNum;
	}

	/// <summary>
	/// 自分のランキング情報設定
	/// </summary>
	public void SetSelfRank(int selfRank, int selfScore)
	{
		// Built from UserStatus with name, icon, friend and block statuses set to 0; kept apart
		// from rankingList and not touched by ClearRanking.
		selfRankData = new RankingData(UserStatus.Instance.id_user, UserStatus.Instance.name_user, Utility.getDeviceName(6), selfRank, selfScore, 0, 0, 0, 0);
	}

	/// <summary>
	/// ランキング追加
	/// </summary>
	public void AddRanking(int userId, string userName, string deviceName, int rank, int score, int nameStatus, int iconStatus, int friendStatus, int blockStatus)
	{
		rankingList.Add(new RankingData(userId, userName, deviceName, rank, score, nameStatus, iconStatus, friendStatus, blockStatus));
	}
	
	/// <summary>
	/// ランキング取得(順番にソートして返す)
	/// </summary>
	public List<RankingData> GetRanking()
	{
		// Ascending by rank: for ranks 3 and 1 the comparer returns 2, so rank 1 is placed first.
		rankingList.Sort((RankingData r1, RankingData r2) => { return r1.rank - r2.rank; });
		return rankingList;
	}
	
	/// <summary>
	/// ランキング取得(user指定)
	/// </summary>
	public RankingData GetRankingData(int userId)
	{
		for (int i = 0; i < rankingList.Count; ++i)
		{
			if (rankingList[i].userId == userId) {
				return rankingList[i];
			}
		}
		// A missing user yields a new empty RankingData with userId 0, which is not added to the
		// list.
		return new RankingData();
	}

	/// <summary>
	/// ランキング削除
	/// </summary>
	public void ClearRanking()
	{
		// Only the entry list is emptied; selfRankData, execDate and execUserNum stay.
		rankingList.Clear();
	}

	/// <summary>
	/// ランキング:戦績取得
	/// </summary>
	public void SetRankingRecord(int targetUserId, int gameType, int groupId, int numPlay, int numWin, int numLose, int num_dead, int num_dead_vote, int num_dead_wolf, int num_alive, int max_joinnum, int max_playtime, int avg_playtime)
	{
		// For a user not in the list, the record goes into the placeholder from GetRankingData and
		// is not kept.
		GetRankingData(targetUserId).SetRecord(gameType, groupId, numPlay, numWin, numLose, num_dead, num_dead_vote, num_dead_wolf, num_alive, max_joinnum, max_playtime, avg_playtime);
	}
	
	/// <summary>
	/// ランキング:User固有パラメータ取得
	/// </summary>
	public void SetRankingParam(int targetUserId, int value, int num, string date, string text)
	{
		// Same lookup as SetRankingRecord, so a parameter for an unknown user is not kept.
		GetRankingData(targetUserId).SetParam(value, num, date, text);
	}



	public class RankingData : ScrollUnitData
	{		
		/// <summary>
		/// Outer key is gameType, inner key is groupId; each pair holds at most one RecordData.
		/// </summary>
		public Dictionary<int, Dictionary<int, Record.RecordData>> recordList;

		public RankingData()
		{
			userId = 0;
			recordList = new Dictionary<int, Dictionary<int, Record.RecordData>>();
			paramList = new Dictionary<int, Param.ParamData>();
		}

		public RankingData(int userId, string userName, string deviceName, int rank, int score, int nameStatus, int iconStatus, int friendStatus, int blockStatus)
		{
			this.userId = userId;
			this.userName = userName;
			this.deviceName = deviceName;
			this.rank = rank;
			this.point = score;
			this.nameStatus = (GameConst.NAME_STATUS)nameStatus;
			this.iconStatus = (GameConst.ICON_STATUS)iconStatus;
			this.friendStatus = (GameConst.FRIEND_STATUS)friendStatus;
			this.blockStatus = (GameConst.BLOCK_STATUS)blockStatus;
			
			recordList = new Dictionary<int, Dictionary<int, Record.RecordData>>();
			paramList = new Dictionary<int, Param.ParamData>();
		}

		public int userId { get; private set; }
		public string userName { get; private set; }
		public string deviceName { get; private set; }
		public string friendCode { get; private set; }
		public GameConst.NAME_STATUS nameStatus { get; private set; }
		public GameConst.ICON_STATUS iconStatus { get; private set; }
		public GameConst.FRIEND_STATUS friendStatus { get; private set; }
		public GameConst.BLOCK_STATUS blockStatus { get; private set; }
		public int rank { get; private set; }
		public int point { get; private set; }

		public void SetRecord(int gameType, int groupId, int numPlay, int numWin, int numLose, int num_dead, int num_dead_vote, int num_dead_wolf, int num_alive, int max_joinnum, int max_playtime, int avg_playtime)
		{
			// The inner map for a game type is created on first use; an existing record for the
			// same group is then replaced.
			if ( !recordList.ContainsKey(gameType) )
			{
				recordList.Add(gameType, new Dictionary<int, Record.RecordData>());
			}

			if(recordList[gameType].ContainsKey(groupId))
			{
				recordList[gameType].Remove(groupId);
			}
			
			recordList[gameType].Add(groupId, new Record.RecordData(gameType, groupId, numPlay, numWin, numLose, num_dead, num_dead_vote, num_dead_wolf, num_alive, max_joinnum, max_playtime, avg_playtime));
		}

		public Dictionary<int, Param.ParamData> paramList { get; private set; }
		/// <summary>
		/// Same replace-on-duplicate rule as Param.AddParam, but kept per ranked user.
		/// </summary>
		public void SetParam(int value, int num, string date, string text)
		{
			if(paramList.ContainsKey(value))
			{
				paramList.Remove(value);
			}
			paramList.Add(value, new Param.ParamData(value, num, date, text));
		}

		override public  int getId()
		{
			return userId;
		}
		
		/// <summary>
		/// Binds this entry to a scroll object, shows it, then calls ReflectPosition.
		/// </summary>
		override public void SetObject(GameObject messageTarget, ScrollUnitObject unitObject)
		{
			this.unitObject = unitObject;
			unitObject.Set(messageTarget, this);
			unitObject.ActiveObject(true);
			
			this.ReflectPosition();
		}
	}
}
