/*
 * Resolves one night of talents on the host, or on every client in a local game. It gathers each
 * member's chosen action for the current day into per-talent maps and single-value slots, then
 * resolves the wolf attack through turnChecker's candidates and LotRadeAttack. Traps, guards and
 * character rules can cancel, redirect or add to that attack, and the results, messages, deaths,
 * chain deaths and revivals are all recorded in turnChecker. The steps run in a fixed order, so a
 * target zeroed by an earlier step is skipped by every later one. submitTurnResult then broadcasts
 * the result by RPC, moves checkTalentTurnDay to the next day so the night cannot be resolved
 * twice, and uploads the room log.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;

public partial class RoomController : SceneBehaviour
{
	private void checkEndTalent( bool forceEnd, int devType )
	{
		// checkTalentTurnDay lags behind currentTurnDay once submitTurnResult has advanced it.
		// After that, every later call for this day returns here and never reaches the
		// enableNextTurn assignment at the end.
		if (checkTalentTurnDay != currentTurnDay) {
			return;
		}
		// The night ends when the caller forces it or when the per-user end check (event kind 2)
		// reports the day done; otherwise nothing changes and the call is retried later.
		bool flagEnd = forceEnd || isEndEventEachUser( 2, currentTurnDay );
		if (!flagEnd) {
			return;
		}
		// Debug trace holding the force flag, a fresh call of the same end check, the owner flag,
		// the caller's devType and the server time as mm:ss. DateTime.Parse throws if
		// serverDateTimeString cannot be parsed, and that would abort the whole resolution.
		AddDevStateLogs( "能力終 "+ forceEnd +","+ isEndEventEachUser( 2, currentTurnDay ) +","+ photonOwner +","+ devType +","+ System.DateTime.Parse( TemporaryData.Instance.serverDateTimeString ).ToString( "mm:ss" ) );
		
		// These progress fields are set on every client, host or not; the host clears the two
		// progress values again after it has submitted.
		enableReceiveTalentResult = true;

		timeProgressTalentEnd = Time.time;
		flagProgressTalentEndForce = forceEnd;

		// Only the Photon owner, or the single client of a local game, computes the outcome. Other
		// clients skip straight to enableNextTurn and wait for the RPC result.
		if (photonOwner || TemporaryData.Instance.IsLocalGame()) {
			bool submitLog = false;
			// sb is the shared builder that submitTurnResult later appends turnChecker's log to
			// and uploads, so it must be fresh for each resolution.
			sb = new StringBuilder();

			// Per-talent state for tonight: a map keyed by the acting userId, where a value of 0
			// means alive but no target chosen, or a single userId slot plus a target slot, where
			// 0 means none.
			Dictionary<int, int> fortuneCounter = new Dictionary<int, int>();
			int ignoredWolfCount = 0;
			int fortuneMax = 0;
			Dictionary<int, int> targetFortune = new Dictionary<int, int>();
			bool flagExistPsychic = false;

			List<int> talentedUserIds = new List<int>();
			List<int> inteliUserIds = new List<int>();
			Dictionary<int, int> guards = new Dictionary<int, int>();
			int stealUserId = 0;
			int stealTargetId = 0;
			bool flagSteal = false;
			List<int> pyschicUserIds = new List<int>();

			// Single-slot roles keep one holder. If more than one alive member holds such a
			// talent, the one enumerated last overwrites the earlier ones.
			Dictionary<int, int> wanaTargets = new Dictionary<int, int>();
			int toubouUserId = 0;
			int toubouTarget = 0;

			Dictionary<int, int> kenjaTargets = new Dictionary<int, int>();
			Dictionary<int, int> youjutuTargets = new Dictionary<int, int>();
			Dictionary<int, int> liewolfTargets = new Dictionary<int, int>();

			Dictionary<int, int> holyguardTargets = new Dictionary<int, int>();
			Dictionary<int, int> murderTargets = new Dictionary<int, int>();

			int outbreakUserId = 0;
			int outbreakTarget = 0;
			int presentUserId = 0;
			int presentTarget = 0;
			bool flagWarningYou = false;
			List<int> kyoutwUserIds = new List<int>();
			int witchUserId = 0;
			int witchTarget = 0;
			GameConst.TALENT_USE witchResult = GameConst.TALENT_USE.NONE;

			Dictionary<int, int> dogOwners = new Dictionary<int, int>();
			Dictionary<int, int> biteTargets = new Dictionary<int, int>();

			bool flagIsDoubleAttackWolf = false;
			Dictionary<int, int> fortuneFakeTargets = new Dictionary<int, int>();
			Dictionary<int, int> needleTargets = new Dictionary<int, int>();
			int foxFortuneUserId = 0;
			int foxFortuneTargetUserId = 0;

			int panyaUserId = 0;
			int reviveWolfUserId = 0;
			bool flagReviveFake = false;

			int wraithUserId = 0;
			int wraithTargetUserId = 0;

			// turnChecker is wiped and seeded with the day, the members and the elder death day
			// before any candidate, death or ex-talent is written into it.
			turnChecker.ClearAll();
			turnChecker.SetTurnStatus( currentTurnDay, joinMember, dayDeadElder );

			foreach (RoomMemberObject rop in joinMember.Values)
			{
				// Entries with userId -1 take no part in resolution.
				if (rop.userId == -1) {
					continue;
				}
				// Without an entry for today the member counts as having done nothing: NONE with
				// target 0. Only useTalent1 is read here, except for the wolf second attack below.
				GameConst.TALENT_MASTER talentId = rop.realTalentId;
				GameConst.TALENT_USE talentExecId = GameConst.TALENT_USE.NONE;
				int talentTargetUserId = 0;
				if (rop.talentTargetList.ContainsKey( currentTurnDay )) {
					talentExecId = rop.talentTargetList[currentTurnDay].useTalent1.useTalentId;
					talentTargetUserId = rop.talentTargetList[currentTurnDay].useTalent1.targetUserId;
				}
				if (JrUtility.isTalentWolf( talentId ))
				{
					if (rop.talentTargetList.ContainsKey( currentTurnDay )) {
						// Each attacking wolf adds weight to its target in fortuneCounter, and the
						// targets with the highest weight become the attack candidates.
						if (JrUtility.isUseTalentWolf( talentExecId )) {
							int attackTargetId = rop.talentTargetList[currentTurnDay].useTalent1.targetUserId;
							// Once a double attack has been seen, later wolves' picks are no
							// longer counted.
							if (!flagIsDoubleAttackWolf) {
								if (!fortuneCounter.ContainsKey( attackTargetId )) {
									fortuneCounter.Add( attackTargetId, 0 );
								}
								int fortuneCount = 1;
								// Online, every wolf vote weighs 1. In a local game the chosen
								// execParam is the weight, with a floor of 1, so execParam 0 still
								// counts as 1.
								if (TemporaryData.Instance.IsLocalGame()) {
									fortuneCount = Mathf.Max(1, rop.talentTargetList[currentTurnDay].useTalent1.execParam);
								}
								fortuneCounter[attackTargetId] += fortuneCount;
								// Example: wolves pick 5, 5, 7. After the first, counter[5]=1
								// beats max 0, so the candidates become {5} and max becomes 1. The
								// second makes counter[5]=2, so {5} again with max 2. For 7,
								// counter[7]=1 is below 2 and is ignored. Picks of 5 then 7 would
								// give {5,7}, because an equal count adds a candidate.
								if (fortuneMax == fortuneCounter[attackTargetId]) {
									turnChecker.AddCandidates( attackTargetId );
								} else if (fortuneMax < fortuneCounter[attackTargetId]) {
									turnChecker.ClearCandidates();
									turnChecker.AddCandidates( attackTargetId );
									fortuneMax = fortuneCounter[attackTargetId];
								}
							}
							// A positive second target replaces all candidates with exactly the
							// two targets of this wolf. Earlier counts stay in fortuneCounter and
							// fortuneMax, which matters for the silent-wolf check further down.
							int doubleTalentTargetId = rop.talentTargetList[currentTurnDay].useTalent2.targetUserId;
							if (doubleTalentTargetId > 0)
							{
								turnChecker.ClearCandidates();
								turnChecker.AddCandidates( rop.talentTargetList[currentTurnDay].useTalent1.targetUserId );
								turnChecker.AddCandidates( rop.talentTargetList[currentTurnDay].useTalent2.targetUserId );
								flagIsDoubleAttackWolf = true;
							}
						}
						else if (talentExecId == GameConst.TALENT_USE.WOLF_TALENTED_SILENT)
						{
							// Silent talented wolves are counted so that a night where they were
							// the only wolves acting can cancel the attack.
							ignoredWolfCount++;
						}
						else if (talentExecId == GameConst.TALENT_USE.WOLF_RIVIVE_FAKE)
						{
							// Only the flag is kept. It takes effect together with
							// reviveWolfUserId after the loop, whichever wolf set it.
							flagReviveFake = true;
						}

					}
					if (talentId == GameConst.TALENT_MASTER.WOLF_RIVIVE)
					{
						reviveWolfUserId = rop.userId;
					}
					// Only alive talented and inteli wolves are listed. The inteli list later
					// receives the result for each real attack victim.
					if (talentId == GameConst.TALENT_MASTER.WOLF_TALENTED && rop.deadDay == 0)
					{
						talentedUserIds.Add( rop.userId );
					}
					if (talentId == GameConst.TALENT_MASTER.WOLF_INTELI && rop.deadDay == 0)
					{
						inteliUserIds.Add( rop.userId );
					}
					// This check sits inside the wolf branch, so only wolves with actCharaId 41
					// who are alive and have not cleared their theme word are collected.
					if (rop.actCharaId == 41 && rop.deadDay == 0 && !rop.themeWordClear)
					{
						kyoutwUserIds.Add( rop.userId );
					}

				}
				else if (talentId == GameConst.TALENT_MASTER.FORTUNE)
				{
					// Unlike the other talents, fortune holders are registered even when dead. Add
					// throws if the same userId appears twice.
					targetFortune.Add( rop.userId, 0 );
					if (talentExecId == GameConst.TALENT_USE.FORTUNE)
					{
						targetFortune[rop.userId] = rop.talentTargetList[currentTurnDay].useTalent1.targetUserId;
					}
				}
				else if (talentId == GameConst.TALENT_MASTER.PSYCHIC)
				{
					if (rop.deadDay == 0) {
						flagExistPsychic = true;
					}
				}
				else if (talentId == GameConst.TALENT_MASTER.GUARD)
				{
					if (rop.deadDay == 0) {
						guards.Add( rop.userId, 0 );
						if (talentExecId == GameConst.TALENT_USE.GUARD) {
							guards[rop.userId] = rop.talentTargetList[currentTurnDay].useTalent1.targetUserId;
						}
					}
				}
				else if (talentId == GameConst.TALENT_MASTER.STEAL)
				{
					if (rop.deadDay == 0) {
						// The target is taken only when today's action is STEAL. An alive stealer
						// with no action keeps target 0, which the day-1 step below fills by lot.
						stealUserId = rop.userId;
						if (talentExecId == GameConst.TALENT_USE.STEAL) {
							stealTargetId = rop.talentTargetList[currentTurnDay].useTalent1.targetUserId;
						}
					}
				}
				else if (talentId == GameConst.TALENT_MASTER.WANA)
				{
					// 罠能力
					if (rop.deadDay == 0) {
						wanaTargets.Add( rop.userId, 0 );
						if (talentExecId == GameConst.TALENT_USE.WANA) {
							wanaTargets[rop.userId] = rop.talentTargetList[currentTurnDay].useTalent1.targetUserId;
						}
					}
				}
				else if (talentId == GameConst.TALENT_MASTER.TOUBOU)
				{
					// 投票無効、投票先指定
					if (rop.deadDay == 0) {
						toubouUserId = rop.userId;
						if (talentExecId == GameConst.TALENT_USE.TOUBOU) {
							toubouTarget = rop.talentTargetList[currentTurnDay].useTalent1.targetUserId;
						}
					}
				}
				else if (talentId == GameConst.TALENT_MASTER.KENJA)
				{
					// 賢者、陽パンのみ選択可能
					if (rop.deadDay == 0) {
						kenjaTargets.Add( rop.userId, 0 );
						if (talentExecId == GameConst.TALENT_USE.KENJA) {
							kenjaTargets[rop.userId] = rop.talentTargetList[currentTurnDay].useTalent1.targetUserId;
						}
					}
				}
				else if (talentId == GameConst.TALENT_MASTER.YOUJUTU)
				{
					// 陽術師、陰パンのみ選択可能
					if (rop.deadDay == 0) {
						youjutuTargets.Add( rop.userId, 0 );
						if (talentExecId == GameConst.TALENT_USE.YOUJUTU) {
							youjutuTargets[rop.userId] = rop.talentTargetList[currentTurnDay].useTalent1.targetUserId;
						}
					}
				}
				else if (talentId == GameConst.TALENT_MASTER.LIEWOLF)
				{
					// 真実妖狼、霊界判定をだまし
					if (rop.deadDay == 0) {
						liewolfTargets.Add( rop.userId, 0 );
						if (talentExecId == GameConst.TALENT_USE.LIEWOLF) {
							liewolfTargets[rop.userId] = rop.talentTargetList[currentTurnDay].useTalent1.targetUserId;
						}
					}
				}
				else if (talentId == GameConst.TALENT_MASTER.HOLYGUARD)
				{
					// 聖騎士、護衛、選択対象はHumanのみ
					if (rop.deadDay == 0) {
						holyguardTargets.Add( rop.userId, 0 );
						// For holyguard, murder, dog, fake fortune and needle a target must be
						// positive as well as matching the action; otherwise the map value stays
						// 0.
						if (talentExecId == GameConst.TALENT_USE.HOLYGUARD && rop.talentTargetList[currentTurnDay].useTalent1.targetUserId > 0) {
							holyguardTargets[rop.userId] = rop.talentTargetList[currentTurnDay].useTalent1.targetUserId;
						}
					}
				}
				else if (talentId == GameConst.TALENT_MASTER.MURDER)
				{
					// 暗殺者、襲撃、選択対象はHumanのみ
					if (rop.deadDay == 0) {
						murderTargets.Add( rop.userId, 0 );
						if (talentExecId == GameConst.TALENT_USE.MURDER && rop.talentTargetList[currentTurnDay].useTalent1.targetUserId > 0) {
							murderTargets[rop.userId] = rop.talentTargetList[currentTurnDay].useTalent1.targetUserId;
						}
					}
				}
				else if (talentId == GameConst.TALENT_MASTER.OUTBREAK)
				{
					// マッド、発狂
					if (rop.deadDay == 0) {
						outbreakUserId = rop.userId;
						if (talentExecId == GameConst.TALENT_USE.OUTBREAK) {
							outbreakTarget = rop.talentTargetList[currentTurnDay].useTalent1.targetUserId;
						}
					}
				}
				else if (talentId == GameConst.TALENT_MASTER.PRESENT)
				{
					// 陰サブイベずらし
					if (rop.deadDay == 0) {
						presentUserId = rop.userId;
						if (talentExecId == GameConst.TALENT_USE.PRESENT) {
							presentTarget = rop.talentTargetList[currentTurnDay].useTalent1.targetUserId;
						}
					}
				}
				else if (talentId == GameConst.TALENT_MASTER.WITCH)
				{
					// 魔女、毒、蘇生
					if (rop.deadDay == 0) {
						witchUserId = rop.userId;
						// Poison and raise share one target slot. witchResult remembers which of
						// the two was used, and both stay unset when the target is not positive.
						if (talentExecId == GameConst.TALENT_USE.WITCH_POISON || talentExecId == GameConst.TALENT_USE.WITCH_RAISE) {
							if (rop.talentTargetList[currentTurnDay].useTalent1.targetUserId > 0) {
								witchTarget = rop.talentTargetList[currentTurnDay].useTalent1.targetUserId;
								witchResult = talentExecId;
							}
						}
					}
				}
				else if (talentId == GameConst.TALENT_MASTER.DOG)
				{
					// 犬、主人、噛襲
					if (rop.deadDay == 0) {
						dogOwners.Add( rop.userId, 0 );
						// One dog action is either an owner pick or a bite. Bites go to
						// biteTargets, which holds only dogs that actually bit.
						if (talentExecId == GameConst.TALENT_USE.DOG_OWNER && rop.talentTargetList[currentTurnDay].useTalent1.targetUserId > 0) {
							dogOwners[rop.userId] = rop.talentTargetList[currentTurnDay].useTalent1.targetUserId;
						}
						if (talentExecId == GameConst.TALENT_USE.DOG_BITE && rop.talentTargetList[currentTurnDay].useTalent1.targetUserId > 0) {
							biteTargets.Add( rop.userId, rop.talentTargetList[currentTurnDay].useTalent1.targetUserId );
						}
					}
				}
				else if (talentId == GameConst.TALENT_MASTER.FORTUNE_FAKE)
				{
					// 狼側占い師
					if (rop.deadDay == 0) {
						fortuneFakeTargets.Add( rop.userId, 0 );
						if (talentExecId == GameConst.TALENT_USE.FORTUNE_FAKE && rop.talentTargetList[currentTurnDay].useTalent1.targetUserId > 0) {
							fortuneFakeTargets[rop.userId] = rop.talentTargetList[currentTurnDay].useTalent1.targetUserId;
						}
					}
				}
				else if (talentId == GameConst.TALENT_MASTER.NEEDLE)
				{
					if (rop.deadDay == 0) {
						needleTargets.Add( rop.userId, 0 );
						if (talentExecId == GameConst.TALENT_USE.NEEDLE && rop.talentTargetList[currentTurnDay].useTalent1.targetUserId > 0) {
							needleTargets[rop.userId] = rop.talentTargetList[currentTurnDay].useTalent1.targetUserId;
						}
					}
				}
				else if (talentId == GameConst.TALENT_MASTER.FORTUNE_FOX)
				{
					if (rop.deadDay == 0) {
						foxFortuneUserId = rop.userId;
						if (talentExecId == GameConst.TALENT_USE.FORTUNE_FOX) {
							foxFortuneTargetUserId = rop.talentTargetList[currentTurnDay].useTalent1.targetUserId;
						}
					}
				}
				else if (talentId == GameConst.TALENT_MASTER.WRAITH)
				{
					if (rop.deadDay == 0) {
						wraithUserId = rop.userId;
						if (talentExecId == GameConst.TALENT_USE.WRAITH) {
							wraithTargetUserId = rop.talentTargetList[currentTurnDay].useTalent1.targetUserId;
						}
					}
				}
				// Members with actCharaId 22 are collected whatever their talent, as long as they
				// are alive. Targeting them triggers the PSYCHO checks below.
				if (rop.actCharaId == 22 && rop.deadDay == 0)
				{
					pyschicUserIds.Add( rop.userId );
				}
				// Unlike the line above, there is no alive check, so a dead holder is still
				// recorded and the panic result below looks at their state.
				if (rop.actCharaId == 9)
				{
					panyaUserId = rop.userId;
				}
			}

			// On day 1 the only candidate is -1, so no real member can be chosen as the wolves'
			// target. ignoredWolfCount is reset so that the silent-wolf cancel below cannot clear
			// that -1.
			if (checkTalentTurnDay == 1) {
				// 初日は対象無しで確定ずらし
				turnChecker.ClearCandidates();
				turnChecker.AddCandidates( -1 );
				ignoredWolfCount = 0;

				// 泥棒は黙秘禁止
				if (stealUserId > 0 && stealTargetId == 0) {
					// A stealer with no choice is assigned a random alive member other than
					// themselves. flagSteal later adds STEAL_STAGE, and unlike the dog and WRAITH
					// lots no RPC is sent here.
					stealTargetId = turnChecker.LotFromAlivesWithoutUser( stealUserId );
					joinMember[stealUserId].Talent( GameConst.TALENT_USE.STEAL, stealTargetId, joinMember[stealTargetId].showGameName, currentTurnDay );
					flagSteal = true;
					submitLog = true;
					appendRoomLog( GameConst.ACTION.KAITOU, stealUserId, stealTargetId );
				}
				// 飼い主
				if (dogOwners.Count > 0) {
					// The keys are copied first because values are written back into dogOwners
					// during the loop. Each owner without a pick gets a random other alive member,
					// recorded locally, sent by RPC and logged.
					List<int> opkey = new List<int>( dogOwners.Keys );
					foreach (int uid in opkey) {
						int otherTargetUserId = dogOwners[uid];
						if (otherTargetUserId == 0) {
							otherTargetUserId = turnChecker.LotFromAlivesWithoutUser( uid );
							dogOwners[uid] = otherTargetUserId;
							joinMember[uid].Talent( GameConst.TALENT_USE.DOG_OWNER, otherTargetUserId, joinMember[otherTargetUserId].showGameName, currentTurnDay );
							JrPhotonHandler.Instance.CallRPCTalent( uid, otherTargetUserId, GameConst.TALENT_USE.DOG_OWNER, currentTurnDay );
							SendTalentLog( uid, GameConst.TALENT_USE.DOG_OWNER, otherTargetUserId );
						}
					}
				}
				// WRAITH gets the same forced random pick on day 1 when none was chosen.
				if (wraithUserId > 0 && wraithTargetUserId == 0) {
					wraithTargetUserId = turnChecker.LotFromAlivesWithoutUser( wraithUserId );
					joinMember[wraithUserId].Talent( GameConst.TALENT_USE.WRAITH, wraithTargetUserId, joinMember[wraithTargetUserId].showGameName, currentTurnDay );
					JrPhotonHandler.Instance.CallRPCTalent( wraithUserId, wraithTargetUserId, GameConst.TALENT_USE.WRAITH, currentTurnDay );
					SendTalentLog( wraithUserId, GameConst.TALENT_USE.WRAITH, wraithTargetUserId );
				}
			}

			// 投票先無選択で投票無効の人をプレイヤーリストに格納
			if (toubouUserId > 0 && toubouTarget == 0 && currentTurnDay > 1 && dayDeadElder == 0 && JrUtility.getRoomRules( ruleList, GameConst.RULEID.TOUOBU ) == 1) {
				turnChecker.SetDead( toubouUserId, GameConst.DEADTYPE.TOUBOU_NOCHOOSE, GameConst.ACTION.TOUBOU_NOCHOOSE );
			}

			// Example: a talented wolf exists, every wolf stayed silent, so fortuneMax is 0 and
			// ignoredWolfCount is 1. The candidates are cleared, and the same condition is passed
			// to LotRadeAttack.
			if (talentedUserIds.Count > 0 && fortuneMax == 0 && ignoredWolfCount > 0) {
				turnChecker.ClearCandidates();
			}

			// Guarded members leave the list and unguarded ones die as NOTHEME. Whatever remains
			// is handed to LotRadeAttack.
			List<int> removeActUserIds = new List<int>();
			for (int i=0; i<kyoutwUserIds.Count; i++){
				// プレイヤーの噛み犠牲者に異常はないか競合チェック
				if (turnChecker.checkGuard( kyoutwUserIds[i] ) ) {
					removeActUserIds.Add( kyoutwUserIds[i] );
				} else {
					turnChecker.SetDead( kyoutwUserIds[i], GameConst.DEADTYPE.NOTHEME, GameConst.ACTION.NOTHEME );
				}
			}
			// The removal runs in its own loop because removing by index inside the check loop
			// would skip the next element.
			for (int i=0; i<removeActUserIds.Count; i++){
				kyoutwUserIds.Remove( removeActUserIds[i] );
			}

			// 遺跡守護者封印
			if (reviveWolfUserId > 0 && flagReviveFake) {
				turnChecker.SetExTalent( reviveWolfUserId, 0, GameConst.EXTALENTKEY.SUSPEND_DEAD );
				turnChecker.SetDead( reviveWolfUserId, GameConst.DEADTYPE.SUSPENDED, GameConst.ACTION.SUSPENDED );
			}


			// サイコキラーでの死亡リスト作成
			if (pyschicUserIds.Count > 0) {
				checkPsyco( targetFortune, pyschicUserIds, GameConst.TALENT_USE.FORTUNE );
				checkPsyco( guards, pyschicUserIds, GameConst.TALENT_USE.GUARD );

				checkPsyco( wanaTargets, pyschicUserIds, GameConst.TALENT_USE.WANA );
				// Only an unguarded holder dies. The target is zeroed so that the TOUBOU message
				// and the TOUBOU death further down are skipped.
				if (toubouTarget > 0 && pyschicUserIds.Contains( toubouTarget ) && !turnChecker.checkGuard( toubouUserId )) {
					toubouTarget = 0;
					turnChecker.SetDead( toubouUserId, GameConst.DEADTYPE.PSYCHO, GameConst.ACTION.PSYCHO );
				}
				checkPsyco( kenjaTargets, pyschicUserIds, GameConst.TALENT_USE.KENJA );
				checkPsyco( holyguardTargets, pyschicUserIds, GameConst.TALENT_USE.HOLYGUARD );
				checkPsyco( murderTargets, pyschicUserIds, GameConst.TALENT_USE.MURDER );
				checkPsyco( youjutuTargets, pyschicUserIds, GameConst.TALENT_USE.YOUJUTU );
				checkPsyco( liewolfTargets, pyschicUserIds, GameConst.TALENT_USE.LIEWOLF );
				if (outbreakTarget > 0 && pyschicUserIds.Contains( outbreakTarget ) && !turnChecker.checkGuard( outbreakUserId )) {
					outbreakTarget = 0;
					turnChecker.SetDead( outbreakUserId, GameConst.DEADTYPE.PSYCHO, GameConst.ACTION.PSYCHO );
				}
				if (presentTarget > 0 && pyschicUserIds.Contains( presentTarget ) && !turnChecker.checkGuard( presentUserId )) {
					presentTarget = 0;
					turnChecker.SetDead( presentUserId, GameConst.DEADTYPE.PSYCHO, GameConst.ACTION.PSYCHO );
				}
				// This test looks at witchUserId rather than the target, so a witch with no target
				// is still checked, against target 0.
				if (witchUserId > 0 && pyschicUserIds.Contains( witchTarget ) && !turnChecker.checkGuard( witchUserId )) {
					witchTarget = 0;
					turnChecker.SetDead( witchUserId, GameConst.DEADTYPE.PSYCHO, GameConst.ACTION.PSYCHO );
				}


				checkPsyco( dogOwners, pyschicUserIds, GameConst.TALENT_USE.DOG_OWNER );

				checkPsyco( fortuneFakeTargets, pyschicUserIds, GameConst.TALENT_USE.FORTUNE_FAKE );
				checkPsyco( needleTargets, pyschicUserIds, GameConst.TALENT_USE.NEEDLE );
				if (foxFortuneTargetUserId > 0 && pyschicUserIds.Contains( foxFortuneTargetUserId ) && !turnChecker.checkGuard( foxFortuneUserId )) {
					foxFortuneTargetUserId = 0;
					turnChecker.SetDead( foxFortuneUserId, GameConst.DEADTYPE.PSYCHO, GameConst.ACTION.PSYCHO );
				}
				if (wraithTargetUserId > 0 && pyschicUserIds.Contains( wraithTargetUserId ) && !turnChecker.checkGuard( wraithUserId )) {
					wraithTargetUserId = 0;
					turnChecker.SetDead( wraithUserId, GameConst.DEADTYPE.PSYCHO, GameConst.ACTION.PSYCHO );
				}
			}

			List<int> keyList = new List<int>();
			List<int> deadList = new List<int>();
			// Candidates, the remaining listed wolves and three flags (silent-cancel, double
			// attack, sick-wolf day) yield the attack list. Each entry is then either kept, set to
			// 0 (cancelled) or replaced.
			List<int> radeAttackAndGuard = turnChecker.LotRadeAttack( kyoutwUserIds,
				(talentedUserIds.Count > 0 && fortuneMax == 0 && ignoredWolfCount > 0),
				flagIsDoubleAttackWolf,
				daySickWolf == currentTurnDay
				);

			// A guard whose target is also a trap target dies by the trap unless they are
			// protected themselves. The guard and the trap holder are remembered for zeroing after
			// the loops.
			foreach (int guardUserId in guards.Keys)
			{
				int targetUserId = guards[guardUserId];
				if (targetUserId > 0)
				{
					turnChecker.SetExTalent( guardUserId, targetUserId, GameConst.EXTALENTKEY.MSG_GUARD );
					foreach (int wanaUserId in wanaTargets.Keys)
					{
						if (wanaTargets[wanaUserId] == targetUserId && !turnChecker.checkGuard( guardUserId )) {
							turnChecker.SetDead( guardUserId, GameConst.DEADTYPE.WANA, GameConst.ACTION.WANADEAD );
							deadList.Add( guardUserId );
							keyList.Add( wanaUserId );
						}
					}
				}
			}
			foreach (int wanaUserId in wanaTargets.Keys)
			{
				int targetUserId = wanaTargets[wanaUserId];
				if (targetUserId > 0)
				{
					turnChecker.SetExTalent( wanaUserId, targetUserId, GameConst.EXTALENTKEY.MSG_WANA );
				}
			}

			if (toubouUserId > 0 && toubouTarget > 0) {
				turnChecker.SetExTalent( toubouUserId, toubouTarget, GameConst.EXTALENTKEY.MSG_TOUBOU );
			}


			// ガード逆恨み
			// 罠師削除
			for (int i = 0; i < deadList.Count; i++) {
				// The guard that died and the traps that fired are zeroed only after the
				// enumeration, since writing into a map while enumerating its keys can invalidate
				// the enumerator. With the values zeroed they neither protect nor trap in the
				// attack checks below.
				guards[deadList[i]] = 0;
			}
			for (int i = 0; i < keyList.Count; i++) {
				wanaTargets[keyList[i]] = 0;
			}
			keyList.Clear();
			deadList.Clear();

			// Each positive attack target goes through traps, guards, protection, dog owners,
			// needles and then character rules. wanaCheckUserId keeps the original id, so every
			// matching rule still fires after the entry has been zeroed.
			for (int i=0; i<radeAttackAndGuard.Count; i++){
				if (radeAttackAndGuard[i] > 0)
				{
					// 罠かガードした人チェック
					int wanaCheckUserId = radeAttackAndGuard[i];
					// Every trap on the victim cancels the attack and kills a random wolf unless
					// that wolf is protected. Two traps on one victim draw two lots.
					foreach (int key in wanaTargets.Keys)
					{
						int targetUserId = wanaTargets[key];
						if (wanaCheckUserId == targetUserId) {
							radeAttackAndGuard[i] = 0;
							int wolfLot = turnChecker.LotFromWolfs(false);
							if (!turnChecker.checkGuard( wolfLot )) {
								turnChecker.SetDead( wolfLot, GameConst.DEADTYPE.WANA, GameConst.ACTION.WANADEAD );
							}
						}
					}
					// Any living guard on the victim cancels the attack, even one whose guard
					// message was not written because the guard died.
					foreach (int key in guards.Keys)
					{
						int targetUserId = guards[key];
						if (wanaCheckUserId == targetUserId) {
							radeAttackAndGuard[i] = 0;
						}
					}

					// 噛みを防がれた悲劇的な人
					if (turnChecker.checkGuard( wanaCheckUserId )) {
						radeAttackAndGuard[i] = 0;
					}

					// 犬の主人
					foreach (int key in dogOwners.Keys)
					{
						// On day 1 the owner picks made tonight are used. Later days read the
						// stored dogOwnerUserId. A dog owner cancels the attack only when no elder
						// died today.
						int targetUserId = dogOwners[key];
						if (currentTurnDay > 1) {
							targetUserId = joinMember[key].dogOwnerUserId;
						}
						if (targetUserId > 0 && wanaCheckUserId == targetUserId && dayDeadElder == 0) {
							radeAttackAndGuard[i] = 0;
						}
					}

					// 花屋の犠牲者
					foreach (int key in needleTargets.Keys)
					{
						int targetUserId = needleTargets[key];
						if (wanaCheckUserId == targetUserId) {
							radeAttackAndGuard[i] = 0;
						}
					}
					// Only attacks that are still live are checked against the victim's character
					// data, using resultWolf from the master table.
					if (radeAttackAndGuard[i] > 0) {
						// excf is true when the victim's actGroupId is 1 and an elder died today;
						// it turns off rules 2 to 10. Rule 11 ignores it.
						bool excf = ((joinMember[wanaCheckUserId].actGroupId == 1) && dayDeadElder > 0);
						// Example: resultWolf 2 with excf false cancels the attack. Rule 4 cancels
						// only when a TOUBOU target is still set after the PSYCHO checks.
						int charaCheckWolfResult = MasterCharacter.Instance.GetData( joinMember[wanaCheckUserId].realCharaId ).resultWolf;
						if (charaCheckWolfResult == 2 && !excf) radeAttackAndGuard[i] = 0;	// 能力かきけし
						else if (charaCheckWolfResult == 4 && toubouTarget > 0 && !excf) radeAttackAndGuard[i] = 0;	// 投票無効で対象にしない
						else if (charaCheckWolfResult == 3 && !excf) {
							// 道連れ、蝗の襲撃後自害
							int wolfLot = turnChecker.LotFromWolfs(false);
							// Under rule 3 the attack stands and a random wolf also dies unless
							// protected.
							if (!turnChecker.checkGuard(wolfLot))
							{
								turnChecker.SetDead( wolfLot, GameConst.DEADTYPE.TAKEALONG_WOLF, GameConst.ACTION.TAKEALONG_WOLF );
							}
						}
						else if (charaCheckWolfResult == 5 && !excf) {
							// Rule 5 cancels the attack and kills a random unprotected wolf as
							// PSYCHO.
							radeAttackAndGuard[i] = 0;
							int wolfLot = turnChecker.LotFromWolfs( false );
							if (!turnChecker.checkGuard( wolfLot ))
							{
								turnChecker.SetDead( wolfLot, GameConst.DEADTYPE.PSYCHO, GameConst.ACTION.PSYCHO );
							}
						}
						else if (charaCheckWolfResult == 6 && !excf) {
							// 狼を人外に
							submitLog = true;
							// Rule 6 logs CHANGEWOLF, gives the victim CHANGE_JINROW and cancels
							// the attack. The ex-talent is written before the entry is zeroed
							// because it uses the victim id.
							appendRoomLog( GameConst.ACTION.CHANGEWOLF, 0, radeAttackAndGuard[i] );
							turnChecker.SetExTalent( radeAttackAndGuard[i], 0, GameConst.EXTALENTKEY.CHANGE_JINROW );
							radeAttackAndGuard[i] = 0;
						}
						else if (charaCheckWolfResult == 7 && !excf) {
							// 遺跡守護者
							if (joinMember[radeAttackAndGuard[i]].deadSuspendedStatus == GameConst.SUSPENDDEADSTATUS.RESERVE) {
								submitLog = true;
								appendRoomLog( GameConst.ACTION.SUSPEND_ONCE, 0, radeAttackAndGuard[i] );
								turnChecker.SetExTalent( radeAttackAndGuard[i], 0, GameConst.EXTALENTKEY.SUSPEND_DEAD );
							}
						}
						else if (charaCheckWolfResult == 9 && !excf) {
							// ウィッチウルフ
							flagWarningYou = true;
							// Rule 9 leaves the attack in place. flagWarningYou changes several
							// later steps: revivals become reserved, WRAITH_COPY keys are removed,
							// the elder step is skipped and the day-limit win is not applied.
							turnChecker.SetExTalent( radeAttackAndGuard[i], 0, GameConst.EXTALENTKEY.CURSE_WARANINGYOU );
						}
						else if (charaCheckWolfResult == 8 && !excf) {
							// かけがえ
							int otherTargetUserId = joinMember[radeAttackAndGuard[i]].charaBaddyUserId;
							if (otherTargetUserId > 0 && joinMember[otherTargetUserId].deadDay == 0 ) {
								submitLog = true;
								appendRoomLog( GameConst.ACTION.MIGAWARI, radeAttackAndGuard[i], otherTargetUserId );
								radeAttackAndGuard[i] = otherTargetUserId;
								if (turnChecker.checkGuard( radeAttackAndGuard[i] ) ) { radeAttackAndGuard[i] = 0; }
							}
						}
						else if (charaCheckWolfResult == 10 && !excf) {
							// 病弱
							submitLog = true;
							// Rule 10 logs and marks the victim SICK, and the attack still kills.
							appendRoomLog( GameConst.ACTION.SICK, 0, radeAttackAndGuard[i] );
							turnChecker.SetExTalent( radeAttackAndGuard[i], 0, GameConst.EXTALENTKEY.SICK );
						}
						else if (charaCheckWolfResult == 11 && joinMember[radeAttackAndGuard[i]].isAttackOnce ) {
							submitLog = true;
							appendRoomLog( GameConst.ACTION.ATTACK_BUT_ALIVE, 0, radeAttackAndGuard[i] );
							turnChecker.SetExTalent( radeAttackAndGuard[i], 0, GameConst.EXTALENTKEY.ATTACK_BUT_ALIVE );
							radeAttackAndGuard[i] = 0;
						}
					}

				}
			}
			for (int i = 0; i < radeAttackAndGuard.Count; i++)
			{
				// Every nonzero entry dies as WOLF, including a non-real id such as the day-1 -1,
				// but only positive victims produce a result for the inteli wolves.
				if (radeAttackAndGuard[i] != 0) {
					turnChecker.SetDead( radeAttackAndGuard[i], GameConst.DEADTYPE.WOLF, GameConst.ACTION.RADE_WOLF );
					if (radeAttackAndGuard[i] > 0) {
						// ここで狐結果を作る
						for (int j=0; j<inteliUserIds.Count; j++){
							int foxintelUserId = inteliUserIds[j];
							// Each listed inteli wolf receives the same value, computed from the
							// victim for today.
							int foxChara = joinMember[radeAttackAndGuard[i]].charaIdForKenrow( currentTurnDay );
							turnChecker.SetExTalent( foxintelUserId, radeAttackAndGuard[i], GameConst.EXTALENTKEY.RESULT_KENROW , foxChara);
						}
					}
				}
			}
			// ここまで当日ホラー

			// ここから翌日ホラー
			if (flagExistPsychic && dayDeadElder == 0) {
				// 透視は霊界の必要あり
				foreach ( RoomMemberObject rop in joinMember.Values ) {
					// This runs only when a psychic is alive and no elder died today. It covers
					// members whose deadDay is today and whose death type is WOLF or
					// TAKEALONG_WOLF.
					if( rop.deadDay == currentTurnDay){
						if (rop.deadType == (int)GameConst.DEADTYPE.WOLF || rop.deadType == (int)GameConst.DEADTYPE.TAKEALONG_WOLF) {
							int psyhicHuman = joinMember[rop.userId].flagIsHumanForPsychic( currentTurnDay );
							turnChecker.SetExTalent( 0, rop.userId, GameConst.EXTALENTKEY.RESULT_PSYCHIC, psyhicHuman );
						}
					}
				}
			}

			// 参照するだけ
			foreach (int tuid in targetFortune.Keys) {
				if (tuid > 0 && targetFortune[tuid] > 0)
				{
					// Fortune results are written even for holders registered while dead, as long
					// as a positive target was recorded.
					int fortuneHuman = joinMember[targetFortune[tuid]].flagIsHumanForFortune( currentTurnDay );
					turnChecker.SetExTalent( tuid, targetFortune[tuid], GameConst.EXTALENTKEY.RESULT_FORTUNE, fortuneHuman );
				}
			}

			foreach (int tuid in kenjaTargets.Keys) {
				if (tuid > 0 && kenjaTargets[tuid] > 0)
				{
					int kenjaChara = joinMember[kenjaTargets[tuid]].charaIdForKenja( currentTurnDay );
					turnChecker.SetExTalent( tuid, kenjaTargets[tuid], GameConst.EXTALENTKEY.RESULT_KENJA, kenjaChara );
				}
			}

			foreach (int tuid in youjutuTargets.Keys) {
				if (tuid > 0 && youjutuTargets[tuid] > 0)
				{
					int youjutuChara = joinMember[youjutuTargets[tuid]].charaIdForKenja( currentTurnDay );
					turnChecker.SetExTalent( tuid, youjutuTargets[tuid], GameConst.EXTALENTKEY.RESULT_YOUJUTU, youjutuChara );
				}
			}

			foreach (int tuid in fortuneFakeTargets.Keys) {
				if (tuid > 0 && fortuneFakeTargets[tuid] > 0)
				{
					turnChecker.SetExTalent( tuid, fortuneFakeTargets[tuid], GameConst.EXTALENTKEY.RESULT_FAKE_FORTUNE, 0 );
				}
			}
			if (foxFortuneUserId > 0 && foxFortuneTargetUserId > 0)
			{
				int foxFortuneHuman = joinMember[foxFortuneTargetUserId].flagIsHumanForFortune( currentTurnDay );
				// The today entry exists because a positive fox target is only read from it.
				// execParam 0 replaces the value with 99.
				if (joinMember[foxFortuneUserId].talentTargetList[currentTurnDay].useTalent1.execParam == 0) {
					foxFortuneHuman = 99;
				}
				turnChecker.SetExTalent( foxFortuneUserId, foxFortuneTargetUserId, GameConst.EXTALENTKEY.RESULT_FOX_FORTUNE, foxFortuneHuman );
			}


			// 参照と死亡から生じるフォローアップ

			// 占われた呪殺しがいるか
			foreach (int tuid in targetFortune.Keys) {
				if (targetFortune[tuid] > 0)
				{
					int fortuneCharaResult = MasterCharacter.Instance.GetData( joinMember[targetFortune[tuid]].realCharaId ).resultFortune;
					// A fortune or kenja target whose resultFortune is 2 dies as CURSE, unless it
					// is already in attackedUserIds or is protected.
					if (fortuneCharaResult == 2 && !turnChecker.attackedUserIds.ContainsKey( targetFortune[tuid] ) && !turnChecker.checkGuard( targetFortune[tuid] ))
					{
						turnChecker.SetDead( targetFortune[tuid], GameConst.DEADTYPE.CURSE, GameConst.ACTION.CURSE );
					}
				}
			}
			foreach (int tuid in kenjaTargets.Keys) {
				if (kenjaTargets[tuid] > 0)
				{
					int fortuneCharaResult = MasterCharacter.Instance.GetData( joinMember[kenjaTargets[tuid]].realCharaId ).resultFortune;
					if (fortuneCharaResult == 2 && !turnChecker.attackedUserIds.ContainsKey( kenjaTargets[tuid] ) && !turnChecker.checkGuard( kenjaTargets[tuid] ))
					{
						turnChecker.SetDead( kenjaTargets[tuid], GameConst.DEADTYPE.CURSE, GameConst.ACTION.CURSE );
					}
				}
			}

			// 泥棒
			if (stealTargetId > 0)
			{
				// The copied character id from revisionCopyCharaId is sent with STEAL, and with
				// STEAL_STAGE when the steal was forced on day 1.
				int copyCharaId = JrUtility.revisionCopyCharaId( joinMember[stealTargetId].realCharaId );
				turnChecker.SetExTalent( stealUserId, stealTargetId, GameConst.EXTALENTKEY.STEAL, copyCharaId );
				// A target whose character has deadSteal above 0 dies from being stolen. No
				// protection check applies here.
				if ( MasterCharacter.Instance.GetData( joinMember[stealTargetId].realCharaId ).deadSteal > 0)
				{
					turnChecker.SetDead( stealTargetId, GameConst.DEADTYPE.DEADBYSTEAL, GameConst.ACTION.DEADBYSTEAL );
				}
				if (flagSteal){
					turnChecker.SetExTalent( stealUserId, stealTargetId, GameConst.EXTALENTKEY.STEAL_STAGE, copyCharaId );
				}
			}

			// 投票無効
			if (toubouTarget > 0) {
				// The TOUBOU holder dies if their target has a wolf talent or is still in the
				// attack list after all cancels and redirects.
				if (JrUtility.isTalentWolf( joinMember[toubouTarget].realTalentId ) || radeAttackAndGuard.Contains( toubouTarget )) {
					if (!turnChecker.checkGuard( toubouUserId )) {
						turnChecker.SetDead( toubouUserId, GameConst.DEADTYPE.TOUBOU, GameConst.ACTION.DEADBYTOUBOU );
					}
				}
			}

			// 暗殺者
			foreach (int murderUserId in murderTargets.Keys) {
				int murderTargetId = murderTargets[murderUserId];
				if (murderTargetId > 0)
				{
					turnChecker.SetExTalent( murderUserId, murderTargetId, GameConst.EXTALENTKEY.MSG_ANSATU );
					// The assassination message is always written; the death only happens when the
					// target is unprotected.
					if (!turnChecker.checkGuard( murderTargetId )) {
						turnChecker.SetDead( murderTargetId, GameConst.DEADTYPE.MURDER, GameConst.ACTION.DEAD_MURDER );
					}
				}
			}
			foreach (int liewolfUserId in liewolfTargets.Keys) {
				int targetUserId = liewolfTargets[liewolfUserId];
				if (liewolfUserId > 0 && targetUserId > 0)
				{
					turnChecker.SetExTalent( liewolfUserId, targetUserId, GameConst.EXTALENTKEY.LIEWOLF );
				}
			}

			// マッド
			if (outbreakTarget > 0) {
				turnChecker.SetExTalent( outbreakUserId, outbreakTarget, GameConst.EXTALENTKEY.OUTBREAK );
			}

			// プレゼント
			if (presentTarget > 0) {
				turnChecker.SetExTalent( presentUserId, presentTarget, GameConst.EXTALENTKEY.PRESENT );
			}

			// 魔女の毒
			if (witchTarget > 0 && witchResult == GameConst.TALENT_USE.WITCH_POISON) {
				turnChecker.SetExTalent( witchUserId, witchTarget, GameConst.EXTALENTKEY.MSG_POISON );
				// Poison kills an unprotected target and leaves the message either way.
				if (!turnChecker.checkGuard( witchTarget )) {
					turnChecker.SetDead( witchTarget, GameConst.DEADTYPE.POISON_DRAG, GameConst.ACTION.DRAG_POISON );
				}
			}

			// 飼い主
			foreach (int ownerId in dogOwners.Keys) {
				int targetUserId = dogOwners[ownerId];
				if (targetUserId > 0)
				{
					turnChecker.SetExTalent( ownerId, targetUserId, GameConst.EXTALENTKEY.SELECT_DOGOWNER );
				}
			}

			// 犬検
			foreach (int boneUserId in biteTargets.Keys) {
				int targetUserId = biteTargets[boneUserId];
				if (targetUserId > 0)
				{
					turnChecker.SetExTalent( boneUserId, targetUserId, GameConst.EXTALENTKEY.MSG_BITEOWNER );
					// A dog bite kills its target unless the target is protected.
					if (!turnChecker.checkGuard(targetUserId)){
						turnChecker.SetDead( targetUserId, GameConst.DEADTYPE.BITE_OWNER, GameConst.ACTION.BITE_OWNER );
					}
				}
			}

			// 花屋
			foreach (int uid in needleTargets.Keys)
			{
				int targetUserId = needleTargets[uid];
				if (uid > 0 && targetUserId > 0)
				{
					turnChecker.SetExTalent( uid, targetUserId, GameConst.EXTALENTKEY.MSG_NEEDLE );
					// The branches depend on the target's doneNeedleDay. 0 or an older day marks
					// today. The day before today marks today and also kills the target as
					// NEEDLE_TWICE; for example, marked on day 3 and needled again on day 4.
					int otherNeedleDay = joinMember[targetUserId].doneNeedleDay;
					if (otherNeedleDay > 0) {
						if (otherNeedleDay == currentTurnDay - 1) {
							joinMember[targetUserId].SetNeedle( currentTurnDay );
							turnChecker.SetExTalent( uid, targetUserId, GameConst.EXTALENTKEY.NEEDLE );
							if (!turnChecker.checkGuard( targetUserId )) {
								turnChecker.SetDead( targetUserId, GameConst.DEADTYPE.NEEDLE_TWICE, GameConst.ACTION.NEEDLE_TWICE ); // 2回連続でしてならず
							}
						} else if (otherNeedleDay == currentTurnDay) {
							// A target already marked for today dies without a new mark or a
							// NEEDLE message.
							if (!turnChecker.checkGuard( targetUserId ))
							{
								turnChecker.SetDead( targetUserId, GameConst.DEADTYPE.NEEDLE_TWICE, GameConst.ACTION.NEEDLE_TWICE ); // 2回連続でしてならず
							}
						} else {
							joinMember[targetUserId].SetNeedle( currentTurnDay );
							turnChecker.SetExTalent( uid, targetUserId, GameConst.EXTALENTKEY.NEEDLE );
						}
					}
					else {
						joinMember[targetUserId].SetNeedle( currentTurnDay );
						turnChecker.SetExTalent( uid, targetUserId, GameConst.EXTALENTKEY.NEEDLE );
					}
				}
			}

			if (wraithUserId > 0 && wraithTargetUserId > 0)
			{
				// The WRAITH target is stored in turnChecker as well as being sent as an
				// ex-talent.
				turnChecker.SetWraithTargetUserId( wraithTargetUserId );
				turnChecker.SetExTalent( wraithUserId, wraithTargetUserId, GameConst.EXTALENTKEY.WRAITH_SET );
			}

			bool flagExists = true;
			while (flagExists) {
				// checkTakeAlong returns true while it still finds deaths to add, so it runs until
				// a pass adds none and each new death can start another chain.
				flagExists = turnChecker.checkTakeAlong( ruleList, isEvening );			// 夜（採決前）で道連れ出なくなったら止める
			}

			// These two run after every death is settled and take the warning flag.
			turnChecker.checkFortunePupilUpgrade( flagWarningYou );


			// 巫女系蘇生を代表で出す
			turnChecker.checkRiviveAkazukin( flagWarningYou );


			if (witchTarget > 0 && witchResult == GameConst.TALENT_USE.WITCH_RAISE) {
				bool enableRevive = true;
				// A raise is refused when the current state is an ant-queen death and the target's
				// alivecountGroupId is 1, or when the target has realCharaId 11 while turnChecker
				// counts no youko.
				if (enableRevive && turnChecker.isDeadAntQueenCurrent() && MasterCharacter.Instance.GetData( joinMember[witchTarget].realCharaId ).alivecountGroupId == 1) {
					enableRevive = false;
				}
				if (enableRevive && joinMember[witchTarget].realCharaId == 11 && turnChecker.getCurrentCountOfYouko() == 0) {
					enableRevive = false;
				}
				if (enableRevive) {
					if (flagWarningYou) {
						// While flagWarningYou is set a revival is only reserved. The witch's
						// MSG_RIVIVE below is written even when the raise was refused.
						turnChecker.SetExTalent( witchTarget, 0, GameConst.EXTALENTKEY.REVIVAL_RESERVE );
					} else {
						turnChecker.SetExTalent( witchTarget, 0, GameConst.EXTALENTKEY.REVIVAL );
					}
					submitLog = true;
					appendRoomLog( GameConst.ACTION.RIVIVE, witchTarget, 0 );
				}
				turnChecker.SetExTalent( witchUserId, witchTarget, GameConst.EXTALENTKEY.MSG_RIVIVE );
			}
			// The revive wolf comes back only while its stored status is SUSPEND.
			if (reviveWolfUserId > 0 && joinMember[reviveWolfUserId].deadSuspendedStatus == GameConst.SUSPENDDEADSTATUS.SUSPEND) {
				if (flagWarningYou) {
					turnChecker.SetExTalent( reviveWolfUserId, 0, GameConst.EXTALENTKEY.REVIVAL_RESERVE );
				} else {
					turnChecker.SetExTalent( reviveWolfUserId, 0, GameConst.EXTALENTKEY.REVIVAL );
				}
				submitLog = true;
				appendRoomLog( GameConst.ACTION.RIVIVE, reviveWolfUserId, 0 );
			}

			// パニック屋
			if (panyaUserId > 0 && dayDeadElder == 0) {
				int panyaResult = 0;	// 0:なし
				// Being alive or copyPanya gives 1. Being in attackedUserIds or having died today
				// gives 2. Otherwise no result is written.
				if ( turnChecker.isAlive( panyaUserId ) || turnChecker.copyPanya) {
					if (dayDeadElder == 0) {
						panyaResult = 1;	// 1:生存していれば
					}
				} else if (turnChecker.attackedUserIds.ContainsKey( panyaUserId ) || joinMember[panyaUserId].deadDay == currentTurnDay) {
					panyaResult = 2;	// 2:死亡結果が出ていれば
				}
				if (panyaResult > 0) {
					turnChecker.SetExTalent( 0, 0, GameConst.EXTALENTKEY.RESULT_PANYA , panyaResult );
				}
			}
			// Order is only set when there are two or more attacks. The map is cleared and
			// refilled in the new order.
			if (turnChecker.attackedUserIds.Count > 1) {
				List<KeyValuePair<int, int>> pairs = new List<KeyValuePair<int, int>>( turnChecker.attackedUserIds );
				turnChecker.attackedUserIds.Clear();
				if (currentTurnDay == 1)
				{
					// 1日目はID順固定
					pairs.Sort(
					  (KeyValuePair<int, int> p1, KeyValuePair<int, int> p2) => {
						  // This key-difference comparator sorts by ascending userId.
						  return p1.Key - p2.Key;
					  }
					);
				} else
				{
					// On later days the attack order is random.
					Utility.ShuffleArray( pairs );
				}
				foreach (KeyValuePair<int, int> pair in pairs)
				{
					turnChecker.attackedUserIds.Add( pair.Key, pair.Value );
				}
			}

			// WRAITH系キーを消す
			if (flagWarningYou) {
				// When flagWarningYou is set, every WRAITH_COPY ex-talent is removed before
				// submitting.
				turnChecker.RemoveExtalent( GameConst.EXTALENTKEY.WRAITH_COPY );
			}

			// Elder death handling runs only when an elder was found and flagWarningYou is not
			// set.
			if (turnChecker.elderUserId > 0 && !flagWarningYou) {
				setDeadElder();
			}

			// checkEndGame fills winGroupIds. If no group has won and today is dayLimit, everyone
			// is set dead for going over the day and group 201 is added, except while
			// flagWarningYou is set.
			checkEndGame( turnChecker.attackedUserIds, turnChecker.submitExTalents );
			if (!flagWarningYou && winGroupIds.Count == 0 && currentTurnDay == dayLimit)
			{
				turnChecker.SetDeadAllOverDay();
				winGroupIds.Add( 201 );
			}

			// checkTalentTurnDay is advanced by reference, which is what stops a second resolution
			// for this day.
			submitTurnResult( JrPhotonHandler.Instance.CallRPCTalentResult, ref checkTalentTurnDay, submitLog );

			AddDevStateLogs( "能力送信 ,"+ photonOwner+","+ System.DateTime.Parse( TemporaryData.Instance.serverDateTimeString ).ToString( "mm:ss" ) );
			// The progress values set at the start are cleared once the result has been sent.
			timeProgressTalentEnd = 0;
			flagProgressTalentEndForce = false;

		}
		// Reached by host and non-host alike once the night is over. It is skipped when either
		// early return fires.
		enableNextTurn = true;
	}

	/// <summary>
	/// RPC callback shape: sender id, attacks with their values, ex-talent data, winning groups,
	/// extra winners, day and game state. Several step results share this signature.
	/// </summary>
	private delegate void TurnResultRPC( int gameUserId, Dictionary<int, int> attackedIds, List<int> exTalents, List<int> winGroupIds, List<int> addWinUserIds, int currentTurnDay, int currentStateGame );

	/// <summary>
	/// The host's end of a resolved step (the night here, the vote and the other step likewise):
	/// the result goes to every client with the step's RPC, the step's check day moves on and the
	/// room log is uploaded.
	/// </summary>
	private void submitTurnResult( TurnResultRPC callRPCResult, ref int checkTurnDay, bool submitLog )
	{
		// Only network games send the RPC. A local game just advances the day.
		if (TemporaryData.Instance.IsNetworkGame()) {
			callRPCResult(ownUserId,
				turnChecker.attackedUserIds,
				turnChecker.SendDataExTalent(),
				winGroupIds,
				addWinUserIds,
				currentTurnDay,
				(int)currentStateGame
			);
		}

		// This writes the caller's field through ref. Example: on day 3 the check day becomes 4.
		checkTurnDay = currentTurnDay + 1;

		if (TemporaryData.Instance.IsNetworkGame()) {
			// turnChecker's own log is appended to sb and forces an upload even when the caller
			// passed false.
			if (turnChecker.submitLog) {
				submitLog = true;
				sb.Append( turnChecker.getLog() );
			}
			// The upload carries room id, day, game state and sb's contents, so the caller must
			// have reset sb before this step started.
			if (submitLog) {
				HttpConnecter.ConnectRoomLog( TemporaryData.Instance.enterRoomId, currentTurnDay, (int)currentStateGame, sb.ToString() );
			}
		}
	}
}
