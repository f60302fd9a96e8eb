/*
 * Runs the evening, night and morning steps of a local game played on one shared device, where
 * players take turns being singled out and shown a private prompt. ToNextPlayer drives each turn
 * loop: it pops a user from the queue built by CreateSelectablePlayerList and opens a confirmation
 * through ToLocalSelect, and SelectLocalPlayer then branches on currentLocalSelectMode. Each
 * branch eventually returns to ToNextPlayer, and when the queue is empty the mode decides the next
 * phase. Most phase changes first record a resume point with LocalSave, then chain coroutines that
 * wait on icon-animation durations before starting the next narration. Shared state includes
 * currentStateGame, currentTurnDay, firstDeadPlayer, enumWait and the shared StringBuilder sb.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System;

/// <summary>
/// ルーム(部屋)シーン
/// </summary>
public partial class RoomController : SceneBehaviour
{

	/// <summary>
	/// Sets the evening state before calling the shared end routine, so that routine sees which
	/// phase just ended.
	/// </summary>
	void _ToEndOtherLocalEvening()
	{
		currentStateGame = STATE_GAME.EVENING_OTHER;
		_ToEndOtherLocal();
	}
	void _ToEndOtherLocalNight()
	{
		currentStateGame = STATE_GAME.NIGHT_OTHER;
		_ToEndOtherLocal();
	}
	/// <summary>
	/// ToDefaultPlayerIcon returns a duration in seconds, which is used here as the wait before the
	/// next display starts.
	/// </summary>
	IEnumerator _ShowOtherLocal()
	{
		yield return new WaitForSeconds(ToDefaultPlayerIcon());
		StartCoroutine(_ShowOther());
	}

	/// <summary>
	/// Returns true as soon as any extra-talent result carries the WRAITH_COPY key. An empty
	/// exTalentResults gives false.
	/// </summary>
	bool CheckEveningEndBeforeGameEnd()
	{
		//夕方対応ウールのスキルは夕方追加スキルに入ってない
		foreach(ExTalentData myExTalentData in exTalentResults)
		{
			if(myExTalentData.exTalentKey == (int)GameConst.EXTALENTKEY.WRAITH_COPY)//対象の夕方でのウール
			{
				return true;
			}
		}
		return false;
	}
	IEnumerator CheckEveningEnd()
	{
		yield return new WaitForSeconds(RemoveSelectPlayerIcon());

		// firstDeadPlayer lets the first-death narration play only once per game. After it is set,
		// later evenings go straight to the talent phase.
		if(!firstDeadPlayer)
		{
			if(executionUserIds.Count + dayDeadUserIds.Count > 0)
			{
				firstDeadPlayer = true;
				// This path waits a second time for the icon removal before the first-dead
				// narration starts.
				yield return new WaitForSeconds(RemoveSelectPlayerIcon());
				gmNarration.StartNavi(GMNarration.STATE.FIRSTDEAD_EVENING);
				yield break;
			}
		}

		// The resume point is saved before the talent coroutine starts, so a break during the
		// transition resumes at the talent start.
		LocalSave(UserBreakData.BREAKSTATE.TALENT_START);
		StartCoroutine(_ToTalentLocal());
	}
	IEnumerator _ToTalentLocal()
	{
		yield return new WaitForSeconds(RemoveSelectPlayerIcon());
		// Each step is yielded in turn, so the background switch to night and _StartNight both
		// finish before the talent-select narration begins.
		yield return StartCoroutine(ChangeBgDate(RoomBg.STATE_BG.NIGHT,1));
		yield return StartCoroutine(_StartNight(true));
		gmNarration.StartNavi(GMNarration.STATE.TALENT_SELECT);
	}
	IEnumerator _ToEndTalent()
	{
		yield return new WaitForSeconds(RemoveSelectPlayerIcon());
		panel_members.transform.localPosition = initMemberAreaPosition;
		ofs_members.transform.localPosition = initMemberAreaOffset;
		panel_members.clipOffset = initMemberAreaClipOffset;
		// Disabling an existing SpringPanel stops its spring motion from pulling the panel away
		// from the position just restored.
		if(panel_members.gameObject.GetComponent<SpringPanel>() != null)
		{
			panel_members.gameObject.GetComponent<SpringPanel>().enabled = false;
		}
		gmNarration.StartNavi(GMNarration.STATE.TALENT_END);
	}
	
	IEnumerator _ShowNightLocal()
	{
		yield return new WaitForSeconds(ToDefaultPlayerIcon());
		StartCoroutine(_ShowNightAction());
	}
	
	bool CheckNightEndBeforeGameEnd()
	{
		//夕方対応ウールのスキルは夕方追加スキルに入ってない
		foreach(ExTalentData myExTalentData in exTalentResults)
		{
			// Same scan as the evening check, but a CHANGE_JINROW result also counts here.
			if(myExTalentData.exTalentKey == (int)GameConst.EXTALENTKEY.CHANGE_JINROW || myExTalentData.exTalentKey == (int)GameConst.EXTALENTKEY.WRAITH_COPY)//対象の夕方でのウール
			{
				return true;
			}
		}
		return false;
	}
	IEnumerator CheckNightEnd()
	{
		yield return new WaitForSeconds(RemoveSelectPlayerIcon());

		if(!firstDeadPlayer)
		{
			//１ターン目はリーダーだけ狼噛み
			if(((currentTurnDay == 1 && attackedUserIds.Count > 1) || (currentTurnDay > 1 && attackedUserIds.Count > 0)))
			{
				firstDeadPlayer = true;
				gmNarration.StartNavi(GMNarration.STATE.FIRSTDEAD_NIGHT);
				yield break;
			}
		}

		bool checkAllOnce = false;
		// True only on day 1 when the single attack is the leader's; the two character-ID checks
		// below are suppressed in that case.
		bool deadLeaderOnly = (currentTurnDay == 1 && attackedUserIds.Count == 1);
		// Any rule character that matches one condition sends the night to the all-players check.
		// A PRESENT talent always matches. The resultWolf and WOLF_INTELI cases need day 2 or
		// later, and the last three cases need at least one attack.
		for(int i=0;i<ruleCharaList.Length;i++)
		{
			int charaId = ruleCharaList[i];
			MasterCharacter.MasterCharacterData charaData = MasterCharacter.Instance.GetData(charaId);
			if(charaData.talentId == GameConst.TALENT_MASTER.PRESENT ||
			   (charaData.resultWolf == 6 && currentTurnDay > 1) || 
			   (charaData.talentId == GameConst.TALENT_MASTER.WOLF_INTELI && currentTurnDay > 1 && attackedUserIds.Count > 0) || 
			   (charaId == 27 && !deadLeaderOnly && attackedUserIds.Count > 0) ||
			   (charaId == 49 && !deadLeaderOnly && attackedUserIds.Count > 0))
			{
				checkAllOnce = true;
			}
			if(checkAllOnce)break;
		}

		if(checkAllOnce)
		{
			// Saves CHECK_ALLONCE_NIGHT so a resumed game reopens the night check instead of
			// starting the day.
			LocalSave(UserBreakData.BREAKSTATE.CHECK_ALLONCE_NIGHT);
			gmNarration.StartNavi(GMNarration.STATE.CHECK_ALLONCE_NIGHT);
			yield break;
		}

		LocalSave(UserBreakData.BREAKSTATE.DAY_START);
		StartCoroutine(_ShowStartDayLocal());
	}
	IEnumerator _ShowStartDayLocal()
	{
		yield return new WaitForSeconds(RemoveSelectPlayerIcon());
		foreach(RoomMemberObject mem in joinMember.Values)
		{
			mem.EndNight();
		}
		// The day is advanced before _StartMorning runs, so the morning already sees the new day.
		// After the first night the counter becomes 2, which selects WOLF_COMING instead of
		// MORNING_START.
		currentTurnDay++;
		yield return StartCoroutine(_StartMorning());
		if(currentTurnDay == 2)
		{
			gmNarration.StartNavi(GMNarration.STATE.WOLF_COMING);
		}else{
			gmNarration.StartNavi(GMNarration.STATE.MORNING_START);
		}
	}


	IEnumerator _ShowSuspectedPlayer()
	{
		board_suspended.SetActive(true);
		yield return new WaitForSeconds(1.1f);
		
		Dictionary<int,int> doubtCounts = new Dictionary<int, int>();
		List<int> doubtUserIds = new List<int>();

		int doubtVotes = 0;

		// The tally reads the entries stored under the previous day number.
		int checkTurnDay = (currentTurnDay - 1);

		sb = new StringBuilder();

		foreach(RoomMemberObject mem in joinMember.Values)
		{
			int doubtTargetUserId = 0;
			// Only an entry whose execUserId is the member's own id counts. If both talent slots
			// hold LOCAL_DOUBT_WOLF, the second slot's target overwrites the first.
			if(mem.talentTargetList.ContainsKey(checkTurnDay) && mem.talentTargetList[checkTurnDay].execUserId == mem.userId)
			{
				if(mem.talentTargetList[checkTurnDay].useTalent1.useTalentId == GameConst.TALENT_USE.LOCAL_DOUBT_WOLF)
				{
					doubtTargetUserId = mem.talentTargetList[checkTurnDay].useTalent1.targetUserId;
				}
				if(mem.talentTargetList[checkTurnDay].useTalent2.useTalentId == GameConst.TALENT_USE.LOCAL_DOUBT_WOLF)
				{
					doubtTargetUserId = mem.talentTargetList[checkTurnDay].useTalent2.targetUserId;
				}
			}

			if(doubtTargetUserId > 0)
			{
				// Votes for a target whose deadDay is nonzero are dropped.
				if(joinMember[doubtTargetUserId].deadDay != 0)continue;
				if(!doubtCounts.ContainsKey(doubtTargetUserId))
				{
					doubtCounts.Add(doubtTargetUserId,0);
				}
				doubtCounts[doubtTargetUserId]++;

				// Keeps every target tied at the highest count. For example, A gets 1 vote and
				// becomes the only leader. B then gets 1 vote and is added for a tie [A,B]. A
				// second vote for A clears the list back to [A] with a count of 2.
				if(doubtVotes == doubtCounts[doubtTargetUserId])
				{
					doubtUserIds.Add(doubtTargetUserId);
				}else if(doubtVotes < doubtCounts[doubtTargetUserId])
				{
					doubtVotes = doubtCounts[doubtTargetUserId];
					doubtUserIds.Clear();
					doubtUserIds.Add(doubtTargetUserId);
				}
			}
		}
		
		// Only a unique leader is spotlighted. Ties and the case with no counted votes both fall
		// through to the group message.
		if(doubtUserIds.Count == 1){
			yield return new WaitForSeconds(ToDefaultPlayerIcon());
			MemMemberObjectDefaultPosition();
			yield return StartCoroutine(FocusMemberObject(doubtUserIds[0]));
			yield return StartCoroutine(stagePlayer.EfMoveCenter(joinMember[doubtUserIds[0]]));

			dialog_system.ShowDialog(joinMember[doubtUserIds[0]].showGameName + "さん が\n最も疑われています" ,-160,3.0f);
			yield return new WaitForSeconds(5.0f);
			
			yield return StartCoroutine(stagePlayer.EfMoveOrg(joinMember[doubtUserIds[0]]));
			yield return new WaitForSeconds(RemoveSelectPlayerIcon());
		}else{
			dialog_system.ShowDialog("複数人います…\nそれぞれが別のプレイヤーを人狼だと\n怪しんでいます" ,0,3.5f);			
			yield return new WaitForSeconds(5.0f);
		}

		board_suspended.SetActive(false);

		yield return new WaitForSeconds(0.2f);
		//パンヤ発言
		GameConst.PANYACOM panyaComment = getPanyaComment(checkTurnDay);
		if(panyaComment == GameConst.PANYACOM.ALIVE)
		{
			gmNarration.StartNavi(GMNarration.STATE.BREAD_SEND);
		}else if(panyaComment == GameConst.PANYACOM.DEAD)
		{
			gmNarration.StartNavi(GMNarration.STATE.BREAD_NONE);
		}else{
			gmNarration.StartNavi(GMNarration.STATE.DISCUSSION_START);
		}
	}

	void StartDiscussion()
	{
		ToSelectPlayerIcon(true);
		dialog_room_rule_local.SetCollider(true);
		SoundManager.PlaySe(se_bell,false);

		// The reminder flags are cleared so the 60, 30 and 10 reminders can fire again in each new
		// discussion.
		naviTimeAt60 = false;
		naviTimeAt30 = false;
		naviTimeAt10 = false;
		// The deadline is server time plus ruleDayTime minutes. For example, ruleDayTime 3 gives a
		// deadline 180 seconds later.
		nextTurnDate = TemporaryData.Instance.serverDateTime.AddSeconds(ruleDayTime * 60);
		
		currentStateGame = STATE_GAME.DAY;
		execTimerTrigger = true;
		
		UpdatePlayerCount();

		AddDevStateLogs("NEXT @ DISCUSS " + nextTurnDate.ToString("mm:ss")+ "," + DateTime.Parse(TemporaryData.Instance.serverDateTimeString).ToString("mm:ss") + ","+currentTurnDay);

		count_time_lerge.Switch(true);
		count_time_lerge.Burst();
	}

	void CreateSelectablePlayerList()
	{
		remainingLocalSelectUserIds.Clear();
		int actCountKamiori = 0;
		foreach(RoomMemberObject mem in joinMember.Values)
		{
			// A userId of -1 or below marks a temporary participant, who is never queued.
			if(mem.userId <= -1)continue;//仮参加中
			if(currentLocalSelectMode == LOCAL_SELECT_MODE.VOTE)
			{
				if(mem.deadDay > 0)continue;//死亡者
			}

			if(currentLocalSelectMode == LOCAL_SELECT_MODE.TALENT)
			{
				if(mem.deadDay > 0)continue;//死亡者
			}
			
			// Dead players are skipped in the vote, talent and check-once modes. The remaining
			// modes queue them too.
			if(currentLocalSelectMode == LOCAL_SELECT_MODE.CHECK_ONCE_EVENING ||
			   currentLocalSelectMode == LOCAL_SELECT_MODE.CHECK_ONCE_EVENING_FORGAMEEND||
			   currentLocalSelectMode == LOCAL_SELECT_MODE.CHECK_ONCE_NIGHT||
			   currentLocalSelectMode == LOCAL_SELECT_MODE.CHECK_ONCE_NIGHT_FORGAMEEND)
			{
				if(mem.deadDay > 0)continue;//死亡者
			}

			remainingLocalSelectUserIds.Add(mem.userId);

			if(mem.realCharaId == 1)
			{
				actCountKamiori++;
			}

		}
		// Stores the starting queue size; ToNextPlayer compares against it to tell whether the
		// first player is being picked.
		remainingLocalSelectMax = remainingLocalSelectUserIds.Count;
	}
	void ToNextPlayer(GMNarration.STATE voiceType)
	{
		EnableTouch(false);
		dialog_room_rule_local.SetCollider(false);

		// An empty queue ends the round and moves on according to the mode. HOPE_CHARA and the two
		// FORGAMEEND modes do not save a resume point here.
		if(remainingLocalSelectUserIds.Count == 0)
		{
			if(currentLocalSelectMode == LOCAL_SELECT_MODE.HOPE_CHARA)
			{
				StartCoroutine(_ToCheckCharacter(true));

			}else if(currentLocalSelectMode == LOCAL_SELECT_MODE.CHECK_CHARA){
				LocalSave(UserBreakData.BREAKSTATE.PROLOG_START);
				StartCoroutine(_ToEndCheckCharacter());
			}else if(currentLocalSelectMode == LOCAL_SELECT_MODE.VOTE){
				LocalSave(UserBreakData.BREAKSTATE.VOTE_END);
				SetWarning_System(GameConst.WARNING_SYSTEM.NONE);
				StartCoroutine(_ToEndVote());
			}else if(currentLocalSelectMode == LOCAL_SELECT_MODE.CURSE_EVENING){
				LocalSave(UserBreakData.BREAKSTATE.OTHER_EVENING_END);
				_ToEndOtherLocalEvening();
			}else if(currentLocalSelectMode == LOCAL_SELECT_MODE.CHECK_ONCE_EVENING_FORGAMEEND){
				SoundManager.StopBGM(true);
				StartCoroutine(_ToCheckEndForGameEnd());
			}else if(currentLocalSelectMode == LOCAL_SELECT_MODE.CHECK_ONCE_EVENING){
				LocalSave(UserBreakData.BREAKSTATE.TALENT_START);
				SoundManager.StopBGM(true);
				StartCoroutine(_ToTalentLocal());
			}else if(currentLocalSelectMode == LOCAL_SELECT_MODE.TALENT){
				LocalSave(UserBreakData.BREAKSTATE.TALENT_END);
				SetWarning_System(GameConst.WARNING_SYSTEM.NONE);
				btn_talent_back.gameObject.SetActive(false);
				StartCoroutine(_ToEndTalent());
			}else if(currentLocalSelectMode == LOCAL_SELECT_MODE.CHECK_ONCE_NIGHT_FORGAMEEND){
				SoundManager.StopBGM(true);
				StartCoroutine(_ToCheckEndForGameEnd());
			}else if(currentLocalSelectMode == LOCAL_SELECT_MODE.CHECK_ONCE_NIGHT){
				LocalSave(UserBreakData.BREAKSTATE.DAY_START);
				SoundManager.StopBGM(true);
				StartCoroutine(_ShowStartDayLocal());
			}else if(currentLocalSelectMode == LOCAL_SELECT_MODE.CURSE_NIGHT){
				LocalSave(UserBreakData.BREAKSTATE.OTHER_NIGHT_END);
				_ToEndOtherLocalNight();
			}

		}else{
			// The "next player" voice is skipped for the first pick of a round, when nothing has
			// been removed from the queue yet.
			if(remainingLocalSelectUserIds.Count != remainingLocalSelectMax)
			{
				gmNarration.StartVoice(voiceType);
			}

			int x = 0;
			// The character-hope and character-check modes take the queue in order from index 0.
			// Every other mode picks a random position from Utility.getRandom.
			if(currentLocalSelectMode != LOCAL_SELECT_MODE.HOPE_CHARA &&
			   currentLocalSelectMode != LOCAL_SELECT_MODE.CHECK_CHARA)
			{
				x = Utility.getRandom(0,remainingLocalSelectUserIds.Count);
			}
			localSelectUserId = remainingLocalSelectUserIds[x];
			remainingLocalSelectUserIds.Remove(localSelectUserId);
			StartCoroutine(ToLocalSelect(localSelectUserId));
		}
	}
	IEnumerator _ToCheckEndForGameEnd()
	{
		yield return new WaitForSeconds(RemoveSelectPlayerIcon());
		gmNarration.StartNavi(GMNarration.STATE.CHECK_END_FORGAMEEND);
	}
	/// <summary>
	/// Closes open dialogs, switches the icons to selection mode and focuses the chosen member. It
	/// then opens a confirmation asking whether the device holder is that player and to hide the
	/// screen from others. Confirming calls SelectLocalPlayer.
	/// </summary>
	IEnumerator ToLocalSelect(int targetUserId)
	{
		CloseAllDialogs();
		yield return new WaitForSeconds(ToSelectPlayerIcon(false));
		yield return StartCoroutine(FocusMemberObject(targetUserId));

		sb = new StringBuilder();
		sb.Append("あなたは ");
		sb.Append(joinMember[targetUserId].showGameName);
		sb.Append("さん ですか？");

		StringBuilder sb_sub = new StringBuilder();
		sb_sub.Append("この画面が誰にも見えないようにして");
		sb_sub.Append("「はい」を押してください ");
		dialog_room_targetplayer_select.SetInfo(
			targetUserId,2001,
			sb.ToString(),
			sb_sub.ToString(),true);
		dialog_room_targetplayer_select.decideAction = ()=>
		{
			dialog_room_targetplayer_select.CloseDialog();
			SelectLocalPlayer(targetUserId);
		};
		StartCoroutine(dialog_room_targetplayer_select.OpenDialogForLocalSelect(
			joinMember[targetUserId].iconPosition,joinMember[targetUserId].iconWidth));
	}
	void SelectLocalPlayer(int targetUserId)
	{
		localSelectUserId = targetUserId;
		// Each mode sets its own follow-up. The first two open a further dialog. The vote and
		// curse/talent modes set currentStateGame before showing the role, and both check-once
		// variants behave the same.
		if(currentLocalSelectMode == LOCAL_SELECT_MODE.HOPE_CHARA)
		{
			sb = new StringBuilder();
			sb.Append("あなたの希望する役職（本当の姿）を\n１つ選んでください");
			dialog_room_targetplayer_select.SetInfo(
				targetUserId,2001,
				sb.ToString()," ",true);
			dialog_room_targetplayer_select.decideAction = ()=>
			{
				dialog_room_targetplayer_select.CloseDialog();
				dialog_room_chara_select.SetInfo(0);
				CharacterSelectOpen();
			};
			dialog_room_targetplayer_select.OpenDialog();

		}else if(currentLocalSelectMode == LOCAL_SELECT_MODE.CHECK_CHARA)
		{
			sb = new StringBuilder();
			sb.AppendLine("今からあなたの");
			sb.AppendLine("「本当の姿」をお見せします");
			sb.AppendLine("他のプレイヤーに見られないように");
			sb.Append("注意してください");
			dialog_room_targetplayer_select.SetInfo(
				targetUserId,2001,
				sb.ToString()," ",true);
			dialog_room_targetplayer_select.decideAction = ()=>
			{
				dialog_room_targetplayer_select.CloseDialog();
				StartCoroutine(_CheckRoleLocal(targetUserId));
			};
			dialog_room_targetplayer_select.OpenDialog();
		}else if(currentLocalSelectMode == LOCAL_SELECT_MODE.VOTE){
			SetWarning_System(GameConst.WARNING_SYSTEM.NONE);
			currentStateGame = STATE_GAME.EVENING;
			StartCoroutine(_ShowRoleLocalBeforeVote(targetUserId));
		}else if(currentLocalSelectMode == LOCAL_SELECT_MODE.CURSE_EVENING){
			SetWarning_System(GameConst.WARNING_SYSTEM.NONE);
			currentStateGame = STATE_GAME.EVENING_OTHER;
			StartCoroutine(_ShowRoleLocalBeforeTalent(targetUserId));
		}else if(currentLocalSelectMode == LOCAL_SELECT_MODE.TALENT){
			SetWarning_System(GameConst.WARNING_SYSTEM.NONE);
			currentStateGame = STATE_GAME.NIGHT;
			StartCoroutine(_ShowRoleLocalBeforeTalent(targetUserId));
		}else if(currentLocalSelectMode == LOCAL_SELECT_MODE.CURSE_NIGHT){
			SetWarning_System(GameConst.WARNING_SYSTEM.NONE);
			currentStateGame = STATE_GAME.NIGHT_OTHER;
			StartCoroutine(_ShowRoleLocalBeforeTalent(targetUserId));
		}else if(currentLocalSelectMode == LOCAL_SELECT_MODE.CHECK_ONCE_EVENING ||
		         currentLocalSelectMode == LOCAL_SELECT_MODE.CHECK_ONCE_EVENING_FORGAMEEND)
		{
			UpdatePlayerStatus(targetUserId);
			StartCoroutine(_ShowCheckAllOnce(targetUserId));
		}else if(currentLocalSelectMode == LOCAL_SELECT_MODE.CHECK_ONCE_NIGHT ||
		         currentLocalSelectMode == LOCAL_SELECT_MODE.CHECK_ONCE_NIGHT_FORGAMEEND)
		{
			UpdatePlayerStatus(targetUserId);
			StartCoroutine(_ShowCheckAllOnce(targetUserId));
		}

		// This runs for every mode after its branch has started, so the rule dialog's collider
		// stays off while the private prompt is shown.
		dialog_room_rule_local.SetCollider(false);
	}
	IEnumerator _CheckRoleLocal(int targetUserId)
	{
		yield return StartCoroutine(_ShowRole(targetUserId,false));
		stageRole.HideStageShade(0);
		OpenCharaDetail(joinMember[targetUserId].actCharaId,GameConst.CHARADETAIL_FROM.FROM_LOCAL_CHECK);
		// enumWait is a shared flag. The loop yields one frame at a time until something clears
		// it, here the detail view being closed.
		enumWait = true;
		while(enumWait)
		{
			yield return null;
		}

		// A second detail view is shown only when the player also has a sub-character id above
		// zero.
		if(joinMember[targetUserId].subCharaId > 0)
		{
			OpenCharaDetail(joinMember[targetUserId].subCharaId,GameConst.CHARADETAIL_FROM.FROM_LOCAL_CHECK);
			enumWait = true;
			while(enumWait)
			{
				yield return null;
			}
		}


		yield return StartCoroutine(stageRole.MoveTargetFromCenter(joinMember[targetUserId].transform.position,true));

		stageRole.HideAll();
		yield return new WaitForSeconds(0.3f);
		// Returning to ToNextPlayer continues the role-check loop with the shorter voice.
		ToNextPlayer(GMNarration.STATE.SELECT_NEXT_SHORT);
	}

	IEnumerator _ShowRoleLocalBeforeVote(int targetUserId)
	{
		int targetCharaId = joinMember[targetUserId].actCharaId;
		//奪われて今と違ってるかもしれない人
		if(joinMember[targetUserId].isStealedButShowRemain)
		{
			targetCharaId = joinMember[targetUserId].startActCharaid;
		}

		sb = new StringBuilder();
		sb.Append("あなたは");
		sb.Append(MasterCharacter.Instance.GetData(targetCharaId).charaName);
		sb.AppendLine("です");
		
		sb.AppendLine();
		sb.Append("処刑したいプレイヤーを選択してください");
		dialog_talentSelect.SetInfo( 
			targetCharaId, joinMember[targetUserId].transform.position,
			GameConst.TALENT_USE.NONE,
			GameConst.TALENT_USE.NONE,
			GameConst.TALENT_USE.NONE,
			sb.ToString()
			);
		yield return StartCoroutine(dialog_talentSelect.OpenAnimDialog());
		// The handler is set after the open animation finishes. It ignores its argument and only
		// releases the wait loop below.
		dialog_talentSelect.talentAction = (i)=>
		{
			enumWait = false;
		};
		enumWait = true;
		while(enumWait)
		{
			yield return null;
		}
		// After the dialog closes, the member's status and day mark are refreshed. Touch and the
		// rule collider are then re-enabled under the VOTE warning, so the execution target can be
		// chosen.
		UpdatePlayerStatus(targetUserId);
		UpdateMemberMark(targetUserId,currentTurnDay);
		CheckMemberSelected(targetUserId,GameConst.TALENT_USE.NONE);
		
		dialog_room_rule_local.SetCollider(true);
		SetWarning_System(GameConst.WARNING_SYSTEM.VOTE);
		EnableTouch(true);
	}

}
