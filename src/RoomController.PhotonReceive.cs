/*
 * Receives the room's network messages (comments, events, votes, talents, phase results, time
 * shortcut and extension requests, state-sync replies, forced close) and applies them to the
 * RoomController's members and phase state. Each phase-result handler follows the same order:
 * reset alive count and win data, apply deaths, apply ex-talent effects, recount survivors, then
 * queue the next state through photonReceiveNextTurn. Time extension requests are queued on
 * receipt and only judged later by checkExtentRequests. Most handlers index joinMember directly by
 * user id.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using DG.Tweening;
using ExitGames.Client.Photon;

public partial class RoomController : SceneBehaviour
{
    #region MAKE_COMMENT
    /// <summary>
    /// Sends up to three advice comments from the game master, each to its own audience and on its
    /// own row id. The audiences are survivors, members who died on the previous day, and everyone
    /// else, which is members who died earlier plus watchers.
    /// </summary>
    private void GMAdviceThirdDay()
    {
        // Only the photon owner sends this, only when currentTurnDay is 4, and only when the
        // difficulty rule is 0. Other clients get the comments through the network.
        if (photonOwner
                && currentTurnDay == 4
                && JrUtility.getRoomRules(ruleList, GameConst.RULEID.DIFFICULTY) == 0)
        {
            int rowIdBase = commentRowIdList[-2] + 1;
            StringBuilder survive = new StringBuilder();
            survive.AppendLine("すばらしい！");
            survive.AppendLine("今回もうまく生き残ることができたようですね！");
            survive.AppendLine();
            survive.AppendLine("画面下の「フィルタ」を使えばプレイヤーひとりの発言だけを抜き出して確認することができます。");
            survive.AppendLine();
            survive.Append("気になる人や怪しいと感じた人がいたら、フィルタ機能を使って発言を確認しましょう。");
            StringBuilder dead = new StringBuilder();
            dead.AppendLine("残念！もう少し生き残りたかったですね！");
            dead.AppendLine();
            dead.AppendLine("画面下の「フィルタ」を使えばプレイヤーひとりの発言だけを抜き出して確認することができます。");
            dead.AppendLine();
            dead.Append("気になる人や怪しいと感じた人がいたら、フィルタ機能を使って発言を確認しましょう。");
            StringBuilder watcher = new StringBuilder();
            watcher.AppendLine("画面下の「フィルタ」を使えばプレイヤーひとりの発言だけを抜き出して確認することができます。");
            watcher.AppendLine();
            watcher.Append("気になる人や怪しいと感じた人がいたら、フィルタ機能を使って発言を確認しましょう。");
            List<int> surviveUserIds = new List<int>();
            List<int> deadUserIds = new List<int>();
            // Watchers start the third audience list. Members who died before the previous day are
            // appended to it in the loop below.
            List<int> watcherUserIds = new List<int>(watcherInfos.Keys);//キーが観戦者IDです
            // With currentTurnDay 4, a member with deadDay 0 is a survivor, deadDay 3 is in the
            // second group, and deadDay 1 or 2 goes to the third group.
            foreach (RoomMemberObject member in joinMember.Values)
            {
                if (member.deadDay == 0)
                {
                    surviveUserIds.Add(member.userId);
                }
                else if (member.deadDay == (currentTurnDay - 1))
                {
                    deadUserIds.Add(member.userId);
                }
                else
                {
                    watcherUserIds.Add(member.userId);
                }
            } 
            // The survivor comment is sent even when surviveUserIds is empty. The other two are
            // sent only when their list has ids. Row ids rowIdBase, rowIdBase+1 and rowIdBase+2
            // keep the three comments in separate rows.
            SendCommentGM(GameConst.TALENT_MASTER.NONE, surviveUserIds.ToArray(), true, 0, survive.ToString(), 128, rowIdBase, 2);
            if (deadUserIds.Count > 0)
            {
                SendCommentGM(GameConst.TALENT_MASTER.NONE, deadUserIds.ToArray(), true, 0, dead.ToString(), 128, rowIdBase + 1, 2);
            }
            if (watcherUserIds.Count > 0)
            {
                SendCommentGM(GameConst.TALENT_MASTER.NONE, watcherUserIds.ToArray(), true, 0, watcher.ToString(), 128, rowIdBase + 2, 2);
            }
        }
    }
    #endregion

    #region PHOTON_RPCRECEIVE
    /// <summary>
    /// Entry point for a comment received from the network. It marks the speaker as having
    /// commented, records developer system comments, then hands display to the AddComment
    /// coroutine, so the comment appears asynchronously.
    /// </summary>
    public void photonReceiveComment(int userId,
                                    int playerId,
                                    string userName,
                                    int commentDay,
                                    int commentStateGame,
                                    int commentType,
                                    int frameType,
                                    int commentGroupId,
                                    int showTalentId,
                                    int[] showUserIds,
                                    bool showGrave,
                                    int delay,
                                    string text,
                                    string date,
                                    int commentExParam,
                                    int rowId
                                    )
    {
        // A comment counts toward the member's comment flag only if the sender is a joined member,
        // it is in the village group, bit 32 of commentExParam is clear, and the game is past
        // matching. For example, commentExParam 33 has bit 32 set, so it is not counted.
        if (joinMember.ContainsKey(userId) 
                && commentGroupId == (int)GameConst.COM_GROUP.VILLAGE
                && (commentExParam & 32) != 32
                && currentStateGame != STATE_GAME.MATCHING)
        {
            joinMember[userId].Comment();
        }

        int devCommentId = 0;
        // Comments from userId -2 also go into devSystemCommentDatas. Ids are sequential from 1,
        // so the first such comment gets id 1, the second id 2. Other comments pass devCommentId
        // 0.
        if (userId == -2)
        {
            devCommentId = devSystemCommentDatas.Count + 1;
            devSystemCommentDatas.Add(devCommentId, new  DevCommentData(devCommentId, rowId, 1, text));
        }

        // The int arguments are cast back to their enum types here so that AddComment receives
        // typed talent and state values.
        StartCoroutine(AddComment(userId,
                                    playerId,
                                    userName,
                                    commentGroupId,
                                    (GameConst.TALENT_MASTER)showTalentId,
                                    showUserIds,
                                    showGrave,
                                    delay,
                                    commentDay,
                                    (STATE_GAME)commentStateGame,
                                    commentType,
                                    frameType,
                                    text,
                                    date,
                                    commentExParam,
                                    rowId,
                                    devCommentId
                                    ));
    }

    /// <summary>
    /// Only the photon owner broadcasts events. Other clients call this without effect.
    /// </summary>
    public void photonSendEvent(int eventId, int turnDay)
    {
        if (photonOwner)
        {
            logEventString(eventId, turnDay, "送信");
            JrPhotonHandler.Instance.CallRPCFookEvent(ownUserId, eventId, turnDay);
        }
    }

    public void photonReceiveEvent(int eventId, int turnDay)
    {
        // CheckEventAll is run with RECEIVE timing, and its return value is only used in the log
        // line.
        int checkEventAllSendType = CheckEventAll(eventId, turnDay, CHECKEVENT_TIMING.RECEIVE);
        logEventString(eventId, turnDay, "受信" + checkEventAllSendType);
    }

    /// <summary>
    /// Records that a user answered a per-user event for a given day in the nested map eventId →
    /// turnDay → userIds. Missing levels are created on demand, and a repeated answer from the same
    /// user is not added twice.
    /// </summary>
    public void photonReceiveEventEachUser(int eventId, int userId, int turnDay)
    {
        //サーバーから届いたデータを記録
        if (!checkedEventEachUser.ContainsKey(eventId))
        {
            checkedEventEachUser.Add(eventId, new Dictionary<int, List<int>>());
        }
        if (!checkedEventEachUser[eventId].ContainsKey(turnDay))
        {
            checkedEventEachUser[eventId].Add(turnDay, new List<int>());
        }
        if (!checkedEventEachUser[eventId][turnDay].Contains(userId))
        {
            checkedEventEachUser[eventId][turnDay].Add(userId);
        }

        //ユーザからの応答待ち
        if (eventId == 2)
        {
            // Events 2 and 5 are the answers waited on by isEndTalent and isEndOther. A new answer
            // makes those checks run again.
            isEndTalent(false, 3);
        }
        else if (eventId == 5)
        {
            isEndOther(false);
        }
    }

    /// <summary>
    /// Next-turn commands are queued, not applied. The list is re-sorted on each add using
    /// CommandNextTurn's own comparison, so commands that arrive out of order are still taken in
    /// sorted order.
    /// </summary>
    public void photonReceiveNextTurn(int userId, int turnDay, int stateGame, string limittime)
    {
        reserveNextTurnList.Add(new CommandNextTurn(turnDay, (STATE_GAME)stateGame, limittime, userId));
        reserveNextTurnList.Sort();
    }

    public void photonReceiveVote(int userId, int targetUserId, int execTurnDay)
    {
        // Outside prepareRoom, a vote for any other day than the current one is dropped. While
        // preparing the room, every vote is applied regardless of day.
        if (!prepareRoom && currentTurnDay != execTurnDay)
        {
            return;
        }
        joinMember[userId].Vote(targetUserId, execTurnDay);
        if (!prepareRoom)
        {
            // After each live vote, isEndVote is re-checked so the phase can end once everyone has
            // voted.
            isEndVote(false, 3);
        }
    }

    public void photonReceiveTalent(int userId, int targetUserId, int useTalentId, int execTurnDay, int talentParam)
    {
        if (!prepareRoom && currentTurnDay != execTurnDay)
        {
            return;
        }
        // The target's showGameName is read at receipt, so the target user must already be in
        // joinMember. The same day filter as photonReceiveVote applies.
        joinMember[userId].Talent((GameConst.TALENT_USE)useTalentId, targetUserId, joinMember[targetUserId].showGameName, execTurnDay, talentParam);
    }

    private void commonReceiveResult(List<int> sendWinGroupIds, List<int> sendAddWinUserIds)
    {
        winGroupIds = sendWinGroupIds;
        addWinUserIds = sendAddWinUserIds;
        // Every phase-result handler calls this first. The reset alive count is rebuilt later by
        // each handler's own survivor loop.
        currentAliveNum = 0;
    }

    private void commonReceiveResultExTalent(List<int> exTalnetDatas, int turnDay)
    {
        // Applies the ex-talent effects of one phase to the members. Entries are handled in
        // ascending exTalentKey order. For example, key 1 (stealing a chara) runs before key 8
        // (revival), whatever the order they were received in.
        ParseExTalentData(exTalnetDatas);

        //能力キーの順に処理する
        exTalentResults.Sort((d1, d2) => d1.exTalentKey - d2.exTalentKey);

        // Each key touches either the acting user (userId) or the target (targetUserId). param
        // carries the value the effect needs, such as the stolen chara or the day passed to
        // ElderDead.
        foreach (ExTalentData exTalent in exTalentResults)
        {
            if (exTalent.exTalentKey == 1)
            {
                if (joinMember[exTalent.targetUserId].charaBaddyUserId > 0)
                {
                    // The victim's buddy is re-pointed to the stealer before StealChara, and the
                    // victim's buddy data and talent targets are passed to the stealer before
                    // StealedChara runs on the victim.
                    joinMember[joinMember[exTalent.targetUserId].charaBaddyUserId].SetBuddy(exTalent.userId, joinMember[exTalent.targetUserId].charaBaddyGroup);
                }
                joinMember[exTalent.userId].StealChara(exTalent.param,
                                                        joinMember[exTalent.targetUserId].charaBaddyUserId,
                                                        joinMember[exTalent.targetUserId].charaBaddyGroup,
                                                        joinMember[exTalent.targetUserId].talentTargetList);
                joinMember[exTalent.targetUserId].StealedChara();
            }
            else if (exTalent.exTalentKey == 2)
            {
                joinMember[exTalent.userId].SetChara(2);
            }
            else if (exTalent.exTalentKey == 3)
            {
                joinMember[exTalent.targetUserId].Outbreak(turnDay);
            }
            else if (exTalent.exTalentKey == 4)
            {
                joinMember[exTalent.targetUserId].Present(turnDay);
            }
            else if (exTalent.exTalentKey == 12)
            {
                joinMember[exTalent.targetUserId].SetLieWolf(turnDay);
            }
            else if (exTalent.exTalentKey == 31)
            {
                joinMember[exTalent.userId].SetReserveWin();
                // Key 31 both reserves a win for the user and marks them dead with cause 41 on
                // this day.
                joinMember[exTalent.userId].SetDead(41, turnDay);
            }
            else if (exTalent.exTalentKey == 6)
            {
                joinMember[exTalent.userId].UpgradeFortune();
            }
            else if (exTalent.exTalentKey == 7)
            {
                joinMember[exTalent.userId].SetSuspendDead(GameConst.SUSPENDDEADSTATUS.SUSPEND);
            }
            else if (exTalent.exTalentKey == 8)
            {
                joinMember[exTalent.userId].Revival(false);
                // A revival changes who is alive, so the player sequence is flagged for
                // rebuilding. Key 9 only reserves the revival and does not set the flag.
                resetPlayerSequence = true;
            }
            else if (exTalent.exTalentKey == 9)
            {
                //生き返るのでリセットしない
                joinMember[exTalent.userId].RevivalReserve();
            }
            else if (exTalent.exTalentKey == 10 || exTalent.exTalentKey == 52)
            {
                joinMember[exTalent.targetUserId].SetHolyGuard(true);
            }
            else if (exTalent.exTalentKey == 14)
            {
                joinMember[exTalent.userId].SetMikoGuard(true);
            }
            else if (exTalent.exTalentKey == 11)
            {
                joinMember[exTalent.targetUserId].SetHolyGuard(false);
            }
            else if (exTalent.exTalentKey == 16)
            {
                // Key 16 sets the sick-wolf day to the following day. For example, turnDay 3 gives
                // daySickWolf 4.
                daySickWolf = turnDay + 1;
            }
            else if (exTalent.exTalentKey == 17)
            {
                joinMember[exTalent.userId].SetDogOwner(exTalent.targetUserId, joinMember[exTalent.targetUserId].showGameName);
            }
            else if (exTalent.exTalentKey == 19)
            {
                joinMember[exTalent.userId].SetAttackButAlive(turnDay);
            }
            else if (exTalent.exTalentKey == 20)
            {
                joinMember[exTalent.targetUserId].SetNeedle(turnDay);
            }
            else if (exTalent.exTalentKey == 101)
            {
                // Key 101 stores param as the elder's death day and passes it to every member.
                dayDeadElder = exTalent.param;
                foreach (RoomMemberObject member in joinMember.Values)
                {
                    member.ElderDead(exTalent.param);
                }
            }
            else if (exTalent.exTalentKey == 21)
            {
                joinMember[exTalent.targetUserId].SetWraithTarget(turnDay);
            }
            else if (exTalent.exTalentKey == (int)GameConst.EXTALENTKEY.WRAITH_COPY)
            {
                // The wraith takes over the copied member's buddy link. The old buddy is
                // re-pointed to the wraith and the copied member's own link is cleared to 0/0,
                // after the original values are saved for CopyChara.
                joinMember[exTalent.targetUserId].CopiedByWraith();
                int buddyUserId = 0;
                int buddyGroup = 0;
                if (joinMember[exTalent.targetUserId].charaBaddyUserId > 0)
                {
                    buddyUserId = joinMember[exTalent.targetUserId].charaBaddyUserId;
                    buddyGroup = joinMember[exTalent.targetUserId].charaBaddyGroup;
                    joinMember[joinMember[exTalent.targetUserId].charaBaddyUserId].SetBuddy(exTalent.userId, joinMember[exTalent.targetUserId].charaBaddyGroup);
                    joinMember[exTalent.targetUserId].SetBuddy(0, 0);
                }
                // The chara day is one less during evening. For example, turnDay 3 in the evening
                // copies with charaDay 2.
                int charaDay = isEvening ? turnDay - 1 : turnDay;
                joinMember[exTalent.userId].CopyChara(charaDay, exTalent.param, buddyUserId, buddyGroup, joinMember[exTalent.targetUserId].talentTargetList);
                // The copy also takes over the copied member's dokusai day and theme-word state.
                joinMember[exTalent.userId].UseDokusai(joinMember[exTalent.targetUserId].dokusaiCODay);
                joinMember[exTalent.userId].CompThemeWord();
                if (!joinMember[exTalent.targetUserId].isAttackOnce)
                {
                    // If the copied member's attack-once state is unset, the wraith gets the day
                    // recorded under ATTACK_BUT_ALIVE in the copied member's talentDoneList.
                    joinMember[exTalent.userId].SetAttackButAlive(joinMember[exTalent.targetUserId].talentDoneList[GameConst.EXTALENTKEY.ATTACK_BUT_ALIVE]);
                }
            }
            else if (exTalent.exTalentKey == 51)
            {
                // When the user already has a talent entry for this day, only its first exec
                // parameter is set to 1. Otherwise a TAKEALONG talent is registered with
                // talentParam 1.
                if (joinMember[exTalent.userId].talentTargetList.ContainsKey(turnDay))
                {
                    joinMember[exTalent.userId].talentTargetList[turnDay].SetFirstExecParam(1);
                }
                else
                {
                    joinMember[exTalent.userId].Talent(GameConst.TALENT_USE.TAKEALONG, exTalent.targetUserId, joinMember[exTalent.targetUserId].showGameName, turnDay, 1);
                }
            }
            else if (exTalent.exTalentKey == 151)
            {
                // Keys 151 to 158 write a result into the talent entry already registered for this
                // day. No ContainsKey check is made here, unlike key 51.
                joinMember[exTalent.userId].talentTargetList[turnDay].UpdateExecResult(GameConst.TALENT_USE.FORTUNE, exTalent.targetUserId, exTalent.param);
            }
            else if (exTalent.exTalentKey == 152)
            {
                joinMember[exTalent.userId].talentTargetList[turnDay].UpdateExecResult(GameConst.TALENT_USE.YOUJUTU, exTalent.targetUserId, exTalent.param);
            }
            else if (exTalent.exTalentKey == 153)
            {
                joinMember[exTalent.userId].talentTargetList[turnDay].UpdateExecResult(GameConst.TALENT_USE.KENJA, exTalent.targetUserId, exTalent.param);
            }
            else if (exTalent.exTalentKey == 155)
            {
                joinMember[exTalent.userId].talentTargetList[turnDay].UpdateExecResult(GameConst.TALENT_USE.FORTUNE_FAKE, exTalent.targetUserId, exTalent.param);
            }
            else if (exTalent.exTalentKey == 158)
            {
                joinMember[exTalent.userId].talentTargetList[turnDay].UpdateExecResult(GameConst.TALENT_USE.FORTUNE_FOX, exTalent.targetUserId, exTalent.param);
            }
        }
        //処理順をシャッフル
        Utility.ShuffleArray<ExTalentData>(exTalentResults);
    }

    /// <summary>
    /// Applies the result of a vote phase. It classifies each death by cause, builds local vote
    /// data in local games, applies ex-talents, extends the next-turn wait when a psychic survives,
    /// and finally queues VOTEEND.
    /// </summary>
    public void photonReceiveVoteResult(
                                        Dictionary<int, int> dateAttackedIds,
                                        List<int> exTalnetDatas,
                                        List<int> sendWinGroupIds,
                                        List<int> sendAddWinUserIds,
                                        int turnDay
                                        )
    {
        // The server time string is parsed and only its HHmmss part goes into the dev log.
        AddDevStateLogs("投票受信 ," + turnDay + "," + photonOwner + "," +
                            System.DateTime.Parse(TemporaryData.Instance.serverDateTimeString).ToString("HHmmss"));
        // Clearing the vote-end progress timer and force flag lets the next vote phase start its
        // own timing.
        timeProgressVoteEnd = 0F;
        flagProgressVoteEndForce = false;
        logDayVoteEnd.Add(turnDay);
        // commonReceiveResult sets currentAliveNum to 0 before the survivor loop below counts it
        // again.
        commonReceiveResult(sendWinGroupIds, sendAddWinUserIds);

        executionUserIds.Clear();
        dayDeadUserIds.Clear();
        totuUserIds.Clear();
        // Cause 12 goes to executionUserIds and cause 11 to totuUserIds. Any other cause goes to
        // dayDeadUserIds. Ids not in joinMember are still listed, but SetDead is skipped for them.
        foreach (int userId in dateAttackedIds.Keys)
        {
            if (dateAttackedIds[userId] == 12)
            {
                executionUserIds.Add(userId);
            }
            else if (dateAttackedIds[userId] == 11)
            {
                totuUserIds.Add(userId);
            }
            else
            {
                dayDeadUserIds.Add(userId);
            }
            if (joinMember.ContainsKey(userId))
            {
                joinMember[userId].SetDead(dateAttackedIds[userId], turnDay);
            }
        }
        // Using |= keeps an earlier true value. The sequence is only flagged for reset, never
        // cleared, here.
        resetPlayerSequence |= (dateAttackedIds.Count > 0);

        //ローカルテスト用にここで投票結果を作成
        if (TemporaryData.Instance.IsLocalGame())
        {
            // In a local game the vote tally is built here as target → (voter → vote weight). The
            // weight is the countVote of the voter's actCharaId. For example, voters A (weight 1)
            // and B (weight 2) on target 7 give localVoteDates[7] = {A:1, B:2}. Members without a
            // vote for the current day are skipped.
            localVoteDates.Clear();
            foreach (RoomMemberObject member in joinMember.Values)
            {
                if (!member.voteTargetUserId.ContainsKey(currentTurnDay))
                {
                    continue;
                }
                if (!localVoteDates.ContainsKey(member.voteTargetUserId[currentTurnDay]))
                {
                    localVoteDates.Add(member.voteTargetUserId[currentTurnDay], new Dictionary<int, int>());
                }
                int voteOwnCount = MasterCharacter.Instance.GetData(member.actCharaId).countVote;
                localVoteDates[member.voteTargetUserId[currentTurnDay]].Add(member.userId, voteOwnCount);
            }
        }

        // Ex-talents run after deaths are set, so effects like revival act on the updated dead
        // state.
        commonReceiveResultExTalent(exTalnetDatas, turnDay);

        // The master value is divided by 1000 into seconds. For example, 5000 gives an addTurnDate
        // of 5.
        addTurnDate = MasterDefine.Instance.GetIntValue("t_lmttm_nt") / 1000F;
        bool existsResultPsychic = false;
        foreach (RoomMemberObject member in joinMember.Values)
        {
            // Members with userId -1 or below are unnamed slots. They are not counted and their
            // comment flags are not cleared.
            if (member.userId <= -1)
            {
                //名無し
                continue;
            }

            if (member.deadDay == 0)
            {
                currentAliveNum++;
                if (member.realTalentId == GameConst.TALENT_MASTER.PSYCHIC)
                {
                    existsResultPsychic = true;
                }
            }

            member.ClearCommentFlag();
        }

        if (existsResultPsychic)
        {
            // With a living psychic, the wait is at least 6 seconds per execution or totu death.
            // For example, with 2 executions and 1 totu, max(5, 18) gives 18.
            addTurnDate = Mathf.Max(addTurnDate, 6F * (executionUserIds.Count + totuUserIds.Count));
        }

        // In a network game, AdjustStealed runs for every member except the local user.
        if (TemporaryData.Instance.IsNetworkGame())
        {
            foreach (RoomMemberObject member in joinMember.Values)
            {
                if (member.userId != ownUserId)
                {
                    member.AdjustStealed();
                }
            }
        }

        // Roles are hidden and winners set before the state change is queued. The queued VOTEEND
        // command is then taken in order with the other reserved turns.
        HideMemberRole();
        SetWinMembers();

        //繰り返し処理の最後にステートを次に進める
        photonReceiveNextTurn(ownUserId, turnDay, (int)STATE_GAME.VOTEEND, null);
    }

    public void photonReceiveTalentResult(
                                        Dictionary<int, int> nightAttackedIds,
                                        List<int> exTalnetDatas,
                                        List<int> sendWinGroupIds,
                                        List<int> sendAddWinUserIds,
                                        int turnDay
                                        )
    {
        AddDevStateLogs("能力受信 ," + turnDay + "," + photonOwner + "," +
                            System.DateTime.Parse(TemporaryData.Instance.serverDateTimeString).ToString("mm:ss"));
        // The night result is applied at once when the room is preparing, when turn progress and
        // talent-result reception are both enabled, or in a local game. Otherwise it waits in a
        // coroutine.
        if (prepareRoom || (enableTurnProgress && enableReceiveTalentResult) || TemporaryData.Instance.IsLocalGame())
        {
            execPhotonReceiveTalentResult(nightAttackedIds, exTalnetDatas, sendWinGroupIds, sendAddWinUserIds, turnDay);
        }
        else
        {
            // The arguments are held by the coroutine until the two flags allow execution.
            StartCoroutine(_waitPhotonReceiveTalentResult(nightAttackedIds, exTalnetDatas, sendWinGroupIds, sendAddWinUserIds, turnDay));
        }
    } 
    
    private IEnumerator _waitPhotonReceiveTalentResult(
                                        Dictionary<int, int> nightAttackedIds,
                                        List<int> exTalnetDatas,
                                        List<int> sendWinGroupIds,
                                        List<int> sendAddWinUserIds,
                                        int turnDay
                                        )
    {
        // Polls once per frame until both enableTurnProgress and enableReceiveTalentResult are
        // true. If they never become true, the result is never applied.
        while (true)
        {
            if (enableTurnProgress && enableReceiveTalentResult)
            {
                break;
            }
            yield return null;
        }

        execPhotonReceiveTalentResult(nightAttackedIds, exTalnetDatas, sendWinGroupIds, sendAddWinUserIds, turnDay);
    }

    /// <summary>
    /// Applies a night-talent result. Order: reset timers, clear the END_TALENT per-user answers
    /// for the day, reset win data, mark the night deaths, apply ex-talents, call MemRole on every
    /// member, recount survivors, then queue TALENTEND.
    /// </summary>
    private void execPhotonReceiveTalentResult(
                                        Dictionary<int, int> nightAttackedIds,
                                        List<int> exTalnetDatas,
                                        List<int> sendWinGroupIds,
                                        List<int> sendAddWinUserIds,
                                        int turnDay
                                        )
    {
        AddDevStateLogs("能力実行 ," + turnDay + "," + photonOwner + "," +
                            System.DateTime.Parse(TemporaryData.Instance.serverDateTimeString).ToString("mm:ss"));
        timeProgressTalentEnd = 0F;
        flagProgressTalentEndForce = false;
        logDayTalentEnd.Add(turnDay);
        // Clearing the recorded END_TALENT answers for this day starts the per-user end-talent
        // answers for it from scratch.
        clearCheckEventEachUser((int)CHECKEVENT_EACHUSER_TYPE.END_TALENT, turnDay);
        commonReceiveResult(sendWinGroupIds, sendAddWinUserIds);

        // The incoming dictionary is copied into attackedUserIds rather than kept as it is.
        attackedUserIds = new Dictionary<int, int>(nightAttackedIds);
        foreach (int userId in attackedUserIds.Keys)
        {
            joinMember[userId].SetDead(attackedUserIds[userId], turnDay);
        }

        // The player sequence is flagged for reset only when someone was attacked. An earlier true
        // value is kept.
        resetPlayerSequence |= (attackedUserIds.Count > 0);

        commonReceiveResultExTalent(exTalnetDatas, turnDay);

        // MemRole runs for every member, including unnamed slots, before the survivor count.
        foreach (RoomMemberObject member in joinMember.Values)
        {
            member.MemRole(turnDay);
        }

        // Only named members with deadDay 0 are counted into currentAliveNum.
        foreach (RoomMemberObject member in joinMember.Values)
        {
            if (member.userId <= -1)
            {
                //名無し
                continue;
            }

            if (member.deadDay == 0)
            {
                currentAliveNum++;
            }
        }

        HideMemberRole();
        SetWinMembers();
        //繰り返し処理の最後にステートを次に進める
        photonReceiveNextTurn(ownUserId, turnDay, (int)STATE_GAME.TALENTEND, null);
    }

    /// <summary>
    /// Applies the result of the evening-end or night-end phase and queues the following state:
    /// SAUNA after EVENINGEND, MORNING after NIGHTEND.
    /// </summary>
    public void photonReceiveOtherResult(
                                        Dictionary<int, int> otherAttackedIds,
                                        List<int> exTalnetDatas,
                                        List<int> sendWinGroupIds,
                                        List<int> sendAddWinUserIds,
                                        int turnDay,
                                        int targetState)
    {
        AddDevStateLogs("藁受信 ," + turnDay + "," + photonOwner + "," +
                            System.DateTime.Parse(TemporaryData.Instance.serverDateTimeString).ToString("mm:ss") + "," +
                            currentStateGame + "," + targetState);
        timeProgressOtherEnd = 0F;
        flagProgressOtherEndForce = false;
        // The day is logged under the end state that was reached. Any other targetState throws
        // here, after the progress timer has already been reset but before any member is changed.
        if (targetState == (int)STATE_GAME.EVENINGEND)
        {
            logDayOtherEveningEnd.Add(turnDay);
        }
        else if (targetState == (int)STATE_GAME.NIGHTEND)
        {
            logDayOtherNightEnd.Add(turnDay);
        }
        else
        {
            throw new System.SystemException("PhotonReceiveOtherResult ERROR 1 targetState=" + targetState);
        }
        // Deaths, ex-talents and the survivor recount follow the same order as the night result,
        // but without MemRole and without the reset flag.
        commonReceiveResult(sendWinGroupIds, sendAddWinUserIds);

        attackedUserIds = new Dictionary<int, int>(otherAttackedIds);
        foreach (int userId in attackedUserIds.Keys)
        {
            joinMember[userId].SetDead(attackedUserIds[userId], turnDay);
        }

        commonReceiveResultExTalent(exTalnetDatas, turnDay);

        foreach (RoomMemberObject member in joinMember.Values)
        {
            if (member.userId <= -1)
            {
                //名無し
                continue;
            }

            if (member.deadDay == 0)
            {
                currentAliveNum++;
            }
        }

        HideMemberRole();
        SetWinMembers();
        // Only the two accepted target states reach this point, so exactly one next-turn command
        // is queued.
        if (targetState == (int)STATE_GAME.EVENINGEND)
        {
            photonReceiveNextTurn(ownUserId, turnDay, (int)STATE_GAME.SAUNA, null);
        }
        else if (targetState == (int)STATE_GAME.NIGHTEND)
        {
            photonReceiveNextTurn(ownUserId, turnDay, (int)STATE_GAME.MORNING, null);
        }
    }

    /// <summary>
    /// Handles a dokusai use. The user's dokusai day is recorded, the turn deadline is set to the
    /// current server time outside prepareRoom, and every named member gets a comment mark and
    /// theme-word completion. Every member other than the user gets a vote of -1 for the day.
    /// </summary>
    public void photonReceiveUseDokusai(int useUserId, int turnDay)
    {
        // Called before the member loop, which then skips the user for the vote reset.
        joinMember[useUserId].UseDokusai(turnDay); 
        if (!prepareRoom)
        {
            nextTurnDate = TemporaryData.Instance.serverDateTime;
        }
        foreach (RoomMemberObject member in joinMember.Values)
        {
            if (member.userId <= -1)
            {
                //名無し
                continue;
            }
            member.Comment();
            member.CompThemeWord();
            // Only members other than the dokusai user get Vote(-1) for this day.
            if (useUserId != member.userId)
            {
                member.Vote(-1, turnDay);
            }
        }
        //残り時間10→30→1分の計算を初期化
        naviTimeAt10 = true;
        naviTimeAt30 = true;
        naviTimeAt60 = true;
        // Setting flgExecComment after the navi flags lets the comment processing run for the
        // changed turn.
        flgExecComment = true;
    }

    /// <summary>
    /// Records a time-shortcut request or cancellation, counts living members who agreed today, and
    /// posts a check event. The count message is built in the form (agreed/alive).
    /// </summary>
    public void photonReceiveRequestTimeShortcut(int gameUserId, int turnDay, bool isCancel)
    {
        // Requests for a day that has already been shortened are ignored.
        if (checkTimeShortCutTurnDay == turnDay)
        {
            //すでに実施済みならもう受け入れない
            return;
        }

        // Once a shortcut has been decided for this day and is waiting for
        // photonReceiveExecTimeShortcut, further requests are ignored.
        if (checkTimeShortCutTurnDayForCheck == turnDay)
        {
            //すでに実施しようとしているのでもう受け入れない
            return;
        }

        // A cancellation stores day 0, so the member no longer matches currentTurnDay in the count
        // below.
        int shortCutDay = isCancel ? 0 : turnDay;
        joinMember[gameUserId].SetTimeShortCut(shortCutDay);
        // Members in devComUserIds follow every request. Their agreement is set the same way as
        // the requester's.
        foreach (int userId in devComUserIds)
        {
            joinMember[userId].SetTimeShortCut(shortCutDay);
        }
        
        int aliveCount = 0;
        int alreadyCount = 0;
        // alreadyCount is compared with currentTurnDay, and aliveCount only feeds the displayed
        // ratio. The vote itself is judged against currentAliveNum.
        foreach (RoomMemberObject member in joinMember.Values)
        {
            if (member.deadDay == 0)
            {
                aliveCount++;
                if (member.timeShortCutDay == currentTurnDay)
                {
                    alreadyCount++;
                }
            }
        }

        // ALL needs every living member to agree. OVERHALF needs more than half under integer
        // division. For example, with currentAliveNum 5, 5 / 2 is 2, so 3 agreements are needed,
        // and with 4 alive, 3 are also needed.
        bool execShortCut =
            (
                (JrUtility.getRoomRules(ruleList, GameConst.RULEID.TIME_PASSAGE) == (int)GameConst.RULE_TIME_PASSAGE.ALL && alreadyCount == currentAliveNum)
                ||
                (
                    JrUtility.getRoomRules(ruleList, GameConst.RULEID.TIME_PASSAGE) == (int)GameConst.RULE_TIME_PASSAGE.OVERHALF
                        && alreadyCount > currentAliveNum / 2
                )
            );


        // The message names the requester, then says they asked for a shortcut and that those who
        // agree should press the shortcut button, or that they cancelled. It ends with the
        // (agreed/alive) count.
        sb = new StringBuilder();
        sb.Append("「");
        sb.Append(joinMember[gameUserId].showGameName);
        if (isCancel)
        {
            sb.Append("」が時短希望をキャンセルしました");
        }
        else
        {
            sb.AppendLine("」が時短を希望しました");
            sb.Append("※同意の人は「時短」ボタンを押してください");
        }
        sb.Append("(");
        sb.Append(alreadyCount);
        sb.Append("/");
        sb.Append(aliveCount);
        sb.Append(")");

        // Log type 18 is used only for a new, unsatisfied request outside prepareRoom. Cancels and
        // decided shortcuts use 0.
        int checkTimeShortCutLogType = 0;
        if (!prepareRoom && !execShortCut && !isCancel)
        {
            checkTimeShortCutLogType = 18;
        }

        // Marking the day here blocks any later request until the execution message arrives.
        if (execShortCut)
        {
            checkTimeShortCutTurnDayForCheck = turnDay;
        }
        // Check event 21 carries 1 when the shortcut is decided and 0 otherwise. No user id list
        // is passed.
        AddCheckEvent(21, 0, gameUserId, execShortCut ? 1 : 0, checkTimeShortCutLogType, sb.ToString(), string.Empty);
    }

    public void photonReceiveExecTimeShortcut(int turnDay)
    {
        // Each day is recorded once. A repeated execute for the same day is ignored, and later
        // requests for that day are then refused by photonReceiveRequestTimeShortcut.
        if (checkTimeShortCutTurnDay == turnDay)
        {
            return;
        }
        checkTimeShortCutTurnDay = turnDay;
        logDayShortCut.Add(turnDay);
    }
        
    public void photonReceiveRequestTimeExtent(int gameUserId, int turnDay, bool isCancel)
    {
        // Extension requests are only queued here. They are judged when checkExtentRequests runs.
        mExtentRequests.Add(new ExtentRequest(gameUserId, turnDay, isCancel));
    }

    /// <summary>
    /// Works through the queued extension requests in arrival order, in the same way as the
    /// shortcut vote. Once one request reaches the agreement threshold, extension requests are
    /// disabled and the rest are carried over for a later call.
    /// </summary>
    private void checkExtentRequests()
    {
        // Nothing is judged while extensions are disabled. The queue is left as it is.
        if (!enableExtentRequest) return;

        // enableExtents collects the requests that are kept for the next call. Requests that are
        // handled or skipped are not added.
        List<ExtentRequest> enableExtents = new List<ExtentRequest>();

        for (int i = 0; i < mExtentRequests.Count; i++)
        {
            ExtentRequest extentRequest = mExtentRequests[i];

            // enableExtentRequest can turn false inside this loop when an earlier request reaches
            // the threshold. From then on, every remaining request is carried over.
            if (!enableExtentRequest)
            {
                //延長リクエストを受け付けない間は次回に持ち越す
                enableExtents.Add(extentRequest);
                continue;
            }

            // Requests for another day are dropped for good, because they are not added to
            // enableExtents.
            if (extentRequest.turnDay != currentTurnDay) continue;

            //日中かつ残り時間がある場合のみ処理継続
            if (currentStateGame != STATE_GAME.DAY) return;
            // Returning here skips the reassignment at the end, so mExtentRequests keeps its
            // current contents for the next call.
            if (getTurnTime() <= 0) return;

            if (!enableExtentForNumPerDay) return;

            // A cancel stores 0 and a request stores its day. Only members whose timeExtentDay
            // equals currentTurnDay count as agreeing.
            int repert = extentRequest.isCancel ? 0 : extentRequest.turnDay;
            joinMember[extentRequest.userId].SetTimeExtent(repert);
            foreach (int userId in devComUserIds)
            {
                joinMember[userId].SetTimeExtent(repert);
            }
            
            int aliveCount = 0;
            List<int> alreadyUserIds = new List<int>();
            foreach (RoomMemberObject member in joinMember.Values)
            {
                if (member.deadDay == 0)
                {
                    aliveCount++;
                    if (member.timeExtentDay == currentTurnDay)
                    {
                        alreadyUserIds.Add(member.userId);
                    }
                }
            }

            // Same threshold as the shortcut. For example, with currentAliveNum 6 under OVERHALF,
            // 6 / 2 = 3, so 4 agreements are needed.
            bool execExtent =
                (
                    (JrUtility.getRoomRules(ruleList, GameConst.RULEID.TIME_PASSAGE) == (int)GameConst.RULE_TIME_PASSAGE.ALL && alreadyUserIds.Count == currentAliveNum)
                    ||
                    (
                        JrUtility.getRoomRules(ruleList, GameConst.RULEID.TIME_PASSAGE) == (int)GameConst.RULE_TIME_PASSAGE.OVERHALF
                            && alreadyUserIds.Count > currentAliveNum / 2
                    )
                );

            // The message names the requester and says they asked for an extension, adding that
            // those who agree should press the extension button, or that they cancelled. It ends
            // with the (agreed/alive) count.
            sb = new StringBuilder();
            sb.Append("「");
            sb.Append(joinMember[extentRequest.userId].showGameName);
            if (extentRequest.isCancel)
            {
                sb.Append("」が時間延長の希望をキャンセルしました");
            }
            else
            {
                sb.AppendLine("」が時間延長を希望しました");
                sb.Append("※同意の人は「延」ボタンを押してください");
            }
            sb.Append("(");
            sb.Append(alreadyUserIds.Count);
            sb.Append("/");
            sb.Append(aliveCount);
            sb.Append(")");

            int checkTimeExtendLogType = 0;
            if (!prepareRoom && !execExtent && !extentRequest.isCancel)
            {
                checkTimeExtendLogType = 20;
            }

            string extentUserIds = string.Empty;
            // When the extension is decided, the agreeing user ids are joined with commas for
            // photonReceiveExecTimeExtent to parse. Further requests are disabled until that
            // message re-enables them.
            if (execExtent)
            {
                extentUserIds = Utility.convertArrayToString<int>(alreadyUserIds, ",");
                enableExtentRequest = false;
            }
            AddCheckEvent(22, 0, extentRequest.userId, execExtent ? 1 : 0,
                                                checkTimeExtendLogType, sb.ToString(), extentUserIds);
        }
        // The queue is replaced with the carried-over requests only when the loop finishes without
        // an early return.
        mExtentRequests = new List<ExtentRequest>(enableExtents);
    }

    /// <summary>
    /// Applies a decided extension. The listed users' agreement is reset, and extentNumPerDay is
    /// counted. Outside prepareRoom, the deadline moves 120 seconds only if the day and the DAY
    /// state still match, and extension requests are re-enabled.
    /// </summary>
    public void photonReceiveExecTimeExtent(int turnDay, string execUserIds)
    {
        // While preparing the room, the day and state come from the reserve values filled by the
        // state-sync replies instead of the live ones.
        int reserveTurnDay = prepareRoom ? this.reserveTurnDay : currentTurnDay;
        STATE_GAME reserveStateGame = prepareRoom ? this.reserveStateGame : currentStateGame;
        bool enableExtent = reserveTurnDay == turnDay && reserveStateGame == STATE_GAME.DAY;

        if (!string.IsNullOrEmpty(execUserIds))
        {
            // The comma list is parsed back into ids. For example, "3,8" gives [3, 8]. Any token
            // that is not an integer makes int.Parse throw.
            List<int> alreadyUserIds = new List<int>(Array.ConvertAll<string, int>(execUserIds.Split(','), i => int.Parse(i)));
            foreach(RoomMemberObject member in joinMember.Values)
            {
                if (alreadyUserIds.Contains(member.userId))
                {
                    // The agreeing members' extension day is set to 0, so the next extension needs
                    // fresh agreement.
                    member.SetTimeExtent(0);
                }
            }
        }
        //一度延長したので再度イベント発生
        naviTimeAt60 = false;
        naviTimeAt30 = false;
        naviTimeAt10 = false;

        // extentNumPerDay counts every execution message, while execExtentNumPerDay counts only
        // those that moved the deadline.
        extentNumPerDay++;
        if (!prepareRoom)
        {
            if (enableExtent)
            {

                execExtentNumPerDay++;

                count_time_org.Burst();
                count_time_lerge.Burst();
                // The deadline moves by a fixed 120 seconds. For example, a deadline of 03:00
                // becomes 05:00.
                nextTurnDate = nextTurnDate.AddSeconds(120d);
                AddDevStateLogs("NEXT @ EXTENT " + nextTurnDate.ToString("mm:ss") + "," +
                                    System.DateTime.Parse(TemporaryData.Instance.serverDateTimeString).ToString("mm:ss") +
                                    "," + currentTurnDay);

                // Only the owner posts the extension notice, which says the time was extended by
                // 120 seconds, so it appears once for the room.
                if (photonOwner)
                {
                    sb = new StringBuilder();
                	sb.Append("時間が");
                	sb.Append(120F);
                	sb.Append("秒延長されました");
                	SendCommentGM(GameConst.TALENT_MASTER.NONE, 0, true, 0, sb.ToString(), 0, -1);
                }
            }
            // This re-enables the request handling that checkExtentRequests turned off when the
            // extension was decided. It runs even when the extension itself was not applied.
            enableExtentRequest = true;
        }
    }

    /// <summary>
    /// Marks a user as NG whether they are a player or a watcher. Ids found in neither map are
    /// ignored.
    /// </summary>
    public void photonReceiveEntryNg(int gameUserId, int turnDay)
    {
        if (joinMember.ContainsKey(gameUserId))
        {
            joinMember[gameUserId].SetNG();
        }
        else if (watcherInfos.ContainsKey(gameUserId))
        {
            watcherInfos[gameUserId].SetNG();
        }
    }

    public void photonReceiveRpcRequest(int photonUserId)
    {
        // Replies to the requesting photon user with the current state, day, deadline and
        // applied-extension count. The deadline is formatted as yyyy/MM/dd HH:mm:ss.
        JrPhotonHandler.Instance.CallRPCReturnRPCs(photonUserId,
                                                (int)currentStateGame, currentTurnDay,
                                                nextTurnDate.ToString("yyyy/MM/dd HH:mm:ss"), execExtentNumPerDay);
    }

    public void photonReceiveRpcRequestCurrent(
                                            int photonUserId, 
                                            int gameUserId
                                            )
    {
        // Replies with the current day and state, whether the given game user is a joined member,
        // and the number of comments in orgCommentList.
        JrPhotonHandler.Instance.CallRPCReturnCurrent(photonUserId,
                                                currentTurnDay, (int)currentStateGame, 
                                                joinMember.ContainsKey(gameUserId), orgCommentList.Count);
    }

    public void photonReceiveRpcReturnCurrent(
                                            int receiveGameState, 
                                            int receiveJoinGame, 
                                            int receiveTurnDay,
                                            int receiveCommentCount)
    {
        // Stores the sender's state, join flag, day and comment count in the reserve fields. A
        // join value above 0 means joined.
        reserveStateGame =  (STATE_GAME) receiveGameState;
        reserveJoinGame = receiveJoinGame > 0 ? true : false;
        reserveTurnDay = receiveTurnDay;
        reserveCommentCount = receiveCommentCount;
        // enumWait is cleared last, after all reserve fields are set, so code that waits on it
        // reads complete values.
        enumWait = false;
    }

    public void photonReceiveRpcReturnRequest(
                                            int receiveGameState, 
                                            int receiveTurnDay, 
                                            string receiveTurnDate, 
                                            int receiveExtentNum)
    {
        reserveTurnDay = receiveTurnDay;
        reserveStateGame = (STATE_GAME)receiveGameState;
        reserveTurnDate = receiveTurnDate;
        reserveExtentNum = receiveExtentNum;
        // Same pattern as photonReceiveRpcReturnCurrent. The deadline stays a string in
        // reserveTurnDate until it is used.
        enumWait = false;
    }
    #endregion

    #region PHOTON_FORCECLOSE
    public void photonReceiveForceClose(int closeUserId, string userName, string friendCode)
    {
        // The room is left first for every client, including the user who closed it.
        PhotonManager.LeaveRoom();

        // Only the other members see the room-closed dialog. The user who closed the room just
        // leaves.
        if (closeUserId != UserStatus.Instance.id_user)
        {
            CloseAllDialogs();
            CloseResultDialogs();
            // Closing the dialog exits to the lobby. The block action opens the block dialog for
            // the user who closed the room.
            dialog_roomClosed.closeAction = delegate() { ExitRoom(GameConst.ROOMEXITMODE.TO_LOBBY); };
            dialog_roomClosed.onTapBlockAction = 
            delegate()
            {
                openBlockDialogFromForceClose(closeUserId, userName, friendCode);
            };
            dialog_roomClosed.onTapToiawaseAction = 
            delegate()
            {
                // While the toiawase screen is open the background timeout is raised to 180
                // seconds. The resume action sets it back to 5 seconds when the app resumes.
                PhotonNetwork.BackgroundTimeout = 180F;
                SingletonMonoBehaviour<ResumeChecker>.Instance.resumeAction = delegate()
                {
                    PhotonNetwork.BackgroundTimeout = 5F;
                };
                // The closing user, the room ids and the server time are stored in TemporaryData
                // before OpenToiawase is called with FORCECLOSE.
                TemporaryData.Instance.roomForceCloseUserId = closeUserId;
                TemporaryData.Instance.roomForceCloseUserName = userName;
                TemporaryData.Instance.roomForceCloseRoomIdJoin = TemporaryData.Instance.joinRoomId;
                TemporaryData.Instance.roomForceCloseRoomIdEnter = TemporaryData.Instance.enterRoomId;
                TemporaryData.Instance.roomForceCloseTime = TemporaryData.Instance.serverDateTimeString;
                HttpConnecter.OpenToiawase(HttpConnecter.ToiawaseType.FORCECLOSE);
            };
            // SetInfo runs before OpenDialog, so the dialog shows the closing user when it first
            // opens.
            dialog_roomClosed.SetInfo(closeUserId, userName);
            dialog_roomClosed.OpenDialog();
        }
    }
    #endregion
}
