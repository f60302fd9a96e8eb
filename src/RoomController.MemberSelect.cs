/*
 * Manages the room's member roster. It animates member objects into place and orders them at game
 * start or turn start. It handles taps on members, either to pick a chat filter target or to vote
 * and use talents through confirmation dialogs. It decides which members can be tapped for the
 * current game state and talent, and draws role marks and result marks for a viewed member. All
 * methods share the joinMember dictionary, keyed by user id, and read currentStateGame,
 * currentTurnDay, currentUseTalentId and ownUserId. Key -1 is handled separately from ordinary
 * members: it is not moved, it gets fixed slots, and it gets no honorific.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using DG.Tweening;

public partial class RoomController : SceneBehaviour
{
    /// <summary>
    /// Coroutine with two phases. When move is true, it first slides ofs_members and collapses
    /// every member onto the local origin. It then hands off to SetRandomSequence (game start) or
    /// SetTurnStartSequence (turn start) and waits for the time that method returns.
    /// </summary>
    IEnumerator ChangeMemberPosition(bool move, bool gamestart)
	{
		float duration = 0.0f;
		float delay = 0.0f;
		int count = 0;

		if (move)
		{
			float memberObjectWidth = 0.0f;
			float memberObjectMinX = float.MaxValue;
			float targetXPosition = 0.0f;
			foreach (var item in joinMember.Values)
			{
				// The width is the largest widget bounds over all members, so the centring below
				// uses half the widest member's width.
				memberObjectWidth = Mathf.Max(memberObjectWidth, NGUIMath.CalculateRelativeWidgetBounds(item.transform, true).size.x);
				memberObjectMinX = Mathf.Min(memberObjectMinX, item.transform.localPosition.x);
			}
			// 横幅を超えない中央に移動させる
			if (panel_members.GetComponent<NGUIScrollView>().useCustomBoundsForDrag)
			{
				// With custom drag bounds, the leftmost member should land half a member width
				// inside the constraint rect. For example, constraintRect.x -300 and width 120
				// give -240. Without custom bounds the target stays 0.
				targetXPosition = panel_members.GetComponent<NGUIScrollView>().constraintRect.x + memberObjectWidth / 2.0f;
			}
			// Converts the leftmost member x into the panel's parent space by adding the
			// ofs_members and panel offsets. For example, a target of -240, a leftmost x of -50,
			// an ofs x of 10 and a panel x of -100 give a shift of -100.
			float moveDistance = targetXPosition - (memberObjectMinX + ofs_members.transform.localPosition.x + panel_members.transform.localPosition.x);
			duration = 0.1f;
			// This 0.1 s tween is not awaited on its own. The single wait after the member tweens
			// covers it.
			ofs_members.DOLocalMoveX(ofs_members.transform.localPosition.x + moveDistance, 0.1f).SetEase(Ease.OutCirc);
			var targetPosition = new Vector3(0.0f, 0.0f, 0.0f);

			duration = 0.3f;
			foreach (var item in joinMember.Values)
			{
				// count increments after use, so offsets fall with iteration order. With 5 members
				// the offsets are 100, 80, 60, 40, 20, which puts earlier members above later
				// ones.
				item.AddNguiOffset((joinMember.Count - count++) * 20);

				// The -1 entry still receives its depth offset but is never moved to the origin.
				if (item.userId == -1)
				{
					continue;
				}
				// Every other member moves to its parent's local origin, stacking there before the
				// sequence methods spread them into slots.
				MyTween.Add(item.gameObject, duration, 0.0f, MyTween.Loop.ONCE).Move(targetPosition, MyTween.Easing.EaseCircOut, Space.Self);
			}
			// The wait is 0.3 + 0.4 = 0.7 s, so the collapse finishes before slots are assigned.
			yield return new WaitForSeconds(duration + 0.4f);
		}

		float waitTime = 0;
		if (gamestart)
		{
			// The sequence methods return the time their placement needs. The coroutine only ends
			// after that time has passed.
			waitTime = SetRandomSequence(move);
		}
		else
		{
			waitTime = SetTurnStartSequence(move);
		}
		yield return new WaitForSeconds(waitTime);
	}

	/// <summary>
	/// Assigns slots for game start. The -1 entry takes slot 0. In network games the own user takes
	/// slot 1. The remaining ids get the following slots in the order left by Utility.ShuffleArray.
	/// The last argument to UpdateMemberPosition is true here and false in the turn-start variant.
	/// </summary>
	private float SetRandomSequence(bool move)
	{
		// The stage time is 0.6 s only when members were collapsed first. Without move, placement
		// is given no time.
		float stageDuration = move ? 0.6f : 0.0f;
		// intervalDuration is 0, so every per-slot delay below is 0. The return value is therefore
		// just stageDuration, 0.6 or 0.
		float intervalDuration = 0.0f;

		List<int> listRandom = new List<int>();
		// Starts at 1 because slot 0 is reserved for the -1 entry whatever order the keys come in.
		int index = 1;
		foreach (int userId in joinMember.Keys)
		{
			if (userId == -1)
			{
				UpdateMemberPosition(userId, 0, move, stageDuration, 0.0f, true);
			}
			else if (!TemporaryData.Instance.IsLocalGame() && userId == UserStatus.Instance.id_user)
			{
				UpdateMemberPosition(userId, 1, move, stageDuration, intervalDuration, true);
				// Set to 2, not incremented. This stays correct whatever position the own user has
				// in the key order, because other ids are only placed after the loop.
				index = 2;
			}
			else
			{
				listRandom.Add(userId);
			}
		}
		Utility.ShuffleArray(listRandom);

		for (int i = 0; i < listRandom.Count; i++)
		{
			// In local games no own-user slot is taken, so these ids start at slot 1.
			UpdateMemberPosition(listRandom[i], index, move, stageDuration, index * intervalDuration, true);
			index++;
		}

		return stageDuration + index * intervalDuration;
	}

	private float SetTurnStartSequence(bool move)
	{
		// Same timing rule as the game-start sequence: 0.6 s with move, otherwise 0.
		float stageDuration = move ? 0.6f : 0.0f;
		float intervalDuration = 0.0f;

		List<int> listRandom = new List<int>();
		// Unlike the game-start sequence, slots start at 0. Slots handed out inside the loop
		// follow the key order of joinMember.
		int index = 0;
		foreach (int userId in joinMember.Keys)
		{
			if (userId == -1)
			{
				// On day 1 or earlier the -1 entry takes the next free slot. Later it is pinned to
				// the last slot.
				if (currentTurnDay <= 1)
				{
					UpdateMemberPosition(userId, index, move, stageDuration, 0.0f, false);
					index++;
				}
				else
				{
					// The index is not advanced here, so the other members fill slots 0 to
					// Count-2, and slot Count-1 stays free for this entry.
					UpdateMemberPosition(userId, joinMember.Count - 1, move, stageDuration, 0.0f, false);
				}
			}
			else if (!TemporaryData.Instance.IsLocalGame() && userId == UserStatus.Instance.id_user)
			{
				UpdateMemberPosition(userId, index, move, stageDuration, intervalDuration, false);
				index++;
			}
			else
			{
				listRandom.Add(userId);
			}
		}

		// Non-own members are ordered by day of death, then by their index field.
		listRandom.Sort((int c1, int c2) => 
		{
			// The comparison key is deadDay*10000 + index. A living member with index 3 scores 3,
			// and one who died on day 2 with index 1 scores 20001, so living members come first.
			// This ordering only holds while index stays below 10000.
			return joinMember[c1].deadDay * 10000 + joinMember[c1].index - (joinMember[c2].deadDay * 10000 + joinMember[c2].index);
		});

		for (int i = 0; i < listRandom.Count; i++)
		{
			UpdateMemberPosition(listRandom[i], index, move, stageDuration, (index * intervalDuration), false);
			index++;
		}

		// With intervalDuration 0 this equals stageDuration, and the count of placed slots does
		// not change the wait.
		return stageDuration + index * intervalDuration;
	}

    // メンバー選択
	public void OnTapMemberSelect(RoomMemberObject selected)
	{
		// Read once from the tapped object. The vote lambda below reads selected.userId again at
		// decide time.
		int targetUserId = selected.userId;
		var targetShowGameName = selected.showGameName;

		// In filter mode a tap selects a chat filter target instead of voting or using a talent.
		if (filterSelecting)
		{
			// Id -6 is only accepted from a participant who is alive, whose game has started, and
			// whose act character has a non-zero boardJinrow. The checks run in that order and
			// stop at the first failure, so each case shows one message.
			if (targetUserId == -6)
			{
				// 内緒話を選択したので人狼か確認
				if (!joinGame)
				{
					dialog_roomForward.ShowDialog("観戦者は選択できません", null);
					return;
				}
				if (!isAlive)
				{
					dialog_roomForward.ShowDialog("死亡者は選択できません", null);
					return;
				}
				if (!isGameStart)
				{
					dialog_roomForward.ShowDialog("対戦中にのみ使用できます", null);
					return;
				}
				if (MasterCharacter.Instance.GetData(ownActCharaId).boardJinrow == 0)
				{
					dialog_roomForward.ShowDialog("人狼と会話できない人は\n選択できません", null);
					return;
				}
			}

			// The target is stored before UpdateCommandArea so that the refreshed command area can
			// see it.
			filterTargetUserId = targetUserId;
			SetWarning_Action(GameConst.WARNING_ACTION.FILTER);
			UpdateCommandArea();

			// The current group is saved before any switch so it can be restored later.
			prevCommentGroup = currentCommentGroupId;
			// Choosing -6 while in the village group switches to the wolf group. Any other case
			// reloads the current group with the new filter through the _LoadGroup coroutine.
			if (targetUserId == -6 && currentCommentGroupId == GameConst.COM_GROUP.VILLAGE)
			{
				ChangeGroup(GameConst.COM_GROUP.WOLF);
			}
			else
			{
				StartCoroutine(_LoadGroup());
			}
		}
		else
		{
			// sb is a shared field, replaced on each tap so that text from an earlier dialog does
			// not carry over.
			sb = new StringBuilder();
			var labelText = new StringBuilder();

			if (currentStateGame == STATE_GAME.EVENING)
			{
				// Dead members get no response to taps in the evening.
				if (isAlive)
				{
					// When enableVoteSelect returns false for the current day, only the
					// already-voted message is shown.
					if (!joinMember[ownUserId].enableVoteSelect(currentTurnDay))
					{
						sb.Append("処刑する人を投票済みです");
						dialog_roomForward.ShowDialog(sb.ToString(), null);
					}
					else
					{
						sb.Append(targetShowGameName);
						// In local games the honorific and a space follow the name.
						if (TemporaryData.Instance.IsLocalGame())
						{
							sb.Append("さん ");
						}
						sb.AppendLine("の処刑を");
						sb.Append("希望しますか？");

						labelText.Append("※決定すると変更できません");

						dialog_room_targetplayer_select.SetInfo(targetUserId, selected.playerId, sb.ToString(), labelText.ToString(), false);

						// Decide closes the dialog first and then votes, so a vote never leaves
						// the dialog open.
						dialog_room_targetplayer_select.decideAction = () =>
																		{
																			dialog_room_targetplayer_select.CloseDialog();
																			ExecVote(selected.userId);
																		};

						// Cleared so that a close action from an earlier use of this shared dialog
						// does not run on cancel.
						dialog_room_targetplayer_select.closeAction = null;
						dialog_room_targetplayer_select.OpenDialog();
					}
				}
			}
			else if (currentStateGame == STATE_GAME.EVENING_OTHER || currentStateGame == STATE_GAME.NIGHT || currentStateGame == STATE_GAME.NIGHT_OTHER)
			{
                // When photonOwner is set and devTalentUserId is positive, the talent runs at once
                // for that user with param -1. The alive check and the select check below are
                // skipped.
                if (photonOwner && devTalentUserId > 0)
                {
                    ExecTalent(devTalentUserId, currentUseTalentId, selected.userId, -1);
                    return;
                }

				// Local games ignore whether the own member is alive.
				bool allow = TemporaryData.Instance.IsLocalGame() || isAlive;
				if (currentStateGame == STATE_GAME.EVENING_OTHER || currentStateGame == STATE_GAME.NIGHT_OTHER)
				{
					// その日に死亡した虚無僧は自分が死んでいてもアクション権限を持つ
					allow |= (joinMember[ownUserId].realCharaId == 35 && joinMember[ownUserId].deadDay == currentTurnDay);
				}

				if (allow)
				{
					// dontSelect holds enableTalentSelect's result for today. When it is true, the
					// confirmation flow below opens. When false, the tap does nothing.
					bool dontSelect = joinMember[ownUserId].enableTalentSelect(currentTurnDay);
					// When all three conditions hold, the flow opens regardless of
					// enableTalentSelect.
					if (TemporaryData.Instance.IsLocalGame() &&
                            JrUtility.getRoomRules(ruleList, GameConst.RULEID.FORTUNE) == (int)GameConst.FORTUNE_RULE.RANDOM &&
                            currentTurnDay == 1)
					{
						// 占い一日目そのまま＆ローカルモードは行動の可否を問わない
						dontSelect = true;
					}

					if (dontSelect)
					{
						// A local game on day 2 or later, using a wolf talent with more than one
						// wolf alive, gets an importance dialog first. Its decide callback carries
						// the chosen value into OpenDialogTalentConfirm as talentParam.
						if (TemporaryData.Instance.IsLocalGame() &&
							JrUtility.isUseTalentWolf(currentUseTalentId) &&
							currentTurnDay > 1 &&
							localCountAliveWolf > 1)
						{
							// レイド重要度選択をはさむ
							OpenDialogRadeImportance(targetUserId);
						}
						else
						{
							// Passes -1 as talentParam, the same value the dev path uses.
							OpenDialogTalentConfirm(targetUserId, -1);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Builds the question from the target's name plus a talent-specific suffix, and a sub label
	/// with notes. It then shows the target dialog only when a talent is in use. With NONE, both
	/// strings are built but nothing opens.
	/// </summary>
	private void OpenDialogTalentConfirm(int targetUserId, int talentParam)
	{
        sb = new StringBuilder();
        var sbSub = new StringBuilder();
		bool needConfirmDialog = currentUseTalentId != GameConst.TALENT_USE.NONE;
		
		sb.Append(joinMember[targetUserId].showGameName);
        // The -1 target never gets the honorific, even in local games.
        if (TemporaryData.Instance.IsLocalGame() && targetUserId != -1)
		{
			sb.Append("さん ");
		}
		if (currentUseTalentId == GameConst.TALENT_USE.WITCH_POISON)
		{
			sb.Append("に\n毒薬を使用しますか？");
		}
		else if (currentUseTalentId == GameConst.TALENT_USE.WITCH_RAISE)
		{
			sb.Append("に\n蘇生薬を使用しますか？");
		}
		else if (currentUseTalentId == GameConst.TALENT_USE.DOG_OWNER)
		{
			sb.Append("を\n飼い主にしますか？");
		}
        else if (currentUseTalentId == GameConst.TALENT_USE.DOG_BITE)
        {
            sb.Append("を\n襲撃しますか？");
        }
        else if (currentUseTalentId == GameConst.TALENT_USE.LOCAL_DOUBT_WOLF)
        {
            sb.Append("でよろしいですか");
        }
        else if (currentUseTalentId == GameConst.TALENT_USE.LOCAL_ATTEND_WOLF)
        {
            sb.Append("でよろしいですか");
        }
        else if (currentUseTalentId == GameConst.TALENT_USE.WOLF_RIVIVE_FAKE)
        {
            sb.Append("でよろしいですか");
        }
        else if (currentUseTalentId == GameConst.TALENT_USE.WOLF_TALENTED_SILENT)
        {
            sb.Append("でよろしいですか");
        }
        else if (currentUseTalentId == GameConst.TALENT_USE.WOLF_GOUYOKU)
        {
            // This talent uses entry 1 of the confirm table rather than the entry at its own enum
            // value.
            sb.Append(GameConst.TALENT_STR_CONFIRM[1]);
        }
        else
		{
			// Indexes TALENT_STR_CONFIRM by the enum's integer value, so the table needs an entry
			// for every talent that reaches here.
			sb.Append(GameConst.TALENT_STR_CONFIRM[(int)currentUseTalentId]);
		}

        // For this talent the sub text stays empty unless greedWolfSelectTwice is set. Every other
        // talent gets the can't-change note.
        if (currentUseTalentId == GameConst.TALENT_USE.WOLF_GOUYOKU)
        {
            if (greedWolfSelectTwice)
            {
                sbSub.AppendLine("※決定すると変更できません");
                sbSub.Append("強欲な人狼が選択した二人が襲撃されます");
            }
        }
        else
        {
            sbSub.Append("※決定すると変更できません");
        }

		// The tie note goes to wolf-talent holders in rules with 2 or more wolves. It is dropped
		// in network games with greedWolfSelectTwice set, and in local games using the talent that
		// has the fixed confirm entry.
		bool isWolfTalentWolf = JrUtility.isTalentWolf(joinMember[ownUserId].realTalentId);
		if (isWolfTalentWolf && ruleWolfCount >= 2)
		{
            if (TemporaryData.Instance.IsNetworkGame() && greedWolfSelectTwice)
            {
                isWolfTalentWolf = false;
            }
            if (TemporaryData.Instance.IsLocalGame() && currentUseTalentId == GameConst.TALENT_USE.WOLF_GOUYOKU)
            {
                isWolfTalentWolf = false;
            }

            if (isWolfTalentWolf)
            {
                // A line break is added only when earlier text exists, so the note never starts
                // with a blank line.
                if (sbSub.Length > 0)
                {
                    sbSub.AppendLine();
                }
                sbSub.Append("※襲撃票数が同数の場合、その中からランダムで1名襲撃します");
            }
		}

		if (needConfirmDialog)
		{
			// The four talent dialogs are closed so that only the target dialog stays visible.
			dialog_room_talent_nouse.CloseDialog();
			dialog_room_talent_witch.CloseDialog();
			dialog_room_talent_rivivewolf.CloseDialog();
			dialog_room_talent_talentwolf.CloseDialog();

			dialog_room_targetplayer_select.SetInfo(targetUserId, joinMember[targetUserId].playerId, sb.ToString(), sbSub.ToString(), false);

			// talentParam is captured from the call: -1 normally, or the chosen importance value.
			dialog_room_targetplayer_select.decideAction = () =>
						{
							dialog_room_targetplayer_select.CloseDialog();
							ExecTalent(ownUserId, currentUseTalentId, targetUserId, talentParam);
						};

			// Cancel in a network game reopens the talent branch for the own user. In a local game
			// nothing happens.
			dialog_room_targetplayer_select.closeAction = () =>
						{
                            if (TemporaryData.Instance.IsLocalGame())
                            {
                                // ローカル対戦中
                            }
                            else
                            {
                                OpenTalentBranch(ownUserId, currentUseTalentId);
                            }
                        };
			dialog_room_targetplayer_select.OpenDialog();
		}
	}

    private void OpenDialogRadeImportance(int targetUserId)
    {
        // Callbacks are wired before SetInfo and OpenDialog, so they are in place by the time the
        // dialog opens.
        dialog_room_rade_importance.decideAction = DecideRadeImportance;
        dialog_room_rade_importance.closeAction = CancelRadeImportance;
        dialog_room_rade_importance.SetInfo(targetUserId);
        dialog_room_rade_importance.OpenDialog();
    }

    /// <summary>
    /// Closes the importance dialog and continues to the normal confirmation with the importance
    /// value as talentParam. ExecTalent only runs after that second dialog is decided.
    /// </summary>
    private void DecideRadeImportance(int targetUserId, int importValue)
    {
        dialog_room_rade_importance.CloseDialog();
        OpenDialogTalentConfirm(targetUserId, importValue);
    }

    /// <summary>
    /// Set as the importance dialog's close action. Its empty body means no confirmation dialog
    /// follows a cancel.
    /// </summary>
    private void CancelRadeImportance()
    {
    }

	/// <summary>
	/// Checks on behalf of the own user.
	/// </summary>
	private void CheckMemberSelected(GameConst.TALENT_USE talentId)
	{
		CheckMemberSelected(ownUserId, talentId);
	}
    /// <summary>
    /// Computes three flags for every member and applies them through SetSelectable: tappable,
    /// warning shown, and label shown. The starting values are tappable, no warning, label on.
    /// States not handled below, such as DAY, keep those values unless the talent is FILTER.
    /// </summary>
    private void CheckMemberSelected(int checkUserId, GameConst.TALENT_USE talentId)
    {
        foreach (var member in joinMember.Values)
        {
            bool enable = true;
            bool enableWarning = false;
            bool enableLabel = true;
            int targetUserId = member.userId;

            if (currentStateGame == STATE_GAME.EVENING)
            {
                // CLEAR disables every member without a warning.
                if (talentId == GameConst.TALENT_USE.CLEAR)
                {
                    enable = false;
                    enableWarning = false;
                }
                else
                {
                    // A vote can't target the checking user or any member whose deadType is
                    // non-zero.
                    enable = checkUserId != targetUserId && joinMember[targetUserId].deadType == 0;
                    enableWarning = !enable;
                }
            }
            else if (currentStateGame == STATE_GAME.EVENING_OTHER || currentStateGame == STATE_GAME.NIGHT_OTHER)
            {
                // In these states only TAKEALONG can remain tappable. Every other talent disables
                // all members with a warning.
                enable = checkUserId != targetUserId && joinMember[targetUserId].deadType == 0 && enableCommandEx(checkUserId, talentId);
                if (talentId != GameConst.TALENT_USE.TAKEALONG)
                {
                    enable = false;
                }
                enableWarning = !enable;
            }
            else if (currentStateGame == STATE_GAME.NIGHT)
            {
                // This is the base night rule. Branches that combine with &= add limits to it.
                // Branches that use = replace it, including its enableCommandEx check.
                enable = checkUserId != targetUserId && joinMember[targetUserId].deadType == 0 && enableCommandEx(checkUserId, talentId);

                if (talentId == GameConst.TALENT_USE.NONE)
                {
                    enable = false;
                    enableWarning = !enable;
                }
                else if (talentId == GameConst.TALENT_USE.LOCAL_DOUBT_WOLF)
                {
                    // Replaces the base rule and drops the enableCommandEx check. It also excludes
                    // members whose playerId is 3001.
                    enable = checkUserId != targetUserId && joinMember[targetUserId].deadType == 0 && joinMember[targetUserId].playerId != 3001;
                    enableWarning = !enable;
                }
                else if (talentId == GameConst.TALENT_USE.LOCAL_ATTEND_WOLF ||
                        talentId == GameConst.TALENT_USE.WOLF_RIVIVE_FAKE ||
                        talentId == GameConst.TALENT_USE.WOLF_TALENTED_SILENT)
                {
                    // Same as above, and also excludes members whose real talent is a wolf talent.
                    enable = checkUserId != targetUserId &&
                            joinMember[targetUserId].deadType == 0 &&
                            joinMember[targetUserId].playerId != 3001 &&
                            !JrUtility.isTalentWolf(joinMember[targetUserId].realTalentId);
                    enableWarning = !enable;
                }
                else if (JrUtility.isUseTalentWolf(talentId) && isAlive)
                {
                    // Wolf attacks can't target wolves. On day 1 only members whose playerId is
                    // 3001 stay allowed.
                    enable &= !JrUtility.isTalentWolf(joinMember[targetUserId].realTalentId);
                    if (currentTurnDay == 1)
                    {
                        enable &= joinMember[targetUserId].playerId == 3001;
                    }
                    if (greedWolfSelectTwice)
                    {
                        // For a second pick, the member already chosen as today's first target is
                        // excluded.
                        enable &= targetUserId != joinMember[checkUserId].talentTargetList[currentTurnDay].useTalent1.targetUserId;
                    }
                    enableWarning = !enable;
                }
                else if (JrUtility.isUseTalentFortune(talentId) && isAlive)
                {
                    enable &= joinMember[targetUserId].playerId != 3001;
                    enableWarning = !enable;
                }
                else if ((talentId == GameConst.TALENT_USE.GUARD ||
                        talentId == GameConst.TALENT_USE.WANA) && isAlive)
                {
                    // When the continuity rule is 0, the target of the same talent on the previous
                    // day is blocked. For example, guarding user 12 on day 3 is refused when day
                    // 2's first use was GUARD on user 12.
                    if (JrUtility.getRoomRules(ruleList, GameConst.RULEID.GUARD_CONTINUITY) == 0 &&
                        joinMember[checkUserId].talentTargetList.ContainsKey(currentTurnDay - 1) &&
                        joinMember[checkUserId].talentTargetList[currentTurnDay - 1].useTalent1.useTalentId == talentId &&
                        joinMember[checkUserId].talentTargetList[currentTurnDay - 1].useTalent1.targetUserId == targetUserId)
                    {
                        enable = false;
                    }
                    enable &= joinMember[targetUserId].playerId != 3001;
                    enableWarning = !enable;
                }
                else if (talentId == GameConst.TALENT_USE.STEAL && isAlive)
                {
                    enable &= joinMember[targetUserId].playerId != 3001;
                    enableWarning = !enable;
                }
                else if (talentId == GameConst.TALENT_USE.TOUBOU && isAlive)
                {
                    enable &= joinMember[targetUserId].playerId != 3001;
                    enableWarning = !enable;
                }
                else if (talentId == GameConst.TALENT_USE.HOLYGUARD && isAlive)
                {
                    enable &= joinMember[targetUserId].playerId != 3001;
                    enableWarning = !enable;
                }
                else if (talentId == GameConst.TALENT_USE.MIKOGUARD && isAlive)
                {
                    // Only the checking user, and only while alive.
                    enable = checkUserId == targetUserId && joinMember[targetUserId].deadType == 0;
                    enableWarning = !enable;
                }
                else if (talentId == GameConst.TALENT_USE.MURDER && isAlive)
                {
                    enable &= joinMember[targetUserId].playerId != 3001;
                    enableWarning = !enable;
                }
                else if (talentId == GameConst.TALENT_USE.LIEWOLF && isAlive)
                {
                    enable &= joinMember[targetUserId].playerId != 3001;
                    enableWarning = !enable;
                }
                else if (talentId == GameConst.TALENT_USE.OUTBREAK && isAlive)
                {
                    enable &= joinMember[targetUserId].playerId != 3001;
                    enable &= !joinMember[targetUserId].isOutbreaked;
                    enableWarning = !enable;
                }
                else if (talentId == GameConst.TALENT_USE.PRESENT && isAlive)
                {
                    enable &= joinMember[targetUserId].playerId != 3001;
                    enable &= !joinMember[targetUserId].isPresented;
                    enableWarning = !enable;
                }
                else if (talentId == GameConst.TALENT_USE.WITCH_POISON && isAlive)
                {
                    enable &= joinMember[targetUserId].playerId != 3001;
                    enableWarning = !enable;
                }
                else if (talentId == GameConst.TALENT_USE.WITCH_RAISE && isAlive)
                {
                    // Replaces the base rule. Only others who died today with deadType 12 can be
                    // chosen.
                    enable = checkUserId != targetUserId &&
                            joinMember[targetUserId].deadDay == currentTurnDay &&
                            joinMember[targetUserId].deadType == 12;
                    enableWarning = !enable;
                }
                else if (talentId == GameConst.TALENT_USE.WITCH_NOUSE)
                {
                    enable = false;
                    enableWarning = !enable;
                }
                else if (talentId == GameConst.TALENT_USE.WRAITH && isAlive)
                {
                    enable &= joinMember[targetUserId].playerId != 3001;
                    enableWarning = !enable;
                }
                else if (talentId == GameConst.TALENT_USE.DOG_OWNER && isAlive)
                {
                    enable &= joinMember[targetUserId].playerId != 3001;
                    enableWarning = !enable;
                }
                else if (talentId == GameConst.TALENT_USE.DOG_BITE && isAlive)
                {
                    // Only the checking user's own dog owner, and only while that owner's deadType
                    // is 0.
                    enable = joinMember[checkUserId].dogOwnerUserId == targetUserId && joinMember[targetUserId].deadType == 0;
                    enableWarning = !enable;
                }
                else if (talentId == GameConst.TALENT_USE.NEEDLE && isAlive)
                {
                    enable = joinMember[targetUserId].playerId != 3001 && joinMember[targetUserId].deadType == 0;
                    // The block applies only when yesterday's NEEDLE target is this member and
                    // that member is also ownUserId.
                    if (joinMember[checkUserId].talentTargetList.ContainsKey(currentTurnDay - 1) &&
                        joinMember[checkUserId].talentTargetList[currentTurnDay - 1].useTalent1.useTalentId == GameConst.TALENT_USE.NEEDLE &&
                        joinMember[checkUserId].talentTargetList[currentTurnDay - 1].useTalent1.targetUserId == targetUserId &&
                        ownUserId == targetUserId)
                    {
                        // 昨日選んだキャラは選択不可
                        enable = false;
                    }
                    enableWarning = !enable;
                }
                else if (talentId == GameConst.TALENT_USE.CLEAR)
                {
                    enable = false;
                    enableWarning = false;
                }
                else
                {
                    enable = false;
                    enableWarning = !enable;
                }
            }
            else if (currentStateGame == STATE_GAME.EXECUTE)
            {
                // Nobody is tappable here. Labels are hidden for members found in
                // executionUserIds, dayDeadUserIds or totuUserIds.
                enable = false;
                enableWarning = false;
                enableLabel = !executionUserIds.Contains(member.userId) && !dayDeadUserIds.Contains(member.userId) && !totuUserIds.Contains(member.userId);
            }
            else if (currentStateGame == STATE_GAME.TALENT || currentStateGame == STATE_GAME.EVENING_OTHER_VIEW || currentStateGame == STATE_GAME.NIGHT_OTHER_VIEW)
            {
                enable = false;
                enableWarning = false;
                // Labels are hidden for attacked members and for members with an extra-talent
                // result whose key is 31.
                enableLabel = !attackedUserIds.ContainsKey(member.userId);
                foreach (var exTalent in exTalentResults)
                {
                    if (exTalent.exTalentKey == 31 && exTalent.userId == member.userId)
                    {
                        enableLabel = false;
                        break;
                    }
                }
            }
            else if (currentStateGame == STATE_GAME.LOCAL_SELECT)
            {
                // Every member is tappable in LOCAL_SELECT.
                enable = true;
                enableWarning = false;
                enableLabel = true;
            }

            // FILTER overrides the result of any state: only positive user ids are tappable, and
            // all others show a warning.
            if (talentId == GameConst.TALENT_USE.FILTER)
            {
                enable = targetUserId > 0;
                enableWarning = !enable;
            }

            member.SetSelectable(enable, enableWarning, enableLabel);
        }

    }

    /// <summary>
    /// 役職表示を隠す.
    /// </summary>
    private void HideMemberRole()
    {
        // Clears roles and the koibito mark on every member, leaving other marks in place.
        foreach (var member in joinMember.Values)
        {
            member.HideRole();
            member.ShowKoibitoMark(false);
        }
    }

    /// <summary>
    /// メンバー右中のマークを更新
    /// </summary>
    private void UpdateMemberMark(int showUserId, int showTurnDay)
    {
        // Resets every mark on every member and closes the theme dialog before drawing, so marks
        // from a previous view never remain. It returns after this reset when the viewed id is not
        // positive or not present.
        foreach (var member in joinMember.Values)
        {
            member.HideRole();
            member.ShowOutbreakMark(false);
            member.ShowPresentMark(false);
            member.ShowDogOwnerMark(false);
            member.ShowNeedleMark(false);
            member.ShowWraithTargetMark(false);
            member.ShowFortune(GameConst.TALENT_USE.NONE, 0, false);
            member.SetLocalCount(0, STATE_GAME.DAY);
            member.ShowKoibitoMark(false);
        }
        dialog_room_talent_theme.CloseDialog();
        if (showUserId <= 0)
        {
            return;
        }
        if (!joinMember.ContainsKey(showUserId))
        {
            // ターゲットが不在
            return;
        }

        int antQueenUserId = 0;
        int targetRealCharaId = joinMember[showUserId].realCharaId;
        bool targetIsStealed = joinMember[showUserId].isStealedButShowRemain;
        // A member flagged isStealedButShowRemain is shown by their start character rather than
        // their current one.
        if (targetIsStealed)
        {
            targetRealCharaId = joinMember[showUserId].startCharaId;
        }
        int targetActCharaId = MasterCharacter.Instance.GetData(targetRealCharaId).actCharaId;
        int targetSubCharaId = joinMember[showUserId].subCharaId;
        GameConst.TALENT_MASTER targetTalentId = MasterCharacter.Instance.GetData(targetRealCharaId).talentId;

        // Accumulates counts per target in local games. In the evening with VOTE_SHOW 1, each
        // voter adds one. At night, when the own talent is a wolf talent, the execParam of both
        // wolf picks is summed. For example, A giving 2 to user 5 and 1 to user 7, and B giving 1
        // to user 5, yields 5:3 and 7:1.
        Dictionary<int, int> dictLocalVote = new Dictionary<int, int>();

        foreach (var item in joinMember.Values)
        {
            // Non-positive ids get no marks and add no counts.
            if (item.userId <= 0)
            {
                continue;
            }

            if (TemporaryData.Instance.IsLocalGame())
            {
                if (currentStateGame == STATE_GAME.EVENING && JrUtility.getRoomRules(ruleList, GameConst.RULEID.VOTE_SHOW) == 1)
                {
                    if (item.voteTargetUserId.ContainsKey(currentTurnDay))
                    {
                        var id = item.voteTargetUserId[currentTurnDay];
                        if (!dictLocalVote.ContainsKey(id))
                        {
                            dictLocalVote.Add(id, 0);
                        }
                        dictLocalVote[id]++;
                    }
                }
                else if (currentStateGame == STATE_GAME.NIGHT && JrUtility.isTalentWolf(ownTalentId))
                {
                    if (item.talentTargetList.ContainsKey(currentTurnDay) && JrUtility.isUseTalentWolf(item.talentTargetList[currentTurnDay].useTalent1.useTalentId))
                    {
                        int targetUserId = item.talentTargetList[currentTurnDay].useTalent1.targetUserId;
                        int addValue = item.talentTargetList[currentTurnDay].useTalent1.execParam;
                        if (targetUserId > 0 && addValue > 0)
                        {
                            if (!dictLocalVote.ContainsKey(targetUserId))
                            {
                                dictLocalVote.Add(targetUserId, 0);
                            }
                            dictLocalVote[targetUserId] += addValue;
                        }

                        targetUserId = item.talentTargetList[currentTurnDay].useTalent2.targetUserId;
                        addValue = item.talentTargetList[currentTurnDay].useTalent2.execParam;
                        if (targetUserId > 0 && addValue > 0)
                        {
                            if (!dictLocalVote.ContainsKey(targetUserId))
                            {
                                dictLocalVote.Add(targetUserId, 0);
                            }
                            dictLocalVote[targetUserId] += addValue;
                        }
                    }
                }
            }

            int memberRealCharaId = item.realCharaId;
            int memberActCharaId = MasterCharacter.Instance.GetData(memberRealCharaId).actCharaId;

            // アリ女王
            if (memberRealCharaId == 36 && item.deadDay == 0 && dayDeadElder == 0)
            {
                antQueenUserId = item.userId;
            }


            // 表示するキャラ
            if (isShowMainCharacter(showUserId, item.userId))
            {
                item.ShowRole(0);
            }

            // 恋人
            if (isShowSubCharacter(showUserId, item.userId))
            {
                item.ShowKoibitoMark(true);
            }

            // プレゼント
            if (item.userId == showUserId && item.isPresented)
            {
                item.ShowPresentMark(true);
            }

            // DOG
            if (targetTalentId == GameConst.TALENT_MASTER.DOG && joinMember[showUserId].dogOwnerUserId == item.userId && dayDeadElder == 0)
            {
                item.ShowDogOwnerMark(true);
            }

            // 針人間
            if (targetTalentId == GameConst.TALENT_MASTER.NEEDLE &&
                joinMember[showUserId].talentTargetList.ContainsKey(showTurnDay - 1) &&
                joinMember[showUserId].talentTargetList[showTurnDay - 1].useTalent1.useTalentId == GameConst.TALENT_USE.NEEDLE &&
                joinMember[showUserId].talentTargetList[showTurnDay - 1].useTalent1.targetUserId == item.userId &&
                dayDeadElder == 0)
            {
                item.ShowNeedleMark(true);
            }

            // 死神
            if (targetTalentId == GameConst.TALENT_MASTER.WRAITH && item.isWraithTarget && dayDeadElder == 0)
            {
                item.ShowWraithTargetMark(true);
            }

            // 霊媒
            if (targetTalentId == GameConst.TALENT_MASTER.PSYCHIC)
            {
                // Results are limited by day. For a viewer who died with deadType below 30, the
                // limit is the day before death. Otherwise it is the day of death. For example,
                // dying on day 4 with type 12 gives a limit of day 3.
                var targetDay = showTurnDay;
                if (joinMember[showUserId].deadDay > 0)
                {
                    if (joinMember[showUserId].deadType < 30)
                    {
                        targetDay = joinMember[showUserId].deadDay - 1;
                    }
                    else
                    {
                        targetDay = joinMember[showUserId].deadDay;
                    }
                }
                if (item.deadDay > 0 && item.deadDay <= targetDay)
                {
                    if (item.deadType == 12 || item.deadType == 11)
                    {
                        // Deaths on or before wraithCopyDay are never shown.
                        if (dayDeadElder == 0 && item.deadDay > joinMember[showUserId].wraithCopyDay)
                        {
                            item.ShowFortune(GameConst.TALENT_USE.PSYCHIC, item.deadDay, true);
                        }
                    }
                }
            }

            // 人造人間
            if (targetTalentId == GameConst.TALENT_MASTER.WOLF_INTELI)
            {
                var targetDay = showTurnDay;
                if (joinMember[showUserId].deadDay > 0)
                {
                    if (joinMember[showUserId].deadType < 30)
                    {
                        targetDay = joinMember[showUserId].deadDay - 1;
                    }
                    else
                    {
                        targetDay = joinMember[showUserId].deadDay;
                    }
                }
                // Same day limit as above, but only for deadType 31. This check does not depend on
                // dayDeadElder.
                if (item.deadDay > 0 && item.deadDay <= targetDay)
                {
                    if (item.deadType == 31)
                    {
                        if (item.deadDay > joinMember[showUserId].wraithCopyDay)
                        {
                            item.ShowFortune(GameConst.TALENT_USE.WOLF_INTELI, item.deadDay, true);
                        }
                    }
                }
            }
        }

        // 独自役職の記録を表示
        {
            // Replays the viewed member's own talent records for days 1 to showTurnDay-1. Today's
            // pick is not included.
            for (int i = 1; i < showTurnDay; i++)
            {
                if (joinMember[showUserId].talentTargetList.ContainsKey(i))
                {
                    var talentId = joinMember[showUserId].talentTargetList[i].useTalent1.useTalentId;
                    int targetUserId1 = joinMember[showUserId].talentTargetList[i].useTalent1.targetUserId;
                    int execParam1 = joinMember[showUserId].talentTargetList[i].useTalent1.execParam;
                    int execResult1 = joinMember[showUserId].talentTargetList[i].useTalent1.execResult;

                    if (JrUtility.isUseTalentFortune(talentId))
                    {
                        // A day 1 fortune is skipped when record character 0 is 18.
                        if (joinMember[showUserId].GetRecordCharaId(0) == 18 && i == 1)
                        {
                            continue;
                        }
                        // Records from before the wraith copy are hidden.
                        if (i <= joinMember[showUserId].wraithCopyDay)
                        {
                            continue;
                        }
                        if ((talentId == GameConst.TALENT_USE.FORTUNE ||
                            talentId == GameConst.TALENT_USE.KENJA ||
                            talentId == GameConst.TALENT_USE.FORTUNE_FAKE) && dayDeadElder > 0)
                        {
                            continue;
                        }
                        if (JrUtility.isUseTalentFortune(talentId))
                        {
                            joinMember[targetUserId1].ShowFortuneResult(talentId, execParam1, execResult1);
                        }
                    }
                    else if (talentId == GameConst.TALENT_USE.OUTBREAK)
                    {
                        joinMember[targetUserId1].ShowOutbreakMark(true);
                    }
                    else if (talentId == GameConst.TALENT_USE.PRESENT)
                    {
                        joinMember[targetUserId1].ShowPresentMark(true);
                    }
                }
            }
        }


        // アリ女王の種表示
        if (antQueenUserId > 0)
        {
            // The ant queen mark shows only when the viewed member's act character has groupId 1.
            if (MasterCharacter.Instance.GetData(targetActCharaId).groupId == 1 && dayDeadElder == 0)
            {
                joinMember[antQueenUserId].ShowAntQueenMark(true);
            }
        }


        //　指示お題(作家)
        if (showUserId == ownUserId && 
            joinMember[showUserId].realCharaId == 41 &&
            joinMember[showUserId].deadDay == 0 &&
            currentStateGame == STATE_GAME.DAY)
        {
            dialog_room_talent_theme.SetInfo(joinMember[showUserId].currentTurnTheme(showTurnDay), joinMember[showUserId].themeWordClear);
            dialog_room_talent_theme.OpenDialog();
        }


        // Counts are applied last, after the reset in the first loop has zeroed every member.
        foreach (int userId in dictLocalVote.Keys)
        {
            joinMember[userId].SetLocalCount(dictLocalVote[userId], currentStateGame);
        }
    }

    /// <summary>
    /// For the result screen, shows every positive member's last role along with the koibito,
    /// outbreak and present marks from their final flags.
    /// </summary>
    private void ShowResultMemberMark()
    {
        foreach (var member in joinMember.Values)
        {
            if (member.userId <= 0)
            {
                continue;
            }

            member.ShowLastRole();

            if (member.subCharaId > 0)
            {
                member.ShowKoibitoMark(true);
            }

            if (member.isOutbreaked)
            {
                member.ShowOutbreakMark(true);
            }

            if (member.isPresented)
            {
                member.ShowPresentMark(true);
            }
        }
    }

    /// <summary>
    /// Decides whether the viewer sees the target's role. Rules are checked by the viewer's
    /// seeOther value, and the first match returns. A viewer flagged isStealedButShowRemain uses
    /// their start character. Such a viewer also needs the target's GetFirstCharaId value to pass
    /// the same test.
    /// </summary>
    private bool isShowMainCharacter(int mainUserId, int targetUserId)
    {
        int mainRealCharaId = joinMember[mainUserId].realCharaId;
        bool mainIsStealed = joinMember[mainUserId].isStealedButShowRemain;
        if (mainIsStealed)
        {
            mainRealCharaId = joinMember[mainUserId].startCharaId;
        }

        int mainCharaActCharaId = MasterCharacter.Instance.GetData(mainRealCharaId).actCharaId;
        int targetRealCharaId = joinMember[targetUserId].realCharaId;
        int targetActCharaId = MasterCharacter.Instance.GetData(targetRealCharaId).actCharaId;
        int targetRecordCharaId = joinMember[targetUserId].GetFirstCharaId();

        // Act character 7 always sees itself.
        if (mainCharaActCharaId == 7 && mainUserId == targetUserId)
        {
            return true;
        }

        //首領
        if (MasterCharacter.Instance.GetData(mainCharaActCharaId).seeOther == 2 && targetActCharaId == 7 &&
            targetUserId == joinMember[mainUserId].charaBaddyUserId && dayDeadElder == 0)
        {
            return true;
        }

        // Every rule below only applies when the viewer and the target are different members.
        if (mainUserId != targetUserId)
        {
            //人狼陣営
            if (MasterCharacter.Instance.GetData(mainCharaActCharaId).seeOther == 1 && JrUtility.isTalentWolfFromCharaId(targetActCharaId))
            {
                if (mainIsStealed && !JrUtility.isTalentWolfFromCharaId(targetRecordCharaId))
                {
                    return false;
                }
                return true;
            }
            //人狼狂信者のみ
            if (MasterCharacter.Instance.GetData(mainCharaActCharaId).seeOther == 9)
            {
                if (JrUtility.isTalentWolfFromCharaId(targetActCharaId) || targetActCharaId == 54)
                {
                    if (mainIsStealed && !JrUtility.isTalentWolfFromCharaId(targetRecordCharaId) && targetRecordCharaId != 54)
                    {
                        return false;
                    }
                    return true;
                }
            }
            //良陣営
            if (MasterCharacter.Instance.GetData(mainCharaActCharaId).seeOther == 3 && targetActCharaId == 8)
            {
                if (mainIsStealed && targetRecordCharaId != 8)
                {
                    return false;
                }
                return true;
            }
            //村人陣営
            if (MasterCharacter.Instance.GetData(mainCharaActCharaId).seeOther == 10)
            {
                if (targetActCharaId == 8 || targetActCharaId == 56)
                {
                    if (mainIsStealed && targetRecordCharaId != 8 && targetRecordCharaId != 56)
                    {
                        return false;
                    }
                    return true;
                }
            }
            //大盗賊
            if (MasterCharacter.Instance.GetData(mainCharaActCharaId).seeOther == 4 && targetActCharaId == 29 &&
                targetUserId == joinMember[mainUserId].charaBaddyUserId && dayDeadElder == 0)
            {
                return true;
            }

        }

        return false;
    }

    /// <summary>
    /// True only when both members have sub character 23 and the target is the viewer or the
    /// viewer's subCharaBaddyUserId.
    /// </summary>
    private bool isShowSubCharacter(int mainUserId, int targetUserId)
    {
        int mainSubCharaId = joinMember[mainUserId].subCharaId;
        if (mainSubCharaId == 23)
        {
            if (joinMember[targetUserId].subCharaId == 23)
            {
                if (targetUserId == joinMember[mainUserId].subCharaBaddyUserId ||
                    targetUserId == mainUserId)
                {
                    return true;
                }
            }
        }
        return false;
    }
    /// <summary>
    /// Stores ofs_members' current local position in ofsMemberObjectOrg. ChangeMemberPosition moves
    /// ofs_members, so the stored value depends on when this is called.
    /// </summary>
    private void MemMemberObjectDefaultPosition()
    {
        ofsMemberObjectOrg = ofs_members.transform.localPosition;
    }

}
