using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using DG.Tweening;

/// <summary>
/// ルームシーン: 確認イベント、投票・能力・後追いの終了判定、勝敗、メンバー領域、コマンド領域
/// </summary>
public partial class RoomController : SceneBehaviour
{
	// 確認イベントのID (RoomController.UpdateAndLocalDay のオーナー処理と同じ番号)
	private enum LOGCODE {
		ENTER = 12,			// 入室 (param2 > 0 で開始)
		EXIT = 18,			// 退室 (システムメッセージ)
		WATCH_START = 18,	// 観戦開始 (システムメッセージ)
		WATCH_END = 18,		// 観戦終了 (システムメッセージ)
		NEXTDAY = 19,		// 次フェーズ遷移要求
		STARTMORNING,		// 朝の通知送信済み
	}
	// ユーザー毎の応答イベント
	private enum VALUE_EACHRECEIVE {
		EXECTALENT = 2,							// 能力選択終了
		LOADING = (int)STATE_GAME.WAIT_DAY,		// 次の日の読み込み
	}
	private enum CHECKEVENT_EACHUSER_TYPE {
		END_TALENT = 2,
	}
	// 演出用の値
	private static class AcValue {
		public static readonly Ease moveEase = Ease.OutCirc;
	}

	// メンバー枠の間隔
	private const float MEMBER_OBJECT_SPAN = 140f;

	#region CHECK_EVENT
	private void AddCheckEvent(int eventId, int turnDay)
	{
		AddCheckEvent(eventId, turnDay, 0, 0, 0, string.Empty, string.Empty);
	}

	private void AddCheckEvent(int eventId, int turnDay, int eventKeyUserId, int eventParam1, int eventParam2, string eventString, string eventString2)
	{
		CheckEvent checkEvent = null;
		// 先に受信だけ届いていた枠を使う
		foreach (CheckEvent e in checkEvents) {
			if (!e.added && e.IsEqual(eventId, turnDay)) {
				checkEvent = e;
				break;
			}
		}
		if (checkEvent == null) {
			checkEvent = new CheckEvent(eventId, turnDay, eventKeyUserId, eventParam1, eventParam2, eventString, eventString2);
			checkEvents.Add(checkEvent);
		} else {
			checkEvent.eventKeyUserId = eventKeyUserId;
			checkEvent.eventParam1 = eventParam1;
			checkEvent.eventParam2 = eventParam2;
			checkEvent.eventString = eventString;
			checkEvent.eventString2 = eventString2;
		}
		checkEvent.addDevDateParam(TemporaryData.Instance.serverDateTimeString);
		int sendType = CheckEventAll(eventId, turnDay, CHECKEVENT_TIMING.ADD);
		logEventString(eventId, turnDay, "追加" + sendType);
	}

	private bool IsReceiveCheckEvent(int eventId, int turnDay)
	{
		foreach (CheckEvent e in checkEvents) {
			if (e.added && e.received && e.IsEqual(eventId, turnDay)) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// ADD marks the newest unmarked event as added. RECEIVE marks the oldest added, unreceived
	/// event as received; with none, it keeps a received entry for the add still to come.
	/// Returns 0 when nothing matched, 1 when an event was marked, 2 when an entry was kept.
	/// </summary>
	private int CheckEventAll(int eventId, int turnDay, CHECKEVENT_TIMING timing)
	{
		if (timing == CHECKEVENT_TIMING.ADD) {
			for (int i = checkEvents.Count - 1; i >= 0; --i) {
				if (!checkEvents[i].added && checkEvents[i].IsEqual(eventId, turnDay)) {
					checkEvents[i].added = true;
					return 1;
				}
			}
			return 0;
		}
		foreach (CheckEvent e in checkEvents) {
			if (e.added && !e.received && e.IsEqual(eventId, turnDay)) {
				e.received = true;
				return 1;
			}
		}
		CheckEvent early = new CheckEvent(eventId, turnDay, 0, 0, 0, string.Empty, string.Empty);
		early.received = true;
		checkEvents.Add(early);
		return 2;
	}

	private void logEventString(int eventId, int turnDay, string text)
	{
		string log = text + " " + eventId + "," + turnDay + "," + currentStateGame + "," + photonOwner;
		devCheckEvents.Add(log);
		AddDevStateLogs("イベ " + log);
	}
	#endregion

	#region CHECK_EVENT_EACHUSER
	// 応答を待つユーザー: 参加者全員 (名無し・システム枠を除く)
	private bool isEndEventEachUser(int eventId, int turnDay)
	{
		if (!checkedEventEachUser.ContainsKey(eventId) || !checkedEventEachUser[eventId].ContainsKey(turnDay)) {
			return false;
		}
		List<int> received = checkedEventEachUser[eventId][turnDay];
		foreach (int userId in joinMember.Keys) {
			if (userId <= 0) {
				continue;
			}
			if (!received.Contains(userId)) {
				return false;
			}
		}
		return true;
	}

	private void callEventEachUser(int eventId, int turnDay)
	{
		if (joinGame) {
			JrPhotonHandler.Instance.CallRPCFookEventEachUser(ownUserId, eventId, turnDay);
		}
		// 開発用ダミーの分はオーナーが送る
		if (photonOwner) {
			foreach (int userId in devComUserIds) {
				JrPhotonHandler.Instance.CallRPCFookEventEachUser(userId, eventId, turnDay);
			}
		}
	}

	private IEnumerator waitCheckEventEachUser(int eventId, int turnDay)
	{
		while (!isEndEventEachUser(eventId, turnDay)) {
			yield return null;
		}
	}

	private IEnumerator execCheckEventEachUser(int eventId, int turnDay)
	{
		callEventEachUser(eventId, turnDay);
		yield return StartCoroutine(waitCheckEventEachUser(eventId, turnDay));
	}

	private void clearCheckEventEachUser(int eventId, int turnDay)
	{
		if (checkedEventEachUser.ContainsKey(eventId)) {
			checkedEventEachUser[eventId].Remove(turnDay);
		}
	}
	#endregion

	#region END_CHECK
	private void isEndVote(bool forceEnd, int devType)
	{
		checkEndVote(forceEnd, devType);
	}

	private void isEndTalent(bool forceEnd, int devType)
	{
		checkEndTalent(forceEnd, devType);
	}

	private void isEndOther(bool forceEnd)
	{
		checkEndOther(forceEnd);
	}

	// 生存している参加者が全員投票したか
	private bool isAllVoted(int turnDay)
	{
		foreach (RoomMemberObject member in joinMember.Values) {
			if (member.userId <= -1 || member.deadDay != 0) {
				continue;
			}
			if (!member.voteTargetUserId.ContainsKey(turnDay)) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Resolves the vote of the day, once per day like checkEndTalent. Each living member's vote
	/// weighs its character's countVote (as the local tally in photonReceiveVoteResult); the most
	/// voted are the candidates and TurnChecker.LotExecute picks the executed one (a tie executes
	/// nobody unless the VOTE_SAME_RANDOM rule is on). A member whose comments were stopped (ng)
	/// dies suddenly first, as the vote result tells.
	/// </summary>
	private void checkEndVote(bool forceEnd, int devType)
	{
		if (checkVoteTurnDay != currentTurnDay) {
			return;
		}
		bool flagEnd = forceEnd || isAllVoted(currentTurnDay);
		if (!flagEnd) {
			return;
		}
		AddDevStateLogs("投票終 " + forceEnd + "," + photonOwner + "," + devType);

		timeProgressVoteEnd = Time.time;
		flagProgressVoteEndForce = forceEnd;

		// 得票数 (全員分の投票が届いているので各自で集計する)
		voteResult.Clear();
		foreach (RoomMemberObject member in joinMember.Values) {
			if (member.userId <= -1 || member.deadDay != 0 || !member.voteTargetUserId.ContainsKey(currentTurnDay)) {
				continue;
			}
			int targetUserId = member.voteTargetUserId[currentTurnDay];
			if (!joinMember.ContainsKey(targetUserId)) {
				continue;
			}
			if (!voteResult.ContainsKey(targetUserId)) {
				voteResult.Add(targetUserId, 0);
			}
			voteResult[targetUserId] += MasterCharacter.Instance.GetData(member.actCharaId).countVote;
		}

		if (photonOwner || TemporaryData.Instance.IsLocalGame()) {
			sb = new StringBuilder();
			turnChecker.ClearAll();
			turnChecker.SetTurnStatus(currentTurnDay, joinMember, dayDeadElder);

			// 発言停止者は突然死
			foreach (RoomMemberObject member in joinMember.Values) {
				if (member.userId > 0 && member.deadDay == 0 && member.ng) {
					turnChecker.SetTotu(member.userId);
				}
			}

			int voteMax = 0;
			foreach (int targetUserId in voteResult.Keys) {
				if (!turnChecker.isAlive(targetUserId)) {
					continue;
				}
				if (voteMax == voteResult[targetUserId]) {
					turnChecker.AddCandidates(targetUserId);
				} else if (voteMax < voteResult[targetUserId]) {
					turnChecker.ClearCandidates();
					turnChecker.AddCandidates(targetUserId);
					voteMax = voteResult[targetUserId];
				}
			}

			int executeUserId = turnChecker.LotExecute(ruleList);
			if (executeUserId > 0) {
				turnChecker.SetDead(executeUserId, GameConst.DEADTYPE.VOTE, GameConst.ACTION.EXECUTION);
				// 処刑された役職の反応
				int resultVote = MasterCharacter.Instance.GetData(joinMember[executeUserId].realCharaId).resultVote;
				if (resultVote == (int)GameConst.VOTERESULT.TAKEALONG_SELECT) {
					turnChecker.SetExTalent(executeUserId, 0, GameConst.EXTALENTKEY.CURSE_WARANINGYOU);
				} else if (resultVote == (int)GameConst.VOTERESULT.TAKEALONG_RANDOM) {
					int lotUserId = turnChecker.LotFromAlivesWithoutUser(executeUserId);
					if (lotUserId > 0 && !turnChecker.checkGuard(lotUserId)) {
						turnChecker.SetDead(lotUserId, GameConst.DEADTYPE.TAKEALONG_RANDOM, GameConst.ACTION.TAKEALONG_RANDOM);
					}
				} else if (resultVote == (int)GameConst.VOTERESULT.TAKEALONG_RANDOM_NOTWOLF) {
					int lotUserId = turnChecker.LotFromAliveWithoutWolfs();
					if (lotUserId > 0 && !turnChecker.checkGuard(lotUserId)) {
						turnChecker.SetDead(lotUserId, GameConst.DEADTYPE.TAKEALONG_KURONEKO, GameConst.ACTION.TAKEALONG_KURONEKO);
					}
				}
			}

			checkEndTurn(true);
			submitTurnResult(JrPhotonHandler.Instance.CallRPCVoteResult, ref checkVoteTurnDay, false);
			timeProgressVoteEnd = 0;
			flagProgressVoteEndForce = false;
		}
		enableNextTurn = true;
	}

	/// <summary>
	/// Resolves the evening or night "other" step: a member with the TAKEALONG talent who died
	/// today takes the target chosen this step along.
	/// </summary>
	private void checkEndOther(bool forceEnd)
	{
		if (checkOtherTurnDay != currentTurnDay) {
			return;
		}
		bool flagEnd = forceEnd || isEndEventEachUser(5, currentTurnDay);
		if (!flagEnd) {
			return;
		}
		AddDevStateLogs("藁終 " + forceEnd + "," + photonOwner + "," + currentStateGame);

		timeProgressOtherEnd = Time.time;
		flagProgressOtherEndForce = forceEnd;

		if (photonOwner || TemporaryData.Instance.IsLocalGame()) {
			sb = new StringBuilder();
			turnChecker.ClearAll();
			turnChecker.SetTurnStatus(currentTurnDay, joinMember, dayDeadElder);

			foreach (RoomMemberObject member in joinMember.Values) {
				if (member.userId <= -1 || member.realTalentId != GameConst.TALENT_MASTER.TAKEALONG || member.deadDay != currentTurnDay) {
					continue;
				}
				if (!member.talentTargetList.ContainsKey(currentTurnDay) || member.talentTargetList[currentTurnDay].useTalent1.useTalentId != GameConst.TALENT_USE.TAKEALONG) {
					continue;
				}
				int targetUserId = member.talentTargetList[currentTurnDay].useTalent1.targetUserId;
				if (targetUserId <= 0 || !turnChecker.isAlive(targetUserId)) {
					continue;
				}
				turnChecker.SetExTalent(member.userId, targetUserId, GameConst.EXTALENTKEY.WARANIGYOU_EXEC);
				if (!turnChecker.checkGuard(targetUserId)) {
					turnChecker.SetDead(targetUserId, GameConst.DEADTYPE.TAKEALONG_WARA, GameConst.ACTION.TAKEALONG_WARA);
				}
			}

			checkEndTurn(isEvening);
			submitTurnResult(JrPhotonHandler.Instance.CallRPCOtherResult, ref checkOtherTurnDay, false);
			timeProgressOtherEnd = 0;
			flagProgressOtherEndForce = false;
		}
		enableNextTurn = true;
	}

	// What follows the deaths of a step, as in checkEndTalent: deaths that take others along
	// (until none is added), the elder's death and the winner.
	private void checkEndTurn(bool isEveningTurn)
	{
		bool flagExists = true;
		while (flagExists) {
			flagExists = turnChecker.checkTakeAlong(ruleList, isEveningTurn);
		}
		if (turnChecker.elderUserId > 0) {
			setDeadElder();
		}
		checkEndGame(turnChecker.attackedUserIds, turnChecker.submitExTalents);
	}

	/// <summary>
	/// サイコキラー: a member whose target is a psycho killer dies instead, unless protected.
	/// The same rule RoomController.CheckEndTalent writes out for the single-target roles.
	/// </summary>
	private void checkPsyco(Dictionary<int, int> targets, List<int> psychoUserIds, GameConst.TALENT_USE useTalentId)
	{
		List<int> keys = new List<int>(targets.Keys);
		foreach (int userId in keys) {
			int targetUserId = targets[userId];
			if (targetUserId > 0 && psychoUserIds.Contains(targetUserId) && !turnChecker.checkGuard(userId)) {
				targets[userId] = 0;
				turnChecker.SetDead(userId, GameConst.DEADTYPE.PSYCHO, GameConst.ACTION.PSYCHO);
				AddDevStateLogs("サイコ " + useTalentId + "," + userId + "," + targetUserId);
			}
		}
	}

	// 長老が死亡したら、以後の能力が無効になる日を配る
	private void setDeadElder()
	{
		if (dayDeadElder == 0 && turnChecker.isDeadElderCurrent()) {
			turnChecker.SetExTalent(turnChecker.elderUserId, 0, GameConst.EXTALENTKEY.ELDER_DEAD, currentTurnDay);
		}
	}

	// 今回の死亡・蘇生を反映した生存判定
	private bool isAliveAfter(RoomMemberObject member, Dictionary<int, int> deadUserIds, List<int> revivalUserIds, List<int> leaveUserIds)
	{
		if (revivalUserIds.Contains(member.userId)) {
			return true;
		}
		return member.deadDay == 0 && !deadUserIds.ContainsKey(member.userId) && !leaveUserIds.Contains(member.userId);
	}

	/// <summary>
	/// Decides whether the game ends, from the members alive after this turn's deaths and
	/// revivals: counted by alivecountGroupId (1 as citizen, 2 as wolf), no wolf left gives the
	/// village (1), wolves at least as many as citizens give the wolves (2). When the game ends,
	/// a living fox (countYouko) adds the fox group (3) and living lovers add the lovers (4).
	/// Members whose character has termAddwin get an extra win by how they ended.
	/// </summary>
	private void checkEndGame(Dictionary<int, int> deadUserIds, List<ExTalentData> exTalents)
	{
		winGroupIds.Clear();
		addWinUserIds.Clear();

		List<int> revivalUserIds = new List<int>();
		List<int> leaveUserIds = new List<int>();
		List<int> reserveWinUserIds = new List<int>();
		foreach (ExTalentData exTalent in exTalents) {
			if (exTalent.exTalentKey == (int)GameConst.EXTALENTKEY.REVIVAL) {
				revivalUserIds.Add(exTalent.userId);
			} else if (exTalent.exTalentKey == (int)GameConst.EXTALENTKEY.PRESENT_WIN) {
				leaveUserIds.Add(exTalent.userId);
				reserveWinUserIds.Add(exTalent.userId);
			}
		}

		int countCitizen = 0;
		int countWolf = 0;
		int countYouko = 0;
		bool aliveKoibito = false;
		foreach (RoomMemberObject member in joinMember.Values) {
			if (member.userId <= -1 || member.realCharaId <= 0) {
				continue;
			}
			if (!isAliveAfter(member, deadUserIds, revivalUserIds, leaveUserIds)) {
				continue;
			}
			MasterCharacter.MasterCharacterData data = MasterCharacter.Instance.GetData(member.realCharaId);
			if (data.alivecountGroupId == 1) {
				countCitizen++;
			} else if (data.alivecountGroupId == 2) {
				countWolf++;
			}
			countYouko += data.countYouko;
			aliveKoibito |= member.subCharaId > 0 && MasterCharacter.Instance.GetData(member.subCharaId).groupId == (int)GameConst.ROLE_GROUP.KOIBITO;
		}

		if (countWolf == 0) {
			winGroupIds.Add((int)GameConst.ROLE_GROUP.MURABITO);
		} else if (countWolf >= countCitizen) {
			winGroupIds.Add((int)GameConst.ROLE_GROUP.SYOUNYUSHA);
		}
		if (winGroupIds.Count == 0) {
			return;
		}
		if (countYouko > 0) {
			winGroupIds.Add((int)GameConst.ROLE_GROUP.MUSUME);
		}
		if (aliveKoibito) {
			winGroupIds.Add((int)GameConst.ROLE_GROUP.KOIBITO);
		}

		foreach (RoomMemberObject member in joinMember.Values) {
			if (member.userId <= -1 || member.realCharaId <= 0) {
				continue;
			}
			bool alive = isAliveAfter(member, deadUserIds, revivalUserIds, leaveUserIds);
			int deadType = deadUserIds.ContainsKey(member.userId) ? deadUserIds[member.userId] : member.deadType;
			bool addWin = member.addWinReserve || reserveWinUserIds.Contains(member.userId);
			switch ((GameConst.ADDWIN)MasterCharacter.Instance.GetData(member.realCharaId).termAddwin) {
				case GameConst.ADDWIN.WIN_EXECUTE:
					addWin |= !alive && deadType == (int)GameConst.DEADTYPE.VOTE;
					break;
				case GameConst.ADDWIN.WIN_ATTACKED:
					addWin |= !alive && deadType == (int)GameConst.DEADTYPE.WOLF;
					break;
				case GameConst.ADDWIN.WIN_DEATH:
					addWin |= !alive;
					break;
				case GameConst.ADDWIN.WIN_ALIVE:
					addWin |= alive;
					break;
			}
			if (addWin && !addWinUserIds.Contains(member.userId)) {
				addWinUserIds.Add(member.userId);
			}
		}
	}

	/// <summary>
	/// Once a winner is known, marks every member. The last group in winGroupIds is the winner
	/// (getWinGroupId; a fox, lovers or zombie win is played as a reversal of the one before it):
	/// WIN for its members (for the lovers, a member whose sub character is a lover), DRAW for all
	/// when nobody won (201), LOSE otherwise.
	/// </summary>
	private void SetWinMembers()
	{
		if (winGroupIds.Count == 0) {
			return;
		}
		int winGroupId = getWinGroupId();
		foreach (RoomMemberObject member in joinMember.Values) {
			if (member.userId <= -1 || member.realCharaId <= 0) {
				continue;
			}
			GameConst.GAMERESULT result = GameConst.GAMERESULT.LOSE;
			if (winGroupId == (int)GameConst.ROLE_GROUP.JUZINRO) {
				result = GameConst.GAMERESULT.DRAW;
			}
			if (MasterCharacter.Instance.GetData(member.realCharaId).groupId == winGroupId) {
				result = GameConst.GAMERESULT.WIN;
			}
			if (member.subCharaId > 0 && MasterCharacter.Instance.GetData(member.subCharaId).groupId == winGroupId) {
				result = GameConst.GAMERESULT.WIN;
			}
			member.SetResult(result, addWinUserIds.Contains(member.userId));
			// A local game credits each player's points and game (won or not) to the saved players.
			if (TemporaryData.Instance.IsLocalGame()) {
				UserLocalUser.Instance.UpdateData(member.userId, getResultPoint(member.userId, member.realCharaId, member.subCharaId), member.gameResult == GameConst.GAMERESULT.WIN || member.addWin ? 1 : -1);
			}
			// A friend game credits each real member's friend record, which the record dialog shows.
			if (TemporaryData.Instance.IsFriendGame() && !devComUserIds.Contains(member.userId)) {
				Record.Instance.UpdateFriendResult(member.userId, member.userName, (int)TemporaryData.Instance.currentGameMode, MasterCharacter.Instance.GetData(member.realCharaId).groupId, member.gameResult, getResultPoint(member.userId, member.realCharaId, member.subCharaId));
			}
		}
		if (TemporaryData.Instance.IsLocalGame()) {
			UserLocalUser.Instance.Save();
		}
	}
	#endregion

	#region RESULT_POINT
	// The four parts DialogRoomResultPointDetail shows; their sum is the point the result and the
	// game log carry. pointWin is the only point value in the master data.
	private bool isResultWin(int userId)
	{
		return joinMember.ContainsKey(userId) && joinMember[userId].gameResult == GameConst.GAMERESULT.WIN;
	}

	// 勝利ポイント: 勝った役職の pointWin
	private int getResultWinPoint(int userId)
	{
		if (!isResultWin(userId)) {
			return 0;
		}
		return MasterCharacter.Instance.GetData(joinMember[userId].realCharaId).pointWin;
	}

	// 勝利ボーナス: 勝ったときのサブ役職の pointWin
	private int getResultWinBonus(int userId, int realCharaId, int subCharaId)
	{
		if (!isResultWin(userId) || subCharaId <= 0) {
			return 0;
		}
		return MasterCharacter.Instance.GetData(subCharaId).pointWin;
	}

	// 生存ボーナス: 勝って生き残った (the master data has no value for it: 1 point)
	private int getResultAliveBonus(int userId)
	{
		if (!isResultWin(userId) || joinMember[userId].deadDay != 0) {
			return 0;
		}
		return 1;
	}

	// 追加勝利ボーナス: 追加勝利した役職の pointWin
	private int getResultAddWinBonus(int userId, int realCharaId)
	{
		if (!joinMember.ContainsKey(userId) || !joinMember[userId].addWin || realCharaId <= 0) {
			return 0;
		}
		return MasterCharacter.Instance.GetData(realCharaId).pointWin;
	}

	private int getResultPoint(int userId, int realCharaId, int subCharaId)
	{
		return getResultWinPoint(userId) + getResultWinBonus(userId, realCharaId, subCharaId) + getResultAliveBonus(userId) + getResultAddWinBonus(userId, realCharaId);
	}
	#endregion

	#region ROOM_LOG
	// TurnChecker のログと同じ書式: action,actor,target,value.
	private void appendRoomLog(GameConst.ACTION action, int actionUserId, int targetUserId)
	{
		sb.Append((int)action);
		sb.Append(",");
		sb.Append(actionUserId);
		sb.Append(",");
		sb.Append(targetUserId);
		sb.Append(",");
		sb.Append(0);
		sb.Append(".");
	}
	#endregion

	#region MEMBER
	// プールから取り出すか、新しく作る
	private RoomMemberObject GetMemberObject()
	{
		RoomMemberObject memberObject;
		if (poolMemberObject.Count > 0) {
			memberObject = poolMemberObject[poolMemberObject.Count - 1];
			poolMemberObject.RemoveAt(poolMemberObject.Count - 1);
		} else {
			memberObject = Instantiate(prefab_memberObject);
			memberObject.transform.SetParent(ofs_members, false);
		}
		memberObject.gameObject.SetActive(true);
		return memberObject;
	}

	/// <summary>
	/// -2 is the GM, -4/-5/-6 the CO, vote and wolf-talk filters; every other id is a member of
	/// the room, placed in the next slot.
	/// </summary>
	private void CreateMember(int userId, string userName, int playerId, int hopeCharaId, int hopeSubCharaId, string encodeRecordData, float animationTime = 0f, int nguiOffset = 0)
	{
		RoomMemberObject memberObject = GetMemberObject();
		memberObject.Set(gameObject, userId, playerId, hopeCharaId, hopeSubCharaId, userName, encodeRecordData);
		if (userId == -2 || userId == -4 || userId == -5 || userId == -6) {
			if (userId == -2) {
				gmMemberObject = memberObject;
			} else if (userId == -4) {
				filterCOMemberObject = memberObject;
			} else if (userId == -5) {
				filterVoteMemberObject = memberObject;
			} else {
				filterWolfMemberObject = memberObject;
			}
			memberObject.gameObject.SetActive(false);
			return;
		}
		if (joinMember.ContainsKey(userId)) {
			DestroyMember(userId, 0f);
		}
		int index = joinMember.Count;
		memberObject.SetIndex(index);
		joinMember.Add(userId, memberObject);
		if (nguiOffset != 0) {
			memberObject.AddNguiOffset(nguiOffset);
		}
		Vector3 position = Vector3.right * index * MEMBER_OBJECT_SPAN;
		memberObject.transform.localPosition = position;
		memberObject.SetOrgPosition(position);
		if (animationTime > 0) {
			memberObject.FrameOut(0, null);
			memberObject.FrameIn(animationTime, 0f);
		}
	}

	private void DestroyMember(int userId, float animationTime)
	{
		if (!joinMember.ContainsKey(userId)) {
			return;
		}
		RoomMemberObject memberObject = joinMember[userId];
		joinMember.Remove(userId);
		memberObject.SetDelete();
		memberObject.FrameOut(animationTime, (int uid, float duration) => {
			memberObject.gameObject.SetActive(false);
			poolMemberObject.Add(memberObject);
		});

		// 残りを詰める
		int index = 0;
		foreach (int memberUserId in new List<int>(joinMember.Keys)) {
			UpdateMemberPosition(memberUserId, index, animationTime > 0, animationTime, 0f, true);
			index++;
		}
	}

	/// <summary>
	/// Puts a member in slot index (140 units apart). With updateIndex the slot also becomes the
	/// member's index, the order later turns sort by.
	/// </summary>
	private void UpdateMemberPosition(int userId, int index, bool move, float duration, float delay, bool updateIndex)
	{
		if (!joinMember.ContainsKey(userId)) {
			return;
		}
		RoomMemberObject memberObject = joinMember[userId];
		if (updateIndex) {
			memberObject.SetIndex(index);
		}
		Vector3 position = Vector3.right * index * MEMBER_OBJECT_SPAN;
		memberObject.SetOrgPosition(position);
		if (move && duration > 0) {
			memberObject.transform.DOLocalMove(position, duration).SetDelay(delay).SetEase(AcValue.moveEase);
		} else {
			memberObject.transform.localPosition = position;
		}
	}
	#endregion

	#region COMMAND
	private void HideCommand()
	{
		btn_prepare_join.gameObject.SetActive(false);
		btn_prepare_join_cancel.gameObject.SetActive(false);
		btn_play_start.gameObject.SetActive(false);
		btn_command_exit.gameObject.SetActive(false);
		btn_command_result.gameObject.SetActive(false);
		btn_next_hope.gameObject.SetActive(false);
		btn_filter_comment.gameObject.SetActive(false);
		btn_filter_comment_cancel.gameObject.SetActive(false);
	}

	/// <summary>
	/// Shows the commands the current state allows. Local games have only the result, at the end.
	/// </summary>
	private void UpdateCommandArea()
	{
		HideCommand();
		if (TemporaryData.Instance.IsLocalGame()) {
			btn_command_result.gameObject.SetActive(currentStateGame == STATE_GAME.END);
			return;
		}
		bool matching = currentStateGame == STATE_GAME.PREPARE || currentStateGame == STATE_GAME.MATCHING;
		bool end = currentStateGame == STATE_GAME.END || currentStateGame == STATE_GAME.LOG;
		if (matching) {
			btn_prepare_join.gameObject.SetActive(!joinGame && !requestJoinGame);
			btn_prepare_join_cancel.gameObject.SetActive(joinGame && !photonOwner);
			btn_play_start.gameObject.SetActive(photonOwner && joinGame && roomLeastPlayer <= currentJoinNum);
		}
		btn_command_exit.gameObject.SetActive(matching || end || !joinGame);
		btn_command_result.gameObject.SetActive(currentStateGame == STATE_GAME.END);
		btn_next_hope.gameObject.SetActive(currentStateGame == STATE_GAME.END && joinGame);
		btn_filter_comment.gameObject.SetActive((isGameStart || end) && !filterSelecting);
		btn_filter_comment_cancel.gameObject.SetActive(filterSelecting);
		// フィルター中はフィルター対象を、夕方は投票できる間だけメンバーを選べる
		if (filterSelecting) {
			CheckMemberSelected(GameConst.TALENT_USE.FILTER);
		} else if (currentStateGame == STATE_GAME.EVENING) {
			bool vote = joinGame && isAlive && joinMember[ownUserId].enableVoteSelect(currentTurnDay);
			CheckMemberSelected(vote ? GameConst.TALENT_USE.NONE : GameConst.TALENT_USE.CLEAR);
		}
	}

	/// <summary>
	/// The talent a member uses tonight, from its role: all wolves attack (the greedy wolf with
	/// its double attack), the dog picks an owner on day 1 and bites afterwards, every other role
	/// uses the talent of the same number.
	/// </summary>
	private GameConst.TALENT_USE getCurrentUseTalentId(int userId, GameConst.TALENT_MASTER talentId)
	{
		if (talentId == GameConst.TALENT_MASTER.WOLF_GREED) {
			return GameConst.TALENT_USE.WOLF_GOUYOKU;
		}
		if (JrUtility.isTalentWolf(talentId)) {
			return GameConst.TALENT_USE.RADE;
		}
		if (talentId == GameConst.TALENT_MASTER.DOG) {
			return currentTurnDay <= 1 ? GameConst.TALENT_USE.DOG_OWNER : GameConst.TALENT_USE.DOG_BITE;
		}
		if (talentId == GameConst.TALENT_MASTER.WITCH) {
			return GameConst.TALENT_USE.WITCH_NOUSE;
		}
		return (GameConst.TALENT_USE)talentId;
	}

	/// <summary>
	/// Whether the member can use this talent now: alive with a choice still open, for a member
	/// acting in the village group no elder dead, and each talent's own limits.
	/// </summary>
	private bool enableCommandEx(int userId, GameConst.TALENT_USE useTalentId)
	{
		if (!joinMember.ContainsKey(userId)) {
			return false;
		}
		RoomMemberObject member = joinMember[userId];
		if (useTalentId == GameConst.TALENT_USE.TAKEALONG) {
			// 死亡した日の後追い選択
			return member.deadDay == currentTurnDay && member.enableTalentSelect(currentTurnDay);
		}
		if (member.deadDay != 0 || useTalentId == GameConst.TALENT_USE.NONE || useTalentId == GameConst.TALENT_USE.CLEAR) {
			return false;
		}
		if (!member.enableTalentSelect(currentTurnDay)) {
			return false;
		}
		if (JrUtility.isUseTalentWolf(useTalentId)) {
			// 病人を襲撃した翌日は襲撃できない
			return daySickWolf != currentTurnDay;
		}
		// 長老の死亡後は市民陣営として動く役職の能力が無効 (RoomMemberObject.ElderDead と同じ対象)
		if (dayDeadElder > 0 && member.actGroupId == 1 && useTalentId != GameConst.TALENT_USE.LOCAL_DOUBT_WOLF && useTalentId != GameConst.TALENT_USE.LOCAL_ATTEND_WOLF) {
			return false;
		}
		switch (useTalentId) {
			case GameConst.TALENT_USE.DOG_BITE:
				return member.dogOwnerUserId > 0 && joinMember.ContainsKey(member.dogOwnerUserId) && joinMember[member.dogOwnerUserId].deadDay == 0;
			case GameConst.TALENT_USE.WOLF_RIVIVE_FAKE:
				return member.deadSuspendedStatus == GameConst.SUSPENDDEADSTATUS.RESERVE;
			case GameConst.TALENT_USE.WITCH_POISON:
			case GameConst.TALENT_USE.WITCH_RAISE:
			case GameConst.TALENT_USE.WITCH_NOUSE:
				return currentTurnDay > 1 && JrUtility.getWitchCount(member.talentTargetList)[useTalentId] > 0;
			case GameConst.TALENT_USE.PRESENT:
				foreach (RoomMemberObject other in joinMember.Values) {
					if (other.userId > 0 && other.userId != userId && other.deadDay == 0 && !other.isPresented) {
						return true;
					}
				}
				return false;
		}
		return true;
	}

	/// <summary>
	/// Opens the choice a talent needs before its target: the witch's potions, the revive wolf's
	/// fake death, the talented wolf's silence, or skipping for the guards, murderer and dog.
	/// Every other talent goes straight to target selection.
	/// </summary>
	private void OpenTalentBranch(int userId, GameConst.TALENT_USE useTalentId)
	{
		if (!joinMember.ContainsKey(userId) || !enableCommandEx(userId, useTalentId)) {
			return;
		}
		RoomMemberObject member = joinMember[userId];
		GameConst.TALENT_MASTER talentId = member.realTalentId;
		if (talentId == GameConst.TALENT_MASTER.WITCH) {
			dialog_room_talent_witch.SetInfo(userId, member.talentTargetList);
			dialog_room_talent_witch.OpenDialog();
		} else if (talentId == GameConst.TALENT_MASTER.WOLF_RIVIVE && currentTurnDay > 1 && member.deadSuspendedStatus == GameConst.SUSPENDDEADSTATUS.RESERVE) {
			dialog_room_talent_rivivewolf.SetInfo(userId, GameConst.TALENT_USE.WOLF_RIVIVE_FAKE, enableCommandEx(userId, GameConst.TALENT_USE.WOLF_RIVIVE_FAKE));
			dialog_room_talent_rivivewolf.OpenDialog();
		} else if (JrUtility.isTalentWolf(talentId) && currentTurnDay > 1 && isAliveTalentedWolf()) {
			dialog_room_talent_talentwolf.SetInfo(userId, GameConst.TALENT_USE.WOLF_TALENTED_SILENT);
			dialog_room_talent_talentwolf.OpenDialog();
		} else if (useTalentId == GameConst.TALENT_USE.HOLYGUARD || useTalentId == GameConst.TALENT_USE.MIKOGUARD || useTalentId == GameConst.TALENT_USE.MURDER || useTalentId == GameConst.TALENT_USE.DOG_BITE) {
			dialog_room_talent_nouse.SetInfo(userId, useTalentId);
			dialog_room_talent_nouse.OpenDialog();
		}
		currentUseTalentId = useTalentId;
		CheckMemberSelected(userId, useTalentId);
	}

	// 能ある人狼が生きているか
	private bool isAliveTalentedWolf()
	{
		foreach (RoomMemberObject member in joinMember.Values) {
			if (member.deadDay == 0 && member.realTalentId == GameConst.TALENT_MASTER.WOLF_TALENTED) {
				return true;
			}
		}
		return false;
	}

	// 能力を使わない (対象は本人として記録)
	private void ConfirmTalentNoUse(int useUserId, GameConst.TALENT_USE noUseTalentId, GameConst.TALENT_USE talentId)
	{
		AddDevStateLogs("不使用 " + useUserId + "," + noUseTalentId + "," + talentId);
		ExecTalent(useUserId, noUseTalentId, useUserId, 0);
	}

	// 仮死
	private void ConfirmTalentRiviveWolf(int useUserId, GameConst.TALENT_USE useTalentId)
	{
		ExecTalent(useUserId, useTalentId, useUserId, 0);
	}

	private void SwitchBranchWitchPoison()
	{
		dialog_room_talent_witch.CloseDialog();
		currentUseTalentId = GameConst.TALENT_USE.WITCH_POISON;
		CheckMemberSelected(ownUserId, currentUseTalentId);
	}

	private void SwitchBranchWitchRaise()
	{
		dialog_room_talent_witch.CloseDialog();
		currentUseTalentId = GameConst.TALENT_USE.WITCH_RAISE;
		CheckMemberSelected(ownUserId, currentUseTalentId);
	}
	#endregion

	#region DIALOG
	private void CloseAllDialogs()
	{
		dialog_confirm_comment.CloseDialog();
		dialog_system.CloseDialog();
		dialog_selectCharaDetail.CloseDialog();
		dialog_room_player_select.CloseDialog();
		dialog_room_chara_select.CloseDialog();
		dialog_room_targetplayer_select.CloseDialog();
		dialog_room_talent_nouse.CloseDialog();
		dialog_room_talent_witch.CloseDialog();
		dialog_room_talent_rivivewolf.CloseDialog();
		dialog_room_talent_talentwolf.CloseDialog();
		dialog_room_confirm_talent.CloseDialog();
		dialog_room_talent_theme.CloseDialog();
		dialog_room_rade_importance.CloseDialog();
		dialog_room_menu.CloseDialog();
		dialog_room_rule.CloseDialog();
		dialog_room_rule_local.CloseDialog();
		dialog_room_config.CloseDialog();
		dialog_room_glossary.CloseDialog();
		dialog_charaDetail.CloseDialog();
	}

	private void CloseResultDialogs()
	{
		dialog_room_result.CloseDialog();
		dialog_room_resultRecord.CloseDialog();
		dialog_room_result_chara_detail_sub.CloseDialog();
		dialog_room_result_point_detail.CloseDialog();
	}
	#endregion
}
