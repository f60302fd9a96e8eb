/*
 * Plays the staged animations for role abilities, role changes and the end of a game, and builds
 * the end-of-game results, GM messages and the result log that is sent to the server. Most ability
 * presentations wrap their work between __ShowStartSet and __ShowEndSet. In evening and night
 * states these two turn off touch, turn progress and the system warning, and turn them back on
 * afterwards. _ShowGameEnd first confirms the result: in network games by calling SendGameEnd
 * every frame until check event 101 arrives, and in local games by waiting on a local result
 * request. Only then does it freeze the game state, play _Win and switch to the result display.
 * Many methods rebuild the shared this.sb StringBuilder, so text built in it by one method does
 * not survive a call to another.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.Text;
using System;

//-------------------------------
//	ルームコントローラー
//	ゲーム中の演出と結果の管理を行う
//-------------------------------
public partial class RoomController : SceneBehaviour {

	/// <summary>
	/// 霊能結果を発表する。
	/// </summary>
	private IEnumerator _ShowPsychic() {
		// In local games, first wait for however many seconds ToDefaultPlayerIcon returns for
		// resetting the player icons.
		if (TemporaryData.Instance.IsLocalGame()) {
			yield return new WaitForSeconds(this.ToDefaultPlayerIcon());
		}
		// The same combined count guards the restore step below, so with both lists empty nothing
		// is framed out and nothing is restored.
		if (this.executionUserIds.Count + this.totuUserIds.Count > 0) {
			this.MemMemberObjectDefaultPosition();
			yield return StartCoroutine(this.CommentViewFrameOut());
		}
		// Executed users are shown first, then the users in totuUserIds, one at a time. Touch is
		// turned off again after each one because _ShowWorkOut turns it back on when it finishes.
		for (int n = 0; n < this.executionUserIds.Count; n++) {
			yield return StartCoroutine(this._ShowWorkOut(this.executionUserIds[n], GameConst.TALENT_USE.PSYCHIC));
			this.EnableTouch(false);
		}
		for (int n = 0; n < this.totuUserIds.Count; n++) {
			yield return StartCoroutine(this._ShowWorkOut(this.totuUserIds[n], GameConst.TALENT_USE.PSYCHIC));
			this.EnableTouch(false);
		}
		// Local games skip the refocus and comment view restore here.
		if (!TemporaryData.Instance.IsLocalGame() && this.executionUserIds.Count + this.totuUserIds.Count > 0) {
			StartCoroutine(this.BackFocusMemberObject());
			yield return StartCoroutine(this.CommentViewFrameIn());
		}
	}

	/// <summary>
	/// 占い結果を発表する
	/// </summary>
	private IEnumerator _ShowRandomFortune(GameConst.TALENT_USE useTalentId) {
		// この人が死んでいる時の役職が 1村人か2人狼か4コウモリの物をランダムに取って発表。
		int execParam = this.joinMember[this.ownUserId].createTalentParam();
		// candidateList collects members whose master data resultFortune suits this talent.
		// subCandidateList collects every other member with a positive user id and serves as the
		// fallback.
		List<int> candidateList = new List<int>();
		List<int> subCandidateList = new List<int>();
		foreach (RoomMemberObject member in this.joinMember.Values) {
			if (member.userId > 0 && member.userId != this.ownUserId) {
				subCandidateList.Add(member.userId);
				MasterCharacter.MasterCharacterData data = MasterCharacter.Instance.GetData(member.actCharaId);
				// The three fortune variants accept resultFortune 0 or 4, and KENJA accepts only
				// 0.
				if (useTalentId == GameConst.TALENT_USE.FORTUNE ||
				    useTalentId == GameConst.TALENT_USE.FORTUNE_FAKE ||
					useTalentId == GameConst.TALENT_USE.FORTUNE_FOX) {
					if (data.resultFortune == 0 || data.resultFortune == 4) {
						candidateList.Add(member.userId);
					}
				} else if (useTalentId == GameConst.TALENT_USE.KENJA) {
					if (data.resultFortune == 0) {
						candidateList.Add(member.userId);
					}
				} else {
					if (data.resultFortune == 0 || data.resultFortune == 1 || data.resultFortune == 4) {
						candidateList.Add(member.userId);
					}
					candidateList.Add(member.userId);
				}
			}
		}
		// 対象が取れない時（ちゃんと出現する構成か確認済みだけど一応）
		if (candidateList.Count == 0) {
			candidateList = subCandidateList;
		}

		//--------------------------
		//占い対象を選ぶ
		//--------------------------
		int talentTarget = candidateList[Utility.getRandom(0, candidateList.Count)];
		//姿を出す
		if (TemporaryData.Instance.IsNetworkGame()) {
			JrPhotonHandler.Instance.CallRPCTalent(this.ownUserId, talentTarget, useTalentId, this.currentTurnDay, execParam);
			this.SendTalentLog(this.ownUserId, useTalentId, talentTarget, execParam);
		} else {
			this.joinMember[this.ownUserId].Talent(
				useTalentId,
				talentTarget,
				this.joinMember[talentTarget].showGameName,
				this.currentTurnDay,
				execParam
			);
		}
		// Records the members' default positions before the comment view frames out, so that
		// BackFocusMemberObject can restore them later.
		this.MemMemberObjectDefaultPosition();
		yield return StartCoroutine(this.CommentViewFrameOut());
		// _ShowFortune runs its own start and end steps, including another frame-out of the
		// comment view.
		yield return StartCoroutine(this._ShowFortune(talentTarget, useTalentId, execParam));
		if (!TemporaryData.Instance.IsLocalGame()) {
			StartCoroutine(this.BackFocusMemberObject());
			yield return StartCoroutine(this.CommentViewFrameIn());
		}
	}

	/// <summary>
	/// 占い結果を発表する
	/// </summary>
	/// <param name="talentParam">Talent parameter.</param>
	private IEnumerator _ShowFortune(int targetUserId, GameConst.TALENT_USE useTalentId, int talentParam) {
		// Blocks input and turn progress during evening and night before the reveal.
		this.__ShowStartSet();
		yield return StartCoroutine(this.CommentViewFrameOut());
		if (TemporaryData.Instance.IsLocalGame()) {
			yield return new WaitForSeconds(this.ToDefaultPlayerIcon());
		}
		// Passes talentParam through to the work-out animation so the displayed result matches the
		// value computed by the caller.
		yield return StartCoroutine(this._ShowWorkOut(targetUserId, useTalentId, talentParam));
		yield return StartCoroutine(this.__ShowEndSet());
	}

	/// <summary>
	/// 役職が盗まれる演出
	/// </summary>
	private IEnumerator _ShowSteal(int targetUserId, int stealCharaId) {
		this.__ShowStartSet();
		// Converts the stolen character id to its acting id. That acting id is what the card shows
		// and what ownActCharaId stores.
		int showStealCharaId = MasterCharacter.Instance.GetData(stealCharaId).actCharaId;
		yield return StartCoroutine(this.CommentViewFrameOut());
		yield return StartCoroutine(this.FocusMemberObject(targetUserId));
		yield return StartCoroutine(this.stageRole._ShowSteal(this.joinMember[targetUserId].transform.position, showStealCharaId, this.mainCardPosition));
		if (TemporaryData.Instance.IsNetworkGame()) {
			// Only network games update the main role card here.
			this.roleCard.SetMain(showStealCharaId);
		}
		// ownActCharaId is updated after the animation so the new role takes effect once the steal
		// has been shown.
		this.ownActCharaId = MasterCharacter.Instance.GetData(stealCharaId).actCharaId;
		yield return StartCoroutine(this.__ShowEndSet());
	}

	/// <summary>
	/// 役職が盗まれた時の文言
	/// </summary>
	private string stealedText(int orgCharaId) {
		// Replaces the shared builder. The text reads that the original role was stolen and that
		// the player becomes the role of character id 1.
		this.sb = new System.Text.StringBuilder();
		this.sb.Append("あなたの役職【");
		this.sb.Append(MasterCharacter.Instance.GetData(orgCharaId).charaName);
		this.sb.AppendLine("】");
		this.sb.AppendLine("が盗まれました");
		this.sb.Append("あなたは【");
		this.sb.Append(MasterCharacter.Instance.GetData(1).charaName);
		this.sb.Append("】になります");
		return this.sb.ToString();
	}

	/// <summary>
	/// 盗まれたことを告げられる演出
	/// </summary>
	private IEnumerator _ShowStealed(int targetUserId) {
		this.__ShowStartSet();
		// Reads the recorded acting id before AdjustStealed runs, so the animation starts from the
		// role the player had before the steal.
		int orgCharaId = this.joinMember[targetUserId].GetRecordActCharaid();
		bool moveTo = true;
		// In local games the card returns to the member's seat; otherwise it moves to the main
		// card position.
		Vector3 moveTarget = TemporaryData.Instance.IsLocalGame() ? this.joinMember[targetUserId].transform.position : this.mainCardPosition;
		// Animates the change from orgCharaId to character 1. stealedText is evaluated before the
		// coroutine starts.
		yield return StartCoroutine(this.stageRole._ShowRoleChange(
			this.joinMember[targetUserId].transform.position,
			orgCharaId,
			1, true, true, true, moveTo, moveTarget,
			this.stealedText(orgCharaId)
		));
		// The member's own data is adjusted only after the animation has finished.
		this.joinMember[targetUserId].AdjustStealed();
		if (TemporaryData.Instance.IsNetworkGame()) {
			this.roleCard.SetMain(1);
		}
		yield return StartCoroutine(this.__ShowEndSet());
	}

	/// <summary>
	/// 生霊が役職をコピーする
	/// </summary>
	private IEnumerator _ShowWraithCopy(int userId, int targetUserId, int copyCharaId) {
		this.__ShowStartSet();
		// The copied character is shown by its acting id, the same one given to the role card.
		int showCopyCharaId = MasterCharacter.Instance.GetData(copyCharaId).actCharaId;
		/* 対象を表示 */
		yield return StartCoroutine(this.FocusMemberObject(targetUserId));
		yield return StartCoroutine(this.stageRole._ShowWraithCopy(
			this.joinMember[targetUserId].transform.position,
			this.joinMember[targetUserId].showGameName,
			showCopyCharaId,
			this.mainCardPosition
		));
		// Outside local games, the copy changes the player's own role, so the card, status, group
		// checks and member marks are refreshed in this order.
		if (!TemporaryData.Instance.IsLocalGame()) {
			this.roleCard.SetMain(showCopyCharaId);
			this.UpdatePlayerStatus();
			this.CheckGroup();
			this.CheckGroupExec(true);
			this.UpdateMemberMark(ownUserId, currentTurnDay);
		}
		yield return StartCoroutine(this.__ShowEndSet());
	}

	/// <summary>
	/// サンタの勝利アニメーション
	/// </summary>
	private IEnumerator _ShowWinSanta(int userId) {
		/* 対象を表示 */
		yield return StartCoroutine(this.FocusMemberObject(userId));
		// Focuses on the winner first, then passes the member, 41 and the current day to the win
		// animation.
		yield return StartCoroutine(this.stagePlayer.WinSanta(this.joinMember[userId], 41, this.currentTurnDay));
	}

	/// <summary>
	/// 狼が襲撃で変化する
	/// </summary>
	private IEnumerator _ShowChangeWolf(int targetUserId) {
		this.__ShowStartSet();
		/* 対象を表示 */
		yield return StartCoroutine(this.FocusMemberObject(targetUserId));
		// The attack-death animation for the target plays before the role reveal.
		yield return StartCoroutine(this.stagePlayer.Dead(
			this.joinMember[targetUserId],
			31, /* 襲撃死 */
			this.currentTurnDay,
			1   /* 狼判定勝利ではないが生存もしていない */
		));
		// Two role changes run back to back on the main card: first from character 1 to 25 with
		// its reveal text, then from 25 to 2 with the result text.
		this.sb = new System.Text.StringBuilder();
		this.sb.AppendLine("あなたの真の役職は");
		this.sb.Append("【");
		this.sb.Append(MasterCharacter.Instance.GetData(25).charaName);
		this.sb.Append("】でした！");
		yield return StartCoroutine(this.stageRole._ShowRoleChange(
			this.mainCardPosition,
			1,
			25,
			true,
			true,
			false,
			false,
			this.mainCardPosition,
			this.sb.ToString()
		));
		this.sb = new System.Text.StringBuilder();
		this.sb.AppendLine("今夜襲撃された結果、");
		this.sb.Append("あなたは【");
		this.sb.Append(MasterCharacter.Instance.GetData(2).charaName);
		this.sb.Append("】になります");
		yield return StartCoroutine(this.stageRole._ShowRoleChange(
			this.mainCardPosition,
			25,
			2,
			false,
			false,
			false,
			true,
			this.mainCardPosition,
			this.sb.ToString()
		));
		//自分のデータを更新して。
		if (TemporaryData.Instance.IsNetworkGame()) {
			// Only network games switch the main role card to character 2.
			this.roleCard.SetMain(2);
		}
		// The new acting id is taken from the member's realCharaId through master data rather than
		// set to a fixed value.
		this.ownActCharaId = MasterCharacter.Instance.GetData(this.joinMember[this.ownUserId].realCharaId).actCharaId;
		yield return StartCoroutine(this.__ShowEndSet());
	}

	/// <summary>
	/// 狼が襲撃で変化する
	/// </summary>
	private IEnumerator _ShowChangeWolfLocal(int targetUserId) {
		/* 対象を表示 */
		yield return StartCoroutine(this.FocusMemberObject(targetUserId));
		// Local variant. It has no start and end steps. It shows the card at the member's seat,
		// rotates it to 25, shows a dialog, rotates it to 2, shows a second dialog, then moves the
		// card back.
		yield return StartCoroutine(this.stageRole.ShowRole(
			this.joinMember[targetUserId].transform.position,
			1
		));
		yield return StartCoroutine(this.stageRole._Rotate(25));
		this.sb = new System.Text.StringBuilder();
		this.sb.AppendLine("あなたはの真の役職は");
		this.sb.Append("【");
		this.sb.Append(MasterCharacter.Instance.GetData(25).charaName);
		this.sb.Append("】でした！");
		yield return StartCoroutine(this.stageRole._ShowDialog(this.sb.ToString()));
		yield return StartCoroutine(this.stageRole._Rotate(2));
		this.sb = new System.Text.StringBuilder();
		this.sb.AppendLine("今夜襲撃された結果、");
		this.sb.Append("あなたは【");
		this.sb.Append(MasterCharacter.Instance.GetData(2).charaName);
		this.sb.Append("】になります");
		yield return StartCoroutine(this.stageRole._ShowDialog(this.sb.ToString()));
		yield return StartCoroutine(this.stageRole.MoveTargetFromCenter(
			this.joinMember[targetUserId].transform.position,
			true
		));
		// Clears the role stage once the card has returned.
		this.stageRole.HideAll();
	}

	/// <summary>
	/// 占い師がいなくなって変化する
	/// </summary>
	private IEnumerator _ShowChangeFortune(int targetUserId) {
		// The message is built before branching so both paths show the same text.
		this.sb = new System.Text.StringBuilder();
		this.sb.AppendLine("占い師がいなくなったため");
		this.sb.Append("あなたは【");
		this.sb.Append(MasterCharacter.Instance.GetData(3).charaName);
		this.sb.Append("】になります");
		this.__ShowStartSet();
		// Local games animate at the member's seat. Other games animate at the main card and then
		// update the card and ownActCharaId.
		if (TemporaryData.Instance.IsLocalGame()) {
			yield return StartCoroutine(this.FocusMemberObject(targetUserId));
			yield return StartCoroutine(this.stageRole._ShowRoleChange(
				this.joinMember[targetUserId].transform.position,
				27,
				3,
				true,
				true,
				true,
				true,
				this.joinMember[targetUserId].transform.position,
				this.sb.ToString()
			));
		} else {
			yield return StartCoroutine(this.stageRole._ShowRoleChange(
				this.mainCardPosition,
				27, 3,
				true, true, false, true,
				this.mainCardPosition,
				this.sb.ToString()
			));
			this.roleCard.SetMain(3);
			// ownActCharaId is derived from the member's realCharaId in master data.
			this.ownActCharaId = MasterCharacter.Instance.GetData(this.joinMember[this.ownUserId].realCharaId).actCharaId;
		}
		yield return StartCoroutine(this.__ShowEndSet());
	}

	/// <summary>
	/// 疫病
	/// </summary>
	private IEnumerator _ShowOutbreak(int targetUserId) {
		this.__ShowStartSet();
		yield return StartCoroutine(this.CommentViewFrameOut());
		yield return StartCoroutine(this.FocusMemberObject(targetUserId));
		// Focuses on the target before the outbreak animation so that the camera is on the
		// affected member.
		yield return StartCoroutine(this.stagePlayer.ShowBreakout(this.joinMember[targetUserId]));
		yield return StartCoroutine(this.__ShowEndSet());
	}

	/// <summary>
	/// プレゼントの演出
	/// </summary>
	private IEnumerator _ShowPresent(int targetUserId, StagePlayer.SHOWTYPE dialogType) {
		this.__ShowStartSet();
		yield return StartCoroutine(this.CommentViewFrameOut());
		yield return StartCoroutine(this.FocusMemberObject(targetUserId));
		// dialogType is passed straight to the stage player to choose the present dialog.
		yield return StartCoroutine(this.stagePlayer.ShowPresent(this.joinMember[targetUserId], dialogType));
		yield return StartCoroutine(this.__ShowEndSet());
	}

	/// <summary>
	/// 狼の発熱を報告
	/// </summary>
	private IEnumerator _ShowWolfSick() {
		this.__ShowStartSet();
		this.sb = new System.Text.StringBuilder();
		this.sb.Append("襲撃対象が");
		// The message names the character with id 44 and says no action is possible on the next
		// night.
		this.sb.Append(MasterCharacter.Instance.GetData(44).charaName);
		this.sb.AppendLine("だったため");
		this.sb.Append("次の夜は行動できません");
		// Marks a timed wait starting now. The dialog stays up for 5 seconds, and the coroutine
		// waits the same 5 seconds before the end step.
		this.enumTime = Time.time;
		this.enumWait = true;
		this.dialog_system.ShowDialog(this.sb.ToString(), 0f, 5f, true);
		yield return new WaitForSeconds(5f);
		yield return StartCoroutine(this.__ShowEndSet());
	}

	/// <summary>
	/// Has an effect only in the four evening and night states. In any other state it leaves
	/// warning, touch and turn progress untouched.
	/// </summary>
	private void __ShowStartSet() {
		if (
			this.currentStateGame == RoomController.STATE_GAME.EVENING ||
			this.currentStateGame == RoomController.STATE_GAME.NIGHT ||
			this.currentStateGame == RoomController.STATE_GAME.EVENING_OTHER ||
			this.currentStateGame == RoomController.STATE_GAME.NIGHT_OTHER
		) {
			this.SetWarning_System(GameConst.WARNING_SYSTEM.NONE);
			this.enableTurnProgress = false;
			this.EnableTouch(false);
		}
	}

	/// <summary>
	/// アニメーション中は自分が動かせない
	/// </summary>
	private IEnumerator __ShowEndSet() {
		// Mirrors __ShowStartSet for the same four states. Focus, comment view and the WAIT_ACT
		// warning are restored only while getTurnTime() is above 1, but touch and turn progress
		// are turned back on either way.
		if (
			this.currentStateGame == RoomController.STATE_GAME.EVENING ||
			this.currentStateGame == RoomController.STATE_GAME.NIGHT ||
			this.currentStateGame == RoomController.STATE_GAME.EVENING_OTHER ||
			this.currentStateGame == RoomController.STATE_GAME.NIGHT_OTHER
		) {
			if (this.getTurnTime() > 1) {
				yield return StartCoroutine(this.BackFocusMemberObject());
				yield return StartCoroutine(this.CommentViewFrameIn());
				this.SetWarning_System(GameConst.WARNING_SYSTEM.WAIT_ACT);
			}
			this.EnableTouch(true);
			this.enableTurnProgress = true;
		}
	}

	/// <summary>
	/// 役職能力が使われた時の演出
	/// </summary>
	private IEnumerator _ShowWorkOut(int targetUserId, GameConst.TALENT_USE useTalentId, int talentParam = 0) {
		// Touch stays off during focus and animation and is turned back on at the end, which is
		// why loop callers turn it off again.
		this.EnableTouch(false);
		yield return StartCoroutine(this.FocusMemberObject(targetUserId));
		yield return StartCoroutine(this.stagePlayer.WorkOut(this.joinMember[targetUserId], useTalentId, this.currentTurnDay, talentParam, 0));
		this.EnableTouch(true);
	}

	/// <summary>
	/// リーダーにフォーカスを当てる
	/// </summary>
	private IEnumerator _ToTargetLeader() {
		// Passes -1 rather than a user id to FocusMemberObject.
		yield return StartCoroutine(FocusMemberObject(-1));
	}

	/// <summary>
	/// ゲーム終了
	/// </summary>
	private IEnumerator _ShowGameEnd() {
		// Network path: shows loading, registers check event 101 for the current day, and calls
		// SendGameEnd every frame until that event is received. SendGameEnd's flag keeps the
		// request from being sent more than once at a time.
		if (TemporaryData.Instance.IsNetworkGame()) {
			this.ShowRoomLoading(true);
			this.AddCheckEvent(101, this.currentTurnDay);
			while (!this.IsReceiveCheckEvent(101, this.currentTurnDay)) {
				this.SendGameEnd();
				yield return null;
			}
			this.ShowRoomLoading(false);
		} else {
			// Local path: either callback clears enumWait, and only success sets enumSuccess. The
			// loop below checks only enumWait, so a failure also lets the end sequence continue.
			this.enumWait = true;
			this.enumSuccess = false;
			HttpConnecter.ConnectRoomResultLocal(
				(int)TemporaryData.Instance.currentGameMode,
				0,
				UserStatus.Instance.id_user,
				this.currentJoinNum,
				this.winGroupIds[0],
				Utility.convertArrayToString(this.addWinUserIds, ","),
				this.currentTurnDay,
				0,
				this.GetGameResultLog(),
				localPlayCount,
				(int r) => {
					this.enumWait = false;
					this.enumSuccess = true;
				},
				(int r, string c) => {
					this.enumWait = false;
				}
			);
			while (this.enumWait) {
				yield return null;
			}
		}
		
		//フレーム停止
		this.currentStateGame = RoomController.STATE_GAME.END;
		this.updateCommentEnable = false;
		this.checkEvents.Clear();
		SoundManager.StopBGM(true);
		//演出
		yield return StartCoroutine(this._Win(false));
		//終了後演出
		SoundManager.PlayBGM(bgm_result, true);
		// Network games switch the comment group to ALL, remembering the previous group, reload
		// the comments and mark the room result.
		if (TemporaryData.Instance.IsNetworkGame()) {
			this.prevCommentGroup = this.currentCommentGroupId;
			this.currentCommentGroupId = GameConst.COM_GROUP.ALL;
			yield return StartCoroutine(this._LoadGroup());
			JrPhotonUtility.SetRoomResult();
		}
		// Requests a movie ad after the game unless this is a log game.
		if (!TemporaryData.Instance.IsLogGame()) {
			//ゲーム終了時に動画広告を表示
			TemporaryData.Instance.flagShowMovieAd = true;
		}
		
		this.ShowResultMemberMark();

		// Local games delete their save data. Network participants see their real character on the
		// main card.
		if (TemporaryData.Instance.IsLocalGame()) {
			this.DestroyLocalSave();
		} else if (this.joinGame) {
			//終了表示（役職が特殊な処理の場合だけ変わる）
			this.roleCard.SetMain(this.joinMember[this.ownUserId].realCharaId);
		}
		// Comment updates, paused above, are re-enabled only after all result handling.
		this.updateCommentEnable = true;
		TemporaryData.Instance.flagPlaySeAtRoomScene = true;
	}

	/// <summary>
	/// Called only from the network branch of _ShowGameEnd, once per frame, until check event 101
	/// is received.
	/// </summary>
	private void SendGameEnd() {
		// Only the room owner sends the result, and tillSendGameEnd makes this happen once per
		// instance, even though _ShowGameEnd calls it every frame; a failed send is made again.
		if (this.photonOwner) {
			if (this.tillSendGameEnd) {
				return;
			}
			this.tillSendGameEnd = true;
			if (TemporaryData.Instance.IsNetworkGame()) {
			    // In network games the start time is parsed from the room's start-time string and
			    // used to compute the game length in seconds.
			    this.serverTimeAtStart = System.DateTime.Parse(JrPhotonUtility.GetRoomTimeGameStart());
			}
			int gameTimeSecond = (int)(TemporaryData.Instance.serverDateTime - this.serverTimeAtStart).TotalSeconds;
			this.enumWait = true;
			//ゲーム終了パケットの送信
			HttpConnecter.ConnectRoomResult(
				(int)TemporaryData.Instance.currentGameMode,
				TemporaryData.Instance.joinRoomId,
				JrPhotonUtility.GetRoomOwnerPlayerId(),
				this.currentJoinNum,
				this.winGroupIds[0],
				Utility.convertArrayToString(this.addWinUserIds, ","),
				this.currentTurnDay,
				gameTimeSecond,
				this.GetGameResultLog(),
				(int r) => {
					// Runs on success. The last entry of winGroupIds chooses the headline: 201
					// gives the empty-mansion text, 1 to 5 prefix the matching group string, and
					// each member with a WIN result is listed by name.
					int winCharaId = this.getWinGroupId();
					this.sb = new System.Text.StringBuilder();
					// GM
					this.SetGMMsgDayAndTalent("結果");
					if (winCharaId == 201) {
						this.sb.Append("屋敷には誰もいなくなりました…");
					} else {
						if (winCharaId == 1) {
							this.sb.Append(GameConst.GROUP_STR[1]);
						} else if (winCharaId == 2) {
							this.sb.Append(GameConst.GROUP_STR[2]);
						} else if (winCharaId == 3) {
							this.sb.Append(GameConst.GROUP_STR[3]);
						} else if (winCharaId == 4) {
							this.sb.Append(GameConst.GROUP_STR[4]);
						} else if (winCharaId == 5) {
							this.sb.Append(GameConst.GROUP_STR[5]);
						}
						
						this.sb.AppendLine("の勝利です！！");
						foreach (RoomMemberObject rmo in this.joinMember.Values) {
							if (rmo.gameResult == GameConst.GAMERESULT.WIN) {
								this.sb.AppendLine(rmo.showGameName);
							}
						}
					}
					// Trims the trailing line break before posting the GM comment.
					this.SendCommentGM(GameConst.TALENT_MASTER.NONE, 0, true, 0, Utility.trimStringBuilderLastReturnCode(this.sb), 0, -1);
					// Extra winners are listed in a second comment with their display name and
					// real character name.
					if (this.addWinUserIds.Count > 0) {
						this.sb = new System.Text.StringBuilder();
						this.sb.AppendLine("～～～ 【追加勝利】 ～～～");
						foreach (int addWinUserId in this.addWinUserIds) {
							this.sb.Append(this.joinMember[addWinUserId].showGameName);
							this.sb.Append("(");
							this.sb.Append(MasterCharacter.Instance.GetData(this.joinMember[addWinUserId].realCharaId).charaName);
							this.sb.AppendLine(")");
						}
						this.SendCommentGM(GameConst.TALENT_MASTER.NONE, 0, true, 0, Utility.trimStringBuilderLastReturnCode(this.sb), 0, -1);
					}
					// For each member whose real character is 41, the per-day theme list is posted
					// as a separate GM comment that carries that member's user id.
					foreach (RoomMemberObject rmo in this.joinMember.Values) {
						//各キャラの追加処理
						if (rmo.realCharaId == 41) {
							this.sb = new System.Text.StringBuilder();
							this.sb.AppendLine("～ 【饒舌な人狼 お題一覧】 ～");
							this.sb.Append("対象：");
							this.sb.AppendLine(rmo.showGameName);
							foreach (int day in rmo.themeList.Keys) {
								this.sb.Append(day);
								this.sb.Append("日目： ");
								this.sb.AppendLine(rmo.themeList[day]);
							}
							this.SendCommentGM(GameConst.TALENT_MASTER.NONE, rmo.userId, true, 0, Utility.trimStringBuilderLastReturnCode(this.sb), 0, -1);
						}
					}
					// Emits event 101 for the current day. This is what ends the waiting loop in
					// _ShowGameEnd, and it is sent only after the result request succeeds.
					photonSendEvent(101, currentTurnDay);
				},
				(int r, string c) => {
					// On failure the flag is cleared, so the next frame's call sends the request
					// again.
					this.tillSendGameEnd = false;
				}
			);
		}
	}

	/// <summary>
	/// Builds one record per member, skipping ids of 0 or less and devComUserIds. Each record has
	/// 11 comma-separated fields ending in a period: user id, group, start character, player id,
	/// death type, result, then win point, win bonus, alive bonus, point and add-win bonus.
	/// </summary>
	private string GetGameResultLog() {
		
		this.sb = new System.Text.StringBuilder();
		foreach (RoomMemberObject rmo in this.joinMember.Values) {
			if (rmo.userId <= 0) {
				continue;
			}
			if (this.devComUserIds.Contains(rmo.userId)) {
				continue;
			}
			int groupId = MasterCharacter.Instance.GetData(rmo.realCharaId).groupId;
			int gameResult = (int)rmo.gameResult;
			// An add-win member's result field is written as 1 instead of its gameResult value.
			if (rmo.addWin) {
				// 1なら追加勝利
				gameResult = 1;
			}
            // Outside network games the user id and player id fields are written as 0.
            if (TemporaryData.Instance.IsNetworkGame()) {
			    sb.Append(rmo.userId);
			    sb.Append(",");
            } else {
			    sb.Append(0);
			    sb.Append(",");
            }
			sb.Append(groupId);
			sb.Append(",");
			sb.Append(rmo.startCharaId);
			sb.Append(",");
            if (TemporaryData.Instance.IsNetworkGame()) {
			    sb.Append(rmo.playerId);
			    sb.Append(",");
            } else {
			    sb.Append(0);
			    sb.Append(",");
            }
			sb.Append(rmo.deadType);
			sb.Append(",");
			sb.Append(gameResult);
			sb.Append(",");
			sb.Append(this.getResultWinPoint(rmo.userId));
			sb.Append(",");
			sb.Append(this.getResultWinBonus(rmo.userId, rmo.realCharaId, rmo.subCharaId));
			sb.Append(",");
			sb.Append(this.getResultAliveBonus(rmo.userId));
			sb.Append(",");
			sb.Append(this.getResultPoint(rmo.userId, rmo.realCharaId, rmo.subCharaId));
			sb.Append(",");
			sb.Append(this.getResultAddWinBonus(rmo.userId, rmo.realCharaId));
			sb.Append(".");
		}
		return sb.ToString();
	}

	/// <summary>
	/// 勝利演出
	/// </summary>
	private IEnumerator _Win(bool dev, float waitTime = 0f) {
		// The dev path loads character textures behind a loading screen before the animations run.
		if (dev) {
			//演出を見るために全キャラ回る用
			SingletonMonoBehaviour<Loading>.Instance.Show(true, true, false);
			yield return StartCoroutine(JrAssetBundleManager.Instance.LoadAllCharacterTexture(8));
			yield return StartCoroutine(JrAssetBundleManager.Instance.LoadAllCharacterTexture(23));
			yield return StartCoroutine(JrAssetBundleManager.Instance.LoadAllCharacterTexture(42));
			yield return StartCoroutine(JrAssetBundleManager.Instance.LoadAllCharacterTexture(12));
			yield return StartCoroutine(JrAssetBundleManager.Instance.LoadAllCharacterTexture(13));
			yield return StartCoroutine(JrAssetBundleManager.Instance.LoadAllCharacterTexture(14));
			yield return StartCoroutine(JrAssetBundleManager.Instance.LoadAllCharacterTexture(15));
			yield return StartCoroutine(JrAssetBundleManager.Instance.LoadAllCharacterTexture(43));
			SingletonMonoBehaviour<Loading>.Instance.Show(false, false, false);
		}
		// Only one of village (1), wolf (2) or 201 plays, in that priority. Groups 3, 4 and 5 each
		// add their own animation after it.
		if (this.winGroupIds.Contains(1)) {
			float changeTime = 1f;
			// When the background is EVENING, it passes through MIDNIGHT with a 1 second pause
			// before changing to DAY.
			if (this.currentStateBg == RoomBg.STATE_BG.EVENING) {
				yield return StartCoroutine(this.ChangeBgDate(RoomBg.STATE_BG.MIDNIGHT, changeTime));
				yield return new WaitForSeconds(1f);
			}
			yield return StartCoroutine(this.ChangeBgDate(RoomBg.STATE_BG.DAY, changeTime));
			yield return StartCoroutine(this.stageResult.WinVillage());
		} else if (this.winGroupIds.Contains(2)) {
			yield return StartCoroutine(this.ChangeBgDate(RoomBg.STATE_BG.MIDNIGHT, 1f));
			yield return StartCoroutine(this.stageResult.WinWolf());
		} else if (this.winGroupIds.Contains(201)) {
			yield return StartCoroutine(this.stageResult.Draw());
		}
		if (this.winGroupIds.Contains(3)) {
			yield return StartCoroutine(this.stageResult.WinFox());
		}
		if (this.winGroupIds.Contains(4)) {
			yield return StartCoroutine(this.stageResult.WinKoibito());
		}
		if (this.winGroupIds.Contains(5)) {
			//一人だけだとObjじゃなくてキャラ表示
			if (this.winGroupIds.Count == 1) {
				yield return StartCoroutine(this.ChangeBgDate(RoomBg.STATE_BG.NIGHT, 1f));
			}
			yield return StartCoroutine(this.stageResult.WinZombie(this.winGroupIds.Count == 1));
		}
		yield return new WaitForSeconds(2f);
		yield return StartCoroutine(this.stageResult.FadeOut());
		// Each extra winner gets End(true), one frame, an AddWin animation and a fade. Outside dev
		// mode the real character id is used, and a repeated character id is skipped, so two users
		// with the same character show once.
		if (this.addWinUserIds.Count > 0) {
			List<int> charaIds = new List<int>();
			foreach (int addWinUserId in this.addWinUserIds) {
				this.stageResult.End(true);
				yield return null;
				if (!dev) {
					int winCharaId = this.joinMember[addWinUserId].realCharaId;
					// 恋人リーダーの場合、2重は避ける
					if (charaIds.Contains(winCharaId)) {
						continue;
					}
					charaIds.Add(winCharaId);
					yield return StartCoroutine(this.stageResult.AddWin(winCharaId));
				} else {
					yield return StartCoroutine(this.stageResult.AddWin(addWinUserId));
				}
				yield return StartCoroutine(this.stageResult.FadeOut());
			}
		}
		// waitTime adds to the final 1 second pause before End.
		yield return new WaitForSeconds(1f + waitTime);
		this.stageResult.End(dev);
	}

	private int getWinGroupId() {
		// Returns the last winning group id, which the GM result message uses. The list must not
		// be empty.
		return this.winGroupIds[this.winGroupIds.Count - 1];
	}

	/// <summary>
	/// 演出
	/// </summary>
	/// <param name="targetUserId">Target user identifier.</param>
	private void SetCommentFotrunePupilUpgrate(int targetUserId) {
		// Queues a CHANGE-priority GM message naming the target, for example that the player
		// became the role of character 3. Ids of 0 or less queue nothing.
		if (targetUserId > 0) {
			//GM(ターゲット)
			this.sb = new System.Text.StringBuilder();
			this.SetGMMsgDayAndTalent("占い師の弟子");
			this.sb.Append("占い師がいなくなったため、");
			this.sb.Append(this.joinMember[targetUserId].showGameName);
			this.sb.Append("は【");
			this.sb.Append(MasterCharacter.Instance.GetData(3).charaName);
			this.sb.Append("】になりました");
			this.reserveGmComment.Add(new ReserveGmComment(
				GameConst.TALENT_MASTER.NONE,
				targetUserId,
				0,
				this.sb.ToString(),
				0, 0,
				GameConst.PRIOIRY_GMMSG.CHANGE
			));
		}
	}

	private void SetCommentHolyGuardInvoke(int targetUserid) {
	}

	private void SetCommentMikoGuardInvoke(int targetUserid) {
	}

	/// <summary>
	/// Queues the WIN_SANTA message with null in place of a target id, unlike the pupil message,
	/// which passes the target.
	/// </summary>
	private void SetCommentWinSanta(int targetUserid) {
		if (targetUserid > 0) {
			//GM(ターゲット)
			this.sb = new System.Text.StringBuilder();
			this.SetGMMsgDayAndTalent("サンタ");
			this.sb.Append(this.joinMember[targetUserid].showGameName);
			this.sb.Append("は全員にプレゼントを贈ったため、屋敷を去りました");
			this.reserveGmComment.Add(new ReserveGmComment(
				GameConst.TALENT_MASTER.NONE,
				null,
				0,
				this.sb.ToString(),
				0, 0,
				GameConst.PRIOIRY_GMMSG.WIN_SANTA
			));
		}
	}

	private void SetCommentWraithCopy(int userId, int targetUserid, int copyCharaId) {
		if (targetUserid > 0) {
			//GM(ターゲット)
			int copyActCharaId = MasterCharacter.Instance.GetData(copyCharaId).actCharaId;
			this.sb = new System.Text.StringBuilder();
			this.SetGMMsgDayAndTalent("生霊");
			this.sb.Append(this.joinMember[targetUserid].showGameName);
			this.sb.Append("が死亡したので");
			this.sb.Append(this.joinMember[userId].showGameName);
			this.sb.Append("は");
			this.sb.Append(MasterCharacter.Instance.GetData(copyActCharaId).charaName);
			this.sb.Append("の役職をコピーしました");
			this.reserveGmComment.Add(new ReserveGmComment(
				GameConst.TALENT_MASTER.NONE,
				userId,
				0,
				this.sb.ToString(),
				0, 0,
				GameConst.PRIOIRY_GMMSG.WRAITH_COPY
			));
		}
	}

	private void SetCommentRivival(int targetUserid) {
		if (targetUserid > 0) {
			//GM(ターゲット)
			this.sb = new System.Text.StringBuilder();
			// A member whose real character is 28 gets a different message header from the generic
			// revival one.
			if (this.joinMember[targetUserid].realCharaId == 28) {
				this.SetGMMsgDayAndTalent("赤ずきん");
			} else {
				this.SetGMMsgDayAndTalent("蘇生");
			}
			this.sb.Append(this.joinMember[targetUserid].showGameName);
			this.sb.Append("は蘇生しました");
			this.reserveGmComment.Add(new ReserveGmComment(
				GameConst.TALENT_MASTER.NONE,
				null,
				0,
				this.sb.ToString(),
				0, 0,
				GameConst.PRIOIRY_GMMSG.RIVIVE
			));
		}
	}

	/// <summary>
	/// 実際の役職が開示される
	/// </summary>
	private IEnumerator _StartRealCharacter() {
		// Starts the vote BGM, then plays the turn board's real-character reveal for the current
		// day.
		SingletonMonoBehaviour<JrSoundManager>.Instance.PlayBgm("bgm_room_vote", "bgm05", 0.5f);
		this.board_turndate.SetRealCharacter(this.currentTurnDay);
		yield return StartCoroutine(this.board_turndate.Play());
	}
	
	/// <summary>
	/// 日が始まる
	/// </summary>
	private IEnumerator _StartTalking() {
		// The day-start bell always plays, even though the board animation is always awaited here.
		SoundManager.PlaySe(this.se_bell);
		SingletonMonoBehaviour<JrSoundManager>.Instance.PlayBgm("bgm_room_day", "bgm02", 0.5f);
		board_turndate.SetDay(this.currentTurnDay);
		yield return StartCoroutine(this.board_turndate.Play());
	}

	private IEnumerator _StartEvening(bool showAnime) {
		// The vote BGM starts even when showAnime is false; only the bell and board animation
		// depend on it.
		SingletonMonoBehaviour<JrSoundManager>.Instance.PlayBgm("bgm_room_vote", "bgm05", 0.5f);
		if (showAnime) {
			SoundManager.PlaySe(this.se_bell);
			this.board_turndate.SetEvening(this.currentTurnDay);
			yield return StartCoroutine(this.board_turndate.Play());
		}
	}

	/// <summary>
	/// Stops the BGM for execution time. In local games the GM narration plays the EXECUTE voice as
	/// well.
	/// </summary>
	private IEnumerator _StartExecuteTime(bool showAnime) {
		SoundManager.PlaySe(this.se_bell);
		SoundManager.StopBGM(true);
		if (TemporaryData.Instance.IsLocalGame()) {
			this.gmNarration.StartVoice(GMNarration.STATE.EXECUTE);
		}
		if (showAnime) {
			this.board_turndate.SetExecute(this.currentTurnDay);
			yield return StartCoroutine(this.board_turndate.Play());
		}
	}

	private IEnumerator _StartNight(bool showAnime) {
		// The wolf sound and night BGM start regardless of showAnime.
		SoundManager.PlaySe(this.se_wolf);
		SingletonMonoBehaviour<JrSoundManager>.Instance.PlayBgm("bgm_room_night", "bgm06", 0.5f);
		if (showAnime) {
			this.board_turndate.SetNight(this.currentTurnDay);
			yield return StartCoroutine(this.board_turndate.Play());
		}
	}

	/// <summary>
	/// 深夜時間
	/// </summary>
	private IEnumerator _StartTalentTime(bool showAnime) {
		// Midnight plays the bell and stops the BGM; the board animation runs only when showAnime
		// is true.
		SoundManager.PlaySe(this.se_bell);
		SoundManager.StopBGM(true);
		if (showAnime) {
			this.board_turndate.SetMidNight(this.currentTurnDay);
			yield return StartCoroutine(this.board_turndate.Play());
		}
	}
}
