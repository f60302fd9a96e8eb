/*
 * Runs the room scene's entry sequence as one coroutine. It clears the dev logs, shows the loading
 * overlay, hooks the Photon room callbacks and loads the room asset bundles, then wires the
 * buttons, timers and dialogs to this controller's handlers. It then branches: a log game skips
 * the setup, a local game builds its members from local user data or a saved break, and a network
 * game either opens player selection before entry or asks the room for its current state and
 * pending RPCs, waiting on the shared enumWait flag, then copies the reserve* fields into the
 * current turn, state and deadline. After common cleanup and hiding the loading overlay, a network
 * game replays reserveNextTurnList into currentStateGame, compInRoom is set, ExecUpdate starts,
 * and outside a local game the coroutine for the current state is started.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Zensatra.Ad;
using UnityEngine;
using ExitGames.Client.Photon;

public partial class RoomController : SceneBehaviour
{
    // ============================================================
    //MARK: Init
    // ============================================================
    protected override IEnumerator LateExecStart()
    {
        // Empties the RPC dev log so that the Photon log dialog built further down shows only
        // entries recorded since this entry began.
        JrPhotonHandler.Instance.devLogs.Clear();
        // 通信ログ確認リセット
        SingletonMonoBehaviour<HttpConnecter>.Instance.ClearFlagEnableConnectLog();

        // The overlay shown here is hidden again by Show(false, false), either after setup
        // finishes or in the callback of a room-closed dialog.
        SingletonMonoBehaviour<Loading>.Instance.Show(true, true);

        // Cached before any yield because later checks, such as the watcherInfos lookup during
        // PREPARE or MATCHING, compare against this id.
        ownUserId = UserStatus.Instance.id_user;
        if (usePhoton)
        {
            // These handlers are registered before the first yield, so Photon room events that
            // arrive while the asset bundles load already reach this controller.
            JrPhotonHandler.Instance.SetController(this);
            // コールバック指定
            PhotonManager.Instance.dPhotonRoomInfoUpdateAction += UpdateRoomInfo;
            PhotonManager.Instance.dPhotonUserEnterRoomAction += PlayerEnterRoom;
            PhotonManager.Instance.dPhotonUserLeaveRoomAction += PlayerLeaveRoom;
            PhotonManager.Instance.dPhotonRoomOwnerUpdateAction += PhotonOnwerChenged;

        }


        // アセットバンドル読み込み
        yield return StartCoroutine(JrAssetBundleManager.Instance.LoadRoomAssetBundles());
        yield return new WaitForSeconds(0.1f);

        
        // クリック時処理
        btn_menu.EntryTapAction(
            delegate { JrUtility.PlaySe(SoundStore.LIST.SE_DECISION); },
            () =>
            {
                // The first flag is true only when this is a network game and this client is the
                // Photon owner; a local game passes false there.
                dialog_room_menu.SetRoomInfo(
                    TemporaryData.Instance.IsNetworkGame() && photonOwner,
                    TemporaryData.Instance.IsLocalGame(),
                    checkedGlossarys
                );
                dialog_room_menu.OpenDialog();
            });

        btn_rule.EntryTapAction(
            delegate { JrUtility.PlaySe(SoundStore.LIST.SE_DECISION); },
            () =>
            {
                // ゲーム未開始ならルールの人数表示を
                int playerNum = currentJoinNum;
                // Before the game starts, the player count comes from the room rule rather than
                // from the current join count, so the dialog shows the configured size.
                if (currentStateGame == STATE_GAME.PREPARE || currentStateGame == STATE_GAME.MATCHING)
                {
                    playerNum = JrPhotonUtility.GetRoomRulePlayerNum();
                }

                // Passes a new list built from ruleCharaList, so the dialog works on its own list
                // object and not on the controller's.
                dialog_room_rule.SetRoomInfo(playerNum, new List<int>(ruleCharaList), ruleList);
                dialog_room_rule.OpenDialog();
            });

        // The two group buttons call ChangeGroup with a fixed group, VILLAGE or WOLF; unlike the
        // menu and rule buttons, their first callback plays no sound.
        btn_change_comment_group_village.EntryTapAction(
            delegate { },
            () =>
            {
                ChangeGroup(GameConst.COM_GROUP.VILLAGE);
            });
        btn_change_comment_group_wolf.EntryTapAction(
            delegate { },
            () =>
            {
                ChangeGroup(GameConst.COM_GROUP.WOLF);
            });
        btn_change_comment.EntryTapAction(
            delegate { },
            () =>
            {
                AdjustComment();
            });
        dialog_confirm_comment.submitAction += SendComment;
        dialog_confirm_comment.adjustAction += AdjustComment;
        // Closing the comment confirm dialog drops the pending comment and clears openSubMenu, so
        // a later open starts without the old text.
        dialog_confirm_comment.closeAction += delegate
        {
            ownComment = null;
            openSubMenu = false;
        };
        btn_openStamp.EntryTapAction(
            delegate { },
            () =>
            {
                OpenStampBoard();
            });
        btn_openCO.EntryTapAction(
            delegate { },
            () =>
            {
                OpenCOBoard();
            });
        btn_openFukidashi.EntryTapAction(
            delegate { },
            () =>
            {
                OpenFukidashiBoard();
            });
        btn_prepare_join.EntryTapAction(
            delegate { },
            () =>
            {
                // 参加/観戦
                PlayerSelectOpen();
            });
        btn_prepare_join_cancel.EntryTapAction(
            delegate { },
            () =>
            {
                // 参加キャンセル
                JoinCancelGame();
            });
        btn_play_start.EntryTapAction(
            delegate { },
            () =>
            {
                StartGame();
            });
        btn_command_exit.EntryTapAction(
            delegate { },
            () =>
            {
                ExitRoom(GameConst.ROOMEXITMODE.TO_LOBBY);
            });
        btn_command_result.EntryTapAction(
            delegate { JrUtility.PlaySe(SoundStore.LIST.SE_DECISION); },
            () =>
            {
                ResultOpen();
            });
        btn_next_hope.EntryTapAction(
            delegate { },
            () =>
            {
                ResultNextHope();
            });
        btn_filter_comment.EntryTapAction(
            delegate { },
            () =>
            {
                // フィルター
                filterSelecting = true;
                // Places the four filter entries in a row after the member icons at 140 units
                // each; with 5 members they land at x = 700, 840, 980 and 1120.
                gmMemberObject.transform.localPosition = Vector3.right * joinMember.Count * 140;
                gmMemberObject.gameObject.SetActive(true);
                filterCOMemberObject.transform.localPosition = Vector3.right * (joinMember.Count + 1) * 140;
                filterCOMemberObject.gameObject.SetActive(true);
                filterVoteMemberObject.transform.localPosition = Vector3.right * (joinMember.Count + 2) * 140;
                filterVoteMemberObject.gameObject.SetActive(true);
                filterWolfMemberObject.transform.localPosition = Vector3.right * (joinMember.Count + 3) * 140;
                filterWolfMemberObject.gameObject.SetActive(true);
                // isAttack is true only when this client has joined, is alive, the game has
                // started, and its current character has a boardJinrow value above zero.
                bool isAttack = (joinGame && isAlive && isGameStart && MasterCharacter.Instance.GetData(ownActCharaId).boardJinrow > 0);
                filterWolfMemberObject.SetSelectable(true, !isAttack);
                SetWarning_Action(GameConst.WARNING_ACTION.FILTER);
                UpdateCommandArea();
            });
        btn_filter_comment_cancel.EntryTapAction(
            delegate { },
            () =>
            {
                // フィルター
                StartCoroutine(FilterCancel(currentCommentGroupId));
            });
        btn_scroll_head.EntryTapAction(
            delegate {  },
            () =>
            {
                // 最前にスクロール
                StartCoroutine(ShortcutScroll(true));
            });
        btn_scroll_tail.EntryTapAction(
            delegate {  },
            () =>
            {
                // 最後尾にスクロール
                StartCoroutine(ShortcutScroll(false));
            });

        // Both timer shortcut and extend buttons start hidden, and the large timer button is
        // turned off until a game state turns the timer on.
        btn_largeTimer.gameObject.SetActive(false);
        count_time_org.SetShortcutActive(false, false);
        count_time_org.SetExtentActive(false, false);

        // コールバック
        count_time_org.shortCutAction = ShortCutTimer;
        count_time_org.extentAction = ExtentTimer;
        // The two timers are cross-linked: each one's changeAction switches the other, while
        // shortcut and extend on both go to the same ShortCutTimer and ExtentTimer handlers.
        count_time_org.changeAction = count_time_lerge.Switch;
        
        count_time_lerge.shortCutAction = ShortCutTimer;
        count_time_lerge.extentAction = ExtentTimer;
        count_time_lerge.changeAction = count_time_org.Switch;
        
        // 自分のカードをタップしたら役職をタップした時と同じ挙動を取る
        roleCard.charaDetailAction = OpenCharaDetail;
        roleCard.selectCharaDetailAction = OpenSelectCharaDetail;

        // DIALOG REGIST
        dialog_room_menu.onTapLeaveRoomAction += () =>
        {
            // In a local game the leave button asks for confirmation and, on YES, removes the
            // local save before exiting to the title; NO does nothing.
            if (TemporaryData.Instance.IsLocalGame())
            {
                dialog_roomForward.ShowDialog("対戦を終了します\nよろしいですか？",
                    DialogRoomForward.ButtonText.YES,
                    DialogRoomForward.ButtonText.NO,
                    () =>
                    {
                        DestroyLocalSave();
                        // ルーム退室
                        ExitRoom(GameConst.ROOMEXITMODE.TO_TITLE);
                    }, null);
            }
            else
            {
                // In a network game a joined player cannot leave once the game has started,
                // cancels the join during MATCHING, and otherwise exits to the lobby, like a
                // non-joined player.
                if (joinGame)
                {
                    if (isGameStart)
                    {
                        dialog_roomForward.ShowDialog("対戦中は退室できません");
                    }
                    else if (currentStateGame == STATE_GAME.MATCHING)
                    {
                        // 参加キャンセル
                        JoinCancelGame();
                    }
                    else
                    {
                        // ルーム退室
                        ExitRoom(GameConst.ROOMEXITMODE.TO_LOBBY);
                    }
                }
                else
                {
                    // ルーム退室
                    ExitRoom(GameConst.ROOMEXITMODE.TO_LOBBY);
                }
            }
        };
        dialog_room_menu.onTapConfigAction += () =>
        {
            dialog_room_menu.CloseDialog();
            dialog_room_config.OpenDialog();
        };
        dialog_room_menu.onTapDeleteRoomAction += () =>
        {
            // Only the Photon owner gets the room close dialog; any other user sees a notice
            // instead.
            if (photonOwner)
            {
                dialog_roomClose.OpenDialog(); // ダイアログ出す
            }
            else
            {
                dialog_roomForward.ShowDialog("この機能はホストのユーザーのみ\n使用可能です");
            }
        };
        // The glossary is opened by closing the menu first, and its back action reopens the menu,
        // so only one of the two dialogs is open at a time.
        dialog_room_menu.onTapGlossaryAction += nameId =>
        {
            dialog_room_menu.CloseDialog();
            dialog_room_glossary.SetRoomInfo(nameId);
            dialog_room_glossary.OpenDialog();
        };
        dialog_room_menu.devComJoinAction += DevJoinRoomCom;
        dialog_room_menu.devCheckAction += DevSendTemporaryLog;
        dialog_room_menu.devResultAction += DevCheckResult;
        dialog_room_menu.devStageAction += DevCheckStage;
        dialog_room_menu.devDrawEndAction += () =>
        {
            // This developer action takes effect only during MATCHING, where it sets dayLimit to
            // 2; in any other state it just shows a notice.
            if (currentStateGame == STATE_GAME.MATCHING)
            {
                dialog_roomForward.ShowDialog("2日目の夜に決着がついてない場合\n引き分けとなります");
                dayLimit = 2;
            }
            else
            {
                dialog_roomForward.ShowDialog("準備中しか選択できません");
            }
        };
        dialog_room_menu.devPhotonLogAction += () =>
        {
            
            // Joined members are added with their game name and dead day; watchers are added with
            // their user name in both name fields and the watcher flag set.
            foreach (var m in joinMember.Values)
            {
                dev_dialogPhotonLog.AddUser(m.userId, m.userName, m.showGameName, false, m.deadDay);
            }
            
            foreach (var m in watcherInfos.Values)
            {
                dev_dialogPhotonLog.AddUser(m.userId, m.userName, m.userName, true);
            }

            // Clears commands before adding both the reserved next-turn commands and the executed
            // ones, then the event, state and RPC logs, before opening the master dialog.
            dev_dialogPhotonLog.ClearCommands();
            dev_dialogPhotonLog.SetCurrentTurn(currentTurnDay, currentStateGame, reserveTurnDay, reserveStateGame, reserveTurnDate);
            foreach (var d in reserveNextTurnList)
            {
                dev_dialogPhotonLog.AddCommand(d.nextTurnDay, d.nextState);
            }
            foreach (var d in devExecCommandNextTurn)
            {
                dev_dialogPhotonLog.AddExecCommand(d.nextTurnDay, d.nextState, d.log, d.senderUserId);
            }
            
            dev_dialogPhotonLog.AddEventLogText(devCheckEvents);
            dev_dialogPhotonLog.AddStateLogText(devStateLogs);
            dev_dialogPhotonLog.AddRpcLogText(JrPhotonHandler.Instance.devLogs);
            
            dev_dialogPhotonLogMaster.OpenDialog();
        };
        
        // A related glossary term reuses the dialog already open and only swaps its content.
        dialog_room_glossary.onTapRelateGlossaryAction += nameId =>
        {
            dialog_room_glossary.SetRoomInfo(nameId);
        };
        dialog_room_glossary.onTapBackAction += () =>
        {
            dialog_room_glossary.CloseDialog();
            dialog_room_menu.OpenDialog();
        };
        // Both the network and local rule dialogs share OpenCharaDetail with the role card and
        // character select, so all of them show the same detail view.
        dialog_room_rule.openCharaDetailAcion += OpenCharaDetail;
        dialog_room_rule_local.openCharaDetailAcion += OpenCharaDetail;
        // Assigned with = rather than +=, so ForceCloseRoom replaces any earlier delete handler
        // instead of being added to it.
        dialog_roomClose.onTapDeleteAction = ForceCloseRoom;
        dialog_room_player_select.leftAction += PlayerSelectLeft;
        dialog_room_player_select.rightAction += PlayerSelectRight;
        dialog_room_player_select.decideAction += PlayerSelectDecide;
        dialog_room_player_select.watchAction += PlayerSelectWatch;
        dialog_room_player_select.closeAction += PlayerSelectCancel;

        dialog_room_chara_select.leftAction += CharacterSelectLeft;
        dialog_room_chara_select.rightAction += CharacterSelectRight;
        dialog_room_chara_select.detailAction += OpenCharaDetail;
        dialog_room_chara_select.decideAction += CharacterSelectDecide;
        dialog_room_chara_select.closeAction += CharacterSelectCancel;

        // The no-use buttons of the talent dialogs all route to ConfirmTalentNoUse, while the
        // witch's poison and raise and the revive wolf's talent each have their own handler.
        dialog_room_talent_nouse.noUseAction += ConfirmTalentNoUse;
        dialog_room_talent_witch.noUseAction += ConfirmTalentNoUse;
        dialog_room_talent_witch.poisonAction += SwitchBranchWitchPoison;
        dialog_room_talent_witch.raiseAction += SwitchBranchWitchRaise;
        dialog_room_talent_rivivewolf.noUseAction += ConfirmTalentNoUse;
        dialog_room_talent_rivivewolf.talentAction += ConfirmTalentRiviveWolf;
        dialog_room_talent_talentwolf.talentAction += ConfirmTalentNoUse;

        // Result dialog callbacks cover stepping through the result, saving, closing and the
        // per-user good, point detail and character detail taps.
        dialog_room_result.progressAction += ResultProgress;
        dialog_room_result.saveAction += ResultSave;
        dialog_room_result.closeAction += ResultBack;
        dialog_room_result.goodUserAction += ResultTapUserGood;
        dialog_room_result.pointDetailUserAction += ResultTapUserPointDetail;
        dialog_room_result.charaDetailUserAction += ResultTapUserCharaDetail;

        dialog_room_resultRecord.progressAction += ResultRecordProgress;
        dialog_room_resultRecord.closeAction += ResultRecordBack;
        
        // 初期コメント履歴リストをクリア
        orgCommentList.Clear();
        
        // The system warning board is placed at a fixed height that depends only on whether the
        // game is local.
        float boardWarningPositionY = TemporaryData.Instance.IsLocalGame() ? 555f : 0f;
        board_warning_system.transform.localPosition = Utility.setVectorY(board_warning_system.transform.localPosition,  boardWarningPositionY);
        
        // メンバー領域のステータスを記録
        initMemberAreaPosition = panel_members.transform.localPosition;
        // The member panel position, offset and clip offset are stored before any layout change so
        // later code can restore the initial member area.
        initMemberAreaOffset = ofs_members.transform.localPosition;
        initMemberAreaClipOffset = panel_members.clipOffset;
        
        // BGM
        SoundManager.StopBGM();

        // 20秒経過しても入室できていなかったら強制的に戻す
        enumCheckTimeout = CheckTimeout(20.0f);
        // The coroutine is stored so that it can be stopped once entry finishes; showTimeout stays
        // true for the whole entry and is reset just before the stop.
        StartCoroutine(enumCheckTimeout);
        showTimeout = true;
        
        // A log game does none of the per-mode setup in these branches and goes straight on to the
        // shared steps after them.
        if (TemporaryData.Instance.IsLogGame())
        {
        }
        else if (TemporaryData.Instance.IsLocalGame())
        {
            // Local play keeps the screen awake for the whole session.
            UnityEngine.Screen.sleepTimeout = SleepTimeout.NeverSleep;

            // ローカル
            showBannerLayout = false;
            // Local play turns off the banner layout, the ads and the command area, and keeps the
            // group, grave and rule controls hidden.
            uiSwithcer.SwitchUI(false);
            commentView.SetActive(false); // the scene's comment list sits in the message area that SwitchUI hides
            AdManager.instance.SetVisible(false);
            SingletonMonoBehaviour<UIForward>.Instance.SetDeviceInfosPosition(false);
            HideCommand();
            
            // 強制非表示
            btn_change_comment_group_village.gameObject.SetActive(false);
            btn_change_comment_group_wolf.gameObject.SetActive(false);
            show_comment_group_grave.gameObject.SetActive(false);
            
            btn_rule.gameObject.SetActive(false);

            // In a local game the join count is the configured player count from the start, since
            // every seat is filled locally.
            currentJoinNum = rulePlayerNum;
            
            // Reset here and again when a network game is already started, this flag is left
            // untouched on the other entry paths.
            TemporaryData.Instance.flagPlaySeAtRoomScene = false;

            // A resume from break data loads the saved state now; the matching StartLocalLoad call
            // and the reset of this flag happen only after compInRoom is set further down.
            if (TemporaryData.Instance.flagStartFromLocalBreakData)
            {
                LocalLoad();
            }
            else
            {
                // A new local game adds the device user first with id -1 and the player data of
                // DEFAULT_PLAYER_ID, then one member for each selected local user, keyed by that
                // user's localId.
                const int LOCAL_LOGIN_USER_ID = -1;
                const int DEFAULT_PLAYER_ID = 3001;
                CreateMember(LOCAL_LOGIN_USER_ID, MasterPlayer.Instance.GetData(DEFAULT_PLAYER_ID).playerName, DEFAULT_PLAYER_ID, 0, 0, null);

                for (int i = 0; i < UserLocalUser.Instance.dataList.Count; i++)
                {
                    UserLocalUser.LocalUserData ld = UserLocalUser.Instance.dataList[i];
                    if (ld.selected)
                    {
                        // Every selected local user is created with the fixed player id 2001,
                        // regardless of its own settings.
                        CreateMember(ld.localId, ld.playerName, 2001, 0, 0, null);
                    }
                }

                // Narration skipping is enabled only when the NAVI_COMMENT room rule equals 1.
                gmNarration.SetEnableSkip(JrUtility.getRoomRules(ruleList, GameConst.RULEID.NAVI_COMMENT) == 1);
            }

            dialog_room_rule_local.SetRoomInfo(rulePlayerNum, new List<int>(ruleCharaList), ruleList);
        }
        else
        {
            
            // 入室前ならそのままプレイヤー選択を開く
            if (TemporaryData.Instance.enterRoomId == 0)
            {
                // 入室前バッテは表示だけ許可
                showBannerLayout = false;
                // With enterRoomId 0 the user has not entered yet: the comment list and groups are
                // initialised and player selection opens right away, with banners and ads hidden.
                uiSwithcer.SwitchUI(false);
                commentView.Initialize();
                CheckGroupExec(false);
                PlayerSelectOpen();
                AdManager.instance.SetVisible(false);
                SingletonMonoBehaviour<UIForward>.Instance.SetDeviceInfosPosition(false);
                UpdateCommandArea();
                // Before entry the NG word rule is read from a rules list built by
                // createCurrentRoomRulesList; after entry it is read from ruleList instead.
                ngwordList = MasterNgword.Instance.GetData(JrUtility.getRoomRules(JrUtility.createCurrentRoomRulesList(), GameConst.RULEID.NGWORD));
            }
            else
            {
                // ルーム情報をアップデートして退室済みとなっているか判断
                if (PhotonNetwork.room != null && PhotonNetwork.room.playerCount == 1 || JrPhotonUtility.GetRoomJoinPlayer() == 0)
                {
                    // Leaves the Photon room and ends this coroutine; the loading overlay is
                    // hidden and the lobby exit runs only when the dialog's callback fires.
                    PhotonManager.LeaveRoom();
                    SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("屋敷が閉鎖されました", () =>
                    {
                        SingletonMonoBehaviour<Loading>.Instance.Show(false, false);
                        ExitRoom(GameConst.ROOMEXITMODE.TO_LOBBY);
                    });
                    yield break;
                }
                
                // ルーム管理情報
                // ステータスに応じた表示
                // プレイヤー情報
                // 過去ログ情報

                // ステートの初期化
                enumWait = true;
                // enumWait is set before the request and the loop below yields one frame at a time
                // until code elsewhere sets it back to false.
                JrPhotonHandler.Instance.CallRPCRequestCurrent(UserStatus.Instance.id_user);
                while (enumWait)
                {
                    yield return null;
                }

                // 参加者ならバッテ表示ブロック
                if (reserveJoinGame || reserveStateGame == STATE_GAME.MATCHING)
                {
                    // A player who has joined or is matching gets the no-banner layout unless they
                    // entered as a watcher; everyone else gets the banner layout and ads as
                    // configured.
                    if (!TemporaryData.Instance.flagEnterAsWatcher)
                    {
                        showBannerLayout = false;
                        uiSwithcer.SwitchUI(false);
                        AdManager.instance.SetVisible(false);
                        SingletonMonoBehaviour<UIForward>.Instance.SetDeviceInfosPosition(false);
                    }
                    else
                    {
                        showBannerLayout = true;
                        uiSwithcer.SwitchUI(true);
                        AdManager.instance.SetVisible(TemporaryData.Instance.flagShowBannerAd);
                        SingletonMonoBehaviour<UIForward>.Instance.SetDeviceInfosPosition(true);
                    }
                }
                else
                {
                    showBannerLayout = true;
                    uiSwithcer.SwitchUI(true);
                    AdManager.instance.SetVisible(TemporaryData.Instance.flagShowBannerAd);
                    SingletonMonoBehaviour<UIForward>.Instance.SetDeviceInfosPosition(true);
                }
                
                commentView.Initialize();

                // joinGame is taken from the reserved value filled in by the current state request
                // above.
                joinGame = reserveJoinGame;
                ngwordList = MasterNgword.Instance.GetData(JrUtility.getRoomRules(ruleList, GameConst.RULEID.NGWORD));
                // 今いるプレイヤー参加によって表示し直す
                enumWait = true;
                // A second request, waited on with the same flag, is sent only after the comment
                // view is initialised and joinGame is known.
                JrPhotonHandler.Instance.CallRPCRequestRPCs();
                while (enumWait)
                {
                    yield return null;
                }
                
                enumWait = true;
                // Calls ExecUnableRPCRequest repeatedly until it returns false; a frame is yielded
                // only when more than 1.2 seconds of Time.time have passed since the last yield,
                // and enumTime then restarts.
                enumTime = Time.time;
                while (enumWait)
                {
                    if (Time.time - enumTime > 1.2f)
                    {
                        yield return null;
                        enumTime = Time.time;
                    }
                    enumWait = JrPhotonHandler.Instance.ExecUnableRPCRequest();
                }


                // The reserved turn day seeds the current turn and all three check turn days at
                // once, so the vote, talent and other checks start in step with the turn.
                prepareRoom = false;
                // ログ再生している時のために初期化しておく
                currentTurnDay = reserveTurnDay;
                checkVoteTurnDay = reserveTurnDay;
                checkTalentTurnDay = reserveTurnDay;
                checkOtherTurnDay = reserveTurnDay;
                currentStateGame = reserveStateGame;
                // DateTime.Parse throws on a null or badly formatted reserveTurnDate, which would
                // end this coroutine before entry completes.
                nextTurnDate = DateTime.Parse(reserveTurnDate);
                AddDevStateLogs("NEXT @ 初期 " + DateTime.Parse(reserveTurnDate).ToString("mm:ss") + "," + DateTime.Parse(TemporaryData.Instance.serverDateTimeString).ToString("mm:ss") + "," + currentTurnDay );

                // Game RPCs are enabled only after the current turn and state have been copied, so
                // handlers read the restored values.
                JrPhotonHandler.Instance.SetEnableGameRpc(true);

                UpdateJoinPlayerCount(0, "");
                
                // If the comment list already extends past the auto-scroll threshold, the view
                // jumps to its end plus an 80 unit margin.
                if (commentView.nextPosition > commentView.thresholdAutoScroll)
                {
                    commentView.SetScrollOffset(commentView.nextPosition + 80.0f);
                }

                // 入室後ステータスにあわせて死亡表示更新
                foreach (var m in joinMember.Values)
                {
                    // A member is shown dead when the game has ended or the death came on an
                    // earlier day; a death today of type 11 or 12 shows only outside CHECKROLE,
                    // PROLOG, DAY and EVENING. For example, on day 3 a member with deadDay 2 is
                    // shown dead, while one with deadDay 3 and type 11 is shown dead in NIGHT but
                    // not in DAY.
                    if (m.deadDay > 0 && ((currentStateGame == STATE_GAME.END) || (m.deadDay < currentTurnDay) || ((m.deadType == 12 || m.deadType == 11) && !(currentStateGame == STATE_GAME.CHECKROLE || currentStateGame == STATE_GAME.PROLOG || currentStateGame == STATE_GAME.DAY || currentStateGame == STATE_GAME.EVENING))))
                    {
                        m.SetDead(m.deadType, m.deadDay, true);
                    }
                }
                
                UpdatePlayerStatus();
                CheckGroup();
                // Takes the first enabled group after CheckGroup; only ALL and GRAVE load their
                // comments right away, with VILLAGE stored as the previous group.
                currentCommentGroupId = enableCommentGroups[0];
                if (currentCommentGroupId == GameConst.COM_GROUP.ALL)
                {
                    prevCommentGroup = GameConst.COM_GROUP.VILLAGE;
                    currentCommentGroupId = GameConst.COM_GROUP.ALL;
                    yield return StartCoroutine(_LoadGroup());
                }
                else if (currentCommentGroupId == GameConst.COM_GROUP.GRAVE)
                {
                    prevCommentGroup = GameConst.COM_GROUP.VILLAGE;
                    currentCommentGroupId = GameConst.COM_GROUP.GRAVE;
                    yield return StartCoroutine(_LoadGroup());
                }
                // CheckGroupExec(true) runs after any group loading, and UpdateCommandArea after
                // it, so the command area reflects the chosen group.
                CheckGroupExec(true);
                UpdateCommandArea();
                
                // 入室前なら初期状態はどう表示しても参加者選択を開く
                if (currentStateGame == STATE_GAME.PREPARE || currentStateGame == STATE_GAME.MATCHING)
                {
                    // WatcherInfos参加者リストにユーザー情報があったりそもそも入室ページから呼ばれてたら観戦扱い
                    if (TemporaryData.Instance.flagEnterAsWatcher || watcherInfos.ContainsKey(ownUserId))
                    {
                        // A user who came in from the watcher entry, or who is already listed
                        // among the watchers, becomes a watcher even before the game starts.
                        JoinAsWatcher();
                    }
                    else if (!joinGame && currentJoinNum < rulePlayerNum)
                    {
                        // Player selection opens only for a user who has not joined while seats
                        // remain, that is while currentJoinNum is below rulePlayerNum.
                        PlayerSelectOpen();
                    }
                }
                
                // ゲームに参加
                bool showOwnRoleCard = false;
                if (isGameStart)
                {
                    TemporaryData.Instance.flagPlaySeAtRoomScene = false;
                    if (joinGame)
                    {
                        // -1はCheck画面の時のやつだから
                        if (currentTurnDay > 0)
                        {
                            // The comparison relies on the declaration order of STATE_GAME: for
                            // any state after DAY, the comment flag is restored from this user's
                            // member entry.
                            if (currentStateGame > STATE_GAME.DAY)
                            {
                                flgExecComment = joinMember[UserStatus.Instance.id_user].flagComment;
                            }
                            
                            // タイミング微妙なのでゲームに復帰した時点で開く
                            showOwnRoleCard = true;
                        }

                        int deadDay = joinMember[UserStatus.Instance.id_user].deadDay;

                        // 未処理時点で死亡しているプレイヤーはCO無効
                        if ((deadDay == 2 && (currentStateGame > STATE_GAME.NIGHT)) || deadDay > 2)
                        {
                            joinMember[UserStatus.Instance.id_user].AdjustStealed();
                        }
                    }
                    else
                    {
                        // A user who has not joined a started game becomes a watcher, gets the
                        // group effect and sees the watcher system warning.
                        JoinAsWatcher();
                        SetGroupEffect();
                        SetWarning_System(GameConst.WARNING_SYSTEM.WATCHER);
                    }

                    if (isGameNow)
                    {
                        // The timer is shown only in DAY, EVENING, EVENING_OTHER, NIGHT and
                        // NIGHT_OTHER.
                        count_time_org.SetActive(currentStateGame == STATE_GAME.DAY || currentStateGame == STATE_GAME.EVENING || currentStateGame == STATE_GAME.EVENING_OTHER || currentStateGame == STATE_GAME.NIGHT || currentStateGame == STATE_GAME.NIGHT_OTHER);
                    }
                }

                // 2日目以降に入室したらマーク表示
                if (currentTurnDay > 1 && joinGame)
                {
                    // Only a joined user entering after day 1 gets the member mark update for the
                    // current day.
                    UpdateMemberMark(UserStatus.Instance.id_user, currentTurnDay);
                }

                // 終了は含めて初日以降に入室したならマーク表示（死亡者を一度リバートしてるからね）
                if (currentStateGame == STATE_GAME.END)
                {
                    if (joinGame)
                    {
                        // バッテ終了はカードでバッテじゃなかったってわかったほうがよくね
                        showOwnRoleCard = true;
                    }

                    // An ended game shows the result marks and hides the timer, and a joined
                    // user's role card is also shown.
                    ShowResultMemberMark();
                    count_time_org.SetActive(false);
                }

                if (showOwnRoleCard)
                {
                    // 2日目以降で潜むの取得条件を満たしているなら初期化した状態（ログ用）に戻す
                    int actCharaId = joinMember[UserStatus.Instance.id_user].actCharaId;
                    // On day 2 only, a member flagged isStealedButShowRemain shows startActCharaid
                    // on the card instead of the current actCharaId.
                    if (currentTurnDay == 2 && joinMember[UserStatus.Instance.id_user].isStealedButShowRemain)
                    {
                        actCharaId = joinMember[UserStatus.Instance.id_user].startActCharaid;
                    }
                    
                    roleCard.SetInfo(actCharaId, joinMember[UserStatus.Instance.id_user].subCharaId);
                }
                
                // The second argument is true when the state is CHECKROLE or any state declared
                // before it.
                StartCoroutine(ChangeMemberPosition(false, (currentStateGame <= STATE_GAME.CHECKROLE)));

                UpdatePlayerCount();
                // スタンプ表示内容に設定しているキャラを表示
                int[] ruleChara = JrPhotonUtility.GetRoomRuleCharacter();
                if (ruleChara != null)
                {
                    for (int i = 0; i < ruleChara.Length; i++)
                    {
                        stampController.AddCharacter(ruleChara[i]);
                    }
                }
            }
            
            // 最近見たバッテメンバーの更新
            {
                // Recent members and watchers are recorded on both network paths, before entry as
                // well as after it.
                AddRecentBatteJoinMember();
                AddRecentBatteWatcher();
            }

            // Cleared here so that watcher entry applies only to this one room entry.
            TemporaryData.Instance.flagEnterAsWatcher = false;
            
            // 第0枠は常にシステム
            CreateMember(-2, MasterPlayer.Instance.GetData(0).playerName, 0, 0, 0, "");
            // After the system member with id -2, three more fixed members with ids -4, -5 and -6
            // are added, using the names given in these strings.
            CreateMember(-4, "CO履歴", 0, 0, 0, "");
            CreateMember(-5, "投票履歴", 0, 0, 0, "");
            CreateMember(-6, "人狼トーク", 0, 0, 0, "");
            
            // 用語を起動できるタブのリストを作成
            var keyList = MasterExplain.Instance.GetDataKeyList();
            // Builds searchGlossarys as a map from each search string to the explain key ids that
            // list it, without duplicates; if keys 10 and 12 both list the same string, that
            // string maps to [10, 12].
            foreach (var keyId in keyList)
            {
                var data = MasterExplain.Instance.GetData(keyId);
                var list = data.searchList;
                foreach (var str in list)
                {
                    if (!searchGlossarys.ContainsKey(str))
                    {
                        searchGlossarys.Add(str, new List<int>());
                    }
                    
                    if (!searchGlossarys[str].Contains(keyId))
                    {
                        searchGlossarys[str].Add(keyId);
                    }
                }
            }
            
            // 解散されてたら戻る（入室前バッテ考慮して>0指定
            if (TemporaryData.Instance.enterRoomId > 0)
            {
                // The closed-room check runs again after setup, but only for a user who had
                // already entered (enterRoomId above zero).
                if (PhotonNetwork.room != null && PhotonNetwork.room.playerCount == 1 || JrPhotonUtility.GetRoomJoinPlayer() == 0)
                {
                    PhotonManager.LeaveRoom();
                    SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("屋敷が閉鎖されました", () =>
                    {
                        SingletonMonoBehaviour<Loading>.Instance.Show(false, false);
                        ExitRoom(GameConst.ROOMEXITMODE.TO_LOBBY);
                    });
                    yield break;
                }
            }
        }
        
        // Reached only when no closed-room dialog ended the coroutine; clears the timeout flag and
        // stops the timeout coroutine.
        showTimeout = false;
        if (enumCheckTimeout != null)
        {
            StopCoroutine(enumCheckTimeout);
        }

        // Unloads the texture of each loaded character that is not in the room's character rule,
        // except ids 1, 2 and 8, which are always kept.
        foreach (var c in TemporaryData.Instance.charaList.Keys)
        {
            if (c == 1 || c == 2 || c == 8)
            {
                continue;
            }
            if (!ruleCharaList.Contains(c))
            {
                JrAssetBundleManager.Instance.UnloadCharaTexture(c);
            }
        }

        // InitBgDate runs after the branches and before the short wait, in every mode.
        InitBgDate();
        
        // UT画像を挟んでるのか透過初期化がおかしくならないようにちょっと間を開ける
        yield return new WaitForSeconds(0.1f);

        // 人数カウント表示
        UpdatePlayerCount();
        // Player and watcher counts are refreshed after setup, and only then is the loading
        // overlay hidden and waitFade cleared.
        UpdateWatcherCount();
        SingletonMonoBehaviour<Loading>.Instance.Show(false, false); // ローディング終了
        
        waitFade = false;

        // Stamps the dev RPC log with the server time at which entry completed.
        JrPhotonHandler.Instance.AddDevLogs("START " + DateTime.Parse(TemporaryData.Instance.serverDateTimeString).ToString("mm:ss"));

        if (TemporaryData.Instance.IsNetworkGame())
        {
            // 予約されているコマンドを全て実行
            int last = reserveNextTurnList.Count - 1;
            // Replays the reserved turn changes in order; each entry is checked with Enable
            // against the current day and state, which earlier entries in this loop may have
            // changed.
            for (int i = 0; i < reserveNextTurnList.Count; i++)
            {
                // ホストが退室してたら終わる（タイトルに戻る）、参加者は以降うまくいってるはずだから大丈夫と信じたい
                if (photonOwner)
                {
                    PhotonManager.LeaveRoom();
                    SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("屋敷が閉鎖されました[3]", () =>
                    {
                        SingletonMonoBehaviour<Loading>.Instance.Show(false, false);
                        ExitRoom(GameConst.ROOMEXITMODE.TO_LOBBY);
                    });
                    yield break;
                }
                
                Debug.Log("[" + i + "/" + last + "]" + currentTurnDay + " < " + reserveNextTurnList[i].nextTurnDay + " : " + reserveNextTurnList[i].nextState + " < " + currentStateGame + " [ " + reserveNextTurnList[i].nextTurnDate + " ]  " + reserveNextTurnList[i].Enable(currentTurnDay, reserveStateGame));
                
                // Entries that Enable rejects for the current day and state are skipped without
                // changing currentStateGame.
                if (!reserveNextTurnList[i].Enable(currentTurnDay, currentStateGame))
                {
                    continue;
                }

                // The last entry sets the state directly, and WAIT_DAY is turned into DAY.
                if (i == reserveNextTurnList.Count - 1)
                {
                    // 予約データで最後の項目だった場合
                    currentStateGame = reserveNextTurnList[i].nextState;
                    if (currentStateGame == STATE_GAME.WAIT_DAY)
                    {
                        currentStateGame = STATE_GAME.DAY;
                    }

                    if (currentStateGame == STATE_GAME.DAY)
                    {
                        // For DAY, the deadline is the later of reserveTurnDate and the entry's
                        // own date.
                        DateTime maxTime = DateTime.Parse(reserveTurnDate) >
                                           DateTime.Parse(reserveNextTurnList[i].nextTurnDate)
                            ? DateTime.Parse(reserveTurnDate)
                            : DateTime.Parse(reserveNextTurnList[i].nextTurnDate);
                        nextTurnDate = maxTime;
                        // Adds 120 seconds for each extension still unused; with extentNumPerDay
                        // 3, execExtentNumPerDay 1 and reserveExtentNum 0, that adds 240 seconds.
                        // Setting execExtentNumPerDay to extentNumPerDay then leaves no extensions
                        // in this count.
                        nextTurnDate = nextTurnDate.AddSeconds(120.0f * (extentNumPerDay - execExtentNumPerDay - reserveExtentNum));
                        execExtentNumPerDay = extentNumPerDay;
                    }
                    else
                    {
                        // For any other final state, reserveTurnDate takes the entry's date, and
                        // the final switch passes it to _ToVote, _ToOther, _ToTalent or StartDay.
                        reserveTurnDate = reserveNextTurnList[i].nextTurnDate;
                    }
                }
                else
                {
                    var isLast = i == reserveNextTurnList.Count - 1;
                    // Earlier entries move currentStateGame to the state named by the entry;
                    // PROLOG and WAIT_DAY leave it unchanged.
                    switch (reserveNextTurnList[i].nextState)
                    {
                        case STATE_GAME.PROLOG:
                            break;
                        case STATE_GAME.DAY:
                            if (isLast) StartCoroutine(ChangeBgDate(RoomBg.STATE_BG.DAY, 0.0f));
                            {
                                currentStateGame = STATE_GAME.DAY;
                            }
                            break;
                        case STATE_GAME.EVENING:
                            if (isLast) StartCoroutine(ChangeBgDate(RoomBg.STATE_BG.EVENING, 0.0f));

                            {
                                currentStateGame = STATE_GAME.EVENING;
                            }
                            break;
                        case STATE_GAME.EXECUTE:
                            if (isLast) StartCoroutine(ChangeBgDate(RoomBg.STATE_BG.EVENING, 0.0f));

                            {
                                currentStateGame = STATE_GAME.EXECUTE;
                            }
                            break;
                        case STATE_GAME.EVENING_OTHER:
                            if (isLast) StartCoroutine(ChangeBgDate(RoomBg.STATE_BG.EVENING, 0.0f));

                            {
                                currentStateGame = STATE_GAME.EVENING_OTHER;
                            }
                            break;
                        case STATE_GAME.EVENING_OTHER_VIEW:
                            if (isLast) StartCoroutine(ChangeBgDate(RoomBg.STATE_BG.EVENING, 0.0f));

                            {
                                currentStateGame = STATE_GAME.EVENING_OTHER_VIEW;
                            }
                            break;
                        case STATE_GAME.NIGHT:
                            if (isLast) StartCoroutine(ChangeBgDate(RoomBg.STATE_BG.NIGHT, 0.0f));

                            {
                                currentStateGame = STATE_GAME.NIGHT;
                            }
                            break;
                        case STATE_GAME.TALENT:
                            if (isLast) StartCoroutine(ChangeBgDate(RoomBg.STATE_BG.MIDNIGHT, 0.0f));

                            {
                                currentStateGame = STATE_GAME.TALENT;
                            }
                            break;
                        case STATE_GAME.NIGHT_OTHER:
                            if (isLast) StartCoroutine(ChangeBgDate(RoomBg.STATE_BG.MIDNIGHT, 0.0f));

                            {
                                currentStateGame = STATE_GAME.NIGHT_OTHER;
                            }
                            break;
                        case STATE_GAME.NIGHT_OTHER_VIEW:
                            {
                                currentStateGame = STATE_GAME.NIGHT_OTHER_VIEW;
                            }
                            break;
                        case STATE_GAME.WAIT_DAY:
                            if (isLast) StartCoroutine(ChangeBgDate(RoomBg.STATE_BG.DAY, 0.0f));
                            break;
                    }
                }

                // After each entry, the timer is shown only for the same five timed states listed
                // on entry.
                count_time_org.SetActive(currentStateGame == STATE_GAME.DAY || currentStateGame == STATE_GAME.EVENING || currentStateGame == STATE_GAME.EVENING_OTHER || currentStateGame == STATE_GAME.NIGHT || currentStateGame == STATE_GAME.NIGHT_OTHER);
            }

            // Emptied after the replay so that the same reserved changes are not applied twice.
            reserveNextTurnList.Clear();
        }

        // ここまできたら入室とする
        timeForceAutoScrollBase = Time.time;
        // ゲームに参加できるようになる
        compInRoom = true;

        // The update loop starts only after compInRoom is set, in every mode.
        StartCoroutine(ExecUpdate());

        if (TemporaryData.Instance.IsLocalGame())
        {
            // Local play turns touch off before starting either the break-data load or the opening
            // narration.
            EnableTouch(false);
            
            if (TemporaryData.Instance.flagStartFromLocalBreakData)
            {
                TemporaryData.Instance.flagStartFromLocalBreakData = false;
                // The resume flag is cleared before StartLocalLoad is called, so a later entry
                // starts a new local game unless the flag is set again.
                StartLocalLoad();
            }
            else
            {
                gmNarration.StartNavi(GMNarration.STATE.START);
            }
            
            // The coroutine ends only after the fade has finished.
            while (SingletonMonoBehaviour<Fade>.Instance.isFade())
            {
                yield return null;
            }
        }
        else
        {

            UpdatePlayerCount();
            Debug.Log("[AFTE]" + currentTurnDay + " , " + currentStateGame);
            // Starts the background, BGM and phase coroutine for the restored state; the EVENING,
            // NIGHT, OTHER and WAIT_DAY phases receive reserveTurnDate as their deadline.
            switch (currentStateGame)
            {
                case STATE_GAME.PREPARE:
                    StartCoroutine(ChangeBgDate(RoomBg.STATE_BG.DAY, 0.0f));

                    // BGM
                    SingletonMonoBehaviour<JrSoundManager>.Instance.PlayBgm("bgm_room_matching", "se_wind02");
                    break;
                case STATE_GAME.MATCHING:
                    StartCoroutine(ChangeBgDate(RoomBg.STATE_BG.DAY, 0.0f));

                    // BGM
                    SingletonMonoBehaviour<JrSoundManager>.Instance.PlayBgm("bgm_room_matching", "se_wind02");

                    // In MATCHING, flagGameStart makes the entry skip straight through the role
                    // check; otherwise the comment view frame is brought in.
                    if (flagGameStart)
                    {
                        StartCoroutine(SkipRoleCheck());
                    }
                    else
                    {
                        StartCoroutine(CommentViewFrameIn(0.0f, 0.0f));
                    }
                    
                    break;
                case STATE_GAME.CHECKROLE:
                {
                    // BGM
                    SingletonMonoBehaviour<JrSoundManager>.Instance.PlayBgm("bgm_room_matching", "se_wind02");

                    StartCoroutine(SkipRoleCheck());
                    break;
                }
                case STATE_GAME.PROLOG:
                    // BGM
                    SingletonMonoBehaviour<JrSoundManager>.Instance.PlayBgm("bgm_room_matching", "se_wind02");

                    StartCoroutine(_ShowProlog());
                    break;
                case STATE_GAME.DAY:
                    // DAY turns the timer on, sets the day background and day BGM, and brings in
                    // the comment view.
                    count_time_org.SetActive(true);
                    StartCoroutine(ChangeBgDate(RoomBg.STATE_BG.DAY, 0.0f));

                    // BGM
                    SingletonMonoBehaviour<JrSoundManager>.Instance.PlayBgm("bgm_room_day", "bgm02");

                    StartCoroutine(CommentViewFrameIn(0.0f, 0.0f));
                    break;
                case STATE_GAME.END:
                    {
                        
                        SoundManager.PlayBGM(bgm_result, true);

                        StartCoroutine(CommentViewFrameIn(0.0f, 0.0f));
                        break;
                    }
                case STATE_GAME.EVENING:
                    {
                        StartCoroutine(_ToVote(reserveTurnDate));
                        break;
                    }
                case STATE_GAME.EXECUTE:
                    {
                        StartCoroutine(_ShowExecute());
                        break;
                    }
                case STATE_GAME.EVENING_OTHER:
                    {
                        StartCoroutine(_ToOther(reserveTurnDate));
                        break;
                    }
                case STATE_GAME.EVENING_OTHER_VIEW:
                    {
                        StartCoroutine(_ShowOther());
                        break;
                    }

                case STATE_GAME.NIGHT:
                    {
                        StartCoroutine(_ToTalent(reserveTurnDate));
                        break;
                    }

                case STATE_GAME.TALENT:
                    {
                        StartCoroutine(_ShowNightAction());
                        break;
                    }
                case STATE_GAME.NIGHT_OTHER:
                    {
                        StartCoroutine(_ToOther(reserveTurnDate));
                        break;
                    }
                case STATE_GAME.NIGHT_OTHER_VIEW:
                    {
                        StartCoroutine(_ShowOther());
                        break;
                    }
                case STATE_GAME.WAIT_DAY:
                    {
                        StartCoroutine(StartDay(reserveTurnDate));
                        break;
                    }
                case STATE_GAME.LOG:
                default:
                    // LOG and any state without a case throw, ending this coroutine with an
                    // exception after compInRoom has already been set.
                    throw new Exception("Room Enter Error currentStateGame = " + currentStateGame);
            }
        }
    }
}
