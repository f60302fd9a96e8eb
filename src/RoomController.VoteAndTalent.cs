/*
 * Runs the evening vote, the execution results, an extra "other" phase and the night talent phase
 * of a room's turn cycle as chained Unity coroutines. The phase-entry coroutines (_ToVote,
 * _ToOther, _ToTalent) begin in waitTurnProgress, which waits for and consumes enableTurnProgress,
 * and they set the flag again when they end, so a later transition waits until the earlier one has
 * finished its setup. Each of these takes a limit time string, parses it into nextTurnDate and
 * re-arms the countdown. The result coroutines (_ShowExecute, _ShowOther) play deaths and extra
 * talent effects, queue GM messages in reserveGmComment and then continue into _EndEvening or
 * _EndNight. In network games the next phase is requested through photonRoomNextTurn by
 * SetToOtherEvening, SetToOtherNight or SetToTalent, with a deadline computed from server time,
 * and _devTalents lets the room owner pick talent targets for dev-controlled users.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using DG.Tweening;
using UnityEngine.UI;
/// <summary>
/// ルーム内シーンコントローラ
/// </summary>
public partial class RoomController : SceneBehaviour
{
    /// <summary>
    /// Blocks the caller until some other step sets enableTurnProgress, then clears it so that any
    /// other waiter keeps blocking. It also waits for an open sub menu to close before closing all
    /// dialogs, and the loading overlay stays up for the whole wait.
    /// </summary>
    IEnumerator waitTurnProgress()
    {
        ShowRoomLoading(true);
        while (!enableTurnProgress) { yield return null; }
        // Coroutines resume one at a time, so a second waiter resumed in the same frame already
        // sees false here and goes on waiting.
        enableTurnProgress = false;
        while (openSubMenu) { yield return null; }
        CloseAllDialogs();

        // Touch stays disabled until the calling phase re-enables it with EnableTouch(true) at its
        // end.
        EnableTouch(false);
        ShowRoomLoading(false);
    }

    /// <summary>
    /// Enters the evening vote phase. limittime must be parseable by DateTime.Parse because it
    /// becomes nextTurnDate, the deadline the countdown uses. The steps run in order: claim the
    /// turn, cancel an active comment filter between a frame-out and a frame-in, wait for any fade,
    /// switch the background to evening, run the evening start, then show the comment frame.
    /// </summary>
    IEnumerator _ToVote(string limittime)
    {
        // showAnime is always true here, so every "showAnime ? x : 0" below takes the animated
        // duration, for example 0.55 seconds for the comment frame.
        bool showAnime = true;
        // The countdown is hidden while waiting and is only shown again once the new deadline has
        // been set below.
        count_time_org.SetActive(false);
        yield return StartCoroutine(waitTurnProgress());
        if (filterSelecting)
        {
            yield return StartCoroutine(CommentViewFrameOut(showAnime ? 0.55f : 0, 0));
            yield return StartCoroutine(FilterCancel(currentCommentGroupId));
            yield return StartCoroutine(CommentViewFrameIn(showAnime ? 0.55f : 0, 0));
        }
        while (SingletonMonoBehaviour<Fade>.Instance.isFade())
        {
            yield return null;
        }
        yield return StartCoroutine(ChangeBgDate(RoomBg.STATE_BG.EVENING, showAnime ? 1 : 0));
        yield return StartCoroutine(_StartEvening(showAnime));
        yield return StartCoroutine(CommentViewFrameIn(showAnime ? 0.55f : 0, 0));

        nextTurnDate = DateTime.Parse(limittime);
        count_time_org.SetActive(true);
        AddDevStateLogs("NEXT @ VOTE " + nextTurnDate.ToString("mm:ss") + "," + DateTime.Parse(TemporaryData.Instance.serverDateTimeString).ToString("mm:ss") + "," + currentTurnDay);
        // The navigation time flags are reset for each phase. The vote phase leaves naviTimeAt30
        // false, while _ToOther and _ToTalent set it true.
        naviTimeAt60 = true;
        naviTimeAt30 = false;
        naviTimeAt10 = false;
        currentStateGame = STATE_GAME.EVENING;
        UpdateCommandArea();
        // Only participants get a banner. A living player whose member entry allows a vote for
        // currentTurnDay gets VOTE, and any other participant gets WAIT_ACT. Spectators get none,
        // and joinMember must hold ownUserId whenever joinGame is true.
        if (joinGame)
        {
            if (isAlive && joinMember[ownUserId].enableVoteSelect(currentTurnDay))
            {
                SetWarning_System(GameConst.WARNING_SYSTEM.VOTE);
            }
            else
            {
                SetWarning_System(GameConst.WARNING_SYSTEM.WAIT_ACT);
            }
        }
        // The timer is armed and the turn flag is released last, so the next phase can only claim
        // the turn after this one is fully set up.
        execTimerTrigger = true;
        enableTurnProgress = true;
        EnableTouch(true);
    }

    /// <summary>
    /// Plays the evening results in a fixed order. It sets the EXECUTE state, waits for the fade
    /// and background change, hides the comments and runs the execution time. It then shows the
    /// local vote tally and plays the executed, day-death and sudden-death animations, then extra
    /// talent effects. Last it builds the vote-count GM messages and branches either to the curse
    /// step or to _EndEvening.
    /// </summary>
    IEnumerator _ShowExecute()
    {
        bool showAnime = true;
        count_time_org.SetActive(false);
        yield return StartCoroutine(waitTurnProgress());
        currentStateGame = STATE_GAME.EXECUTE;
        UpdateCommandArea();
        while (SingletonMonoBehaviour<Fade>.Instance.isFade())
        {
            yield return null;
        }
        while (progressBgChange)
        {
            yield return null;
        }
        dialog_room_talent_theme.CloseDialog();

        yield return StartCoroutine(CommentViewFrameOut(showAnime ? 0.55f : 0, 0));
        if (filterSelecting)
        {
            // The cancel is started without yield, so it runs alongside the rest of this sequence.
            StartCoroutine(FilterCancel(currentCommentGroupId));
        }
        count_player.gameObject.SetActive(false);

        flgExecComment = false;
        // This is set when any extra talent result has key 13, and at the end it decides whether
        // the evening goes to the curse step instead of _EndEvening.
        bool invokeWaraNoroi = false;
        yield return StartCoroutine(_StartExecuteTime(showAnime));
        // Only local games show the vote result panel. Its second argument is true when the
        // VOTE_SHOW room rule equals 1, and the panel with its BGM plays only when localVoteDates
        // has entries.
        if (TemporaryData.Instance.IsLocalGame())
        {
            voteResultLocal.SetResult(localVoteDates, JrUtility.getRoomRules(ruleList, GameConst.RULEID.VOTE_SHOW) == 1);
            if (localVoteDates.Count > 0)
            {
                SingletonMonoBehaviour<JrSoundManager>.Instance.PlayBgm("bgm_room_vote", "bgm05", 0.5f, true);
                yield return StartCoroutine(voteResultLocal.ShowResult());
                SoundManager.StopBGM(true);
            }
        }
        MemMemberObjectDefaultPosition();
        // Each death is played to completion before the next one starts. The first argument of
        // _ShowDead differs by cause: 12 for executions, 13 for day deaths and 11 for sudden
        // deaths.
        for (int i = 0; i < executionUserIds.Count; i++)
        {
            yield return StartCoroutine(_ShowDead(12, executionUserIds[i]));
        }
        for (int i = 0; i < dayDeadUserIds.Count; i++)
        {
            yield return StartCoroutine(_ShowDead(13, dayDeadUserIds[i]));
            // GM messages are not sent here. They are collected in reserveGmComment, and
            // _EndEvening later sends them sorted by priority.
            StringBuilder stringBuilder = new StringBuilder();
            SetGMMsgDayAndTalent("死亡");
            stringBuilder.Append(joinMember[dayDeadUserIds[i]].showGameName);
            stringBuilder.Append("は死亡しました");
            reserveGmComment.Add(new ReserveGmComment(GameConst.TALENT_MASTER.NONE, null, 0, stringBuilder.ToString(), 0, 0, GameConst.PRIOIRY_GMMSG.DAYDEAD));
        }
        // This first pass over the extra talent results adds the guard comments (network games
        // only) and records the curse flag before the sudden deaths. The second pass below handles
        // copy and fortune upgrade effects after all death animations.
        foreach (ExTalentData exTalent in exTalentResults)
        {
            if (exTalent.exTalentKey == 11)
            {
                if (TemporaryData.Instance.IsNetworkGame())
                {
                    SetCommentHolyGuardInvoke(exTalent.targetUserId);
                }
            }
            else if (exTalent.exTalentKey == 15)
            {
                if (TemporaryData.Instance.IsNetworkGame())
                {
                    SetCommentMikoGuardInvoke(exTalent.targetUserId);
                }
            }
            else if (exTalent.exTalentKey == 13)
            {
                invokeWaraNoroi = true;
            }
        }
        for (int i = 0; i < totuUserIds.Count; i++)
        {
            yield return StartCoroutine(_ShowDead(11, totuUserIds[i]));
            StringBuilder stringBuilder = new StringBuilder();
            SetGMMsgDayAndTalent("突然死");
            stringBuilder.Append(joinMember[totuUserIds[i]].showGameName);
            // The member's ng flag selects the longer sudden-death wording, which says the death
            // was caused by inappropriate conduct.
            if (joinMember[totuUserIds[i]].ng)
            {
                stringBuilder.Append("は相応しくない言動があったため、突然死しました");
            }
            else
            {
                stringBuilder.Append("は突然死しました");
            }
            reserveGmComment.Add(new ReserveGmComment(GameConst.TALENT_MASTER.NONE, null, 0, stringBuilder.ToString(), 0, 0, GameConst.PRIOIRY_GMMSG.TOTU));
        }
        foreach (ExTalentData exTalent in exTalentResults)
        {
            if (exTalent.exTalentKey == (int)GameConst.EXTALENTKEY.WRAITH_COPY)
            {
                if (TemporaryData.Instance.IsNetworkGame())
                {
                    // Only the player who owns the effect sees the animation, but every network
                    // client still adds the comment.
                    if (exTalent.userId == ownUserId)
                    {
                        yield return StartCoroutine(_ShowWraithCopy(exTalent.userId, exTalent.targetUserId, exTalent.param));
                    }
                    SetCommentWraithCopy(exTalent.userId, exTalent.targetUserId, exTalent.param);
                }
            }
            else if (exTalent.exTalentKey == 6)
            {
                if (TemporaryData.Instance.IsNetworkGame())
                {
                    if (exTalent.userId == ownUserId)
                    {
                        yield return StartCoroutine(_ShowChangeFortune(exTalent.userId));
                    }
                    SetCommentFotrunePupilUpgrate(exTalent.userId);
                }
            }
        }
        yield return StartCoroutine(BackFocusMemberObject());

        if (TemporaryData.Instance.IsNetworkGame())
        {
            // Network games wait for per-user check event 7 for the current day, with the loading
            // overlay shown during the wait.
            ShowRoomLoading(true);
            yield return StartCoroutine(execCheckEventEachUser(7, currentTurnDay));
            ShowRoomLoading(false);
        }
        // Builds one "name N票" line per voted user. The newline is added only while count is below
        // voteResult.Count, so the last entry has none; two entries give "A 3票\nB 1票".
        int count = 0;
        StringBuilder voteSb = new StringBuilder();
        foreach (int uid in voteResult.Keys)
        {
            voteSb.Append(joinMember[uid].showGameName);
            voteSb.Append(" ");
            voteSb.Append(voteResult[uid]);
            voteSb.Append("票");

            count++;
            if (count < voteResult.Count)
            {
                voteSb.AppendLine();
            }
        }
        // The tally is cleared once its text is built, so the next day's counts start from empty.
        voteResult.Clear();
        // With no execution, a single message says none took place and appends the tally if there
        // is one. Otherwise each executed user gets their own message that repeats the full tally.
        // Every one of these uses exParam 32 and EXECUTE priority.
        if (executionUserIds.Count == 0)
        {
            StringBuilder stringBuilder = new StringBuilder();
            SetGMMsgDayAndTalent("処刑");
            stringBuilder.AppendLine("処刑は行われませんでした");
            if (voteSb.Length > 0)
            {
                stringBuilder.AppendLine();
                stringBuilder.Append(voteSb.ToString());
            }
            reserveGmComment.Add(new ReserveGmComment(GameConst.TALENT_MASTER.NONE, null, 0, stringBuilder.ToString(), 32, 0, GameConst.PRIOIRY_GMMSG.EXECUTE));
        }
        else
        {
            for (int i = 0; i < executionUserIds.Count; i++)
            {
                StringBuilder stringBuilder = new StringBuilder();
                SetGMMsgDayAndTalent("処刑");
                stringBuilder.Append(joinMember[executionUserIds[i]].showGameName);
                stringBuilder.AppendLine("は処刑されました");
                stringBuilder.AppendLine();
                stringBuilder.Append(voteSb.ToString());
                reserveGmComment.Add(new ReserveGmComment(GameConst.TALENT_MASTER.NONE, null, 0, stringBuilder.ToString(), 32, 0, GameConst.PRIOIRY_GMMSG.EXECUTE));
            }
        }
        // Local games save a break state and switch to the local curse selection. Network games
        // release the turn flag and request the EVENING_OTHER phase.
        if (invokeWaraNoroi)
        {
            if (TemporaryData.Instance.IsLocalGame())
            {
                LocalSave(UserBreakData.BREAKSTATE.OTHER_EVENING_START, LOCAL_SELECT_MODE.CURSE_EVENING);
                ToLocalWaraNoroi(LOCAL_SELECT_MODE.CURSE_EVENING);
            }
            else
            {
                enableTurnProgress = true;
                SetToOtherEvening();
            }
        }
        else
        {
            // 夜の処理へ
            StartCoroutine(_EndEvening());
        }
    }

    /// <summary>
    /// The deadline is server time plus the master value "t_lmttm_nt" divided by 1000; for example,
    /// 60000 gives 60 seconds. The string comes from DateTime.ToString() and the receiving phase
    /// reads it back with DateTime.Parse, so both sides use the current culture's format.
    /// </summary>
    void SetToOtherEvening()
    {
        string limit = TemporaryData.Instance.serverDateTime.AddSeconds(MasterDefine.Instance.GetIntValue("t_lmttm_nt") / 1000f).ToString();
        photonRoomNextTurn(STATE_GAME.EVENING_OTHER, limit);
        enableNextTurn = true;
    }

    /// <summary>
    /// Same deadline calculation as SetToOtherEvening, but it requests the NIGHT_OTHER phase.
    /// </summary>
    void SetToOtherNight()
    {
        string limit = TemporaryData.Instance.serverDateTime.AddSeconds(MasterDefine.Instance.GetIntValue("t_lmttm_nt") / 1000f).ToString();
        photonRoomNextTurn(STATE_GAME.NIGHT_OTHER, limit);
        enableNextTurn = true;
    }

    /// <summary>
    /// Enters the extra phase after either the execution or the night, and the current state
    /// decides which. EXECUTE or EVENING_OTHER becomes EVENING_OTHER with the vote BGM, and TALENT
    /// or NIGHT_OTHER becomes NIGHT_OTHER with the night BGM. Any other state is left unchanged and
    /// no BGM starts.
    /// </summary>
    IEnumerator _ToOther(string limittime)
    {
        bool showAnime = true;
        yield return StartCoroutine(waitTurnProgress());
        while (SingletonMonoBehaviour<Fade>.Instance.isFade())
        {
            yield return null;
        }
        if (filterSelecting)
        {
            yield return StartCoroutine(FilterCancel(currentCommentGroupId));
        }
        yield return StartCoroutine(CommentViewFrameIn(showAnime ? 0.55f : 0, 0));

        // Records which day this extra phase belongs to.
        checkOtherTurnDay = currentTurnDay;
        AddDevStateLogs("NEXT @ OTHER " + currentStateGame + nextTurnDate.ToString("mm:ss") + "," + DateTime.Parse(TemporaryData.Instance.serverDateTimeString).ToString("mm:ss") + "," + currentTurnDay);
        if (currentStateGame == STATE_GAME.EXECUTE || currentStateGame == STATE_GAME.EVENING_OTHER)
        {
            currentStateGame = STATE_GAME.EVENING_OTHER;
            SingletonMonoBehaviour<JrSoundManager>.Instance.PlayBgm("bgm_room_vote", "bgm05", 0.5f, true);
        }
        if (currentStateGame == STATE_GAME.TALENT || currentStateGame == STATE_GAME.NIGHT_OTHER)
        {
            currentStateGame = STATE_GAME.NIGHT_OTHER;
            SingletonMonoBehaviour<JrSoundManager>.Instance.PlayBgm("bgm_room_night", "bgm06", 0.5f, true);
        }
        nextTurnDate = DateTime.Parse(limittime);
        count_time_org.SetActive(true);
        naviTimeAt60 = true;
        naviTimeAt30 = true;
        naviTimeAt10 = false;
        UpdatePlayerCount();
        UpdateMemberMark(ownUserId, currentTurnDay);
        bool enableTalent = false;
        // For a participant, the command stays enabled only if the own talent is TAKEALONG and
        // enableCommandEx allows the current use talent. Otherwise the client at once reports done
        // through per-user event 5 for today and shows the wait banner.
        if (joinGame)
        {
            enableTalent = true;
            currentUseTalentId = getCurrentUseTalentId(ownUserId, ownTalentId);
            if (ownTalentId != GameConst.TALENT_MASTER.TAKEALONG || !enableCommandEx(ownUserId, currentUseTalentId))
            {
                enableTalent = false;
                JrPhotonHandler.Instance.CallRPCFookEventEachUser(ownUserId, 5, currentTurnDay);
                SetWarning_System(GameConst.WARNING_SYSTEM.CURSE_WAIT);
            }
            else
            {
                SetWarning_System(GameConst.WARNING_SYSTEM.CURSE);
            }
        }
        UpdateCommandArea();
        EnableTouch(true);
        // Only the room owner drives the dev-controlled users. enableTalent tells _devTalents
        // whether to first wait for the owner's own selection.
        if (photonOwner)
        {
            yield return StartCoroutine(_devTalents(5, enableTalent));
        }
        execTimerTrigger = true;
        enableTurnProgress = true;
    }

    /// <summary>
    /// Plays the outcome of the extra phase and moves the state to its VIEW variant, which decides
    /// at the end whether _EndEvening or _EndNight follows. Deaths come from the keys of
    /// attackedUserIds, and extra talent results add guard comments, revives (key 8), fortune
    /// upgrades and copies.
    /// </summary>
    IEnumerator _ShowOther()
    {
        bool showAnime = true;
        count_time_org.SetActive(false);
        yield return StartCoroutine(waitTurnProgress());
        if (currentStateGame == STATE_GAME.EVENING_OTHER)
        {
            currentStateGame = STATE_GAME.EVENING_OTHER_VIEW;
        }
        if (currentStateGame == STATE_GAME.NIGHT_OTHER)
        {
            currentStateGame = STATE_GAME.NIGHT_OTHER_VIEW;
        }
        UpdateCommandArea();
        while (SingletonMonoBehaviour<Fade>.Instance.isFade())
        {
            yield return null;
        }
        while (progressBgChange)
        {
            yield return null;
        }
        SoundManager.StopBGM(true);
        yield return StartCoroutine(CommentViewFrameOut(showAnime ? 0.55f : 0, 0));
        if (filterSelecting)
        {
            StartCoroutine(FilterCancel(currentCommentGroupId));
        }
        count_player.gameObject.SetActive(false);

        // Every member's night state is cleared before any result is shown.
        foreach (RoomMemberObject obj in joinMember.Values)
        {
            obj.ClearNight();
        }
        MemMemberObjectDefaultPosition();
        foreach (int userId in attackedUserIds.Keys)
        {
            yield return StartCoroutine(_ShowDead(13, userId));
            StringBuilder stringBuilder = new StringBuilder();
            SetGMMsgDayAndTalent("死亡");
            stringBuilder.Append(joinMember[userId].showGameName);
            stringBuilder.Append("は死亡しました");
            reserveGmComment.Add(new ReserveGmComment(GameConst.TALENT_MASTER.NONE, null, 0, stringBuilder.ToString(), 0, 0, GameConst.PRIOIRY_GMMSG.DEAD_OTHER));
        }
        foreach (ExTalentData exTalent in exTalentResults)
        {
            if (exTalent.exTalentKey == 11)
            {
                if (!TemporaryData.Instance.IsLocalGame())
                {
                    SetCommentHolyGuardInvoke(exTalent.targetUserId);
                }
            }
            else if (exTalent.exTalentKey == 15)
            {
                if (!TemporaryData.Instance.IsLocalGame())
                {
                    SetCommentMikoGuardInvoke(exTalent.targetUserId);
                }
            }
            else if (exTalent.exTalentKey == 8)
            {
                // A revive focuses the member, plays the revive on the stage, then adds the
                // comment. Unlike the other branches, this happens in every game type.
                yield return StartCoroutine(FocusMemberObject(exTalent.userId));
                yield return StartCoroutine(stagePlayer.Revive(joinMember[exTalent.userId]));
                SetCommentRivival(exTalent.userId);
            }
            else if (exTalent.exTalentKey == 6)
            {
                if (TemporaryData.Instance.IsNetworkGame())
                {
                    if (exTalent.userId == ownUserId)
                    {
                        yield return StartCoroutine(_ShowChangeFortune(exTalent.userId));
                    }
                    SetCommentFotrunePupilUpgrate(exTalent.userId);
                }
            }
            else if (exTalent.exTalentKey == (int)GameConst.EXTALENTKEY.WRAITH_COPY)
            {
                if (!TemporaryData.Instance.IsLocalGame())
                {
                    if (exTalent.userId == ownUserId)
                    {
                        yield return StartCoroutine(_ShowWraithCopy(exTalent.userId, exTalent.targetUserId, exTalent.param));
                    }
                    SetCommentWraithCopy(exTalent.userId, exTalent.targetUserId, exTalent.param);
                }
            }
        }
        yield return StartCoroutine(BackFocusMemberObject());

        // Network games wait for event 6 and then clear the stored event 5 records for today, the
        // ones reported during _ToOther.
        if (TemporaryData.Instance.IsNetworkGame())
        {
            ShowRoomLoading(true);
            yield return StartCoroutine(execCheckEventEachUser(6, currentTurnDay));
            clearCheckEventEachUser(5, currentTurnDay);
            ShowRoomLoading(false);
        }
        // If the state is neither VIEW value, no ending coroutine starts.
        if (currentStateGame == STATE_GAME.EVENING_OTHER_VIEW)
        {
            // 夜の処理へ
            StartCoroutine(_EndEvening());
        }
        else if (currentStateGame == STATE_GAME.NIGHT_OTHER_VIEW)
        {
            StartCoroutine(_EndNight());
        }
    }

    /// <summary>
    /// In network games, registers check event 16 for today and waits each frame until it is
    /// received. While waiting, the owner sorts the queued GM comments, sends them and sends event
    /// 16. After that, the miko guards are removed and the game either ends or moves on to the
    /// night.
    /// </summary>
    IEnumerator _EndEvening()
    {
        if (TemporaryData.Instance.IsNetworkGame())
        {
            AddCheckEvent(16, currentTurnDay, 0, 0, 0, string.Empty, string.Empty);
            ShowRoomLoading(true);
            while (!IsReceiveCheckEvent(16, currentTurnDay))
            {
                if (photonOwner)
                {
                    // Sorts by ascending priority, so the lowest PRIOIRY_GMMSG value is sent
                    // first.
                    reserveGmComment.Sort((ReserveGmComment c1, ReserveGmComment c2) =>
                    {
                        return c1.priority - c2.priority;
                    });
                    for (int i = 0; i < reserveGmComment.Count; i++)
                    {
                        // The bitwise OR keeps the existing flags; an exParam of 32, for example,
                        // keeps 32 and gains SHOW_IN_PREPARE.
                        int exParam = reserveGmComment[i].exParam | (int)GameConst.COMMENT_FLAG.SHOW_IN_PREPARE;
                        SendCommentGM(reserveGmComment[i].targetTalentId, reserveGmComment[i].targetUserIds, false, reserveGmComment[i].photonTarget, reserveGmComment[i].message, exParam, -1, 0);
                    }
                    photonSendEvent(16, currentTurnDay);
                }
                yield return null;
            }
            // The queue is cleared here only in network games, after event 16 has arrived.
            reserveGmComment.Clear();
            ShowRoomLoading(false);
        }
        // Every member that holds a miko guard loses it, so no guard remains set once the evening
        // ends.
        foreach (RoomMemberObject roomMemberObject in joinMember.Values)
        {
            if (roomMemberObject.haveMikoGuard)
            {
                roomMemberObject.SetMikoGuard(false);
            }
        }
        // A non-empty winGroupIds means the game ends. A local game whose check returns true first
        // disables the rule dialog collider, waits the seconds returned by RemoveSelectPlayerIcon
        // and starts the confirmation navigation; every other case goes to NextShowGameEnd.
        if (winGroupIds.Count > 0)
        {
            // ローカルの場合、ゲーム終了前に確認のナビを表示する
            if (TemporaryData.Instance.IsLocalGame() && CheckEveningEndBeforeGameEnd())
            {
                dialog_room_rule_local.SetCollider(false);
                yield return new WaitForSeconds(RemoveSelectPlayerIcon());
                gmNarration.StartNavi(GMNarration.STATE.CHECK_ALLONCE_EVENING_FORGAMEEND);
            }
            else
            {
                StartCoroutine(NextShowGameEnd());
            }
        }
        else if (TemporaryData.Instance.IsNetworkGame())
        {
            // With no winner, a network game refreshes player status, releases the turn flag and
            // requests the night; a local game runs CheckEveningEnd instead.
            UpdatePlayerStatus();
            enableTurnProgress = true;
            SetToTalent();
        }
        else
        {
            StartCoroutine(CheckEveningEnd());
        }
    }

    /// <summary>
    /// The night deadline uses "t_lmttm_nt"/1000 seconds, except on day 1 or earlier when no
    /// non-wolf member with a positive userId can use their talent, which gives 15. Seven seconds
    /// are added either way: 90000 gives 97 seconds, and a day 1 with no usable talent gives 22.
    /// </summary>
    void SetToTalent()
    {
        bool enableTimeAdd = true;
        if (currentTurnDay <= 1)
        {
            enableTimeAdd = false;
            foreach (RoomMemberObject obj in joinMember.Values)
            {
                if (obj.userId > 0 && !JrUtility.isTalentWolf(obj.realTalentId))
                {
                    if (enableCommandEx(obj.userId, getCurrentUseTalentId(obj.userId, obj.realTalentId)))
                    {
                        enableTimeAdd = true;
                        break;
                    }
                }
            }
        }
        if (enableTimeAdd)
        {
            addTurnDate = MasterDefine.Instance.GetIntValue("t_lmttm_nt") / 1000f;
        }
        else
        {
            addTurnDate = 15;
        }
        addTurnDate += 7;
        string limit = TemporaryData.Instance.serverDateTime.AddSeconds(addTurnDate).ToString();
        photonRoomNextTurn(STATE_GAME.NIGHT, limit);
        enableNextTurn = true;
    }

    /// <summary>
    /// Enters the night talent phase. enableReceiveTalentResult starts true only for
    /// non-participants. After the night background and night start, CheckGroup refreshes the
    /// available comment groups. Participants then get their day-specific results and banners
    /// before the talent branch opens.
    /// </summary>
    IEnumerator _ToTalent(string limittime)
    {
        bool showAnime = true;
        enableReceiveTalentResult = !joinGame;
        yield return StartCoroutine(waitTurnProgress());
        execTimerTrigger = false;
        while (SingletonMonoBehaviour<Fade>.Instance.isFade())
        {
            yield return null;
        }
        yield return StartCoroutine(ChangeBgDate(RoomBg.STATE_BG.NIGHT, showAnime ? 1 : 0));
        yield return StartCoroutine(_StartNight(showAnime));
        CheckGroup();
        if (!enableCommentGroups.Contains(currentCommentGroupId))
        {
            // enableCommentGroups must not be empty here, or the index throws. The group is loaded
            // at once only when no filter is active.
            currentCommentGroupId = enableCommentGroups[0];
            if (!filterSelecting)
            {
                yield return StartCoroutine(_LoadGroup());
            }
        }
        SetGroupEffect();
        if (filterSelecting)
        {
            yield return StartCoroutine(FilterCancel(currentCommentGroupId));
        }
        yield return StartCoroutine(CommentViewFrameIn(showAnime ? 0.55f : 0, 0));
        currentStateGame = STATE_GAME.NIGHT;
        UpdatePlayerCount();
        UpdateMemberMark(ownUserId, currentTurnDay);
        nextTurnDate = DateTime.Parse(limittime);
        count_time_org.SetActive(true);
        AddDevStateLogs("NEXT @ TALENT " + nextTurnDate.ToString("mm:ss") + "," + DateTime.Parse(TemporaryData.Instance.serverDateTimeString).ToString("mm:ss") + "," + currentTurnDay);
        naviTimeAt60 = true;
        naviTimeAt30 = true;
        naviTimeAt10 = false;
        // Reset every night; _devTalents sets it when a greed wolf picks a second target.
        greedWolfSelectTwice = false;
        bool enableTalent = false;
        if (joinGame)
        {
            string warningText = string.Empty;
            enableTalent = true;
            currentUseTalentId = getCurrentUseTalentId(ownUserId, ownRealTalentId);

            // On day 1, a fortune-teller under the RANDOM rule sees the random fortune result now.
            // The NONE rule and any other value do nothing.
            if (JrUtility.isTalentFortune(ownTalentId) && currentTurnDay == 1)
            {
                // 占いルール無しの場合、さける
                if (JrUtility.getRoomRules(ruleList, GameConst.RULEID.FORTUNE) == (int)GameConst.FORTUNE_RULE.NONE)
                {
                }
                // 最初の占いを先取りしてしまう
                else if (JrUtility.getRoomRules(ruleList, GameConst.RULEID.FORTUNE) == (int)GameConst.FORTUNE_RULE.RANDOM)
                {
                    yield return StartCoroutine(_ShowRandomFortune(currentUseTalentId));
                }
            }

            // PSY
            if (currentTurnDay > 1 && joinMember[ownUserId].deadDay == 0 && ownTalentId == GameConst.TALENT_MASTER.PSYCHIC && dayDeadElder == 0)
            {
                if (executionUserIds.Count + totuUserIds.Count > 0)
                {
                    yield return StartCoroutine(_ShowPsychic());
                }
                else
                {
                    warningText = "処刑された人はいませんでした";
                }
            }

            // 盗賊表示
            if (joinMember[ownUserId].deadDay == 0 && joinMember[ownUserId].isStealedButShowRemain)
            {
                MemMemberObjectDefaultPosition();
                yield return StartCoroutine(CommentViewFrameOut(0.55f, 0));
                yield return StartCoroutine(FocusMemberObject(ownUserId));
                yield return StartCoroutine(_ShowStealed(ownUserId));
                yield return StartCoroutine(BackFocusMemberObject());
                UpdatePlayerStatus();
            }

            // 死者のプレゼントない場合、行えない
            if (joinMember[ownUserId].deadDay == 0 && ownTalentId == GameConst.TALENT_MASTER.PRESENT)
            {
                enableTalent = false;
                foreach (RoomMemberObject obj in joinMember.Values)
                {
                    enableTalent |= obj.userId != ownUserId && obj.deadDay == 0 && !obj.isPresented;
                }
                if (!enableTalent)
                {
                    warningText = "全員にプレゼントを贈り終えています。";
                }
            }

            // This last check is ANDed into the earlier result. The member must not be dead
            // (deadDay <= 0), the talent must be something other than NONE or PSYCHIC, and the
            // command must be enabled, so a psychic never gets the TALENT banner.
            enableTalent &= joinMember[ownUserId].deadDay <= 0
                && ownTalentId != GameConst.TALENT_MASTER.NONE
                && ownTalentId != GameConst.TALENT_MASTER.PSYCHIC
                && enableCommandEx(ownUserId, currentUseTalentId);
            if (!enableTalent)
            {
                // When the talent cannot be used, a living wolf reports done after a random delay
                // of 3 to 5 seconds, and gets the SICKWOLF banner when daySickWolf equals today.
                // Everyone else reports event 2 at once, and any warning text shows for 5 seconds
                // before the banner.
                GameConst.WARNING_SYSTEM warningSystem = GameConst.WARNING_SYSTEM.WAIT_ACT;
                if (JrUtility.isTalentWolf(ownTalentId) && joinMember[ownUserId].deadDay == 0)
                {
                    if (daySickWolf == currentTurnDay)
                    {
                        warningSystem = GameConst.WARNING_SYSTEM.SICKWOLF;
                    }
                    float delaySecond = Utility.getRandom(3f, 5f);
                    // Invoke finds the method by its string name, so renaming
                    // InvokeRPCFookEventEachUserExecTalent breaks this call without any compile
                    // error.
                    Invoke("InvokeRPCFookEventEachUserExecTalent", delaySecond);
                }
                else
                {
                    JrPhotonHandler.Instance.CallRPCFookEventEachUser(ownUserId, 2, currentTurnDay);
                }
                if (!string.IsNullOrEmpty(warningText))
                {
                    dialog_system.ShowDialog(warningText, 55f, 5f, true);
                    yield return new WaitForSeconds(5);
                }
                SetWarning_System(warningSystem);
            }
            else
            {
                SetWarning_System(GameConst.WARNING_SYSTEM.TALENT);
                // On day 1, a player whose use talent is a wolf talent goes on to _ToTargetLeader.
                if (currentTurnDay == 1 && JrUtility.isUseTalentWolf(currentUseTalentId))
                {
                    yield return StartCoroutine(_ToTargetLeader());
                }
            }
        }
        UpdateCommandArea();
        // The talent branch is opened even when the talent is disabled, using whatever
        // currentUseTalentId holds.
        OpenTalentBranch(ownUserId, currentUseTalentId);
        EnableTouch(true);
        if (photonOwner)
        {
            yield return StartCoroutine(_devTalents(2, enableTalent));
        }
        execTimerTrigger = true;
        enableTurnProgress = true;
    }

    /// <summary>
    /// Owner-only loop that prompts for each dev-controlled user in turn. It is called with 2 from
    /// _ToTalent and with 5 from _ToOther, and it releases the turn flag early so the timer runs
    /// during selection. When waitSelfTalent is true, it first waits until devSelectOwnTalentTarget
    /// is cleared elsewhere.
    /// </summary>
    IEnumerator _devTalents(int rpcEventId, bool waitSelfTalent)
    {
        if (devComUserIds.Count > 0)
        {
            execTimerTrigger = false;
            execTimerTrigger = true;
            enableTurnProgress = true;

            if (rpcEventId == 2 && waitSelfTalent)
            {
                devSelectOwnTalentTarget = true;
                while (devSelectOwnTalentTarget)
                {
                    yield return null;
                }
            }
            if (rpcEventId == 5 && waitSelfTalent)
            {
                devSelectOwnTalentTarget = true;
                while (devSelectOwnTalentTarget)
                {
                    yield return null;
                }
            }

            // isAlive is forced true while a dev user selects and is restored from selfAlive
            // afterwards.
            bool selfAlive = isAlive;
            int i = 0;
            // i advances only when a user is skipped or finished. If enableTalentSelectSecond is
            // still true after a selection, the same user is prompted again for a second target.
            while (i < devComUserIds.Count)
            {
                GameConst.TALENT_USE useTalentId = getCurrentUseTalentId(devComUserIds[i], joinMember[devComUserIds[i]].realTalentId);
                if (rpcEventId == 2)
                {
                    // For event 2, a user is reported done without a prompt when dead, when their
                    // talent is NONE or PSYCHIC, or when the command is disabled.
                    if (joinMember[devComUserIds[i]].deadDay > 0)
                    {
                        JrPhotonHandler.Instance.CallRPCFookEventEachUser(devComUserIds[i], rpcEventId, currentTurnDay);
                        i++;
                        continue;
                    }
                    else if (joinMember[devComUserIds[i]].realTalentId == GameConst.TALENT_MASTER.NONE || joinMember[devComUserIds[i]].realTalentId == GameConst.TALENT_MASTER.PSYCHIC)
                    {
                        JrPhotonHandler.Instance.CallRPCFookEventEachUser(devComUserIds[i], rpcEventId, currentTurnDay);
                        i++;
                        continue;
                    }
                    else if (enableCommandEx(devComUserIds[i], useTalentId) == false)
                    {
                        JrPhotonHandler.Instance.CallRPCFookEventEachUser(devComUserIds[i], rpcEventId, currentTurnDay);
                        i++;
                        continue;
                    }
                }
                if (rpcEventId == 5)
                {
                    // For event 5, a user is prompted only if they are TAKEALONG with the command
                    // enabled.
                    if (joinMember[devComUserIds[i]].realTalentId != GameConst.TALENT_MASTER.TAKEALONG || enableCommandEx(devComUserIds[i], useTalentId) == false)
                    {
                        JrPhotonHandler.Instance.CallRPCFookEventEachUser(devComUserIds[i], rpcEventId, currentTurnDay);
                        i++;
                        continue;
                    }
                }
                // A greed wolf whose first target today was already chosen with WOLF_GOUYOKU is
                // selecting a second target.
                if (useTalentId == GameConst.TALENT_USE.WOLF_GOUYOKU && joinMember[devComUserIds[i]].talentTargetList.ContainsKey(currentTurnDay) && joinMember[devComUserIds[i]].talentTargetList[currentTurnDay].useTalent1.useTalentId == GameConst.TALENT_USE.WOLF_GOUYOKU)
                {
                    greedWolfSelectTwice = true;
                }
                isAlive = true;
                devSelectTalentTarget = true;
                devTalentUserId = devComUserIds[i];
                currentUseTalentId = useTalentId;
                OpenTalentBranch(devTalentUserId, useTalentId);
                CheckMemberSelected(devTalentUserId, useTalentId);
                dialog_system.ShowDialog("[DEV]【" + MasterCharacter.Instance.GetData(joinMember[devComUserIds[i]].actCharaId).charaName + "】\n能力発動先を選択してください\n※入力が終わるまで先に進みません", 200f, 0f, false);
                // enumWait must be cleared elsewhere once the target is chosen; until then, this
                // loop holds every remaining user.
                enumWait = true;
                while (enumWait)
                {
                    yield return null;
                }
                // 発動先を選び終わるまで保留
                isAlive = selfAlive;
                dialog_system.CloseDialog();
                devSelectTalentTarget = false;
                if (!joinMember[devComUserIds[i]].enableTalentSelectSecond(currentTurnDay))
                {
                    JrPhotonHandler.Instance.CallRPCFookEventEachUser(devComUserIds[i], rpcEventId, currentTurnDay);
                    i++;
                }
                // Selection marks are cleared, and there is a 0.1-second pause before the next
                // prompt.
                CheckMemberSelected(GameConst.TALENT_USE.CLEAR);
                yield return new WaitForSeconds(0.1f);
            }
        }
    }
}
