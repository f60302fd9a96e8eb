/*
 * Keeps the state of one settlement pass of a game turn and runs its checks. SetTurnStatus loads
 * room members into alive lists, role id fields and shield tables. The day and night steps
 * (LotExecute, LotRadeAttack, checkGuard, checkTakeAlong, checkRiviveAkazukin,
 * checkFortunePupilUpgrade) then read and change that same state. Every death goes through
 * SetDead, which records the cause in attackedUserIds and prunes the alive lists, so later checks
 * in the same pass see it. Results build up as ExTalentData and LogInfo entries, which
 * SendDataExTalent and getLog flatten at the end. ClearAll has to run before the next
 * SetTurnStatus, because userInfos is filled with Dictionary.Add.
 */
using System.Collections.Generic;
using System.Text;

/// <summary>
/// ターン毎の変数管理＆精算処理のチェック
/// </summary>
public class TurnChecker {

	/// <summary>
	/// Maps each userId to its realCharaId. getCurrentCountOfYouko, the queen ant step and the
	/// wraith copy look up master data through it, so every id in aliveUserIds needs an entry here.
	/// </summary>
	private Dictionary<int, int> userInfos;
	/// <summary>
	/// Filled by AddCandidates and kept until ClearCandidates. LotExecute also adds every alive
	/// user to it when it is empty.
	/// </summary>
	private List<int> candidates;
	/// <summary>
	/// Scratch list that each Lot helper replaces with a fresh copy before removing ids.
	/// </summary>
	private List<int> tmpCandidates;
	/// <summary>
	/// Members with deadType 0 at turn start. SetDead removes ids from it, so it always reflects
	/// deaths made so far in this pass.
	/// </summary>
	private List<int> aliveUserIds;
	private List<int> aliveWolfs;
	private List<BuddySet> kyouyusyaBuddies;
	private List<BuddySet> koibitoBuddies;
	/// <summary>
	/// SetDead never prunes this list, so it still holds wolves who die this turn.
	/// isDeadWolfCurrent and LotFromWolfs(false) rely on that.
	/// </summary>
	private List<int> talentWolfs; //人狼
	private List<int> aliveShimins;
	private List<int> aliveFortunes;
	public List<int> winGroupIds { get; private set; }	//追加勝利陣営のList
	public List<int> addWinUserIds { get; private set; }	//追加勝利ユーザーのList
	/// <summary>
	/// Filled from isPresented whether or not the member is alive. It is read only by the santa
	/// check.
	/// </summary>
	private List<int> presentedUsers;
	public List<int> haitokusyaUserIds;	//背徳者
	/// <summary>
	/// Ids that checkGuard treats as shielded by mere membership.
	/// </summary>
	public List<int> mikoGuardInfos;
	/// <summary>
	/// Per-user count of holy shields. checkGuard shields a user only while the count is above 0.
	/// </summary>
	public Dictionary<int, int> holyGuardInfos;

    public int stealUserId;
    public int stealCharaId;
    public int stealTargetUserId;
    public int queenAntUserId;
    public int wraithUserId;
    public int wraithTargetUserId;
    public int waraUserId;
    public int panyaUserId;
    public int elderUserId;
    public int suspendAkazukinUserId;
    public int fortunePupilUserId;
    public int santaUserId;
    public int santaTargetUserId;

	/// <summary>
	/// Value is the (int) DEADTYPE. SetDead keeps the first cause it records, except that a stored
	/// 11 gets overwritten.
	/// </summary>
	public Dictionary<int, int> attackedUserIds { get; private set; }	//死亡者と死因
	public List<ExTalentData> submitExTalents{ get; private set; }
	/// <summary>
	/// Any value above 0 turns off guards, the wraith copy, the shared-buddy take-along, the queen
	/// ant, the akazukin revival and the pupil upgrade.
	/// </summary>
	private int dayDeadElder;
	/// <summary>
	/// Together with submitExHoly, this limits each shield's invoke entry to one per pass, while a
	/// log line is still written on every invocation.
	/// </summary>
	private bool submitExMiko;
	private bool submitExHoly;
	private bool copyQueenAnt;
	private bool wolfDeadCurrentEvening;
	/// <summary>
	/// Once true, checkTakeAlong skips the santa check for good.
	/// </summary>
	private bool santaWin;
	/// <summary>
	/// Only the santa is added, after a win. isDeadCurrentTurn counts these ids as dead, but they
	/// stay in aliveUserIds and have no death cause.
	/// </summary>
	private List<int> specialDeadUserIds;
	public bool wraithExecCopy { get; private set; }
	public bool copyElder { get; private set; }
	public bool copyPanya { get; private set; }

	/// <summary>
	/// Set by appendLog, so it is true as soon as any log line exists.
	/// </summary>
	public bool submitLog;
	private List<LogInfo> logs = new List<LogInfo>();

	private static System.Comparison<int> asc;


	public TurnChecker(){
		userInfos = new Dictionary<int, int> ();
		candidates = new List<int> ();
		aliveUserIds = new List<int> ();
		aliveWolfs = new List<int> ();
		aliveFortunes = new List<int> ();
		aliveShimins = new List<int> ();
		kyouyusyaBuddies = new List<BuddySet> ();
		koibitoBuddies = new List<BuddySet> ();
		talentWolfs = new List<int> ();
		haitokusyaUserIds = new List<int> ();
		mikoGuardInfos = new List<int> ();
		holyGuardInfos = new Dictionary<int, int> ();
		presentedUsers = new List<int> ();
		attackedUserIds = new Dictionary<int, int> ();
		submitExTalents = new List<ExTalentData> ();
		specialDeadUserIds = new List<int>();
	}


	//全情報をクリアする
	public void ClearAll(){

		// Resets the per-turn collections and flags so that SetTurnStatus can fill them again
		// without duplicate-key failures.
		userInfos.Clear ();
		candidates.Clear ();
		aliveUserIds.Clear ();
		aliveWolfs.Clear ();
		aliveFortunes.Clear ();
		aliveShimins.Clear ();
		kyouyusyaBuddies.Clear ();
		koibitoBuddies.Clear ();
		talentWolfs.Clear ();
		haitokusyaUserIds.Clear ();
		presentedUsers.Clear ();
		stealUserId = 0;
		stealCharaId = 0;
		stealTargetUserId = 0;
		mikoGuardInfos.Clear ();
		holyGuardInfos.Clear ();
		queenAntUserId = 0;
		wraithUserId = 0;
		wraithTargetUserId = 0;
		waraUserId = 0;
		elderUserId = 0;
		suspendAkazukinUserId = 0;
		fortunePupilUserId = 0;
		santaUserId = 0;
		santaTargetUserId = 0;
		attackedUserIds.Clear ();
		submitExTalents.Clear ();
		specialDeadUserIds.Clear ();
		submitExMiko = false;
		submitExHoly = false;
		wraithExecCopy = false;
		wolfDeadCurrentEvening = false;
		copyQueenAnt = false;
		copyElder = false;
		copyPanya = false;
		submitLog = false;
		logs.Clear ();
	}

	public void AddCandidates( int addUserId ){

		// Duplicates are not filtered. A repeated id raises its chance in the random picks of
		// LotExecute and LotRadeAttack.
		candidates.Add (addUserId);
	}

	public void ClearCandidates(){

		candidates.Clear ();
	}

	//【全ロジック開始時】
	// 全参加者のターン開始時の情報を取り込む
	//・生存者の情報
	//・人狼の情報
	//・背徳者の情報
	//・恋人の情報
	//・聖女／巫女の盾状態の情報
	//・いたずらの状態
	//・女王蟻の状態
	//・幽霊の状態
	//・あかずきんの復活状態
	public void SetTurnStatus( int turnDay, Dictionary<int, RoomMemberObject> members, int dayDeadElder){

		// Kept so that the guard, take-along and revival checks can turn themselves off.
		this.dayDeadElder = dayDeadElder;

		foreach (RoomMemberObject member in members.Values) {

			// Members with userId -1 are skipped entirely, so they appear in no list and have no
			// userInfos entry.
			if (member.userId == -1) {
				continue;
			}

			// Dictionary.Add throws if the same userId was already loaded, for example when
			// ClearAll was not called between turns.
			userInfos.Add (member.userId, member.realCharaId);

			if( JrUtility.isTalentWolf( member.realTalentId ) ){
				// Accumulated with OR across all talent wolves, alive or dead. It becomes true if
				// any wolf has a deadDay equal to turnDay.
				wolfDeadCurrentEvening |= member.deadDay == turnDay;
			}

			if (member.isPresented) {
				presentedUsers.Add (member.userId);
			}

			// 生存者
			if (member.deadType == 0) {

				if (member.realCharaId == 1) {
					aliveShimins.Add (member.userId);
				}

				if (JrUtility.isTalentWolf (member.realTalentId)) {
					aliveWolfs.Add (member.userId);
					talentWolfs.Add (member.userId);
				}

				//共有者
				if (member.realCharaId == 7 && !containUserInBuddy (kyouyusyaBuddies, member.userId)) {
					kyouyusyaBuddies.Add (new BuddySet (member.userId, member.charaBaddyUserId));
				}

				//背徳者
				if(member.realCharaId == 11){
					haitokusyaUserIds.Add (member.userId);
				}

				//いたずらの対象を設定
				if (member.realTalentId == GameConst.TALENT_MASTER.STEAL) {
					stealUserId = member.userId;
					// A target is taken only when today's entry exists, its talent id is STEAL and
					// its target is above 0. stealCharaId is then read from the target member's
					// realCharaId.
					if (member.talentTargetList.ContainsKey (turnDay) && member.talentTargetList [turnDay].useTalent1.useTalentId == GameConst.TALENT_USE.STEAL && member.talentTargetList [turnDay].useTalent1.targetUserId > 0) {
						stealTargetUserId = member.talentTargetList [turnDay].useTalent1.targetUserId;
						stealCharaId = members [stealTargetUserId].realCharaId;
					}
				}

				//恋人
				if (member.subCharaId == 23 && !containUserInBuddy (koibitoBuddies, member.userId)) {
					koibitoBuddies.Add (new BuddySet (member.userId, member.subCharaBaddyUserId));
				}

				//パン屋
				if (member.actCharaId == 9) {
					panyaUserId = member.userId;
				}

				//占い師
				if (member.realCharaId == 3) {
					aliveFortunes.Add (member.userId);
				}

				if (member.actCharaId == 27) {
					fortunePupilUserId = member.userId;
				}

				//サンタ
				if (member.actCharaId == 43) {
					santaUserId = member.userId;
					// Unlike the other talents, the santa target is read from today's entry
					// without checking the talent id or a positive target.
					if (member.talentTargetList.ContainsKey (turnDay)) {
						santaTargetUserId = member.talentTargetList [turnDay].useTalent1.targetUserId;
					}
				}

				//藁人形
				if (member.actCharaId == 35) {
					waraUserId = member.userId;
				}
					
				//巫女の盾を取得した対象
				if (member.haveMikoGuard) {
					mikoGuardInfos.Add (member.userId);
				}

				// 今日から守護状態にする
				if( member.realTalentId == GameConst.TALENT_MASTER.MIKOGUARD ){
					// When the talent was used today, the user's own id, not the target's, goes
					// into mikoGuardInfos, and a MIKOGUARD_SET entry is recorded.
					if (member.talentTargetList.ContainsKey (turnDay) && member.talentTargetList [turnDay].useTalent1.useTalentId == GameConst.TALENT_USE.MIKOGUARD && member.talentTargetList [turnDay].useTalent1.targetUserId > 0) {
						mikoGuardInfos.Add (member.userId);
						SetExTalent( member.userId, 0, GameConst.EXTALENTKEY.MIKOGUARD_SET, 0);
					}
				}
					
				//聖女の盾を取得した対象のID
				if (member.haveHolyGuard) {
					SetHolyGuardTargetUserId (member.userId);
				}

				if( member.realTalentId == GameConst.TALENT_MASTER.HOLYGUARD ){

					if (member.talentTargetList.ContainsKey (turnDay) &&
						member.talentTargetList [turnDay].useTalent1.useTalentId == GameConst.TALENT_USE.HOLYGUARD &&
						member.talentTargetList [turnDay].useTalent1.targetUserId > 0)
					{
						int holyGuardTarget = member.talentTargetList [turnDay].useTalent1.targetUserId;

						// If the target already holds a holy shield, only a HOLYGUARD_SET_AGAIN
						// entry is written and the count stays the same. Otherwise the count goes
						// up by 1 and a HOLYGUARD_SET entry is written.
						if (members [holyGuardTarget].haveHolyGuard) {
							SetExTalent (member.userId, holyGuardTarget, GameConst.EXTALENTKEY.HOLYGUARD_SET_AGAIN, 0);
						} else {
							SetHolyGuardTargetUserId (holyGuardTarget);
							SetExTalent (member.userId, holyGuardTarget, GameConst.EXTALENTKEY.HOLYGUARD_SET, 0);
						}
					}
				}

				//女王蟻
				if (member.realCharaId == 36) {
					queenAntUserId = member.userId;
				}

				//幽霊
				if (member.realTalentId == GameConst.TALENT_MASTER.WRAITH) {

					wraithUserId = member.userId;
					// The target comes from the day-1 entry, when its target is above 0 and its
					// execParam is 0. An alive member flagged isWraithTarget also writes this
					// field, and whichever write happens later in the iteration wins.
					if (member.talentTargetList.ContainsKey (1) &&
						member.talentTargetList [1].useTalent1.targetUserId > 0 &&
						member.talentTargetList [1].useTalent1.execParam == 0) 
					{
						wraithTargetUserId = member.talentTargetList [1].useTalent1.targetUserId;
					}
				}

				if (member.isWraithTarget) {
					wraithTargetUserId = member.userId;
				}

				aliveUserIds.Add (member.userId);
			}
				
			//長老【生死にかかわらず取得】
			if (member.realCharaId == 48 && !member.copiedByWraith) {
				elderUserId = member.userId;
			}
				
			//あかずきん（宙吊り設定されたあかずきんのみ取得）
			if (MasterCharacter.Instance.GetData (member.actCharaId).resultWolf == 7 && member.deadSuspendedStatus == GameConst.SUSPENDDEADSTATUS.SUSPEND) {
				suspendAkazukinUserId = member.userId;
			}
		}
	}

	//【いたずら】
	public void SetStealCharaId( int stealCharaId ){

		// Overrides the value SetTurnStatus read from the steal target. checkTakeAlong uses it for
		// both the youko count and the buddy exemption.
		this.stealCharaId = stealCharaId;
	}
		


	//【聖女】
	//盾の付与
	public void SetHolyGuardTargetUserId( int holyGuardTarget ){

		// A missing key starts at 0 and is then incremented, so the first call gives 1 and a
		// second call gives 2.
		if (!holyGuardInfos.ContainsKey (holyGuardTarget)) {
			holyGuardInfos.Add (holyGuardTarget, 0);
		}
		holyGuardInfos [holyGuardTarget]++;
	}

	//【聖女】
	//盾の解除
	public void UnsetHolyGuardTargetUserId( int holyGuardTarget ){

		// Ids that were never shielded are ignored. checkGuard treats a count of 0 or less as no
		// shield.
		if (holyGuardInfos.ContainsKey (holyGuardTarget)) {
			holyGuardInfos [holyGuardTarget]--;
		}
	}

	/// <summary>
	/// 幽霊の対象を設定する
	/// </summary>
	public void SetWraithTargetUserId(int wraithTargetUserId){
		this.wraithTargetUserId = wraithTargetUserId;
	}

	//【昼終了時】
	//処刑対象の抽選
	public int LotExecute(int[] rules){

		int executeUserId = 0;

		// 候補なしなら全員
		if (candidates.Count == 0) {
			// This changes candidates itself, so the full alive list stays there until
			// ClearCandidates is called.
			candidates.AddRange (aliveUserIds);
		}

		// 処刑候補が複数で、同数投票ならランダム処刑となるルールの場合
		if ( candidates.Count > 1) {

			// With several candidates and the rule off, nobody is picked and 0 is returned. For
			// example, candidates [3,7] with the rule at 0 gives 0.
			if (JrUtility.getRoomRules (rules, GameConst.RULEID.VOTE_SAME_RANDOM) > 0) {
				executeUserId = candidates [Utility.getRandom (0, candidates.Count)];
			}
		} else if (candidates.Count == 1) {
			executeUserId = candidates [0];
		}

		return executeUserId;
	}


	/// <summary>
	/// 【人狼】
	/// 襲撃対象の抽選
	/// </summary>
	public List<int> LotRadeAttack(List<int> deadWolfUserId ,bool inteliWolfUseTalent, bool useGreedWolfTalent, bool isSick ){

		List<int> result = new List<int> ();
		List<int> wolfList = new List<int>();

		// 死亡した人狼を除いた生存人狼
		for (int i = 0; i < aliveWolfs.Count; i++) {

			// Wolves listed in deadWolfUserId do not count toward the wolfList.Count check below.
			if (!deadWolfUserId.Contains (aliveWolfs [i])) {
				wolfList.Add (aliveWolfs [i]);
			}
		}

		if (inteliWolfUseTalent) {
			// Marker entry for the intelligent wolf talent, with user and target 0 and param 1.
			SetExTalent(0,0,GameConst.EXTALENTKEY.RESULT_RADE,1);
		}

		// 候補なしで人狼が1以上いるなら、人狼以外の生存者から抽選
		if (candidates.Count == 0 && wolfList.Count >= 1 && !inteliWolfUseTalent && isSick == false) {
			result.Add( LotFromAliveWithoutWolfs() );
		}
		else if ( useGreedWolfTalent || candidates.Count == 1 ) {
			result.AddRange (candidates);
		} else if (candidates.Count > 1) {
			result.Add( candidates [Utility.getRandom (0, candidates.Count)] );
		}

		for (int i = 0; i < result.Count; i++) {
			// Adds one RESULT_RADE entry with param 0 for each chosen target.
			SetExTalent(0,result[i],GameConst.EXTALENTKEY.RESULT_RADE,0);
		}

		return result;
	}


	//生存者から抽選
	public int LotFromAlives(){
		
		int selectUserId = 0;

		// Returns 0 when nobody is alive.
		if (aliveUserIds.Count > 0) {
			selectUserId = aliveUserIds [Utility.getRandom (0, aliveUserIds.Count)];
		}

		return selectUserId;
	}

	//生存者から抽選
	public int LotFromAlivesWithoutUser( int userId ){

		int selectUserId = 0;

		// 指定ユーザーを除く
		tmpCandidates = new List<int> (aliveUserIds);
		if (tmpCandidates.Contains (userId)) {
			tmpCandidates.Remove (userId);
		}

		if (tmpCandidates.Count > 0) {
			selectUserId = tmpCandidates [Utility.getRandom (0, tmpCandidates.Count)];
		}

		return selectUserId;
	}

	//人狼を除いて生存者から抽選
	public int LotFromAliveWithoutWolfs(){

		int selectUserId = 0;

		tmpCandidates = new List<int>(aliveUserIds)  ;
		// Removes the wolves that are still alive, using aliveWolfs rather than a dead-wolf
		// argument.
		for (int i = 0; i < aliveWolfs.Count; i++) {
			if (tmpCandidates.Contains (aliveWolfs [i])) {
				tmpCandidates.Remove (aliveWolfs [i]);
			}
		}

		if (tmpCandidates.Count > 0) {
			selectUserId = tmpCandidates [Utility.getRandom (0, tmpCandidates.Count)];
		}

		return selectUserId;
	}
		
	//人狼から抽選
	public int LotFromWolfs(bool onlyCurrentAlive){

		int selectUserId = 0;

		// true draws from the pruned aliveWolfs. false draws from talentWolfs, which also holds
		// wolves who died this turn.
		if (onlyCurrentAlive)
			tmpCandidates = new List<int> (aliveWolfs);
		else
			tmpCandidates = new List<int> (talentWolfs);

		if (tmpCandidates.Count > 0) {
			selectUserId = tmpCandidates [Utility.getRandom (0, tmpCandidates.Count)];
		}

		return selectUserId;
	}



	/// <summary>
	/// 襲撃時の護衛チェック
	/// </summary>
	public bool checkGuard( int deadUserId, int submitParam = 0 ){

		// On any elder death day, neither shield protects anyone.
		if (dayDeadElder > 0) {
			return false;
		}

		//【巫女、聖女】
		//盾で守られていればtrue
		if (mikoGuardInfos.Contains (deadUserId)) {
			if (!submitExMiko) {
				submitExMiko = true;
				SetExTalent (0, deadUserId, GameConst.EXTALENTKEY.MIKOGUARD_INVOKE, submitParam);
			}

			appendLog( GameConst.ACTION.MIKOGUARD_INVOKE, 0, deadUserId, 0); //汎用ログに情報を格納する

			return true;
		} else if (holyGuardInfos.ContainsKey (deadUserId) && holyGuardInfos [deadUserId] > 0) {
			if (!submitExHoly) {
				submitExHoly = true;

				SetExTalent (0, deadUserId, GameConst.EXTALENTKEY.HOLYGUARD_INVOKE, submitParam);
			}
				appendLog( GameConst.ACTION.HOLYGUARD_INVOKE, 0, deadUserId, 0); //汎用ログに情報を格納する

			return true;
		}

		return false;
	}


	//【後追いチェック】
	//【幽霊】
	//【背徳者】
	//【共有者】
	//【恋人】
	//【女王蟻】
	//【サンタ】
	public bool checkTakeAlong( int[] rules, bool isEvening ){
		int takeAlongCount = 0;

		// Counted from the real charas of alive users before any wraith copy. The copy and steal
		// steps add to this total.
		int youkoCountInRoom = getCurrentCountOfYouko ();

		// 【幽霊】
		if (!wraithExecCopy && wraithUserId > 0 && aliveUserIds.Contains (wraithUserId) && !attackedUserIds.ContainsKey (wraithUserId) && attackedUserIds.ContainsKey (wraithTargetUserId) && dayDeadElder == 0) {
			// The revised chara id is used both as the ex-talent param and for the extra youko
			// count.
			int revisedCharaId = JrUtility.revisionCopyCharaId (userInfos [wraithTargetUserId]);

			wraithExecCopy = true;
			SetExTalent (wraithUserId, wraithTargetUserId, GameConst.EXTALENTKEY.WRAITH_COPY, revisedCharaId);

			youkoCountInRoom += MasterCharacter.Instance.GetData (revisedCharaId).countYouko;


			// These flags make isDeadElderCurrent and isDeadAntQueenCurrent ignore the original's
			// death while the wraith itself has not been attacked.
			copyElder = elderUserId == wraithTargetUserId;
			copyQueenAnt = queenAntUserId == wraithTargetUserId;
			copyPanya = panyaUserId == wraithTargetUserId;


			// 対象が背徳者だった場合は、背徳者リストに追加する
			if( revisedCharaId == 11 ){
				haitokusyaUserIds.Add (wraithUserId);
			}

			// 対象が共有者だった場合は、バディ情報も変更しておく
			if( revisedCharaId == 7 ){

				// The wraith takes the target's place in every shared-buddy pair, so the buddy
				// check below treats the wraith as the partner.
				for (int i = 0; i < kyouyusyaBuddies.Count; i++) {

					if (kyouyusyaBuddies [i].userId1 == wraithTargetUserId) {
						kyouyusyaBuddies [i].userId1 = wraithUserId;;
					}

					if (kyouyusyaBuddies [i].userId2 == wraithTargetUserId) {
						kyouyusyaBuddies [i].userId2 = wraithUserId;;
					}

				}


			}

		}


		// 【背徳者】
		if (aliveUserIds.Contains (stealUserId) && stealCharaId == 11 ) {
			if (!haitokusyaUserIds.Contains (stealUserId)) {
				haitokusyaUserIds.Add (stealUserId);
			}
		}

		if (haitokusyaUserIds.Count > 0) {

			// While the stealer is alive, the youko count of the stolen chara is added to the
			// total.
			if (stealUserId > 0 && stealCharaId > 0 && aliveUserIds.Contains (stealUserId)) {
				youkoCountInRoom += MasterCharacter.Instance.GetData (stealCharaId).countYouko;
			}

			// 妖狐が全滅していれば後追い
			if (youkoCountInRoom < 1) {

				for (int i = 0; i < haitokusyaUserIds.Count; i++) {

					if (aliveUserIds.Contains (haitokusyaUserIds [i])) {

						// isEvening picks between the evening and morning variant of the death
						// type. Each take-along step below uses the same pattern.
						GameConst.DEADTYPE addDeadtype = (isEvening ? GameConst.DEADTYPE.DEAD_HAITOKU : GameConst.DEADTYPE.DEAD_MORNING_HAITOKU );

						SetDead (haitokusyaUserIds [i], addDeadtype, GameConst.ACTION.ZISATU_HAITOKU);
						takeAlongCount++;
					}
				}

				haitokusyaUserIds.Clear ();
			}
		}


		//【共有者】
		if ( JrUtility.getRoomRules( rules, GameConst.RULEID.KYOUYUUSYA_TAKEALONG ) == 1 && (dayDeadElder == 0) ) {

			List<int> foundCandidates = new List<int> ();

			for (int i = 0; i < kyouyusyaBuddies.Count; i++) {

				foundCandidates.Clear ();

				if ( !attackedUserIds.ContainsKey( kyouyusyaBuddies [i].userId1 ) ) {
					foundCandidates.Add (kyouyusyaBuddies [i].userId1);
				}

				if ( !attackedUserIds.ContainsKey( kyouyusyaBuddies [i].userId2 ) ) {
					foundCandidates.Add (kyouyusyaBuddies [i].userId2);
				}

				// Here "alive" means not in attackedUserIds. A pair takes along only when exactly
				// one member is left. For example, with pair (5,8) and only 5 attacked, 8 dies. If
				// neither or both were attacked, the pair is skipped.
				if ( foundCandidates.Count != 1 ) {
					continue;
				}
					

				//共有者の道連れ処理（いたずらで改変されていたら発動しない）
				bool isInvalidTakeAlong = (stealUserId > 0 && 
					aliveUserIds.Contains (stealUserId) &&
					stealCharaId > 0 &&
					stealTargetUserId == foundCandidates[0] &&
					stealCharaId == 7);

				if (!isInvalidTakeAlong) {
					int takeAlongUserId = foundCandidates[0];
					GameConst.DEADTYPE addDeadtype = (isEvening ? GameConst.DEADTYPE.DEAD_KAIKETU : GameConst.DEADTYPE.DEAD_MORNING_KAIKETU);
					SetDead (takeAlongUserId, addDeadtype, GameConst.ACTION.ZISATU_KYOUYUU);
					takeAlongCount++;
				}
					
			}
		}


		//【恋人】
		for (int i = 0; i < koibitoBuddies.Count; i++) {
			List<int> idx = new List<int> ();
			// Uses isDeadCurrentTurn, so a santa who has won counts as dead for the lover pairs.
			if (!isDeadCurrentTurn (koibitoBuddies [i].userId1)) {
				idx.Add (koibitoBuddies [i].userId1);
			}

			if (!isDeadCurrentTurn (koibitoBuddies [i].userId2)) {
				idx.Add (koibitoBuddies [i].userId2);
			}
				
			if (idx.Count != 1) {
				continue;
			}
				
			int takeAlongUserId = idx[0];
			GameConst.DEADTYPE addDeadtype = (isEvening ? GameConst.DEADTYPE.DEAD_KOIBITO : GameConst.DEADTYPE.DEAD_MORNING_KOIBITO);
			SetDead (takeAlongUserId, addDeadtype, GameConst.ACTION.ZISATU_KOIBITO);
			takeAlongCount++;
		}
			
		//女王蟻の道連れ
		if ( isDeadAntQueenCurrent() ) {

			GameConst.DEADTYPE addDeadtype = (isEvening ? GameConst.DEADTYPE.DEAD_ZYOOU : GameConst.DEADTYPE.DEAD_MORNING_ZYOOU);
			// Iterates over a copy because SetDead removes ids from aliveUserIds. Every alive user
			// whose chara has master alivecountGroupId 1 dies.
			List<int> tmpList = new List<int>(aliveUserIds);

			foreach (int takeAlongUserId in tmpList ) {
				if (MasterCharacter.Instance.GetData (userInfos [takeAlongUserId]).alivecountGroupId == 1) {
					SetDead (takeAlongUserId, addDeadtype , GameConst.ACTION.TAKEALONG_ZYOOU);
					takeAlongCount++;
				}
			}
		
		}
		// サンタクロース成功
		if (!isEvening && takeAlongCount == 0 && !santaWin && santaUserId > 0 && isAlive (santaUserId)) {

			santaWin = true;

			foreach (int aliveUserId in aliveUserIds) {

				// Every alive user must be the santa, a presented user or the santa target. The
				// first user who is none of these cancels the win.
				if (aliveUserId == santaUserId || presentedUsers.Contains (aliveUserId) || aliveUserId == santaTargetUserId) {
					continue;
				} else {
					santaWin = false;
					break;
				}
			}


			if (santaWin) {

				// The santa is not passed to SetDead. It stays in aliveUserIds with no cause, but
				// isDeadCurrentTurn counts it as dead.
				specialDeadUserIds.Add (santaUserId);
				SetExTalent (santaUserId, 0, GameConst.EXTALENTKEY.PRESENT_WIN, 0);

				takeAlongCount++;
			}
		}

		// True when anyone was taken along in this call or the santa won.
		return takeAlongCount > 0;
	}


	private bool isDeadCurrentTurn( int userId ){
		// Counts a user as dead this pass if they have a death cause or were added as a special
		// death.
		return attackedUserIds.ContainsKey (userId) || specialDeadUserIds.Contains(userId);
	}



	//【あかずきん】
	//人狼が死んでいたら復活
	public void checkRiviveAkazukin(bool waraningyouNoroi){
		
		// Revival needs a suspended akazukin, no elder death day, and a queen ant that did not die
		// this pass.
		if ( suspendAkazukinUserId > 0 && (dayDeadElder == 0) && !isDeadAntQueenCurrent()) {
			// Wolves count as dead if one died earlier on turnDay (read at turn start) or was
			// attacked in this pass.
			bool wolvesDead = wolfDeadCurrentEvening || isDeadWolfCurrent();

			if ( wolvesDead ) {
				GameConst.EXTALENTKEY exTalentKey = ( waraningyouNoroi ? GameConst.EXTALENTKEY.RECOVER_SUSPENDED_AKAZUKIN_USED_WARING_NOROI : GameConst.EXTALENTKEY.RECOVER_SUSPENDED_AKAZUKIN);
				SetExTalent( suspendAkazukinUserId, 0, exTalentKey, 0 );

				// With the straw doll curse, only the alternative key is recorded and no revive
				// log is written.
				if (!waraningyouNoroi) {
					appendLog (GameConst.ACTION.RIVIVE, 0, suspendAkazukinUserId, 0);
				}
			}

		}

	}

	//占い師が全員死亡していれば占い師の弟子を占い師に変更する
	public void checkFortunePupilUpgrade(bool waraningyouNoroi){

		// The upgrade needs the pupil alive, no elder death day and no curse.
		if (fortunePupilUserId > 0 && isAlive(fortunePupilUserId) && (dayDeadElder == 0) && !waraningyouNoroi) {

			bool isDeath = true;

			// SetDead prunes aliveFortunes, so once every fortune has died the list is empty and
			// isDeath stays true. It is also true when no fortune was alive at turn start.
			foreach (int fortuneId in aliveFortunes) {

				if (isAlive (fortuneId)) {
					isDeath = false;
					break;
				}
			}

			if (isDeath) {
				SetExTalent (fortunePupilUserId, 0, GameConst.EXTALENTKEY.CHANGE_FORTUNE, 0);
				appendLog (GameConst.ACTION.CHANGE_FORTUNE, fortunePupilUserId, 0, 0);
			}
		}


	}


	//【昼終了時】
	//生存者全員を時間切れで死亡させる
	public void SetDeadAllOverDay(){

		// Copies the list because SetDead removes each id from aliveUserIds during the loop.
		List<int> dayOverTargets = new List<int> (aliveUserIds);
		for (int i = 0; i < dayOverTargets.Count; i++) {

			SetDead (dayOverTargets [i], GameConst.DEADTYPE.DAYOVER, GameConst.ACTION.DAYOVER);
		}
	}



	//現在生存チェック
	public bool isAlive( int checkUserId ){
		return aliveUserIds.Contains (checkUserId);
	}
		
	//長老の死亡判定
	public bool isDeadElderCurrent(){
		// The elder's death is ignored when the wraith copied the elder and the wraith has not
		// been attacked. For example, an attacked elder with an unattacked copying wraith gives
		// false.
		return elderUserId > 0 && attackedUserIds.ContainsKey(elderUserId) && !(copyElder && !attackedUserIds.ContainsKey (wraithUserId));
	}
	//女王蟻の死亡判定
	public bool isDeadAntQueenCurrent(){
		// Uses the same wraith exception as the elder, and is also false on any elder death day.
		return queenAntUserId > 0 && attackedUserIds.ContainsKey(queenAntUserId) && dayDeadElder == 0 && !(copyQueenAnt && !attackedUserIds.ContainsKey (wraithUserId));
	}
	// 人狼が死亡していればtrue
	public bool isDeadWolfCurrent(){
		for (int i = 0; i < talentWolfs.Count; i++) {
			if( attackedUserIds.ContainsKey(talentWolfs[i]) ){
				return true;
			}
		}
		return false;
	}

	//生存している妖狐の数
	public int getCurrentCountOfYouko() {
		
		int youkoCountInRoom = 0;

		for (int i = 0; i < aliveUserIds.Count; i++) {
			// Sums master countYouko over the real chara of each alive user.
			youkoCountInRoom += MasterCharacter.Instance.GetData (userInfos [aliveUserIds [i]]).countYouko;
		}

		return youkoCountInRoom;
	}

	//【死亡時】
	public void SetDead(int deadUserId, GameConst.DEADTYPE deadtype, GameConst.ACTION logAction ) {

		int v_deadtype = (int)deadtype;

		// The first cause stays. For example, a stored 11 followed by a DAYOVER call is replaced
		// by DAYOVER, while any other stored value is kept.
		if (attackedUserIds.ContainsKey (deadUserId)) {

			// 未設定状態なら記録する
			if (attackedUserIds [deadUserId] == 11) {
				attackedUserIds [deadUserId] = v_deadtype;
			}
		} else {
			attackedUserIds.Add (deadUserId, v_deadtype);
		}
		// Prunes only the alive, wolf and fortune lists. talentWolfs, the haitokusya list, the
		// shields and the buddy pairs keep the id.
		if (aliveUserIds.Contains (deadUserId)) {
			aliveUserIds.Remove (deadUserId);
		}

		if (aliveWolfs.Contains (deadUserId)) {
			aliveWolfs.Remove (deadUserId);
		}

		if (aliveFortunes.Contains (deadUserId)) {
			aliveFortunes.Remove (deadUserId);
		}
			
		// Logs the death with actionUserId 0 and the dead user as target.
		appendLog( logAction, 0, deadUserId, 0 ); //汎用ログに情報を格納する
	}


	//突然死
	public void SetTotu(int deadUserId) 
	{
		// 背徳者リストから除外
		if (haitokusyaUserIds.Contains(deadUserId)) {
			haitokusyaUserIds.Remove (deadUserId);
		}

		//巫女の盾の対象から除外

		if (mikoGuardInfos.Contains (deadUserId)) {
			mikoGuardInfos.Remove (deadUserId);
		}
			
		SetDead( deadUserId, GameConst.DEADTYPE.TOTU, GameConst.ACTION.TOTU);
	}


	public void SetExTalent(int userId, int targetUserId, GameConst.EXTALENTKEY exKey, int submitParam = 0 ){

		// Entries keep insertion order, which SendDataExTalent preserves.
		submitExTalents.Add( new ExTalentData(userId, targetUserId, exKey, submitParam) );
	}

	public void SetExTalent(ExTalentData talentData){
		submitExTalents.Add( talentData );
	}

	//指定したKeyがあればtrue
	public bool ContainExtalent( GameConst.EXTALENTKEY exKey ){
		for (int i = 0; i < submitExTalents.Count; i++) {
			// The key is stored as an int, so the enum is cast before comparing.
			if (submitExTalents [i].exTalentKey == (int)exKey) {
				return true;
			} 
		}
		return false;
	}
	//指定したKeyがあればクリア
	public void RemoveExtalent( GameConst.EXTALENTKEY exKey ){

		// Target 0 means every entry with this key is removed.
		RemoveExtalent (exKey, 0);
	}

	public void RemoveExtalent( GameConst.EXTALENTKEY exKey, int targetUserId ){
		
		List<int> removeIdx = new List<int> ();

		for (int i = 0; i < submitExTalents.Count; i++) {
			if (submitExTalents [i].exTalentKey == (int)exKey) {
				// A targetUserId of 0 or less matches every entry with the key. A positive value
				// matches only that target.
				if (targetUserId <= 0 || submitExTalents [i].targetUserId == targetUserId) {
					removeIdx.Add (i);
				}
			}
		}

		// Sorts indices in descending order so that each RemoveAt leaves the remaining indices
		// valid. For example, [1,3] removes index 3, then 1.
		removeIdx.Sort (delegate(int i1, int i2) {
			return i2-i1;
		});

		for (int i = 0; i < removeIdx.Count; i++) {
			submitExTalents.RemoveAt (removeIdx[i]);
		}
	}



	/**
	 * 
	 * 全処理終了時。
	 */
	public List<int> SendDataExTalent(){
		
		// Concatenates each entry's ToArray output in insertion order into one flat list.
		List<int> exSubmitBuffer = new List<int> ();

		for (int i=0; i < submitExTalents.Count; i++) {
			exSubmitBuffer.AddRange (submitExTalents[i].ToArray());
		}

		return exSubmitBuffer;

	}


	//ログ格納と返却
	private void appendLog( GameConst.ACTION action, int actionUserId, int targetUserId, int value ){

		submitLog = true;
		// Every call also sets submitLog.
		logs.Add (new LogInfo( action, actionUserId, targetUserId, value ));
	}


	public string getLog(){

		// Joins the entries with no extra separator. Each entry already ends with its own period.
		StringBuilder sb = new StringBuilder ();
		foreach (LogInfo log in logs) {
			sb.Append (log.ToString ());
		}
		return sb.ToString ();
	}



	/*
	 * Util
	 */
	private bool containUserInBuddy(List<BuddySet> lists, int targetUserId){
		
		for (int i = 0; i < lists.Count; i++) {
			// Matches on either side of the pair.
			if (lists [i].userId1 == targetUserId || lists [i].userId2 == targetUserId) {
				return true;
			}
		}
		return false;
	}


	// 占いテスト用
	public void DevForceDeadUranai(){

		// Test helper that kills every alive fortune with the TOTU type. It iterates over a copy
		// because SetDead prunes aliveFortunes.
		List<int> tmpList = new List<int>(aliveFortunes);

		foreach (int alive in tmpList) {
			SetDead (alive, GameConst.DEADTYPE.TOTU, GameConst.ACTION.TOTU);
		}
	}



	/// <summary>
	/// The fields are mutable so that the wraith copy can rewrite a pair member in place.
	/// </summary>
	private class BuddySet {
		public int userId1;
		public int userId2;

		public BuddySet (int userId1, int userId2){
			this.userId1 = userId1;
			this.userId2 = userId2;
		}
	}

	/// <summary>
	/// One log entry, created by appendLog and serialized by ToString.
	/// </summary>
	private class LogInfo{
		
		public GameConst.ACTION action{ get; private set; }
		public int actionUserId{ get; private set; }
		public int targetUserId{ get; private set; }
		public int value{ get; private set; }

		public LogInfo( GameConst.ACTION action, int actionUserId, int targetUserId, int value ){
			
			this.action = action;
			this.actionUserId = actionUserId;
			this.targetUserId = targetUserId;
			this.value = value;
		}

		public override string ToString (){

			// Produces "action,actionUserId,targetUserId,value." with the action as its int. For
			// example, action 4, actor 0, target 12 and value 0 give "4,0,12,0.".
			StringBuilder sb = new StringBuilder ();
			sb.Append ((int)action);
			sb.Append (",");
			sb.Append (actionUserId);
			sb.Append (",");
			sb.Append (targetUserId);
			sb.Append (",");
			sb.Append (value);
			sb.Append(".");

			return sb.ToString ();
		}
	}

}
