/*
 * Runs the lobby scene. LateExecStart checks maintenance, connects to Photon for network modes,
 * initializes the seven sub-controllers and wakes the one that fits the game mode. ChangeState
 * later swaps the active sub-controller behind a fade, and its guard checks can refuse the switch
 * with a dialog instead. Creating a room goes through ConfirmCreateRoom, OpenRoomDetail,
 * CreateRoom and __ProgressRoom; entering goes through EnterRoom, _EnterRoom and
 * _ConnectEnterRoom, and both paths first check Ticket availability. Coroutines wait on the
 * enumWait and enumSuccess flags, which callbacks clear or set, so only one such wait should be in
 * flight at a time.
 */
using Photon;
using Zensatra.IAP;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Owns the lobby sub-controllers and dialogs. It passes itself to each sub-controller in
/// Initialize so they can call back into ChangeState, OpenRoomDetail and the purchase helpers.
/// </summary>
public class LobbyController : SceneBehaviour {
    /// <summary>
    /// Names the lobby screen that is showing. ROLE_CREATE and ROLE_CHECK both map to
    /// roleController, and RULE_CREATE and RULE_CHECK both map to ruleController. NONE maps to no
    /// controller, so leaving NONE puts nothing to sleep.
    /// </summary>
    public enum STATE {
        NONE,
        ROOMLIST,
        KEYWORD,
        FRIENDLIST,
        LOCALUSER,
        ROLE_CREATE,
        RULE_CREATE,
        ROLE_CHECK,
        RULE_CHECK,
        ROLESET
    }

    [SerializeField] private LobbyRoomListController roomlistController;
    [SerializeField] private LobbyRoleController roleController;
    [SerializeField] private LobbyRuleController ruleController;
    [SerializeField] private LobbyKeywordController keywordController;
    [SerializeField] private LobbyFriendController friendController;
    [SerializeField] private LobbyLocalUserController localUserController;
    [SerializeField] private LobbyRoleSetController roleSetController;
    /// <summary>
    /// Written only in LateExecStart and _ChangeState. _ChangeState reads it to decide which
    /// sub-controller to put to sleep before waking the next one.
    /// </summary>
    public STATE currentState { get; private set; }

    [SerializeField] private DialogLobbyKeywordRoomCreate dialog_keywordRoomCreate;
    [SerializeField] private DialogCharaDetail dialogCharaDetail;
    [SerializeField] private DialogLobbyRoomDetail dialogRoomDetail;
    [SerializeField] private DialogLobbyLifeLack dialogLobbyLifeLack;
    [SerializeField] private DialogLobbyPurchaseRole dialogRolePurchase;
    [SerializeField] private DialogThreeButton dialogSaveMyRule;


    private bool enableConnectRoom = true;

    /// <summary>
    /// The order matters here. Maintenance and Photon setup come first, then the rule copy, then
    /// the controllers are initialized before anything calls SetActive on them, and only at the end
    /// is waitFade cleared.
    /// </summary>
    protected override IEnumerator LateExecStart() {
        if (TemporaryData.Instance.IsNetworkGame()) {
            // When CheckMaint returns false, the code waits for enumWait to be cleared. If
            // enumSuccess comes back false, the lobby is abandoned for the title scene.
            if (!CheckMaint()) {
                enumWait = true;
                while (enumWait) yield return null;
                if (!enumSuccess) {
                    SceneController.instance.NextScene(SceneController.SCENE.TITLE);
                    yield break;
                }
            }

            yield return StartCoroutine(ConnectPhoton());

            // A positive joinRoomId makes ConnectBreakGame run after Photon is connected and
            // before the room name default is filled in.
            if (TemporaryData.Instance.joinRoomId > 0) {
                yield return StartCoroutine(ConnectBreakGame());
            }

            // Fills in a default owner-room name only when none is stored yet: the user name plus
            // a fixed suffix.
            if (string.IsNullOrEmpty(TemporaryData.Instance.createRoomName)) {
                TemporaryData.Instance.createRoomName = UserStatus.Instance.name_user + "の屋敷";
            }
        }

        // Subscribed with += once per LateExecStart. The keyword-create dialog closes itself
        // first, then CreateOwnerRoom runs with default arguments, so currentRule is recopied from
        // myRule and reinitialized.
        dialog_keywordRoomCreate.createAction += () => {
            dialog_keywordRoomCreate.CloseDialog();
            CreateOwnerRoom();
        };

        // flagLocalRetry is consumed here so it affects only this one start. While it is set, the
        // existing currentRule is kept instead of being overwritten from the saved myRule.
        if (TemporaryData.Instance.flagLocalRetry) {
            TemporaryData.Instance.flagLocalRetry = false;
        } else {
            // 保存している現在のルール
            UserRule.Instance.currentRule.Copy(UserRule.Instance.myRule);
        }

        // Must run before InitRoomRule below, because InitRoomRule calls
        // ruleController.ResetValues.
        roomlistController.Initialize(this);
        roleController.Initialize(this);
        ruleController.Initialize(this);
        keywordController.Initialize(this);
        friendController.Initialize(this);
        localUserController.Initialize(this);
        roleSetController.Initialize(this);

        // List games fetch friend page 0. Both the success and failure callbacks clear enumWait,
        // so loading continues whatever the result, and then friendController.LoadList runs.
        if (TemporaryData.Instance.IsListGame()) {
            enumWait = true;
            HttpConnecter.ConnectFriendList(0, (r) => {
                enumWait = false;
            }, (r, c) => {
                enumWait = false;
            });
            while (enumWait) yield return null;
            yield return StartCoroutine(friendController.LoadList());
        }

        InitRoomRule();

        // Each branch wakes exactly one sub-controller and sleeps the rest, so currentState always
        // matches the controller that is awake.
        if (TemporaryData.Instance.IsKeywordGame()) {
            currentState = STATE.KEYWORD;
            roomlistController.SetActive(LobbyRoomListController.STATE.SLEEP);
            keywordController.SetActive(LobbyKeywordController.STATE.ACTIVE);
            localUserController.SetActive(LobbyLocalUserController.STATE.SLEEP);
            roleController.SetActive(LobbyRoleController.STATE.SLEEP);
            ruleController.SetActive(LobbyRuleController.STATE.SLEEP);
            friendController.SetActive(LobbyFriendController.STATE.SLEEP);
            roleSetController.SetActive(LobbyRoleSetController.STATE.SLEEP);
        } else if (TemporaryData.Instance.IsLocalGame()) {
            // currentState is briefly NONE and is then set to LOCALUSER once the other controllers
            // are asleep.
            currentState = STATE.NONE;
            roomlistController.SetActive(LobbyRoomListController.STATE.SLEEP);
            keywordController.SetActive(LobbyKeywordController.STATE.SLEEP);
            ruleController.SetActive(LobbyRuleController.STATE.SLEEP);
            friendController.SetActive(LobbyFriendController.STATE.SLEEP);
            roleController.SetActive(LobbyRoleController.STATE.SLEEP);
            roleSetController.SetActive(LobbyRoleSetController.STATE.SLEEP);


            currentState = STATE.LOCALUSER;
            localUserController.SetActive(LobbyLocalUserController.STATE.ACTIVE);

            // The retry exit mode is consumed (reset to NONE) and then jumps straight to role
            // creation. ChangeState fades out and puts localUserController, the current state's
            // controller, to sleep.
            if (TemporaryData.Instance.roomExitMode == GameConst.ROOMEXITMODE.TO_LOCAL_RETRY) {
                TemporaryData.Instance.roomExitMode = GameConst.ROOMEXITMODE.NONE;
                ChangeState(STATE.ROLE_CREATE);
            }


        } else {
            currentState = STATE.ROOMLIST;
            // The saved tab is stored as an int and cast back to the room list SORT enum.
            roomlistController.ActiveSortTab((LobbyRoomListController.SORT)UserStatus.Instance.last_lobby_roomlist_tab);
            roomlistController.SetActive(LobbyRoomListController.STATE.ACTIVE);
            keywordController.SetActive(LobbyKeywordController.STATE.SLEEP);
            localUserController.SetActive(LobbyLocalUserController.STATE.SLEEP);
            roleController.SetActive(LobbyRoleController.STATE.SLEEP);
            ruleController.SetActive(LobbyRuleController.STATE.SLEEP);
            friendController.SetActive(LobbyFriendController.STATE.SLEEP);
            roleSetController.SetActive(LobbyRoleSetController.STATE.SLEEP);
        }

        SoundManager.PlayBGM(bgm, true);

        waitFade = false;

        yield break;
    }

    /// <summary>
    /// Fire-and-forget: it returns at once and the coroutine may refuse the switch, so callers
    /// cannot assume currentState has changed when this returns.
    /// </summary>
    public void ChangeState(STATE nextState) {
        StartCoroutine(_ChangeState(nextState));
    }

    private IEnumerator _ChangeState(STATE nextState) {

        // The friend list screen opens only when enableFriendCount is at least 3; otherwise an
        // explanatory dialog is shown and the state stays as it is.
        if (nextState == STATE.FRIENDLIST && friendController.enableFriendCount < 3) {
            sb = new StringBuilder();
            sb.AppendLine("屋敷を作るには4人以上の");
            sb.AppendLine("「友達」登録が必要です");
            sb.AppendLine("タイトル下部の「友達」から");
            sb.AppendLine("「招待」や「検索」をして");
            sb.Append("友達を登録しましょう");

            SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog(sb.ToString());
            yield break;
        }

        // This check applies to list games that are not in edit-rule mode. roomLeastPlayer must
        // not exceed the selected friend count plus one. For example, roomLeastPlayer 5 with 3
        // selected friends gives 5 > 4, so the switch is refused.
        if (nextState == STATE.RULE_CREATE
            && !TemporaryData.Instance.isEditRuleMode
            && TemporaryData.Instance.IsListGame()
            && TemporaryData.Instance.roomLeastPlayer > Friend.Instance.GetSelectFriendList().Count + 1
            ) {
            sb = new StringBuilder();
            sb.AppendLine("設定した役職の数に対し、");
            sb.AppendLine("招待する友達の数が不足しています");
            sb.AppendLine("役職を減らすか、招待する");
            sb.Append("友達を増やしてください");

            SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog(sb.ToString());
            yield break;
        }

        // This check applies only when creating a role set in world games outside edit mode, and
        // only when term_unableCreateRoom holds a value. That value is parsed as a DateTime and
        // compared against the server time.
        if(nextState == STATE.ROLE_CREATE
            && ! TemporaryData.Instance.isEditRuleMode
            && TemporaryData.Instance.IsWorldGame()
            && ! string.IsNullOrEmpty(UserStatus.Instance.term_unableCreateRoom)) {
            var limitTimeSpan = DateTime.Parse(UserStatus.Instance.term_unableCreateRoom) - TemporaryData.Instance.serverDateTime;
            // A zero or negative remaining time lets the switch go ahead; only time still left
            // blocks it.
            if(limitTimeSpan.TotalSeconds > 0) {
                sb = new StringBuilder();
                sb.AppendLine("あなたは現在");
                sb.AppendLine("部屋を作成することが出来ません");
                sb.AppendLine("部屋を作成出来るようになるまであと");
                // Only the Hours component is printed, and it is left out entirely when it is
                // zero.
                if(limitTimeSpan.Hours > 0) {
                    sb.Append(limitTimeSpan.Hours);
                    sb.Append("時間");
                }
                // Leftover seconds round the minutes up, and the result is capped at 59. For
                // example, 1h 59m 30s prints 1 hour and 59 minutes (60 capped); 0h 0m 10s prints 1
                // minute.
                if(limitTimeSpan.Minutes > 0 || limitTimeSpan.Seconds > 0) {
                    int min = limitTimeSpan.Minutes;
                    if(limitTimeSpan.Seconds > 0) {
                        min++;
                    }
                    min = Math.Min(min , 59);
                    sb.Append(min);
                    sb.Append("分");
                }

                SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog(sb.ToString());
                yield break;
            }
        }

        // The fade-out is waited on so the controller swap below happens off screen.
        SingletonMonoBehaviour<Fade>.Instance.FadeOut();
        while (SingletonMonoBehaviour<Fade>.Instance.fading) yield return null;

        // Puts the outgoing state's controller to sleep. NONE has no case, so nothing is put to
        // sleep when leaving it.
        switch (currentState) {
            case STATE.LOCALUSER:
                localUserController.SetActive(LobbyLocalUserController.STATE.SLEEP);
                break;
            case STATE.ROOMLIST:
                roomlistController.SetActive(LobbyRoomListController.STATE.SLEEP);
                break;
            case STATE.KEYWORD:
                keywordController.SetActive(LobbyKeywordController.STATE.SLEEP);
                break;
            case STATE.FRIENDLIST:
                friendController.SetActive(LobbyFriendController.STATE.SLEEP);
                break;
            case STATE.ROLE_CREATE:
            case STATE.ROLE_CHECK:
                roleController.SetActive(LobbyRoleController.STATE.SLEEP);
                break;
            case STATE.RULE_CREATE:
            case STATE.RULE_CHECK:
                ruleController.SetActive(LobbyRuleController.STATE.SLEEP);
                break;
            case STATE.ROLESET:
                roleSetController.SetActive(LobbyRoleSetController.STATE.SLEEP);
                break;
        }

        // Updated before the awaited loads below, so code that runs during loading already sees
        // the new state.
        currentState = nextState;

        switch (nextState) {
            case STATE.LOCALUSER:
                localUserController.SetActive(LobbyLocalUserController.STATE.ACTIVE);
                break;
            case STATE.ROOMLIST:
                roomlistController.SetActive(LobbyRoomListController.STATE.ACTIVE);
                // Refreshes the Photon room list each time the room list is shown again.
                roomlistController.PhotonUpdateRoom();
                break;
            case STATE.KEYWORD:
                keywordController.SetActive(LobbyKeywordController.STATE.ACTIVE);
                break;
            case STATE.FRIENDLIST:
                friendController.SetActive(LobbyFriendController.STATE.ACTIVE);
                // Friend and role loads are awaited before the fade-in, so the screen appears
                // already filled.
                yield return StartCoroutine(friendController.LoadList());
                break;
            case STATE.ROLE_CREATE:
            case STATE.ROLE_CHECK:
                roleController.SetActive(LobbyRoleController.STATE.ACTIVE);
                yield return StartCoroutine(roleController.LoadRole());
                break;
            case STATE.RULE_CREATE:
            case STATE.RULE_CHECK:
                ruleController.SetActive(LobbyRuleController.STATE.ACTIVE);
                // The rule list load is called directly and is not waited on.
                ruleController.LoadList();
                break;
            case STATE.ROLESET:
                roleSetController.SetActive(LobbyRoleSetController.STATE.ACTIVE);
                break;
        }

        SingletonMonoBehaviour<Fade>.Instance.FadeIn();
        while (SingletonMonoBehaviour<Fade>.Instance.fading) yield return null;


    }

    /// <summary>
    /// Validates roomLeastPlayer against a hard cap of 20 and then against the rule's playerNum.
    /// Only when both pass does it open the room detail dialog in CREATE mode, with room id 0, an
    /// empty name and 0 current players.
    /// </summary>
    public void ConfirmCreateRoom() {
        if (TemporaryData.Instance.roomLeastPlayer > 20) {
            SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("必要最低人数が屋敷の最大人数を\n超過しています");
            return;
        } else if (TemporaryData.Instance.roomLeastPlayer > UserRule.Instance.currentRule.playerNum) {
            SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("必要最低人数が屋敷で設定した人数を\n超過しています");
            return;
        }

        // The rule enum values are converted to ints because OpenRoomDetail takes an int array.
        OpenRoomDetail(0, string.Empty, TemporaryData.Instance.usedCharaList(), Array.ConvertAll(UserRule.Instance.currentRule.rules, i => (int)i), 0, UserRule.Instance.currentRule.playerNum, DialogLobbyRoomDetail.TYPE.CREATE);
    }

    /// <summary>
    /// Called from the room detail dialog's create button. It stores the chosen characters into
    /// currentRule, then either asks whether to save the rule or proceeds directly.
    /// </summary>
    public void CreateRoom() {

        dialogRoomDetail.CloseDialog();

        // Flattens the character table: each charaId is repeated usePlayer times. For example,
        // chara 3 with usePlayer 2 and chara 7 with usePlayer 1 gives [3, 3, 7], in the order the
        // dictionary enumerates them.
        var ca = new List<int>();
        foreach (var c in TemporaryData.Instance.charaList.Values) {
            for (var i = 0; i < c.usePlayer; i++) {
                ca.Add(c.charaId);
            }
        }
        UserRule.Instance.currentRule.SetRuleChara(ca.ToArray());

        if (TemporaryData.Instance.IsLocalGame()) {
            UserLocalUser.Instance.Save();
        }

        // When currentRule differs from myRule, a three-button dialog opens. A saves currentRule
        // into myRule and proceeds, B proceeds without saving, and closing reopens the room detail
        // dialog.
        if (UserRule.Instance.currentRule.isDifferent(UserRule.Instance.myRule)) {
            dialogSaveMyRule.execAAction = () => {
                UserRule.Instance.myRule.Copy(UserRule.Instance.currentRule);
                __ProgressRoom();
            };
            dialogSaveMyRule.execBAction = () => {
                __ProgressRoom();
            };
            dialogSaveMyRule.closeAction = () => {
                dialogRoomDetail.OpenDialog();
            };
            
            dialogSaveMyRule.OpenDialog();
        } else {
            __ProgressRoom();
        }
    }
    /// <summary>
    /// Saves the status and the rule before moving on. enterRoomId 0 marks this as creating a room;
    /// _ConnectEnterRoom sets the real id when entering one.
    /// </summary>
    private void __ProgressRoom() {

        UserStatus.Instance.Save();
        UserRule.Instance.Save();

        TemporaryData.Instance.enterRoomId = 0;
        _ProgressRoom();
    }

    /// <summary>
    /// The dialog callbacks are reassigned on every call, because this one dialog serves keyword,
    /// list and create flows. Keyword games get a close callback that leaves the Photon room; the
    /// other modes get an edit callback instead.
    /// </summary>
    public void OpenRoomDetail(int roomId, string roomName, List<int> charaList, int[] rules, int currentPlayer, int maxPlayer, DialogLobbyRoomDetail.TYPE dialogType) {

        if (TemporaryData.Instance.IsKeywordGame()) {
            dialogRoomDetail.enterAction = EnterRoom;
            dialogRoomDetail.closeAction = LeaveRoom;
        } else {
            dialogRoomDetail.enterAction = EnterRoom;
            dialogRoomDetail.editAction = EditMyRule;
        }


        dialogRoomDetail.createAction = CreateRoom;
        dialogRoomDetail.openCharaDetailAcion += OpenCharaDetailFromRoomDetail;
        dialogRoomDetail.SetInfo(roomId, roomName, charaList, rules, currentPlayer, maxPlayer, dialogType);
        dialogRoomDetail.OpenDialog();
    }

    /// <summary>
    /// Closes the room detail dialog while the character detail is shown, and reopens it when the
    /// character detail closes.
    /// </summary>
    void OpenCharaDetailFromRoomDetail(int charaId, GameConst.CHARADETAIL_FROM detailFrom) {
        dialogRoomDetail.CloseDialog();
        dialogCharaDetail.SetInfo(charaId, false, null, null);
        dialogCharaDetail.purchaseAction = null;
        dialogCharaDetail.closeAction = () => {
            dialogRoomDetail.OpenDialog();
        };
        dialogCharaDetail.OpenDialog();
    }

    /// <summary>
    /// Shows character detail with no purchase button handler and no close callback.
    /// </summary>
    public void OpenCharaDetailFromRoomCreate(int charaId) {
        dialogCharaDetail.SetInfo(charaId, false, null, null);
        dialogCharaDetail.purchaseAction = null;
        dialogCharaDetail.closeAction = null;
        dialogCharaDetail.OpenDialog();
    }

    /// <summary>
    /// A purchase tap closes the detail and opens the purchase dialog for that character.
    /// </summary>
    public void OpenCharaDetailEnablePurchase(int charaId) {
        dialogCharaDetail.SetInfo(charaId, false, null, null);
        dialogCharaDetail.purchaseAction = (c) => {
            dialogCharaDetail.CloseDialog();
            OpenPurchaseCharaDialog(c);
        };
        dialogCharaDetail.closeAction = null;
        dialogCharaDetail.OpenDialog();
    }

    /// <summary>
    /// The caller supplies both the jump and close callbacks, which replace any handlers left from
    /// earlier calls.
    /// </summary>
    public void OpenCharaDetailEnableJump(int charaId, Action<int> jumpAction, Action closeAction) {
        dialogCharaDetail.SetInfo(charaId, false, null, null);
        dialogCharaDetail.EnableJump();
        dialogCharaDetail.purchaseAction = null;
        dialogCharaDetail.jumpAction = jumpAction;
        dialogCharaDetail.closeAction = closeAction;
        dialogCharaDetail.OpenDialog();
    }

    /// <summary>
    /// Ticket.enableGame gates room creation. When it fails, the life-shortage dialog is wired so
    /// every recovery route re-enters this method with the same arguments, which repeats the ticket
    /// check.
    /// </summary>
    public void CreateOwnerRoom(bool copyRule = true, bool initRule = true) {
        if (!Ticket.Instance.enableGame(TemporaryData.Instance.currentGameMode)) {
            dialogLobbyLifeLack.tapButtonAction = (id) => {
                dialogLobbyLifeLack.CloseDialog();
                // id -1 selects the reward route. Any other id is treated as an article to
                // purchase, and the retry happens only when the purchase reports true.
                if (id == -1) {
                    StartCoroutine(_showReward(() => {
                        CreateOwnerRoom(copyRule, initRule);
                    }));
                } else {
                    StartCoroutine(_Purchase(id, (r) => {
                        if (r) {
                            CreateOwnerRoom(copyRule, initRule);
                        }
                    }, null));
                }
            };
            // Retries after the heal request succeeds. The failure callback does nothing, so a
            // failed heal leaves the dialog closed with no retry.
            dialogLobbyLifeLack.devHealAction = () => {
                dialogLobbyLifeLack.CloseDialog();
                HttpConnecter.ConnectDevHeal((r) => {
                    SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("ライフを全回復させました", () => {
                        CreateOwnerRoom(copyRule, initRule);
                    });
                }, (r, c) => {
                });
            };
            dialogLobbyLifeLack.SetInfo(true);
            dialogLobbyLifeLack.OpenDialog();
            return;
        }

        // copyRule resets currentRule from myRule. initRule pushes the rule into temporary data
        // and resets the rule controller, before the switch to role creation.
        if (copyRule) {
            UserRule.Instance.currentRule.Copy(UserRule.Instance.myRule);
        }
        if (initRule) {
            InitRoomRule();
        }
        ChangeState(STATE.ROLE_CREATE);
    }

    /// <summary>
    /// Setting isEditRuleMode makes _ChangeState skip both the friend-count and the creation-lock
    /// checks on the way to the role and rule screens.
    /// </summary>
    private void EditMyRule() {
        TemporaryData.Instance.isEditRuleMode = true;

        UserRule.Instance.currentRule.Copy(UserRule.Instance.myRule);
        InitRoomRule();

        dialogRoomDetail.CloseDialog();
        ChangeState(STATE.ROLE_CREATE);
    }

    /// <summary>
    /// Copies currentRule into TemporaryData through JrUtility, then resets the rule controller's
    /// values.
    /// </summary>
    private void InitRoomRule() {
        JrUtility.SetTemporaryFromRules(UserRule.Instance.currentRule);
        // 初期値に戻す
        ruleController.ResetValues();
    }

    /// <summary>
    /// Checks connection first, then tickets. Watchers skip the ticket check. The retry routes call
    /// back with the original arguments, so they repeat both checks.
    /// </summary>
    public void EnterRoom(int roomId, string roomName, bool enterAsWatcher) {

        // Entry stops only when Photon reports both not connected and not connectedAndReady. The
        // error dialog then leads back through _LeaveLobby.
        if (!PhotonNetwork.connected && !PhotonNetwork.connectedAndReady) {
            SingletonMonoBehaviour<ErrorDialog>.Instance.ShowDialog(
                "通信が切断されました\nタイトルへ戻ります",
                ErrorDialog.ButtonText.TITLE,
                () => {
                    StartCoroutine(_LeaveLobby());
                }
            );
            return;
        }

        if (!enterAsWatcher && !Ticket.Instance.enableGame(TemporaryData.Instance.currentGameMode)) {
            dialogLobbyLifeLack.tapButtonAction = (id) => {
                dialogLobbyLifeLack.CloseDialog();
                if (id == -1) {
                    StartCoroutine(_showReward(() => {
                        EnterRoom(roomId, roomName, enterAsWatcher);
                    }));
                } else {
                    StartCoroutine(_Purchase(id, (r) => {
                        if (r) {
                            EnterRoom(roomId, roomName, enterAsWatcher);
                        }
                    }, null));
                }
            };
            // Watching bypasses the ticket check: it sets flagEnterAsWatcher and goes straight to
            // _EnterRoom without calling EnterRoom again.
            dialogLobbyLifeLack.watchAction = () => {
                dialogLobbyLifeLack.CloseDialog();
                TemporaryData.Instance.flagEnterAsWatcher = true;
                _EnterRoom(roomId, roomName);
            };
            dialogLobbyLifeLack.devHealAction = () => {
                dialogLobbyLifeLack.CloseDialog();
                HttpConnecter.ConnectDevHeal((r) => {
                    SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("ライフを全回復させました", () => {
                        EnterRoom(roomId, roomName, enterAsWatcher);
                    });
                }, (r, c) => {
                });
            };
            dialogLobbyLifeLack.SetInfo(false);
            dialogLobbyLifeLack.OpenDialog();
            return;
        }

        _EnterRoom(roomId, roomName);
    }

    /// <summary>
    /// Keyword games skip PhotonManager.JoinRoom and go straight to server entry. The other modes
    /// join the Photon room by name first, and a failed join leads to _LeaveLobby.
    /// </summary>
    void _EnterRoom(int roomId, string roomName) {

        if (TemporaryData.Instance.IsKeywordGame()) {
            StartCoroutine(_ConnectEnterRoom(roomId));
        } else {
            SingletonMonoBehaviour<Loading>.Instance.Show(true, true, false);
            PhotonManager.JoinRoom(roomName, (r) => {
                SingletonMonoBehaviour<Loading>.Instance.Show(false, false, false);
                if (r) {
                    StartCoroutine(_ConnectEnterRoom(roomId));
                } else {
                    SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("入室に失敗しました", () => {
                        StartCoroutine(_LeaveLobby());
                    });
                }
            });
        }
    }

    void LeaveRoom() {
        StartCoroutine(_LeaveRoom());
    }

    /// <summary>
    /// Leaves the Photon room, then polls until joining the lobby is allowed, then reconnects.
    /// Loading stays visible through all three steps.
    /// </summary>
    private IEnumerator _LeaveRoom() {
        enumWait = true;
        SingletonMonoBehaviour<Loading>.Instance.Show(true, true, false);
        PhotonManager.LeaveRoom(() => {
            enumWait = false;
        });
        while (enumWait) {
            yield return null;
        }

        while (!PhotonManager.EnableJoinLobby()) {
            yield return null;
        }

        yield return StartCoroutine(ConnectPhoton());

        SingletonMonoBehaviour<Loading>.Instance.Show(false, false, false);

        dialogRoomDetail.CloseDialog();
    }



    /// <summary>
    /// First checks whether the user blocks anyone in the room, then asks the server to register
    /// entry, then acts on the returned code.
    /// </summary>
    private IEnumerator _ConnectEnterRoom(int roomId) {

        // Only shows a dialog here; the coroutine continues into the checks below.
        if (PhotonNetwork.room != null && PhotonNetwork.room.playerCount == 0) {
            SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("この屋敷はすでに閉鎖されています", LeaveRoom);
        }

        var joinUserIds = JrPhotonUtility.GetRoomJoinUserIdSequence();
        if (joinUserIds != null) {

            var existBlockUser = false;
            // The first joined user whose block status is BLOCKING or EACH triggers the
            // confirmation, and the scan stops there.
            foreach (var userId in joinUserIds) {
                var blockStatus = Friend.Instance.GetFriend(userId).blockStatus;
                if (blockStatus == GameConst.BLOCK_STATUS.BLOCKING || blockStatus == GameConst.BLOCK_STATUS.EACH) {
                    existBlockUser = true;
                    break;
                }
            }

            if (existBlockUser) {
                // enumSuccess is preset to true, so only the No button marks the choice as
                // declined.
                enumSuccess = true;
                enumWait = true;
                SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("ブロック中のユーザーがいます\n入室しますか？", ForwardDialog.ButtonText.YES, ForwardDialog.ButtonText.NO, () => {
                    enumWait = false;
                }, () => {
                    enumWait = false;
                    enumSuccess = false;
                });
                while (enumWait) {
                    yield return null;
                }
                if (!enumSuccess) {
                    LeaveRoom();
                    yield break;
                }
            }
        }

        // Both flags are reset here because the block check above may have left them changed.
        enumWait = true;
        enumSuccess = true;
        HttpConnecter.ConnectRoomEnter(roomId, true,
            (r) => {
                enumWait = false;
            },
            (r, c) => {
                enumWait = false;
                enumSuccess = false;
            });
        while (enumWait) yield return null;

        // enumSuccess false means the request itself failed, which leads back to the title.
        // Otherwise return_code picks the outcome: 200 proceeds with this roomId, 311 shows a
        // dialog and then hides loading, and any other code is shown in brackets.
        if (enumSuccess) {
            switch (SingletonMonoBehaviour<HttpConnecter>.Instance.return_code) {
                case 311:
                    SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("屋敷が存在しません", () => {
                        SingletonMonoBehaviour<Loading>.Instance.Show(false,false,true);
                    });
                    break;
                case 200:
                    TemporaryData.Instance.enterRoomId = roomId;
                    _ProgressRoom();
                    break;
                default:
                    SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("屋敷に入室できませんでした\n[" + SingletonMonoBehaviour<HttpConnecter>.Instance.return_code + "]");
                    break;
            }
        } else {
            SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("通信が切断されました\nタイトルへ戻ります", ForwardDialog.ButtonText.TITLE, () => {
                StartCoroutine(_LeaveLobby());
            });
        }
    }

    /// <summary>
    /// Loading is shown first and hidden on every exit. The keyword is saved as last_friend_keyword
    /// before the connection is checked, so it is kept even when the search cannot run.
    /// </summary>
    public void _SearchKeywordRoom(string keyword) {

        SingletonMonoBehaviour<Loading>.Instance.Show(true, true, false);

        if (string.IsNullOrEmpty(keyword)) {
            SingletonMonoBehaviour<Loading>.Instance.Show(false, false, false);
            SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("最低1文字以上の合言葉を\n設定してください");
            return;
        }
        UserStatus.Instance.last_friend_keyword = keyword;
        UserStatus.Instance.Save();

        if (!PhotonNetwork.connected && !PhotonNetwork.connectedAndReady) {
            SingletonMonoBehaviour<Loading>.Instance.Show(false, false, false);
            SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog(
                "通信が切断されました\nタイトルへ戻ります",
                ForwardDialog.ButtonText.TITLE,
                () => {
                    StartCoroutine(_LeaveLobby());
                }
            );
            return;
        }

        // The Photon room name comes from the keyword through JrPhotonUtility, so the same keyword
        // always maps to the same name.
        var roomName = JrPhotonUtility.keywordRoomName(keyword);

        JrPhotonUtility.SearchRoom(roomName, (r) => {

            SingletonMonoBehaviour<Loading>.Instance.Show(false, false, false);

            if (r) {
                // Rooms that list the user's own id as blocked are refused, and LeaveRoom runs
                // after the dialog.
                if (JrPhotonUtility.GetRoomIsBlocked(UserStatus.Instance.id_user)) {
                    SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("他のプレイヤーからブロックされている為\n入室できませんでした", LeaveRoom);
                    return;
                }

                var roomId = JrPhotonUtility.GetRoomId();
                var charaList = new List<int>(JrPhotonUtility.GetRoomRuleCharacter());
                var currentPlayer = JrPhotonUtility.GetRoomJoinPlayer();
                var maxPlayer = JrPhotonUtility.GetRoomRulePlayerNum();
                var dialogType = DialogLobbyRoomDetail.TYPE.WATCH;

                // The dialog type is WATCH unless the room has space or GetRoomResult is true. For
                // example, 7 of 8 players gives ENTER, while 8 of 8 gives WATCH unless the result
                // flag is set.
                if (currentPlayer < maxPlayer || JrPhotonUtility.GetRoomResult()) {
                    dialogType = DialogLobbyRoomDetail.TYPE.ENTER;
                }
                OpenRoomDetail(roomId, roomName, charaList, JrPhotonUtility.GetRoomOtherRules(), currentPlayer, maxPlayer, dialogType);
            } else {
                // No match offers to create a keyword room with the same keyword already filled
                // in.
                dialog_keywordRoomCreate.SetInfo(keyword);
                dialog_keywordRoomCreate.OpenDialog();
            }
        });
    }

    /// <summary>
    /// In network modes it waits for the Photon disconnect callback, but gives up after 20 seconds
    /// of Time.time so a lost callback cannot block the scene change.
    /// </summary>
    public IEnumerator _LeaveLobby() {

        SingletonMonoBehaviour<Loading>.Instance.Show(true, true, false);

        if (TemporaryData.Instance.IsNetworkGame()) {
            var lastTime = Time.time;
            var connectionEnd = false;
            SingletonMonoBehaviour<JrPhotonUtility>.Instance.DisconnectPhoton(() => {
                connectionEnd = true;
            });
            while (!connectionEnd && Time.time - lastTime <= 20) {
                yield return null;
            }
        }

        var backScene = SceneController.SCENE.TITLE;
        // List games return to the scene recorded in fromSceneForLobbyFriend; every other mode
        // returns to the title.
        if (TemporaryData.Instance.IsListGame()) {
            backScene = TemporaryData.Instance.fromSceneForLobbyFriend;
        }

        UserStatus.Instance.Save();
        SingletonMonoBehaviour<Loading>.Instance.Show(false, false, false);
        SceneController.instance.NextScene(backScene);
    }

    public void OpenPurchaseCharaDialog(int purchaseCharaId) {

        // Characters already owned stop here with a dialog. A false result from SetInfo means the
        // purchase dialog is not opened at all.
        if (TemporaryData.Instance.charaList[purchaseCharaId].own) {
            SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("該当役職は\nすでに購入済みです");
            return;
        }

        if(dialogRolePurchase.SetInfo(purchaseCharaId)) {
            // Captures cfg_DevPurchase when the dialog is set up. A purchase with prd false forces
            // it ON, and the success path puts the captured value back.
            var tmp = UserStatus.Instance.cfg_DevPurchase;
            dialogRolePurchase.tapPurchaseRoleAction = (charaId,articleId,prd) => {
                if(! prd) {
                    UserStatus.Instance.cfg_DevPurchase = UserStatus.CONFIG.ON;
                }
                CallPurchaseChara(articleId, (r) => {
                    if(r) {
                        UpdateTemporaryCharaList();
                        roleSetController.CompPurchaseChara();
                        if(! prd) {
                            UserStatus.Instance.cfg_DevPurchase = tmp;
                        }
                    }
                }, () => {
                    // This callback is passed as toRestoreAction, and it reopens the purchase
                    // dialog.
                    dialogRolePurchase.OpenDialog();
                });
            };
            dialogRolePurchase.tapPurchaseSetAction = (articleId,prd) => {
                if(! prd) {
                    UserStatus.Instance.cfg_DevPurchase = UserStatus.CONFIG.ON;
                }
                CallPurchaseChara(articleId, (r) => {
                    if(r) {
                        UpdateTemporaryCharaList();
                        roleSetController.CompPurchaseChara();
                        if(! prd) {
                            UserStatus.Instance.cfg_DevPurchase = tmp;
                        }
                    }
                }, () => {
                    dialogRolePurchase.OpenDialog();
                });
            };
            // Asks for confirmation and only starts RestoreIos on Yes.
            dialogRolePurchase.tapRestoreAction = () => {
                SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("あなたが過去に購入した\n役職を復元します\n購入した時のAppleIDで\nログインする必要があります\n復元してよろしいですか", ForwardDialog.ButtonText.YES, ForwardDialog.ButtonText.NO ,() => {
                    StartCoroutine(RestoreIos());
                }, null);
            };
            dialogRolePurchase.OpenDialog();
        }
        return;
    }

    /// <summary>
    /// Turns ResumeChecker.resumeConnect off while the restore runs and puts the earlier value back
    /// afterwards. It polls IsEndRestore each frame before reading isSuccessRestore.
    /// </summary>
    private IEnumerator RestoreIos() {
        var orgResumeConnect = SingletonMonoBehaviour<ResumeChecker>.Instance.resumeConnect;
        SingletonMonoBehaviour<ResumeChecker>.Instance.resumeConnect = false;

        SingletonMonoBehaviour<Loading>.Instance.Show(true, true, false);
        IAPManager.instance.Restore();
        while (!IAPManager.instance.IsEndRestore()) {
            yield return null;
        }
        SingletonMonoBehaviour<Loading>.Instance.Show(false, false, false);
        SingletonMonoBehaviour<ResumeChecker>.Instance.resumeConnect = orgResumeConnect;

        sb = new StringBuilder();
        sb.Append("復元に");
        if (IAPManager.instance.isSuccessRestore) {
            sb.Append("成功しました");
        } else {
            sb.Append("失敗しました");
        }
        // Refreshes the character list and notifies roleSetController whether or not the restore
        // succeeded.
        SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog(sb.ToString(), () => {
            UpdateTemporaryCharaList();
            roleSetController.CompPurchaseChara();
        });
    }


    /// <summary>
    /// Thin wrapper that starts _Purchase as a coroutine, so callers can pass plain callbacks.
    /// </summary>
    void CallPurchaseChara(int articleId, Action<bool> endAction, Action toRestoreAction) {
        StartCoroutine(_Purchase(articleId, endAction, toRestoreAction));
    }


}
