/*
 * Drives the room's comment flow and the member strip around it. Outgoing comments (the player's
 * own, game-master, leader and day-marker lines) go out through
 * JrPhotonHandler.CallRPCSendComment, each stamped with a row id from the per-sender counters in
 * commentRowIdList. Incoming ones pass through AddComment, which checks row order and visibility,
 * masks NG words, tracks theme words and plays sounds, then stores a RoomCommentData in
 * orgCommentList. CreateRoomCommentObject then either parks the comment in reserveCommentList or
 * hands it to _CreateRoomCommentObject_CheckDelay and _CreateRoomCommentObject, which apply
 * showComment and the active filter before creating a row in commentView. The flags isCommentIn,
 * isCommentMoving, isLoadingGroup and prepareRoom are shared across these steps and decide whether
 * a comment is shown now or deferred.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public partial class RoomController : SceneBehaviour
{
	IEnumerator FocusMemberObject(int targetUserId)
	{
		// Sums the member's local x with the local x of both parent containers, giving the
		// member's offset from the panel origin. Shifting ofs_members by minus that amount brings
		// the member to x = 0. Example: member 200, ofs 50, panel -100 gives x = 150, so the
		// target is 50 - 150 = -100.
		float x = joinMember[targetUserId].transform.localPosition.x + ofs_members.transform.localPosition.x + panel_members.transform.localPosition.x;

		float execTime = 1.0f;
		float startTime = Time.time;

		Vector3 orgPosition = ofs_members.transform.localPosition;
		Vector3 targetPosition = ofs_members.transform.localPosition.setVectorX(ofs_members.transform.localPosition.x - x);
		// A squared distance below 0.5 (a move of under about 0.71 units) shortens the tween to
		// 0.1 s, so a member that is already centred barely animates.
		if((targetPosition - orgPosition).sqrMagnitude < 0.5f)
		{
			execTime = 0.1f;
		}
		while (Time.time - startTime < execTime)
		{
			float progress = (Time.time - startTime) / execTime;
			// Progress runs from 0 to 1 over execTime and is eased with an exponential ease-out
			// before interpolating. Most of the movement therefore happens early in the second.
			float progressValue = MyTween.EaseExpoOut(0.0f, 1f, progress);
			ofs_members.transform.localPosition = Vector3.Lerp(orgPosition, targetPosition, progressValue);
			yield return null;
		}
		// The loop stops once time passes execTime, usually short of progress 1, so the final
		// position is set exactly here.
		ofs_members.transform.localPosition = targetPosition;
	}

	IEnumerator BackFocusMemberObject()
	{
		float execTime = 1.0f;
		float startTime = Time.time;

		Vector3 orgPosition = ofs_members.transform.localPosition;
		while (Time.time - startTime < execTime)
		{
			float progress = (Time.time - startTime) / execTime;
			float progressValue = MyTween.EaseExpoOut(0.0f, 1f, progress);
			// Returns ofs_members to ofsMemberObjectOrg over one second with the same easing as
			// FocusMemberObject, starting from wherever the strip currently is.
			ofs_members.transform.localPosition = Vector3.Lerp(orgPosition, ofsMemberObjectOrg, progressValue);
			yield return null;
		}
		ofs_members.transform.localPosition = ofsMemberObjectOrg;
	}

	void AddRecentBatteJoinMember()
	{
		foreach (RoomMemberObject mem in joinMember.Values)
		{
			// Skips entries with negative user ids and ids listed in devComUserIds, so only real
			// participants are recorded. The list is saved once after the loop, not once per
			// member.
			if(mem.userId <= -1){ continue; }
			if(devComUserIds.Contains(mem.userId)){ continue; }
			// The third argument is true only outside a world game, so each entry records which
			// kind of match it came from.
			Friend.Instance.AddRecentBattle(mem.userId, mem.userName, !TemporaryData.Instance.IsWorldGame());
		}
		Friend.Instance.SaveRecentBattle();
	}

	void AddRecentBatteWatcher()
	{
		foreach (WatcherInfo mem in watcherInfos.Values)
		{
			Friend.Instance.AddRecentBattle(mem.userId, mem.userName, !TemporaryData.Instance.IsWorldGame());
		}
		Friend.Instance.SaveRecentBattle();
	}

	void AdjustComment()
	{
		// The input offset is raised by a fifth of the NGUI screen height only on the first call.
		// commentInput stays true afterwards, so repeated calls do not keep pushing it upward.
		if (!commentInput)
		{
			commentInput = true;

			Vector3 localPos = commentInputOffset.localPosition;
			Vector3 moveDist = localPos.setVectorY(localPos.y + SingletonMonoBehaviour<UIForward>.Instance.NGUIHeight / 5f);
			MyTween.Add(commentInputOffset.gameObject, 0.30f, 0.0f).Move(moveDist, MyTween.EaseCircOut, Space.Self);
		}

		// devCommentValue walks through 1, then 11 or 12 (keyboard confirmed or cancelled), then
		// 14 and 15 inside SendComment, recording how far the send got.
		devCommentValue = 1;

		// Opens the keyboard seeded with the current ownComment and a 256-character limit. The
		// callback always ends the adjust state, but only sends when the keyboard result is true.
		SingletonMonoBehaviour<KeyboardManager>.Instance.OpenKeyboard(ownComment, 256, (result, text) =>
		{
			openSubMenu = false;
			devCommentValue = result ? 11 : 12;
			EndAdjustComment();
			if (result)
			{
				ownComment = text;
				SendComment();
			}
		});
	}

	void EndAdjustComment()
	{
		flagEndAdjustComment = true;
	}

	void SendComment()
	{
		// Sends to the currently selected tab's group with the current frame type and no extra
		// flags.
		SendComment((int)currentCommentGroupId, currentFrameTypeId);
	}

	void SendComment(int commentGroupId, GameConst.FRAMETYPE frameType)
	{
		SendComment(commentGroupId, frameType, 0);
	}

	void SendComment(int commentGroupId, GameConst.FRAMETYPE frameType, int exParam)
	{
		// An empty draft is dropped silently, leaving lastComments and the row counter untouched.
		if (string.IsNullOrEmpty(ownComment)) { return; }

		//直近２件が被っていたら発言不可
		if (lastComments.ContainsKey((GameConst.COM_GROUP)commentGroupId))
		{
			// Refuses a comment identical to the last one sent in the same group, unless bit 0x20
			// of exParam is set. The stored text is updated only when the send goes ahead.
			if (!string.IsNullOrEmpty(lastComments[(GameConst.COM_GROUP)commentGroupId]) && lastComments[(GameConst.COM_GROUP)commentGroupId].CompareTo(ownComment) == 0 && ((exParam & 0x20) == 0))
			{
				dialog_roomForward.ShowDialog("同じメッセージは\n連続して送れません");
				return;
			}
			lastComments[(GameConst.COM_GROUP)commentGroupId] = ownComment;
		}
		else { lastComments.Add((GameConst.COM_GROUP)commentGroupId, ownComment); }

		devCommentValue = 14;

		// The own counter starts at 1 when missing, so the first outgoing row id is 2. AddComment
		// later overwrites the counter with the row id actually received.
		if (!commentRowIdList.ContainsKey(ownUserId))
		{
			commentRowIdList.Add(ownUserId, 1);
		}

		// Falls back to player id 3002 when the sender is not in joinMember, for example while not
		// seated in the game.
		int playerId = 3002;
		if (joinMember.ContainsKey(ownUserId))
		{
			playerId = joinMember[ownUserId].playerId;
		}
		// The row id sent is the last known own row plus one. The counter itself is not advanced
		// here, so the echoed comment is what moves it forward in AddComment.
		JrPhotonHandler.Instance.CallRPCSendComment(ownUserId, playerId, ownUserName, currentTurnDay,
			(int)currentStateGame, (int)GameConst.COMMENTTYPE.FREE, (int)frameType, commentGroupId, 0, null, false, 0,
			ownComment, TemporaryData.Instance.serverDateTimeString, exParam,
			commentRowIdList[ownUserId] + 1, 0);

		devCommentValue = 15;

		// The draft is cleared only after the RPC call, so a duplicate rejection above keeps the
		// text for editing.
		ownComment = string.Empty;

		// The flag accumulates with OR, so once a village comment has been sent, the system
		// warning is cleared on this or any later send.
		flgExecComment |= (commentGroupId == (int)GameConst.COM_GROUP.VILLAGE);
		if (flgExecComment && flgShowCommentWarning)
		{
			flgShowCommentWarning = false;
			SetWarning_System(GameConst.WARNING_SYSTEM.NONE);
		}
	}

	void SendCommentGM(GameConst.TALENT_MASTER showTalentId, int showUserId, bool showGrave, int targetPhotonId, string text, int commentExParam = 0, int setRowId = -1)
	{
		SendCommentGM(showTalentId, new int[] { showUserId }, showGrave, targetPhotonId, text, commentExParam, setRowId);
	}

	/// <summary>
	/// Only the Photon owner emits game-master lines, which are sent under sender id -2 into the
	/// village group. setRowId of -1 means the next row after the -2 counter; any other value is
	/// used as given.
	/// </summary>
	void SendCommentGM(GameConst.TALENT_MASTER showTalentId, int[] showUserIds, bool showGrave, int targetPhotonId, string text, int commentExParam, int setRowId = -1, int delay = 0)
	{
		if (photonOwner)
		{
			if (!commentRowIdList.ContainsKey(-2))
			{
				commentRowIdList.Add(-2, 1);
			}
			if (setRowId == -1)
			{
				setRowId = commentRowIdList[-2] + 1;
			}
			JrPhotonHandler.Instance.CallRPCSendComment(-2, 	0, MasterPlayer.Instance.GetData(0).playerName, currentTurnDay,
				(int)currentStateGame, (int)GameConst.COMMENTTYPE.FREE, 0, (int)GameConst.COM_GROUP.VILLAGE, (int)showTalentId, showUserIds, showGrave, delay,
				text, TemporaryData.Instance.serverDateTimeString, commentExParam, setRowId, targetPhotonId);
		}
	}

	void SendCommentLeader(string text, int delay = 0)
	{
		if (photonOwner)
		{
			if (!commentRowIdList.ContainsKey(-1))
			{
				commentRowIdList.Add(-1, 1);
			}
			// Leader lines go under sender id -1 with player id 3001 and that player's master
			// name. They carry the wolf frame type and the showGrave flag set to true.
			JrPhotonHandler.Instance.CallRPCSendComment(-1, 3001, MasterPlayer.Instance.GetData(3001).playerName, currentTurnDay,
				(int)currentStateGame, (int)GameConst.COMMENTTYPE.FREE, (int)GameConst.FRAMETYPE.WOLF, (int)GameConst.COM_GROUP.VILLAGE, 0, null, true, delay,
				text, TemporaryData.Instance.serverDateTimeString, 0, commentRowIdList[-1] + 1, 0);
		}
	}

	void SendCommentDate(int targetDay)
	{
		if (photonOwner)
		{
			if (!commentRowIdList.ContainsKey(-2))
			{
				commentRowIdList.Add(-2, 1);
			}
			// Day-marker lines use sender id -3 and comment type DAY, with text built from the day
			// number. The row id is taken from the -2 counter.
			JrPhotonHandler.Instance.CallRPCSendComment(-3, 0, string.Empty, currentTurnDay,
				(int)currentStateGame, (int)GameConst.COMMENTTYPE.DAY, (int)GameConst.FRAMETYPE.WOLF, (int)GameConst.COM_GROUP.VILLAGE, 0, null, true, 0,
				(targetDay + "日目"), TemporaryData.Instance.serverDateTimeString, 0, commentRowIdList[-2] + 1, 0);
		}
	}

	IEnumerator ShortcutScroll(bool toHead)
	{
		// isLoadingGroup is held true while the scroll runs. CreateRoomCommentObject reserves new
		// comments instead of inserting them mid-scroll.
		isLoadingGroup = true;
		yield return StartCoroutine(commentView.AutoScroll(true, 0, 0.15f, toHead, null, null));
		isLoadingGroup = false;
	}

	IEnumerator AddComment(int userId, int playerId, string userName, int commentGroupId, GameConst.TALENT_MASTER showTalentId, int[] showUserIds, bool showGrave, int delay, int commentDay, STATE_GAME commentStateGame, int commentType, int frameType, string text, string date, int commentExParam, int rowId, int cntId)
	{
		string orgText = text;
		// A new sender's counter starts at 0. The 21 marker below only records that the incoming
		// row id is not newer than the last one seen; the comment is still processed.
		if (!commentRowIdList.ContainsKey(userId))
		{
			commentRowIdList.Add(userId, 0);
		}
		UpdateDevCommentData(userId, cntId, 2, commentRowIdList[userId]);
		if (commentRowIdList[userId] >= rowId)
		{
			UpdateDevCommentData(userId, cntId, 21, commentRowIdList[userId]);
		}
		// With bit 0x80 set and a recipient list present, the comment is dropped entirely unless
		// the own user id is in showUserIds. The row counter is not advanced in that case.
		if ((commentExParam & 0x80) > 0 && showUserIds != null)
		{
			bool flgOwn = false;
			foreach (int id in showUserIds)
			{
				if (id == ownUserId)
				{
					flgOwn = true;
				}
			}
			if (!flgOwn)
			{
				yield break;
			}
		}
		// Advances the sender's row counter to the received row id only after the recipient check
		// has passed.
		commentRowIdList[userId] = rowId;
		UpdateDevCommentData(userId, cntId, 3, -1);
		//入室準備中に受信したコメントは（入室処理完了までコメントに反映しない用にしているので）すぐに反映してずれを防ぐ
		if (prepareRoom)
		{
			delay = 0;
		}
		//コメントのフィルタリング状態を解除
		if (filterTargetUserId != 0 && filterTargetUserId != -6 && userId == ownUserId)
		{
			yield return StartCoroutine(FilterCancel(currentCommentGroupId));
		}

		int coCharaId = 0;
		bool containNgWord = false;
		// Text checks, theme-word tracking and the server upload apply only to these six comment
		// types. Other types skip straight to sounds and display.
		if (commentType == (int)GameConst.COMMENTTYPE.COMINGOUT || commentType == (int)GameConst.COMMENTTYPE.FREE || commentType == (int)GameConst.COMMENTTYPE.STAMP || commentType == (int)GameConst.COMMENTTYPE.SET || commentType == (int)GameConst.COMMENTTYPE.WARSTART_THEME || commentType == (int)GameConst.COMMENTTYPE.AGENDA)
		{
			//チェック対象テキストの編集
			string checkTargetText = null;
			if (commentType == (int)GameConst.COMMENTTYPE.COMINGOUT)
			{
				// For coming-out comments, the character id is parsed from the text and the check
				// text becomes that character's name followed by "CO". The id is kept for the
				// reveal handling at the end.
				coCharaId = JrUtility.parseCOCharaIdFromComment(text);
				checkTargetText = MasterCharacter.Instance.GetData(coCharaId).charaName + "CO";
			}
			if (commentType == (int)GameConst.COMMENTTYPE.STAMP)
			{
				int tmp = 0;
				// The same variable is passed for both ids because only the stamp's text output is
				// needed here.
				JrUtility.parseStampIdFromComment(text, ref tmp, ref tmp, ref checkTargetText);
			}
			if (commentType == (int)GameConst.COMMENTTYPE.FREE)
			{
				checkTargetText = JrUtility.convertTextForSearch(text);
				// NG-word masking applies only to positive user ids, so system senders (-1, -2,
				// -3) are never masked.
				if (userId > 0)//人の発言
				{
					//ngwordチェック
					char[] charTextArray = checkTargetText.ToCharArray();
					char[] charTextArray2 = text.ToCharArray();
					foreach (string each in ngwordList)
					{
						// Each match is overwritten with '*' in both the search text and the shown
						// text, at the same indices. Rebuilding checkTargetText from the masked
						// array removes that match, so the while loop moves on to the next
						// occurrence.
						while (checkTargetText.Contains(each))
						{
							int index = checkTargetText.IndexOf(each);
							for (int j = 0; j < each.Length; j++)
							{
								charTextArray[index + j] = '*';
								charTextArray2[index + j] = '*';
							}
							checkTargetText = new string(charTextArray);
							containNgWord = true;
						}
					}
					if (containNgWord)
					{
						text = new string(charTextArray2);
						//テキスト下部に警告を出す
						if (userId == ownUserId)
						{
							// ngwordCount counts the player's own masked comments. In world games,
							// counts 1-2 show the plain warning, 3-4 warn about suspension, and 5
							// or more suspend commenting.
							ngwordCount++;
							if (!prepareRoom)
							{
								ngwordTime = Time.time;
								label_board_ngword.text = "禁止用語が含まれています！";
								if (TemporaryData.Instance.IsWorldGame())
								{
									if (ngwordCount <= 2)
									{
										label_board_ngword.text = "禁止用語が含まれています！";
									}
									else if (ngwordCount <= 4)
									{
										label_board_ngword.text = "禁止用語が多いと発言・アカウントを停止します";
									}
									else//停止
									{
										label_board_ngword.text = "発言が停止されました";
										// On suspension, commenting is disabled. Before the game
										// starts the player is also added to the room NG list and
										// leaves the join. Outside room preparation, an owner
										// additionally gets a room-creation ban lasting the
										// tm_unb_cr minutes, and an entry-NG RPC is sent.
										enableComment = false;
										if (!isGameStart)
										{
											JrPhotonUtility.AddUserToRoomNGUserList(ownUserId);
											StartCoroutine(_JoinCancelGame());
										}
										if (!prepareRoom)
										{
											//アカウント停止
											if (photonOwner)
											{
												UserStatus.Instance.term_unableCreateRoom = TemporaryData.Instance.serverDateTime.AddMinutes((double)MasterDefine.Instance.GetData("tm_unb_cr").valueInt).ToString();
												UserStatus.Instance.Save();
											}
											JrPhotonHandler.Instance.CallRPCEntryNg(ownUserId, currentTurnDay);
										}
										// Announces the suspension to the room under the suspended
										// speaker's name. This uses SendCommentGM, which sends
										// only when this client is the Photon owner.
										SendCommentGM(GameConst.TALENT_MASTER.NONE, 0, true, 0, userName + "の発言が停止されました", 0);
									}
								}
							}
						}
					}
				}
			}
			if (commentType == (int)GameConst.COMMENTTYPE.FREE || commentType == (int)GameConst.COMMENTTYPE.STAMP)
			{
				if (showComment(commentGroupId, showTalentId, showUserIds, showGrave))
				{
					// Only comments visible in the current tab have their check text queued in
					// reserveCheckTexts.
					reserveCheckTexts.Add(checkTargetText);
				}
			}

			//隠れ狂人テーマワード
			if (commentType == (int)GameConst.COMMENTTYPE.FREE || commentType == (int)GameConst.COMMENTTYPE.STAMP)
			{
				int currentDay = prepareRoom ? reserveTurnDay : currentTurnDay;
				// The hidden-madman theme word counts only for a living speaker holding that role.
				// It must be a village comment made during the day on the current day (the
				// reserved day while preparing), and only until the word has been cleared once.
				if (joinMember.ContainsKey(userId) &&
					joinMember[userId].deadDay == 0 &&
					joinMember[userId].actCharaId == (int)GameConst.CHARA.MADMAN_HIDE &&
					commentStateGame == STATE_GAME.DAY &&
					commentGroupId == (int)GameConst.COM_GROUP.VILLAGE &&
					commentDay == currentDay &&
					!string.IsNullOrEmpty(checkTargetText) &&
					!joinMember[userId].themeWordClear)
				{
					string currentTheme = joinMember[userId].currentTurnTheme(currentDay);
					string searchTheme = JrUtility.convertTextForSearch(currentTheme);
					// Matching is done on the search-normalised forms of both texts. Only the
					// speaker's own client shows the theme dialog.
					if (!string.IsNullOrEmpty(searchTheme) && checkTargetText.Contains(searchTheme))
					{
						joinMember[userId].CompThemeWord();
						if (userId == ownUserId)
						{
							dialog_room_talent_theme.SetInfo(currentTheme, true);
						}
					}
				}
			}
			if (!prepareRoom && userId == UserStatus.Instance.id_user)
			{
				// Only the player's own comments are uploaded, sent with the unmasked original
				// text and the NG flag. Comments replayed during room preparation are not uploaded
				// again.
				HttpConnecter.ConnectSendComment(TemporaryData.Instance.enterRoomId, commentGroupId, commentDay, orgText, 0, containNgWord, null, null, true);
			}
		}
		UpdateDevCommentData(userId, cntId, 4, -1);
		// Wolf-group comments that arrive while another tab is open light up a badge, if the own
		// role can use the wolf board. The counter keeps growing but shows at most 99, so a count
		// of 120 displays "99".
		if (joinGame && MasterCharacter.Instance.GetData(ownActCharaId).boardJinrow > 0 && commentGroupId == (int)GameConst.COM_GROUP.WOLF && currentCommentGroupId != GameConst.COM_GROUP.WOLF)
		{
			mark_exist_comment_wolf.gameObject.SetActive(true);
			label_mark_exist_comment_wolf.text = (++count_mark_exist_comment_wolf <= 99 ? count_mark_exist_comment_wolf : 99).ToString();
		}
		//SEとか諸々処理
		if (commentExParam > 0)
		{
			if ((commentExParam & 0x10) > 0)
			{
				// With bit 0x10 set, the low four bits pick the sound: 1 plays the door sound
				// (only while matching), 2 plays time shortcut and 4 plays time extension. During
				// room preparation none of them play.
				if ((commentExParam & 0x0f) == 1)
				{
					if (currentStateGame == STATE_GAME.MATCHING && !prepareRoom)
					{
						SoundManager.PlaySe(se_door);
					}
				}
				else if ((commentExParam & 0x0f) == 2)
				{
					if (!prepareRoom)
					{
						SoundManager.PlaySe(se_time_shortcut);
					}
				}
				else if ((commentExParam & 0x0f) == 4)
				{
					if (!prepareRoom)
					{
						SoundManager.PlaySe(se_time_extent);
					}
				}
			}
		}
		//入室準備処理中はSEなし
		if (!prepareRoom && commentGroupId != (int)GameConst.COM_GROUP.WOLF && commentGroupId != (int)GameConst.COM_GROUP.GRAVE)
		{
			// The general comment sound is skipped for wolf and grave groups and while the room is
			// being prepared.
			JrUtility.playCommentSe((GameConst.COMMENTTYPE)commentType, (GameConst.FRAMETYPE)frameType, text, userId);
		}

		// The stored comment carries the possibly masked text and Time.time. Both the original
		// list and the visible list work from this one object.
		RoomCommentData commentData = new RoomCommentData(userId, playerId, userName, commentGroupId, showTalentId, showUserIds, showGrave, commentDay, commentType, frameType, text, date, commentExParam, delay, Time.time);
		commentData.devCntId = cntId;
		orgCommentList.Add(commentData);

		CreateRoomCommentObject(commentData, true);
		//発言者のCO情報反映(CO再生)
		if (coCharaId > 0)
		{
			// A coming-out updates the speaker's CO state and announces it through a game-master
			// line. The follow-up RPC is sent only by the speaker's own client, and only while all
			// of the listed conditions on character 34 and the day state hold.
			joinMember[userId].SetCommingOut(coCharaId);
			SendCommentGM(GameConst.TALENT_MASTER.NONE, 0, true, 0, joinMember[userId].showGameName + "が" + MasterCharacter.Instance.GetData(coCharaId).charaName + "だと正体を明かしました", 0);
			if (coCharaId == 34 && joinMember[userId].actCharaId == 34 && joinMember[userId].dokusaiCODay == 0 && currentStateGame == STATE_GAME.DAY && dayDeadElder == 0 && ownUserId == userId)
			{
				JrPhotonHandler.Instance.CallRPCUseDokusai(ownUserId, commentDay);
			}
		}
	}

	void CreateRoomCommentObject(RoomCommentData roomCommentData, bool autoScroll, float scrollTime = -1)
	{
		UpdateDevCommentData(roomCommentData.userId, roomCommentData.devCntId, 5, -1);
		// While the view is not framed in, is moving, is loading a group, or already has reserved
		// comments, a comment not yet created is queued instead of shown. Queuing when others are
		// waiting keeps arrival order. During room preparation this queueing is skipped.
		if (!isCommentIn || isCommentMoving || reserveCommentList.Count > 0 || isLoadingGroup)
		{
			if (!joinGame || !prepareRoom)
			{
				if (!prepareRoom && !roomCommentData.createdOnce)
				{
					if (!reserveCommentList.Contains(roomCommentData))
					{
						reserveCommentList.Add(roomCommentData);
					}
					return;
				}
			}
		}
		UpdateDevCommentData(roomCommentData.userId, roomCommentData.devCntId, 6, -1);
		_CreateRoomCommentObject_CheckDelay(roomCommentData, autoScroll, scrollTime);
	}

	//delayによって作成できない場合は、遅延待ちリストに入って待機する
	bool _CreateRoomCommentObject_CheckDelay(RoomCommentData roomCommentData, bool autoScroll = true, float scrollTime = -1)
	{
		// Outside room preparation, a comment whose delay has not yet passed is queued once
		// (Contains prevents duplicates) and the caller gets false.
		if (!roomCommentData.PassDelay && !prepareRoom)
		{
			if (!reserveCommentList.Contains(roomCommentData))
			{
				reserveCommentList.Add(roomCommentData);
			}
			return false;
		}
		_CreateRoomCommentObject(roomCommentData, autoScroll, scrollTime);
		return true;
	}

	void _CreateRoomCommentObject(RoomCommentData roomCommentData, bool autoScroll, float scrollTime = -1)
	{
		// createdOnce is set before the visibility check, so a hidden comment is still marked as
		// processed. CreateRoomCommentObject will not queue it again.
		roomCommentData.createdOnce = true;
		//コメント表示できるか再判定
		if (!showComment(roomCommentData.commentGroupId, roomCommentData.showTalentId, roomCommentData.showUserIds, roomCommentData.showGrave))
		{
			return;
		}
		UpdateDevCommentData(roomCommentData.userId, roomCommentData.devCntId, 7, -1);
		//コメントフィルタによる表示処理
		if (filterTargetUserId != 0 && roomCommentData.commentType != (int)GameConst.COMMENTTYPE.DAY)
		{
			if (filterTargetUserId == -4)
			{
				if (roomCommentData.commentType != (int)GameConst.COMMENTTYPE.COMINGOUT)
				{	return;	}
			}
			else if (filterTargetUserId == -5)
			{
				if ((roomCommentData.commentExParam & 0x20) == 0)
				{	return;	}
			}
			else if (filterTargetUserId == -6)
			{
				if (!wolfMembers.Contains(roomCommentData.userId) || roomCommentData.commentGroupId != (int)GameConst.COM_GROUP.WOLF)
				{	return;	}
			}
			else if (roomCommentData.userId != filterTargetUserId)
			{	return;	}
		}
		UpdateDevCommentData(roomCommentData.userId, roomCommentData.devCntId, 8, -1);
		//勝手アラート表示処理
		if ((roomCommentData.commentExParam & 0x40) != 0)
		{
			// Private-audience notes are appended while the game is running (or being replayed
			// before its end). After the game ends, only the placeholder is swapped, so the hidden
			// detail is revealed in the final log.
			bool showForceAlert = (prepareRoom && reserveStateGame != STATE_GAME.END) || isGameStart;
			string addText = roomCommentData.orgComment;
			if (showForceAlert)
			{
				if (roomCommentData.showTalentId == GameConst.TALENT_MASTER.WOLF_ALL)
				{
					StringBuilder sb = new StringBuilder();
					sb.AppendLine(addText);
					sb.Append("※このメッセージは人狼にしか見えません");
					addText = sb.ToString();
				}
				if (roomCommentData.showTalentId == GameConst.TALENT_MASTER.WOLF_INTELI)
				{
					StringBuilder sb = new StringBuilder();
					sb.AppendLine(addText);
					sb.Append("※このメッセージは賢狼にしか見えません");
					addText = sb.ToString();
				}
				if (roomCommentData.showTalentId == GameConst.TALENT_MASTER.PSYCHIC)
				{
					StringBuilder sb = new StringBuilder();
					sb.AppendLine(addText);
					sb.Append("※このメッセージは霊媒能力を持つ人にしか見えません");
					addText = sb.ToString();
				}
				// The "only visible to you" note is added when a recipient list exists and does
				// not contain 0, because 0 stands for everyone in showComment.
				if (roomCommentData.showUserIds != null && !roomCommentData.showUserIds.Contains(0))
				{
					StringBuilder sb = new StringBuilder();
					sb.AppendLine(addText);
					sb.Append("※このメッセージはあなたにしか見えません");
					addText = sb.ToString();
				}
				if (addText.Contains("$偽占い師$"))
				{
					addText = addText.Replace("$偽占い師$", "占い師");
				}
			}
			else if(currentStateGame == STATE_GAME.END || reserveStateGame == STATE_GAME.END)
			{
				if (addText.Contains("$偽占い師$"))
				{
					addText = addText.Replace("$偽占い師$", "偽占い師");
				}
			}
			//コメントが確定しないとわからない情報の反映
			roomCommentData.UpdateComment(addText);
		}
		//コメント作成処理
		int commentCount = commentView.dataCount;
		// The row id is reassigned to the view's position: with 10 rows already shown, this
		// comment becomes row 11. This overwrites the network row id that AddComment compared
		// against.
		roomCommentData.rowId = commentCount + 1;
		if (prepareRoom)
		{
			roomCommentData.flagSound = true;
		}

		UpdateDevCommentData(roomCommentData.userId, roomCommentData.devCntId, 0, -1);
		//生成まで遅いと感じたら、生成まで猶予を持たないようにする
		if (--reserveCommentCount > 15)
		{
			roomCommentData.SetSoonPool(true);
		}
		ScrollUnitObject obj = commentView.CreateDataObject(gameObject, roomCommentData);
		// If the comment area is currently framed out, the new row is created already framed out.
		// The next CommentViewFrameIn then brings it in with the others.
		if (!isCommentIn && obj != null)
		{
			obj.FrameOut(0, 0);
		}
		//オートスクロール状態判断
		if (!prepareRoom && autoScroll)
		{
			// Auto-scroll is forced for the player's own comments, leader comments (-1), and any
			// comment within SETTIME_FORCEAUTOSCROLL of timeForceAutoScrollBase. Otherwise the
			// view decides, and an explicit scrollTime overrides the default 0.3 s (0 when framed
			// out).
			bool isAutoScroll = roomCommentData.userId == ownUserId || roomCommentData.userId == -1 || Time.time - timeForceAutoScrollBase < SETTIME_FORCEAUTOSCROLL;
			StartCoroutine(commentView.AutoScroll(isAutoScroll, commentCount - 1, scrollTime >= 0 ? scrollTime : (isCommentIn ? 0.3f : 0), false, LogDevCommentAutoScroll, roomCommentData.comment));
		}
	}

	bool showComment(int commentGroupId, GameConst.TALENT_MASTER commentShowTalentId, int[] commentShowUserIds, bool showGrave)
	{
		// The ALL group is always shown; other groups must be in the load list of the current tab.
		if (currentCommentGroupId != GameConst.COM_GROUP.ALL && commentGroupId != (int)GameConst.COM_GROUP.ALL)
		{
			bool flgContainGroup = false;
			foreach (GameConst.COM_GROUP gId in GameConst.COM_GROUP_LOADLISTS[(int)currentCommentGroupId])
			{
				if ((int)gId == commentGroupId)
				{
					flgContainGroup = true;
					break;
				}
			}
			if (!flgContainGroup)
			{
				return false;
			}
		}
		//見れる発言かチェック処理
		if (currentCommentGroupId != GameConst.COM_GROUP.ALL && commentShowTalentId != 0 && commentShowTalentId != GameConst.TALENT_MASTER.WOLF_ALL && commentShowTalentId != ownTalentId)
		{
			if (currentCommentGroupId != GameConst.COM_GROUP.GRAVE || !showGrave)
			{
				return false;
			}
		}
		// WOLF_ALL comments need a wolf talent, with the same grave-tab exception as above.
		if (currentCommentGroupId != GameConst.COM_GROUP.ALL && commentShowTalentId == GameConst.TALENT_MASTER.WOLF_ALL && !JrUtility.isTalentWolf(ownTalentId))
		{
			if (currentCommentGroupId != GameConst.COM_GROUP.GRAVE || !showGrave)
			{
				return false;
			}
		}
		// A recipient list makes the comment visible when it contains 0 or the own user id.
		// Example: {0} shows to all, {5} shows only to user 5, and an empty array shows to no one
		// outside the grave exception.
		if (currentCommentGroupId != GameConst.COM_GROUP.ALL && commentShowUserIds != null)
		{
			bool visible = false;
			foreach (int id in commentShowUserIds)
			{
				if (id == 0 || id == ownUserId)
				{
					visible = true;
					break;
				}
			}
			if (!visible && (currentCommentGroupId != GameConst.COM_GROUP.GRAVE || !showGrave))
			{
				return false;
			}
		}
		return true;
	}

	IEnumerator CommentViewFrameIn(float time = 0.55f, float delay = 0f)
	{
		// Local games never slide the comment view in or out, so these coroutines return
		// immediately and leave isCommentIn unchanged.
		if (TemporaryData.Instance.IsLocalGame()) { yield break; }
		if (!isCommentIn)
		{
			isCommentMoving = true;
			commentView.FrameInObjects(time, 0, 0);
			// isCommentMoving stays true for the animation time plus a 0.1 s margin. New comments
			// are reserved during that window and only then is the view marked as in.
			yield return new WaitForSeconds(time + 0.1f);
			isCommentIn = true;
			isCommentMoving = false;
		}
	}

	IEnumerator CommentViewFrameOut(float time = 0.55f, float delay = 0f)
	{
		if (TemporaryData.Instance.IsLocalGame()) { yield break; }
		if (isCommentIn)
		{
			isCommentMoving = true;
			// isCommentIn is cleared before the animation starts, so comments arriving during the
			// slide-out are reserved at once.
			isCommentIn = false;
			commentView.FrameOutObjects(time, 0, 0);
			yield return new WaitForSeconds(time + 0.1f);
			isCommentMoving = false;
		}
	}

	IEnumerator FilterCancel(GameConst.COM_GROUP updateGroup)
	{
		filterSelecting = false;
		if (filterTargetUserId != 0)
		{
			// Clearing the filter and reloading the group happen only when a filter was actually
			// active. The warning, filter objects, member scroll bounds and talent selection are
			// reset on every call.
			filterTargetUserId = 0;
			prevCommentGroup = currentCommentGroupId;
			currentCommentGroupId = updateGroup;
			yield return StartCoroutine(_LoadGroup());
		}
		SetWarning_Action(GameConst.WARNING_ACTION.NONE);
		HideFilterObjects();
		panel_members.GetComponent<NGUIScrollView>().InvalidateBounds();
		panel_members.GetComponent<NGUIScrollView>().RestrictWithinBounds(false);
		if (devSelectTalentTarget)
		{
			CheckMemberSelected(devTalentUserId, currentUseTalentId);
		}
	}

	void ClearFilterParam()
	{
		filterSelecting = false;
		filterTargetUserId = 0;
	}

	void HideFilterObjects()
	{
		gmMemberObject.gameObject.SetActive(false);
		filterCOMemberObject.gameObject.SetActive(false);
		filterVoteMemberObject.gameObject.SetActive(false);
		filterWolfMemberObject.gameObject.SetActive(false);
		UpdateCommandArea();
	}

	void ForceCloseRoom()
	{
		// Marks the room as force-closed locally before telling the other clients, then leaves the
		// room in force-close mode.
		JrPhotonUtility.SetRoomForceClose();
		JrPhotonHandler.Instance.CallRPCRoomForceClose(UserStatus.Instance.id_user, UserStatus.Instance.name_user, UserStatus.Instance.friend_code);
		ExitRoom(GameConst.ROOMEXITMODE.FORCE_CLOSE);
	}

	void OpenSelectCharaDetail(int mainCharaId, int subCharaId, GameConst.CHARADETAIL_FROM fromType)
	{
		// The select dialog's detail action points back to OpenCharaDetail, so choosing a
		// character there opens the detail dialog with the same source flags.
		dialog_selectCharaDetail.detailAction = OpenCharaDetail;
		dialog_selectCharaDetail.SetInfo(mainCharaId, subCharaId, fromType);
		dialog_selectCharaDetail.OpenDialog();
	}

	void OpenCharaDetail(int detailCharaId, GameConst.CHARADETAIL_FROM fromType)
	{
		dialog_charaDetail.closeAction = null;
		// The character list is copied, so the detail dialog never holds ruleCharaList itself. A
		// null list becomes an empty one.
		List<int> selectCharaIdList = ruleCharaList != null ? new List<int>(ruleCharaList) : new List<int>();
		// fromType is a set of flags, and each set flag closes its source dialog and replaces
		// closeAction. When several are set, the last matching branch decides what reopens on
		// close.
		if ((fromType & GameConst.CHARADETAIL_FROM.CHARY_SELECT) > 0)
		{
			dialog_room_chara_select.CloseDialog();
			dialog_charaDetail.closeAction = () => { dialog_room_chara_select.OpenDialog(); };
		}
		if ((fromType & GameConst.CHARADETAIL_FROM.COMMENT) > 0)
		{
			dialog_charaDetail.closeAction = () => { enumWait = false; };
		}
		if ((fromType & GameConst.CHARADETAIL_FROM.RULE) > 0)
		{
			if (TemporaryData.Instance.IsLocalGame())
			{
				dialog_room_rule_local.CloseDialog();
				dialog_charaDetail.closeAction = () => { dialog_room_rule_local.OpenDialog(); };
			}
			else
			{
				dialog_room_rule.CloseDialog();
				dialog_charaDetail.closeAction = () => { dialog_room_rule.OpenDialog(); };
			}
		}
		if ((fromType & GameConst.CHARADETAIL_FROM.RESULT) > 0)
		{
			dialog_room_result.CloseDialog();
			dialog_charaDetail.closeAction = () => { ResultOpen(); };
		}
		dialog_charaDetail.SetInfo(detailCharaId, true, selectCharaIdList, ruleList);
		dialog_charaDetail.OpenDialog();
	}

	void UpdatePlayerCount()
	{
		// The badge is hidden first and shown again only when there is a positive count. Unhandled
		// states therefore leave it hidden.
		if (count_player == null || count_player.gameObject == null) { return; }
		count_player.gameObject.SetActive(false);
		string text = string.Empty;
		int shownCount = 0;
		int totalCount = 0;
		// While matching, the label shows joined/rule size, e.g. "参加 3/8". During play it shows
		// alive/joined players. After the game it shows the Photon room's player count with no
		// total.
		if (currentStateGame == STATE_GAME.MATCHING)
		{
			shownCount = currentJoinNum;
			totalCount = rulePlayerNum;
			text = "参加";
		}
		else if (currentStateGame == STATE_GAME.DAY || currentStateGame == STATE_GAME.EVENING || currentStateGame == STATE_GAME.EVENING_OTHER || currentStateGame == STATE_GAME.NIGHT || currentStateGame == STATE_GAME.NIGHT_OTHER || currentStateGame == STATE_GAME.LOCAL_SELECT || currentStateGame == STATE_GAME.LOCAL_NAVI)
		{
			shownCount = currentAliveNum;
			totalCount = currentJoinNum;
			text = "生存";
		}
		else if (currentStateGame == STATE_GAME.END)
		{
			if (PhotonNetwork.room != null)
			{
				shownCount = PhotonNetwork.room.playerCount;
			}
			totalCount = 0;
			text = "入室";
		}
		count_player.gameObject.SetActive(shownCount > 0);
		label_count_player.text = text + " " + shownCount;
		if (totalCount > 0) { label_count_player.text += "/" + totalCount; }
	}

	void UpdateWatcherCount()
	{
		// The watcher badge is shown only when there is at least one watcher. The label is updated
		// only if it exists.
		if (count_watcher != null)
		{
			int watcherCount = watcherInfos.Count;
			if(label_count_watcher != null)
			{
				label_count_watcher.text = "観戦 " + watcherCount + "人";
			}
			count_watcher.gameObject.SetActive(watcherCount > 0);
		}
	}
}
