/*
 * Runs the start of a match and the acts that follow: it assigns characters to the members, plays
 * the role-check and prologue sequences, sends and logs votes and talents, and changes scene on
 * leaving the room. StartGame checks the head count and starts _StartGame, which writes the final
 * player count and playable character list to the room and hands that list to DecideCharacter.
 * DecideCharacter applies the assignment at once in a local game or sends it by RPC otherwise. The
 * coroutines wait on HTTP callbacks and room check events by polling shared flags such as
 * enumWait, enumRC and enableTurnProgress. Room-log records are built in the shared sb field and
 * sent through HttpConnecter.ConnectRoomLog.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.Text;

public partial class RoomController : SceneBehaviour {
	//==============================================================================
	// メソッド
	//==============================================================================
	private void ChangeScene(GameConst.ROOMEXITMODE exitMode) {
		SoundManager.StopBGM();
		// Set back to true when leaving; _ShowRoleCheck clears it when a match begins.
		TemporaryData.Instance.flagPlaySeAtRoomScene = true;

		// The last room id is cleared before Save so the cleared value is what gets stored.
		UserStatus.Instance.clearLastRoomId();
		UserStatus.Instance.Save();

		TemporaryData.Instance.enterRoomId	= 0;
		TemporaryData.Instance.joinRoomId	= 0;

		// 広告
		Zensatra.Ad.AdManager.instance.SetVisible(TemporaryData.Instance.flagShowBannerAd);
		// The default ad instance follows flagShowBannerAd, while the instance fetched by name is
		// hidden on every exit.
		Zensatra.Ad.AdManager.GetInstance("zensatra").SetVisible(false);
		UIForward.Instance.SetDeviceInfosPosition(true);

		// ローカルはスリープ。途中退出してもスリープ
		if (TemporaryData.Instance.IsLocalGame()) {
			Screen.sleepTimeout = SleepTimeout.SystemSetting;
		}

		if (exitMode == GameConst.ROOMEXITMODE.TO_LOBBY) {
			TemporaryData.Instance.roomExitMode = GameConst.ROOMEXITMODE.NONE;
			SceneController.instance.NextScene(SceneController.SCENE.LOBBY);
		}
		else if (exitMode == GameConst.ROOMEXITMODE.TO_LOCAL_RETRY) {
			TemporaryData.Instance.flagLocalRetry		= true;
			// Only the retry path keeps a non-NONE exit mode, together with flagLocalRetry, for
			// the lobby scene to read; every other path resets it to NONE.
			TemporaryData.Instance.roomExitMode			= GameConst.ROOMEXITMODE.TO_LOCAL_RETRY;
			SceneController.instance.NextScene(SceneController.SCENE.LOBBY);
		}
		else if (exitMode == GameConst.ROOMEXITMODE.TO_TITLE) {
			TemporaryData.Instance.roomExitMode = GameConst.ROOMEXITMODE.NONE;
			SceneController.instance.NextScene(SceneController.SCENE.TITLE);
		}
		else {
			// Any other mode, NONE included, is handled exactly like TO_TITLE.
			TemporaryData.Instance.roomExitMode = GameConst.ROOMEXITMODE.NONE;
			SceneController.instance.NextScene(SceneController.SCENE.TITLE);
		}
	}

	// ゲーム開始！
	private void StartGame() {
		// roomLeastPlayer is a hard minimum and rulePlayerNum the configured count. Example: with
		// a minimum of 4 and a setting of 6, 3 members are refused, 5 members get a YES/NO prompt
		// whose YES starts _StartGame, and 6 start at once.
		if (currentJoinNum < roomLeastPlayer) {
			dialog_roomForward.ShowDialog("設定した人数が揃っていないため、\n開始できません");
			return;
		}

		if (currentJoinNum < rulePlayerNum) {
			dialog_roomForward.ShowDialog("設定した人数がそろっていませんが、\n開始しますか？", DialogRoomForward.ButtonText.YES, DialogRoomForward.ButtonText.NO, () => StartCoroutine(_StartGame()));
		}
		else {
			StartCoroutine(_StartGame());
		}
	}

	/// <summary>
	/// Finalises the room rules and runs the assignment. The body has no yield return, so once past
	/// the guard it runs to the end inside the StartCoroutine call.
	/// </summary>
	private IEnumerator _StartGame() {
		if (enableConnectCommon == false) {
			yield break;
		}
		// enableConnectCommon is both the guard and the busy flag: it stays false while the rules
		// are written and the assignment is made, and any call arriving meanwhile returns at once.
		enableConnectCommon = false;
			

		int[] charaList = JrPhotonUtility.GetRoomRuleCharacter();
		// The room's player count is overwritten with the real head count, and the character list
		// is trimmed to what getRoomPlayableCharacterList allows for that count. The same trimmed
		// list goes both back to the room and into DecideCharacter, so the two stay in step.
		JrPhotonUtility.UpdateRoomRulePlayerNum(currentJoinNum);
		List<int> validCharaList = JrUtility.getRoomPlayableCharacterList(charaList, currentJoinNum);
		JrPhotonUtility.UpdateRoomRuleCharacter(validCharaList.ToArray());

		// 配役決め
		DecideCharacter(validCharaList.ToArray());

		// The room is flagged as in game only after the assignment has been applied or sent.
		JrPhotonUtility.SetRoomInGame();
		enableConnectCommon = true;
	}

	/// <summary>
	/// Maps each member with a positive userId to one main character, hands the sub characters to
	/// distinct members, and pairs up holders of charaIds 7, 23 and 29/30. appointedCharaList holds
	/// one entry per slot, so repeats mean several players share a character. Wishes are honoured
	/// first when the hope rule is on, and every remaining slot is dealt at random.
	/// </summary>
	private void DecideCharacter(int[] appointedCharaList) {
		// key:userId value:charaId
		Dictionary<int, int> validJoinMember = new Dictionary<int, int>();
		Dictionary<int, int> validSubJoinMember = new Dictionary<int, int>();
		Dictionary<int, List<int>> buddyCandidates = new Dictionary<int, List<int>>();
		List<int> charaList = new List<int>();
		List<int> subCharaList = new List<int>();
		Dictionary<int, int> wishedCharaNum = new Dictionary<int, int>();
		List<int> userIdList = new List<int>();

		foreach (RoomMemberObject ta in joinMember.Values) {
			if (ta.userId <= 0) continue;
			userIdList.Add(ta.userId);
		}

		// Splits the slots into a main and a sub pool by the master data's subCharacter flag, and
		// counts the slots per charaId across both pools. Example: {2,2,5}, where 5 is a sub
		// character, gives charaList [2,2], subCharaList [5] and wishedCharaNum {2:2, 5:1}.
		for (int i = 0; i < appointedCharaList.Length; i++) {
			MasterCharacter.MasterCharacterData charaData = MasterCharacter.Instance.GetData(appointedCharaList[i]);
			if (charaData.subCharacter) {
				subCharaList.Add(charaData.charaId);
			}
			else {
				charaList.Add(charaData.charaId);
			}
			if (!wishedCharaNum.ContainsKey(charaData.charaId)) {
				wishedCharaNum.Add(charaData.charaId, 0);
			}
			wishedCharaNum[charaData.charaId] += 1;
		}

		// The rule value 1 turns wishes on. Each member has a single hopeCharaId, so a user
		// appears in at most one wish list.
		if (JrUtility.getRoomRules(ruleList, GameConst.RULEID.HOPE_CHARACTER) == 1) {
			// key:charaId value:userIds
			Dictionary<int, List<int>> hopedCharaList = new Dictionary<int, List<int>>();
			foreach (RoomMemberObject ta in joinMember.Values) {
				if (ta.hopeCharaId > 0) {
					if (!hopedCharaList.ContainsKey(ta.hopeCharaId)) {
						hopedCharaList.Add(ta.hopeCharaId, new List<int>());
					}
					hopedCharaList[ta.hopeCharaId].Add(ta.userId);
				}
			}

			foreach (int hopeCharaId in hopedCharaList.Keys) {
				// 今回選ばれた中に希望キャラの枠がある
				if (wishedCharaNum.ContainsKey(hopeCharaId) && hopedCharaList[hopeCharaId].Count <= wishedCharaNum[hopeCharaId]) {
					wishedCharaNum[hopeCharaId] -= hopedCharaList[hopeCharaId].Count;
					for (int i = 0; i < hopedCharaList[hopeCharaId].Count; i++) {
						int userId = hopedCharaList[hopeCharaId][i];
						// A charaId sits in the main pool or the sub pool, and the grant goes to
						// the matching map. Removing one copy per grant keeps the pools equal to
						// the slots still free.
						if (charaList.Contains(hopeCharaId)) {
							validJoinMember.Add(userId, hopeCharaId);
							charaList.Remove(hopeCharaId);
							// for buddy
							CheckBuddyUserIds(buddyCandidates, hopeCharaId, userId);
						}
						if (subCharaList.Contains(hopeCharaId)) {
							validSubJoinMember.Add(userId, hopeCharaId);
							subCharaList.Remove(hopeCharaId);
							// for subchara buddy
							CheckBuddyUserIds(buddyCandidates, hopeCharaId, userId);
						}
					}
				}
				// 今回選ばれた中に希望キャラの枠が無く、希望者多数のため抽選
				else if (wishedCharaNum.ContainsKey(hopeCharaId)) {
					// A wished character that is not in this match is skipped here and its
					// wishers are dealt at random below. If it is in the match, exactly as many winners
					// as there are slots are drawn, and each winner is removed so nobody is drawn
					// twice.
					for (int i = 0; i < wishedCharaNum[hopeCharaId]; i++) {
						// A random index into the wishers still left. Removing the winner at once
						// keeps them from being drawn twice. Wishers who are not drawn keep no
						// claim and go to the random deal below.
						int index = Utility.getRandom(0, hopedCharaList[hopeCharaId].Count);
						int userId = hopedCharaList[hopeCharaId][index];
						hopedCharaList[hopeCharaId].Remove(userId);
						if (charaList.Contains(hopeCharaId)) {
							validJoinMember.Add(userId, hopeCharaId);
							charaList.Remove(hopeCharaId);
							// for buddy
							CheckBuddyUserIds(buddyCandidates, hopeCharaId, userId);
						}
						if (subCharaList.Contains(hopeCharaId)) {
							validSubJoinMember.Add(userId, hopeCharaId);
							subCharaList.Remove(hopeCharaId);
							// for subchara buddy
							CheckBuddyUserIds(buddyCandidates, hopeCharaId, userId);
						}
					}
				}
			}
		}

		// Every member with a positive userId who has no main character yet takes a random one
		// from what is left. RemoveAt takes the character out of the pool, so no slot is dealt
		// twice.
		foreach (RoomMemberObject ta in joinMember.Values) {
			int userId = ta.userId;
			if (userId <= 0) continue;
			if (validJoinMember.ContainsKey(userId)) continue;
			int index = Utility.getRandom(0, charaList.Count);
			int charaId = charaList[index];
			charaList.RemoveAt(index);
			validJoinMember.Add(userId, charaId);
			CheckBuddyUserIds(buddyCandidates, charaId, userId);
		}

		// The list is rebuilt here to hold only members without a sub character, so a member who
		// won a sub character by wish cannot receive a second one.
		userIdList.Clear();
		foreach (RoomMemberObject ta in joinMember.Values) {
			int userId = ta.userId;
			if (userId <= 0) continue;
			if (validSubJoinMember.ContainsKey(userId)) continue;
			userIdList.Add(userId);
		}
		// Each remaining sub character goes to a different random member; the chosen member is
		// removed from the list before the next draw.
		for (int i = 0; i < subCharaList.Count; i++) {
			int userId = userIdList[Utility.getRandom(0, userIdList.Count)];
			userIdList.Remove(userId);
			validSubJoinMember.Add(userId, subCharaList[i]);
			// for subchara buddy
			CheckBuddyUserIds(buddyCandidates, subCharaList[i], userId);
		}

		// Both lists are flat triples [tag, userA, userB]. They are read back three entries at a
		// time below, and the same lists are sent in the RPC.
		var buddyUserIds = new List<int>();
		var buddySubUserIds = new List<int>();
		foreach (int buddyCharaId in buddyCandidates.Keys) {
			// The holders are shuffled, then taken in consecutive pairs. The tag is 0 when the
			// list has fewer than 3 entries, otherwise 1 plus the pair index. Example: four
			// holders shuffled to [u3,u1,u4,u2] give [1,u3,u1, 2,u4,u2]; two holders give
			// [0,u1,u2]; with three, one pair is formed and the third holder is left without a
			// partner.
			if (buddyCharaId == 7) {
				Utility.ShuffleArray<int>(buddyCandidates[buddyCharaId]);
				for (int buddyIdIndex = 0; buddyIdIndex < buddyCandidates[buddyCharaId].Count/2; buddyIdIndex++) {
					if (buddyCandidates[buddyCharaId].Count >= 3) {
						buddyUserIds.Add(1 + buddyIdIndex);
					}
					else {
						buddyUserIds.Add(0);
					}
					buddyUserIds.Add(buddyCandidates[buddyCharaId][buddyIdIndex*2]);
					buddyUserIds.Add(buddyCandidates[buddyCharaId][buddyIdIndex*2 + 1]);
				}
			}
			// Same pairing as above, but for a sub character, so the triples go to
			// buddySubUserIds.
			if (buddyCharaId == 23) {
				Utility.ShuffleArray<int>(buddyCandidates[buddyCharaId]);
				for (int buddyIdIndex = 0; buddyIdIndex < buddyCandidates[buddyCharaId].Count/2; buddyIdIndex++) {
					if (buddyCandidates[buddyCharaId].Count >= 3) {
						buddySubUserIds.Add(1 + buddyIdIndex);
					}
					else {
						buddySubUserIds.Add(0);
					}
					buddySubUserIds.Add(buddyCandidates[buddyCharaId][buddyIdIndex*2]);
					buddySubUserIds.Add(buddyCandidates[buddyCharaId][buddyIdIndex*2 + 1]);
				}
			}
			// Here holders of 29 are paired with holders of 30 by position, not with each other.
			// Only the 30 list is shuffled, and the loop runs once per holder of 29. The tag rule
			// looks at the size of the 29 list.
			if (buddyCharaId == 29) {
				Utility.ShuffleArray<int>(buddyCandidates[30]);
				for (int buddyIdIndex = 0; buddyIdIndex < buddyCandidates[buddyCharaId].Count; buddyIdIndex++) {
					if (buddyCandidates[buddyCharaId].Count >= 3) {
						buddyUserIds.Add(1 + buddyIdIndex);
					}
					else {
						buddyUserIds.Add(0);
					}
					buddyUserIds.Add(buddyCandidates[buddyCharaId][buddyIdIndex]);
					buddyUserIds.Add(buddyCandidates[30][buddyIdIndex]);
				}
			}
		}

		// The assignment is applied on this device only in a local game. In a network game the RPC
		// carries the maps and buddy lists, and nothing is applied here.
		bool exec = false;
		if (TemporaryData.Instance.IsLocalGame()) {
			exec = true;
		}
		else {
			JrPhotonHandler.Instance.CallRPCStartGame(this.ownUserId, validJoinMember, validSubJoinMember, buddyUserIds, buddySubUserIds);
		}

		if (exec) {
			foreach (int userId in validJoinMember.Keys) {
				joinMember[userId].SetChara(validJoinMember[userId]);
			}
			foreach (int userId in validSubJoinMember.Keys) {
				joinMember[userId].SetSubChara(validSubJoinMember[userId]);
			}
			// Walks the triples: the tag at offset 0 is passed with each side of the pair, and
			// both members get each other, so the link is set from both sides.
			for (int buddyListIndex = 0; buddyListIndex < buddyUserIds.Count / 3; buddyListIndex++) {
				int buddyCharaId = buddyUserIds[buddyListIndex * 3];
				joinMember[buddyUserIds[buddyListIndex * 3 + 1]].SetBuddy(buddyUserIds[buddyListIndex * 3 + 2], buddyCharaId);
				joinMember[buddyUserIds[buddyListIndex * 3 + 2]].SetBuddy(buddyUserIds[buddyListIndex * 3 + 1], buddyCharaId);
			}
			for (int buddyListIndex = 0; buddyListIndex < buddySubUserIds.Count / 3; buddyListIndex++) {
				int buddyCharaId = buddySubUserIds[buddyListIndex * 3];
				joinMember[buddySubUserIds[buddyListIndex * 3 + 1]].SetSubBuddy(buddySubUserIds[buddyListIndex * 3 + 2], buddyCharaId);
				joinMember[buddySubUserIds[buddyListIndex * 3 + 2]].SetSubBuddy(buddySubUserIds[buddyListIndex * 3 + 1], buddyCharaId);
			}
		}

		// ログ吐いておく
		if (exec == false) {
			// Each record has the form "event,0,userId,charaId" and ends with "."; records are
			// joined end to end into one string.
			sb = new StringBuilder();
			foreach (int userId in validJoinMember.Keys) {
				sb.Append((int)GameConst.ROOMLOG_EVENT.FIRST_CHARACTER);
				sb.Append(",");
				sb.Append(0);
				sb.Append(",");
				sb.Append(userId);
				sb.Append(",");
				sb.Append(validJoinMember[userId]);
				sb.Append(".");
			}
			// This loop writes a FIRST_PLAYER record for every entry of joinMember, with no userId
			// filter, unlike the assignment loops above.
			foreach (RoomMemberObject ta in joinMember.Values) {
				sb.Append((int)GameConst.ROOMLOG_EVENT.FIRST_PLAYER);
				sb.Append(",");
				sb.Append(0);
				sb.Append(",");
				sb.Append(ta.userId);
				sb.Append(",");
				sb.Append(ta.playerId);
				sb.Append(".");
			}

			HttpConnecter.ConnectRoomLog(TemporaryData.Instance.enterRoomId, currentTurnDay, (int)currentStateGame, sb.ToString());
		}
	}

	/// <summary>
	/// Records userId under charaId only for charaIds 7, 23, 29 and 30; any other charaId is
	/// ignored. The lists are created on first use and filled in the order the assignments happen.
	/// </summary>
	private void CheckBuddyUserIds(Dictionary<int, List<int>> buddyCandidates, int charaId, int userId) {
		if (charaId == 7) {
			if (!buddyCandidates.ContainsKey(charaId)) {
				buddyCandidates.Add(charaId, new List<int>());
			}
			buddyCandidates[charaId].Add(userId);
		}
		else if (charaId == 23) {
			if (!buddyCandidates.ContainsKey(charaId)) {
				buddyCandidates.Add(charaId, new List<int>());
			}
			buddyCandidates[charaId].Add(userId);
		}
		else if (charaId == 29) {
			if (!buddyCandidates.ContainsKey(charaId)) {
				buddyCandidates.Add(charaId, new List<int>());
			}
			buddyCandidates[charaId].Add(userId);
		}
		else if (charaId == 30) {
			if (!buddyCandidates.ContainsKey(charaId)) {
				buddyCandidates.Add(charaId, new List<int>());
			}
			buddyCandidates[charaId].Add(userId);
		}
	}

	/// <summary>
	/// Local games apply the vote directly and pass the turn to the next player. Network games send
	/// it by RPC, show a waiting warning, and log it.
	/// </summary>
	private void ExecVote(int targetUserId) {
		if (TemporaryData.Instance.IsLocalGame()) {
			SetWarning_System(GameConst.WARNING_SYSTEM.NONE);
			joinMember[ownUserId].Vote(targetUserId, currentTurnDay);
			joinMember[ownUserId].Comment();
			UpdateMemberMark(0, currentTurnDay);
			CheckMemberSelected(0, GameConst.TALENT_USE.CLEAR);

			ToNextPlayer(GMNarration.STATE.SELECT_NEXT);
		}
		else {
			SetWarning_System(GameConst.WARNING_SYSTEM.WAIT_ACT);
			UpdateCommandArea();
			JrPhotonHandler.Instance.CallRPCVote(this.ownUserId, targetUserId, currentTurnDay);
			// ログ表示オプションオンなら
			if (JrUtility.getRoomRules(ruleList, GameConst.RULEID.VOTE_SHOW) > 0) {
				this.ownComment = joinMember[targetUserId].showGameName + "に投票しました";
				SendComment((int)GMNarration.DESTINATION.MY_TALK_ONLY, GameConst.FRAMETYPE.NORMAL, (int)GameConst.COMMENTTYPE.EACH);
			}

			// Log record "VOTE,voter,target,0.".
			sb = new StringBuilder();
			sb.Append((int)GameConst.ROOMLOG_EVENT.VOTE);
			sb.Append(",");
			sb.Append(this.ownUserId);
			sb.Append(",");
			sb.Append(targetUserId);
			sb.Append(",");
			sb.Append(0);
			sb.Append(".");
			HttpConnecter.ConnectRoomLog(TemporaryData.Instance.enterRoomId, currentTurnDay, (int)currentStateGame, sb.ToString());
		}
	}

	/// <summary>
	/// Closes every talent dialog, then applies or sends the talent, then either plays its effect
	/// or finishes the turn through EndExecTalent.
	/// </summary>
	private void ExecTalent(int useUserId, GameConst.TALENT_USE useTalentId, int targetUserId, int execParam) {
		dialog_room_talent_nouse.CloseDialog();
		dialog_room_talent_witch.CloseDialog();
		dialog_room_talent_rivivewolf.CloseDialog();
		dialog_room_talent_talentwolf.CloseDialog();

		// -1 means no parameter was given, so the user's own createTalentParam supplies one.
		if (execParam == -1) {
			execParam = joinMember[useUserId].createTalentParam();
		}
		// When devTalentUserId is set, the RPC is sent in useUserId's name instead of ownUserId's,
		// both markers are reset, and the method returns without any effect or EndExecTalent call.
		if (devTalentUserId > 0) {
			UpdateCommandArea();
			JrPhotonHandler.Instance.CallRPCTalent(useUserId, targetUserId, useTalentId, currentTurnDay, execParam);
			SendTalentLog(useUserId, useTalentId, targetUserId, execParam);
			devTalentUserId = 0;
			enumWait = false;
		}
		else {
			if (TemporaryData.Instance.IsLocalGame() == true) {
				joinMember[useUserId].Talent(useTalentId, targetUserId, joinMember[targetUserId].showGameName, currentTurnDay, execParam);
			}
			if (TemporaryData.Instance.IsNetworkGame() == true) {
				JrPhotonHandler.Instance.CallRPCTalent(this.ownUserId, targetUserId, useTalentId, currentTurnDay, execParam);
				SendTalentLog(useUserId, useTalentId, targetUserId, execParam);
			}

			// Fortune and steal always play their effect, and EndExecTalent runs after it. Present
			// and outbreak play it only outside local games.
			if (JrUtility.isUseTalentFortune(useTalentId) || useTalentId == GameConst.TALENT_USE.STEAL) {
				StartCoroutine(ShowExecTalent(useUserId, useTalentId, targetUserId, execParam));
			}
			else if (useTalentId == GameConst.TALENT_USE.PRESENT || useTalentId == GameConst.TALENT_USE.OUTBREAK) {
				if (TemporaryData.Instance.IsLocalGame() == false) {
					StartCoroutine(ShowExecTalent(useUserId, useTalentId, targetUserId, execParam));
				}
				else {
					EndExecTalent(useUserId, useTalentId);
				}
			}
			else if (useTalentId == GameConst.TALENT_USE.DOG_OWNER) {
				if (TemporaryData.Instance.IsNetworkGame() == true) {
					// Network games show the dog-owner mark on the target.
					joinMember[targetUserId].ShowDogOwnerMark(true);
				}
				EndExecTalent(useUserId, useTalentId);
			}
			else if (useTalentId == GameConst.TALENT_USE.DOG_BITE) {
				EndExecTalent(useUserId, useTalentId);
			}
			else if (useTalentId == GameConst.TALENT_USE.NEEDLE) {
				if (TemporaryData.Instance.IsNetworkGame() == true) {
					foreach (RoomMemberObject ta in joinMember.Values) {
						// Shows the needle mark on the target and clears it from every other
						// member, so only one mark is ever shown.
						ta.ShowNeedleMark(ta.userId == targetUserId);
					}
				}
				EndExecTalent(useUserId, useTalentId);
			}
			else if (useTalentId == GameConst.TALENT_USE.WOLF_RIVIVE_FAKE) {
				// nop
				EndExecTalent(useUserId, useTalentId);
			}
			else {
				EndExecTalent(useUserId, useTalentId);
			}
		}
	}
	/// <summary>
	/// Stores the members' default positions, waits for the effect that matches the talent, then
	/// calls EndExecTalent. A talent with no matching branch goes straight to EndExecTalent.
	/// </summary>
	private IEnumerator ShowExecTalent(int useUserId, GameConst.TALENT_USE useTalentId, int targetUserId, int talentParam) {
		if (JrUtility.isUseTalentFortune(useTalentId)) {
			MemMemberObjectDefaultPosition();
			yield return StartCoroutine(_ShowFortune(targetUserId, useTalentId, talentParam));
		}
		else if (useTalentId == GameConst.TALENT_USE.STEAL) {
			MemMemberObjectDefaultPosition();
			// The steal effect shows the character the target has copied on the current day.
			int stealCharaId = joinMember[targetUserId].copiedCharaId(currentTurnDay);
			yield return StartCoroutine(_ShowSteal(targetUserId, stealCharaId));
		}
		else if (useTalentId == GameConst.TALENT_USE.OUTBREAK) {
			MemMemberObjectDefaultPosition();
			yield return StartCoroutine(_ShowOutbreak(targetUserId));
		}
		else if (useTalentId == GameConst.TALENT_USE.PRESENT) {
			MemMemberObjectDefaultPosition();
			yield return StartCoroutine(_ShowPresent(targetUserId, StagePlayer.SHOWTYPE.NONE));
		}

		EndExecTalent(useUserId, useTalentId);
	}

	/// <summary>
	/// Ends one talent use. A WOLF_GOUYOKU user with a second pick left stays in talent mode;
	/// otherwise a local game passes to the next player, and a network game reports the step by
	/// RPC.
	/// </summary>
	private void EndExecTalent(int useUserId, GameConst.TALENT_USE useTalentId) {
		UpdateCommandArea();
		// Reset on every call, so the second-pick flag lasts only until the next EndExecTalent.
		greedWolfSelectTwice = false;
		if (useTalentId == GameConst.TALENT_USE.WOLF_GOUYOKU && this.joinMember[useUserId].enableTalentSelectSecond(currentTurnDay) == true) {
			this.greedWolfSelectTwice = true;
			SetWarning_System(GameConst.WARNING_SYSTEM.TALENT);
			if (TemporaryData.Instance.IsLocalGame() == true) {
				// nop
			}
			else {
				OpenTalentBranch(useUserId, useTalentId);
			}
			CheckMemberSelected(useUserId, useTalentId);
		}
		else if (TemporaryData.Instance.IsLocalGame() == true) {
			SetWarning_System(GameConst.WARNING_SYSTEM.NONE);

			btn_talent_back.gameObject.SetActive(false);

			UpdateMemberMark(0, currentTurnDay);
			CheckMemberSelected(0, GameConst.TALENT_USE.CLEAR);

			ToNextPlayer(GMNarration.STATE.SELECT_NEXT);
		}
		else {
			// The waiting warning is shown only while getTurnTime() is above 1.
			if (getTurnTime() > 1) {
				SetWarning_System(GameConst.WARNING_SYSTEM.WAIT_ACT);
			}

			// Defaults to 2, which NIGHT also uses; only EVENING_OTHER and NIGHT_OTHER send 5.
			int nextState = 2;	// ユーザー選択
			if (currentStateGame == STATE_GAME.NIGHT) {
				nextState = 2;
			}
			else if (currentStateGame == STATE_GAME.EVENING_OTHER || currentStateGame == STATE_GAME.NIGHT_OTHER) {
				nextState = 5;
			}

			devSelectOwnTalentTarget = false;
			JrPhotonHandler.Instance.CallRPCFookEventEachUser(useUserId, nextState, currentTurnDay);
		}
	}
	/// <summary>
	/// Maps the talent to its room-log event code and sends "event,user,target,param.". A talent
	/// outside this chain appends no code, so its record starts with the comma.
	/// </summary>
	private void SendTalentLog(int useUserId, GameConst.TALENT_USE useTalentId, int targetUserId, int talentParam = 0) {
		sb = new StringBuilder();
		if (JrUtility.isUseTalentWolf(useTalentId)) {
			sb.Append((int)GameConst.ROOMLOG_EVENT.TALENT_WOLF);
		}
		else if (useTalentId == GameConst.TALENT_USE.FORTUNE) {
			sb.Append((int)GameConst.ROOMLOG_EVENT.TALENT_FORTUNE);
		}
		else if (useTalentId == GameConst.TALENT_USE.GUARD) {
			sb.Append((int)GameConst.ROOMLOG_EVENT.TALENT_GUARD);
		}
		else if (useTalentId == GameConst.TALENT_USE.STEAL) {
			sb.Append((int)GameConst.ROOMLOG_EVENT.TALENT_STEAL);
		}
		else if (useTalentId == GameConst.TALENT_USE.WANA) {
			sb.Append((int)GameConst.ROOMLOG_EVENT.TALENT_WANA);
		}
		else if (useTalentId == GameConst.TALENT_USE.TOUBOU) {
			sb.Append((int)GameConst.ROOMLOG_EVENT.TALENT_TOUBOU);
		}
		else if (useTalentId == GameConst.TALENT_USE.KENJA) {
			sb.Append((int)GameConst.ROOMLOG_EVENT.TALENT_KENJA);
		}
		else if (useTalentId == GameConst.TALENT_USE.HOLYGUARD) {
			sb.Append((int)GameConst.ROOMLOG_EVENT.TALENT_HOLYGUARD);
		}
		else if (useTalentId == GameConst.TALENT_USE.MIKOGUARD) {
			sb.Append((int)GameConst.ROOMLOG_EVENT.TALENT_MIKOGUARD);
		}
		else if (useTalentId == GameConst.TALENT_USE.MURDER) {
			sb.Append((int)GameConst.ROOMLOG_EVENT.TALENT_MURDER);
		}
		else if (useTalentId == GameConst.TALENT_USE.TAKEALONG) {
			sb.Append((int)GameConst.ROOMLOG_EVENT.TALENT_TAKEALONG);
		}
		else if (useTalentId == GameConst.TALENT_USE.YOUJUTU) {
			sb.Append((int)GameConst.ROOMLOG_EVENT.TALENT_YOUJUTU);
		}
		else if (useTalentId == GameConst.TALENT_USE.LIEWOLF) {
			sb.Append((int)GameConst.ROOMLOG_EVENT.TALENT_LIEWOLF);
		}
		else if (useTalentId == GameConst.TALENT_USE.OUTBREAK) {
			sb.Append((int)GameConst.ROOMLOG_EVENT.TALENT_OUTBREAK);
		}
		else if (useTalentId == GameConst.TALENT_USE.PRESENT) {
			sb.Append((int)GameConst.ROOMLOG_EVENT.TALENT_PRESENT);
		}
		else if (useTalentId == GameConst.TALENT_USE.WITCH_POISON) {
			sb.Append((int)GameConst.ROOMLOG_EVENT.TALENT_WITCH_POISON);
		}
		else if (useTalentId == GameConst.TALENT_USE.WITCH_RAISE) {
			sb.Append((int)GameConst.ROOMLOG_EVENT.TALENT_WITCH_RAISE);
		}
		else if (useTalentId == GameConst.TALENT_USE.DOG_OWNER) {
			sb.Append((int)GameConst.ROOMLOG_EVENT.TALENT_DOG_OWNER);
		}
		else if (useTalentId == GameConst.TALENT_USE.DOG_BITE) {
			sb.Append((int)GameConst.ROOMLOG_EVENT.TALENT_DOG_BITE);
		}
		else if (useTalentId == GameConst.TALENT_USE.FORTUNE_FAKE) {
			sb.Append((int)GameConst.ROOMLOG_EVENT.TALENT_FORTUNE_FAKE);
		}
		else if (useTalentId == GameConst.TALENT_USE.NEEDLE) {
			sb.Append((int)GameConst.ROOMLOG_EVENT.TALENT_NEEDLE);
		}
		else if (useTalentId == GameConst.TALENT_USE.WOLF_RIVIVE_FAKE) {
			sb.Append((int)GameConst.ROOMLOG_EVENT.TALENT_WOLF_RIVIVE_FAKE);
		}
		else if (useTalentId == GameConst.TALENT_USE.WOLF_TALENTED_SILENT) {
			sb.Append((int)GameConst.ROOMLOG_EVENT.TALENT_WOLF_TALENTED_SILENT);
		}
		else if (useTalentId == GameConst.TALENT_USE.FORTUNE_FOX) {
			sb.Append((int)GameConst.ROOMLOG_EVENT.TALENT_FORTUNE_FOX);
		}
		else if (useTalentId == GameConst.TALENT_USE.WRAITH) {
			sb.Append((int)GameConst.ROOMLOG_EVENT.TALENT_WRAITH);
		}
		else if (useTalentId == GameConst.TALENT_USE.LOCAL_DOUBT_WOLF) {
			sb.Append((int)GameConst.ROOMLOG_EVENT.LOCAL_DOUBT_WOLF);
		}
		else if (useTalentId == GameConst.TALENT_USE.NOUSE) {
			sb.Append((int)GameConst.ROOMLOG_EVENT.LOCAL_NOUSE);
		}
		else if (useTalentId == GameConst.TALENT_USE.LOCAL_ATTEND_WOLF) {
			sb.Append((int)GameConst.ROOMLOG_EVENT.LOCAL_ATTEND_WOLF);
		}

		sb.Append(",");
		sb.Append(useUserId);
		sb.Append(",");
		sb.Append(targetUserId);
		sb.Append(",");
		sb.Append(talentParam);
		sb.Append(".");
		HttpConnecter.ConnectRoomLog(TemporaryData.Instance.enterRoomId, currentTurnDay, (int)currentStateGame, sb.ToString());
	}

	/// <summary>
	/// A shortened start: it skips the role-check effects but still registers the game start over
	/// HTTP, then opens both turn flags.
	/// </summary>
	private IEnumerator SkipRoleCheck() {
		StartCoroutine(ChangeMemberPosition(false, true));
		UpdatePlayerStatus();
		StartCoroutine(CommentViewFrameOut(0f, 0f));
		EnableTouch(false);

		if (joinGame) {
			enumWait = true;
			// Both callbacks clear enumWait, so the wait below ends on success and on failure
			// alike; only enumRC tells the two apart.
			HttpConnecter.ConnectUserGameStart(TemporaryData.Instance.joinRoomId, (int r)=>{
				enumWait = false;
				enumRC = r;
			}, (int r, string c)=>{ enumWait = false; enumRC = r; });
			while (enumWait) {
				yield return null;
			}
			
			// Any code other than SC_OK shows a dialog whose action exits to the lobby, and the
			// coroutine stops with the turn flags left unset.
			if (enumRC != HttpConnecter.SC_OK) {
				dialog_roomForward.ShowDialog("ゲーム開始に失敗しました\n退室します", () => ExitRoom(GameConst.ROOMEXITMODE.TO_LOBBY));
				yield break;
			}

			// Only players get a role card; watchers get the group effect and the watcher warning
			// instead.
			roleCard.SetInfo(joinMember[this.ownUserId].actCharaId, joinMember[this.ownUserId].subCharaId);
			SetWarning_System(GameConst.WARNING_SYSTEM.WAIT_PROLOG);
		}
		else {
			SetGroupEffect();
			SetWarning_System(GameConst.WARNING_SYSTEM.WATCHER);
		}

		enableNextTurn = true;
		enableTurnProgress = true;
	}

	/// <summary>
	/// Plays the role check for players and watchers, waits until every client has reached it,
	/// publishes the character tally, and moves the room to PROLOG.
	/// </summary>
	private IEnumerator _ShowRoleCheck() {
		TemporaryData.Instance.flagPlaySeAtRoomScene = false;
		// The owner of a network room stores the start time in the room so every client shares one
		// value.
		serverTimeAtStart = TemporaryData.Instance.serverDateTime;

		if (this.photonOwner && TemporaryData.Instance.IsNetworkGame()) {
			JrPhotonUtility.SetRoomTimeGameStart(serverTimeAtStart.ToString());
		}

		// Waits for an open submenu to close before closing the dialogs.
		while (openSubMenu) {
			yield return null;
		}

		CloseAllDialogs();

		EnableTouch(false);

		if (joinGame) {
			ShowRoomLoading(true);

			enumWait = true;
			HttpConnecter.ConnectUserGameStart(TemporaryData.Instance.joinRoomId, (int r)=>{
				enumWait = false;
				enumRC = r;
			}, (int r, string c)=>{ enumWait = false; enumRC = r; });

			while (enumWait) {
				yield return null;
			}

			if (enumRC != HttpConnecter.SC_OK) {
				dialog_roomForward.ShowDialog("ゲーム開始に失敗しました\n退室します", () => ExitRoom(GameConst.ROOMEXITMODE.TO_LOBBY));
				yield break;
			}

			// Players report event 1 themselves; watchers skip that call, but both wait on it at
			// waitCheckEventEachUser below.
			callEventEachUser(1, 0);
		}
		else {
			while (enableTurnProgress == false) {
				yield return null;
			}
			enumWait = true;
			// OK continues the coroutine, while closing the dialog exits to the lobby and leaves
			// this coroutine waiting.
			dialog_roomWatcherStart.okAction = () => enumWait = false;
			dialog_roomWatcherStart.closeAction = () => ExitRoom(GameConst.ROOMEXITMODE.TO_LOBBY);
			dialog_roomWatcherStart.OpenDialog();

			while (enumWait) {
				yield return null;
			}
			
			SetGroupEffect();
			SetWarning_System(GameConst.WARNING_SYSTEM.WATCHER);

			// Joins the watcher list by RPC only if this user is not already in watcherInfos.
			if (!watcherInfos.ContainsKey(UserStatus.Instance.id_user)) {
				JrPhotonHandler.Instance.CallRPCJoinWatchRoom(UserStatus.Instance.id_user, ownUserName);
			}
		}

		yield return StartCoroutine(waitCheckEventEachUser(1, 0));

		ShowRoomLoading(false);
		UpdateWatcherCount();
		count_player.gameObject.SetActive(false);

		while (enableTurnProgress == false) {
			yield return null;
		}
		// Takes the flag back so a later step can wait on it again.
		enableTurnProgress = false;

		// Day 1 is copied into the vote, talent and other check counters so the first checks match
		// the current day.
		currentTurnDay = 1;
		checkVoteTurnDay = currentTurnDay;
		checkTalentTurnDay = currentTurnDay;
		checkOtherTurnDay = currentTurnDay;

		currentStateGame = RoomController.STATE_GAME.CHECKROLE;
		UpdateCommandArea();

		while (SingletonMonoBehaviour<Fade>.Instance.isFade()) {
			yield return null;
		}
		yield return new WaitForSeconds(1f);

		yield return StartCoroutine(CommentViewFrameOut(0.55f));
		yield return new WaitForSeconds(0.1f);
		// The life board shows a life being used only for players, and only when the game mode
		// does not give free lives.
		if (JrUtility.flagFreeLife(TemporaryData.Instance.currentGameMode) == false) {
			board_useLife.SetLife(joinGame);
		}
		else {
			board_useLife.SetLife(false);
		}

		SoundManager.PlaySe(se_bell);
		SingletonMonoBehaviour<JrSoundManager>.Instance.PlayBgm("bgm_room_vote", "bgm05", 0.5f);
		yield return StartCoroutine(board_useLife.Play());

		yield return StartCoroutine(ChangeMemberPosition(true, true));

		yield return new WaitForSeconds(1f);
		
		yield return StartCoroutine(_StartRealCharacter());
		
		if (joinGame) {
			MemMemberObjectDefaultPosition();
			yield return StartCoroutine(_ShowRole(this.ownUserId, true));

			UpdateMemberMark(this.ownUserId, this.currentTurnDay);

			foreach (RoomMemberObject ta in joinMember.Values) {
				if (ta.userId <= 0) continue;
				ta.ClearCommentFlag();
			}
			flgExecComment = false;
		}

		CheckGroup();
		CheckGroupExec();
		AddCheckEvent((int)GameConst.ROOMEVENT_CHECK.START_GAME, currentTurnDay);

		ShowRoomLoading(true);
		// Until the START_GAME check event arrives, the owner rebuilds the tally and sends the
		// announcement and event again on each frame; other clients just wait.
		while (IsReceiveCheckEvent((int)GameConst.ROOMEVENT_CHECK.START_GAME, currentTurnDay) == false) {
			if (photonOwner) {
				// key:charaId value:count
				Dictionary<int, int> validJoinMember = new Dictionary<int, int>();
				foreach (RoomMemberObject ta in joinMember.Values) {
					if (ta.userId <= 0) continue;
					if (!validJoinMember.ContainsKey(ta.realCharaId)) {
						validJoinMember.Add(ta.realCharaId, 0);
					}
					validJoinMember[ta.realCharaId] += 1;
					if (ta.subCharaId > 0) {
						if (!validJoinMember.ContainsKey(ta.subCharaId)) {
							validJoinMember.Add(ta.subCharaId, 0);
						}
						validJoinMember[ta.subCharaId] += 1;
					}
				}
				List<KeyValuePair<int, int>> keyValueList = new List<KeyValuePair<int, int>>(validJoinMember);
				// Sorts by charaId ascending. Example: {12:1, 3:2} becomes the lines "name of
				// 3:2名" and "name of 12:1名".
				keyValueList.Sort(delegate(KeyValuePair<int, int> p1, KeyValuePair<int, int> p2) {
					return p1.Key - p2.Key;
				});
				var strList = new List<string>();
				foreach (var entry in keyValueList) {
					sb = new StringBuilder();
					sb.Append(MasterCharacter.Instance.GetData(entry.Key).charaName);
					sb.Append(":");
					sb.Append(entry.Value);
					sb.Append("名");
					strList.Add(sb.ToString());
				}

				sb = new StringBuilder();
				sb.AppendLine("～～～～ ゲーム開始 ～～～～");
				sb.Append(string.Join("\n", strList.ToArray()));
				SendCommentGM(GameConst.TALENT_MASTER.NONE, 0, true, 0, sb.ToString());
				photonSendEvent((int)GameConst.ROOMEVENT_CHECK.START_GAME, currentTurnDay);
			}
			yield return null;
		}
		ShowRoomLoading(false);

		yield return new WaitForSeconds(0.2f);
		// Also waits out any enumWait still set by other code before moving on.
		while (enumWait) {
			yield return null;
		}

		if (joinGame) {
			yield return StartCoroutine(BackFocusMemberObject());
		}

		// The move to PROLOG is made only after every client has the START_GAME event.
		photonRoomNextTurn(STATE_GAME.PROLOG, string.Empty);
		enableNextTurn = true;
	}

	/// <summary>
	/// Switches the stage to evening, then plays the leader's two prologue lines, each gated by its
	/// own check event, and hands over to the talent phase.
	/// </summary>
	private IEnumerator _ShowProlog() {
		yield return StartCoroutine(ChangeBgDate(RoomBg.STATE_BG.EVENING, 1f));

		yield return StartCoroutine(CommentViewFrameIn(0.55f));

		yield return new WaitForSeconds(1f);

		currentStateGame = RoomController.STATE_GAME.PROLOG;
		UpdateCommandArea();
		UpdatePlayerCount();

		yield return new WaitForSeconds(1f);

		// enumTime marks when the wait for a line began. Players then stay on the line until at
		// least 1.5 seconds have passed since that mark; watchers, with joinGame false, skip that
		// hold.
		enumTime = Time.time;
		AddCheckEvent((int)GameConst.ROOMEVENT_CHECK.PROLOG_LEADER, currentTurnDay);
		ShowRoomLoading(true);
		while (IsReceiveCheckEvent((int)GameConst.ROOMEVENT_CHECK.PROLOG_LEADER, currentTurnDay) == false) {
			if (photonOwner) {
				sb = new StringBuilder();
				sb.AppendLine("そろそろ日が暮れるな。");
				sb.AppendLine("もし、中に人狼が交じっていたら");
				sb.AppendLine("今夜、誰かが死ぬじゃろう……");
				sb.Append("ハッハッハ…コワい、コワい！");
				SendCommentLeader(sb.ToString());
				photonSendEvent((int)GameConst.ROOMEVENT_CHECK.PROLOG_LEADER, currentTurnDay);
			}
			yield return null;
		}
		ShowRoomLoading(false);
		while (joinGame && Time.time - enumTime < 1.5f) {
			yield return null;
		}

		enumTime = Time.time;
		AddCheckEvent((int)GameConst.ROOMEVENT_CHECK.PROLOG_SELF, currentTurnDay);
		ShowRoomLoading(true);
		while (IsReceiveCheckEvent((int)GameConst.ROOMEVENT_CHECK.PROLOG_SELF, currentTurnDay) == false) {
			if (photonOwner) {
				sb = new StringBuilder();
				sb.Append("では、また明日");
				SendCommentLeader(sb.ToString());
				photonSendEvent((int)GameConst.ROOMEVENT_CHECK.PROLOG_SELF, currentTurnDay);
			}
			yield return null;
		}
		ShowRoomLoading(false);
		while (joinGame && Time.time - enumTime < 1.5f) {
			yield return null;
		}

		yield return new WaitForSeconds(0.5f);
		
		ShowRoomLoading(true);
		// Waits, with the loading view shown, for per-user event 8 before the talent phase.
		yield return StartCoroutine(execCheckEventEachUser(8, 0));
		ShowRoomLoading(false);
		UpdateWatcherCount();

		// Opens turn progress only after the talent phase has been set.
		SetToTalent();
		enableTurnProgress = true;
	}
}
