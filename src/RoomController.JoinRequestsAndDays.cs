/*
 * Handles the room's result-screen buttons, join and leave traffic for players and watchers, and
 * the start of each game day. Photon callbacks for join requests, joins, cancels and watchers
 * update the shared joinMember, watcherInfos, devComUserIds and mJoinRequests collections, then
 * recount currentJoinNum through UpdateJoinPlayerCount and post log events. photonRoomStart gives
 * joinMember entries their roles, sub roles and buddy pairs and sets day 1. photonRoomNextDay then
 * runs execRoomNextDay, which advances currentTurnDay, resets the per-day timers and queues GM
 * messages in reserveGmComment. StartDay waits on enableTurnProgress, and the owner sends the
 * queued messages and beginner guides until the STARTMORNING event comes back. The prepareRoom
 * flag skips animations, the entry and exit log events and several status updates.
 */
using Zensatra;
using Zensatra.Ad;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public partial class RoomController : SceneBehaviour
{
    /// <summary>
    /// 役職カードをタップした際のサブ役職の詳細を表示する
    /// </summary>
    private void ResultTapUserCharaDetailSub(List<int> charaIds, int subCharaId)
    {
        // The tap handler closes this sub-role dialog before it opens the character detail, so the
        // detail view replaces it; the detail is opened with the result-screen origin.
        dialog_room_result_chara_detail_sub.tapAction = (charaId) =>
        {
            dialog_room_result_chara_detail_sub.CloseDialog();
            OpenCharaDetail(charaId, GameConst.CHARADETAIL_FROM.FROM_RESULT);
        };
        // SetInfo runs before OpenDialog so the dialog opens with charaIds and subCharaId already
        // applied.
        dialog_room_result_chara_detail_sub.SetInfo(charaIds, subCharaId);
        dialog_room_result_chara_detail_sub.OpenDialog();
    }


    /// <summary>
    /// [リザルト]次へのアクション
    /// </summary>
    private void ResultProgress()
    {
        // Friend and local games move on to the record dialog; every other game type leaves
        // straight to the lobby.
        if (TemporaryData.Instance.IsFriendGame() || TemporaryData.Instance.IsLocalGame())
        {
            // レコードデーター
            if (!this.dialog_room_resultRecord.setData)
            {
                // Rows are built only while the dialog's setData flag is false; members with
                // userId -1 or listed in devComUserIds get no row.
                foreach (var info in joinMember.Values)
                {
                    if (info.userId == -1)
                    {
                        continue;
                    }
                    if (devComUserIds.Contains(info.userId))
                    {
                        continue;
                    }
                    dialog_room_resultRecord.CreateObject(info.userId);
                }
                // FinalAdjustment runs once, after all the rows of this pass have been created.
                dialog_room_resultRecord.FinalAdjustment();
            }

            // ResultRecordBack undoes this swap by closing the record dialog and reopening the
            // result dialog.
            dialog_room_result.CloseDialog();
            dialog_room_resultRecord.OpenDialog();
        }
        else
        {
            ExitRoom(GameConst.ROOMEXITMODE.TO_LOBBY);
        }
    }

    /// <summary>
    /// [リザルト]保存するアクション
    /// </summary>
    private void ResultSave()
    {
        if (Debug.isDebugBuild && BuildConst.APP_DEBUG)
        {
            SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("未実装");
        }
    }

    /// <summary>
    /// [リザルト]戻るアクション
    /// </summary>
    private void ResultBack()
    {
        // The main banner shows only when the layout has banners and the banner-ad flag is set,
        // the zensatra ad instance is hidden, and device info is placed to match the same
        // showBannerLayout value.
        AdManager.instance.SetVisible(showBannerLayout && TemporaryData.Instance.flagShowBannerAd);
        AdManager.GetInstance("zensatra").SetVisible(false);
        SingletonMonoBehaviour<UIForward>.Instance.SetDeviceInfosPosition(showBannerLayout);
    }

    /// <summary>
    /// [リザルトレコード情報]次へのアクション
    /// </summary>
    private void ResultRecordProgress(GameConst.ROOMEXITMODE exitMode)
    {
        // The exit mode comes from the caller and is passed through unchanged, so the caller
        // decides where the room exit goes.
        ExitRoom(exitMode);
    }

    /// <summary>
    /// [リザルトレコード情報]戻るアクション
    /// </summary>
    private void ResultRecordBack()
    {
        dialog_room_resultRecord.CloseDialog();
        dialog_room_result.OpenDialog();
    }

    private void InvokeRPCFookEventEachUserExecTalent()
    {
        // Sends an each-user hook RPC from ownUserId that carries the EXECTALENT code and the
        // current turn day.
        JrPhotonHandler.Instance.CallRPCFookEventEachUser(ownUserId, (int)VALUE_EACHRECEIVE.EXECTALENT, currentTurnDay);
    }

    public void photonRequestJoinRoom(int userId, string userName, int playerId, int hopeCharaId, int goodCount, string encodeRecordData, bool isDevPlayer, int hopeSubCharaId)
    {
        // Requests are queued with no duplicate check, so a repeated request from the same user
        // adds a second entry, and deleteJoinRequest removes only the first match.
        mJoinRequests.Add(new JoinRequest(userId, userName, playerId, hopeCharaId, goodCount, encodeRecordData, isDevPlayer, hopeSubCharaId));
    }

    public void photonReturnRequestJoinRoom(int userId, int returnCode)
    {
        // The pending request is dropped for any user. Only the local user also leaves the loading
        // state, re-enables common connection and gets an error mapped from returnCode: 400 to
        // OVERPLAYER, 401 to SAMEPLAYER, and any other code to a dialog that exits to the title.
        deleteJoinRequest(userId);
        if (userId == UserStatus.Instance.id_user)
        {
            SingletonMonoBehaviour<Loading>.Instance.Show(false, false, false);
            EndConnect();
            enableConnectCommon = true;
            if (returnCode == 400)
            {
                errorJoinRoom(JOINERROR.OVERPLAYER, userId);
            }
            else if (returnCode == 401)
            {
                errorJoinRoom(JOINERROR.SAMEPLAYER, userId);
            }
            else
            {
                SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("予期せぬエラーが起きました\nタイトルに戻ります", delegate
                {
                    TemporaryData.Instance.RoomForwardDialogExitRoomId = 1;
                    ExitRoom(GameConst.ROOMEXITMODE.TO_TITLE);
                });
            }
        }
    }

    private void deleteJoinRequest(int userId)
    {
        // Linear scan for the first request by this user; requestIndex stays -1 when none matches,
        // and the range check below then makes the call a no-op.
        int requestIndex = -1;
        for (int i = 0; i < mJoinRequests.Count; i++)
        {
            if (mJoinRequests[i].userId == userId)
            {
                requestIndex = i;
                break;
            }
        }
        if (requestIndex >= 0 && requestIndex < mJoinRequests.Count)
        {
            mJoinRequests.RemoveAt(requestIndex);
        }
    }

    private void deleteJoinRequestAll()
    {
        mJoinRequests.Clear();
    }

    public void photonJoinRoom(int userId, string userName, int playerId, int hopeCharaId, int goodCount, string encodeRecordData, bool isDevPlayer, int hopeSubCharaId)
    {
        // The join clears any pending request for this user, and for the local user ends the
        // connecting state, before any of the rejection checks below run.
        deleteJoinRequest(userId);
        if (userId == UserStatus.Instance.id_user)
        {
            SingletonMonoBehaviour<Loading>.Instance.Show(false, false, false);
            EndConnect();
            enableConnectCommon = true;
        }

        // A user who joins as a player stops being a watcher, so their watcher entry is removed
        // first.
        if (watcherInfos.ContainsKey(userId))
        {
            watcherInfos.Remove(userId);
        }

        // A second join for a member already in joinMember is ignored, so CreateMember does not
        // run twice for the same id; the watcher removal above has still happened.
        if (joinMember.ContainsKey(userId))
        {
            return;
        }

        // Only playerIds 1 to 1000 are checked for clashes. A playerId already held by any member
        // rejects the join with SAMEPLAYER, so with members holding players 3 and 5 a join with
        // playerId 5 fails. playerId 1001 and values outside the range skip this check.
        if (0 < playerId && playerId < 1001)
        {
            List<int> playerIds = new List<int>();
            foreach (var member in joinMember.Values)
            {
                if (!playerIds.Contains(member.playerId))
                {
                    playerIds.Add(member.playerId);
                }
            }
            if (playerIds.Contains(playerId))
            {
                errorJoinRoom(JOINERROR.SAMEPLAYER, userId);
                return;
            }
        }
        // currentJoinNum is compared before the new member is created, so with rulePlayerNum 5 and
        // five members counted, the sixth join is rejected with OVERPLAYER.
        if (currentJoinNum >= this.rulePlayerNum)
        {
            errorJoinRoom(JOINERROR.OVERPLAYER, userId);
            return;
        }

        // Dev players are recorded once in devComUserIds, which keeps them out of friend records
        // here and out of result record rows later.
        if (isDevPlayer)
        {
            if (!devComUserIds.Contains(userId))
            {
                devComUserIds.Add(userId);
            }
        }

        // Members appear at once while prepareRoom is set and with a 0.5 second animation
        // otherwise; photonJoinCancelRoom uses the same rule when it destroys members.
        float animationTime = prepareRoom ? 0 : 0.5f;
        CreateMember(userId, userName, playerId, hopeCharaId, hopeSubCharaId, encodeRecordData, animationTime, 0);
        // playerId 1001 is not marked as taken in the player selection dialog.
        if (playerId != 1001)
        {
            dialog_room_player_select.UpdateInfo(playerId, true);
        }

        if (TemporaryData.Instance.IsFriendGame())
        {
            if (userId != -1 && !devComUserIds.Contains(userId))
            {
                Record.Instance.UpsertFriendRecord(userId, userName, encodeRecordData);
            }
        }

        // Local-user setup. Outside prepareRoom it publishes the waiting status, reports goodCount
        // to the room total unless this client owns the room, adds the user to the join sequence
        // and sets the comment group and command area.
        if (userId == UserStatus.Instance.id_user)
        {
            if (!prepareRoom)
            {
                JrPhotonUtility.SetPlayerGameStatusWaitPlayer();
                if (!photonOwner)
                {
                    JrPhotonUtility.UpdateRoomTotalGoodCount(goodCount);
                }
                JrPhotonUtility.AddRoomJoinUserIdSequence(UserStatus.Instance.id_user);
                UpdatePlayerStatus();
                
                CheckGroup();
                // enableCommentGroups is read at index 0 after CheckGroup, so the list must hold
                // at least one entry at this point.
                currentCommentGroupId = enableCommentGroups[0];
                CheckGroupExec(true);
                
                UpdateCommandArea();
                SetGroupEffect();
            }

            // Only during MATCHING is the entered room stored as the joined room and saved as the
            // last room. Turn progress is also unlocked here, which lets a waiting
            // _waitPhotonRoomNextDay or StartDay go on.
            if (currentStateGame == STATE_GAME.MATCHING)
            {
                TemporaryData.Instance.joinRoomId = TemporaryData.Instance.enterRoomId;
                UserStatus.Instance.setLastRoomId(TemporaryData.Instance.enterRoomId);
                UserStatus.Instance.Save();
                enableTurnProgress = true;
            }
        }

        // Stamp targets: playerId 1001 is added by user id and name, and other members are added
        // by playerId unless their userId is -1.
        if (playerId == 1001)
        {
            stampController.AddUser(userId, userName);
        }
        else if (userId != -1)
        {
            stampController.AddPlayer(playerId);
        }

        // The count is recomputed after CreateMember so the new member is included in it.
        UpdateJoinPlayerCount((int)GameConst.COM_TYPE.ENTER, userName);
        // The ENTER event compares the fresh count with rulePlayerNum: with rulePlayerNum 5, a
        // count of 5 passes 1 and a count of 4 passes 0.
        if (!prepareRoom)
        {
            // プレイヤー入室！
            AddCheckEvent((int)LOGCODE.ENTER, 0, userId, 17, rulePlayerNum <= currentJoinNum ? 1 : 0, joinMember[userId].showGameName + "が入室しました", string.Empty);
        }

        // Recent-battle history skips userId -1 and dev players; the last argument is true for any
        // game that is not a world game.
        if (userId != -1 && !isDevPlayer)
        {
            Friend.Instance.AddRecentBattle(userId, userName, !TemporaryData.Instance.IsWorldGame());
            Friend.Instance.SaveRecentBattle();
        }
        // Joins by other users refresh the command area here; the local user gets that refresh
        // only in the setup block above, and only outside prepareRoom.
        if (userId != UserStatus.Instance.id_user)
        {
            UpdateCommandArea();
        }
    }

    private void errorJoinRoom(JOINERROR errorType, int userId)
    {
        // Only a failed join by the local user while requestJoinGame is set shows a message, and
        // the flag is cleared, so the same failure is not reported again; errors for other users
        // are ignored.
        if (userId == UserStatus.Instance.id_user && requestJoinGame)
        {
            requestJoinGame = false;
            StringBuilder ssb = new StringBuilder();
            if (errorType == JOINERROR.SAMEPLAYER)
            {
                ssb.AppendLine("選択したプレイヤーは");
                ssb.Append("他の人が選択済みです");
            }
            else if (errorType == JOINERROR.OVERPLAYER)
            {
                ssb.AppendLine("指定人数に達してしまったため");
                ssb.Append("参加できませんでした");
            }

            // The server-side join cancel runs first. Its first callback unlocks turn progress and
            // shows the message, and after a SAMEPLAYER message the player selection reopens only
            // if the game has not started. The second callback is empty.
            HttpConnecter.ConnectRoomJoinCacnel(TemporaryData.Instance.enterRoomId, true, delegate
            {
                enableTurnProgress = true;
                SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog(ssb.ToString(), delegate
                {
                    if (errorType == JOINERROR.SAMEPLAYER && !flagGameStart)
                    {
                        PlayerSelectOpen();
                    }
                });
            }, delegate
            {
            });
        }
    }

    private void UpdateJoinPlayerCount(int forlogType, string userName)
    {
        // prevJoinNum keeps the old count only for the dev log below.
        int prevJoinNum = currentJoinNum;
        if (!prepareRoom)
        {
            // The count is rebuilt from joinMember by counting members whose userId is above 0 and
            // who are not flagged for deletion. For example, members with ids 10, 11 and -1 plus a
            // deleted 12 give 2. In prepareRoom the old count is kept and only the log is written.
            currentJoinNum = 0;
            foreach (RoomMemberObject value in joinMember.Values)
            {
                if (value.userId > 0 && !value.deleteFlag)
                {
                    currentJoinNum++;
                }
            }
            // The new count is published to the room, and the player and watcher counters refresh
            // from it.
            JrPhotonUtility.SetRoomJoinPlayer(currentJoinNum);
            UpdatePlayerCount();
            UpdateWatcherCount();
        }

        // 開発用ログ
        sb = new StringBuilder();
        // Log format: type=<forlogType>,enter=<name>,num=<new count>,prev=<old
        // count>,prepare=<True or False>.
        sb.Append("type=");
        sb.Append(forlogType);
        sb.Append(",enter=");
        sb.Append(userName);
        sb.Append(",num=");
        sb.Append(currentJoinNum);
        sb.Append(",prev=");
        sb.Append(prevJoinNum);
        sb.Append(",prepare=");
        sb.Append(prepareRoom);
        TemporaryData.Instance.AddDevLogs(TemporaryData.DevLogType.JOINCOUNT, sb.ToString());
    }

    /// <summary>
    /// ［村長のメッセージ］人狼は
    /// </summary>
    private void leaderMasseage01()
    {
        // 【人狼】
        sb = new StringBuilder();
        // Lines are joined with AppendLine and the last one uses Append, so the message ends
        // without a line break; the two leader messages below are built the same way.
        sb.AppendLine("お前さんは、");
        sb.Append("人狼って知っとるかい？");

        SendCommentLeader(sb.ToString(), 3);
    }

    /// <summary>
    /// ［村長のメッセージ］吹雪で遭難した人々
    /// </summary>
    private void leaderMasseage02()
    {
        // 【夜に食べに来る】
        sb = new StringBuilder();
        sb.AppendLine("ワシらみたいに吹雪で");
        sb.AppendLine("遭難した人々に交じって、");
        sb.AppendLine("夜になるとひとりずつ");
        sb.Append("食っちまうって話だ。");

        SendCommentLeader(sb.ToString(), 5);
    }

    /// <summary>
    /// ［村長のメッセージ］信じてもらえない
    /// </summary>
    private void leaderMasseage03()
    {
        // 【ウワサ話】
        sb = new StringBuilder();
        sb.AppendLine("ハッハッハ！");
        sb.AppendLine("ただのウワサ話だよ。");
        sb.Append("人狼なんているわけないさ！");

        SendCommentLeader(sb.ToString(), 7);
    }

    public void photonJoinCancelRoom(int userId, int goodCount)
    {
        // Only a known member is removed. Their playerId, userName and showGameName are read
        // before DestroyMember so that the slot release, the stamp removal, the exit log and the
        // count update below have them.
        if (joinMember.ContainsKey(userId))
        {
            int playerId;
            string userName;
            string showGameName;
            playerId = joinMember[userId].playerId;
            userName = joinMember[userId].userName;
            showGameName = joinMember[userId].showGameName;
            float animationTime = prepareRoom ? 0 : 0.5f;
            DestroyMember(userId, animationTime);
            dialog_room_player_select.UpdateInfo(playerId, false);
            stampController.RemovePlayer(playerId);
            if (!prepareRoom)
            {
                // プレイヤー退室
                AddCheckEvent((int)LOGCODE.EXIT, 0, userId, 0, 0, showGameName + "が退室しました", string.Empty);
            }
            UpdateJoinPlayerCount((int)GameConst.COM_TYPE.EXIT, userName);
        }
        // As in photonJoinRoom, only other users refresh the command area, and this happens even
        // when the user was not in joinMember.
        if (userId != UserStatus.Instance.id_user)
        {
            UpdateCommandArea();
        }
    }

    public void photonJoinWatcher(int userId, string userName)
    {
        // A returning watcher updates the existing entry instead of adding a second one, so
        // watcherInfos holds one entry per userId.
        if (!watcherInfos.ContainsKey(userId))
        {
            watcherInfos.Add(userId, new WatcherInfo(userId, userName));
        }
        else
        {
            watcherInfos[userId].Update(userId, userName);
        }

        UpdateWatcherCount();

        // The watcher entry message is logged only in friend games whose WATCHER_COMMENT rule is
        // 1; the recent-battle entry below is added for every watcher.
        if (TemporaryData.Instance.IsFriendGame() && JrUtility.getRoomRules(ruleList, GameConst.RULEID.WATCHER_COMMENT) == 1)
        {
            // 観戦者（○○）が墓場に入室しました\n墓場では観戦者も会話できます
            sb = new StringBuilder();
            sb.Append("観戦者（");
            sb.Append(userName);
            sb.AppendLine("）が墓場に入室しました");
            sb.Append("墓場では観戦者も会話できます");
            AddCheckEvent((int)LOGCODE.WATCH_START, 0, userId, 0, 0, sb.ToString(), string.Empty);
        }

        Friend.Instance.AddRecentBattle(userId, userName, !TemporaryData.Instance.IsWorldGame());
        Friend.Instance.SaveRecentBattle();
    }

    public void photonJoinCancelWatcher(int userId)
    {
        // userName stays empty for an unknown watcher, so the exit message then shows empty
        // parentheses.
        string userName = string.Empty;
        if (watcherInfos.ContainsKey(userId))
        {
            userName = watcherInfos[userId].userName;
            watcherInfos.Remove(userId);
        }
        UpdateWatcherCount();

        if (TemporaryData.Instance.IsFriendGame() && JrUtility.getRoomRules(ruleList, GameConst.RULEID.WATCHER_COMMENT) == 1)
        {
            // 観戦者（○○）が退室しました
            sb = new StringBuilder();
            sb.Append("観戦者（");
            sb.Append(userName);
            sb.Append("）が退室しました");
            AddCheckEvent((int)LOGCODE.WATCH_END, 0, userId, 0, 0, sb.ToString(), string.Empty);
        }
    }

    public void photonRoomStart(Dictionary<int, int> characterList, Dictionary<int, int> subCharacterList, List<int> buddyInfos, List<int> subBuddyInfos)
    {
        // joinRoomId is set to enterRoomId so that the start log and the code after it use the
        // room that was actually entered.
        if (TemporaryData.Instance.enterRoomId != TemporaryData.Instance.joinRoomId)
        {
            // ここで修正
            TemporaryData.Instance.joinRoomId = TemporaryData.Instance.enterRoomId;
        }

        // A local sb shadows the shared field here; the member and role listing is held as a
        // temporary bug-report log while roles are applied and is cleared right after.
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("roomId=" + TemporaryData.Instance.joinRoomId);
        sb.AppendLine("JOIN =====");
        foreach (var val in joinMember.Values)
        {
            sb.AppendLine(val.userName + " : " + val.userId);
        }
        sb.AppendLine("CHARA =====");
        foreach (int key in characterList.Keys)
        {
            sb.AppendLine(key + " : " + characterList[key]);
        }
        JrBugReporter.Instance.AddTmpLog(sb.ToString());

        // Every key in characterList must exist in joinMember or the indexer throws. Each member
        // gets its role and MemRole(0), and talkative wolves also run CompThemeWord outside
        // prepareRoom.
        foreach (int key2 in characterList.Keys)
        {
            joinMember[key2].SetChara(characterList[key2]);
            joinMember[key2].MemRole(0);

            if (characterList[key2] == (int)GameConst.CHARACTER.TALKATIVE_WOLF)
            {
                if (!prepareRoom)
                {
                    joinMember[key2].CompThemeWord();
                }
            }
        }
        JrBugReporter.Instance.ClearTmpLog();


        foreach (int key3 in subCharacterList.Keys)
        {
            joinMember[key3].SetSubChara(subCharacterList[key3]);
        }

        // buddyInfos is read in triples of charaId, first userId and second userId, and the two
        // users are linked to each other. For example, [4, 10, 11] gives user 10 buddy 11 and user
        // 11 buddy 10, both with chara 4. Integer division ignores a trailing partial triple.
        for (int n = 0; n < buddyInfos.Count / 3; n++)
        {
            int charaId = buddyInfos[n * 3];
            joinMember[buddyInfos[n * 3 + 1]].SetBuddy(buddyInfos[n * 3 + 2], charaId);
            joinMember[buddyInfos[n * 3 + 2]].SetBuddy(buddyInfos[n * 3 + 1], charaId);
        }

        // Sub buddies use the same triple layout with sub chara ids.
        for (int n = 0; n < subBuddyInfos.Count / 3; n++)
        {
            int subCharaId = subBuddyInfos[n * 3];
            joinMember[subBuddyInfos[n * 3 + 1]].SetSubBuddy(subBuddyInfos[n * 3 + 2], subCharaId);
            joinMember[subBuddyInfos[n * 3 + 2]].SetSubBuddy(subBuddyInfos[n * 3 + 1], subCharaId);
        }

        JrPhotonUtility.SetPlayerGameStatusIngame();
        UpdatePlayerStatus();

        // Day 1 starts with every counted member alive; flagGameStart also stops errorJoinRoom
        // from reopening player selection.
        currentAliveNum = currentJoinNum;
        currentTurnDay = 1;
        flagGameStart = true;
        TemporaryData.Instance.flagConnectRecord = true;
        if (!prepareRoom)
        {
            StartCoroutine(_ShowRoleCheck());
        }
    }

    public void photonRoomNextTheme(int targetUserId, int targetTurnDay, string nextTheme)
    {
        // Stores the theme for the given day on the target member, who must already be in
        // joinMember.
        joinMember[targetUserId].SetThemeWord(targetTurnDay, nextTheme);
    }

    public void photonRoomNextTurn(STATE_GAME nextStateGame, string nextStateTime)
    {
        // Logs a NEXTDAY event for the current day, with the next state as a value and the state
        // time string as its text.
        AddCheckEvent((int)LOGCODE.NEXTDAY, currentTurnDay, 0, (int)nextStateGame, 0, nextStateTime, string.Empty);
    }

    public void photonRoomNextDay(int turnDay, string nextDayLimitTime)
    {
        // The day advances at once while preparing, in local games or when turn progress is
        // unlocked; otherwise a coroutine checks each frame until enableTurnProgress becomes true.
        if (prepareRoom || enableTurnProgress || TemporaryData.Instance.IsLocalGame())
        {
            execRoomNextDay(turnDay, nextDayLimitTime);
        }
        else
        {
            StartCoroutine(_waitPhotonRoomNextDay(turnDay, nextDayLimitTime));
        }
    }

    IEnumerator _waitPhotonRoomNextDay(int turnDay, string nextDayLimitTime)
    {
        while (!enableTurnProgress)
        {
            yield return null;
        }

        execRoomNextDay(turnDay, nextDayLimitTime);
    }

    private void execRoomNextDay(int turnDay, string nextDayLimitTime)
    {
        // Per-day timers and extension counters are reset so the new day starts from zero.
        timeProgressVoteEnd = 0;
        timeProgressTalentEnd = 0;
        timeProgressOtherEnd = 0;
        timeProgressNextDay = 0;
        extentNumPerDay = 0;
        execExtentNumPerDay = 0;
        prevSilent15 = false;

        // 初期化
        currentTurnDay = turnDay + 1;
        // The new day is the received turnDay plus one, so turnDay 1 gives day 2, and the vote,
        // talent and other checks all follow that day.
        checkVoteTurnDay = currentTurnDay;
        checkTalentTurnDay = currentTurnDay;
        checkOtherTurnDay = currentTurnDay;
        flgExecComment = false;
        // daySickWolf is kept only if it already equals the new day; any other value is reset to
        // 0.
        if (daySickWolf != currentTurnDay)
        {
            daySickWolf = 0;
        }
        // serverDateTimeString must parse with DateTime.Parse; the log shows the turn deadline and
        // the server time as minutes and seconds.
        AddDevStateLogs("NEXT @ NEXTDAY " + nextTurnDate.ToString("mm:ss") + "," + DateTime.Parse(TemporaryData.Instance.serverDateTimeString).ToString("mm:ss") + "," + currentTurnDay);
        foreach (RoomMemberObject value in joinMember.Values)
        {
            // Every member ends the night, and a living talkative wolf also has the new day's
            // theme queued as a GM comment with THEME priority.
            value.EndNight();

            //お題（話し合いの場合）
            if (value.realCharaId == (int)GameConst.CHARACTER.TALKATIVE_WOLF)
            {
                if (value.deadDay == 0)
                {
                    string theme = value.currentTurnTheme(currentTurnDay);
                    sb = new StringBuilder();
                    sb.AppendLine("【 饒舌な人狼 お題 】");
                    sb.Append("対象：");
                    sb.AppendLine(value.showGameName);
                    sb.AppendLine("話し合い中、少なくとも一回は");
                    sb.Append("「");
                    sb.Append(theme);
                    sb.Append("」という言葉を口にしてください");
                    reserveGmComment.Add(new ReserveGmComment(GameConst.TALENT_MASTER.NONE, value.userId, 0, sb.ToString(), 0, 0, GameConst.PRIOIRY_GMMSG.THEME));
                }
            }
        }

        // The baker message is based on the day that just ended, currentTurnDay - 1.
        GameConst.PANYACOM panyaComment = getPanyaComment((currentTurnDay - 1));
        if (panyaComment == GameConst.PANYACOM.ALIVE)
        {
            // [おいしいパンが届けられました]
            sb = new StringBuilder();
            SetGMMsgDayAndTalent("パン屋");
            sb.Append("おいしいパンが届けられました");
            reserveGmComment.Add(new ReserveGmComment(GameConst.TALENT_MASTER.NONE, null, 0, sb.ToString(), 0, 0, GameConst.PRIOIRY_GMMSG.PANYA));
        }
        else if (panyaComment == GameConst.PANYACOM.DEAD)
        {
            // [パンが届けられなくなったようです]
            sb = new StringBuilder();
            SetGMMsgDayAndTalent("パン屋");
            sb.Append("パンが届けられなくなったようです");
            reserveGmComment.Add(new ReserveGmComment(GameConst.TALENT_MASTER.NONE, null, 0, sb.ToString(), 0, 0, GameConst.PRIOIRY_GMMSG.PANYA));
        }

        // 処理
        photonReceiveNextTurn(ownUserId, currentTurnDay, (int)VALUE_EACHRECEIVE.LOADING, nextDayLimitTime);
    }

    /// <summary>
    /// パン屋のコメントを取得
    /// </summary>
    private GameConst.PANYACOM getPanyaComment(int targetDay)
    {
        GameConst.PANYACOM returnComment = GameConst.PANYACOM.NONE;

        bool panyaAlive = false;
        int panyaDeadDay = 0;
        // If there are several bakers, any living one makes the baker alive, and panyaDeadDay
        // keeps the latest death day.
        foreach (RoomMemberObject value in joinMember.Values)
        {
            if (value.realCharaId == (int)GameConst.CHARACTER.BAKER)
            {
                if (value.deadDay == 0)
                {
                    panyaAlive = true;
                }
                else if (value.deadDay > 0)
                {
                    panyaDeadDay = Math.Max(panyaDeadDay, value.deadDay);
                }
            }
        }

        // Rules in order: if dayDeadElder is above 0 the result is NONE, then ALIVE, then DEAD
        // only when the latest baker death is on targetDay, otherwise NONE. A baker who died on
        // day 2 gives DEAD for targetDay 2 and NONE for targetDay 3, so the DEAD message appears
        // on one day only.
        if (dayDeadElder > 0)
        {
            returnComment = GameConst.PANYACOM.NONE;
        }
        else if (panyaAlive)
        {
            returnComment = GameConst.PANYACOM.ALIVE;
        }
        else if (panyaDeadDay == targetDay)
        {
            returnComment = GameConst.PANYACOM.DEAD;
        }

        return returnComment;
    }

    IEnumerator StartDay(string nextDayLimitTime)
    {
        ShowRoomLoading(true);
        while (!enableTurnProgress)
        {
            yield return null;
        }
        // Turn progress is taken back to false here, so other waiters on enableTurnProgress stay
        // blocked until this setup sets it true again further down.
        enableTurnProgress = false;
        ShowRoomLoading(false);
        currentStateGame = STATE_GAME.DAY;

        // nextDayLimitTime must parse with DateTime.Parse; it becomes the deadline for the day.
        nextTurnDate = DateTime.Parse(nextDayLimitTime);
        UpdatePlayerStatus();

        updateCommentEnable = false;
        CheckGroup();
        // If the current comment group is no longer enabled, its id is kept in prevCommentGroup
        // and the first enabled group is loaded before the morning continues.
        if (!enableCommentGroups.Contains(currentCommentGroupId))
        {
            prevCommentGroup = currentCommentGroupId;
            currentCommentGroupId = enableCommentGroups[0];
            yield return StartCoroutine(_LoadGroup());
        }
        ShowRoomLoading(true);

        // 朝開始
        AddCheckEvent((int)LOGCODE.STARTMORNING, currentTurnDay, 0, 0, 0, string.Empty, string.Empty);
        // The loop runs once per frame until IsReceiveCheckEvent reports STARTMORNING for this
        // day. The owner sends the date, the queued GM comments, the day guides and the event
        // inside it; other clients only wait.
        while (!IsReceiveCheckEvent((int)LOGCODE.STARTMORNING, currentTurnDay))
        {
            if (photonOwner)
            {
                SendCommentDate(currentTurnDay);
                // Comments are sorted by ascending priority value, so priority 1 is sent before
                // priority 3.
                reserveGmComment.Sort((c1, c2) => { return c1.priority - c2.priority; });
                // 予約された死亡通知等はここで送る
                for (int i = 0; i < reserveGmComment.Count; i++)
                {
                    // SHOW_IN_PREPARE is ORed into each reserved comment's flags before it is
                    // sent.
                    int ex = reserveGmComment[i].exParam | (int)GameConst.COMMENT_FLAG.SHOW_IN_PREPARE;
                    SendCommentGM(reserveGmComment[i].targetTalentId, reserveGmComment[i].targetUserIds, false, reserveGmComment[i].photonTarget, reserveGmComment[i].message, ex, -1, 0);
                }
                GMCommentFirstDay01();
                GMAdviceFirstDay();
                GMAdviceSecondDay();
                GMAdviceThirdDay();
                photonSendEvent((int)LOGCODE.STARTMORNING, currentTurnDay);
            }


            yield return null;
        }
        ShowRoomLoading(false);
        // The reserved queue is emptied only after the morning event is received, so the messages
        // queued by execRoomNextDay belong to this day alone.
        reserveGmComment.Clear();

        timeProgressNextDay = 0;
        yield return StartCoroutine(_StartMorning());

        if (this.filterSelecting)
        {
            yield return StartCoroutine(FilterCancel(currentCommentGroupId));
        }

        yield return CommentViewFrameIn(0.55f, 0f);
        updateCommentEnable = true;
        // Unlocking turn progress here releases any coroutine that is waiting on
        // enableTurnProgress.
        enableTurnProgress = true;

        count_time_org.SetActive(true);
        UpdateMemberMark(ownUserId, currentTurnDay);
        CheckGroupExec(true);
        UpdateCommandArea();
        UpdatePlayerCount();

        execTimerTrigger = true;
        EnableTouch(true);

        // DevCommnetCom is invoked by name one second later.
        base.Invoke("DevCommnetCom", 1f);
    }

    IEnumerator _StartMorning()
    {
        // The background changes to day over one second, players are repositioned only when
        // resetPlayerSequence is set, and then talking starts.
        yield return StartCoroutine(ChangeBgDate(RoomBg.STATE_BG.DAY, 1f));
        if (resetPlayerSequence)
        {
            // プレイヤーを再配置
            yield return StartCoroutine(ChangeMemberPosition(true, false));
            resetPlayerSequence = false;
        }
        yield return StartCoroutine(_StartTalking());
    }

    private void GMCommentFirstDay01()
    {
        // [チョイスはじまりメッセージ＿エクストラあり]
        if (photonOwner && currentTurnDay == 2 && JrUtility.getRoomRules(ruleList, GameConst.RULEID.DIFFICULTY) == 0)
        {
            // Sent by the owner on day 2 when the DIFFICULTY rule is 0. The text uses the names of
            // master characters 1 and 2 from MasterCharacter rather than fixed words.
            sb = new StringBuilder();
            sb.Append("このままでは");
            sb.Append(MasterCharacter.Instance.GetData(1).charaName);
            sb.Append("全員が");
            sb.Append(MasterCharacter.Instance.GetData(2).charaName);
            sb.AppendLine("によって殺されてしまいます。");
            sb.AppendLine();
            sb.AppendLine("この屋敷に避難した人たち全員で");
            sb.AppendLine("話し合い、一番怪しい人物を投票に");
            sb.AppendLine("よって決めて処刑しましょう。");
            sb.AppendLine();

            sb.Append("逆に");
            sb.Append(MasterCharacter.Instance.GetData(1).charaName);
            sb.Append("にまぎれている");
            sb.Append(MasterCharacter.Instance.GetData(2).charaName);
            sb.AppendLine("の");
            sb.AppendLine("プレイヤーは処刑されないように");
            sb.AppendLine("振舞い、夜の行動に備えましょう。");
            sb.AppendLine();

            sb.AppendLine("また、特別な役職の方々は、右下の");
            sb.AppendLine("「本当の姿」から能力と勝利条件を");
            sb.AppendLine("十分に把握し、自分の陣営の勝利の");
            sb.Append("ために知恵を振りしぼりましょう！");
            SendCommentGM(GameConst.TALENT_MASTER.NONE, null, true, 0, sb.ToString(), 0, -1, (int)GameConst.COM_GROUP.TALK);
        }
    }

    private void GMAdviceFirstDay()
    {
        // [人狼ガイド（話し合い開始時）]
        if (photonOwner && currentTurnDay == 2 && JrUtility.getRoomRules(ruleList, GameConst.RULEID.DIFFICULTY) == 0)
        {
            // Row ids: the member message takes targetRowId and the watcher message takes the next
            // id.
            int targetRowId = commentRowIdList[-2] + 1;
            // 初心者向けアドバイス
            // 0:誰にする？と聞いてみよう
            // 1:相手の言った言葉を反復しよう
            // 2:キャラになりきって話そう
            // 3:スタンプを使ってみよう（スタンプを使う場合は、タイミングをうまく考えないと逆に疑わられることもありますので気をつけてくださいね）
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("初心者のあなたに話し合いのコツをお教えしますね！");
            sb.AppendLine();
            sb.AppendLine("１.「誰にする？」と聞いてみよう");
            sb.AppendLine("２.相手の言った言葉を反復しよう");
            sb.AppendLine("３.キャラになりきって話そう");
            sb.AppendLine("４.スタンプを使ってみよう（逆に疑われることもあるので注意）");
            sb.AppendLine();
            sb.AppendLine("会話に参加せずに話を聞いているだけだと逆に怪しまれます。");
            sb.AppendLine("まずは話を合わせながら会話してみましょう！");
            sb.AppendLine();
            sb.Append("※会話しないと「突然死」してしまいます。");

            // [生存進行完了後メッセージ]
            StringBuilder wssb = new StringBuilder();
            wssb.AppendLine("いよいよ本格的な話し合いがはじまります。");
            wssb.AppendLine();
            wssb.AppendLine("観戦者が複数いる場合は観戦者同士で会話することができます。");
            wssb.AppendLine("また、死亡したプレイヤーとも会話することができます。");
            wssb.AppendLine("是非、話しかけてみましょう。");
            wssb.Append("※全国対戦では会話することは出来ません。");

            // Every joined member, living or dead, gets the first message; watchers get theirs
            // only when there are any.
            List<int> living = new List<int>(joinMember.Keys);
            List<int> watchers = new List<int>(watcherInfos.Keys);

            SendCommentGM(GameConst.TALENT_MASTER.NONE, living.ToArray(), true, 0, sb.ToString(), (int)GameConst.COMMENT_FLAG.INTERRUPTION, targetRowId, (int)GameConst.COM_GROUP.PUBLIC);
            if (watchers.Count > 0)
            {
                SendCommentGM(GameConst.TALENT_MASTER.NONE, watchers.ToArray(), true, 0, wssb.ToString(), (int)GameConst.COMMENT_FLAG.INTERRUPTION, targetRowId + 1, (int)GameConst.COM_GROUP.PUBLIC);
            }
        }
    }

    private void GMAdviceSecondDay()
    {
        // [人狼ガイド2（次の日メッセージ）]
        if (photonOwner && currentTurnDay == 3 && JrUtility.getRoomRules(ruleList, GameConst.RULEID.DIFFICULTY) == 0)
        {
            // Same row scheme as the day 2 guide, with up to three rows: living, dead and
            // watchers.
            int targetRowId = commentRowIdList[-2] + 1;

            // 生存
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("おめでとうございます。");
            sb.AppendLine("何とか疑われずに生き残ったようですね！");
            sb.AppendLine();
            sb.AppendLine("わからない言葉があれば、画面下の「メニュー」の中にある「用語ガイド」で確認しましょう。");
            sb.AppendLine();
            sb.Append("また屋敷のルールや役職を確認したい場合は、画面下の「ルール」で確認することができます。");

            // 死亡
            StringBuilder dsb = new StringBuilder();
            dsb.AppendLine("残念！生き残ることが出来なかったようですね。");
            dsb.AppendLine();
            dsb.AppendLine("死亡したプレイヤー同士は会話することができます。是非、話しかけてみましょう。");
            dsb.AppendLine("※死亡したプレイヤーと生存中のプレイヤーとは会話できません");
            dsb.AppendLine();
            dsb.AppendLine("また、わからない言葉があれば、画面下の「メニュー」の中にある「用語ガイド」で確認しましょう。");
            dsb.AppendLine();
            dsb.Append("また屋敷のルールや役職を確認したい場合は、画面下の「ルール」で確認することができます。");

            StringBuilder wssb = new StringBuilder();
            wssb.AppendLine("わからない言葉があれば、画面下の「メニュー」の中にある「用語ガイド」で確認しましょう。");
            wssb.AppendLine();
            wssb.Append("また屋敷のルールや役職を確認したい場合は、画面下の「ルール」で確認することができます。");

            List<int> living = new List<int>();
            List<int> dead = new List<int>();
            List<int> watchers = new List<int>(watcherInfos.Keys);
            // Members are split by deadDay: 0 is living, the day just ended (currentTurnDay - 1)
            // is newly dead, and any earlier death is added to the watchers. On day 3, deadDay 2
            // counts as dead and deadDay 1 as a watcher.
            foreach (RoomMemberObject org in joinMember.Values)
            {
                if (org.deadDay == 0)
                {
                    living.Add(org.userId);
                }
                else if (org.deadDay == (currentTurnDay - 1))
                {
                    dead.Add(org.userId);
                }
                else
                {
                    watchers.Add(org.userId);
                }
            }

            // The living group gets its message even when empty; the dead and watcher messages go
            // out only when those lists have entries, at rows targetRowId + 1 and + 2.
            SendCommentGM(GameConst.TALENT_MASTER.NONE, living.ToArray(), true, 0, sb.ToString(), (int)GameConst.COMMENT_FLAG.INTERRUPTION, targetRowId, (int)GameConst.COM_GROUP.TALK);
            // 対象がいるなら表示
            if (dead.Count > 0)
            {
                SendCommentGM(GameConst.TALENT_MASTER.NONE, dead.ToArray(), true, 0, dsb.ToString(), (int)GameConst.COMMENT_FLAG.INTERRUPTION, targetRowId + 1, (int)GameConst.COM_GROUP.TALK);
            }
            if (watchers.Count > 0)
            {
                SendCommentGM(GameConst.TALENT_MASTER.NONE, watchers.ToArray(), true, 0, wssb.ToString(), (int)GameConst.COMMENT_FLAG.INTERRUPTION, targetRowId + 2, (int)GameConst.COM_GROUP.TALK);
            }
        }
    }
}
