/*
 * Runs the night-resolution sequence of a room and then either moves on to the next day or to the
 * game-end presentation. _ShowNightAction switches the game to the talent state, plays the
 * midnight visuals, then walks exTalentResults and attackedUserIds, playing per-user effects and
 * queuing GM comment strings into reserveGmComment. _EndNight then has the Photon owner sort that
 * queue by priority and send it while the client waits for the server's night check event. Every
 * message is built in the shared field sb, so a fresh StringBuilder must be made and
 * SetGMMsgDayAndTalent called before any other text is appended. _ShowRole and _ShowDead focus on
 * a single member and play that member's card or death animation.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using System.Security.Cryptography;


public partial class RoomController : SceneBehaviour
{
    /// <summary>
    /// Coroutine that plays one whole night. It waits for each visual step in turn (turn progress,
    /// fade, background, comment frame, talent time) so that each one finishes before the next
    /// starts. It only reads exTalentResults, attackedUserIds and winGroupIds, so these must be
    /// filled before it runs. It ends in one of two ways: the curse-night path when a key 13 result
    /// was seen, or starting _EndNight without waiting for it.
    /// </summary>
    IEnumerator _ShowNightAction()
    {
        // Nothing here ever changes showAnime, so every duration below takes its non-zero value,
        // for example 1.0 seconds for the background change and 0.55 seconds for the comment
        // frame.
        bool showAnime = true;

        count_time_org.SetActive(false);
        // All state and UI changes below wait until waitTurnProgress has completed.
        yield return StartCoroutine(waitTurnProgress());

        // Only a key 13 result in the second loop sets this flag, and the flag alone chooses the
        // final branch of this method.
        bool invokeWaraNoroi = false;
    
        // The state is set before UpdateCommandArea so that the command area is rebuilt for the
        // talent state rather than the previous one.
        currentStateGame = STATE_GAME.TALENT;
        UpdateCommandArea();

        while (SingletonMonoBehaviour<Fade>.Instance.isFade()) yield return null;
        // Runs only after the fade loop above has ended, so the background change never overlaps a
        // fade.
        yield return StartCoroutine(ChangeBgDate(RoomBg.STATE_BG.MIDNIGHT, showAnime ? 1.0f : 0.0f));

        yield return StartCoroutine(CommentViewFrameOut(showAnime ? 0.55f : 0.0f, 0f));

        // Started without yield, so the filter cancel runs alongside the rest of the night rather
        // than before it.
        if (filterSelecting) StartCoroutine(FilterCancel(currentCommentGroupId));
        count_player.gameObject.SetActive(false);
        // Resets the night state on every joined member before any result of this night is shown.
        foreach (RoomMemberObject member in joinMember.Values) member.ClearNight();

        // The dialog is closed only when devComUserIds holds at least one id.
        if (devComUserIds.Count > 0) dialog_system.CloseDialog();

        // Talent time has to finish before member positions are saved and before results are
        // shown.
        yield return StartCoroutine(_StartTalentTime(showAnime));

        // Member positions are stored here so that BackFocusMemberObject near the end of the
        // method can return to them after the focus moves made during the result loops.
        MemMemberObjectDefaultPosition();

        // Makes key 157 queue at most one message per night, even if exTalentResults holds several
        // results with that key.
        bool addCommentKenrow = false;
        // This first pass runs only in non-local games. In a local game none of these keys plays
        // an effect or queues a message here.
        if (!TemporaryData.Instance.IsLocalGame())
        {
            foreach (ExTalentData exTalentResult in exTalentResults)
            {
                // Key 0 only plays _ShowSteal, and only on the acting user's own client. It queues
                // no comment.
                if (exTalentResult.exTalentKey == 0)
                {
                    if (exTalentResult.userId == ownUserId)
                    {
                        yield return StartCoroutine(_ShowSteal(exTalentResult.targetUserId, exTalentResult.param));
                    }
                }
                else if (exTalentResult.exTalentKey == 1)
                {
                    // param is a character id. Its actCharaId is looked up, and the name of that
                    // second character goes into the message. For example, if param is 5 and
                    // character 5 has actCharaId 9, the name of character 9 is shown.
                    int changedTalentId = MasterCharacter.Instance.GetData(exTalentResult.param).actCharaId;
                    // A new builder is needed for each message because SetGMMsgDayAndTalent
                    // appends straight into the shared sb.
                    sb = new System.Text.StringBuilder();
                    SetGMMsgDayAndTalent("怪盗");
                    SetGMMsgDayAndTalentUserAndTarget(exTalentResult.userId, exTalentResult.targetUserId);
                    sb.Append("から役職【");
                    sb.Append(MasterCharacter.Instance.GetData(changedTalentId).charaName);
                    sb.Append("】を盗みました");
                    // The single user id makes this message go to the acting user only.
                    reserveGmComment.Add(new ReserveGmComment(GameConst.TALENT_MASTER.NONE, exTalentResult.userId, 0, sb.ToString(), 0, 0, GameConst.PRIOIRY_GMMSG.STEAL));
                }
                else if (exTalentResult.exTalentKey == 4)
                {
                    if (exTalentResult.targetUserId == ownUserId)
                    {
                        // The receive animation plays only on the receiver's client. The message
                        // below is queued on every client in either case.
                        yield return StartCoroutine(_ShowPresent(exTalentResult.targetUserId, StagePlayer.SHOWTYPE.RECEIVE));

                    }
                    sb = new System.Text.StringBuilder();
                    SetGMMsgDayAndTalent("サンタ");
                    sb.Append(joinMember[exTalentResult.targetUserId].showGameName);
                    sb.Append("がプレゼントを受け取りました");
                    // The int[] overload sends the message to both the giver and the receiver.
                    reserveGmComment.Add(new ReserveGmComment(GameConst.TALENT_MASTER.NONE, new int[] { exTalentResult.userId, exTalentResult.targetUserId }, 0, sb.ToString(), 0, 0, GameConst.PRIOIRY_GMMSG.SANTA));
                }
                else if (exTalentResult.exTalentKey == 157)
                {
                    if (!addCommentKenrow)
                    {
                        addCommentKenrow = true;
                        sb = new System.Text.StringBuilder();
                        SetGMMsgDayAndTalent("賢狼");
                        sb.Append(joinMember[exTalentResult.targetUserId].showGameName);
                        sb.Append("は「");
                        sb.Append(MasterCharacter.Instance.GetData(exTalentResult.param).charaName);
                        sb.Append("」とでました");
                        // With no user ids, the message is aimed by talent alone, at WOLF_INTELI.
                        reserveGmComment.Add(new ReserveGmComment(GameConst.TALENT_MASTER.WOLF_INTELI, null, 0, sb.ToString(), 0, 0, GameConst.PRIOIRY_GMMSG.PSYCHIC));
                    }
                }
                else if (exTalentResult.exTalentKey == 150)
                {
                    sb = new System.Text.StringBuilder();
                    SetGMMsgDayAndTalent("人狼");
                    // param 0 names the target and param 1 gives the no-attack text. Any other
                    // value leaves only the heading line in the message.
                    if (exTalentResult.param == 0)
                    {
                        sb.Append(joinMember[exTalentResult.targetUserId].showGameName);
                        sb.Append("を");
                        sb.Append("襲撃しました");
                    }
                    else if (exTalentResult.param == 1)
                    {
                        sb.Append("襲撃しませんでした");
                    }
                    // The message is aimed at WOLF_ALL, so its text goes to the wolf side rather
                    // than to one user.
                    reserveGmComment.Add(new ReserveGmComment(GameConst.TALENT_MASTER.WOLF_ALL, null, 0, sb.ToString(), 0, 0, GameConst.PRIOIRY_GMMSG.EXECUTE));
                }
            }
        }

        // attackedUserIds maps each user id to a reason. Each entry first plays _ShowDead and then
        // queues its message. Reason 99 uses the 死亡 heading with TOTU priority, and any other
        // reason uses the 襲撃 heading with DAYDEAD priority.
        if (attackedUserIds.Count > 0)
        {
            foreach (int attackedUserId in attackedUserIds.Keys)
            {
                yield return StartCoroutine(_ShowDead(attackedUserIds[attackedUserId], attackedUserId));

                sb = new System.Text.StringBuilder();
                if (attackedUserIds[attackedUserId] == 99)
                {
                    SetGMMsgDayAndTalent("死亡");
                    sb.Append(joinMember[attackedUserId].showGameName);
                    sb.Append("が死亡しました");
                    reserveGmComment.Add(new ReserveGmComment(GameConst.TALENT_MASTER.NONE, null, 0, sb.ToString(), 0, 0, GameConst.PRIOIRY_GMMSG.TOTU));
                }
                else
                {
                    SetGMMsgDayAndTalent("襲撃");
                    sb.Append(joinMember[attackedUserId].showGameName);
                    sb.Append("が襲撃されました");
                    reserveGmComment.Add(new ReserveGmComment(GameConst.TALENT_MASTER.NONE, null, 0, sb.ToString(), 0, 0, GameConst.PRIOIRY_GMMSG.DAYDEAD));
                }
            }
        }
        else
        {
            // When nobody was attacked, a single message with the no-victims text is queued at the
            // same DAYDEAD priority used for attacks.
            sb = new System.Text.StringBuilder();
            SetGMMsgDayAndTalent("襲撃");
            sb.Append("犠牲者はいませんでした");
            reserveGmComment.Add(new ReserveGmComment(GameConst.TALENT_MASTER.NONE, null, 0, sb.ToString(), 0, 0, GameConst.PRIOIRY_GMMSG.DAYDEAD));
        }
    
        // This second pass runs after every death animation, so its effects follow the deaths.
        // Unlike the first pass it runs in local games too. Most branches test IsLocalGame
        // themselves, but keys 13, 161, 162, 8, 17, 163, 21, 164 to 168 and 7 queue or play their
        // output in every mode, and key 31 always plays its animation.
        foreach (ExTalentData exTalentResult in exTalentResults)
        {
            if (exTalentResult.exTalentKey == 151)
            {
                if (!TemporaryData.Instance.IsLocalGame())
                {
                    sb = new System.Text.StringBuilder();
                    SetGMMsgDayAndTalent("占い師");
                    SetGMMsgDayAndTalentUserAndTarget(exTalentResult.userId, exTalentResult.targetUserId);
                    sb.Append("を占い「");
                    // param indexes FORTUNERESULT_STR_ATGAME directly, so it must lie within that
                    // array's range.
                    sb.Append(GameConst.FORTUNERESULT_STR_ATGAME[exTalentResult.param]);
                    sb.Append("」とでました");
                    reserveGmComment.Add(new ReserveGmComment(GameConst.TALENT_MASTER.NONE, exTalentResult.userId, 0, sb.ToString(), 0, 0, GameConst.PRIOIRY_GMMSG.FORTUNE));
                }
            }
            else if (exTalentResult.exTalentKey == 156)
            {
                if (!TemporaryData.Instance.IsLocalGame())
                {
                    sb = new System.Text.StringBuilder();
                    SetGMMsgDayAndTalent("霊能者");
                    sb.Append(joinMember[exTalentResult.targetUserId].showGameName);
                    sb.Append("を霊視し「");
                    sb.Append(GameConst.PSYCHICRESULT_STR_ATGAME[exTalentResult.param]);
                    sb.Append("」とでました");
                    reserveGmComment.Add(new ReserveGmComment(GameConst.TALENT_MASTER.PSYCHIC, null, 0, sb.ToString(), 0, 0, GameConst.PRIOIRY_GMMSG.PSYCHIC));
                }
            }
            else if (exTalentResult.exTalentKey == 152)
            {
                if (!TemporaryData.Instance.IsLocalGame())
                {
                    sb = new System.Text.StringBuilder();
                    SetGMMsgDayAndTalent("妖術師");
                    SetGMMsgDayAndTalentUserAndTarget(exTalentResult.userId, exTalentResult.targetUserId);
                    sb.Append("を占い「");
                    sb.Append(MasterCharacter.Instance.GetData(exTalentResult.param).charaName);
                    sb.Append("」とでました");
                    reserveGmComment.Add(new ReserveGmComment(GameConst.TALENT_MASTER.NONE, exTalentResult.userId, 0, sb.ToString(), 0, 0, GameConst.PRIOIRY_GMMSG.FORTUNE));
                }
            }
            else if (exTalentResult.exTalentKey == 153)
            {
                if (!TemporaryData.Instance.IsLocalGame())
                {
                    sb = new System.Text.StringBuilder();
                    SetGMMsgDayAndTalent("賢者");
                    SetGMMsgDayAndTalentUserAndTarget(exTalentResult.userId, exTalentResult.targetUserId);
                    sb.Append("を占い「");
                    sb.Append(MasterCharacter.Instance.GetData(exTalentResult.param).charaName);
                    sb.Append("」とでました");
                    reserveGmComment.Add(new ReserveGmComment(GameConst.TALENT_MASTER.NONE, exTalentResult.userId, 0, sb.ToString(), 0, 0, GameConst.PRIOIRY_GMMSG.FORTUNE));
                }
            }
            else if (exTalentResult.exTalentKey == 155)
            {
                if (!TemporaryData.Instance.IsLocalGame())
                {
                    sb = new System.Text.StringBuilder();
                    SetGMMsgDayAndTalent("$偽占い師$");
                    SetGMMsgDayAndTalentUserAndTarget(exTalentResult.userId, exTalentResult.targetUserId);
                    sb.Append("を占い「");
                    // Key 155 ignores param and always shows entry 0 of FORTUNERESULT_STR_ATGAME.
                    sb.Append(GameConst.FORTUNERESULT_STR_ATGAME[0]);
                    sb.Append("」とでました");
                    reserveGmComment.Add(new ReserveGmComment(GameConst.TALENT_MASTER.NONE, exTalentResult.userId, 0, sb.ToString(), 0, 0, GameConst.PRIOIRY_GMMSG.FORTUNE));
                }
            }
            else if (exTalentResult.exTalentKey == 158)
            {
                if (!TemporaryData.Instance.IsLocalGame())
                {
                    sb = new System.Text.StringBuilder();
                    SetGMMsgDayAndTalent("子狐");
                    SetGMMsgDayAndTalentUserAndTarget(exTalentResult.userId, exTalentResult.targetUserId);
                    sb.Append("を占い「");
                    // param 99 is handled before the array lookup. It closes the quote in its own
                    // text, and every other value is used as an index.
                    if (exTalentResult.param == 99)
                    {
                        sb.Append("占い失敗」とでました");
                    }
                    else
                    {
                        sb.Append(GameConst.FORTUNERESULT_STR_ATGAME[exTalentResult.param]);
                        sb.Append("」とでました");
                    }
                    reserveGmComment.Add(new ReserveGmComment(GameConst.TALENT_MASTER.NONE, exTalentResult.userId, 0, sb.ToString(), 0, 0, GameConst.PRIOIRY_GMMSG.FORTUNE));
                }
            }
            else if (exTalentResult.exTalentKey == 2)
            {
                if (!TemporaryData.Instance.IsLocalGame())
                {
                    // Only the changed user's own client plays the change animation. The GM
                    // message below is queued on every client.
                    if (exTalentResult.userId == ownUserId)
                    {
                        yield return StartCoroutine(_ShowChangeWolf(exTalentResult.userId));

                    }
                    sb = new System.Text.StringBuilder();
                    SetGMMsgDayAndTalent("呪われし者");
                    sb.Append(joinMember[exTalentResult.userId].showGameName);
                    sb.Append("は襲撃され、【");
                    // The talent name comes from the fixed character id 2, not from anything in
                    // the result.
                    sb.Append(MasterCharacter.Instance.GetData(2).charaName);
                    sb.Append("】になりました");
                    reserveGmComment.Add(new ReserveGmComment(GameConst.TALENT_MASTER.NONE, exTalentResult.userId, 0, sb.ToString(), 0, 0, GameConst.PRIOIRY_GMMSG.CHANGE));
                }

            }
            else if (exTalentResult.exTalentKey == 6)
            {
                if (!TemporaryData.Instance.IsLocalGame())
                {
                    if (exTalentResult.userId == ownUserId)
                    {
                        yield return StartCoroutine(_ShowChangeFortune(exTalentResult.userId));

                    }
                    // The message text for this key is built by SetCommentFotrunePupilUpgrate
                    // instead of inline.
                    SetCommentFotrunePupilUpgrate(exTalentResult.userId);
                }
            }
            else if (exTalentResult.exTalentKey == 10 || exTalentResult.exTalentKey == 52)
            {
                // Keys 10 and 52 produce the same message.
                if (!TemporaryData.Instance.IsLocalGame())
                {
                    sb = new System.Text.StringBuilder();
                    SetGMMsgDayAndTalent("聖職者");
                    SetGMMsgDayAndTalentUserAndTarget(exTalentResult.userId, exTalentResult.targetUserId);
                    sb.Append("に聖なる護りをセットしました");
                    reserveGmComment.Add(new ReserveGmComment(GameConst.TALENT_MASTER.NONE, exTalentResult.userId, 0, sb.ToString(), 0, 0, GameConst.PRIOIRY_GMMSG.HOLYGUARD_SET));
                }
            }
            else if (exTalentResult.exTalentKey == 11)
            {
                if (!TemporaryData.Instance.IsLocalGame())
                {
                    // For this key the message is built by SetCommentHolyGuardInvoke from the
                    // target user id alone.
                    SetCommentHolyGuardInvoke(exTalentResult.targetUserId);
                }
            }
            else if (exTalentResult.exTalentKey == 14)
            {
                if (!TemporaryData.Instance.IsLocalGame())
                {
                    sb = new System.Text.StringBuilder();
                    SetGMMsgDayAndTalent("巫女");
                    sb.Append(joinMember[exTalentResult.userId].showGameName);
                    sb.Append("は自身に聖なる護りをセットしました");
                    reserveGmComment.Add(new ReserveGmComment(GameConst.TALENT_MASTER.NONE, exTalentResult.userId, 0, sb.ToString(), 0, 0, GameConst.PRIOIRY_GMMSG.HOLYGUARD_SET));
                }
            }
            else if (exTalentResult.exTalentKey == 15)
            {
                if (!TemporaryData.Instance.IsLocalGame())
                {
                    // As with key 11, the text is built by a helper that receives only the target
                    // user id.
                    SetCommentMikoGuardInvoke(exTalentResult.targetUserId);
                }
            }
            else if (exTalentResult.exTalentKey == 12)
            {
                if (!TemporaryData.Instance.IsLocalGame())
                {
                    sb = new System.Text.StringBuilder();
                    SetGMMsgDayAndTalent("狼少年");
                    SetGMMsgDayAndTalentUserAndTarget(exTalentResult.userId, exTalentResult.targetUserId);
                    sb.Append("を人狼に仕立て上げました。");
                    // Names the following night. For example, on day 3 the text reads 4日目.
                    sb.Append(currentTurnDay+1);
                    sb.Append("日目の夜に");
                    sb.Append(joinMember[exTalentResult.targetUserId].showGameName);
                    sb.Append("が占われると");
                    // This message always shows entry 1 of FORTUNERESULT_STR_ATGAME, whatever
                    // param holds.
                    sb.Append(GameConst.FORTUNERESULT_STR_ATGAME[1]);
                    sb.Append("とでます");
                    reserveGmComment.Add(new ReserveGmComment(GameConst.TALENT_MASTER.NONE, exTalentResult.userId, 0, sb.ToString(), 0, 0, GameConst.PRIOIRY_GMMSG.FORTUNE));
                }
            }
            else if (exTalentResult.exTalentKey == 19)
            {
                if (!TemporaryData.Instance.IsLocalGame())
                {
                    sb = new System.Text.StringBuilder();
                    SetGMMsgDayAndTalent("長老");
                    sb.Append(joinMember[exTalentResult.userId].showGameName);
                    sb.Append("は襲撃されましたが、一度目の襲撃なので死亡を回避しました");
                    reserveGmComment.Add(new ReserveGmComment(GameConst.TALENT_MASTER.NONE, exTalentResult.userId, 0, sb.ToString(), 0, 0, GameConst.PRIOIRY_GMMSG.FORTUNE));
                }
            }
            else if (exTalentResult.exTalentKey == 13)
            {
                // Key 13 queues nothing itself. It only sends the method into the curse-night
                // branch at the end.
                invokeWaraNoroi = true;
            }
            else if (exTalentResult.exTalentKey == 3)
            {
                if (!TemporaryData.Instance.IsLocalGame())
                {
                    sb = new System.Text.StringBuilder();
                    SetGMMsgDayAndTalent("ゾンビ");
                    SetGMMsgDayAndTalentUserAndTarget(exTalentResult.userId, exTalentResult.targetUserId);
                    sb.Append("を感染させました");
                    reserveGmComment.Add(new ReserveGmComment(GameConst.TALENT_MASTER.NONE, exTalentResult.userId, 0, sb.ToString(), 0, 0, GameConst.PRIOIRY_GMMSG.ZOMBIE));
                }

            }
            else if (exTalentResult.exTalentKey == 161)
            {
                sb = new System.Text.StringBuilder();
                SetGMMsgDayAndTalent("魔女");
                SetGMMsgDayAndTalentUserAndTarget(exTalentResult.userId, exTalentResult.targetUserId);
                sb.Append("に毒薬を使いました");
                reserveGmComment.Add(new ReserveGmComment(GameConst.TALENT_MASTER.NONE, exTalentResult.userId, 0, sb.ToString(), 0, 0, GameConst.PRIOIRY_GMMSG.FORTUNE));
            }
            else if (exTalentResult.exTalentKey == 162)
            {
                sb = new System.Text.StringBuilder();
                SetGMMsgDayAndTalent("魔女");
                SetGMMsgDayAndTalentUserAndTarget(exTalentResult.userId, exTalentResult.targetUserId);
                sb.Append("に蘇生薬を使いました");
                reserveGmComment.Add(new ReserveGmComment(GameConst.TALENT_MASTER.NONE, exTalentResult.userId, 0, sb.ToString(), 0, 0, GameConst.PRIOIRY_GMMSG.FORTUNE));
            }
            else if (exTalentResult.exTalentKey == 8)
            {
                // Focus moves to the revived member, the revive animation plays, and then the
                // comment is queued. The focus stays there until BackFocusMemberObject runs after
                // the loop.
                yield return StartCoroutine(FocusMemberObject(exTalentResult.userId));
                yield return StartCoroutine(stagePlayer.Revive(joinMember[exTalentResult.userId]));
                SetCommentRivival(exTalentResult.userId);
            }
            else if (exTalentResult.exTalentKey == 16)
            {
                if (!TemporaryData.Instance.IsLocalGame())
                {
                    // The sick animation plays only when the local user's own talent is a wolf
                    // talent, as judged by JrUtility.isTalentWolf.
                    if (JrUtility.isTalentWolf(ownTalentId))
                    {
                        yield return StartCoroutine(_ShowWolfSick());
                    }

                    sb = new System.Text.StringBuilder();
                    SetGMMsgDayAndTalent("病人");
                    sb.Append("病人が襲撃されたため、次の夜に襲撃ができません");
                    // This uses the overload that takes 0 in place of user ids, so the message is
                    // aimed at WOLF_ALL by talent alone.
                    reserveGmComment.Add(new ReserveGmComment(GameConst.TALENT_MASTER.WOLF_ALL, 0, 0, sb.ToString(), 0, 0, GameConst.PRIOIRY_GMMSG.FORTUNE));
                }
            }
            else if (exTalentResult.exTalentKey == 17)
            {
                sb = new System.Text.StringBuilder();
                SetGMMsgDayAndTalent("番犬");
                SetGMMsgDayAndTalentUserAndTarget(exTalentResult.userId, exTalentResult.targetUserId);
                sb.Append("を飼い主にしました");
                reserveGmComment.Add(new ReserveGmComment(GameConst.TALENT_MASTER.NONE, exTalentResult.userId, 0, sb.ToString(), 0, 0, GameConst.PRIOIRY_GMMSG.FORTUNE));
            }
            else if (exTalentResult.exTalentKey == 163)
            {
                sb = new System.Text.StringBuilder();
                SetGMMsgDayAndTalent("番犬");
                SetGMMsgDayAndTalentUserAndTarget(exTalentResult.userId, exTalentResult.targetUserId);
                sb.Append("を噛み殺しました");
                reserveGmComment.Add(new ReserveGmComment(GameConst.TALENT_MASTER.NONE, exTalentResult.userId, 0, sb.ToString(), 0, 0, GameConst.PRIOIRY_GMMSG.FORTUNE));
            }
            else if (exTalentResult.exTalentKey == 21)
            {
                sb = new System.Text.StringBuilder();
                SetGMMsgDayAndTalent("生霊");
                SetGMMsgDayAndTalentUserAndTarget(exTalentResult.userId, exTalentResult.targetUserId);
                sb.Append("にとりつきました");
                reserveGmComment.Add(new ReserveGmComment(GameConst.TALENT_MASTER.NONE, exTalentResult.userId, 0, sb.ToString(), 0, 0, GameConst.PRIOIRY_GMMSG.FORTUNE));
            }
            else if (exTalentResult.exTalentKey == (int)GameConst.EXTALENTKEY.WRAITH_COPY)
            {
                if (!TemporaryData.Instance.IsLocalGame())
                {
                    if (exTalentResult.userId == ownUserId)
                    {
                        // The copy animation plays only on the copying user's own client.
                        // SetCommentWraithCopy below runs on every non-local client.
                        yield return StartCoroutine(_ShowWraithCopy(exTalentResult.userId, exTalentResult.targetUserId, exTalentResult.param));

                    }
                    SetCommentWraithCopy(exTalentResult.userId, exTalentResult.targetUserId, exTalentResult.param);
                }
            }
            else if (exTalentResult.exTalentKey == 31)
            {
                // The win animation plays in every mode, but its comment is queued only in
                // non-local games.
                yield return StartCoroutine(_ShowWinSanta(exTalentResult.userId));
                if (!TemporaryData.Instance.IsLocalGame())
                {
                    SetCommentWinSanta(exTalentResult.userId);
                }
            }
            else if (exTalentResult.exTalentKey == 164)
            {
                sb = new System.Text.StringBuilder();
                SetGMMsgDayAndTalent("狩人");
                SetGMMsgDayAndTalentUserAndTarget(exTalentResult.userId, exTalentResult.targetUserId);
                sb.Append("を護衛していました");
                reserveGmComment.Add(new ReserveGmComment(GameConst.TALENT_MASTER.NONE, exTalentResult.userId, 0, sb.ToString(), 0, 0, GameConst.PRIOIRY_GMMSG.FORTUNE));
            }
            else if (exTalentResult.exTalentKey == 165)
            {
                sb = new System.Text.StringBuilder();
                SetGMMsgDayAndTalent("罠師");
                SetGMMsgDayAndTalentUserAndTarget(exTalentResult.userId, exTalentResult.targetUserId);
                sb.Append("を護衛していました");
                reserveGmComment.Add(new ReserveGmComment(GameConst.TALENT_MASTER.NONE, exTalentResult.userId, 0, sb.ToString(), 0, 0, GameConst.PRIOIRY_GMMSG.FORTUNE));
            }
            else if (exTalentResult.exTalentKey == 166)
            {
                sb = new System.Text.StringBuilder();
                SetGMMsgDayAndTalent("逃亡者");
                SetGMMsgDayAndTalentUserAndTarget(exTalentResult.userId, exTalentResult.targetUserId);
                sb.Append("の所へ逃げ込みました");
                reserveGmComment.Add(new ReserveGmComment(GameConst.TALENT_MASTER.NONE, exTalentResult.userId, 0, sb.ToString(), 0, 0, GameConst.PRIOIRY_GMMSG.FORTUNE));
            }
            else if (exTalentResult.exTalentKey == 167)
            {
                sb = new System.Text.StringBuilder();
                SetGMMsgDayAndTalent("暗殺者");
                SetGMMsgDayAndTalentUserAndTarget(exTalentResult.userId, exTalentResult.targetUserId);
                sb.Append("を暗殺しようとしました");
                reserveGmComment.Add(new ReserveGmComment(GameConst.TALENT_MASTER.NONE, exTalentResult.userId, 0, sb.ToString(), 0, 0, GameConst.PRIOIRY_GMMSG.FORTUNE));
            }
            else if (exTalentResult.exTalentKey == 168)
            {
                sb = new System.Text.StringBuilder();
                SetGMMsgDayAndTalent("医者");
                SetGMMsgDayAndTalentUserAndTarget(exTalentResult.userId, exTalentResult.targetUserId);
                sb.Append("に注射しました");
                reserveGmComment.Add(new ReserveGmComment(GameConst.TALENT_MASTER.NONE, exTalentResult.userId, 0, sb.ToString(), 0, 0, GameConst.PRIOIRY_GMMSG.FORTUNE));
            }
            else if (exTalentResult.exTalentKey == 7)
            {
                sb = new System.Text.StringBuilder();
                // realCharaId 28 chooses the 赤ずきん heading, and any other character gets the 蘇る人狼
                // heading. The body text is the same for both.
                if (joinMember[exTalentResult.userId].realCharaId == 28)
                {
                    SetGMMsgDayAndTalent("赤ずきん");
                }
                else
                {
                    SetGMMsgDayAndTalent("蘇る人狼");
                }
                sb.Append(joinMember[exTalentResult.userId].showGameName);
                sb.Append("は仮死しました");
                reserveGmComment.Add(new ReserveGmComment(GameConst.TALENT_MASTER.NONE, exTalentResult.userId, 0, sb.ToString(), 0, 0, GameConst.PRIOIRY_GMMSG.FORTUNE));
            }
        }
        // Returns the camera focus after any FocusMemberObject calls made in the loops above.
        yield return StartCoroutine(BackFocusMemberObject());

        bool isEnd = winGroupIds.Count > 0;

        if (invokeWaraNoroi)
        {
            // In local games the state is saved with OTHER_NIGHT_START before control passes to
            // ToLocalWaraNoroi. _EndNight is not started on either side of this branch.
            if (TemporaryData.Instance.IsLocalGame())
            {
                LocalSave(UserBreakData.BREAKSTATE.OTHER_NIGHT_START, LOCAL_SELECT_MODE.CURSE_NIGHT);
                ToLocalWaraNoroi(LOCAL_SELECT_MODE.CURSE_NIGHT);
            }
            else
            {
                // Turn progress is turned back on before SetToOtherNight hands control to the
                // other-night flow.
                enableTurnProgress = true;
                SetToOtherNight();
            }
        }
        else
        {
            // Started without yield, so this coroutine ends here while _EndNight goes on by
            // itself.
            StartCoroutine(_EndNight());
        }
    }

    /// <summary>
    /// Appends the heading line that opens every GM message. For example, on day 2 with the label
    /// 人狼 it writes "～～ 2日目 【人狼】 ～～" followed by a line break. The caller must have made a fresh sb
    /// first, because this method only appends.
    /// </summary>
    private void SetGMMsgDayAndTalent(string Talent)
    {
        sb.Append("～～ ");
        sb.Append(currentTurnDay);
        sb.Append("日目 【");
        sb.Append(Talent);
        sb.AppendLine("】 ～～");
    }

    /// <summary>
    /// Appends the acting user's name, は, and the target's name, with no line break. The caller
    /// then adds the action text, such as を占い「…」とでました. Both ids must be keys of joinMember.
    /// </summary>
    private void SetGMMsgDayAndTalentUserAndTarget(int userId, int targetUserId)
    {
        sb.Append(joinMember[userId].showGameName);
        sb.Append("は");
        sb.Append(joinMember[targetUserId].showGameName);
    }

    /// <summary>
    /// Coroutine that closes the night. In network games it first holds the client until the NIGHT
    /// check event for the current day is received, and the owner sends the queued GM comments
    /// during that wait. It then branches on whether any group has won: to the game-end flow, or to
    /// the next-day timer or local night-end check.
    /// </summary>
    IEnumerator _EndNight()
    {
        if (TemporaryData.Instance.IsNetworkGame())
        {
            
            ShowRoomLoading(true);
            // Registers the NIGHT check event for this day. The loop below polls
            // IsReceiveCheckEvent once per frame until it is received.
            AddCheckEvent((int)CallBackApi.CheckEventJsonData.Data.TYPE.NIGHT, currentTurnDay, 0, 0, 0, string.Empty, string.Empty);
            while (!IsReceiveCheckEvent((int)CallBackApi.CheckEventJsonData.Data.TYPE.NIGHT, currentTurnDay))
            {
                // Only the Photon owner sends. It sorts and sends the whole queue, then calls
                // photonSendEvent, on each pass of this wait loop, so these sends repeat once per
                // frame until the event arrives.
                if (photonOwner)
                {
                    // The comparison subtracts priorities, so comments are sent in ascending order
                    // of priority value, lowest first.
                    reserveGmComment.Sort((ReserveGmComment c1, ReserveGmComment c2) => { return c1.priority - c2.priority; });
                    for (int i = 0; i < reserveGmComment.Count; i++)
                    {
                        // The bitwise OR adds SHOW_IN_PREPARE while keeping any flags already set
                        // in exParam.
                        int exParam = reserveGmComment[i].exParam | (int)GameConst.COMMENT_FLAG.SHOW_IN_PREPARE;
                        SendCommentGM(reserveGmComment[i].targetTalentId, reserveGmComment[i].targetUserIds, false, reserveGmComment[i].photonTarget, reserveGmComment[i].message, exParam, -1, 0);
                    }
                    photonSendEvent((int)CallBackApi.CheckEventJsonData.Data.TYPE.NIGHT, currentTurnDay);
                }
                yield return null;
            }
            // The queue is cleared only on this network path, after the event has been received.
            reserveGmComment.Clear();
            ShowRoomLoading(false);
        }

        // Any entry in winGroupIds means the game has ended.
        bool isEnd = winGroupIds.Count > 0;
        if (isEnd)
        {
            // A local game for which CheckNightEndBeforeGameEnd returns true goes to the narration
            // check before the end screen. Every other ended game goes straight to
            // NextShowGameEnd.
            if (TemporaryData.Instance.IsLocalGame() && CheckNightEndBeforeGameEnd())
            {

                dialog_room_rule_local.SetCollider(false);

                // RemoveSelectPlayerIcon returns a duration in seconds, and the wait lasts exactly
                // that long before the narration starts.
                yield return new WaitForSeconds(RemoveSelectPlayerIcon());
                gmNarration.StartNavi(GMNarration.STATE.CHECK_ALLONCE_NIGHT_FORGAMEEND);
            }
            else
            {

                StartCoroutine(NextShowGameEnd());
            }
        }
        else
        {
            if (TemporaryData.Instance.IsNetworkGame())
            {
                ShowRoomLoading(true);
                // Waits until the NIGHT_END check event has been handled for each user. Only then
                // is the next-day timer armed.
                yield return StartCoroutine(execCheckEventEachUser((int)CallBackApi.CheckEventJsonData.Data.TYPE.NIGHT_END, currentTurnDay));
                enableTurnProgress = true;
                // Records when the wait for the next day began. For the owner, progressWaitNextDay
                // resets this to 0 after it sends the next-day RPC.
                timeProgressNextDay = Time.time;
                progressWaitNextDay();
            }
            else
            {
                // Non-network games that have not ended go through CheckNightEnd instead of the
                // server handshake.
                StartCoroutine(CheckNightEnd());
            }
        }

    }

    /// <summary>
    /// Plays the game-end presentation and then switches the room to the END state. In local games
    /// the player icons are removed before the end screen and restored after it, with the rule
    /// dialog's collider off during that time. The timer, turn progress and touch are re-enabled
    /// only at the very end.
    /// </summary>
    IEnumerator NextShowGameEnd()
    {

        if (TemporaryData.Instance.IsLocalGame())
        {
            dialog_room_rule_local.SetCollider(false);

            yield return new WaitForSeconds(RemoveSelectPlayerIcon());
        }

        yield return StartCoroutine(_ShowGameEnd());

        yield return new WaitForSeconds(0.2f);

        if (TemporaryData.Instance.IsLocalGame())
        {

            yield return new WaitForSeconds(ToSelectPlayerIcon(true));
            dialog_room_rule_local.SetCollider(true);
        }

        // The comment view slides back in after the end screen, followed by a one-second pause.
        yield return CommentViewFrameIn(0.55f, 0.0f);

        yield return new WaitForSeconds(1.0f);

        // END is set before the status, group and command-area updates below, so each of them sees
        // the final state.
        currentStateGame = STATE_GAME.END;

        UpdatePlayerStatus();
        CheckGroupExec(true);

        UpdateCommandArea();
        UpdatePlayerCount();

        execTimerTrigger = true;
        enableTurnProgress = true;
        EnableTouch(true);

    }

    /// <summary>
    /// Starts the next day. Only the Photon owner sends RPCs and theme comments, and every client
    /// sets enableNextTurn at the end.
    /// </summary>
    void progressWaitNextDay()
    {

        if (photonOwner)
        {
            foreach (RoomMemberObject member in joinMember.Values)
            {
                // Members with deadDay above 0 are skipped, so only living members get a theme.
                if (member.deadDay > 0) continue;

                if (member.actCharaId == 41)
                {
                    // Each living member with actCharaId 41 gets a word chosen by MasterThemeword
                    // from that member's tillThemeList. The word is sent by RPC and also posted as
                    // a room comment for the next day.
                    string themeWord = MasterThemeword.Instance.SelectWord(member.tillThemeList());

                    JrPhotonHandler.Instance.CallRPCNextTheme(member.userId, currentTurnDay + 1, themeWord);

                    string themeMessage = member.showGameName + "のお題は「" + themeWord + "」";
                    HttpConnecter.ConnectSendComment(TemporaryData.Instance.enterRoomId, 0, currentTurnDay + 1, themeMessage, 0, false, null, null, true);
                }
            }

            // The day length in seconds: ruleDayTime minutes plus 7 seconds. For example,
            // ruleDayTime 3 gives 3 × 60 + 7 = 187 seconds.
            addTurnDate = ruleDayTime * 60f + 7f;

            // The end time of the next day is the server time plus addTurnDate, sent as a
            // formatted string.
            JrPhotonHandler.Instance.CallRPCNextDay(ownUserId, currentTurnDay, TemporaryData.Instance.serverDateTime.AddSeconds(addTurnDate).ToString("yyyy/MM/dd HH:mm:ss"));
            timeProgressNextDay = 0;

        }

        enableNextTurn = true;
    }

    /// <summary>
    /// Coroutine that focuses one member and shows their role card. In local games it also builds
    /// the buddy lists for the main and sub characters; in network games both lists stay empty.
    /// </summary>
    IEnumerator _ShowRole(int targetUserId, bool moveDefault)
    {
        List<DialogRoomPrologCharacterBuddy.BuddyData> mainBuddiesData = new List<DialogRoomPrologCharacterBuddy.BuddyData>();
        List<DialogRoomPrologCharacterBuddy.BuddyData> subBuddiesData = new List<DialogRoomPrologCharacterBuddy.BuddyData>();

        if (TemporaryData.Instance.IsLocalGame())
        {
            foreach (RoomMemberObject member in joinMember.Values)
            {
                // Members with a user id of 0 or below, and the target member, are never listed as
                // buddies.
                if (member.userId <= 0) continue;
                if (member.userId == targetUserId) continue;

                if (isShowMainCharacter(targetUserId, member.userId))
                {
                    // The main list carries realCharaId and the sub list carries subCharaId. A
                    // member can appear in both lists if both checks pass.
                    mainBuddiesData.Add(new DialogRoomPrologCharacterBuddy.BuddyData(member.userId, member.showGameName, member.realCharaId));
                }

                if (isShowSubCharacter(targetUserId, member.userId))
                {
                    subBuddiesData.Add(new DialogRoomPrologCharacterBuddy.BuddyData(member.userId, member.showGameName, member.subCharaId));
                }
            }
        }

        yield return StartCoroutine(FocusMemberObject(targetUserId));

        yield return StartCoroutine(stageRole.ShowMainRole(joinMember[targetUserId].transform.position, moveDefault, mainCardPosition, joinMember[targetUserId].actCharaId, mainBuddiesData, joinMember[targetUserId].subCharaId, subBuddiesData, ()=> {
            // This callback runs from inside ShowMainRole. roleCard is updated only in network
            // games.
            if (TemporaryData.Instance.IsNetworkGame())
            {
                roleCard.SetInfo(joinMember[targetUserId].actCharaId, joinMember[targetUserId].subCharaId);
            }
       }));
    }

    /// <summary>
    /// Focuses the dead member, plays the death animation and marks them dead. One case is wrapped
    /// in __ShowStartSet and __ShowEndSet and passes 4 instead of 0 as the last argument to
    /// stagePlayer.Dead.
    /// </summary>
    IEnumerator _ShowDead(int reason, int deadUserId)
    {
        // That case needs all of the following: the local user is in joinMember and alive (deadDay
        // 0), their recorded talent for today is WOLF_INTELI, the reason is 31, the game is a
        // network game, and the day is after day 1.
        bool showInteliWolf = joinMember.ContainsKey(ownUserId) && joinMember[ownUserId].deadDay == 0 && joinMember[ownUserId].GetRecordTalentId(currentTurnDay) == GameConst.TALENT_MASTER.WOLF_INTELI && reason == 31 && TemporaryData.Instance.IsNetworkGame() && currentTurnDay > 1;

        if (showInteliWolf)
        {
            __ShowStartSet();
            yield return StartCoroutine(FocusMemberObject(deadUserId));
            yield return StartCoroutine(stagePlayer.Dead(joinMember[deadUserId], reason, currentTurnDay, 4));
            // ShowDead is called only after the death animation has completed.
            joinMember[deadUserId].ShowDead();
            yield return StartCoroutine(__ShowEndSet());
        }
        else
        {
            yield return StartCoroutine(FocusMemberObject(deadUserId));
            yield return StartCoroutine(stagePlayer.Dead(joinMember[deadUserId], reason, currentTurnDay, 0));
            joinMember[deadUserId].ShowDead();
        }
    }
}
