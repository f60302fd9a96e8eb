/*
 * Drives the room scene in two ways. ExecUpdate is a coroutine that loops once per frame and polls
 * flags and timestamps set elsewhere. It handles owner changes and owner departure during
 * matching, the silence warning, comment and stamp button states, and five-second retries of vote,
 * talent, other-speech and next-day progress. When this client is the Photon owner, it also
 * accepts queued join requests and forced events. It then dispatches queued next-turn commands to
 * phase coroutines and throttles comment and glossary work. The local-mode path is a chain: when a
 * narration closes, NaviProgress branches on its state and starts a coroutine or selection round,
 * which later calls gmNarration.StartNavi with the next state. Both paths share currentStateGame,
 * currentTurnDay, joinMember and currentLocalSelectMode.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using DG.Tweening;
using UnityEngine.SceneManagement;
using UnityEngine.Advertisements;
using System.Linq;

/// <summary>
/// ルームシーンのコントローラー.
/// </summary>
public partial class RoomController : SceneBehaviour
{
    //処理時間制限付きの待機.
    private IEnumerator CheckTimeout(float limitTime)
    {
        // Waits until Time.time has moved more than limitTime seconds past the start. Nothing
        // inside the loop ends the wait early, so the only way to avoid the dialog is to stop the
        // coroutine or to clear showTimeout first.
        var startTime = Time.time;
        while (true)
        {
            if (Time.time - startTime > limitTime)
            {
                break;
            }
            yield return null;
        }

        // showTimeout is read only after the wait has finished, so clearing it at any point during
        // the wait is enough to suppress the dialog and the return to the title.
        if (showTimeout)
        {
            SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("読込中に問題が発生しました\nタイトルに戻ります", () =>
            {
                SingletonMonoBehaviour<Loading>.Instance.Show(false, false, true);
                ExitRoom(GameConst.ROOMEXITMODE.TO_TITLE);
            });
        }
    }


    /// <summary>
    /// Showing only stores a timestamp. ExecUpdate turns the indicator on once that timestamp is
    /// more than 0.5 s old, so loads shorter than that never show it. Hiding sets the timestamp to
    /// zero, which also cancels a display that is still pending, and it clears the system warning.
    /// </summary>
    private void ShowRoomLoading(bool show)
    {
        if (show)
        {
            _timeShowRoomLoading = Time.time;
        }
        else
        {
            _timeShowRoomLoading = 0;
            SetWarning_System(GameConst.WARNING_SYSTEM.NONE);
            room_loading.SetActive(false);
        }
    }

    /// <summary>
    /// 進行つかさどるコルーチン.
    /// </summary>
    private IEnumerator ExecUpdate()
    {
        // Runs for the lifetime of the scene, one pass per frame through the yield at the bottom.
        // The only exit is the break taken when the room owner disappears during matching, after
        // which none of these per-frame checks run again on this client.
        while (true)
        {
            // The flag is consumed the first time it is seen. During matching, the command area is
            // refreshed, and a client that has just become the owner starts the game at once if
            // the room already holds at least rulePlayerNum members.
            if (flagChangePhotonOwner)
            {
                flagChangePhotonOwner = false;
                if (currentStateGame == STATE_GAME.MATCHING)
                {
                    //コマンド更新と開始判定.
                    UpdateCommandArea();
                    if (photonOwner && rulePlayerNum <= currentJoinNum)
                    {
                        StartGame();
                    }
                }
            }

            //コメント入力欄の退避を解除.
            if (flagEndAdjustComment)
            {
                flagEndAdjustComment = false;
                // The offset is reset only when commentInput is still set, so repeated end signals
                // leave the input field's position untouched.
                if (commentInput)
                {
                    commentInputOffset.transform.localPosition = Vector3.zero;
                    commentInput = false;
                }
            }

            // Example: ShowRoomLoading(true) at t=10.0 does nothing at t=10.3. The first frame
            // after t=10.5 shows room_loading with the WAIT_CPU warning and zeroes the timestamp,
            // so this fires only once per request.
            if (_timeShowRoomLoading > 0 && Time.time - _timeShowRoomLoading > 0.5f)
            {
                _timeShowRoomLoading = 0;
                room_loading.SetActive(true);
                SetWarning_System(GameConst.WARNING_SYSTEM.WAIT_CPU);
            }

            //参加ユーザーの判定.
            if (currentStateGame == STATE_GAME.MATCHING)
            {
                // A null sequence skips the owner check for this frame. The array is copied into a
                // list that the dialog callback captures, so that callback tests membership
                // against this snapshot rather than the live room.
                var mUserIdSequence = JrPhotonUtility.GetRoomJoinUserIdSequence();
                if (mUserIdSequence != null)
                {
                    List<int> userIdSequenceList = new List<int>(mUserIdSequence);

                    //オーナーがルームに存在しない場合は、解散.
                    if (ownerUserId != ownUserId && !userIdSequenceList.Contains(ownerUserId))
                    {
                        CloseAllDialogs();
                        SingletonMonoBehaviour<Loading>.Instance.Show(true, true);
                        PhotonManager.LeaveRoom(() =>
                        {
                            SingletonMonoBehaviour<Loading>.Instance.Show(false, false);
                            SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("屋敷が閉鎖されました\n退出します", () =>
                            {
                                //自分が参加者なら.
                                if (userIdSequenceList.Contains(ownUserId))
                                {
                                    //参加取消.
                                    StartCoroutine(_JoinCancelGame());
                                }
                                else
                                {
                                    ExitRoom(GameConst.ROOMEXITMODE.TO_LOBBY);
                                }
                            });
                        });
                        // Ends ExecUpdate entirely, because the rest of this client's flow is
                        // handled by the leave callbacks.
                        break;
                    }
                }
            }
            //15分尺算チェック.
            if (currentStateGame == STATE_GAME.DAY && enableTurnProgress)
            {
                // prevSilent15 holds the warning state that was last shown, not the last raw
                // isSilent15 value. A spectator without comment rights never gets the warning.
                // Example: isSilent15 true, joinGame false, enableComment false gives setMessage
                // false; prevSilent15 stays false, so nothing is sent on later frames either.
                if (prevSilent15 != isSilent15)
                {
                    bool setMessage = isSilent15;
                    if (isSilent15 && !joinGame)
                    {
                        setMessage &= enableComment;
                    }
                    if (prevSilent15 != setMessage)
                    {
                        if (setMessage)
                        {
                            SetWarning_System(GameConst.WARNING_SYSTEM.SILENT);
                        }
                        else
                        {
                            SetWarning_System(GameConst.WARNING_SYSTEM.NONE);
                        }
                        prevSilent15 = setMessage;
                    }
                }
            }

            //コメントUIの活性判定.
            bool commentActive = enableComment && updateCommentEnable &&
                EnableCommentFunctionByDaytime() && currentStateGame != STATE_GAME.LOG &&
                !(isSilent15 && currentCommentGroupId == GameConst.COM_GROUP.VILLAGE);
            //狼の夜チャットON.
            commentActive |= currentCommentGroupId == GameConst.COM_GROUP.WOLF && currentStateGame == STATE_GAME.NIGHT && isAlive;

            // commentActive, computed just above, needs comments enabled, a state that allows
            // talking, and a non-silenced village group. It is forced on for a living player
            // viewing the wolf group at night. Stamps and CO use the same rate limiter, each with
            // its own list of timestamps.
            bool enableStamp = CheckEnableStamp(stampTimes);

            bool enableCO = CheckEnableStamp(coTimes);


            // The comment-group, stamp, speech-bubble and CO buttons are all hidden together
            // whenever commentActive is false. When commentActive is true, the stamp and CO
            // buttons are shown but may still be unusable because of their own conditions.
            btn_change_comment.gameObject.SetActive(commentActive);

            btn_openStamp.gameObject.SetActive(commentActive);
            btn_openStamp.GetComponent<NGUIButton>().SetActive(enableStamp, true);

            btn_openFukidashi.gameObject.SetActive(commentActive);
            btn_openCO.gameObject.SetActive(commentActive);
            // CO is usable only by a living participant, from day 2 onward, in the DAY state, on
            // the village group, and when the CO rate limit allows it.
            btn_openCO.GetComponent<NGUIButton>().SetActive(
                joinGame && isAlive &&
                currentTurnDay > 1 &&
                currentStateGame == STATE_GAME.DAY &&
                currentCommentGroupId == GameConst.COM_GROUP.VILLAGE &&
                enableCO, true);

            // enableCommentScroll follows the touch state set in EnableTouch, so the comment view
            // only advances its frame while touch is enabled.
            if (enableCommentScroll)
            {
                commentView.FrameUpdate();
            }


            //ページの強制再移動.
            if (commentView.onStay)
            {
                commentView.onStay = false;
            }

            // Timer and NG-word updates run every frame whatever the game state, ahead of the
            // per-state progress checks below.
            UpdateTimer();
            UpdateNgword();

            //追加延滞時間の受付.
            checkExtentRequests();


            //投票進行.
            if (currentStateGame == STATE_GAME.EVENING)
            {
                //投票の進行.
                if (timeProgressVoteEnd > 0 && Time.time - timeProgressVoteEnd > 5.0f)
                {
                    // A vote end check that has been pending for more than 5 s is retried with the
                    // stored force flag. The retry repeats every frame for as long as
                    // timeProgressVoteEnd stays above zero.
                    checkEndVote(flagProgressVoteEndForce, 2);
                }
            }
            if (currentStateGame == STATE_GAME.NIGHT)
            {
                //スキルの進行.
                if (timeProgressTalentEnd > 0 && Time.time - timeProgressTalentEnd > 5.0f)
                {
                    // Same 5 s retry pattern as the vote check, applied to the night talent phase.
                    checkEndTalent(flagProgressTalentEndForce, 2);
                }
            }
            if (currentStateGame == STATE_GAME.EVENING_OTHER ||
                currentStateGame == STATE_GAME.NIGHT_OTHER)
            {
                //発言終了の進行.
                if (timeProgressOtherEnd > 0 && Time.time - timeProgressOtherEnd > 5.0f)
                {
                    // Both the evening and night "other" phases share one timestamp and one force
                    // flag.
                    checkEndOther(flagProgressOtherEndForce);
                }
            }
            //日の始まりの進行.
            if (currentStateGame != STATE_GAME.END)
            {
                if (timeProgressNextDay > 0 && Time.time - timeProgressNextDay > 5.0f)
                {
                    // The next-day wait is retried in every state except END, so it can resume
                    // after any phase.
                    progressWaitNextDay();
                }
            }



            //ルーム人数に空きがある場合は参加.
            //オーナーのみ.
            if (photonOwner)
            {
                // Only the owner accepts joins, and only during matching. Requests are processed
                // from a copy, and at the end exactly those copied entries are removed, so entries
                // added to mJoinRequests in the meantime survive to the next frame.
                if (mJoinRequests.Count > 0 && (currentStateGame == STATE_GAME.MATCHING))
                {
                    //コピーして開始.
                    List<JoinRequest> copyRequests = new List<JoinRequest>(mJoinRequests);
                    List<int> logList = new List<int>();
                    // Collects the playerIds in the range 1 to 1000 that are already in the room.
                    // Ids outside that range are never checked for duplicates.
                    foreach (var pItem in joinMember.Values)
                    {
                        if (pItem.playerId > 0 && pItem.playerId < 1001)
                        {
                            logList.Add(pItem.playerId);
                        }
                    }
                    for (int i = 0; i < copyRequests.Count; ++i)
                    {
                        JoinRequest pData = copyRequests[i];
                        // Room capacity is re-checked for each request rather than once for the
                        // whole batch.
                        bool enable = currentJoinNum < rulePlayerNum;
                        if (enable)
                        {
                            // A duplicate playerId is refused with 401. An accepted id is added to
                            // the list so a second request in the same batch is also refused.
                            // Example: members with playerIds 5 and 2000 give the list {5}. A
                            // request for 5 is refused, while a request for 2000 is passed
                            // through, because the range check skips it.
                            if (pData.playerId > 0 && pData.playerId < 1001 &&
                                logList.Contains(pData.playerId))
                            {
                                JrPhotonHandler.Instance.CallRPCReturnRequestJoinRoom(pData.userId, 401);
                            }
                            else
                            {
                                logList.Add(pData.playerId);
                                JrPhotonHandler.Instance.CallRPCJoinRoom(pData.userId, pData.userName, pData.playerId, pData.hopeCharaId, pData.hopeSubCharaId, pData.goodCount, pData.encodeRecordData, pData.isDevPlayer);
                            }
                        }
                        else
                        {
                            // A full room refuses every remaining request in the batch with 400.
                            JrPhotonHandler.Instance.CallRPCReturnRequestJoinRoom(pData.userId, 400);
                        }
                    }
                    //要求の消去.
                    foreach (var pData in copyRequests)
                    {
                        mJoinRequests.Remove(pData);
                    }
                }
            }

            if (photonOwner)
            {
                // Owner-only forced events are handled here. At most one unreceived event with a
                // recognised id is handled per frame. Each branch posts the event text as a GM
                // comment, runs any side effect, and calls photonSendEvent with the event id.
                List<int> logList = new List<int>();
                //強制メッセージ処理.
                for (int i = 0; i < checkEvents.Count; ++i)
                {
                    if (checkEvents[i].received == false)
                    {
                        //１イベント制限.
                        bool eventFlag = true;

                        //12 オーナー終了メッセージ表示
                        if (checkEvents[i].eventId == 12)
                        {
                            SendCommentGM(GameConst.TALENT_MASTER.NONE, 0, true, 0, checkEvents[i].eventString, checkEvents[i].eventParam1);
                            // An eventKeyUserId of -1 adds the three leader messages after the
                            // comment. A positive eventParam2 also starts the game.
                            if (checkEvents[i].eventKeyUserId == -1)
                            {
                                leaderMasseage01();
                                leaderMasseage02();
                                leaderMasseage03();
                            }

                            //開始.
                            if (checkEvents[i].eventParam2 > 0)
                            {
                                StartGame();
                            }

                            photonSendEvent(12, 0);
                        }
                        //13 ターン通算進行確認
                        else if (checkEvents[i].eventId == 13)
                        {
                            SendCommentGM(GameConst.TALENT_MASTER.NONE, 0, true, 0, checkEvents[i].eventString);
                            photonSendEvent(13, 0);
                        }
                        //14 システム進行停止メッセージ
                        else if (checkEvents[i].eventId == 14)
                        {
                            SendCommentGM(GameConst.TALENT_MASTER.NONE, 0, true, 0, checkEvents[i].eventString);
                            photonSendEvent(14, 0);
                        }
                        //18 システムメッセージ
                        else if (checkEvents[i].eventId == 18)
                        {
                            SendCommentGM(GameConst.TALENT_MASTER.NONE, 0, true, 0, checkEvents[i].eventString);
                            photonSendEvent(18, 0);
                        }
                        //21 オーナー通算更新
                        else if (checkEvents[i].eventId == 21)
                        {
                            SendCommentGM(GameConst.TALENT_MASTER.NONE, 0, true, 0, checkEvents[i].eventString, checkEvents[i].eventParam2);
                            // A positive eventParam1 asks for a time shortcut for the current day,
                            // and eventParam2 goes into the comment instead.
                            if (checkEvents[i].eventParam1 > 0)
                            {
                                JrPhotonHandler.Instance.CallRPCExecTimeShortcut(ownUserId, currentTurnDay);
                            }
                            photonSendEvent(21, 0);
                        }
                        //22 オーナー延滞更新
                        else if (checkEvents[i].eventId == 22)
                        {
                            SendCommentGM(GameConst.TALENT_MASTER.NONE, 0, true, 0, checkEvents[i].eventString, checkEvents[i].eventParam2);
                            // Same shape as event 21, but it requests a time extension and passes
                            // eventString2 along.
                            if (checkEvents[i].eventParam1 > 0)
                            {
                                JrPhotonHandler.Instance.CallRPCExecTimeExtent(ownUserId, currentTurnDay, checkEvents[i].eventString2);
                            }

                            photonSendEvent(22, 0);
                        }
                        //19 次フェーズ遷移要求
                        else if (checkEvents[i].eventId == 19)
                        {
                            // eventParam1 carries the target STATE_GAME and eventString the target
                            // time; both are forwarded with the event's turn day. The development
                            // log line records the current state, target state, target time
                            // (mm:ss, left blank when eventString is empty), server time and owner
                            // flag.
                            JrPhotonHandler.Instance.CallRPCNextTurn(ownUserId, checkEvents[i].eventTurnDay, checkEvents[i].eventParam1, checkEvents[i].eventString);


                            sb = new System.Text.StringBuilder();

                            // 呼 現在の state,登録した nextState,登録した nextTurnDate,サーバー時刻,owner
                            sb.Append("呼 ");
                            sb.Append(currentStateGame);
                            sb.Append(",");
                            sb.Append((STATE_GAME)checkEvents[i].eventParam1);
                            sb.Append(",");
                            if (checkEvents[i].eventString != null && checkEvents[i].eventString.Length > 0)
                            {
                                sb.Append(DateTime.Parse(checkEvents[i].eventString).ToString("mm:ss"));
                            }
                            sb.Append(",");
                            sb.Append(DateTime.Parse(TemporaryData.Instance.serverDateTimeString).ToString("mm:ss"));
                            sb.Append(",");
                            sb.Append(photonOwner);
                            AddDevStateLogs(sb.ToString());




                            photonSendEvent(19, checkEvents[i].eventTurnDay);
                        }
                        else
                        {
                            // Unrecognised ids do not count toward the one-per-frame limit, so the
                            // scan moves on to the next event.
                            eventFlag = false;
                        }

                        if (eventFlag)
                        {
                            break;
                        }
                    }
                }

                if (logList.Count > 0)
                {
                    for (int i = 0; i < logList.Count; ++i)
                    {
                        checkEvents[i].received = true;
                    }
                }
            }


            //強制進行.
            if (TemporaryData.Instance.IsNetworkGame() && enableNextTurn && reserveNextTurnList.Count > 0)
            {
                //進行.
                reserveCommandNextTurn = reserveNextTurnList[0];
                // Commands are taken first in, first out, at most one per frame, and only while
                // enableNextTurn is set. A command that fails Enable for the current day and state
                // is dropped, yet it is still appended to devExecCommandNextTurn.
                reserveNextTurnList.RemoveAt(0);
                reserveCommandNextTurn.SetLog(currentTurnDay, currentStateGame);
                if (reserveCommandNextTurn.Enable(currentTurnDay, currentStateGame))
                {
                    // Blocks any further queued commands until enableNextTurn is set again, so
                    // only one phase transition is started at a time.
                    enableNextTurn = false;


                    sb = new System.Text.StringBuilder();
                    sb.Append("進行 ");
                    sb.Append(currentStateGame);
                    sb.Append(",");
                    sb.Append(reserveCommandNextTurn.nextState);
                    sb.Append(",");
                    if (reserveCommandNextTurn.nextTurnDate != null && reserveCommandNextTurn.nextTurnDate.Length > 0)
                    {
                        // The progress log uses HHmmss times, unlike the mm:ss used in the event
                        // 19 log above. An empty nextTurnDate leaves its field blank.
                        sb.Append(DateTime.Parse(reserveCommandNextTurn.nextTurnDate).ToString("HHmmss"));
                    }
                    sb.Append(",");
                    sb.Append(DateTime.Parse(TemporaryData.Instance.serverDateTimeString).ToString("HHmmss"));
                    sb.Append(",");
                    sb.Append(photonOwner);
                    AddDevStateLogs(sb.ToString());


                    // Maps the target state to the coroutine that plays that phase. EVENING_OTHER
                    // and NIGHT_OTHER share _ToOther, and the two VIEW states share _ShowOther. A
                    // target not listed here starts nothing, yet enableNextTurn stays false.
                    switch (reserveCommandNextTurn.nextState)
                    {
                        case STATE_GAME.PROLOG:
                            StartCoroutine(_ShowProlog());
                            break;
                        case STATE_GAME.EVENING:
                            StartCoroutine(_ToVote(reserveCommandNextTurn.nextTurnDate));

                            break;
                        case STATE_GAME.EXECUTE:
                            StartCoroutine(_ShowExecute());
                            break;
                        case STATE_GAME.EVENING_OTHER:
                            StartCoroutine(_ToOther(reserveCommandNextTurn.nextTurnDate));
                            break;
                        case STATE_GAME.EVENING_OTHER_VIEW:
                            StartCoroutine(_ShowOther());
                            break;
                        case STATE_GAME.NIGHT:
                            StartCoroutine(_ToTalent(reserveCommandNextTurn.nextTurnDate));
                            break;
                        case STATE_GAME.TALENT:
                            StartCoroutine(_ShowNightAction());
                            break;
                        case STATE_GAME.NIGHT_OTHER:
                            StartCoroutine(_ToOther(reserveCommandNextTurn.nextTurnDate));
                            break;
                        case STATE_GAME.NIGHT_OTHER_VIEW:
                            StartCoroutine(_ShowOther());
                            break;
                        case STATE_GAME.WAIT_DAY:
                            {
                                StartCoroutine(StartDay(reserveCommandNextTurn.nextTurnDate));
                            }
                            break;
                    }
                }
                devExecCommandNextTurn.Add(reserveCommandNextTurn);
            }

            //コメントの順次生成.
            if (isCommentIn && !isCommentMoving && reserveCommentList.Count > 0 && !isLoadingGroup &&
                (Time.time - lastCreateReserveCommentTime > 0.05f))
            {
                // Runs at most every 0.05 s while comments are flowing in and no group is loading.
                // It creates at most one comment per pass: the first entry that
                // _CreateRoomCommentObject_CheckDelay accepts is removed, and the loop stops
                // there.
                for (int i = 0; i < reserveCommentList.Count; ++i)
                {
                    if (_CreateRoomCommentObject_CheckDelay(reserveCommentList[i]))
                    {
                        reserveCommentList.RemoveAt(i);
                        break;
                    }
                }
                // The throttle time is updated even when no entry was accepted, so a blocked queue
                // is retried no more often than every 0.05 s.
                lastCreateReserveCommentTime = Time.time;
            }


            //チェックテキスト.
            if (reserveCheckTexts.Count > 0)
            {
                // One queued text is scanned per frame against every glossary keyword it contains.
                string checkText = reserveCheckTexts[0];
                reserveCheckTexts.RemoveAt(0);
                foreach (string word in searchGlossarys.Keys)
                {
                    if (checkText.Contains(word))
                    {
                        //再生成する.
                        foreach (int glossaryId in searchGlossarys[word])
                        {
                            // Re-adding moves an id to the end, so checkedGlossarys stays ordered
                            // from oldest to most recent hit.
                            if (checkedGlossarys.Contains(glossaryId))
                            {
                                checkedGlossarys.Remove(glossaryId);
                            }
                            checkedGlossarys.Add(glossaryId);
                        }
                        if (checkedGlossarys.Count > 32)
                        {
                            // Keeps only the newest 32. Example: 30 ids plus 4 new ones gives 34,
                            // so the first 2 are removed.
                            checkedGlossarys.RemoveRange(0, checkedGlossarys.Count - 32);
                        }
                    }
                }
            }


            // The development label is rebuilt every frame with the touch flag, comment flag, game
            // state and current talent id.
            string devLabel = "t=" + (devTouchActive ? "1" : "0") + " ec=" + (enableComment ? "1" : "0") +
                " csg=" + currentStateGame + " cut=" + currentUseTalentId;
            dev_checkTouchEnable.transform.Find("Position/Label").GetComponent<UILabel>().text = devLabel;


            yield return null;
        }
    }


    /// <summary>
    /// Limits stamp or CO use by counting the timestamps newer than SPAN_STAMP. With the STAMP rule
    /// at 0, or an empty list, it always allows use and leaves the list alone.
    /// </summary>
    bool CheckEnableStamp(List<float> checkList)
    {
        bool enableStamp = true;
        if (JrUtility.getRoomRules(ruleList, GameConst.RULEID.STAMP) > 0 && checkList.Count > 0)
        {
            int recentCount = 0;
            for (int i = 0; i < checkList.Count; ++i)
            {
                if (Time.time - checkList[i] < SPAN_STAMP)
                {
                    recentCount++;
                }
            }

            // Two or more recent uses disable the button until the older one ages past SPAN_STAMP.
            // When none are recent, the list is emptied so it does not grow without limit.
            if (recentCount > 1)
            {
                enableStamp = false;
            }
            else if (recentCount == 0)
            {
                checkList.Clear();
            }
        }

        return enableStamp;
    }



    /// <summary>
    /// プレイヤーの状態更新.
    /// </summary>
    private void UpdatePlayerStatus()
    {
        // Refreshes the cached own-player fields for the signed-in user's id.
        UpdatePlayerStatus(UserStatus.Instance.id_user);
    }


    /// <summary>
    /// プレイヤーの状態更新.
    /// </summary>
    private void UpdatePlayerStatus(int targetUserId)
    {
        // ownUserId is always set, but the other own* fields change only when the user is a
        // participant, so a non-participant keeps whatever values they held before.
        ownUserId = targetUserId;
        joinGame = joinMember.ContainsKey(targetUserId);
        if (joinGame)
        {
            ownCharaId = joinMember[targetUserId].realCharaId;
            ownSubCharaId = joinMember[targetUserId].subCharaId;

            // A positive real character id is required before any master lookups. Group and talent
            // come from the acting character, while ownRealTalentId comes from the real character,
            // so the two talent ids can differ.
            if (ownCharaId > 0)
            {
                ownActCharaId = MasterCharacter.Instance.GetData(ownCharaId).actCharaId;
                ownGropuId = MasterCharacter.Instance.GetData(ownActCharaId).groupId;
                ownTalentId = MasterCharacter.Instance.GetData(ownActCharaId).talentId;
                ownRealTalentId = MasterCharacter.Instance.GetData(ownCharaId).talentId;
            }

            isAlive = joinMember[targetUserId].deadType == 0;

        }

    }


    /// <summary>
    /// Switches every touch-driven control on or off as one unit: menu, rules, comment-group tabs,
    /// comment scrolling, member panel colliders and the role card. devTouchActive records the
    /// state for the development label.
    /// </summary>
    private void EnableTouch(bool touchActive)
    {

        devTouchActive = touchActive;
        enableCommentScroll = touchActive;

        btn_menu.GetComponent<NGUIButton>().SetActive(touchActive, touchActive);
        if (Debug.isDebugBuild)
        {
            // In debug builds the menu button stays usable even while touch is off.
            btn_menu.GetComponent<NGUIButton>().SetActive(true, true);
        }
        btn_rule.GetComponent<NGUIButton>().SetActive(touchActive, touchActive);


        // Both tabs stay visible. The tab for the group already shown is never clickable, and
        // neither tab is clickable while touch is off.
        btn_change_comment_group_village.GetComponent<NGUIButton>().SetActive(true, currentCommentGroupId != GameConst.COM_GROUP.VILLAGE && touchActive);

        btn_change_comment_group_wolf.GetComponent<NGUIButton>().SetActive(true, currentCommentGroupId != GameConst.COM_GROUP.WOLF && touchActive);

        commentView.EnableScroll(touchActive);
        btn_scroll_head.gameObject.SetActive(touchActive);
        btn_scroll_tail.gameObject.SetActive(touchActive);


        col_members.enabled = (touchActive);
        foreach (var member in joinMember.Values)
        {
            // Each member object must have a Collider2D, since it is read without a null check.
            member.GetComponent<Collider2D>().enabled = touchActive;
        }

        roleCard.SetEnableTouch(touchActive);
    }


    /// <summary>
    /// Talking is allowed during matching, the day and the end. It is also allowed in the evening
    /// from day 2 onward when the VOTE_TALK rule is above zero, so the day-1 evening never allows
    /// it.
    /// </summary>
    private bool EnableCommentFunctionByDaytime()
    {
        return (currentStateGame == STATE_GAME.MATCHING ||
                    currentStateGame == STATE_GAME.DAY ||
                    (currentStateGame == STATE_GAME.EVENING &&
                     currentTurnDay > 1 &&
                     JrUtility.getRoomRules(ruleList, GameConst.RULEID.VOTE_TALK) > 0) ||
                     currentStateGame == STATE_GAME.END);
    }




    /// <summary>
    /// ナレーション進行.
    /// </summary>
    private void NaviProgress()
    {
        // Called when a narration is closed. It branches on the state that narration belonged to
        // and starts the next step, and that step usually ends by starting the following
        // narration, which brings control back here.
        gmNarration.CloseNavi();
        if (gmNarration.currentState == GMNarration.STATE.START)
        {
            // The local play count is read once, when the start narration closes, before character
            // assignment begins.
            localPlayCount = Record.Instance.GetRecordValue(GameConst.GAMEMODE.LOCAL, 0, Record.VALUE.NUM_PLAY);

            // Only a rule value of exactly 1 selects the hope-character round. Any other value
            // goes straight to the character check.
            if (JrUtility.getRoomRules(ruleList, GameConst.RULEID.HOPE_CHARACTER) == 1)
            {
                StartCoroutine(_ToHopeCharacter());
            }
            else
            {
                StartCoroutine(_ToCheckCharacter(false));
            }
        }
        else if (gmNarration.currentState == GMNarration.STATE.CHARA_HOPE)
        {

            // The selection rounds share one pattern: set the mode, build the list of selectable
            // players, and hand control to the first player. The character rounds use the short
            // next-player narration, while the vote, talent and check rounds use the normal one.
            currentLocalSelectMode = LOCAL_SELECT_MODE.HOPE_CHARA;
            CreateSelectablePlayerList();
            ToNextPlayer(GMNarration.STATE.SELECT_NEXT_SHORT);

        }
        else if (gmNarration.currentState == GMNarration.STATE.CHARA_CHECK
            || gmNarration.currentState == GMNarration.STATE.CHARA_CHECK_AFTER_HOPE)
        {

            currentLocalSelectMode = LOCAL_SELECT_MODE.CHECK_CHARA;
            CreateSelectablePlayerList();
            ToNextPlayer(GMNarration.STATE.SELECT_NEXT_SHORT);
        }
        else if (gmNarration.currentState == GMNarration.STATE.AFTER_CHARA_CHECK)
        {
            currentLocalSelectMode = LOCAL_SELECT_MODE.NONE;
            StartCoroutine(_ShowPrologLocal());

        }
        else if (gmNarration.currentState == GMNarration.STATE.PROLOG)
        {
            LocalSave(UserBreakData.BREAKSTATE.PROLOG_END);
            StartCoroutine(_ToTalentLocal());
        }
        else if (gmNarration.currentState == GMNarration.STATE.VOTE_SELECT)
        {
            currentLocalSelectMode = LOCAL_SELECT_MODE.VOTE;
            UpdatePlayerCount();
            CreateSelectablePlayerList();
            ToNextPlayer(GMNarration.STATE.SELECT_NEXT);
        }
        else if (gmNarration.currentState == GMNarration.STATE.VOTE_END)
        {

            // Closes the local vote as if every vote had arrived: sets EVENING, records the day,
            // forces the vote end, and passes the turnChecker results to the vote result handler.
            // Turn progress is then re-enabled before the execution is shown.
            currentStateGame = STATE_GAME.EVENING;
            currentLocalSelectMode = LOCAL_SELECT_MODE.NONE;
            checkVoteTurnDay = currentTurnDay;

            isEndVote(true, 99);
            photonReceiveVoteResult(turnChecker.attackedUserIds,
                                    turnChecker.SendDataExTalent(),
                                    winGroupIds, addWinUserIds,
                                    currentTurnDay);
            enableTurnProgress = true;
            StartCoroutine(_ShowExecuteLocal());
        }
        else if (gmNarration.currentState == GMNarration.STATE.CHECK_ALLONCE_EVENING_FORGAMEEND)
        {
            SingletonMonoBehaviour<JrSoundManager>.Instance.PlayBgm("bgm_room_vote", "bgm05", 0.5f, true);
            currentLocalSelectMode = LOCAL_SELECT_MODE.CHECK_ONCE_EVENING_FORGAMEEND;
            UpdatePlayerCount();
            CreateSelectablePlayerList();
            ToNextPlayer(GMNarration.STATE.SELECT_NEXT);
        }
        else if (gmNarration.currentState == GMNarration.STATE.CHECK_ALLONCE_EVENING)
        {
            SingletonMonoBehaviour<JrSoundManager>.Instance.PlayBgm("bgm_room_vote", "bgm05", 0.5f, true);
            currentLocalSelectMode = LOCAL_SELECT_MODE.CHECK_ONCE_EVENING;
            UpdatePlayerCount();
            CreateSelectablePlayerList();
            ToNextPlayer(GMNarration.STATE.SELECT_NEXT);
        }
        else if (gmNarration.currentState == GMNarration.STATE.TALENT_SELECT)
        {
            // Counts the living wolves by acting character before the talent round, treating a
            // deadDay of 0 as alive.
            localCountAliveWolf = 0;
            foreach (var member in joinMember.Values)
            {
                if (JrUtility.isTalentWolfFromCharaId(member.actCharaId) &&
                    member.deadDay == 0)
                {
                    localCountAliveWolf++;
                }
            }
            currentLocalSelectMode = LOCAL_SELECT_MODE.TALENT;
            UpdatePlayerCount();
            CreateSelectablePlayerList();
            ToNextPlayer(GMNarration.STATE.SELECT_NEXT);
        }
        else if (gmNarration.currentState == GMNarration.STATE.TALENT_END)
        {
            // The talent counterpart of VOTE_END: forces the talent end with turnChecker results
            // for NIGHT and then shows the night.
            currentStateGame = STATE_GAME.NIGHT;
            currentLocalSelectMode = LOCAL_SELECT_MODE.NONE;
            checkTalentTurnDay = currentTurnDay;

            isEndTalent(true, 99);
            photonReceiveTalentResult(turnChecker.attackedUserIds,
                                    turnChecker.SendDataExTalent(),
                                    winGroupIds, addWinUserIds,
                                    currentTurnDay);
            enableTurnProgress = true;
            StartCoroutine(_ShowNightLocal());
        }
        else if (gmNarration.currentState == GMNarration.STATE.CHECK_ALLONCE_NIGHT_FORGAMEEND)
        {
            SingletonMonoBehaviour<JrSoundManager>.Instance.PlayBgm("bgm_room_night", "bgm06", 0.5f, true);
            currentLocalSelectMode = LOCAL_SELECT_MODE.CHECK_ONCE_NIGHT_FORGAMEEND;
            UpdatePlayerCount();
            CreateSelectablePlayerList();
            ToNextPlayer(GMNarration.STATE.SELECT_NEXT);
        }
        else if (gmNarration.currentState == GMNarration.STATE.CHECK_ALLONCE_NIGHT)
        {
            SingletonMonoBehaviour<JrSoundManager>.Instance.PlayBgm("bgm_room_night", "bgm06", 0.5f, true);
            currentLocalSelectMode = LOCAL_SELECT_MODE.CHECK_ONCE_NIGHT;
            UpdatePlayerCount();
            CreateSelectablePlayerList();
            ToNextPlayer(GMNarration.STATE.SELECT_NEXT);
        }
        else if (gmNarration.currentState == GMNarration.STATE.WOLF_COMING
            || gmNarration.currentState == GMNarration.STATE.MORNING_START)
        {
            // The wolf-arrival and morning narrations both lead into showing the suspected player.
            StartCoroutine(_ShowSuspectedPlayer());
        }
        else if (gmNarration.currentState == GMNarration.STATE.BREAD_SEND
            || gmNarration.currentState == GMNarration.STATE.BREAD_NONE)
        {
            // Both bread outcomes lead into the discussion narration, and closing that narration
            // starts the discussion itself.
            gmNarration.StartNavi(GMNarration.STATE.DISCUSSION_START);
        }
        else if (gmNarration.currentState == GMNarration.STATE.DISCUSSION_START)
        {
            StartDiscussion();
        }
        else if (gmNarration.currentState == GMNarration.STATE.FIRSTDEAD_EVENING)
        {
            StartCoroutine(CheckEveningEnd());
        }
        else if (gmNarration.currentState == GMNarration.STATE.FIRSTDEAD_NIGHT)
        {
            StartCoroutine(CheckNightEnd());
        }
        else if (gmNarration.currentState == GMNarration.STATE.CHECK_END_FORGAMEEND)
        {
            StartCoroutine(NextShowGameEnd());
        }
    }



    /// <summary>
    /// ナレーション戻る.
    /// </summary>
    private void NaviBack()
    {
        // Back only works on the start narration, where it leaves for the lobby. Every other state
        // ignores it.
        if (gmNarration.currentState == GMNarration.STATE.START)
        {
            ExitRoom(GameConst.ROOMEXITMODE.TO_LOBBY);
        }
    }


    private IEnumerator _ShowPrologLocal()
    {
        // After the bell and the life board animation, the day counter is set to 1 and every
        // joined player is counted alive. Closing the resulting PROLOG narration saves break data
        // and moves on to the local talent phase.
        SoundManager.PlaySe(se_bell);

        board_useLife.SetLife(false);
        yield return StartCoroutine(board_useLife.Play());

        currentTurnDay = 1;
        currentAliveNum = currentJoinNum;
        gmNarration.StartNavi(GMNarration.STATE.PROLOG);
    }



    private IEnumerator _ToHopeCharacter()
    {

        // The real-character reveal runs before the hope narration, so the later
        // CHARA_CHECK_AFTER_HOPE path does not need to run it again.
        yield return StartCoroutine(_StartRealCharacter());
        gmNarration.StartNavi(GMNarration.STATE.CHARA_HOPE);
    }


    private IEnumerator _ToCheckCharacter(bool hopeCharacter)
    {
        // Waits for as long as RemoveSelectPlayerIcon reports, then assigns characters from
        // ruleCharaList and resets every member's role display with MemRole(0).
        yield return new WaitForSeconds(RemoveSelectPlayerIcon());

        DecideCharacter(ruleCharaList);
        foreach (var pMember in joinMember.Values)
        {
            pMember.MemRole(0);
        }

        // With false, the reveal runs here and leads to CHARA_CHECK. With true, it goes straight
        // to CHARA_CHECK_AFTER_HOPE, which NaviProgress handles the same way as CHARA_CHECK.
        if (!hopeCharacter)
        {
            yield return StartCoroutine(_StartRealCharacter());
            gmNarration.StartNavi(GMNarration.STATE.CHARA_CHECK);
        }
        else
        {
            gmNarration.StartNavi(GMNarration.STATE.CHARA_CHECK_AFTER_HOPE);
        }
    }

    private IEnumerator _ToEndCheckCharacter()
    {
        // Waits for the select icons to be removed, then hands over to the narration that leads
        // into the prologue.
        yield return new WaitForSeconds(RemoveSelectPlayerIcon());
        gmNarration.StartNavi(GMNarration.STATE.AFTER_CHARA_CHECK);
    }




    private IEnumerator _ToVoteLocal()
    {
        // Whether the large timer was visible is captured before both timers are hidden, because
        // it decides the timer reset after the one-second pause.
        var timeIsLarge = count_time_lerge.currentActive;

        if (count_time_org.currentActive)
        {
            count_time_org.SetActive(false);
        }

        if (count_time_lerge.currentActive)
        {
            count_time_lerge.SetActive(false);
        }

        // The state becomes EVENING before any wait, so ExecUpdate applies evening rules while the
        // transition is still playing.
        currentStateGame = STATE_GAME.EVENING;
        SetWarning_System(GameConst.WARNING_SYSTEM.NONE);

        CloseAllDialogs();
        dialog_room_rule_local.SetCollider(false);

        yield return new WaitForSeconds(1);

        if (timeIsLarge)
        {
            count_time_org.ForceEndOrg();
            count_time_lerge.Switch(false);
        }

        // Icon removal, the background change to evening and the evening setup run one after
        // another before the vote narration starts.
        yield return new WaitForSeconds(RemoveSelectPlayerIcon());
        yield return StartCoroutine(ChangeBgDate(RoomBg.STATE_BG.EVENING, 1.0f));

        yield return StartCoroutine(_StartEvening(true));
        gmNarration.StartNavi(GMNarration.STATE.VOTE_SELECT);
    }


    private IEnumerator _ToEndVote()
    {
        yield return new WaitForSeconds(RemoveSelectPlayerIcon());
        // Restores the member panel's starting position and clip offset before the vote-end
        // narration starts.
        panel_members.transform.localPosition = initMemberAreaPosition;

        //ドラッグが効かなくなるため.
        ofs_members.transform.localPosition = initMemberAreaOffset;
        panel_members.clipOffset = initMemberAreaClipOffset;
        // The SpringPanel, when present, is disabled so it does not animate the panel away from
        // the restored position.
        if (panel_members.GetComponent<SpringPanel>() != null)
        {
            panel_members.GetComponent<SpringPanel>().enabled = false;
        }

        gmNarration.StartNavi(GMNarration.STATE.VOTE_END);
    }


    private IEnumerator _ShowExecuteLocal()
    {

        // The execution is started without being waited on, once the icons have been returned to
        // their default look.
        yield return new WaitForSeconds(ToDefaultPlayerIcon());
        StartCoroutine(_ShowExecute());
    }


    /// <summary>
    /// Looks for a member with the fixed actCharaId value 35 who died on the current day. If
    /// several match, the last one found wins. With a match, their real character is revealed and
    /// that user becomes the only entry in the next selection round. Without one, control goes
    /// straight to the evening or night end check.
    /// </summary>
    private void ToLocalWaraNoroi(LOCAL_SELECT_MODE nextSelectMode)
    {
        //対象捜索.
        int waradeUserId = 0;
        foreach (var join in joinMember.Values)
        {
            if (join.actCharaId == 35 &&
                join.deadDay == currentTurnDay)
            {
                waradeUserId = join.userId;
            }
        }

        if (waradeUserId > 0)
        {
            sb = new System.Text.StringBuilder();
            sb.Append("死亡した ");
            sb.Append(joinMember[waradeUserId].showGameName);
            sb.AppendLine("さん は");
            sb.Append(MasterCharacter.Instance.GetData(joinMember[waradeUserId].realCharaId).charaName);
            sb.Append("でした");

            // The selection state is set up only after the dialog is dismissed, so the round
            // cannot start while the reveal is still on screen.
            dialog_roomForward.ShowDialog(sb.ToString(), () =>
            {
                remainingLocalSelectUserIds.Clear();
                remainingLocalSelectUserIds.Add(waradeUserId);
                remainingLocalSelectMax = 1;

                currentLocalSelectMode = nextSelectMode;
                if (nextSelectMode == LOCAL_SELECT_MODE.CURSE_EVENING)
                {
                    SingletonMonoBehaviour<JrSoundManager>.Instance.PlayBgm("bgm_room_vote", "bgm05", 0.5f, true);
                }
                else if (nextSelectMode == LOCAL_SELECT_MODE.CURSE_NIGHT)
                {
                    SingletonMonoBehaviour<JrSoundManager>.Instance.PlayBgm("bgm_room_night", "bgm06", 0.5f, true);
                }

                ToNextPlayer(GMNarration.STATE.SELECT_NEXT);
            });
        }
        else
        {
            //呪い無し 
            if (nextSelectMode == LOCAL_SELECT_MODE.CURSE_EVENING)
            {
                StartCoroutine(CheckEveningEnd());
            }
            else if (nextSelectMode == LOCAL_SELECT_MODE.CURSE_NIGHT)
            {
                StartCoroutine(CheckNightEnd());
            }
        }
    }


    private void _ToEndOtherLocal()
    {
        // Closes the local "other" phase the same way VOTE_END does: records the day, forces the
        // end, and passes turnChecker results to the result handler along with the current state
        // as an int. It then re-enables turn progress and clears the warning before showing the
        // result.
        checkOtherTurnDay = currentTurnDay;
        isEndOther(true);
        photonReceiveOtherResult(turnChecker.attackedUserIds, turnChecker.SendDataExTalent(), winGroupIds, addWinUserIds, currentTurnDay, (int)currentStateGame);
        enableTurnProgress = true;
        SetWarning_System(GameConst.WARNING_SYSTEM.NONE);
        StartCoroutine(_ShowOtherLocal());
    }


}
