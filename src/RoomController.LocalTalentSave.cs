/*
 * Builds each player's private night dialog: it first plays any pending notices, then chooses up
 * to three command options and a message from that player's real role and the current day. The
 * chosen command then goes through ConfirmLocalTalent into SelectLocalTalent, which sets up target
 * picking and the back button. A per-player recap coroutine replays that player's special-talent
 * events, or shows a "nothing happened" dialog, before passing to the next player. The three
 * icon-position methods tween the member area and return how long the caller should wait.
 * LocalSave and LocalLoad write and restore a mid-game snapshot in UserBreakData, StartLocalLoad
 * resumes from the saved state, and CheckGroupExec refreshes the comment-group buttons and the
 * comment permission.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using ExitGames.Client.Photon;
using System.Linq;
using DG.Tweening;

/// <summary>
/// ルームを制御
/// </summary>
public partial class RoomController : SceneBehaviour
{
	#region コルーチン


	/// <summary>
	/// 個別でゲーム開始時の役職説明をする
	/// </summary>
	/// <returns>The role local explain.</returns>
	private IEnumerator _ShowRoleLocalBeforeTalent(int targetUserId)
	{
		//デフォルトなのか、特殊なのか、しゃべっているのかを制御する
		bool animDialog = true;
		// On day 2, a player whose talentDoneList holds the STEAL key sees the stolen notice
		// before any other notice or the role dialog.
		if(currentTurnDay == 2)
		{
			// Indexing joinMember with targetUserId expects that user to be in the room; a missing
			// key throws KeyNotFoundException.
			if(joinMember[targetUserId].talentDoneList.ContainsKey(GameConst.EXTALENTKEY.STEAL))
			{
				yield return StartCoroutine(_ShowStealed(targetUserId));
			}
		}
		
		//ゲートの役職を表示する前に先に通知しておきたいタレント系
		foreach(ExTalentData talentData in exTalentResults)
		{
			// Only wraith-copy and star-hack results owned by this player are announced here, each
			// followed by a 0.5 second pause; other result kinds are left for the recap in
			// _ShowCheckAllOnce.
			if(talentData.exTalentKey == (int)GameConst.EXTALENTKEY.WRAITH_COPY && talentData.userId == targetUserId)
			{
				yield return StartCoroutine(_ShowWraithCopy(talentData.userId,talentData.targetUserId,talentData.param));
				yield return new WaitForSeconds(0.5f);
			}
			else if(talentData.exTalentKey == (int)GameConst.EXTALENTKEY.STAR_HACK && talentData.userId == targetUserId)
			{
				yield return StartCoroutine(_ShowChangeFortune(talentData.userId));
				yield return new WaitForSeconds(0.5f);
			}
		}

		UpdatePlayerStatus(targetUserId);


		// realTalentId is used, not the shown character, so the options follow the player's actual
		// role.
		GameConst.TALENT_MASTER masterTalentId = joinMember[targetUserId].realTalentId;

		//選べるコマンド (個別で処理するので、targetUserIdで計算する)
		GameConst.TALENT_USE[] confirmTalentId = new GameConst.TALENT_USE[]{(GameConst.TALENT_USE)masterTalentId,GameConst.TALENT_USE.NONE,GameConst.TALENT_USE.NONE};
		//戻るボタンを表示するか
		bool showBack = false;
		//疑うコマンドを表示するかどうか
		bool doubt = true;

		bool dialogForWolf = false;

		List<TalentInfo> targetInfos = new List<TalentInfo>();
		int confirmTalentIndex = 0;
		int targetDay = currentTurnDay;
		//村人陣営では疑うを表示する
		if(masterTalentId == GameConst.TALENT_MASTER.VILLAGE){
			doubt = true;
		}
		//探偵は前日に発動
		if(masterTalentId == GameConst.TALENT_MASTER.PSYCHIC)
		{
			// The psychic's marks are drawn for the previous day, because that role reads
			// yesterday's execution; on day 3, for example, the marks come from day 2.
			targetDay = currentTurnDay - 1;
		}
		UpdateMemberMark(targetUserId,targetDay);

		sb = new StringBuilder();
		sb.Append("あなたは");	
		sb.Append(MasterCharacter.Instance.GetData(joinMember[targetUserId].actCharaId).charaName);	
		sb.AppendLine("です");
		sb.AppendLine();

		// On day 1 under the RANDOM fortune rule, a fortune role gets only an explanation. Its
		// command stays as the role's own command and doubt is turned off; SelectLocalTalent later
		// runs the random fortune for it.
		if(JrUtility.isTalentFortune(masterTalentId) && currentTurnDay == 1 && JrUtility.getRoomRules(ruleList,GameConst.RULEID.FORTUNE) == (int)GameConst.FORTUNE_RULE.RANDOM){
			sb.AppendLine("初日はランダムで占いが行われます");	
			doubt = false;
		} else if(masterTalentId == GameConst.TALENT_MASTER.HOLYGUARD || masterTalentId == GameConst.TALENT_MASTER.MIKOGUARD || masterTalentId == GameConst.TALENT_MASTER.MURDER){
			// Guards and the murderer get their command plus a NOUSE option only when
			// enableCommandEx allows it. Otherwise doubt stays true, and slot 0 is replaced by the
			// doubt command further down.
			if(enableCommandEx(targetUserId,confirmTalentId[0])){
				confirmTalentId[1] = GameConst.TALENT_USE.NOUSE;
				sb.Append(GameConst.TALENT_STR_MESSAGE[(int)masterTalentId]);	
				doubt = false;
				showBack = true;
			}
		} else if(masterTalentId == GameConst.TALENT_MASTER.WITCH){
			// The witch gets options only from day 2, and only while dayDeadElder is 0.
			if(currentTurnDay > 1 && dayDeadElder == 0)
			{
				Dictionary<GameConst.TALENT_USE, int> witchTargets = JrUtility.getWitchCount(joinMember[targetUserId].talentTargetList);
				// Options are added only for counts above zero. For example, poison 1, raise 0 and
				// nouse 1 give [WITCH_POISON, NOUSE, NONE], with the index ending at 2.
				if(witchTargets[GameConst.TALENT_USE.WITCH_NOUSE] > 0){
					if(witchTargets[GameConst.TALENT_USE.WITCH_POISON] > 0){
						confirmTalentId[confirmTalentIndex++] = GameConst.TALENT_USE.WITCH_POISON;
					}
					if(witchTargets[GameConst.TALENT_USE.WITCH_RAISE] > 0){
						confirmTalentId[confirmTalentIndex++] = GameConst.TALENT_USE.WITCH_RAISE;
					}
					confirmTalentId[confirmTalentIndex++] = GameConst.TALENT_USE.NOUSE;
					sb.Append(GameConst.TALENT_STR_MESSAGE[(int)masterTalentId]);
					doubt = false;
					showBack = true;
				}
			}
		} else if(masterTalentId == GameConst.TALENT_MASTER.DOG){
			// On day 1 the dog's only command is choosing an owner and no back button is offered.
			// From day 2 it may bite, with NOUSE as the second option.
			if(currentTurnDay == 1){
				confirmTalentId[0] = GameConst.TALENT_USE.DOG_OWNER;
				sb.Append("一人だけ飼い主にする事が出来ます");	
				doubt = false;
			} else if(enableCommandEx(targetUserId,GameConst.TALENT_USE.DOG_BITE)){
				confirmTalentId[0] = GameConst.TALENT_USE.DOG_BITE;
				confirmTalentId[1] = GameConst.TALENT_USE.NOUSE;
				sb.Append("飼い主をかみ殺す事が出来ます");	
				doubt = false;
				showBack = true;
			}
		}
		//人狼陣営
		else if(JrUtility.isTalentWolf(masterTalentId))
		{
			//何人残っているか
			int checkReminds = 0;
			// tenseWolfId is set only from day 2 and only by a living WOLF_TALENTED member; a
			// non-zero value later unlocks the option of not attacking.
			int tenseWolfId = 0;
			bool enableRade = enableCommandEx(targetUserId,GameConst.TALENT_USE.RADE);
			foreach(RoomMemberObject roomObject in joinMember.Values)
			{
				// Dead members and non-wolves are skipped. checkReminds therefore counts every
				// living wolf, including the acting one.
				if(roomObject.deadDay > 0)
				{
					continue;
				}
				//人狼だけ
				if(!JrUtility.isTalentWolf(roomObject.realTalentId))
				{
					continue;
				}
				checkReminds++;
				//生きている間は
				if(roomObject.realTalentId == GameConst.TALENT_MASTER.WOLF_TALENTED && currentTurnDay > 1){
					tenseWolfId = roomObject.userId;
				}
				//自分は除外
				if(roomObject.userId == ownUserId)
				{
					// Members whose id equals ownUserId are left out of targetInfos, but they are
					// still counted in checkReminds and can still set tenseWolfId.
					continue;
				}

				//人狼陣営の人だけ選択肢を作る

				if(roomObject.talentTargetList.ContainsKey(currentTurnDay)){
					// A fellow wolf that has a first choice recorded for today becomes one
					// TalentInfo entry; a recorded second choice is added to that same entry
					// rather than as a new one.
					if(roomObject.talentTargetList[currentTurnDay].useTalent1.useTalentId != GameConst.TALENT_USE.NONE)
					{
						TalentInfo talentInfo = new TalentInfo(
							currentTurnDay,
							roomObject.talentTargetList[currentTurnDay].useTalent1.useTalentId,
							roomObject.talentTargetList[currentTurnDay].useTalent1.targetUserId,
							roomObject.talentTargetList[currentTurnDay].useTalent1.targetUserName,
							roomObject.talentTargetList[currentTurnDay].useTalent1.execParam,
							roomObject.realCharaId,
							roomObject.showGameName,
							0
							);
						if(roomObject.talentTargetList[currentTurnDay].useTalent2.useTalentId != GameConst.TALENT_USE.NONE)
						{
							talentInfo.AddTalent(roomObject.talentTargetList[currentTurnDay].useTalent2.useTalentId,
								roomObject.talentTargetList[currentTurnDay].useTalent2.targetUserId,
								roomObject.talentTargetList[currentTurnDay].useTalent2.targetUserName,
								roomObject.talentTargetList[currentTurnDay].useTalent2.execParam,
								0
							);
						}
						targetInfos.Add(talentInfo);
					}
				}
				else
				{
					// A wolf with no record for today still gets an entry, with NONE and an empty
					// target name, so every counted fellow wolf shows in the list.
					targetInfos.Add(new TalentInfo(currentTurnDay,GameConst.TALENT_USE.NONE,0,string.Empty,0,roomObject.realCharaId,roomObject.showGameName,0));
				}
			}

			if(enableRade){
				// On day 1 the message uses the normal wolf text plus a highlighted instruction
				// naming master player entry 3001 as the attack target.
				if(currentTurnDay <= 1){
					sb.Append(GameConst.TALENT_STR_MESSAGE[(int)GameConst.TALENT_MASTER.WOLF_NORMAL]);
					sb.AppendLine();
					sb.Append("[FFE400]初日は");
					sb.Append(MasterPlayer.Instance.GetData(3001).playerName);
					sb.Append("を襲撃してください");
				} else {
					sb.Append(GameConst.TALENT_STR_MESSAGE[(int)masterTalentId]);
				}
				// RADE always takes the next free slot. The greedy wolf can add a second pick from
				// day 2 when enableTalentSelectSecond allows it, and a back button is then
				// offered.
				confirmTalentId[confirmTalentIndex++] = GameConst.TALENT_USE.RADE;
				//欲望
				if(masterTalentId == GameConst.TALENT_MASTER.WOLF_GREED && currentTurnDay > 1 && joinMember[targetUserId].enableTalentSelectSecond(currentTurnDay))
				{
					confirmTalentId[confirmTalentIndex++] = GameConst.TALENT_USE.WOLF_GOUYOKU;
					showBack = true;
				}
				//生きている間は
				if(tenseWolfId > 0)
				{
					sb.AppendLine();
					sb.Append("能ある人狼が生きている間は襲撃しない事もできます");
					confirmTalentId[confirmTalentIndex++] = GameConst.TALENT_USE.WOLF_TALENTED_SILENT;
					showBack = true;
				}
			}

			// The revive wolf's feign-death option appears only from day 2, while its
			// suspended-death status is RESERVE and enableCommandEx allows the command.
			if(masterTalentId == GameConst.TALENT_MASTER.WOLF_RIVIVE && currentTurnDay > 1 && joinMember[targetUserId].deadSuspendedStatus == GameConst.SUSPENDDEADSTATUS.RESERVE){
				if(enableCommandEx(targetUserId,GameConst.TALENT_USE.WOLF_RIVIVE_FAKE))
				{
					confirmTalentId[confirmTalentIndex++] = GameConst.TALENT_USE.WOLF_RIVIVE_FAKE;
					showBack = true;
				}
			}

			//誰も襲撃できないか
			if(!enableRade){
				sb.Append("病人を襲撃したため今夜は襲撃できません\n気になるプレイヤーを他の人狼に伝える事ができます");
				confirmTalentIndex = 0;
				confirmTalentId[confirmTalentIndex] = GameConst.TALENT_USE.LOCAL_ATTEND_WOLF;
				confirmTalentId[1] = GameConst.TALENT_USE.NONE;
				confirmTalentId[2] = GameConst.TALENT_USE.NONE;
			}
			// The wolf-specific dialog with the fellow wolves' choices is used only when more than
			// one wolf is alive. Wolves never get the doubt command.
			dialogForWolf = checkReminds > 1;
			doubt = false;
		}
		//プレゼント
		else if(masterTalentId == GameConst.TALENT_MASTER.PRESENT)
		{
			//生存者がプレゼントを１控えていたら、ダイアログを表示する
			bool remindPresent = false;
			foreach(RoomMemberObject checkObject in joinMember.Values)
			{
				// The OR-accumulation makes remindPresent true if any other living member has not
				// been given a present yet.
				remindPresent |= (checkObject.userId != ownUserId && checkObject.deadDay == 0 && !checkObject.isPresented);
			}
			if(remindPresent)
			{
				sb.Append(GameConst.TALENT_STR_MESSAGE[(int)GameConst.TALENT_MASTER.PRESENT]);	
				doubt = false;
			}
			else
			{
				sb.AppendLine("全員にプレゼントを贈り終えています。");
				//疑うを表示する
				doubt = true;
			}
		}
		//その他は普通にタレントしたら次へ
		else if(masterTalentId != GameConst.TALENT_MASTER.VILLAGE && enableCommandEx(targetUserId,confirmTalentId[0])){
			sb.Append(GameConst.TALENT_STR_MESSAGE[(int)masterTalentId]);	
			doubt = false;
		}

		//疑うフラグ
		if(doubt){
			// Doubt overwrites only slot 0; slots 1 and 2 keep whatever a branch put there.
			confirmTalentId[0] = GameConst.TALENT_USE.LOCAL_DOUBT_WOLF;
			sb.Append("プレイヤーの中から一番人狼だと思うプレイヤーを選んでください");	
		}

		if(dialogForWolf){
			dialog_talentSelect.SetInfoForWolf(joinMember[targetUserId].actCharaId,joinMember[targetUserId].transform.position,confirmTalentId[0],confirmTalentId[1],confirmTalentId[2],sb.ToString(),targetInfos);
		} else {
			dialog_talentSelect.SetInfo(joinMember[targetUserId].actCharaId,joinMember[targetUserId].transform.position,confirmTalentId[0],confirmTalentId[1],confirmTalentId[2],sb.ToString());
		}
		if(animDialog)
		{
			// The handler is assigned only after the open animation finishes. Because it is
			// assigned with "=", it replaces the handler from a previous player, and it captures
			// this player's role, id and showBack for ConfirmLocalTalent.
			yield return StartCoroutine(dialog_talentSelect.OpenAnimDialog());
		}
		else
		{
			stageRole.HideAll();
			dialog_talentSelect.OpenDialog();
		}


		dialog_talentSelect.talentAction = delegate(GameConst.TALENT_USE i) {
			ConfirmLocalTalent(i,masterTalentId,targetUserId,showBack);
		};
	}

	/// <summary>
	/// Replays the special-talent results that concern this player, such as the talisman, star
	/// hack, gekizo, a present received or a wraith copy. If none apply, it shows a dialog and
	/// waits until the player closes it. In both cases it then clears the marks and asks for the
	/// next player.
	/// </summary>
	private IEnumerator _ShowCheckAllOnce(int targetUserId){
		bool showEx = false;
		foreach(ExTalentData talentData in exTalentResults)
		{
			if(talentData.exTalentKey == (int)GameConst.EXTALENTKEY.MANEKI && talentData.userId == targetUserId)
			{
				showEx = true;
				yield return StartCoroutine(_ShowChangeWolfLocal(talentData.userId));
			}
			else if(talentData.exTalentKey == (int)GameConst.EXTALENTKEY.STAR_HACK && talentData.userId == targetUserId)
			{
				showEx = true;
				yield return StartCoroutine(_ShowChangeFortune(talentData.userId));
			}
			else if(talentData.exTalentKey == (int)GameConst.EXTALENTKEY.GEKIZO && talentData.userId == targetUserId)
			{
				showEx = true;
				yield return StartCoroutine(_ShowFortune(talentData.targetUserId,GameConst.TALENT_USE.WOLF_INTELI,talentData.param));
			}
			else if(talentData.exTalentKey == (int)GameConst.EXTALENTKEY.PRESENT && talentData.targetUserId == targetUserId)
			{
				showEx = true;
				joinMember[targetUserId].AddNguiOffset(100);
				yield return StartCoroutine(_ShowPresent(talentData.targetUserId,StagePlayer.SHOWTYPE.RECEIVE));
				joinMember[targetUserId].ClearNguiOffset();
			}
			else if(talentData.exTalentKey == (int)GameConst.EXTALENTKEY.WRAITH_COPY && talentData.userId == targetUserId)
			{
				showEx = true;
				yield return StartCoroutine(_ShowWraithCopy(talentData.userId,talentData.targetUserId,talentData.param));
			}
		}

		if(!showEx)
		{
			int targetCharaId = joinMember[targetUserId].actCharaId;
			// A player whose character was stolen but is marked isStealedButShowRemain is shown
			// with the character they started with.
			if(joinMember[targetUserId].isStealedButShowRemain)
			{
				targetCharaId = joinMember[targetUserId].startActCharaid;
			}

			sb = new StringBuilder();
			sb.Append("あなたのまわりでは何も起きていません");
			dialog_talentSelect.SetInfo(targetCharaId,joinMember[targetUserId].transform.position,GameConst.TALENT_USE.NONE,GameConst.TALENT_USE.NONE,GameConst.TALENT_USE.NONE,sb.ToString());
			yield return StartCoroutine(dialog_talentSelect.OpenAnimDialog());
			// The dialog buttons are all NONE, so any tap on them only clears enumWait. The while
			// loop yields once per frame until that happens.
			dialog_talentSelect.talentAction = delegate(GameConst.TALENT_USE i) {
				enumWait = false;
			};
			enumWait = true;
			while(enumWait)
			{
				yield return null;
			}
		}

		

		// Passing user 0 to UpdateMemberMark before handing over keeps this player's marks from
		// showing to the next player.
		UpdateMemberMark(0,currentTurnDay);

		ToNextPlayer(GMNarration.STATE.SELECT_NEXT_SHORT);
	}

	#endregion

	#region public function

	/// <summary>
	/// The feign-death command first asks for a yes/no confirmation. Yes continues to
	/// SelectLocalTalent, and No reopens the talent dialog without recording anything. Every other
	/// command goes to SelectLocalTalent at once.
	/// </summary>
	private void ConfirmLocalTalent(GameConst.TALENT_USE selectUseTalent, GameConst.TALENT_MASTER masterTalentId,int targetUserId,bool showBack)
	{
		if(selectUseTalent == GameConst.TALENT_USE.WOLF_RIVIVE_FAKE)
		{
			dialog_roomForward.ShowDialog("仮死状態になりますか",
				DialogRoomForward.ButtonText.YES,
				DialogRoomForward.ButtonText.NO,
				delegate(){
					StartCoroutine(SelectLocalTalent(selectUseTalent, masterTalentId, targetUserId, showBack));
				},
				delegate(){
					dialog_talentSelect.OpenDialog();
				}
			);
		}
		else
		{
			StartCoroutine(SelectLocalTalent(selectUseTalent, masterTalentId, targetUserId, showBack));
		}
	}

	private IEnumerator SelectLocalTalent(GameConst.TALENT_USE selectUseTalent, GameConst.TALENT_MASTER masterTalentId,int targetUserId,bool showBack)
	{
		//疑うのメッセージにするか
		GameConst.TALENT_USE useTalentId = selectUseTalent;
		// NOUSE is stored as LOCAL_DOUBT_WOLF, so declining a role's command still leads into the
		// doubt selection.
		if(useTalentId == GameConst.TALENT_USE.NOUSE)
		{
			useTalentId = GameConst.TALENT_USE.LOCAL_DOUBT_WOLF;
		}
		//探偵は前日の処刑を確認する処理
		if(masterTalentId == GameConst.TALENT_MASTER.PSYCHIC && currentTurnDay > 1 && dayDeadElder == 0)
		{
			// From day 2, while dayDeadElder is 0, the psychic sees the psychic result if anyone
			// was executed or is in totuUserIds. Otherwise a "no execution" notice is shown for 5
			// seconds.
			if(executionUserIds.Count + totuUserIds.Count > 0){
				yield return StartCoroutine(_ShowPsychic());
			}				
			else {
				
				dialog_system.ShowDialog("処刑された人はいませんでした",-112f,5f,true);
				yield return new WaitForSeconds(5.0f);			
			}
			// ToSelectPlayerIcon sets LOCAL_SELECT and returns the tween time to wait. The state
			// is then overwritten with NIGHT, and the command becomes doubt, since the role's own
			// action is already finished.
			yield return new WaitForSeconds(ToSelectPlayerIcon(false));
			useTalentId = GameConst.TALENT_USE.LOCAL_DOUBT_WOLF;
			currentStateGame = STATE_GAME.NIGHT;
		}
		//初日はランダムで占いを行う
		else if(JrUtility.isUseTalentFortune(useTalentId) && currentTurnDay == 1 && JrUtility.getRoomRules(ruleList,GameConst.RULEID.FORTUNE) == (int)GameConst.FORTUNE_RULE.RANDOM)
		{
			// This is the selection side of the day-1 RANDOM fortune rule: the random result is
			// shown first, and the player then only picks a doubt target.
			yield return StartCoroutine(_ShowRandomFortune(useTalentId));
			yield return new WaitForSeconds(ToSelectPlayerIcon(false));
			useTalentId = GameConst.TALENT_USE.LOCAL_DOUBT_WOLF;
			currentStateGame = STATE_GAME.NIGHT;
		}

		// currentUseTalentId holds the command the following player-icon taps act on; it is set
		// before CheckMemberSelected and the wolf check below read it.
		currentUseTalentId = useTalentId;

		CheckMemberSelected(targetUserId,useTalentId);
		SetWarning_System(GameConst.WARNING_SYSTEM.TALENT);

		//1日目から人狼がいるため必要
		if(currentTurnDay == 1 && JrUtility.isUseTalentWolf(currentUseTalentId)){
			// On day 1 a wolf command first runs _ToTargetLeader before touch input is enabled.
			yield return StartCoroutine(_ToTargetLeader());
		}
		dialog_room_rule_local.SetCollider(true);
		EnableTouch(true);
		btn_talent_back.gameObject.SetActive(showBack);
		// Back undoes a greedy wolf's second pick through CancelTalent when greedWolfSelectTwice
		// is set. It then hides itself, clears the warning and reopens the talent dialog so the
		// player can choose again.
		btn_talent_back.EntryTapAction(delegate() {
		},delegate() {
			if(greedWolfSelectTwice)
			{
				joinMember[ownUserId].CancelTalent(currentTurnDay);
				greedWolfSelectTwice = false;
			}
			btn_talent_back.gameObject.SetActive(false);
			SetWarning_System(GameConst.WARNING_SYSTEM.NONE);
			dialog_talentSelect.OpenDialog();
		});
	}

	/// <summary>
	/// プレイヤーアイコンを選ぶ位置へ移動
	/// </summary>
	private float ToSelectPlayerIcon(bool enableTouch)
	{
		float localTime = 0.0f;
		// The tween runs only when the area is not already in SELECT. It lasts 0.3 seconds, and
		// 0.2 seconds of slack are added, so the caller waits 0.5 seconds, or 0 if the area is
		// already there.
		if(localSelectInScreen != LOCAL_PLAYERS_POS.SELECT)
		{
			localTime = 0.3f;
			memberArea.transform.DOLocalMoveY(270.0f,localTime).SetEase(AcValue.moveEase).OnUpdate(delegate {
				// The player counter follows the tween each frame, staying 122 units above the
				// member area; at the final Y of 270 it sits at 392.
				count_player.transform.localPosition = Utility.setVectorY(count_player.transform.localPosition,memberArea.transform.localPosition.y + 122.0f);
			});
			dialog_room_rule_local.SetCollider(false);
			dialog_room_rule_local.OpenDialog();
			dialog_room_rule_local.FrameIn(localTime);

			localSelectInScreen = LOCAL_PLAYERS_POS.SELECT;

			localTime += 0.2f;
		}
		// The state and touch are set even when no tween ran.
		currentStateGame = STATE_GAME.LOCAL_SELECT;
		EnableTouch(enableTouch);
		return localTime;
	}

	/// <summary>
	/// Moves the member area down out of view and frames out the rule panel. It returns 0.5
	/// seconds, or 0 if the area is already OUTSCREEN, and it always switches to LOCAL_NAVI with
	/// touch off.
	/// </summary>
	private float RemoveSelectPlayerIcon()
	{
		float localTime = 0.0f;
		if(localSelectInScreen != LOCAL_PLAYERS_POS.OUTSCREEN)
		{
			localTime = 0.3f;
			memberArea.transform.DOLocalMoveY(-850.0f,localTime).SetEase(AcValue.moveEase).OnUpdate(delegate {
				count_player.transform.localPosition = Utility.setVectorY(count_player.transform.localPosition,memberArea.transform.localPosition.y + 117.0f);
			});
			dialog_room_rule_local.FrameOut(localTime);

			localSelectInScreen = LOCAL_PLAYERS_POS.OUTSCREEN;

			localTime += 0.2f;
		}
		currentStateGame = STATE_GAME.LOCAL_NAVI;
		EnableTouch(false);
		return localTime;
	}

	/// <summary>
	/// Returns the area to its STAGE height with the same 0.5 or 0 second timing. Unlike the other
	/// two position methods, it leaves the game state and touch alone.
	/// </summary>
	private float ToDefaultPlayerIcon()
	{
		float localTime = 0.0f;
		if(localSelectInScreen != LOCAL_PLAYERS_POS.STAGE)
		{
			localTime = 0.3f;
			memberArea.transform.DOLocalMoveY(-350.0f,localTime).SetEase(AcValue.moveEase).OnUpdate(delegate {
				count_player.transform.localPosition = Utility.setVectorY(count_player.transform.localPosition,memberArea.transform.localPosition.y + 117.0f);
			});
			dialog_room_rule_local.FrameOut(localTime);
			localSelectInScreen = LOCAL_PLAYERS_POS.STAGE;

			localTime += 0.2f;
		}
		return localTime;
	}

	/// <summary>
	/// 途中セーブ
	/// </summary>
	private void LocalSave(UserBreakData.BREAKSTATE state)
	{
		// Saves with no pending select mode.
		LocalSave(state,LOCAL_SELECT_MODE.NONE);
	}

	private void LocalSave(UserBreakData.BREAKSTATE state,LOCAL_SELECT_MODE nextSelectMode)
	{
		// The snapshot is cleared first, so memberDatas, which is appended to below, holds only
		// this save's entries.
		UserBreakData.Instance.mBreakData.Clear();
		UserBreakData.Instance.mBreakData.state = state;
		UserBreakData.Instance.mBreakData.localPlayCount = localPlayCount;
		UserBreakData.Instance.mBreakData.turnDay = currentTurnDay;

		UserBreakData.Instance.mBreakData.showStealStage = true;
		UserBreakData.Instance.mBreakData.daySickWolf = daySickWolf;
		UserBreakData.Instance.mBreakData.dayDeadElder = dayDeadElder;
		UserBreakData.Instance.mBreakData.firstDeadPlayer = firstDeadPlayer;
		UserBreakData.Instance.mBreakData.playerCount = joinMember.Count;

		UserBreakData.Instance.mBreakData.enableSkipForRule = gmNarration.enableSkipForRule;
		UserBreakData.Instance.mBreakData.nextSelectMode = (int)nextSelectMode;

		UserBreakData.Instance.mBreakData.executionUserIds = executionUserIds;
		UserBreakData.Instance.mBreakData.dayDeadUserIds = dayDeadUserIds;
		UserBreakData.Instance.mBreakData.attackedUserIds = attackedUserIds;
		UserBreakData.Instance.mBreakData.exTalentResults = exTalentResults;

		// Each member appends its records to one flat list, in joinMember's enumeration order;
		// LocalLoad reads them back in that same sequence.
		foreach(RoomMemberObject roomMemberObject in joinMember.Values)
		{
			UserBreakData.Instance.mBreakData.memberDatas.AddRange(roomMemberObject.GetSaveData());
		}

		//ルール情報の更新						
		UserBreakData.Instance.mBreakData.ruleSet.Copy(UserRule.Instance.currentRule);
		//保存
		UserBreakData.Instance.Save(true);
	}

	/// <summary>
	/// 途中セーブから読み込み
	/// </summary>
	private void LocalLoad()
	{
		// LocalLoad expects the game to be rebuilt from the saved data alone. It restores counters
		// and rules, rebuilds every member, copies the id lists, and then starts the turn
		// sequence.
		UserBreakData.Instance.LoadAll();

		localPlayCount = UserBreakData.Instance.mBreakData.localPlayCount;
		currentTurnDay = UserBreakData.Instance.mBreakData.turnDay;
		daySickWolf		 = UserBreakData.Instance.mBreakData.daySickWolf;
		dayDeadElder	 = UserBreakData.Instance.mBreakData.dayDeadElder;
		firstDeadPlayer	 = UserBreakData.Instance.mBreakData.firstDeadPlayer;

		gmNarration.SetEnableSkip(UserBreakData.Instance.mBreakData.enableSkipForRule);
		UserRule.Instance.currentRule.Copy(UserBreakData.Instance.mBreakData.ruleSet);
		// The rules are copied back before members are rebuilt, and SetTemporaryFromRules is given
		// the restored rule set.
		JrUtility.SetTemporaryFromRules(UserRule.Instance.currentRule);

		currentAliveNum = 0;
		currentJoinNum = 0;

		int checkIndex = 0;
		// playerCount controls how many member objects are rebuilt. checkIndex is passed by ref,
		// so each LoadSaveData call continues where the previous one stopped in memberDatas.
		for(int i = 0;i < UserBreakData.Instance.mBreakData.playerCount;i++)
		{
			RoomMemberObject roomMemberObject = GetMemberObject();
			roomMemberObject.LoadSaveData(gameObject,UserBreakData.Instance.mBreakData.memberDatas,ref checkIndex);

			// Every rebuilt member is added to joinMember; Dictionary.Add throws if two saved
			// members share a userId.
			joinMember.Add(roomMemberObject.userId,roomMemberObject);
			// Only ids above 0 count as participants, and of those only members with deadDay 0
			// count as alive.
			if(roomMemberObject.userId > 0){
				currentJoinNum++;
				if(roomMemberObject.deadDay == 0){
					currentAliveNum++;
				}
			}
		}

		// New collections are built from the saved ones, so later changes during play do not alter
		// the loaded snapshot.
		executionUserIds = new List<int>(UserBreakData.Instance.mBreakData.executionUserIds);
		dayDeadUserIds = new List<int>(UserBreakData.Instance.mBreakData.dayDeadUserIds);
		attackedUserIds = new Dictionary<int, int>(UserBreakData.Instance.mBreakData.attackedUserIds);
		exTalentResults = new List<ExTalentData>(UserBreakData.Instance.mBreakData.exTalentResults);

		SetTurnStartSequence(false);
	}

	/// <summary>
	/// ローカルロード区間から始める
	/// </summary>
	private void StartLocalLoad()
	{
		// Each saved state sets its matching background with zero duration, then re-enters the
		// step it was saved at. Both OTHER_*_START states resume through ToLocalWaraNoroi with the
		// saved select mode; a state not listed here starts nothing.
		switch(UserBreakData.Instance.mBreakData.state){
			case UserBreakData.BREAKSTATE.PROLOG_START:
				StartCoroutine(ChangeBgDate(RoomBg.STATE_BG.DAY,0.0f));
				StartCoroutine(_ToEndCheckCharacter());
			break;
			case UserBreakData.BREAKSTATE.PROLOG_END:
				StartCoroutine(ChangeBgDate(RoomBg.STATE_BG.EVENING,0.0f));
				StartCoroutine(_ToTalentLocal());
			break;
			case UserBreakData.BREAKSTATE.DAY_START:
				StartCoroutine(ChangeBgDate(RoomBg.STATE_BG.DAY,0.0f));
				StartCoroutine(_ShowStartDayLocal());
			break;
			case UserBreakData.BREAKSTATE.VOTE_START:
				StartCoroutine(ChangeBgDate(RoomBg.STATE_BG.DAY,0.0f));
				StartCoroutine(_ToVoteLocal());
			break;
			case UserBreakData.BREAKSTATE.VOTE_END:
				StartCoroutine(ChangeBgDate(RoomBg.STATE_BG.EVENING,0.0f));
				StartCoroutine(_ToEndVote());
			break;
			case UserBreakData.BREAKSTATE.OTHER_EVENING_START:
				StartCoroutine(ChangeBgDate(RoomBg.STATE_BG.EVENING,0.0f));
				ToLocalWaraNoroi((LOCAL_SELECT_MODE)UserBreakData.Instance.mBreakData.nextSelectMode);
			break;
			case UserBreakData.BREAKSTATE.OTHER_EVENING_END:
				StartCoroutine(ChangeBgDate(RoomBg.STATE_BG.EVENING,0.0f));
				_ToEndOtherLocalEvening();
			break;
			case UserBreakData.BREAKSTATE.TALENT_START:
				StartCoroutine(ChangeBgDate(RoomBg.STATE_BG.EVENING,0.0f));
				StartCoroutine(_ToTalentLocal());
			break;
			case UserBreakData.BREAKSTATE.TALENT_END:
				StartCoroutine(ChangeBgDate(RoomBg.STATE_BG.NIGHT,0.0f));
				StartCoroutine(_ToEndTalent());
			break;
			case UserBreakData.BREAKSTATE.OTHER_NIGHT_START:
				StartCoroutine(ChangeBgDate(RoomBg.STATE_BG.MIDNIGHT,0.0f));
				ToLocalWaraNoroi((LOCAL_SELECT_MODE)UserBreakData.Instance.mBreakData.nextSelectMode);
			break;
			case UserBreakData.BREAKSTATE.OTHER_NIGHT_END:
				StartCoroutine(ChangeBgDate(RoomBg.STATE_BG.MIDNIGHT,0.0f));
				_ToEndOtherLocalNight();
			break;
			case UserBreakData.BREAKSTATE.CHECK_ALLONCE_NIGHT:
				StartCoroutine(ChangeBgDate(RoomBg.STATE_BG.MIDNIGHT,0.0f));
				gmNarration.StartNavi(GMNarration.STATE.CHECK_ALLONCE_NIGHT);
			break;
		}
	}

	private void DestroyLocalSave()
	{
		UserBreakData.Instance.Delete();
	}

	private void CheckGroupExec(bool enableChangeGroup = true){
		// The group-switch buttons show only when more than one comment group is enabled, the
		// caller allows switching, and the game has not ended.
		btn_change_comment_group_village.gameObject.SetActive(enableCommentGroups.Count > 1 && enableChangeGroup && currentStateGame != STATE_GAME.END);
		btn_change_comment_group_wolf.gameObject.SetActive(enableCommentGroups.Count > 1 && enableChangeGroup && currentStateGame != STATE_GAME.END);

		// The button for the current group is drawn selected and its second SetActive argument is
		// false, while the other group's button gets true.
		btn_change_comment_group_village.GetComponent<NGUIButton>().SetActive(true,currentCommentGroupId != GameConst.COM_GROUP.VILLAGE);
		btn_change_comment_group_wolf.GetComponent<NGUIButton>().SetActive(true,currentCommentGroupId != GameConst.COM_GROUP.WOLF);
		btn_change_comment_group_village.GetComponent<NGUIButton>().SetSelected(currentCommentGroupId == GameConst.COM_GROUP.VILLAGE);
		btn_change_comment_group_wolf.GetComponent<NGUIButton>().SetSelected(currentCommentGroupId == GameConst.COM_GROUP.WOLF);

		if(currentCommentGroupId == GameConst.COM_GROUP.ALL)
		{
			enableComment = true;
		}
		else if(currentCommentGroupId == GameConst.COM_GROUP.VILLAGE)
		{
			// The village group needs a living participant. The wolf group also needs a character
			// with boardJinrow above 0 that is either alive or suspended. The grave group is for
			// watchers and the dead.
			enableComment = isAlive && joinGame;
		}
		else if(currentCommentGroupId == GameConst.COM_GROUP.WOLF)
		{
			//生きていて、参加者で、おおかみで、生きているか活動休止中
			enableComment = joinGame && MasterCharacter.Instance.GetData(ownActCharaId).boardJinrow > 0 && (isAlive || joinMember[ownUserId].deadSuspendedStatus == GameConst.SUSPENDDEADSTATUS.SUSPEND);
		}
		else if(currentCommentGroupId == GameConst.COM_GROUP.GRAVE)
		{
			enableComment = !joinGame || !isAlive;
		}

		// Watchers lose comments when the room's watcher-comment rule is 0, or in a world game,
		// whatever group they are in.
		if(!joinGame)
		{
			//見学者の発言設定がオフだったら無効、もしくは世界間ではすべて禁止
			if(JrUtility.getRoomRules(ruleList,GameConst.RULEID.WATCHER_COMMENT) == 0 || TemporaryData.Instance.IsWorldGame())
			{
				enableComment = false;
			}
		}
		// Five or more NG-word hits turn commenting off; at 4 it stays allowed if the other rules
		// allow it.
		enableComment &= this.ngwordCount < 5;

		// The final NG check reads the participant's member flag, or for a watcher the commentNG
		// entry in watcherInfos; a watcher with no entry is not blocked by this check.
		if(joinGame)
		{
			enableComment &= !joinMember[ownUserId].ng;
		}
		else
		{
			enableComment &= !(watcherInfos.ContainsKey(ownUserId) && watcherInfos[ownUserId].commentNG);
		}
	}

#endregion
		

}
