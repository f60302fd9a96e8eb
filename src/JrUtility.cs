/*
 * Static helpers shared across game screens, with no state of their own, reading master data and
 * session singletons such as MasterCharacter, MasterRules and TemporaryData.
 * getRoomPlayableCharacterList fills a roster up to the player count, capping wolves with
 * getWolfMax and counting them through isTalentWolfFromCharaId. The room detail builders lay
 * characters and rules out on grids, reusing a template object, optional pooled objects and view
 * lists, and filter dedicated rules through useTalentCharacter, useCharacter and
 * convertTalent2Character. playCommentSe parses tagged comment text and hands off to asynchronous
 * sound loaders. Other helpers score rule matching, gate the reward ad, set player icons, animate
 * a card and keep room logs in the one folder given by _PathSaveLocal.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Zensatra.Ad;

/// <summary>
/// Jr用共通処理
/// </summary>
public class JrUtility
{
	/// <summary>
	/// キャラクター一覧を元に、入室可能な一覧を返却する
	/// </summary>
	/// <returns>The room playable character list.</returns>
	/// <param name="charaList">Chara list.</param>
	public static List<int> getRoomPlayableCharacterList (int[] charaList, int playerNum)
	{
		// Builds the roster in three parts. First come the non-sub characters from charaList, in
		// input order. Then wolf (id 2) or filler (id 1) entries are added until the count reaches
		// playerNum. Sub characters go last. Ids 1 and 2 in the input are never copied over
		// directly; each id 2 only raises charaWolfCount, the pool of wolves the filling step may
		// draw from.
		var outList = new List<int> ();
		var subList = new List<int> ();
		// outWolfCount counts wolves already placed in outList, charaWolfCount counts wolves the
		// input allows, and charaMaxCountTotal is the non-sub size of outList before filling
		// starts.
		int outWolfCount = 0; // 狼系キャラ
		int charaWolfCount = 0; // 実存狼系キャラ
		int charaMaxCountTotal = 0; // MAXでいれられるキャラ数
		//初期値を先につっこんでおく
		foreach (var charaId in charaList) {
			if (charaId == 2) {
				charaWolfCount++;
			} else if (charaId != 1) {
				MasterCharacter.MasterCharacterData data = MasterCharacter.Instance.GetData (charaId);
				// Sub characters are held back and appended at the very end, so they never take a
				// player slot or count toward charaMaxCountTotal.
				if (data.subCharacter) {
					subList.Add (charaId);
				} else {
					outList.Add (charaId);
					charaMaxCountTotal++;
				}
				// This check runs after either branch, so a wolf-talent sub character still counts
				// as both placed and available.
				if (isTalentWolfFromCharaId (charaId)) {
					outWolfCount++;
					charaWolfCount++;
				}
			}
		}

		// 狼系キャラがいないので、狼を入れておく
		if (outWolfCount == 0) {
			// With no wolf-talent character chosen, one id 2 is forced in so the roster holds at
			// least one wolf, even when charaWolfCount is 0; it also takes a slot in
			// charaMaxCountTotal.
			outList.Add (2);
			outWolfCount++;
			charaMaxCountTotal++;
		}

		// n人数の場合、何人の狼系が入室していなければいけないか
		var outCount = charaMaxCountTotal;
		// Each step asks getWolfMax for the cap at the size the list will have once this entry is
		// added. Example: input [2, 5] with 5 a wolf talent and playerNum 8. outList starts as [5]
		// with one wolf placed and two available. Slots 2 to 6 get id 1 because the cap stays 1,
		// slot 7 gets id 2 because getWolfMax(7) is 2, and slot 8 gets id 1.
		for (; outCount != playerNum; outCount++) {
			var playerMaxWolfCount = getWolfMax (outList.Count + 1);
			if (outWolfCount < playerMaxWolfCount && outWolfCount < charaWolfCount) {
				outList.Add (2);
				outWolfCount++;
			} else {
				outList.Add (1);
			}
		}

		//副キャラを入れる
		outList.AddRange (subList);

		return outList;
	}

	/// <summary>
	/// 該当キャラがMAXで何人入れるか
	/// </summary>
	/// <param name="charaId">Chara identifier.</param>
	/// <param name="roomPlayerNum">Room player number.</param>
	public static int getCharaMaxCount (int charaId, int roomPlayerNum)
	{
		// Starts from 1, which is the result for any maxJoinType other than 1, 2 or 3. Type 1 uses
		// the master's fixed maxJoinCount. Type 2 adds one at 7, 13 and 19 players, the same steps
		// as getWolfMax, so 15 players gives 3. Type 3 gives 2 below 13 players and 4 from 13 up.
		var maxcount = 1;
		var charaData = MasterCharacter.Instance.GetData (charaId);
		if (charaData.maxJoinType == 1) {
			maxcount = charaData.maxJoinCount;
		} else if (charaData.maxJoinType == 2) {
			if (roomPlayerNum >= 7) {
				maxcount++;
			}
			if (roomPlayerNum >= 13) {
				maxcount++;
			}
			if (roomPlayerNum >= 19) {
				maxcount++;
			}
		} else if (charaData.maxJoinType == 3) {
			if (roomPlayerNum >= 13) {
				maxcount = 4;
			} else {
				maxcount = 2;
			}
		}
		return maxcount;
	}

	// プレイヤー数に対して、狼系キャラが何人入れるか計算
	public static int getWolfMax (int playerNum)
	{
		// Steps of six players from a base of 1: 1 to 6 players allow 1 wolf, 7 to 12 allow 2, 13
		// to 18 allow 3, and 19 or more allow 4.
		var playerMaxWolfCount = 1;
		if (playerNum >= 7) {
			playerMaxWolfCount++;
		}
		if (playerNum >= 13) {
			playerMaxWolfCount++;
		}
		if (playerNum >= 19) {
			playerMaxWolfCount++;
		}
		return playerMaxWolfCount;
	}

	/// <summary>
	/// 狼判定
	/// </summary>
	/// <param name="charaId">Chara identifier.</param>
	public static bool isTalentWolfFromCharaId (int charaId)
	{
		// Links a character id to the talent checks below through its MasterCharacter talentId.
		return isTalentWolf (MasterCharacter.Instance.GetData (charaId).talentId);
	}

	/// <summary>
	/// 狼系かどうか
	/// </summary>
	/// <returns><c>true</c>, if talent wolf was ised, <c>false</c> otherwise.</returns>
	/// <param name="talentId">Talent identifier.</param>
	public static bool isTalentWolf (GameConst.TALENT_MASTER talentId)
	{
		// getRoomPlayableCharacterList counts wolves with this set of five TALENT_MASTER values,
		// so a wolf talent missing here is not counted as a wolf there.
		return (talentId == GameConst.TALENT_MASTER.WOLF ||
		        talentId == GameConst.TALENT_MASTER.WOLF_RIVIVE ||
		        talentId == GameConst.TALENT_MASTER.WOLF_INTELI ||
		        talentId == GameConst.TALENT_MASTER.WOLF_TALENTED||
		        talentId == GameConst.TALENT_MASTER.WOLF_GREED);
	}

	/// <summary>
	/// 狼系かどうか
	/// </summary>
	/// <returns><c>true</c>, if use talent wolf was ised, <c>false</c> otherwise.</returns>
	/// <param name="talentId">Talent identifier.</param>
	public static bool isUseTalentWolf (GameConst.TALENT_USE talentId)
	{
		// Checks the TALENT_USE enum for actions, which is separate from TALENT_MASTER, so it
		// keeps its own list of two values.
		return (talentId == GameConst.TALENT_USE.RADE || talentId == GameConst.TALENT_USE.WOLF_GOUYOKU);
	}

	/// <summary>
	/// 占い系かどうか
	/// </summary>
	/// <returns><c>true</c>, if talent fortune was ised, <c>false</c> otherwise.</returns>
	/// <param name="talentId">Talent identifier.</param>
	public static bool isTalentFortune (GameConst.TALENT_MASTER talentId)
	{
		// Five TALENT_MASTER values count as fortune-telling; isUseTalentFortune below lists the
		// same five member names in the TALENT_USE enum.
		return (talentId == GameConst.TALENT_MASTER.FORTUNE ||
		        talentId == GameConst.TALENT_MASTER.KENJA ||
		        talentId == GameConst.TALENT_MASTER.YOUJUTU ||
		        talentId == GameConst.TALENT_MASTER.FORTUNE_FAKE ||
		        talentId == GameConst.TALENT_MASTER.FORTUNE_FOX
			);
	}

	/// <summary>
	/// 占い系かどうか
	/// </summary>
	/// <returns><c>true</c>, if use talent fortune was ised, <c>false</c> otherwise.</returns>
	/// <param name="talentId">Talent identifier.</param>
	public static bool isUseTalentFortune (GameConst.TALENT_USE talentId)
	{
		// Mirrors isTalentFortune over TALENT_USE; the two lists name the same five members.
		return (talentId == GameConst.TALENT_USE.FORTUNE ||
		        talentId == GameConst.TALENT_USE.KENJA ||
		        talentId == GameConst.TALENT_USE.YOUJUTU ||
		        talentId == GameConst.TALENT_USE.FORTUNE_FAKE ||
		        talentId == GameConst.TALENT_USE.FORTUNE_FOX);
	}

	/// <summary>
	/// 死因が人狼襲撃判定用
	/// </summary>
	public static bool isDeadSibou(int deadType)
	{
		// True only for the fixed set of death type codes listed; any other code, including 0,
		// gives false.
		return deadType == 10 ||
			deadType == 13 ||
			deadType == 14 ||
			deadType == 15 ||
			deadType == 16 ||
			deadType == 17 ||
			deadType == 18 ||
			deadType == 19 ||
			deadType == 20 ||
			deadType == 99;

	}

	/// <summary>
	/// 魔女の薬の残り使用数を算出する
	/// </summary>
	/// <param name="useTalentData">Use talent data.</param>
	public static Dictionary<GameConst.TALENT_USE, int> getWitchCount (Dictionary<int, TalentInfo> useTalentData)
	{
		// Starts from two potion uses in total, two poisons and one raise. It subtracts one for
		// each entry whose useTalent1 has a target (targetUserId above 0) and is a poison or a
		// raise; all other entries are ignored.
		var resultDic = new Dictionary<GameConst.TALENT_USE, int> ();
		var count = 2;
		int poisonMax = 2;
		int raiseMax = 1;
		foreach (var pair in useTalentData.Values) {
			if (pair.useTalent1.targetUserId > 0) {
				if (pair.useTalent1.useTalentId == GameConst.TALENT_USE.WITCH_POISON) {
					count--;
					poisonMax--;
				} else if (pair.useTalent1.useTalentId == GameConst.TALENT_USE.WITCH_RAISE) {
					count--;
					raiseMax --;
				}
			}
		}
		// Only the raise count is capped by the remaining total. One poison used gives poison 1,
		// raise 1, total 1. Two poisons give 0, 0, 0. One raise gives poison 2, raise 0, total 1.
		// WITCH_NOUSE holds the remaining total.
		raiseMax = Math.Min (count, raiseMax);
		resultDic.Add (GameConst.TALENT_USE.WITCH_POISON, poisonMax);
		resultDic.Add (GameConst.TALENT_USE.WITCH_RAISE, raiseMax);
		resultDic.Add (GameConst.TALENT_USE.WITCH_NOUSE, count);
		return resultDic;
	}

	/// <summary>
	/// キャラ数の陣営別テキスト
	/// </summary>
	/// <returns>The group count text.</returns>
	/// <param name="charaList">Chara list.</param>
	public static string getGroupCountText (List<int> charaList)
	{
		// Counts only non-sub characters, grouped by master groupId: 1 is the citizen camp, 2 is
		// the wolf camp, and any other value counts as other.
		var countCitizen = 0;
		var countWolf = 0;
		var countOther = 0;
		for (var i = 0; i < charaList.Count; i++) {
			var charaId = charaList [i];
			var charaData = MasterCharacter.Instance.GetData (charaId);
			var groupId = charaData.groupId;
			if (charaData.subCharacter) {
				continue;
			}
			if (groupId == 1) {
				countCitizen++;
			} else if (groupId == 2) {
				countWolf++;
			} else {
				countOther++;
			}
		}
		// Builds one line from fixed labels, in the form "市民陣営 5人 / 狼陣営 2人 / その他 1人".
		var sb = new StringBuilder ();
		sb.Append ("市民陣営 ");
		sb.Append (countCitizen);
		sb.Append ("人 / ");
		sb.Append ("狼陣営 ");
		sb.Append (countWolf);
		sb.Append ("人 / ");
		sb.Append ("その他 ");
		sb.Append (countOther);
		sb.Append ("人");
		return sb.ToString ();
	}

	/// <summary>
	/// ルーム詳細のキャラクター生成
	/// </summary>
	public static void createRoomDetailCharas (List<int> charaList, UILabel groupCount, DialogCharaObject charaObject, Action<int> tapAction)
	{
		// Passes no view or pool lists, so every character after the first is a fresh clone; the
		// layout uses the defaults below.
		createRoomDetailCharas (charaList, groupCount, charaObject, tapAction, null, null, 50f, 65f);
	}

	/// <summary>
	/// Keeps the caller's lists and row settings and fixes the grid's x origin at -230 and its
	/// column width at 115.
	/// </summary>
	public static void createRoomDetailCharas (List<int> charaList, UILabel groupCount, DialogCharaObject charaObject, Action<int> tapAction,
		List<DialogCharaObject> viewList, List<DialogCharaObject> poolList, float basey = 50f, float baseheight = 65f)
	{
		createRoomDetailCharas (charaList, groupCount, charaObject, tapAction, viewList, poolList, basey, baseheight, -230f, 115f);
	}

	public static void createRoomDetailCharas (List<int> charaList, UILabel groupCount, DialogCharaObject charaObject, Action<int> tapAction,
		List<DialogCharaObject> viewList, List<DialogCharaObject> poolList, float basey, float baseheight, float basex, float basewidth)
	{
		// Sorts the caller's list in place, so the caller sees ascending ids afterwards, and
		// getGroupCountText below reads the same sorted list.
		charaList.Sort ();
		int pos = 0;
		for (var i = 0; i < charaList.Count; i++) {
			var charaData = MasterCharacter.Instance.GetData (charaList [i]);

			DialogCharaObject item = null;
			// The first character reuses charaObject itself and is never added to viewList. Each
			// later one comes from poolList or is a new clone under charaObject's parent, and only
			// those go into viewList, so recycling viewList into poolList never pools the
			// template.
			if (pos == 0) {
				item = charaObject;
			} else {
				// 描画オブジェクトを生成
				// プールから取り出し
				if (poolList != null && poolList.Count > 0) {
					item = poolList [0];
					poolList.RemoveAt (0);
				} else {
					item = GameObject.Instantiate (charaObject, charaObject.transform.parent);
				}

				// 表示リストに登録する
				if (viewList != null) {
					viewList.Add (item);
				}
			}
			item.transform.localScale = Vector3.one;
			// Lays items on a five-column grid, with column pos % 5 and row pos / 5. With the
			// defaults, pos 7 is column 2, row 1, so x = -230 + 115 * 2 = 0 and y = -(50 + 65) =
			// -115.
			item.transform.localPosition = Vector3.right * (basex + (basewidth * (pos % 5))) + Vector3.down * (basey + (baseheight * (pos / 5)));
			item.SetCharaId (charaList [i]);
			// Each item's tap handler is replaced, so a pooled object keeps no handler from its
			// previous use.
			item.OnTapAction = tapAction;
			item.gameObject.SetActive (true);

			pos++;
		}
		// groupCount may be null, in which case only the grid is built.
		if (groupCount != null) {
			groupCount.text = getGroupCountText (charaList);
		}
	}

	/// <summary>
	/// ルーム詳細の特殊ルール生成
	/// </summary>
	public static void createRoomDetailRules (List<int> charaList, int[] ruleList, DialogRuleObject ruleObject, Action<GameConst.RULEID, List<int>> helpAction)
	{
		// Passes null view and pool lists, so every rule after the first is freshly cloned.
		createRoomDetailRules (charaList, ruleList, ruleObject, null, null, helpAction);
	}

	public static void createRoomDetailRules (List<int> charaList, int[] ruleList, DialogRuleObject orgRuleObject, List<DialogRuleObject> viewList, List<DialogRuleObject> poolList,
		Action<GameConst.RULEID, List<int>> helpAction)
	{
		// Fixes the first row at 50 below the origin and the row height at 30.
		createRoomDetailRules (charaList, ruleList, orgRuleObject, viewList, poolList, 50f, 30f, helpAction);
	}

	public static void createRoomDetailRules (List<int> charaList, int[] ruleList, DialogRuleObject orgRuleObject, List<DialogRuleObject> viewList, List<DialogRuleObject> poolList,
		float startPos, float height, Action<GameConst.RULEID, List<int>> helpAction)
	{
		var count = 0;
		// Walks every master rule in master order. A rule is shown only if it applies to the
		// current game type. A rule dedicated to talents or characters is shown only if charaList
		// contains a matching character.
		for (var i = 0; i < MasterRules.Instance.ruleSet.datas.Length; i++) {
			var ruleData = MasterRules.Instance.ruleSet.datas [i];

			// Local games drop skipLocal rules, network games drop skipOnline rules, and world
			// games drop WATCHER_COMMENT.
			if (TemporaryData.Instance.IsLocalGame () && ruleData.skipLocal) {
				continue;
			}
			if (TemporaryData.Instance.IsNetworkGame () && ruleData.skipOnline) {
				continue;
			}
			if (TemporaryData.Instance.IsWorldGame () && ruleData.ruleId == GameConst.RULEID.WATCHER_COMMENT) {
				continue;
			}

			// With a null ruleList every rule reads as 0.
			var ruleValue = getRoomRules (ruleList, ruleData.ruleId);

			// 専用ルール
			if (ruleData.dedicateType == GameConst.RULE_DEDICATETYPE.TALENT) {
				// useTalentCharacter turns the required talents into visible character ids through
				// convertTalent2Character; a null dedicates array never hides the rule.
				if (ruleData.dedicates != null && !useTalentCharacter (charaList, ruleData.dedicates)) {
					continue;
				}
			} else if (ruleData.dedicateType == GameConst.RULE_DEDICATETYPE.CHARA) {
				if (ruleData.dedicates != null && !useCharacter (charaList, new List<int> (ruleData.dedicates))) {
					continue;
				}
			}

			DialogRuleObject item = null;
			// As with characters, the first shown rule reuses orgRuleObject and is not put in
			// viewList; later rules come from the pool or are clones.
			if (count == 0) {
				item = orgRuleObject;
			} else {
				// 描画オブジェクトを生成
				// プールから取り出し
				if (poolList != null && poolList.Count > 0) {
					item = poolList [0];
					poolList.RemoveAt (0);
				} else {
					item = GameObject.Instantiate (orgRuleObject, orgRuleObject.transform.parent);
				}

				// 表示リストに登録する
				if (viewList != null) {
					viewList.Add (item);
				}
			}
			item.gameObject.SetActive (true);
			item.gameObject.layer = orgRuleObject.gameObject.layer;
			item.transform.localScale = Vector3.one;
			// count grows only for rules that are shown, so skipped rules leave no gap. With the
			// defaults, the third shown rule sits at y = -(50 + 30 * 2) = -110.
			item.transform.localPosition = Vector3.down * (startPos + (height * count++));
			// Without valueText the raw value is printed with its unit. With valueText, the value
			// is used as an index into it, so a value at or past its length throws
			// IndexOutOfRangeException.
			if (ruleData.valueText == null || ruleData.valueText.Length == 0) {
				item.SetData (ruleData.ruleId, ruleData.title, ruleValue.ToString () + ruleData.unit);
			} else {
				item.SetData (ruleData.ruleId, ruleData.title, ruleData.valueText [ruleValue]);
			}

			// The closure captures the charaList reference, so the help action receives the list
			// itself, not a copy taken here.
			item.helpAction = (GameConst.RULEID ruleId) => {
				helpAction(ruleId, charaList);
			};
		}
	}

	/// <summary>
	/// 戦歴表示オブジェクト生成
	/// </summary>
	/// <param name="prefab">Prefab.</param>
	public static void createRecordViews (int userId, RecordObject prefab, Transform parentTotal, Transform parentWorld, Transform parentKeyword, Transform parentFriendList, Transform tailList)
	{
		// Passes no view or pool lists, so each call instantiates a new object for every record.
		createRecordViews (userId, prefab, parentTotal, parentWorld, parentKeyword, parentFriendList, tailList, null, null);
	}

	public static void createRecordViews (int userId, RecordObject prefab, Transform parentTotal, Transform parentWorld, Transform parentKeyword, Transform parentFriendList, Transform tailList,
		List<RecordObject> viewObjectList, List<RecordObject> poolObjectList)
	{
		// When viewObjectList is given, poolObjectList must be non-null: every shown object is
		// hidden and moved to the pool before the list is rebuilt.
		if (viewObjectList != null) {
			for (var i = 0; i < viewObjectList.Count; i++) {
				viewObjectList [i].gameObject.SetActive (false);
				poolObjectList.Add (viewObjectList [i]);
			}
			viewObjectList.Clear ();
		}

		// viewCounter keeps a running row index per view type, so records of one type stack inside
		// their own parent however the types interleave in Record.RECORDS.
		var viewCounter = new Dictionary<GameConst.GAMEMODE, int> ();
		foreach (Record.RECORDINFO record in Record.RECORDS) {
			// WORLD, FRIEND_KEYWORD and FRIEND_LIST have their own parents; every other view type
			// falls back to parentTotal.
			var viewParent = parentTotal;
			if (record.viewtype == GameConst.GAMEMODE.WORLD) {
				viewParent = parentWorld;
			} else if (record.viewtype == GameConst.GAMEMODE.FRIEND_KEYWORD) {
				viewParent = parentKeyword;
			} else if (record.viewtype == GameConst.GAMEMODE.FRIEND_LIST) {
				viewParent = parentFriendList;
			}
			var count = 0;
			if (viewCounter.ContainsKey (record.viewtype)) {
				count = viewCounter [record.viewtype];
			} else {
				viewCounter.Add (record.viewtype, 0);
			}
			
			// 総戦歴は既存である GoodParam の値を使います
			int valueGTTotal = 0;
			// Both good counts come from Param for the current user. For other users they come
			// from the ranking entry's paramList under fixed keys, or 0 when the key is absent.
			// Every other value is a Record total, read from the ranking's recordList for other
			// users.
			if (record.valueType == Record.VALUE.NUM_GOOD) {
				if (userId == UserStatus.Instance.id_user) {
					valueGTTotal = Param.Instance.GetParam (Param.VALUE.GOOD_NUM).num;
				} else {
					valueGTTotal = Ranking.Instance.GetRankingData (userId).paramList.ContainsKey (22) ? Ranking.Instance.GetRankingData (userId).paramList [22].num : 0;
				}
			} else if (record.valueType == Record.VALUE.NUM_GOOD_RECEIVE) {
				if (userId == UserStatus.Instance.id_user) {
					valueGTTotal = Param.Instance.GetParam (Param.VALUE.GOOD_NUM_RECEIVE).num;
				} else {
					valueGTTotal = Ranking.Instance.GetRankingData (userId).paramList.ContainsKey (21) ? Ranking.Instance.GetRankingData (userId).paramList [21].num : 0;
				}
			} else {
				// 自分のデータ取得
				if (userId == UserStatus.Instance.id_user) {
					valueGTTotal = Record.Instance.GetRecordValueGTTotal (record.gametype, record.valueType);
				} else {
					valueGTTotal = Record.Instance.GetRecordValueGTTotal (Ranking.Instance.GetRankingData (userId).recordList, record.gametype, record.valueType);
				}
			}

			// Pooled objects are reused as they are, while new ones are created under viewParent.
			// The layer of each object and its children is then set to viewParent's layer.
			RecordObject item = null;
			//プールから取り出し
			if (poolObjectList != null && poolObjectList.Count > 0) {
				item = poolObjectList [0];
				poolObjectList.RemoveAt (0);
			} else {
				item = GameObject.Instantiate (prefab, viewParent);
			}

			//表示リストに登録する
			if (viewObjectList != null) {
				viewObjectList.Add (item);
			}
			item.gameObject.SetActive (true);
			item.gameObject.layer = viewParent.gameObject.layer;
			NGUITools.SetChildLayer (item.transform, viewParent.gameObject.layer);
			item.transform.localScale = Vector3.one;
			// Rows are 60 apart, starting one row down: the first record of a type sits at y = -60
			// and the third at -180.
			item.transform.localPosition = Vector3.down * (count + 1) * 60f;
			item.Set (record.title, valueGTTotal.ToString () + record.unit);
			// Stores count + 1 as the row index for the next record of this view type.
			viewCounter [record.viewtype] = ++count;
		}

		//並び替え
		var recordHeight = NGUIMath.CalculateRelativeWidgetBounds (parentTotal.transform, true).size.y + 20f;
		parentWorld.transform.localPosition = Utility.setVectorY (parentWorld.transform.localPosition, -recordHeight);
		recordHeight += NGUIMath.CalculateRelativeWidgetBounds (parentWorld.transform, true).size.y + 20f;
		parentKeyword.transform.localPosition = Utility.setVectorY (parentKeyword.transform.localPosition, -recordHeight);
		recordHeight += NGUIMath.CalculateRelativeWidgetBounds (parentKeyword.transform, true).size.y + 20f;
		parentFriendList.transform.localPosition = Utility.setVectorY (parentFriendList.transform.localPosition, -recordHeight);
		recordHeight += NGUIMath.CalculateRelativeWidgetBounds (parentFriendList.transform, true).size.y + 20f;
		tailList.transform.localPosition = Utility.setVectorY (tailList.transform.localPosition, -recordHeight);
	}

	/// <summary>
	/// 使われてるキャラの中に、対象になるキャラがいるかどうか
	/// </summary>
	/// <returns><c>true</c>, if talent character was used, <c>false</c> otherwise.</returns>
	/// <param name="charaList">Use character list.</param>
	/// <param name="needTalent">Need talent.</param>
	public static bool useTalentCharacter (List<int> charaList, GameConst.TALENT_MASTER[] needTalent)
	{
		// A null requirement counts as met; otherwise the talent values are cast to int and
		// handled by the int[] overload.
		if (needTalent == null) {
			return true;
		}
		return useTalentCharacter (charaList, Array.ConvertAll (needTalent, In => (int)In));
	}

	public static bool useTalentCharacter (List<int> charaList, int[] needTalent)
	{
		if (needTalent == null) {
			return true;
		}
		// Collects every visible character whose master talent is in needTalent, so the check
		// passes when charaList holds any of them. An empty needTalent yields no characters and so
		// returns false.
		var needCharas = new List<int> ();
		foreach (var talentId in needTalent) {
			needCharas.AddRange (convertTalent2Character ((GameConst.TALENT_MASTER)talentId));
		}
		return useCharacter (charaList, needCharas);
	}

	/// <summary>
	/// 特定キャラを指定した場合
	/// </summary>
	public static bool useCharacter (List<int> useCharaIds, List<int> needCharaIds)
	{
		// True on the first id found in both lists; an empty list on either side gives false.
		foreach (var charaId in useCharaIds) {
			if (needCharaIds.Contains (charaId)) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// 天職を元に、該当キャラを割り出します
	/// </summary>
	/// <returns>The talent2 character.</returns>
	/// <param name="talents">Talents.</param>
	public static List<int> convertTalent2Character (int[] talents)
	{
		// Casts the ints to TALENT_MASTER and reuses the array overload.
		return convertTalent2Character (Array.ConvertAll (talents, In => (GameConst.TALENT_MASTER)In));
	}

	public static List<int> convertTalent2Character (GameConst.TALENT_MASTER[] talents)
	{
		// Merges the per-talent results without duplicates and sorts them ascending, so results
		// {5, 3} and {3, 8} give [3, 5, 8].
		var ret = new List<int> ();
		foreach (var talentId in talents) {
			var chardIds = convertTalent2Character (talentId);
			foreach (var chardId in chardIds) {
				if (!ret.Contains (chardId)) {
					ret.Add (chardId);
				}
			}
		}
		ret.Sort ();
		return ret;
	}

	public static List<int> convertTalent2Character (GameConst.TALENT_MASTER talentId)
	{
		var ret = new List<int> ();

		// Talent value 0 matches nothing and returns an empty list. Otherwise every master
		// character with the same talent and open other than 0 is returned, in GetDataKeyList
		// order.
		if ((int)talentId != 0) {

			var keys = MasterCharacter.Instance.GetDataKeyList ();
			foreach (var charaId in keys) {
				var data = MasterCharacter.Instance.GetData (charaId);
				if (data.open == 0) {
					// not show
					continue;
				}

				if (talentId == MasterCharacter.Instance.GetData (charaId).talentId) {
					ret.Add (charaId);
				}
			}
		}

		return ret;
	}

	public static int revisionCopyCharaId (int charaId)
	{
		// A character with the STEAL talent is replaced by id 1; every other id comes back
		// unchanged.
		var talentId = MasterCharacter.Instance.GetData (charaId).talentId;
		if (talentId == GameConst.TALENT_MASTER.STEAL) {
			charaId = 1;
		}
		return charaId;
	}

	/// <summary>
	/// コメントからコミュキャラID取得
	/// </summary>
	/// <returns>The コミュキャラI d from comment.</returns>
	/// <param name="comment">Comment.</param>
	public static int parseCOCharaIdFromComment (string comment)
	{
		var charaId = 0;
		// The comment must contain both "jrco" and a comma. The second comma-separated field is
		// parsed as the id, so "jrco,15" gives 15. A non-numeric field makes int.Parse throw
		// FormatException, and any other text gives 0.
		if (comment.Contains ("jrco") && comment.Contains (",")) {
			var array = comment.Split (new char[]{ ',' });
			if (2 <= array.Length) {
				charaId = int.Parse (array [1]);
			}
		}
		return charaId;
	}

	/// <summary>
	/// コメントからコミュスタンプ情報を取得
	/// </summary>
	public static void parseStampIdFromComment (string commnet, ref int stampGroupId, ref int stampId, ref string stampText)
	{
		// Needs "jrsta", a comma and at least four fields, so "jrsta,3,12,hi" sets group 3, stamp
		// 12 and text "hi". With fewer fields the ref values keep what the caller passed in, and
		// any text after a further comma is dropped.
		if (commnet.Contains ("jrsta") && commnet.Contains (",")) {
			var array = commnet.Split (new char[]{ ',' });
			if (4 <= array.Length) {
				stampGroupId = int.Parse (array [1]);
				stampId = int.Parse (array [2]);
				stampText = array [3];
			}
		}
	}

	public static void playCommentSe (GameConst.COMMENTTYPE commentType, GameConst.FRAMETYPE frameType, string comment, int sendUserId)
	{
		if (commentType == GameConst.COMMENTTYPE.CO) {
			// コミュニケーションアウトサウンド
			int charaId = parseCOCharaIdFromComment (comment);
			if (charaId > 0) {
				playCommnetCOSe ();
			}
		} else if (commentType == GameConst.COMMENTTYPE.STAMP) {
			// スタンプに応じたサウンドがあるか？
			int stampGroupId = 0;
			// The zero defaults mean a comment that does not parse as a stamp plays nothing,
			// because stampId must be above 0.
			int stampId = 0;
			string stampText = string.Empty;
			parseStampIdFromComment (comment, ref	stampGroupId, ref	stampId, ref	stampText);
			if (stampId > 0) {
				playCommnetStampSe (stampGroupId, stampId);
			}
		} else if (commentType == GameConst.COMMENTTYPE.TEXT) {
			// Text comments make a sound only when sendUserId is above 0.
			if (sendUserId > 0) {
				playCommnetFrameSe (frameType);
			}
		}
	}

	public static void playCommnetCOSe ()
	{
		// Loads the clip asynchronously and plays it in the callback, skipping a null clip; the
		// stamp and frame helpers below follow the same pattern.
		JrAssetBundleManager.Instance.GetStampSeAsync ("snd_comingout", "stamp_comingout", (AudioClip ac) => {
			if (ac != null) {
				SoundManager.PlaySe (ac);
			}
		});
	}

	public static void playCommnetStampSe (int stampGroupId, int stampId)
	{
		// Stamps without a soundName play nothing; otherwise the group id is passed to the loader
		// along with the sound name.
		var stampData = MasterStamp.Instance.GetData (stampId);
		var soundName = stampData.soundName;
		if (!string.IsNullOrEmpty (soundName)) {
			JrAssetBundleManager.Instance.GetStampSeAsync (stampGroupId, soundName, (AudioClip ac) => {
				if (ac != null) {
					SoundManager.PlaySe (ac);
				}
			});
		}
	}

	public static void playCommnetFrameSe (GameConst.FRAMETYPE frameType)
	{
		JrAssetBundleManager.Instance.GetCommentSeAsync (frameType, (AudioClip ac) => {
			if (ac != null) {
				SoundManager.PlaySe (ac);
			}
		});
	}

	/// <summary>
	/// ruleSetからTemporaryDataに値を設定
	/// 内部では上限を調査し、それを超えないように報蔵をせず補正する
	/// </summary>
	/// <param name="ruleSet">Rule set.</param>
	public static void SetTemporaryFromRules (UserRule.RuleSet ruleSet)
	{
		// Clears the room's character set before rebuilding it from ruleSet.ruleChara.
		TemporaryData.Instance.InitRoomChara ();
		//報蔵を一度取り出し
		var recchar = new Dictionary<int, int> ();
		// Counts how many times each id appears in ruleChara.
		foreach (var cid in ruleSet.ruleChara) {
			if (!recchar.ContainsKey (cid)) {
				recchar.Add (cid, 0);
			}
			recchar [cid]++;
		}
		foreach (var cid in recchar.Keys) {
			// Id 1 is never added here. Ids with open 0 are always skipped, and open 2 is skipped
			// in network games. In local games open 1 is skipped, as is any character that is not
			// a default, not purchased and not covered by IsPurchaseRoleSet.
			if (cid == 1) {
				//平民だけカウント除外（とりあえず報蔵の項目で補正を入れておく）
				continue;
			}
			if (MasterCharacter.Instance.GetData (cid).open == 0) {
				//表示除外キャラクターがルール上で検出されたならスキップ
				continue;
			}
			if (TemporaryData.Instance.IsNetworkGame () && MasterCharacter.Instance.GetData (cid).open == 2) {
				//ローカルロールそのままにオンラインロールを行なった場合に、ローカルロール専用キャラを省く
				continue;
			}
			if (TemporaryData.Instance.IsLocalGame ()) {
				if (MasterCharacter.Instance.GetData (cid).open == 1) {
					continue;
				}
				if (!MasterCharacter.Instance.GetData (cid).useDefault && !PurchaseChara.Instance.IsPurchase (cid) && !IsPurchaseRoleSet ()) {
					continue;
				}
			}
			//上限何回加算されているかを求める
			var limitcount = recchar [cid] / MasterCharacter.Instance.GetData (cid).addNumJoin;
			for (var count = 0; count < limitcount; count++) {
				TemporaryData.Instance.AddRoomCharaSet (cid);
			}
		}
	}

	/// <summary>
	/// ロールセットを解禁しているか？
	/// </summary>
	/// <returns><c>true</c>, if purchase role set was ised, <c>false</c> otherwise.</returns>
	public static bool IsPurchaseRoleSet ()
	{
		// ROLE_SET num 1 unlocks the role set, num 2 unlocks it only while Utility.inTerm accepts
		// parameter.text, and any other value leaves it locked.
		bool ret = false;
		Param.ParamData parameter = Param.Instance.GetParam (Param.VALUE.ROLE_SET);
		if (parameter.num == 1) {
			ret = true;
		} else if (parameter.num == 2 && Utility.inTerm (string.Empty, parameter.text)) {
			ret = true;
		}
		return ret;
	}

	/// <summary>
	/// ルームルールをゲットする
	/// </summary>
	/// <returns>The room rules.</returns>
	/// <param name="ruleList">Rule list.</param>
	/// <param name="ruleId">Rule identifier.</param>
	public static int getRoomRules (int[] ruleList, GameConst.RULEID ruleId)
	{
		// Uses the RULEID's numeric value as the index. A null list reads as 0 for every rule, and
		// an id past the array's end throws.
		if (ruleList != null) {
			return ruleList [(int)ruleId];
		}
		return 0;
	}

	/// <summary>
	/// Userのルールリストを使って、部屋のルール配列を生成
	/// </summary>
	/// <returns>The room rules list.</returns>
	public static int[] createCurrentRoomRulesList ()
	{
		// Converts the user's current rule set with the overload below.
		return createRoomRulesList (UserRule.Instance.currentRule);
	}

	public static int[] createRoomRulesList (UserRule.RuleSet ruleSet)
	{
		// Keeps the order of ruleSet.rules, so getRoomRules finds a rule's value only if position
		// i holds the value for the RULEID numbered i.
		var ruleList = new List<int> ();
		for (var i = 0; i < ruleSet.rules.Length; i++) {
			ruleList.Add ((int)ruleSet.rules [i]);
		}
		return ruleList.ToArray ();
	}

	/// <summary>
	/// 自分のルールとの一致度を算出する
	/// </summary>
	/// <param name="myRule">My rule.</param>
	/// <param name="roomRuleCharas">Room rule charas.</param>
	public static int GetMatchingRate (UserRule.RuleSet myRule, int[] roomRuleCharas, int roomRulePlayerNum, int[] roomRules)
	{
		// 自分のキャラクターと素材キャラ一致数///////////////////////
		var myUserSetChara = new List<int> ();
		foreach (var cid in myRule.ruleChara) {
			if (!myUserSetChara.Contains (cid)) {
				myUserSetChara.Add (cid);
			}
		}
		// Works on distinct ids from myRule and removes each one found in the room, so the removed
		// count is how many of my characters the room shares.
		var originalCount = myUserSetChara.Count;
		foreach (var cid in roomRuleCharas) {
			if (myUserSetChara.Contains (cid)) {
				myUserSetChara.Remove (cid);
			}
		}
		// Worth up to 400, scaled by the share of my distinct characters present in the room: 3 of
		// 4 gives 300.
		var charaMatch = 400 * (originalCount - myUserSetChara.Count) / originalCount;

		// プレイヤー数の一致
		var playerNumMatch = 200 - Mathf.Abs(myRule.playerNum - roomRulePlayerNum) * 200 / 16;

		// 吊り手数の一致
		var daytimeMatch = 200 - Mathf.Abs(myRule.GetValue (GameConst.RULEID.DAYTIME) - getRoomRules (roomRules, GameConst.RULEID.DAYTIME)) * 200 / 5;

		// 特殊ルールの一致
		// ルールの数
		var tokushuTotal = 0;
		// 一致しているルールの数
		var tokushuMatchCount = 0;
		// Scores rule ids 1 to 17 only. A rule dedicated to talents or characters absent from the
		// room is left out of both counts, and each remaining rule matches when the room value
		// equals mine.
		for (int i = 1; i < 18; i++) {
			var data = MasterRules.Instance.ruleSet.GetRuleData ((GameConst.RULEID)i);
			if (data.dedicateType == GameConst.RULE_DEDICATETYPE.TALENT) {
				if (data.dedicates != null && !useTalentCharacter (new List<int> (roomRuleCharas), data.dedicates)) {
					continue;
				}
			} else if (data.dedicateType == GameConst.RULE_DEDICATETYPE.CHARA) {
				if (data.dedicates != null && !useCharacter (new List<int> (roomRuleCharas), new List<int> (data.dedicates))) {
					continue;
				}
			}
			tokushuTotal++;
			// 今回のルール内で該当ルールが一致したルールか
			bool isTotalTokushu = getRoomRules (roomRules, (GameConst.RULEID)i) == myRule.GetValue ((GameConst.RULEID)i);
			tokushuMatchCount += isTotalTokushu ? 1 : 0;
		}
		var tokushuMatch = 200 * (tokushuMatchCount) / tokushuTotal;

		// Player count loses 200/16 per player of difference and the DAYTIME rule loses 200/5 per
		// step, each from 200, in integer math, so gaps beyond 16 players or 5 steps go negative.
		// Example: characters 300, players 4 apart gives 150, DAYTIME 1 apart gives 160, 6 of 8
		// rules gives 150; 760 / 10 = 76.
		return (charaMatch + playerNumMatch + daytimeMatch + tokushuMatch) / 10;
	}

	/// <summary>
	/// good数表記
	/// </summary>
	/// <returns>The good count.</returns>
	/// <param name="count">Count.</param>
	public static string parseGoodCount (int count)
	{
		// 1万まで
		if (count < 10000) {
			return count.ToString ();
		}
		// 9999万まで
		// int.MaxValue = 2147483647
		if (count < 99990000) {
			// Values from 10000 up are floored to units of 10000 with 万, so 123456 gives "12万" and
			// 99989999 gives "9998万"; from 99990000 up the text is fixed at "9999万".
			return (count / 10000).ToString () + "万";
		}
		return "9999万";
	}

	/// <summary>
	/// 検索用に文字列を正規化する
	/// </summary>
	/// <returns>The text for search.</returns>
	/// <param name="org">Org.</param>
	public static string convertTextForSearch (string org)
	{
		// Null or empty input is returned as is. Otherwise the text is uppercased by
		// Utility.convertUpper, then passed to StringWidthConverter with argument 15, so search
		// keys and targets compare alike only when both go through this method.
		if (string.IsNullOrEmpty (org)) {
			return org;
		}
		return StringWidthConverter.ConvertString (Utility.convertUpper (org), 15);
	}

	/// <summary>
	/// リワードボタンを見せるかどうか
	/// </summary>
	/// <returns><c>true</c>, if reward was shown, <c>false</c> otherwise.</returns>
	public static bool flagShowReward ()
	{
		// イベント中はボタン非表示
		if (JrUtility.flagFreeEvent (GameConst.GAMEMODE.ALL)) {
			// The checks run in order and the first one that fails hides the button: a free event
			// in any mode, an ad not ready, the ad flag off, tickets at or above the "ad_lmt_tc"
			// limit, or the interval not yet elapsed.
			return false;
		}
		// 広告が準備できているか
		if (!AdManager.instance.IsReadyMovie ()) {
			return false;
		}
		// 広告が紐付く広告表示フラグがオン
		if (!TemporaryData.Instance.enableShowMovieAd) {
			return false;
		}
		// チケットが最大値以下
		if (Ticket.Instance.GetCurrentTicket () >= MasterDefine.Instance.GetIntValue ("ad_lmt_tc")) {
			return false;
		}
		// 前回見た時間から一定時間経たないと表示されない
		if (!string.IsNullOrEmpty (TemporaryData.Instance.timePrevShowMovieTime)) {
			// The button shows again once serverDateTime reaches the previous time plus
			// "ad_interval" seconds, so 12:00:00 with 300 gives 12:05:00. An empty previous time
			// skips this check, and a value DateTime.Parse cannot read throws FormatException.
			var spanTicks = TemporaryData.Instance.serverDateTime.Ticks - DateTime.Parse (TemporaryData.Instance.timePrevShowMovieTime).AddSeconds (MasterDefine.Instance.GetIntValue ("ad_interval")).Ticks;
			if (spanTicks < 0) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// 無料イベント中かどうか
	/// </summary>
	/// <returns><c>true</c>, if free event was flaged, <c>false</c> otherwise.</returns>
	public static bool flagFreeEvent (GameConst.GAMEMODE gameMode)
	{
		if (MasterEvent.Instance.InEvent (MasterEvent.EVENT.FREEPLAY, gameMode)) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// VIPかどうか
	/// </summary>
	/// <returns><c>true</c>, if vip user, <c>false</c> otherwise.</returns>
	public static bool flagVipUser ()
	{
		return Ticket.Instance.enableVip ();
	}

	/// <summary>
	/// 無料でプレイできるかどうか
	/// </summary>
	/// <returns><c>true</c>, if free life, <c>false</c> otherwise.</returns>
	public static bool flagFreeLife (GameConst.GAMEMODE gameMode)
	{
		// Play is free when a free-play event covers this mode or the user is VIP.
		return JrUtility.flagFreeEvent (gameMode) || JrUtility.flagVipUser ();
	}

	/// <summary>
	/// フォトンログイン用認証トークン
	/// </summary>
	public static string photonAuthValue (int userId)
	{
		// Joins the APP_ENV name and the user id with an underscore, so user 123 gives
		// "<APP_ENV>_123".
		return BuildConst.APP_ENV.ToString () + "_" + userId;
	}

	public static void SetRectPlayerIcon (bool self, int userId, int playerId, UITexture iconTex, UISprite iconFrame, int size = 100)
	{
		// The texture's y is reset to posy on every call, so only playerId 19 keeps the 12 offset
		// and all others return to 0.
		float posy = 0;

		// IconManager and local user icons are size square, player images are 1.4 times size (140
		// for 100), and the frame is 1.18 times size (118).
		if (playerId == 1001) {
			SingletonMonoBehaviour<IconManager>.Instance.GetIcon (userId, Friend.Instance.GetFriendStatus (userId), iconTex, TemporaryData.Instance.IsListGame ());
			iconTex.width = size;
			iconTex.height = size;
		} else if (playerId == 2001) {
			iconTex.mainTexture = UserLocalUser.Instance.GetIcon (userId);
			iconTex.width = size;
			iconTex.height = size;
		} else if (playerId == 0) {
			// With playerId 0, three special user ids use fixed IconManager icons; any other user
			// id falls back to the player image looked up for id 0.
			if (userId == -4) {
				iconFrame.spriteName = "icon_frm_sq_dpgl";
				iconTex.mainTexture = SingletonMonoBehaviour<IconManager>.Instance.icon_co;
				iconTex.width = size;
				iconTex.height = size;
			} else if (userId == -5) {
				iconFrame.spriteName = "icon_frm_sq_dpgl";
				iconTex.mainTexture = SingletonMonoBehaviour<IconManager>.Instance.icon_vote;
				iconTex.width = size;
				iconTex.height = size;
			} else if (userId == -6) {
				iconFrame.spriteName = "icon_frm_sq_dpgl";
				iconTex.mainTexture = SingletonMonoBehaviour<IconManager>.Instance.icon_wolf;
				iconTex.width = size;
				iconTex.height = size;
			} else {
				int playerImgId = MasterPlayer.Instance.GetData (playerId).playerImgIdx;
				iconTex.mainTexture = JrAssetBundleManager.Instance.GetPlayerTexture (playerImgId);
				iconTex.width = (int)(size * 1.4f);
				iconTex.height = (int)(size * 1.4f);
			}
		} else {
			if (playerId == 19) {
				//kitune
				posy = 12;
			}

			int playerImgId = MasterPlayer.Instance.GetData (playerId).playerImgIdx;
			iconTex.mainTexture = JrAssetBundleManager.Instance.GetPlayerTexture (playerImgId);
			iconTex.width = (int)(size * 1.4f);
			iconTex.height = (int)(size * 1.4f);
		}

		// With playerId 0, the frame is dpgl for the three special ids and bk otherwise. With any
		// other playerId it is red for self in network games and gl otherwise.
		if (playerId == 0) {
			if (userId == -4) {
				iconFrame.spriteName = "icon_frm_sq_dpgl";
			} else if (userId == -5) {
				iconFrame.spriteName = "icon_frm_sq_dpgl";
			} else if (userId == -6) {
				iconFrame.spriteName = "icon_frm_sq_dpgl";
			} else {
				iconFrame.spriteName = "icon_frm_sq_bk";
			}
		} else {
			iconFrame.spriteName = self && TemporaryData.Instance.IsNetworkGame () ? "icon_frm_sq_red" : "icon_frm_sq_gl";
		}
		iconFrame.width = (int)(size * 1.18f);
		iconFrame.height = (int)(size * 1.18f);
		iconTex.transform.localPosition = Utility.setVectorY (iconTex.transform.localPosition, posy);
	}

	#region 

	/// <summary>
	/// 主役キャラクター画像表示位置
	/// </summary>
	/// <returns>The position main card.</returns>
	public static Vector3 GetPosMainCard (int subCharaId)
	{
		// Without a sub character the card is nudged 5 right and 5 up from GameConst.POS[0]; it is
		// always offset 5 along Vector3.back.
		return Vector3.right * (GameConst.POS [0] [0] + (subCharaId > 0 ? 0f : 5f)) +
			Vector3.up * (GameConst.POS [0] [1] 
				+ (subCharaId > 0 ? 0f : 5f))
			+ Vector3.back * 5f;
	}

	/// <summary>
	/// 主役キャラクター画像表示大きさ
	/// </summary>
	/// <returns>The scale main card.</returns>
	public static Vector3 GetScaleMainCard ()
	{
		return Vector3.one * 0.5f;
	}

	/// <summary>
	/// 指定座標から中央へのキャラクター移動演出
	/// </summary>
	/// <returns>The character tex center in.</returns>
	/// <param name="mCharaCard">M chara card.</param>
	/// <param name="alphaAnima">If set to <c>true</c> alpha anima.</param>
	public static IEnumerator MoveCharacterTexCenterIn (CharaCard mCharaCard, Vector3 initWolrdPosition, bool startFront, bool alphaAnima, float scale = 2f, float targetPositiony = 170f)
	{
		// Coroutine. The card is placed at the world position first and then compared in local
		// space; no animation runs when it is already within 1 unit of the target.
		Vector3 targetLocalPosition = Vector3.up * targetPositiony;
		mCharaCard.transform.position = initWolrdPosition;

		if ((targetLocalPosition - mCharaCard.transform.localPosition).sqrMagnitude < 1f) {
			yield break;// 位置変わってないのでアニメしません
		}

		// Alpha is driven through NGUIParent's animated alpha, starting at 0.01.
		if (alphaAnima) {
			mCharaCard.SetAlpha (0.01f);
		}
		mCharaCard.GetComponent<NGUIParent> ()._animatedAlpha = alphaAnima;
		mCharaCard.GetComponent<NGUIParent> ()._animatedAlphaValue = 0.01f;
		mCharaCard.SetTextureActive (startFront);

		mCharaCard.gameObject.SetActive (true);
		Vector3 orgScale = mCharaCard.GetScale ();
		Vector3 moveStartLocalPosition = mCharaCard.transform.localPosition;

		float startTime = Time.time;
		float execTime = 0.5f;
		float initScale = 0.5f;
		// For 0.5 seconds the card moves linearly, scales from 0.5 up to scale whatever its
		// current size, and fades in with progress; at progress 0.5 with scale 2 it is at 1.25.
		// The texture shows from the start when startFront is set, otherwise once progress reaches
		// 0.99.
		while (Time.time - startTime < execTime) {
			float progress = (Time.time - startTime) / execTime;
			float progressPos = MyTween.EaseQuadOut (0, 1, progress);
			progressPos = progress;

			float progressScale = initScale + (scale - initScale) * progress;

			mCharaCard.transform.localPosition = Vector3.Lerp (moveStartLocalPosition, targetLocalPosition, progress);
			mCharaCard.SetScale (progressScale);
			mCharaCard.GetComponent<NGUIParent> ()._animatedAlphaValue = progressPos;
			mCharaCard.SetTextureActive (startFront || progressPos >= 0.99f);

			yield return null;
		}
		// Snaps to the final state because the last frame can end short of progress 1, then waits
		// 0.5 s before handing alpha control back.
		mCharaCard.transform.localPosition = targetLocalPosition; 
		mCharaCard.SetScale (scale);
		mCharaCard.GetComponent<NGUIParent> ()._animatedAlphaValue = 1f;
		mCharaCard.SetTextureActive (true);
		yield return new WaitForSeconds (0.5f);
		mCharaCard.GetComponent<NGUIParent> ()._animatedAlpha = false;
	}
	#endregion

	/// <summary>
	/// ローカル部屋セーブ一覧
	/// </summary>
	public static string[] GetSaveLocalRooms ()
	{
		// Lists every ".logs" file in the rooms folder as full paths and logs each one.
		string[] savepaths = Directory.GetFiles (_PathSaveLocal (), "*.logs");
		foreach (var savepath in savepaths) {
			Debug.Log (savepath);
		}
		return savepaths;
	}

	/// <summary>
	/// 部屋データを読み込み取得する
	/// </summary>
	public static List<byte> LoadLocalRoom (int roomId)
	{
		// Room files are named room_<id>.logs; a missing file gives an empty list rather than an
		// error.
		var savepath = _PathSaveLocal () + "/room_" + roomId + ".logs";
		return LoadLocalRoom (savepath);
	}

	public static List<byte> LoadLocalRoom (string savepath)
	{
		if (File.Exists (savepath)) {
			return new List<byte> (File.ReadAllBytes (savepath));
		}
		return new List<byte> ();
	}

	/// <summary>
	/// 部屋データを保存する
	/// </summary>
	public static bool SaveLocalRoom (int roomId, List<byte> savedata)
	{
		// Overwrites any existing file and reports success by whether the file exists afterwards.
		var path = _PathSaveLocal () + "/room_" + roomId + ".logs";
		File.WriteAllBytes (path, savedata.ToArray ());
		return File.Exists (path);
	}

	public static bool DeleteLocalRoom (int roomId)
	{
		var path = _PathSaveLocal () + "/room_" + roomId + ".logs";
		// Returns false when there is nothing to delete; otherwise returns whether the file is
		// gone.
		if (!File.Exists (path)) {
			return false;
		}
		File.Delete (path);
		return !File.Exists (path);
	}

	private static string _PathSaveLocal ()
	{
		// Creates the rooms folder under the persistent data path on first use, so every caller
		// above can read or write without checking for it.
		var path = Utility.getPersistentDataPath () + "/rooms";
		if (!Directory.Exists (path)) {
			Directory.CreateDirectory (path);
		}
		return path;
	}

	/// <summary>
	/// SEを鳴らす
	/// </summary>
	public static void PlaySe (SoundStore.LIST file)
	{
		// Always plays outside the room scene; inside it, the sound plays only when
		// flagPlaySeAtRoomScene is set.
		if (!SceneController.instance.isRoomScene() || TemporaryData.Instance.flagPlaySeAtRoomScene) {
			SoundManager.PlaySe(SoundStore.getSound(file));
		}
	}
}
