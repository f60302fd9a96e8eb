/*
 * Runs the room's phase clock and the on-screen boards around it. UpdateTimer turns the gap
 * between nextTurnDate and the server time into whole seconds through getTurnTime. It redraws both
 * countdown widgets and their shortcut and extension buttons, and plays the 60, 30 and 10 second
 * narration once per phase. When the count reaches zero with execTimerTrigger set, it advances the
 * day or schedules a delayed end check. ShortCutTimer and ExtentTimer toggle the local player's
 * requests, and they share nextTurnDate and the naviTimeAt flags with UpdateTimer: setting
 * nextTurnDate to the server time ends the phase on the next update, and clearing the flags
 * re-arms narration. The remaining methods build the warning banners, background changes, stamp,
 * CO and speech-bubble boards, and the result screen.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System;
using System.Linq;

public partial class RoomController : SceneBehaviour
{
	/// <summary>
	/// Early endings are applied first because they set nextTurnDate to the server time, so
	/// getTurnTime returns 0 further down in the same call and the zero-time branch can run at
	/// once.
	/// </summary>
	private void UpdateTimer ()
	{
		if(currentStateGame == RoomController.STATE_GAME.MATCHING)
		{
			return;
		}

		// The logDay sets hold turn days for which an early end was recorded, and removing the day
		// before acting makes each early end apply once. For a shortcut, every member's shortcut
		// mark is reset to 0 and their comment refreshed, and only the photon owner sends the
		// announcement, so it is broadcast once.
		if(currentStateGame == STATE_GAME.DAY && logDayShortCut.Contains(currentTurnDay))
		{
			logDayShortCut.Remove(currentTurnDay);

			foreach(RoomMemberObject obj in joinMember.Values)
			{
				obj.SetTimeShortCut(0);
				obj.Comment();
			}
			if(photonOwner)
			{
				sb = new StringBuilder();
				sb.Append("時短成立！");
				SendCommentGM(GameConst.TALENT_MASTER.NONE, 0, true, 0, sb.ToString(), 0, -1);
			}

			// Marking all three cues as already played stops the 60, 30 and 10 second voices from
			// firing while the clock jumps straight to zero.
			naviTimeAt60 = true;
			naviTimeAt30 = true;
			naviTimeAt10 = true;
			nextTurnDate = TemporaryData.Instance.serverDateTime;
		}

		if(currentStateGame == RoomController.STATE_GAME.EVENING && logDayOtherEveningEnd.Contains(currentTurnDay))
		{
			logDayOtherEveningEnd.Remove(currentTurnDay);

			nextTurnDate = TemporaryData.Instance.serverDateTime;
		}

		if(currentStateGame == RoomController.STATE_GAME.NIGHT && logDayTalentEnd.Contains(currentTurnDay))
		{
			logDayTalentEnd.Remove(currentTurnDay);

			nextTurnDate = TemporaryData.Instance.serverDateTime;
		}

		if(currentStateGame == RoomController.STATE_GAME.EVENING_OTHER && logDayOtherEveningEnd.Contains(currentTurnDay))
		{
			logDayOtherEveningEnd.Remove(currentTurnDay);

			nextTurnDate = TemporaryData.Instance.serverDateTime;
		}

		if(currentStateGame == RoomController.STATE_GAME.NIGHT_OTHER && logDayOtherNightEnd.Contains(currentTurnDay))
		{
			logDayOtherNightEnd.Remove(currentTurnDay);

			nextTurnDate = TemporaryData.Instance.serverDateTime;
		}

		int turnTime = getTurnTime();
		// Widgets are touched only when one is visible and the whole-second value changed. For
		// example, 42.3 s remaining shows 43, and nothing is set again until the value rounds to
		// 42.
		if(count_time_org.currentActive || count_time_lerge.currentActive)
		{
			if(count_time_org.lastNumber != turnTime)
			{
				count_time_org.Set(turnTime);
				count_time_lerge.Set(turnTime);

				// Buttons appear only during the day with time left. Local games offer both then,
				// while online play also requires the player to have joined and be alive.
				bool showButtons = turnTime > 0 && currentStateGame == RoomController.STATE_GAME.DAY;
				if(TemporaryData.Instance.IsLocalGame())
				{
					count_time_org.SetShortcutActive(showButtons, showButtons);
					count_time_org.SetExtentActive(showButtons, showButtons);
					count_time_lerge.SetShortcutActive(showButtons, showButtons);
					count_time_lerge.SetExtentActive(showButtons, showButtons);
				}
				else
				{
					showButtons = showButtons && this.joinGame && this.isAlive;
					bool isShortCut = false;
					bool isExtent = false;
					if(joinMember.ContainsKey(ownUserId))
					{
						// A member's timeShortCutDay or timeExtentDay equal to the current day
						// means that request is active today. Each button is disabled while the
						// other is selected, shortcut also needs flgExecComment, and extension
						// needs enableExtentForNumPerDay.
						isShortCut = currentStateGame == RoomController.STATE_GAME.DAY &&  joinMember[ownUserId].timeShortCutDay == currentTurnDay;
						isExtent = currentStateGame == RoomController.STATE_GAME.DAY &&  joinMember[ownUserId].timeExtentDay == currentTurnDay;
					}

					count_time_org.SetShortcutActive(showButtons && flgExecComment && !isExtent, showButtons);
					count_time_org.SetShortcutSelected(isShortCut);
					count_time_org.SetExtentActive(showButtons && !isShortCut && enableExtentForNumPerDay, showButtons);
					count_time_org.SetExtentSelected(isExtent);

					// With under 30 s left and no comment yet, the talk warning is raised, and
					// this branch wins over the next because of the else. Otherwise the warning
					// clears once more than 15 s of the DAYTIME rule have passed; a 300 s day
					// clears it while turnTime is below 285.
					if(showButtons && turnTime < 30 && !flgExecComment)
					{
						SetWarning_System(GameConst.WARNING_SYSTEM.WARNING_TALK);
					}
					else if(showButtons && JrUtility.getRoomRules(ruleList, GameConst.RULEID.DAYTIME) - turnTime > 15)
					{
						SetWarning_System(GameConst.WARNING_SYSTEM.NONE);
					}
				}
			}
		}

		// Each cue fires once per flag. ExtentTimer's local branch clears the flags, so the cues
		// replay after an extension.
		if(this.currentStateGame == STATE_GAME.DAY || this.currentStateGame == STATE_GAME.EVENING || this.currentStateGame == STATE_GAME.EVENING_OTHER || this.currentStateGame == STATE_GAME.NIGHT || this.currentStateGame == STATE_GAME.NIGHT_OTHER)
		{
			if(!naviTimeAt60 && turnTime <= 60)
			{
				naviTimeAt60 = true;
				gmNarration.StartVoice(GMNarration.STATE.TIME_AT_60);
			}
			if(!naviTimeAt30 && turnTime <= 30)
			{
				naviTimeAt30 = true;
				gmNarration.StartVoice(GMNarration.STATE.TIME_AT_30);
			}
			if(!naviTimeAt10 && turnTime <= 10)
			{
				naviTimeAt10 = true;
				gmNarration.StartVoice(GMNarration.STATE.TIME_AT_10);
			}
		}

		// execTimerTrigger is cleared first so this branch runs once, even though turnTime stays 0
		// on later calls. Online, the day ends by requesting the evening phase with a start date
		// of server time plus a master value read in milliseconds, converted to seconds, plus 7 s;
		// a value of 3000 gives server time plus 10 s.
		if(turnTime == 0 && execTimerTrigger)
		{
			execTimerTrigger = false;
			if(currentStateGame == RoomController.STATE_GAME.DAY)
			{
				if(TemporaryData.Instance.IsLocalGame())
				{
					LocalSave(UserBreakData.BREAKSTATE.VOTE_START);
					StartCoroutine(this._ToVoteLocal());
				}
				else
				{
					string startDate = TemporaryData.Instance.serverDateTime.AddSeconds((double)((MasterDefine.Instance.GetIntValue("t_lmttm_tw")) / 1000f + 7f)).ToString();
					photonRoomNextTurn(STATE_GAME.EVENING, startDate);

					enableNextTurn = true;
				}
			}
			else if(currentStateGame == RoomController.STATE_GAME.EVENING)
			{
				// The other phases defer their end checks with Invoke: 3 s for night and 1.5 s
				// otherwise. Invoke finds the methods by their string names, so renaming the
				// Invoke* methods silently breaks these calls.
				Invoke("InvokeIsEndVote", 1.5f);
			}
			else if(currentStateGame == RoomController.STATE_GAME.EVENING_OTHER)
			{
				Invoke("InvokeIsEndEveningCurse", 1.5f);
			}
			else if(currentStateGame == RoomController.STATE_GAME.NIGHT)
			{
				Invoke("InvokeIsEndTalent", 3.0f);
			}
			else if(currentStateGame == RoomController.STATE_GAME.NIGHT_OTHER)
			{
				Invoke("InvokeIsEndNightCurse", 1.5f);
			}
		}
	}

	private void InvokeIsEndVote()
	{
		isEndVote(true, 1);
	}

	private void InvokeIsEndEveningCurse()
	{
		isEndOther(true);
	}

	/// <summary>
	/// After the talent end check, a pending wait tied to devTalentUserId is released by resetting
	/// it and enumWait, but only when an id was set.
	/// </summary>
	private void InvokeIsEndTalent()
	{
		isEndTalent(true, 1);

		if(devTalentUserId > 0)
		{
			devTalentUserId = 0;
			this.enumWait = false;
		}
	}

	private void InvokeIsEndNightCurse()
	{
		isEndOther(true);
	}

	/// <summary>
	/// Local games skip every check and end the phase at once: nextTurnDate becomes the server time
	/// and narration is suppressed.
	/// </summary>
	private void ShortCutTimer()
	{
		if(TemporaryData.Instance.IsLocalGame())
		{
			naviTimeAt60 = true;
			naviTimeAt30 = true;
			naviTimeAt10 = true;
			nextTurnDate = TemporaryData.Instance.serverDateTime;
			return;
		}
		
		// Online checks run in this order: an active extension, no comment yet, a 2 s cooldown
		// after any press, and a 10 s cooldown after a cancel. The first failing check shows its
		// dialog and stops.
		if(joinMember[ownUserId].timeExtentDay == currentTurnDay)
		{
			dialog_roomForward.ShowDialog("時間延長を選択中は\n選択できません", null);
			return;
		}
		
		if(!flgExecComment)
		{
			dialog_roomForward.ShowDialog("一度発言するまで\n選択できません", null);
			return;
		}
		
		// A stored time of 0 means the button was never pressed. The difference is in
		// milliseconds, so a press 1500 ms after the previous one is rejected.
		if(lastShortcutTime != 0 && (Utility.getMillSeconds() - lastShortcutTime) < 2000)
		{
			dialog_roomForward.ShowDialog("時短ボタン押下後は\n一定時間押せません", null);
			return;
		}
		
		if(lastShortcutCancelTime != 0 && (Utility.getMillSeconds() - lastShortcutCancelTime) < 10000)
		{
			dialog_roomForward.ShowDialog("時短キャンセル後は\n一定時間時短希望できません", null);
			return;
		}
		// The state toggles: an active request for today is reset to 0, otherwise it is set to
		// today, and the RPC carries the new wanted state. A cancel also starts the 10 s cancel
		// cooldown.
		bool isShortCut = joinMember[ownUserId].timeShortCutDay == currentTurnDay;
		int shortCutValue = isShortCut ? 0 : currentTurnDay;
		joinMember[ownUserId].SetTimeShortCut(shortCutValue);

		//room
		JrPhotonHandler.Instance.CallRPCRequestTimeShortcut(ownUserId, currentTurnDay, !isShortCut);
		lastShortcutTime = Utility.getMillSeconds();
		if(isShortCut)
		{
			lastShortcutCancelTime = Utility.getMillSeconds();
		}
		
		//log
		//時間に関する投票,(自ユーザ),(0),(投票日付)
		sb = new StringBuilder();
		// The log entry is code, own user id, 0 and day, ending with a period, for example
		// "311,42,0,3.". The code differs between a request and a cancel.
		sb.Append(isShortCut ? "312" : "311");
		sb.Append(",");
		sb.Append(ownUserId);
		sb.Append(",");
		sb.Append(0);
		sb.Append(",");
		sb.Append(currentTurnDay);
		sb.Append(".");
		HttpConnecter.ConnectRoomLog(TemporaryData.Instance.enterRoomId, currentTurnDay, (int)currentStateGame, sb.ToString());
	}

	/// <summary>
	/// Local games grant the extension directly: both counters play Burst, the deadline moves 120 s
	/// later, and the narration flags are cleared so the 60, 30 and 10 second cues can play again.
	/// </summary>
	private void ExtentTimer()
	{
		if(TemporaryData.Instance.IsLocalGame())
		{
			count_time_org.Burst();
			count_time_lerge.Burst();
			nextTurnDate = nextTurnDate.AddSeconds(120);
			naviTimeAt60 = false;
			naviTimeAt30 = false;
			naviTimeAt10 = false;
			return;
		}
		
		// Checks run in order: daily extension limit, an active shortcut, the 2 s press cooldown,
		// the 10 s cancel cooldown, then day phase with time left.
		if(!enableExtentForNumPerDay)
		{
			dialog_roomForward.ShowDialog("今日はもう延長できません", null);
			return;
		}
		
		if(joinMember[ownUserId].timeShortCutDay == currentTurnDay)
		{
			dialog_roomForward.ShowDialog("時短選択中は\n選択できません", null);
			return;
		}
		
		if(lastExtentTime != 0 && (Utility.getMillSeconds() - lastExtentTime) < 2000)
		{
			dialog_roomForward.ShowDialog("時間延長ボタン押下後は\n一定時間押せません", null);
			return;
		}
		
		if(lastExtentCancelTime != 0 && (Utility.getMillSeconds() - lastExtentCancelTime) < 10000)
		{
			dialog_roomForward.ShowDialog("時間延長キャンセル後は\n一定時間延長希望できません", null);
			return;
		}
		
		if(currentStateGame != RoomController.STATE_GAME.DAY || getTurnTime() <= 0)
		{
			dialog_roomForward.ShowDialog("延長希望できません", null);
			return;
		}
		
		// Unlike ShortCutTimer, the member's timeExtentDay is not changed here. Only the RPC
		// carries the toggled request, and cancels start the 10 s cancel cooldown.
		bool isExtent = joinMember[ownUserId].timeExtentDay == currentTurnDay;

		//room
		JrPhotonHandler.Instance.CallRPCRequestTimeExtent(ownUserId, currentTurnDay, !isExtent);
		lastExtentTime = Utility.getMillSeconds();
		if(isExtent)
		{
			lastExtentCancelTime = Utility.getMillSeconds();
		}
		
		//log
		//時間に関する投票,(自ユーザ),(0),(投票日付)
		sb = new StringBuilder();
		sb.Append(isExtent ? "322" : "321");
		sb.Append(",");
		sb.Append(ownUserId);
		sb.Append(",");
		sb.Append(0);
		sb.Append(",");
		sb.Append(currentTurnDay);
		sb.Append(".");
		HttpConnecter.ConnectRoomLog(TemporaryData.Instance.enterRoomId, currentTurnDay, (int)currentStateGame, sb.ToString());
	}

	/// <summary>
	/// The board is hidden first and re-shown only while daytime comments are enabled and turns are
	/// progressing. In world games with five or more NG words it stays fully visible. Otherwise it
	/// is fully visible for 5 s after ngwordTime and then fades over 2 s; at 6 s the alpha is
	/// (7-6)/2 = 0.5, and after 7 s it stays hidden.
	/// </summary>
	private void UpdateNgword()
	{
		board_ngword.gameObject.SetActive(false);

		if(EnableCommentFunctionByDaytime() && enableTurnProgress)
		{
			if (TemporaryData.Instance.IsWorldGame() && ngwordCount >= 5)
			{
				board_ngword.gameObject.SetActive(true);
				board_ngword.transform.Find("Position/Frame").GetComponent<UIWidget>().alpha = 1.0f;
				board_ngword.transform.Find("Position/Label").GetComponent<UIWidget>().alpha = 1.0f;
			}
			else if(Time.time - ngwordTime < 5.0f)
			{
				board_ngword.gameObject.SetActive(true);
				board_ngword.transform.Find("Position/Frame").GetComponent<UIWidget>().alpha = 1.0f;
				board_ngword.transform.Find("Position/Label").GetComponent<UIWidget>().alpha = 1.0f;
			}
			else if(Time.time - ngwordTime < 7.0f)
			{
				board_ngword.gameObject.SetActive(true);
				board_ngword.transform.Find("Position/Frame").GetComponent<UIWidget>().alpha = (7.0f - (Time.time - ngwordTime)) / 2.0f;
				board_ngword.transform.Find("Position/Label").GetComponent<UIWidget>().alpha = (7.0f - (Time.time - ngwordTime)) / 2.0f;
			}
		}
	}

	/// <summary>
	/// The board is visible for any type but NONE, and only FILTER sets text. With
	/// filterTargetUserId 0 it asks for a choice, a positive id names that joinMember entry, and
	/// -2, -5, -4 and -6 name the GM, vote, CO and wolf filter objects. Any other negative id
	/// leaves the label unchanged.
	/// </summary>
	private void SetWarning_Action(GameConst.WARNING_ACTION warningType)
	{
		board_warning_action.gameObject.SetActive(warningType != GameConst.WARNING_ACTION.NONE);

		if(warningType == GameConst.WARNING_ACTION.FILTER)
		{
			if(filterTargetUserId == 0)
			{
				board_warning_action.SetLabel("フィルターモード（人を選んでください）");
			}
			else if(filterTargetUserId > 0)
			{
				board_warning_action.SetLabel("フィルターモード（" + joinMember[filterTargetUserId].showGameName + "を選択中）");
			}
			else if(filterTargetUserId == -2)
			{
				board_warning_action.SetLabel("フィルターモード（" + gmMemberObject.showGameName + "を選択中）");
			}
			else if(filterTargetUserId == -5)
			{
				board_warning_action.SetLabel("フィルターモード（" + filterVoteMemberObject.showGameName + "を選択中）");
			}
			else if(filterTargetUserId == -4)
			{
				board_warning_action.SetLabel("フィルターモード（" + filterCOMemberObject.showGameName + "を選択中）");
			}
			else if(filterTargetUserId == -6)
			{
				board_warning_action.SetLabel("フィルターモード（" + filterWolfMemberObject.showGameName + "を選択中）");
			}
		}
		else
		{
			board_warning_action.SetLabel(string.Empty);
		}
	}

	/// <summary>
	/// Non-players only receive WATCHER, and local games drop the wait, talk and silent warnings.
	/// backWarningSystem remembers the last applied type, so repeated calls with the same type,
	/// such as every timer tick, return early. It is updated only when a warning is actually
	/// applied.
	/// </summary>
	private void SetWarning_System(GameConst.WARNING_SYSTEM warningType)
	{
		if(!this.joinGame && warningType != GameConst.WARNING_SYSTEM.WATCHER)
		{
			return;
		}

		if(TemporaryData.Instance.IsLocalGame())
		{
			if(warningType == GameConst.WARNING_SYSTEM.WAIT_CPU || warningType == GameConst.WARNING_SYSTEM.WAIT_ACT || warningType == GameConst.WARNING_SYSTEM.WAIT_PROLOG || warningType == GameConst.WARNING_SYSTEM.WARNING_TALK || warningType == GameConst.WARNING_SYSTEM.SILENT)
			{
				return;
			}
		}

		if(backWarningSystem == warningType)
		{
			return;
		}

		bool show = warningType != GameConst.WARNING_SYSTEM.NONE;
		string label = string.Empty;
		// This default sprite is used unless a case below picks the second one, as the wait,
		// sick-wolf and watcher banners do.
		string spriteName = "obj_terop_1";
		switch(warningType)
		{
		case GameConst.WARNING_SYSTEM.WAIT_CPU: label = "全員の処理が完了するまでお待ちください"; spriteName = "obj_terop_2";break;
		case GameConst.WARNING_SYSTEM.WAIT_ACT: label = "全員の行動が終わるまでお待ちください"; spriteName = "obj_terop_2";break;
		case GameConst.WARNING_SYSTEM.WAIT_PROLOG: label = "全員の確認が終わるまでお待ちください"; spriteName = "obj_terop_2";break;
		case GameConst.WARNING_SYSTEM.SICKWOLF: label = "病人を襲撃したため今夜は行動できません"; spriteName = "obj_terop_2";break;
		case GameConst.WARNING_SYSTEM.WARNING_TALK:
		{
			// This flag lets CallSelectStampBoard clear the talk warning once the player speaks.
			flgShowCommentWarning = true;
			label = "会話してください\u3000会話しないと『突然死』してしまいます\u3000会話してください\u3000会話しないと『突然死』してしまいます\u3000会話してください\u3000会話しないと『突然死』してしまいます\u3000会話してください\u3000会話しないと『突然死』してしまいます";
			break;
		}
		case GameConst.WARNING_SYSTEM.SILENT: label = "15秒間は発言できません"; break;
		case GameConst.WARNING_SYSTEM.VOTE: label = "処刑する人を選んでください"; break;
		case GameConst.WARNING_SYSTEM.CURSE: label = "道連れにする人を選んでください"; break;
		case GameConst.WARNING_SYSTEM.CURSE_WAIT: label = MasterCharacter.Instance.GetData(35).charaName + "の行動が終わるまでお待ちください"; break;
		case GameConst.WARNING_SYSTEM.TALENT:
		{
			// The label depends on currentUseTalentId. An id not listed here leaves the label
			// empty while the board is still shown.
			switch(currentUseTalentId)
			{
			case GameConst.TALENT_USE.RADE:
			case GameConst.TALENT_USE.WOLF_GOUYOKU:
			{
				// A second greedy-wolf pick takes precedence. On day 1 or earlier the label names
				// a fixed master player, phrased as an instruction locally and as an automatic
				// action online.
				if(greedWolfSelectTwice)
				{
					label = "２人目の襲撃する人を選んでください";
				}
				else if(this.currentTurnDay > 1)
				{
					label = "襲撃する人を選んでください";
				}
				else
				{
					if(TemporaryData.Instance.IsLocalGame())
					{
						label = "初日は" + MasterPlayer.Instance.GetData(3001).playerName + "を襲撃してください";
					}
					else
					{
 						label = "初日は自動で" + MasterPlayer.Instance.GetData(3001).playerName + "を襲撃します";
					}
				}
				break;
			}
			case GameConst.TALENT_USE.FORTUNE:
			case GameConst.TALENT_USE.KENJA:
			case GameConst.TALENT_USE.YOUJUTU:
			case GameConst.TALENT_USE.FORTUNE_FAKE:
			case GameConst.TALENT_USE.FORTUNE_FOX:
			{
				label = "占う人を選んでください";
				break;
			}
			case GameConst.TALENT_USE.GUARD:
			{
				label = "護衛する人を選んでください";
				break;
			}
			case GameConst.TALENT_USE.STEAL:
			{
				label = "盗む人を選んでください";
				break;
			}
			case GameConst.TALENT_USE.WANA:
			{
				label = "罠を設置する人を選んでください";
				break;
			}
			case GameConst.TALENT_USE.TOUBOU:
			{
				label = "逃亡先を選んでください";
				break;
			}
			case GameConst.TALENT_USE.HOLYGUARD:
			case GameConst.TALENT_USE.MIKOGUARD:
			{
				label = "聖なる護衛の発動先を選んでください";
				break;
			}
			case GameConst.TALENT_USE.MURDER:
			{
				label = "暗殺する人を選んでください";
				break;
			}
			case GameConst.TALENT_USE.LIEWOLF:
			{
				label = "人狼に仕立てる人を選んでください";
				break;
			}
			case GameConst.TALENT_USE.OUTBREAK:
			{
				label = "噛みつく人を選んでください";
				break;
			}
			case GameConst.TALENT_USE.PRESENT: 
			{
				label = "贈物をする人を選んでください";
				break;
			}
			case GameConst.TALENT_USE.WITCH_NOUSE:
			{
				label = "夜の行動を右上から選択してください";
				break;
			}
			case GameConst.TALENT_USE.WITCH_POISON:
			{
				label = "毒薬を使用する人を選んでください";
				break;
			}
			case GameConst.TALENT_USE.WITCH_RAISE:
			{
				label = "蘇生薬を使用する人を選んでください";
				break;
			}
			case GameConst.TALENT_USE.DOG_OWNER:
			{
				label = "飼い主を選択してください";
				break;
			}
			case GameConst.TALENT_USE.DOG_BITE:
			{
				label = "飼い主を襲撃しますか？";
				break;
			}
			case GameConst.TALENT_USE.NEEDLE:
			{
				label = "注射する人を選んでください";
				break;
			}
			case GameConst.TALENT_USE.WRAITH:
			{
				label = "とりつく人を選んでください";
				break;
			}
			case GameConst.TALENT_USE.WOLF_RIVIVE_FAKE:
			case GameConst.TALENT_USE.WOLF_TALENTED_SILENT:
			case GameConst.TALENT_USE.LOCAL_ATTEND_WOLF:
			{
				label = "気になる人を選んでください";
				break;
			}
			case GameConst.TALENT_USE.LOCAL_DOUBT_WOLF:
			{
				label = "人狼だと思う人を選んでください";
				break;
			}
			}
			break;
		}
		case GameConst.WARNING_SYSTEM.WATCHER:
		{
			spriteName = "obj_terop_2";
			// The longer watcher text appears only when the WATCHER_COMMENT rule is 1 and the room
			// is a friend or keyword game.
			if(JrUtility.getRoomRules(ruleList, GameConst.RULEID.WATCHER_COMMENT) == 1)
			{
				if(TemporaryData.Instance.IsFriendGame() || TemporaryData.Instance.IsKeywordGame())
				{
					label = "あなたは観戦中です\u3000他の観戦者や死亡したプレイヤーと会話を楽しむことができます";
				}
				else
				{
					label = "あなたは観戦中です";
				}
			}
			else
			{
				label = "あなたは観戦中です";
			}
			break;
		}
		}
		this.board_warning_system.gameObject.SetActive(show);
		if(show)
		{
			this.board_warning_system.SetData(label, spriteName);
		}
		
		backWarningSystem = warningType;
	}

	/// <summary>
	/// Returns the seconds remaining, rounded up and clamped at 0. For example, 12.2 s gives 13 and
	/// a deadline 3.5 s in the past gives 0, the value UpdateTimer treats as time up.
	/// </summary>
	private int getTurnTime()
	{
		TimeSpan t = nextTurnDate - TemporaryData.Instance.serverDateTime;

		return Mathf.Max(0, Mathf.CeilToInt((float)t.TotalSeconds));
	}

	/// <summary>
	/// Phases not matched here fall back to DAY. At END, win group 1 gives DAY and group 2 gives
	/// MIDNIGHT; when both are present, the later check wins and the result is MIDNIGHT.
	/// </summary>
	private RoomBg.STATE_BG GetBgDate()
	{
		RoomBg.STATE_BG nextStageBg = RoomBg.STATE_BG.DAY;
		if(currentStateGame == RoomController.STATE_GAME.PREPARE || currentStateGame == RoomController.STATE_GAME.MATCHING){
			nextStageBg = RoomBg.STATE_BG.DAY;
		}
		else if(currentStateGame == RoomController.STATE_GAME.DAY){
			nextStageBg = RoomBg.STATE_BG.DAY;
		}else if(currentStateGame == RoomController.STATE_GAME.CHECKROLE){
			nextStageBg = RoomBg.STATE_BG.DAY;
		}else if(currentStateGame == RoomController.STATE_GAME.PROLOG){
			nextStageBg = RoomBg.STATE_BG.DAY;
		}else if(currentStateGame == RoomController.STATE_GAME.EVENING || currentStateGame == RoomController.STATE_GAME.EXECUTE){
			nextStageBg = RoomBg.STATE_BG.EVENING;
		}else if(currentStateGame == RoomController.STATE_GAME.NIGHT){
			nextStageBg = RoomBg.STATE_BG.NIGHT;
		}else if(currentStateGame == RoomController.STATE_GAME.TALENT){
			nextStageBg = RoomBg.STATE_BG.MIDNIGHT;
		}else if(currentStateGame == RoomController.STATE_GAME.EVENING_OTHER || currentStateGame == RoomController.STATE_GAME.EVENING_OTHER_VIEW){
			nextStageBg = RoomBg.STATE_BG.EVENING;
		}else if(currentStateGame == RoomController.STATE_GAME.NIGHT_OTHER || currentStateGame == RoomController.STATE_GAME.NIGHT_OTHER_VIEW){
			nextStageBg = RoomBg.STATE_BG.MIDNIGHT;
		}else if(currentStateGame == RoomController.STATE_GAME.END){
			if (winGroupIds.Contains (1)) {
				nextStageBg = RoomBg.STATE_BG.DAY;
			}
			if (winGroupIds.Contains (2)) {
				nextStageBg = RoomBg.STATE_BG.MIDNIGHT;
			}
		}
		return nextStageBg;
	}

	/// <summary>
	/// Applies the current phase's background with zero transition time.
	/// </summary>
	private void InitBgDate()
	{
		RoomBg.STATE_BG nextStageBg = GetBgDate();
		
		StartCoroutine(ChangeBgDate(nextStageBg, 0.0f));
	}

	/// <summary>
	/// Nothing happens when the target is already current. progressBgChange stays true while
	/// roomBg's coroutine runs, and currentStateBg is updated only after that coroutine finishes.
	/// </summary>
	private IEnumerator ChangeBgDate(RoomBg.STATE_BG nextStageBg, float time)
	{
		if(currentStateBg == nextStageBg)
		{
			yield break;
		}
		
		progressBgChange = true;
		yield return StartCoroutine(roomBg._ChangeBg(nextStageBg, time));
		currentStateBg = nextStageBg;
		progressBgChange = false;
	}

	/// <summary>
	/// The first three entries of the GameConst.COLOR row become the red, green and blue channels;
	/// the three-argument Color constructor sets alpha to 1.
	/// </summary>
	private Color GetBgColor(int colorIndex)
	{
		return new Color(GameConst.COLOR[colorIndex][0],GameConst.COLOR[colorIndex][1],GameConst.COLOR[colorIndex][2]);
	}

	/// <summary>
	/// Opening is refused when the STAMP rule is 0 or CheckEnableStamp rejects the recent send
	/// times in stampTimes. forceReloadStampList is passed in and then recomputed, so the next open
	/// reloads the list only if this one happened during matching.
	/// </summary>
	private void OpenStampBoard()
	{
		if(JrUtility.getRoomRules(ruleList, GameConst.RULEID.STAMP) == 0)
		{
			dialog_roomForward.ShowDialog("屋敷の設定により\nスタンプは送れません", null);
			return;
		}

		if(!CheckEnableStamp(stampTimes))
		{
			dialog_roomForward.ShowDialog("短時間に連続して\nスタンプは送れません", null);
			return;
		}

		stampController.OpenStampBoard(gameObject, forceReloadStampList);
		forceReloadStampList = currentStateGame == STATE_GAME.MATCHING;
	}

	/// <summary>
	/// Sending a stamp counts as speaking only in the village comment group, and doing so can clear
	/// a talk warning raised by SetWarning_System.
	/// </summary>
	private void CallSelectStampBoard(int[] stampInfo)
	{
		if(!commentRowIdList.ContainsKey(ownUserId))
		{
			commentRowIdList.Add(ownUserId, 1);
		}

		flgExecComment |= currentCommentGroupId == GameConst.COM_GROUP.VILLAGE;

		if(flgExecComment && flgShowCommentWarning)
		{
			flgShowCommentWarning = false;
			SetWarning_System(GameConst.WARNING_SYSTEM.NONE);
		}

		// The replacement name is filled only when stampInfo[2] is 6. For example, {5, 12, 6}
		// gives "jrsta,5,12," followed by member 12's name, and any other kind gives "N".
		string replace = "N";
		if(stampInfo[2] == 6)
		{
			replace = joinMember[stampInfo[1]].showGameName;
		}

		string comment = "jrsta," + stampInfo[0] + "," + stampInfo[1] + "," + replace;
		int playerId = 3002;
		if(joinMember.ContainsKey(ownUserId))
		{
			playerId = joinMember[ownUserId].playerId;
		}

		// The row id sent is the stored value plus 1, and a missing entry is seeded with 1, so the
		// first send uses 2. The send time is then added to stampTimes for the rate check.
		JrPhotonHandler.Instance.CallRPCSendComment(ownUserId, playerId, ownUserName, currentTurnDay, (int)currentStateGame,
		                                            stampInfo[2], (int)currentFrameTypeId, (int)currentCommentGroupId, 
		                                            0, null, true, 0,
		                                            comment, TemporaryData.Instance.serverDateTimeString, 0, commentRowIdList[ownUserId] + 1, 0);
		//カウント
		stampTimes.Add(Time.time);
	}

	private void CallCloseStampBoard() 
	{
	}

	//CO
	private void OpenCOBoard()
	{
		// A player whose role was stolen but still appears to remain is checked by their starting
		// character id instead of ownActCharaId.
		int checkActCharaId = ownActCharaId;
		if(joinMember.ContainsKey(ownUserId) && joinMember[ownUserId].isStealedButShowRemain)
		{
			checkActCharaId = joinMember[ownUserId].startCharaId;
		}

		if(checkActCharaId == 1 && JrUtility.getRoomRules(ruleList, GameConst.RULEID.VILKATARI) == 0)
		{
			string villagerCharaName = MasterCharacter.Instance.GetData(1).charaName;
			
			dialog_roomForward.ShowDialog(villagerCharaName + "騙り（" + villagerCharaName + "はCO）できない\nルールになっています", null);
			return;
		}
		
		// The remaining checks run in order: day phase, joined, alive, past day 1, village group,
		// then the coTimes rate limit shared in form with stamps.
		if(currentStateGame != RoomController.STATE_GAME.DAY)
		{
			dialog_roomForward.ShowDialog("COは話し合いの時間にしかできません", null);
			return;
		}

		if(!this.joinGame)
		{
			dialog_roomForward.ShowDialog("観戦者はCOできません", null);
			return;
		}

		if(!this.isAlive)
		{
			dialog_roomForward.ShowDialog("死亡者はCOできません", null);
			return;
		}

		if(currentTurnDay <= 1)
		{
			dialog_roomForward.ShowDialog("対戦が開始されるまでCOできません", null);
			return;
		}

		if(currentCommentGroupId != GameConst.COM_GROUP.VILLAGE)
		{
			dialog_roomForward.ShowDialog("COは市民掲示板でしかできません", null);
			return;
		}

		if(!CheckEnableStamp(coTimes))
		{
			dialog_roomForward.ShowDialog("短時間に連続して\nCOできません", null);
			return;
		}

		coController.OpenComingOutBoard(gameObject, ruleList, JrPhotonUtility.GetRoomRuleCharacter());
	}

	/// <summary>
	/// Sends "jrco," plus the chosen id as comment type 3, logs "301,user,0,id." and records the
	/// time in coTimes for OpenCOBoard's rate check.
	/// </summary>
	private void CallSelectCOBoard(int coCharaId)
	{
		if(!commentRowIdList.ContainsKey(ownUserId))
		{
			commentRowIdList.Add(ownUserId, 1);
		}

		string comment = "jrco," + coCharaId;
		JrPhotonHandler.Instance.CallRPCSendComment(ownUserId, joinMember[ownUserId].playerId, ownUserName, currentTurnDay, (int)currentStateGame, 
		                                            3, (int)currentFrameTypeId, (int)currentCommentGroupId, 
		                                            0, null, true, 0,
		                                            comment, TemporaryData.Instance.serverDateTimeString, 0, commentRowIdList[ownUserId] + 1, 0);

		//log
		//CO,(自ユーザ),(0),(COした役職ID)
		sb = new StringBuilder();
		sb.Append(301);
		sb.Append(",");
		sb.Append(ownUserId);
		sb.Append(",");
		sb.Append(0);
		sb.Append(",");
		sb.Append(coCharaId);
		sb.Append(".");
		HttpConnecter.ConnectRoomLog(TemporaryData.Instance.enterRoomId, currentTurnDay, (int)currentStateGame, sb.ToString());

		//カウント
		coTimes.Add(Time.time);
	}
	
	private void CallCloseCOBoard() 
	{
	}

	//吹き出し
	private void OpenFukidashiBoard()
	{
		fukidashiController.OpenFukidashiBoard(gameObject);
	}

	/// <summary>
	/// The chosen frame type is kept for later comments and the button mark sprite is swapped.
	/// Frame types other than these three leave the previous sprite.
	/// </summary>
	private void CallSelectFukidashiBoard(int frameTypeId)
	{
		//現在の吹き出しスプライト
		currentFrameTypeId = (GameConst.FRAMETYPE)frameTypeId;
		if(currentFrameTypeId == GameConst.FRAMETYPE.NORMAL)
		{
			btn_openFukidashi.transform.Find("mark").GetComponent<UISprite>().spriteName = "txt_hukidashi";
		}
		else if(currentFrameTypeId == GameConst.FRAMETYPE.THINK)
		{
			btn_openFukidashi.transform.Find("mark").GetComponent<UISprite>().spriteName = "txt_hukidashi_moya";
		}
		else if(currentFrameTypeId == GameConst.FRAMETYPE.AFFIRME)
		{
			btn_openFukidashi.transform.Find("mark").GetComponent<UISprite>().spriteName = "txt_hukidashi_toge";
		}
	}
	private void CallCloseFukidashiBoard() 
	{
	}

	//結果画面
	private void ResultNextHope()
	{
		JrPhotonHandler.Instance.CallRPCFookEventEachUser(UserStatus.Instance.id_user, 101, 0);
	}

	/// <summary>
	/// Result rows are built only on the first open, checked through setData, skipping entries
	/// whose userId is -1. A member counts as a winner on a WIN result or addWin. Every open then
	/// re-shows the dialog and the banner ads, reloading the named banner if it exists and creating
	/// it at the bottom otherwise.
	/// </summary>
	private void ResultOpen()
	{
		if(!dialog_room_result.setData)
		{

			foreach(RoomMemberObject obj in joinMember.Values)
			{
				if(obj.userId == -1)
					continue;

               
				bool flag_win = obj.gameResult == GameConst.GAMERESULT.WIN || obj.addWin;
				dialog_room_result.CreateObject(obj.userId, obj.userName, getResultPoint(obj.userId, obj.realCharaId, obj.subCharaId), flag_win,
				                                obj.playerId, obj.GetAllCharaIds(), obj.charaBaddyGroup, obj.subCharaId, obj.subCharaBaddyGroup,
				                                devComUserIds.Contains(obj.userId));
            }
			
			dialog_room_result.FinalAdjustment();
        }
		dialog_room_result.OpenDialog();

        Zensatra.Ad.AdManager.instance.SetVisible(TemporaryData.Instance.flagShowBannerAd);
		if (Zensatra.Ad.AdManager.GetInstance("zensatra").isCreatedBanner) {
			Zensatra.Ad.AdManager.GetInstance("zensatra").SetVisible(true);
			Zensatra.Ad.AdManager.GetInstance("zensatra").Reload();
		} else {
			Zensatra.Ad.AdManager.GetInstance("zensatra").CreateBanner(Zensatra.Ad.AdPlugin.Position.Bottom);
		}
		SingletonMonoBehaviour<UIForward>.Instance.SetDeviceInfosPosition(true);

		// The world like prompt and the friend-apply prompt each appear until their close action
		// sets and saves the matching user flag, so each is shown once per account.
		if(TemporaryData.Instance.IsWorldGame() && !UserStatus.Instance.flag_checkWorldIine)
		{
			dialog_room_for_world_iine.closeAction = () =>
			{
				//終わったフラグを立てる
				UserStatus.Instance.flag_checkWorldIine = true;
				UserStatus.Instance.Save();
			};
			dialog_room_for_world_iine.OpenDialog();
		}

		if(TemporaryData.Instance.IsKeywordGame() && !UserStatus.Instance.flag_checkFriendApply)
		{
			dialog_room_for_friend_apply.closeAction = () =>
			{
				//終わったフラグを立てる
				UserStatus.Instance.flag_checkFriendApply = true;
				UserStatus.Instance.Save();
			};
			dialog_room_for_friend_apply.OpenDialog();
		}
	}

	private void ResultTapUserGood(int userId)
	{
		// On success the callback plays the sound and marks the user in the dialog. The second
		// callback argument is null.
		HttpConnecter.ConnectUserGoodJob(TemporaryData.Instance.joinRoomId, userId, (int r) => {
			SoundManager.PlaySe(se_good);
			dialog_room_result.CompGood(userId);
		}, null);
	}

	private void ResultTapUserPointDetail(int userId)
	{
		// The breakdown is fetched as four separate values for the tapped user: win points, win
		// bonus, alive bonus and additional-win bonus.
		dialog_room_result_point_detail.SetValue(getResultWinPoint(userId), getResultWinBonus(userId, joinMember[userId].realCharaId, joinMember[userId].subCharaId), getResultAliveBonus(userId), getResultAddWinBonus(userId, joinMember[userId].realCharaId));
		dialog_room_result_point_detail.OpenDialog();
	}

	private void ResultTapUserCharaDetail(List<int> charaIds, int subCharaId)
	{
		// Several character ids or a sub character open the detailed list. Otherwise the single id
		// opens character detail directly, which requires charaIds to hold at least one entry.
		if(charaIds.Count > 1 || subCharaId > 0)
		{
			ResultTapUserCharaDetailSub(charaIds, subCharaId);
		}
		else
		{
			//キャラ一覧画面へ
			OpenCharaDetail(charaIds[0], GameConst.CHARADETAIL_FROM.FROM_RESULT);
		}
	}
}
