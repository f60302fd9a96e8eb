/*
 * Holds one room entry for a room list, built either from a Photon RoomInfo through
 * JrPhotonUtility readers or from plain values. Create is the single place that stores all fields.
 * updateRoomInfo later refreshes only the fields that change while a room is open (good counts,
 * game status, players and joined ids) and redraws the linked RoomObject. GetRoomLeastPlayer and
 * matchingRate derive values from the rule fields.
 */
using UnityEngine;

public class RoomData : ScrollUnitData
{
	public RoomData (){}

	/// <summary>
	/// Reads every field from the room's data. Only this path sets photonRoomName, status and
	/// player count from real values, keeping roomInfo.name as photonRoomName.
	/// </summary>
	public RoomData (RoomInfo roomInfo){
		Create (
			JrPhotonUtility.GetRoomId(roomInfo),
			JrPhotonUtility.GetRoomName(roomInfo),
			roomInfo.name,
			JrPhotonUtility.GetRoomOwnerPlayerId(roomInfo),
			JrPhotonUtility.GetRoomOwnerPlayerName(roomInfo),
			JrPhotonUtility.GetRoomOwnerGoodCount(roomInfo),
			JrPhotonUtility.GetRoomTotalGoodCount(roomInfo),
		    JrPhotonUtility.GetRoomRulePlayerNum (roomInfo),
		    JrPhotonUtility.GetRoomRuleCharacter (roomInfo),
			(int)JrPhotonUtility.GetRoomGameStatus(roomInfo),
			JrPhotonUtility.GetRoomJoinPlayer(roomInfo),
			JrPhotonUtility.GetRoomOtherRules(roomInfo),
		    JrPhotonUtility.GetRoomJoinUserIdSequence(roomInfo)
		);
	}
	public RoomData (int roomId, string roomName, int ownerUserId, string ownerUserName, int ownerGoodCount, int totalGoodCount, int rulePlayerNum, string ruleChara, int[] rules, int[] joinUserIds)
	{
		// ruleChara arrives as comma-separated ids, so "1,3,5" becomes {1, 3, 5}, and int.Parse
		// throws on an empty or non-numeric part. Values not passed in are stored as an empty
		// Photon name, with status and player count 0.
		Create (roomId, roomName, string.Empty, ownerUserId, ownerUserName, ownerGoodCount, totalGoodCount, rulePlayerNum, System.Array.ConvertAll<string, int>(ruleChara.Split(','), new System.Converter<string, int>((string i) => int.Parse (i))), 0, 0, rules, joinUserIds);
	}
	public RoomData (int roomId, string roomName, int ownerUserId, string ownerUserName, int ownerGoodCount, int totalGoodCount, int rulePlayerNum, int[] ruleChara, int[] rules, int[] joinUserIds)
	{
		Create (roomId, roomName, string.Empty, ownerUserId, ownerUserName, ownerGoodCount, totalGoodCount, rulePlayerNum, ruleChara, 0, 0, rules, joinUserIds);
	}

	/// <summary>
	/// These flags and the restriction flags below are plain public fields that neither Create nor
	/// updateRoomInfo touches.
	/// </summary>
	public bool isShowDevInfo;
	public bool isDifferentLobbyType;

	public int roomId { get; private set; }                              // 部屋ID
	public string roomName { get; private set; }                         // 部屋名
	public string photonRoomName { get; private set; }                   // フォトン上の部屋名
	public int ownerUserId { get; private set; }                         // オーナーユーザーのID
	public string ownerUserName { get; private set; }                    // オーナーの名前
	public int ownerGoodCount { get; private set; }                      // オーナーのぐっとした数
	public int totalGoodCount { get; private set; }                      // 物件の合計ｸﾞｯ数
	public int rulePlayerNum { get; private set; }                       // ルール指定のプレイヤー数
	public int[] ruleChara { get; private set; }                         // ルール指定のキャラ使用
	public int[] rules { get; private set; }                                // その他のルール関連まとめ
	public int[] joinUserIds { get; private set; }							// 入室してるユーザーのID
	public int roomStatus { get; private set; }                          // 部屋のゲーム状態
	public int joinPlayer { get; private set; }                          // 部屋に現在入ってるプレイヤー
	public bool enableStamp { get; private set; }                        // 相手のスタンプ送信可否
	public bool isNoPermit;                                              // 利用制限： 禁止用語・アカウント停止
	public bool isBlocked;                                               // 利用制限： ブロックされてる
	public bool isNg;                                                    // 利用制限： 相性が悪い

	public void Create (int roomId,
		string roomName,
		string photonRoomName,
	    int ownerUserId,
		string ownerUserName,
		int ownerGoodCount,
		int totalGoodCount,
		int rulePlayerNum,
		int[] ruleChara,
	    int roomStatus,
	    int joinPlayer,
		int[] rules,
		int[] joinUserIds
	)
	{
		this.roomId 		= roomId;
		this.roomName 		= roomName;
		this.photonRoomName = photonRoomName;
		this.ownerUserId 	= ownerUserId;
		this.ownerUserName 	= ownerUserName;
		this.ownerGoodCount = ownerGoodCount;
		this.totalGoodCount = totalGoodCount;

		this.rulePlayerNum = rulePlayerNum;
		this.ruleChara = ruleChara;
		this.roomStatus = roomStatus;
		this.joinPlayer = joinPlayer;
		this.rules = rules;
		this.joinUserIds = joinUserIds;
	}

	public override int getId ()
	{
		return this.roomId;
	}

	public int GetRoomLeastPlayer ()
	{
		int joinPlayer = 0;
		// Counts the rule characters whose master data has useLeast set.
		foreach (var character in ruleChara)
		{
			var data = MasterCharacter.Instance.GetData(character);
			if (data.useLeast)
			{
				++joinPlayer;
			}
		}
		// The result is never below 4: 2 such characters give 4, and 6 give 6.
		return Mathf.Clamp(joinPlayer, 4, int.MaxValue);
	}

	/// <summary>
	/// SetRoomName, SetRoomRulePlayerNum and SetRoomEnableStamp change only the stored value and do
	/// not redraw unitObject.
	/// </summary>
	public void SetRoomName (string roomName)
	{
		this.roomName = roomName;
	}
		
	public void SetRoomRulePlayerNum (int rulePlayerNum)
	{
		this.rulePlayerNum = rulePlayerNum;
	}
	public void SetRoomEnableStamp (bool enable)
	{
		enableStamp = enable;
	}

	public override void SetObject(GameObject messageTarget ,ScrollUnitObject unitObject) 
	{
		this.unitObject = unitObject;

		unitObject.Set (messageTarget, this);

		unitObject.ActiveObject (true);
		// Rows are stacked downward by yposition, so a yposition of 120 puts the row at y = -120.
		unitObject.transform.localPosition = new Vector3 (0f, -1f, 0f) * yposition;
	}

	public int matchingRate (UserRule.RuleSet myRule)
	{
		// Scoring is done by JrUtility.GetMatchingRate from the room's characters, player count
		// and other rules.
		return JrUtility.GetMatchingRate (myRule, this.ruleChara, this.rulePlayerNum, this.rules);
	}

	public void updateRoomInfo (RoomInfo updateRoomInfo)
	{
		// Room id, names, rules and owner are left unchanged; only the values that move while the
		// room exists are re-read.
		this.ownerGoodCount = JrPhotonUtility.GetRoomOwnerGoodCount (updateRoomInfo);
		this.totalGoodCount = JrPhotonUtility.GetRoomTotalGoodCount (updateRoomInfo);
		this.roomStatus = (int)JrPhotonUtility.GetRoomGameStatus (updateRoomInfo);
		this.joinPlayer = JrPhotonUtility.GetRoomJoinPlayer (updateRoomInfo);
		this.joinUserIds = JrPhotonUtility.GetRoomJoinUserIdSequence (updateRoomInfo);

		// The attached row, if any, is redrawn from this data.
		if (unitObject != null) {
			((RoomObject)unitObject).Set (this);
		}
	}
}
