/*
 * Handles the local user's entry into and exit from a room: which comment groups (village, wolf,
 * grave, all) are open, reloading the comment list when the group changes, stepping through the
 * player and character pickers, and creating or joining the room through the HTTP server and
 * Photon before leaving it again. The picker dialogs feed EndSelectPrepare, which either records a
 * local choice or starts _CreateRoom or _JoinGame, depending on whether Photon is already in a
 * room. The network coroutines share enumWait and enumSuccess with their callbacks, and
 * enableConnectCommon refuses a second request while one is running. The exit paths unhook Photon
 * delegates, leave the room, optionally disconnect, report to the server and then change scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public partial class RoomController:SceneBehaviour
{
	#region METHOD
	#region GROUP
	/// <summary>
	/// Rebuilds enableCommentGroups from scratch for the current state. JoinAsWatcher reads index 0
	/// as the default group, so every branch adds at least one entry. Example: during play, a
	/// living user whose acting character has boardJinrow 1 gets VILLAGE then WOLF, so VILLAGE
	/// becomes the default.
	/// </summary>
	private void CheckGroup()
	{
		enableCommentGroups.Clear ();

		// During PREPARE or MATCHING only one group is opened: a watcher gets GRAVE, while members
		// and users found in neither dictionary get VILLAGE.
		if( currentStateGame == STATE_GAME.PREPARE || currentStateGame == STATE_GAME.MATCHING ){
			// 準備中の場合は天界か村の会話が必要となる
			if (joinMember.ContainsKey (ownUserId)) {
				enableCommentGroups.Add (GameConst.COM_GROUP.VILLAGE);
			} else if (watcherInfos.ContainsKey (ownUserId)) {
				enableCommentGroups.Add (GameConst.COM_GROUP.GRAVE);
			} else {
				enableCommentGroups.Add (GameConst.COM_GROUP.VILLAGE);
			}
		} else if( isGameStart ){
			// ゲーム中のみ適応
			if (joinGame) {
				// ゲーム参加
				if (isAlive) {
					// 生存
					enableCommentGroups.Add (GameConst.COM_GROUP.VILLAGE);
					if (MasterCharacter.Instance.GetData (ownActCharaId).boardJinrow > 0) {
						// 狼なら狼の会話が可能
						enableCommentGroups.Add (GameConst.COM_GROUP.WOLF);
					}
				} else if(joinMember[ownUserId].deadSuspendedStatus == GameConst.SUSPENDDEADSTATUS.SUSPEND) {
					// 追完死生存
					enableCommentGroups.Add(GameConst.COM_GROUP.VILLAGE);
					if (MasterCharacter.Instance.GetData (ownActCharaId).boardJinrow > 0) {
						// 狼なら狼の会話が可能
						enableCommentGroups.Add (GameConst.COM_GROUP.WOLF);
					}
				} else {
					// 死亡
					enableCommentGroups.Add (GameConst.COM_GROUP.GRAVE);
				}
			} else {
				// ゲーム未参加
				enableCommentGroups.Add (GameConst.COM_GROUP.GRAVE);
			}
		} else {
			// Outside preparation and play, ALL is the only group offered.
			enableCommentGroups.Add (GameConst.COM_GROUP.ALL);
		}
	}

	/// <summary>
	/// Switching to the group already shown does nothing. Otherwise the wolf list is rebuilt, and
	/// then either an active filter is cancelled through FilterCancel or the previous and current
	/// ids are updated and _LoadGroup is started.
	/// </summary>
	private void ChangeGroup( GameConst.COM_GROUP targetGroup )
	{
		if (currentCommentGroupId == targetGroup) {
			return;
		}

		// 人狼リストの作成
		wolfMembers.Clear ();
		// wolfMembers is cleared and refilled on each switch, so it follows the current joinMember
		// roster, using the same boardJinrow > 0 test as CheckGroup.
		foreach (RoomMemberObject member in joinMember.Values) {
			if (MasterCharacter.Instance.GetData (member.actCharaId).boardJinrow > 0) {
				wolfMembers.Add (member.userId);
			}
		}

		// An active filter survives only when the target is WOLF and filterTargetUserId equals -6.
		// Any other combination hands the switch to FilterCancel, with the target group, instead
		// of loading here.
		bool filterCanceled = false;
		if (filterSelecting) {
			// フィルター中かつ
			if( targetGroup != GameConst.COM_GROUP.WOLF || ( filterTargetUserId != -6 ) ){
				// 人狼フィルターでない場合はキャンセル
				StartCoroutine (FilterCancel (targetGroup));
				filterCanceled = true;
			}
		}

		// prevCommentGroup must be set before _LoadGroup starts, because that coroutine uses it to
		// decide whether the old unit objects need tearing down.
		if (!filterCanceled) {
			prevCommentGroup = currentCommentGroupId;
			currentCommentGroupId = targetGroup;
			StartCoroutine (_LoadGroup ());
		}

		// Entering WOLF clears its unread counter and badge, even when the filter path took over
		// the loading.
		if (targetGroup == GameConst.COM_GROUP.WOLF) {
			count_mark_exist_comment_wolf = 0;
			mark_exist_comment_wolf.gameObject.SetActive (false);

			// changeGroupWolfFirst limits the wolf-room explanation dialog to the first switch
			// into WOLF.
			if (changeGroupWolfFirst) {
				StringBuilder str = new StringBuilder ();
				str.AppendLine ("こちらは人狼同士会話する部屋です");
				str.Append ("市民たちには会話は見えません");
				dialog_roomForward_red.ShowDialog (str.ToString ());
				changeGroupWolfFirst = false;
			}
		}
	}
		
	/// <summary>
	/// Rebuilds the comment view for currentCommentGroupId. View updates are paused and a loading
	/// overlay is shown while each entry of orgCommentList goes through CreateRoomCommentObject.
	/// Afterwards the group effect and CheckGroupExec(true) run.
	/// </summary>
	private IEnumerator _LoadGroup()
	{
		isLoadingGroup = true;
		Loading.Instance.Show (true, true, false);
		commentView.enableUpdateView = false;

		// On the first load prevCommentGroup is NONE and nothing has been built yet, so the
		// teardown is skipped.
		if (prevCommentGroup != GameConst.COM_GROUP.NONE) {
			yield return StartCoroutine (commentView.UnsetUnitObjects ());
			// SCROLVIEWデータをクリア
			commentView.ResetScrollDatas ();
			// SCROLVIEW用のインデックスリストをクリア
			commentView.ResetData();
		}

		// Yields one frame whenever 0.5 s of real time has passed since the last yield. Example:
		// if 300 comments take 1.2 s to build, the loop yields twice. realtimeSinceStartup is
		// unaffected by time scale.
		float enumTime = Time.realtimeSinceStartup;
		// ここよりCOMMENT_VIEW表示
		reserveCommentCount = orgCommentList.Count;
		for (int i = 0; i < orgCommentList.Count; i++) {
			CreateRoomCommentObject (orgCommentList [i], false, -1);

			// 重くなりすぎないように0.5秒おきに時間制御(PAGINGあり)
			if (Time.realtimeSinceStartup - enumTime >= 0.5f) {
				enumTime = Time.realtimeSinceStartup;
				yield return null;
			}
		}

		// Once prepareRoom is false, the view is scrolled to nextPosition plus 80, but only when
		// nextPosition is past thresholdAutoScroll.
		if (!prepareRoom) {
			// IF＿STATE != PREPARE THEN
			if (commentView.nextPosition > commentView.thresholdAutoScroll) {
				// IF POSITION CHANGED THEN
				commentView.SetScrollOffset (commentView.nextPosition + 80);
			}
		}

		// isLoadingGroup is cleared and updates are re-enabled before CheckGroupExec runs, so that
		// follow-up work sees a live view.
		isLoadingGroup = false;
		commentView.enableUpdateView = true;
		SetGroupEffect ();
		CheckGroupExec (true);
		Loading.Instance.Show (false, false, false);
	}

	/// <summary>
	/// Picks the background fog from the current group. Any group other than WOLF or GRAVE, ALL
	/// included, gets the village fog.
	/// </summary>
	private void SetGroupEffect()
	{
		if (currentCommentGroupId == GameConst.COM_GROUP.WOLF) {
			roomBg.setFogWolf ();
		} else if (currentCommentGroupId == GameConst.COM_GROUP.GRAVE) {
			roomBg.setFogGrave ();
		} else {
			roomBg.setFogVillage ();
		}
	}
	#endregion

	#region COMMENT

	/// <summary>
	/// PrevConnect and EndConnect bracket the network requests by disabling and later re-enabling
	/// touch. The paths that send the user back to the picker call EndConnect first.
	/// </summary>
	private void PrevConnect()
	{
		EnableTouch (false);
	}

	private void EndConnect()
	{
		EnableTouch (true);
	}
	#endregion

	#region DIALOG

	/// <summary>
	/// True while currentJoinNum is 0, which the picker treats as the host. _CreateRoom raises the
	/// count to 1 after its own join.
	/// </summary>
	private bool isOwnerAtPlayerSelect
	{
		get
		{
			return currentJoinNum == 0;
		}
	}

	/// <summary>
	/// Opens the player picker. A stored id of 0 is moved forward to the first usable id. In a list
	/// game the id is forced to 1001 in any case.
	/// </summary>
	private void PlayerSelectOpen()
	{
		int selectPlayerId = dialog_room_player_select.playerId;
		if (selectPlayerId == 0) {
			// 初回時に見れるSERVER管理者は使いにくいため回避
			selectPlayerId = searchEnablePlayer (selectPlayerId, 1);
		}
		if (TemporaryData.Instance.IsListGame ()) {
			// ゲストさんのアイコンで固定
			selectPlayerId = 1001;
		}
		dialog_room_player_select.SetInfo (selectPlayerId, checkPlayerUsed (selectPlayerId), isOwnerAtPlayerSelect);
		dialog_room_player_select.OpenDialog ();
	}

	/// <summary>
	/// Left and Right move the picker one usable player backward or forward from its current id and
	/// refresh its used and host flags.
	/// </summary>
	private void PlayerSelectLeft()
	{
		int playerId = dialog_room_player_select.playerId;
		playerId = searchEnablePlayer (playerId, -1);
		dialog_room_player_select.SetInfo (playerId, checkPlayerUsed (playerId), isOwnerAtPlayerSelect );
	}
	private void PlayerSelectRight()
	{
		int playerId = dialog_room_player_select.playerId;
		playerId = searchEnablePlayer (playerId, 1);
		dialog_room_player_select.SetInfo (playerId, checkPlayerUsed (playerId), isOwnerAtPlayerSelect );
	}

	/// <summary>
	/// Refuses the pick while the dialog reports it as not selectable and explains that the name or
	/// icon must be changed first. If rule HOPE_CHARACTER is 1, the character picker follows. Any
	/// other value goes straight to EndSelectPrepare with no hoped characters (0, 0).
	/// </summary>
	private void PlayerSelectDecide()
	{
		if (!dialog_room_player_select.selectable) {
			// ユーザー名が変更前かつSELECT変更前の場合は、先に変更してくれないと秘匿度が上がってしまう
			StringBuilder str = new StringBuilder ();
			str.AppendLine ("名前とアイコン両方とも変更して");
			str.AppendLine ("いないユーザーは選択できません");
			str.AppendLine ();
			str.AppendLine ("タイトル画面のオプションから");
			str.AppendLine ("名前かアイコンのどちらかを");
			str.Append ("変更しましょう");
			dialog_roomForward.ShowDialog (str.ToString(), null);
			return;
		}

		dialog_room_player_select.CloseDialog ();

		if( JrUtility.getRoomRules( ruleList, GameConst.RULEID.HOPE_CHARACTER ) == 1 ){
			CharacterSelectOpen ();
		} else {
			EndSelectPrepare (0, 0);
		}
	}

	/// <summary>
	/// The host cannot watch, so its No callback reopens the player picker. Anyone else gets exit
	/// and join guidance, with JoinAsWatcher as the callback.
	/// </summary>
	private void PlayerSelectWatch()
	{
		dialog_room_player_select.CloseDialog ();

		StringBuilder str = new StringBuilder ();
		Action callbackNo = null;
		if (isOwnerAtPlayerSelect) {
			str.AppendLine ("あなたはホストなので");
			str.Append ("「観戦」を選択できません");
			callbackNo = PlayerSelectOpen;
		} else {
			str.AppendLine ("退出したい場合は「メニュー」内の");
			str.AppendLine ("「退出」を選ぶか、画面右下の");
			str.AppendLine ("「退出」を押してください");
			str.AppendLine ("参加したい場合は、画面右下の");
			str.Append ("「参加」を押してください");
			callbackNo = JoinAsWatcher;
		}
		dialog_roomForward.ShowDialog (str.ToString (), callbackNo);
	}

	/// <summary>
	/// Cancelling the player picker leaves the room and goes to the lobby.
	/// </summary>
	private void PlayerSelectCancel()
	{
		ExitRoom (GameConst.ROOMEXITMODE.TO_LOBBY);
	}

	/// <summary>
	/// Walks MasterPlayer ids in direction dir (1 or -1) through GetPlayerId. It skips disabled
	/// players, 1001 outside list games and ids already held by a member, and returns the first id
	/// that passes. The first candidate tested is the one after currentPlayerId, not
	/// currentPlayerId itself.
	/// </summary>
	private int searchEnablePlayer( int currentPlayerId, int dir )
	{
		// 順方向もしくは復逆方向に使用可能なプレイヤーを決める
		// ROOMで使用中のPLAYER_IDと不許可のPLAYER(ゲスト1001)は除く
		int resultPlayerId = currentPlayerId;
		do {
			resultPlayerId = MasterPlayer.Instance.GetPlayerId (resultPlayerId, dir);
			if (!MasterPlayer.Instance.GetData (resultPlayerId).playerEnable) {
				continue;
			}
			if (resultPlayerId == 1001 && !TemporaryData.Instance.IsListGame ()) {
				// ゲストさんはリストゲーム以外では選べない
				continue;
			}
			if (checkPlayerUsed (resultPlayerId)) {
				// 入室済みはダメ
				continue;
			}
			break;
		} while (true);

		return resultPlayerId;
	}

	/// <summary>
	/// Reports whether any joined member already uses the id. 1001 is always reported as free,
	/// however many members use it.
	/// </summary>
	private bool checkPlayerUsed( int checkPlayerId )
	{
		if (checkPlayerId == 1001) {
			// ゲストさんは0人でもOK
			return false;
		}

		foreach (RoomMemberObject member in joinMember.Values) {
			if (member.playerId == checkPlayerId) {
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Reopens the character picker on its last charaId after ClearDev resets the dialog.
	/// </summary>
	private void CharacterSelectOpen()
	{
		int selectCharaId = dialog_room_chara_select.charaId;

		dialog_room_chara_select.ClearDev ();
		dialog_room_chara_select.SetInfo (selectCharaId);
		dialog_room_chara_select.OpenDialog ();
	}

	private void CharacterSelectLeft()
	{
		int selectCharaId = dialog_room_chara_select.charaId;
		selectCharaId = searchEnableCharacter (selectCharaId, -1);
		dialog_room_chara_select.SetInfo (selectCharaId);
	}

	private void CharacterSelectRight()
	{
		int selectCharaId = dialog_room_chara_select.charaId;
		selectCharaId = searchEnableCharacter (selectCharaId, 1);
		dialog_room_chara_select.SetInfo (selectCharaId);
	}

	/// <summary>
	/// Closes the picker and passes both hoped ids on unchanged.
	/// </summary>
	private void CharacterSelectDecide( int hopeCharaId, int hopeSubCharaId )
	{
		dialog_room_chara_select.CloseDialog ();
		EndSelectPrepare (hopeCharaId, hopeSubCharaId);
	}

	/// <summary>
	/// Cancelling the character picker returns to the player picker rather than leaving.
	/// </summary>
	private void CharacterSelectCancel()
	{
		PlayerSelectOpen ();
	}

	/// <summary>
	/// Cycles through ruleCharaList, with 0 acting as a slot before the first entry and after the
	/// last. From 0, dir 1 gives the first entry and -1 gives the last. Otherwise the index of
	/// currnetCharaId is found and moved by dir, skipping equal entries, and stepping off either
	/// end returns 0. Example: list {5,9,12}, current 12, dir 1 gives index 3, which is out of
	/// range, so the result is 0. If the current id is absent, the index starts at Length.
	/// </summary>
	private int searchEnableCharacter( int currnetCharaId, int dir )
	{
		int resultCharaId = currnetCharaId;
		int ruleCharaIndex = 0;
		if (currnetCharaId == 0) {
			if (dir > 0) {
				resultCharaId = ruleCharaList [0];
			} else {
				resultCharaId = ruleCharaList [ruleCharaList.Length - 1];
			}
		} else {
			for (; ruleCharaIndex < ruleCharaList.Length; ruleCharaIndex++) {
				if (ruleCharaList [ruleCharaIndex] == currnetCharaId) {
					break;
				}
			}
			while (true) {
				ruleCharaIndex += dir;
				if (ruleCharaIndex < 0 ) {
					resultCharaId = 0;
					break;
				}
				if (ruleCharaIndex >= ruleCharaList.Length) {
					resultCharaId = 0;
					break;
				}
				resultCharaId = ruleCharaList [ruleCharaIndex];
				if (resultCharaId != currnetCharaId) {
					break;
				}
			}
		}
		return resultCharaId;
	}
	#endregion

	#region INITIAL PROGRESS

	/// <summary>
	/// Receives the final picks. In a local game the hope is stored on the member at
	/// localSelectUserId and the narration moves on to the next player. Online, the room is created
	/// if Photon is not yet in one; otherwise the existing room is joined.
	/// </summary>
	private void EndSelectPrepare( int hopeCharaId, int hopeSubCharaId )
	{
		if (TemporaryData.Instance.IsLocalGame ()) {
			// LOCAL
			joinMember[localSelectUserId].SetHopeChara( hopeCharaId, hopeSubCharaId );
			ToNextPlayer (GMNarration.STATE.SELECT_NEXT_SHORT);
		} else {
			if (!PhotonNetwork.inRoom) {
				// 先に作る
				CreateRoom( hopeCharaId, hopeSubCharaId );
			} else {
				JoinGame(hopeCharaId, hopeSubCharaId);
			}
		}
	}

	#endregion

	#region CREATE ROOM

	private void CreateRoom( int hopeCharaId, int hopeSubCharaId )
	{
		StartCoroutine (_CreateRoom (hopeCharaId, hopeSubCharaId));
	}
	/// <summary>
	/// Registers the room with the server, waits for the room data, creates the Photon room, and
	/// then joins as its first member. A transport failure sends the user to the title. Return
	/// codes 315, 301/302 and 421 each end the coroutine with a dialog.
	/// </summary>
	private IEnumerator _CreateRoom(int hopeCharaId, int hopeSubCharaId)
	{
		// 連続で操作できないようにする
		if (!enableConnectCommon) {
			yield break;
		}
		// Cleared here and set back only where the user can retry, so a second tap during a
		// request exits at once.
		enableConnectCommon = false;

		Loading.Instance.Show (true, true, false);
		PrevConnect ();
		enumWait = true;
		enumSuccess = true;
		// createRoom is nulled so the wait further down ends only once a value has been set after
		// this request.
		TemporaryData.Instance.createRoom = null;

		HttpConnecter.ConnectRoomCreate( TemporaryData.Instance.createRoomName, UserRule.Instance.currentRule.playerNum, UserRule.Instance.currentRule.GetValue(GameConst.RULEID.DAYTIME), Utility.convertArrayToString<int>(ruleCharaList, ","), 8 + "," + Utility.convertArrayToString<int>(JrUtility.createCurrentRoomRulesList (), ","), dialog_room_player_select.playerId, 0,
			(int r) => 
			{
				enumWait = false;
			},
			(int r, string c) => 
			{
				enumWait = false;
				enumSuccess = false;
			}
		);
		while (enumWait) {
			yield return null;
		}

		if (!enumSuccess) {
			Loading.Instance.Show (false, false, false);
			ForwardDialog.Instance.ShowDialog ("部屋の作成に失敗しました\nタイトルに戻ります", () => 
				{
					ExitRoom (GameConst.ROOMEXITMODE.TO_TITLE);
				}
			);
			yield break;
		}

		// Only the listed codes stop creation. Any other code falls through to the wait for
		// createRoom.
		switch (HttpConnecter.Instance.return_code) {
		case 315:
			Loading.Instance.Show (false, false, false);
			ForwardDialog.Instance.ShowDialog ("選択したプレイヤーは\n存在しません", () => {
				EndConnect ();
				dialog_room_player_select.OpenDialog();
				enableConnectCommon = true;
			} );
			yield break;
		case 301:
		case 302:
			Loading.Instance.Show (false, false, false);
			ForwardDialog.Instance.ShowDialog ("部屋の作成に失敗しました\n" + "一度退室します[" + HttpConnecter.Instance.return_code + "]", () => {
				ExitRoom (GameConst.ROOMEXITMODE.TO_LOBBY);
			} );
			yield break;
		case 421:
			Loading.Instance.Show (false, false, false);
			// In production, a life shortage returns to the lobby. Other environments also offer a
			// heal button that calls ConnectDevHeal and, on success, re-enables connecting and
			// restarts CreateRoom with the same hopes.
			if (BuildConst.APP_ENV == BuildConst.ENV.PRODUCTION) {
				ForwardDialog.Instance.ShowDialog ("ライフが不足しています", () => {
					ExitRoom (GameConst.ROOMEXITMODE.TO_LOBBY);
				} );
			} else {
				ForwardDialog.Instance.ShowDialog ("ライフが不足しています", ForwardDialog.ButtonText.BACK, ForwardDialog.ButtonText.HEAL, () => {
					ExitRoom (GameConst.ROOMEXITMODE.TO_LOBBY);
				}, () => {
					HttpConnecter.ConnectDevHeal( (int r) => {
						enableConnectCommon = true;
						ForwardDialog.Instance.ShowDialog ("ライフを全回復させました", () => {
							CreateRoom( hopeCharaId, hopeSubCharaId );
						} );
					}, (int r, string c) => {
						ForwardDialog.Instance.ShowDialog ("失敗しました\n退室します" , () => {
							ExitRoom (GameConst.ROOMEXITMODE.TO_LOBBY);
						} );
					});
				} );
			}
			yield break;
		}

		// Polls every frame until createRoom is filled in; this coroutine itself never sets it.
		while (TemporaryData.Instance.createRoom == null) {
			yield return null;
		}

		// The join and enter ids both take the new room id, which is saved as the last room before
		// the Photon room is created.
		TemporaryData.Instance.joinRoomId = TemporaryData.Instance.createRoom.roomId;
		TemporaryData.Instance.enterRoomId = TemporaryData.Instance.createRoom.roomId;
		UserStatus.Instance.setLastRoomId (TemporaryData.Instance.enterRoomId);
		UserStatus.Instance.Save ();

		// _CreatePhotonRoom sets enumWait and clears it only on success, so the loop below waits
		// until the room exists. After repeated failures it stays set and the failure dialog takes
		// over.
		_CreatePhotonRoom ();

		while (enumWait) {
			yield return null;
		}

		// With prepareRoom false, later _LoadGroup runs apply the auto-scroll step.
		prepareRoom = false;

		JrPhotonUtility.SetPlayerGameStatusWaitPlayer ();
		JrPhotonHandler.Instance.SetEnableGameRpc (true);

		// DUMMY USER DATA
		JrPhotonHandler.Instance.CallRPCJoinRoom (
			-1,
			MasterPlayer.Instance.GetData (3001).playerName, 
			3001,
			0,
			0,
			0,
			string.Empty,
			false
		);
		// The join RPC for player 3001 with user id -1 goes out first. This half-second pause
		// comes before the creator's own join with its picks, received good count and encoded
		// record.
		yield return new WaitForSeconds (0.5f);

		JrPhotonHandler.Instance.CallRPCJoinRoom (
			UserStatus.Instance.id_user, 
			ownUserName, 
			dialog_room_player_select.playerId, 
			hopeCharaId, 
			hopeSubCharaId, 
			Param.Instance.GetParam (Param.VALUE.GOOD_NUM_RECEIVE).num,
			Record.Instance.GetEncodeData (),
			false
		);
		// Raising currentJoinNum to 1 makes isOwnerAtPlayerSelect false for later picker openings.
		currentJoinNum = 1;

		// Each rule character is registered with the stamp controller.
		for (int i = 0; i < ruleCharaList.Length; i++) {
			stampController.AddCharacter (ruleCharaList [i]);
		}

		EndConnect ();
		enableConnectCommon = true;

		Loading.Instance.Show (false, false, false);
	}

	/// <summary>
	/// Creates the Photon room in one of three ways, by game mode (world, keyword or friend list),
	/// passing the server room id, rules, least player count and block list. Success moves the
	/// state to MATCHING and clears enumWait. Failure raises roomCreateCount and calls this method
	/// again until the count reaches 3, when a dialog leads to _JoinCancelGame.
	/// </summary>
	private void _CreatePhotonRoom()
	{
		enumWait = true;
		if (TemporaryData.Instance.IsWorldGame ()) {
			JrPhotonUtility.CreateRoom (
				TemporaryData.Instance.createRoom.roomId, 
				TemporaryData.Instance.createRoom.roomName, 
				TemporaryData.Instance.createRoom.rulePlayerNum, 
				TemporaryData.Instance.createRoom.ruleChara, 
				JrUtility.createCurrentRoomRulesList (), 
				TemporaryData.Instance.createRoom.GetRoomLeastPlayer (),
				Friend.Instance.GetBlockList ().ToArray (),
				(bool r) =>
				{
					if (r) {
						currentStateGame = STATE_GAME.MATCHING;
						enumWait = false;
					} else {
						// FALSE効果
						roomCreateCount++;
						if (roomCreateCount >= 3) {
							roomCreateCount++;
							if (roomCreateCount >= 3) {
								// しつこすぎるのでやめてください
								Loading.Instance.Show (false, false, false);
								StringBuilder str = new StringBuilder ();
								str.AppendLine ("部屋の作成に失敗しました");
								str.Append ("ロビーに戻ります");
								ForwardDialog.Instance.ShowDialog (str.ToString (), () => {
									StartCoroutine( _JoinCancelGame ());
								} );
							} else {
								_CreatePhotonRoom ();	// 再帰
							}
						} else {
							_CreatePhotonRoom ();	// 再帰
						}
					}
				}
			);
		} else if (TemporaryData.Instance.IsKeywordGame ()) {
			// The keyword branch names the room from the user's last friend keyword instead of the
			// server room name.
			JrPhotonUtility.CreateKeywordRoom (
				TemporaryData.Instance.createRoom.roomId, 
				JrPhotonUtility.keywordRoomName(UserStatus.Instance.last_friend_keyword), 
				TemporaryData.Instance.createRoom.rulePlayerNum, 
				TemporaryData.Instance.createRoom.ruleChara, 
				JrUtility.createCurrentRoomRulesList (), 
				TemporaryData.Instance.createRoom.GetRoomLeastPlayer (),
				Friend.Instance.GetBlockList ().ToArray (),
				(bool r) =>
				{
					if (r) {
						currentStateGame = STATE_GAME.MATCHING;
						enumWait = false;
					} else {
						// FALSE効果
						roomCreateCount++;
						if (roomCreateCount >= 3) {
							// しつこすぎるのでやめてください
							Loading.Instance.Show (false, false, false);
							StringBuilder str = new StringBuilder ();
							str.AppendLine ("部屋の作成に失敗しました");
							str.Append ("ロビーに戻ります");
							ForwardDialog.Instance.ShowDialog (str.ToString (), () => {
								StartCoroutine( _JoinCancelGame ());
							} );
						} else {
							_CreatePhotonRoom ();	// 再帰
						}
					}
				}
			);
		} else if (TemporaryData.Instance.IsListGame ()) {
			// The list branch additionally passes the selected friend list and no room name.
			JrPhotonUtility.CreateFriendRoom (
				TemporaryData.Instance.createRoom.roomId, 
				TemporaryData.Instance.createRoom.rulePlayerNum, 
				TemporaryData.Instance.createRoom.ruleChara, 
				JrUtility.createCurrentRoomRulesList (), 
				TemporaryData.Instance.createRoom.GetRoomLeastPlayer (),
				Friend.Instance.GetSelectFriendList ().ToArray (),
				Friend.Instance.GetBlockList ().ToArray (),
				(bool r) =>
				{
					if (r) {
						currentStateGame = STATE_GAME.MATCHING;
						enumWait = false;
					} else {
						// FALSE効果
						roomCreateCount++;
						if (roomCreateCount >= 3) {
							// しつこすぎるのでやめてください
							Loading.Instance.Show (false, false, false);
							StringBuilder str = new StringBuilder ();
							str.AppendLine ("部屋の作成に失敗しました");
							str.Append ("ロビーに戻ります");
							ForwardDialog.Instance.ShowDialog (str.ToString (), () => {
								StartCoroutine( _JoinCancelGame ());
							} );
						} else {
							_CreatePhotonRoom ();	// 再帰
						}
					}
				}
			);
		} else {
			// With no mode selected, nothing is created and enumWait stays true.
			Debug.LogWarning ("[WARN]GameMode Is Not Selected");
			return;
		}
	}
	#endregion

	#region JOIN GAME
	private void JoinGame( int hopeCharaId, int hopeSubCharaId )
	{
		StartCoroutine (_JoinGame (hopeCharaId, hopeSubCharaId));
	}

	/// <summary>
	/// Asks the server to join the room with the chosen player id. On an unlisted return code it
	/// sends a join request RPC and ends without hiding the loading overlay or restoring
	/// enableConnectCommon.
	/// </summary>
	private IEnumerator _JoinGame(int hopeCharaId, int hopeSubCharaId)
	{
		if (!enableConnectCommon) {
			yield break;
		}
		enableConnectCommon = false;

		Loading.Instance.Show (true, true, false);
		PrevConnect ();
		enumWait = true;
		enumSuccess = true;

		HttpConnecter.ConnectRoomJoin (TemporaryData.Instance.enterRoomId, dialog_room_player_select.playerId, true,
			(int r) => {
				enumWait = false;
			},
			(int r, string c) => {
				enumWait = false;
				enumSuccess = false;
			}
		);

		while (enumWait) {
			yield return null;
		}

		if (enumSuccess) {
			// Code 311 returns to the lobby. Codes 315, 316 and 313 reopen the player picker and
			// allow connecting again.
			switch (HttpConnecter.Instance.return_code) {
			case 311:
				Loading.Instance.Show (false, false, false);
				dialog_roomForward.ShowDialog ("入室に失敗しました\nロビーに戻ります", () => {
					ExitRoom (GameConst.ROOMEXITMODE.TO_LOBBY);
				} );
				yield break;
			case 315:
				Loading.Instance.Show (false, false, false);
				dialog_roomForward.ShowDialog ("選択したプレイヤーは\n存在しません", () => {
					EndConnect ();
					dialog_room_player_select.OpenDialog ();
					enableConnectCommon = true;
				} );
				yield break;
			case 316:
				Loading.Instance.Show (false, false, false);
				dialog_roomForward.ShowDialog ("選択したプレイヤーは\n他の人が選択済みです", () => {
					EndConnect ();
					dialog_room_player_select.OpenDialog ();
					enableConnectCommon = true;
				} );
				yield break;
			case 313:
				Loading.Instance.Show (false, false, false);
				dialog_roomForward.ShowDialog ("指定人数に達してしまったため\n参加できませんでした", () => {
					EndConnect ();
					dialog_room_player_select.OpenDialog ();
					enableConnectCommon = true;
				} );
				yield break;
			case 421:
				Loading.Instance.Show (false, false, false);
				// As in creation, non-production builds add a heal button. After a successful
				// heal, JoinGame reruns with the same hopes.
				if (BuildConst.APP_ENV == BuildConst.ENV.PRODUCTION) {
					ForwardDialog.Instance.ShowDialog ("ライフが不足しています", () => {
						EndConnect ();
						dialog_room_player_select.OpenDialog ();
						enableConnectCommon = true;
					} );
				} else {
					ForwardDialog.Instance.ShowDialog ("ライフが不足しています", ForwardDialog.ButtonText.BACK, ForwardDialog.ButtonText.HEAL, () => {
						EndConnect ();
						dialog_room_player_select.OpenDialog ();
						enableConnectCommon = true;
					}, () => {
						HttpConnecter.ConnectDevHeal( (int r) => {
							EndConnect ();
							enableConnectCommon = true;
							ForwardDialog.Instance.ShowDialog ("ライフを全回復させました", () => {
								JoinGame( hopeCharaId, hopeSubCharaId );
							} );
						}, (int r, string c) => {
							ForwardDialog.Instance.ShowDialog ("失敗しました", () => {
								EndConnect ();
								dialog_room_player_select.OpenDialog ();
								enableConnectCommon = true;
							} );
						});
					} );
				}
				yield break;
			// Any other code counts as accepted: requestJoinGame is set and enableTurnProgress is
			// paused before the request RPC goes out.
			default:
				int ownGoodCount = Param.Instance.GetParam (Param.VALUE.GOOD_NUM_RECEIVE).num;
				requestJoinGame = true;

				enableTurnProgress = false;

				JrPhotonHandler.Instance.CallRPCRequestJoinRoom (
					UserStatus.Instance.id_user, 
					ownUserName, 
					dialog_room_player_select.playerId, 
					hopeCharaId, 
					hopeSubCharaId,
					ownGoodCount,
					Record.Instance.GetEncodeData(),
					false
				);
				yield break;
			}
		}

		// Reached only after an HTTP failure. The overlay is hidden and input and connecting are
		// re-enabled, with no message shown.
		Loading.Instance.Show (false, false, false);
		EndConnect ();
		enableConnectCommon = true;
	}

	/// <summary>
	/// The owner may delete the room only when currentJoinNum is below 2. A non-owner who is a
	/// member cannot leave once flagGameStart is set. Everyone else confirms before _JoinCancelGame
	/// runs.
	/// </summary>
	private void JoinCancelGame()
	{
		if (ownerUserId == UserStatus.Instance.id_user) {
			if (currentJoinNum >= 2) {
				StringBuilder str = new StringBuilder ();
				str.AppendLine ("他のプレイヤーが屋敷におられます");
				str.AppendLine ("他のプレイヤーが退出しないと");
				str.Append ("屋敷をつくった方は退出できません");
				dialog_roomForward.ShowDialog (str.ToString ());
			} else {
				dialog_roomForward.ShowDialog ("屋敷を削除しますか？", DialogRoomForward.ButtonText.YES, DialogRoomForward.ButtonText.NO, () => {
					StartCoroutine (_JoinCancelGame ());
				});
			}
		} else if (flagGameStart && joinMember.ContainsKey(UserStatus.Instance.id_user) ) {
			// 作成者以外かつ参加者の場合のみ
			// 開始済みで退出しようとした場合は不許可
			dialog_roomForward.ShowDialog ("ゲームが開始されているため\n退出できませんでした");
		} else {
			dialog_roomForward.ShowDialog ("参加を取り消し\nこの屋敷から退出しますか？", DialogRoomForward.ButtonText.YES, DialogRoomForward.ButtonText.NO, () => {
				StartCoroutine( _JoinCancelGame());
			});
		}
	}

	/// <summary>
	/// Leaves in a fixed order: game RPCs off, user removed from the join sequence, good count
	/// subtracted from the room total, cancel RPC sent, status set to out of game, and then Photon
	/// leave. The server is told only after leaving, and its result does not change the move to the
	/// lobby.
	/// </summary>
	private IEnumerator _JoinCancelGame()
	{
		// 開始済みで退出しようとした場合は不許可
		if (flagGameStart) {
			dialog_roomForward.ShowDialog ("ゲームが開始されているため\n退出できませんでした");
			yield break;
		}

		Loading.Instance.Show (true, true, false);
		PrevConnect ();
		JrPhotonHandler.Instance.SetEnableGameRpc (false);

		// Read once, so the same count is subtracted from the room total and sent in the cancel
		// RPC.
		int ownGoodCount = Param.Instance.GetParam( Param.VALUE.GOOD_NUM_RECEIVE ).num;

		enumWait = true;
		JrPhotonUtility.RemoveRoomJoinUserIdSequence( UserStatus.Instance.id_user );
		JrPhotonUtility.UpdateRoomTotalGoodCount (-ownGoodCount);
		JrPhotonHandler.Instance.CallRPCJoinCancelRoom (UserStatus.Instance.id_user, ownGoodCount);
		JrPhotonUtility.SetPlayerGameStatusOutGame ();
		PhotonManager.LeaveRoom (() => {
			enumWait = false;
		});

		while (enumWait) {
			yield return null;
		}

		enumWait = true;
		enumSuccess = true;

		HttpConnecter.ConnectRoomJoinCacnel (TemporaryData.Instance.enterRoomId, true,
			(int r) => {
				enumWait = false;
			},
			(int r, string c) => {
				enumWait = false;
			}
		);

		while (enumWait) {
			yield return null;
		}

		Loading.Instance.Show (false, false, false);
		ChangeScene (GameConst.ROOMEXITMODE.TO_LOBBY);
	}

	/// <summary>
	/// Sends the watch RPC only if the user is not already a watcher, then recomputes the open
	/// groups and selects the first directly. ChangeGroup is bypassed, so no reload or filter
	/// handling happens here.
	/// </summary>
	private void JoinAsWatcher()
	{
		if (!watcherInfos.ContainsKey (ownUserId)) {
			JrPhotonHandler.Instance.CallRPCJoinWatchRoom (ownUserId, ownUserName);
		}
		CheckGroup ();
		currentCommentGroupId = enableCommentGroups [0];
		CheckGroupExec (false);
		SetGroupEffect ();
		UpdateCommandArea ();
	}

	/// <summary>
	/// Sends the leave-watch RPC only for a user listed as a watcher.
	/// </summary>
	private void LeaveAsWatcher()
	{
		if (watcherInfos.ContainsKey (ownUserId)) {
			JrPhotonHandler.Instance.CallRPCLeaveWatchRoom (ownUserId);
		}
	}
	#endregion

	#region END PROGRESS


	/// <summary>
	/// For network games, removes this controller's room-info, enter and leave handlers from
	/// PhotonManager before leaving. The owner-update delegate is set to null rather than having a
	/// handler removed.
	/// </summary>
	private void ExitRoom( GameConst.ROOMEXITMODE exitMode )
	{
		Loading.Instance.Show (true, true, false);
		if (TemporaryData.Instance.IsNetworkGame ()) {
			LeaveAsWatcher ();
			PhotonManager.Instance.dPhotonRoomInfoUpdateAction -= UpdateRoomInfo;
			PhotonManager.Instance.dPhotonUserEnterRoomAction -= PlayerEnterRoom;
			PhotonManager.Instance.dPhotonUserLeaveRoomAction -= PlayerLeaveRoom;
			PhotonManager.Instance.dPhotonRoomOwnerUpdateAction = null;
			JrPhotonHandler.Instance.SetEnableGameRpc (false);
			JrPhotonUtility.SetPlayerGameStatusOutGame ();
		}

		StartCoroutine (_ExitRoom(exitMode));
	}

	/// <summary>
	/// Network games leave the Photon room, disconnect fully for TO_TITLE or FORCE_CLOSE, and then
	/// report the exit to the server with the force flag set only for FORCE_CLOSE. A failed report
	/// still changes scene. Local games only release the loaded icons.
	/// </summary>
	private IEnumerator _ExitRoom( GameConst.ROOMEXITMODE exitMode )
	{
		// ここで戻る

		if (TemporaryData.Instance.IsNetworkGame ()) {
			enumWait = true;
			PhotonManager.LeaveRoom (() =>
				{
					enumWait = false;
				}
			);

			while (enumWait) {
				yield return null;
			}

			if (exitMode == GameConst.ROOMEXITMODE.TO_TITLE || exitMode == GameConst.ROOMEXITMODE.FORCE_CLOSE) {
				enumWait = true;
				JrPhotonUtility.Instance.DisconnectPhoton (() => {
					enumWait = false;
				});

				while (enumWait) {
					yield return null;
				}
			}

			enumWait = true;
			enumSuccess = true;

			HttpConnecter.ConnectRoomExit (TemporaryData.Instance.enterRoomId, (exitMode == GameConst.ROOMEXITMODE.FORCE_CLOSE), true, 
				(int r) => {
					enumWait = false;
				},
				(int r, string c) => {
					enumWait = false;
					enumSuccess = false;
				}
			);

			while (enumWait) {
				yield return null;
			}
		} else {
			UserLocalUser.Instance.ReleaseLoadIcon ();
		}

		Loading.Instance.Show (false, false, false);
		ChangeScene (exitMode);
	}
	#endregion
	#endregion
}
