/*
 * Keeps a scrolling list of Photon lobby rooms. The list is filtered by game mode, build
 * environment, block and NG lists and the selected tab, then ordered so rooms with free seats and
 * closer rule matches come first. The PhotonManager room-list event only raises flags. The
 * ExecUpdate coroutine then either rebuilds the whole list when auto-update is on and both flags
 * allow, or, when auto-update is off, pushes fresh room info into existing rows every 3 s.
 * UpdateRoomList waits up to 5 s for the first room list, rebuilds the view, and only re-allows an
 * automatic rebuild 5 s after it finishes. Taps on rows and buttons are handed to the owning
 * LobbyController.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// ロビーシーンルーム一覧コントローラ.
/// </summary>
public class LobbyRoomListController : BaseMonoBehaviour {

	///////////////////////////////////////////////////////////////
	/// 状態

	/// <summary>
	/// 状態定義.
	/// </summary>
	public enum STATE {
		/// <summary>
		/// ACTIVE shows the root and lets ExecUpdate refresh and scroll the list; SLEEP hides it.
		/// </summary>
		ACTIVE,		// 活動中.
		SLEEP
	}
	/// <summary>
	/// 状態.
	/// </summary>
	private STATE currentState;

	/// <summary>
	/// ソートする条件.
	/// </summary>
	public enum SORT {
		/// <summary>
		/// ALL keeps every status except result and force-close; the other two keep only matching
		/// or only in-game rooms.
		/// </summary>
		ALL,
		MATCHING,
		PLAYNOW
	}

	///////////////////////////////////////////////////////////////
	/// プロパティ

	[SerializeField]
	private LobbyController owner = null;		// 所属コントローラ.

	[SerializeField]
	private Transform root = null;				// 表示非表示管理する親ルート.

	[SerializeField]
	private MyInputDetector tab_room_all;		// 全てタブ.
	[SerializeField]
	private MyInputDetector tab_room_matching;	// 対戦待機中タブ.
	[SerializeField]
	private MyInputDetector tab_room_playnow;	// 対戦中タブ.

	[SerializeField]
	private MyInputDetector btn_room_create;	// 部屋を作るボタン.
	[SerializeField]
	private MyInputDetector btn_list_reflesh;	// 更新ボタン.
	[SerializeField]
	private MyInputDetector btn_room_back;		// 戻るボタン.
	[SerializeField]
	private MyInputDetector btn_room_rule;		// ルームルールボタン.
	[SerializeField]
	private MyInputDetector btn_room_invite;	// 招待ボタン.

	[SerializeField]
	private UILabel text_main;	// メインテキスト.
	[SerializeField]
	private UILabel text_life;	// 残りライフ表示用テキスト.

	[SerializeField]
	private ScrollView roomView;	// ルーム一覧スクロールビュー.

	/// <summary>
	/// Raised by the Photon callback and by ChangeSort, and cleared when AutoUpdateRoomList starts
	/// a rebuild.
	/// </summary>
	private bool photonUpdateList = true;	// フォトンの一覧を更新.
	/// <summary>
	/// Cleared when an automatic rebuild begins and raised again 5 s after UpdateRoomList finishes,
	/// so automatic rebuilds happen at most once per that window.
	/// </summary>
	private bool prepareUpdateList = true;	// ロビーを見ている間に更新.

	private SORT currentSortRoomStatus;       // 現在のソート条件.
    /// <summary>
    /// When true, each rebuild resets the scroll position and sends rooms past the fifth straight
    /// to the pool; nothing shown here sets it false.
    /// </summary>
    private bool initRoomViewPosition = true;	// ロビー情報更新.
	/// <summary>
	/// Keyed by roomId and rebuilt on each list update; AutoUpdateRoomInfos uses it to push new
	/// RoomInfo into rows already on screen.
	/// </summary>
	private Dictionary<int, RoomData> createdRoomDataList = new Dictionary<int, RoomData>();	// 生成済みルームデータリスト.
	/// <summary>
	/// Becomes true on the first Photon room-list callback and never goes back, so only the first
	/// UpdateRoomList has to wait.
	/// </summary>
	private bool firstPhotonUpdateList = false;	// フォトンの一覧を最初に更新.

	private bool enableLoadRoom = true;		// 部屋一覧読み込み.

	[SerializeField]
	private DialogInviteFriend dialog_invite;

	/// <summary>
	/// A value of 0 means the 3 s refresh timer is off; any other value is the Time.time when the
	/// timer was last started.
	/// </summary>
	private float autoUpdateRoomInfoTime;	// ルーム一覧の自動更新時制御.

	/// <summary>
	/// Counts rooms added during one rebuild; any room past POOLCOUNT_ROOMCREATE is marked to go
	/// straight to the pool.
	/// </summary>
	private int roomCreateCount = 0;
	private const int POOLCOUNT_ROOMCREATE = 5;
	private bool enableScroll = true;

    /**
	 * フォトンルーム更新デリゲート登録.
	 */
    void OnEnable() {
        // Subscribing here and unsubscribing in OnDisable means room-list callbacks only reach
        // this object while it is enabled.
        SingletonMonoBehaviour<PhotonManager>.Instance.dPhotonRoomListUpdateAction += this.PhotonUpdateRoom;
	}

    /**
	 * フォトンルーム更新デリゲート削除.
	 */
	void OnDisable() {
		SingletonMonoBehaviour<PhotonManager>.Instance.dPhotonRoomListUpdateAction -= this.PhotonUpdateRoom;
	}

    /**
	 * 初期化.
	 * @param owner 所属オーナー.
	 */
	public void Initialize(LobbyController owner) {

		this.owner = owner;

		// 戻るボタン.
		btn_room_back.EntryTapAction(
			() => {
				SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_CANCEL));
			},
			() => {
                // The owner's leave routine runs as a coroutine owned by this component.
                StartCoroutine(owner._LeaveLobby());
			}
		);

		// ルームルールボタン.
		btn_room_rule.EntryTapAction(
			() => {
				SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION));
			},
			() => {
				this.OnTapMyRule();
			}
		);

		// ルーム作成ボタン.
		btn_room_create.EntryTapAction(
			() => {
				SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION_MAIN));
			},
			() => {
                // A world game creates a room straight away, a list game opens friend selection,
                // and any other mode does nothing.
                if (TemporaryData.Instance.IsWorldGame()) {
                    // 部屋を作成.
                    owner.CreateOwnerRoom(true, true);
                }else if (TemporaryData.Instance.IsListGame()) {
                    // 友達選択へ.
                    owner.ChangeState(LobbyController.STATE.FRIENDLIST);
                }
			}
		);

		// リスト更新ボタン.
		btn_list_reflesh.EntryTapAction(
			() => {
				SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION));
			},
			() => {
				this.ExecUpdateRoomList();
			}
		);
		// The manual refresh button only appears when auto-update is off.
		btn_list_reflesh.gameObject.SetActive(!TemporaryData.Instance.flagLobbyRoomListAutoUpdate);

		// 招待ボタンボタン.
		btn_room_invite.EntryTapAction(
			() => {
				SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION));
			},
			() => {
				this.OnTapInvite();
			}
		);
		// ボタンを非表示.
		btn_room_invite.gameObject.SetActive(TemporaryData.Instance.IsFriendGame());

		// 全てタブボタン.
		tab_room_all.EntryTapAction(
			() => {
				SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION));
			},
			() => {
				this.ChangeSort(SORT.ALL);
			}
		);

		// 対戦待機中タブボタン.
		tab_room_matching.EntryTapAction(
			() => {
				SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION));
			},
			() => {
				this.ChangeSort(SORT.MATCHING);
			}
		);

		// 対戦中タブボタン.
		tab_room_playnow.EntryTapAction(
			() => {
				SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION));
			},
			() => {
				this.ChangeSort(SORT.PLAYNOW);
			}
		);

		// 現在の状態.
		currentState = STATE.SLEEP;

		// 前回のロビーに含まれた状態を反映.
		currentSortRoomStatus = (SORT)UserStatus.Instance.last_lobby_roomlist_tab;

		// ルームビュー初期化.
		roomView.Initialize();

		// Only world and list games set the main text; other modes keep whatever the label already
		// holds.
		if (TemporaryData.Instance.IsWorldGame()) {
			sb = new System.Text.StringBuilder ();
			sb.AppendLine ("全国のプレイヤーとオンラインで対戦します");
			sb.AppendLine ("対戦したい屋敷に「入室」するか");
			sb.Append ("「屋敷を作る」を選択してください");
			text_main.text = sb.ToString ();
		}
		else if (TemporaryData.Instance.IsListGame()) {
			sb = new System.Text.StringBuilder ();
			sb.AppendLine ("友達登録を行ったプレイヤー同士で対戦します");
			sb.AppendLine ("フリーワードでの会話やマイアイコンを");
			sb.Append ("キャラクター画像として使用することができます");
			text_main.text = sb.ToString ();
		}

		// ライフを更新.
		InvokeRepeating ("UpdateLifeInfo", 0, 1);

		// 更新ルーチン開始.
		StartCoroutine(ExecUpdate());
	}

    /**
	 * ループ型更新ルーチン.
	 */
    private IEnumerator ExecUpdate() {
        while (true) {
            if (currentState == STATE.ACTIVE) {
                // With auto-update on, the list is rebuilt whenever both flags allow. With it off,
                // only the visible rows are refreshed.
                if (TemporaryData.Instance.flagLobbyRoomListAutoUpdate) {
                    if (photonUpdateList && prepareUpdateList) {
                        this.AutoUpdateRoomList();
                    }
                } else {

                    // ３秒後.
                    if (Time.time - autoUpdateRoomInfoTime > 3.0f && autoUpdateRoomInfoTime > 0) {
                        autoUpdateRoomInfoTime = 0;
                        this.AutoUpdateRoomInfos();
                    }
                }

                // 無効になっているか判定する。.
                if (enableScroll)
                    roomView.FrameUpdate();
            }

            yield return null;
        }
    }

    /**
	 * Active状態を設定.
	 */
    public void SetActive(STATE nextState) {
        // 表示非表示切り替え.
        root.gameObject.SetActive(nextState == STATE.ACTIVE);

        // 表ビュー有効無効.
        roomView.SetActive(nextState == STATE.ACTIVE);

        // 現在の状態.
        currentState = nextState;

        // 再取得.
        if (nextState == STATE.ACTIVE) {
            // Each activation rebuilds the list, so it is never shown stale.
            ExecUpdateRoomList();
        }
    }

	/**
	 * ソート状態に合わせてタブのアクティブ制御.
	 * @param sortStatus ソートする条件.
	 */
	public void ActiveSortTab(SORT sortStatus) {
		// Exactly one tab ends up selected, the one matching sortStatus.
		tab_room_all.GetComponent<NGUITab>().SetSelected(sortStatus == SORT.ALL);
		tab_room_matching.GetComponent<NGUITab>().SetSelected(sortStatus == SORT.MATCHING);
		tab_room_playnow.GetComponent<NGUITab>().SetSelected(sortStatus == SORT.PLAYNOW);
	}

    /**
	 * ソートを変更.
	 * @param sortStatus ソートする条件.
	 */
    public void ChangeSort(SORT sortStatus) {
        // タブを変更.
        ActiveSortTab(sortStatus);
        // ソートを反映.
        currentSortRoomStatus = sortStatus;

        //今回使用したソートを入力.
        UserStatus.Instance.last_lobby_roomlist_tab = (byte)sortStatus;

        // The rebuild runs at once; the flag also lets the auto-update path rebuild again once it
        // is ready.
        this.photonUpdateList = true;
        this.ExecUpdateRoomList();
    }

	/**
	 * ルームを最新の状態で更新.
	 */
	public void PhotonUpdateRoom() {
		// A Photon callback allows the next automatic rebuild and releases the initial wait in
		// UpdateRoomList.
		this.firstPhotonUpdateList = true;
		this.photonUpdateList = true;
	}

    /// <summary>
    /// 自動でルームリストを展開させる.
    /// </summary>
    private void AutoUpdateRoomList() {

		// Blocks more automatic rebuilds until PrepareListUpdateComp runs, 5 s after this rebuild
		// finishes.
		this.prepareUpdateList = false;
		if (this.photonUpdateList) {
			this.photonUpdateList = false;
			this.ExecUpdateRoomList();
		}
    }

    private void AutoUpdateRoomInfos() {
        // Only rooms that already have a row are updated; new rooms appear only on the next full
        // rebuild.
        foreach (RoomInfo roominfo in PhotonNetwork.GetRoomList()) {
            int roomId = JrPhotonUtility.GetRoomId(roominfo);

            if ( createdRoomDataList.ContainsKey(roomId) ) {
                createdRoomDataList[roomId].updateRoomInfo(roominfo);
            }
        }
        autoUpdateRoomInfoTime = Time.time;
    }

    private void ExecUpdateRoomList() {

		// 後で実施するとルーム名+0だけになるかフラグ管理.
		StartCoroutine("UpdateRoomList");
    }

	/// <summary>
	/// ロビー一覧を更新.
	/// </summary>
	IEnumerator UpdateRoomList() {

		SingletonMonoBehaviour<Loading>.Instance.Show(true, true);

		// とりあえず、部屋の準備をするまで待機.
		enumTime = Time.time;
		// Waits for the first Photon list or 5 s, whichever comes first; after a timeout the list
		// is built from whatever GetRoomList returns.
		while (!firstPhotonUpdateList) {

			// 万が一タイムアウトがあったら、表示だけを適当にして抜ける。.
			if ( Time.time - enumTime > 5.0f )
				break;

			yield return null;
		}

		// ビューの有効状態を解除.
		roomView.enableUpdateView = false;

		// Detaches the existing row objects from their data before the scroll data and positions
		// are reset.
		roomView.ResetScrollObjectInvolveData();

		// スクロールビュー状態初期化.
		roomView.ResetScrollDatas();

		// スクロールビュー初期化.
		if ( initRoomViewPosition)
			roomView.ResetData();
		else
			roomView.ResetDataWithoutPosition();

		// ビューの有効状態を解除したら1フレーム開けないと描画が消えないかも？
		yield return null;

		// 開始時刻.
		enumTime = Time.time;

		// ソートする為の構造体.
		List<RoomInfoForSort> sortedRoomList = new List<RoomInfoForSort>();

		// ルームリストを今の一覧を元にする.
		RoomInfo[] roomList = PhotonNetwork.GetRoomList();
		for (int i = 0; i < roomList.Length; i++) {

			RoomInfo roomInfo = roomList[i];

			// Each room is wrapped so its sort key is computed once, in the RoomInfoForSort
			// constructor.
			sortedRoomList.Add(new RoomInfoForSort(roomInfo));
		}

		// 1フレーム待たないとビューの描画がされないバグあり.
		yield return null;

		// ソートをかける.
		sortedRoomList.Sort();

		// 1フレーム待たないとビューの描画がされないバグあり.
		yield return null;

		// 生成済みルームデータを解除.
		createdRoomDataList.Clear();
		roomCreateCount = 0;

		// 開始時刻.
		enumTime = Time.time;

		// Rooms are filtered in the order they arrive after sorting, so the rooms left keep their
		// sorted order in the view.
		for (int i = 0; i < sortedRoomList.Count; i++) {

			// 1フレーム開ける.
			if (Time.time - enumTime >= 0.5f) {
				enumTime = Time.time;
				yield return null; // 1f
			}

			RoomInfo roomInfo = sortedRoomList[i].roomInfo;

			BuildConst.ENV roomEnv = JrPhotonUtility.GetRoomEnv(roomInfo);

			// ビルド環境の違うものは除外.
			if (roomEnv != BuildConst.APP_ENV) {
				continue;
			}

			// 世界ルームのみ.
			if (TemporaryData.Instance.IsWorldGame() &&
				JrPhotonUtility.GetRoomType(roomInfo) != JrPhotonUtility.ROOM_TYPE.WORLD_ROOM) {
				continue;
			}

			// 友達リスト限定.
			if (TemporaryData.Instance.IsListGame()) {
				// リスト限定ルーム以外は除外.
				if ( JrPhotonUtility.GetRoomType(roomInfo) != JrPhotonUtility.ROOM_TYPE.LIST_ROOM ) {
					continue;
				}

				// 参加可能なリスト限定ルームじゃない場合は除外.
				if ( !JrPhotonUtility.GetRoomIsPermitFriendRoom(roomInfo,UserStatus.Instance.id_user)) {
					continue;
				}
			}

			// 自分が所属しているブロックリストは除外する.
			if ( JrPhotonUtility.GetRoomIsBlocked(roomInfo, UserStatus.Instance.id_user)) {
				continue;
			}

			// 自分と相手側でお互いがNG設定になっているルームは除外する。.
			if ( JrPhotonUtility.GetRoomIsNG(roomInfo, UserStatus.Instance.id_user)) {
				continue;
			}

            // 現在のゲーム状態を取得する
			JrPhotonUtility.GAME_STATUS gameStatus = JrPhotonUtility.GetRoomGameStatus(roomInfo);

			// ソート状態が対戦待機中なら、待機中以外は除外
			if ( this.currentSortRoomStatus == SORT.MATCHING ) {
				if (gameStatus != JrPhotonUtility.GAME_STATUS.MATCHING ) {
					continue;
				}
			}

			// ソート状態が対戦中なら、対戦中以外は除外
			if ( this.currentSortRoomStatus == SORT.PLAYNOW ) {
				if (gameStatus != JrPhotonUtility.GAME_STATUS.INGAME ) {
					continue;
				}
			}

			// 結果表示状態は除外する.
			if (gameStatus == JrPhotonUtility.GAME_STATUS.RESULT) {
				continue;
			}

			// 強制終了状態は除外する.
			if (gameStatus == JrPhotonUtility.GAME_STATUS.FORCE_CLOSE ) {
				continue;
			}

			RoomData roomData = new RoomData(roomInfo);

			// 一覧にルーム情報を表記するかソートにかけるか.
			createdRoomDataList.Add(roomData.roomId, roomData);

			if ( initRoomViewPosition) {
				// 一定数を超えたルームはすぐにプールへ回す.
				if (++roomCreateCount > POOLCOUNT_ROOMCREATE) {
					roomData.SetSoonPool(true);
				}
			}

			// スクロールビューへの追加.
			roomView.CreateDataObject(gameObject, roomData);

		}

		// Hides any pooled objects that were not reused by this rebuild.
		roomView.HideObjectInPool();

		roomView.UpdateScrollbars();

		// Starts the 3 s timer that ExecUpdate uses when auto-update is off.
		autoUpdateRoomInfoTime = Time.time;

		// ビューの有効状態を戻す.
		roomView.enableUpdateView = true;

		SingletonMonoBehaviour<Loading>.Instance.Show(false);

		// 5秒後にロビー準備完了フラグをオン.
		Invoke("PrepareListUpdateComp",5.0f);
	}

	private void PrepareListUpdateComp() {
		this.prepareUpdateList = true;
	}

    /// <summary>
    /// ルーム参加押下した.
    /// </summary>
    /// <param name="roomObject">ルームのオブジェクト</param>
    public void OnTapRoomEnter(RoomObject roomObject) {
        // Passes the row's room data to the owner's room dialog in ENTER mode; OnTapRoomWatch does
        // the same in WATCH mode.
        owner.OpenRoomDetail(
            roomObject.id,
            roomObject.photonRoomName,
            roomObject.charaList,
            roomObject.rules,
            roomObject.joinPlayer,
            roomObject.rulePlayerNum,
            DialogLobbyRoomDetail.TYPE.ENTER);
    }

	/// <summary>
	/// ルーム観戦を押下した.
	/// </summary>
	/// <param name="roomObject">ルームのオブジェクト</param>
	public void OnTapRoomWatch(RoomObject roomObject) {
		owner.OpenRoomDetail(roomObject.id, roomObject.photonRoomName, roomObject.charaList, roomObject.rules, roomObject.joinPlayer, roomObject.rulePlayerNum, DialogLobbyRoomDetail.TYPE.WATCH);
	}

	/// <summary>
	/// MYルール押下した.
	/// </summary>
	public void OnTapMyRule() {
		int[] rules = JrUtility.createRoomRulesList(UserRule.Instance.myRule);
		// Shows the player's own rule in EDIT mode, with room id 0, an empty room name and zero
		// joined players.
		owner.OpenRoomDetail(0, string.Empty, new List<int>(UserRule.Instance.myRule.ruleChara), rules, 0, UserRule.Instance.myRule.playerNum, DialogLobbyRoomDetail.TYPE.EDIT);
	}

	/// <summary>
	/// 招待ダイアログを開く.
	/// </summary>
	public void OnTapInvite() {
		dialog_invite.SetMode(DialogInviteFriend.MODE.INVITE_ROOM);
		dialog_invite.OpenDialog();
	}

	public void UpdateLifeInfo() {
		// Shows tickets as current over maximum, for example "3/5".
		text_life.text = Ticket.Instance.GetCurrentTicket()+ "/" + Ticket.Instance.maxTicket;
	}

	/// <summary>
	/// ルール一致率を取得.
	/// </summary>
	private int matchingRateFromRoomInfo(RoomInfo roomInfo) {
		// Computes the same rate that RoomInfoForSort uses when it builds its sort key.
		return JrUtility.GetMatchingRate(
			UserRule.Instance.myRule,
			JrPhotonUtility.GetRoomRuleCharacter(roomInfo),
			JrPhotonUtility.GetRoomRulePlayerNum(roomInfo),
			JrPhotonUtility.GetRoomOtherRules(roomInfo));
	}

	/**
	 * ソートリストの作成に使用する構造体.
	 */
	public class RoomInfoForSort : IComparable {
		public RoomInfo roomInfo;
		public int sortValue;

		/// <summary>
		/// コンストラクタ.
		/// </summary>		
		public RoomInfoForSort(RoomInfo roomInfo) {
			this.roomInfo = roomInfo;

			// 満員かどうか.
			int emptyPlayer = JrPhotonUtility.GetRoomMaxPlayer(roomInfo) - JrPhotonUtility.GetRoomJoinPlayer(roomInfo);

			// ルールとキャラ一致.
			int matchRate = JrUtility.GetMatchingRate(
				UserRule.Instance.myRule,
				JrPhotonUtility.GetRoomRuleCharacter(roomInfo),
				JrPhotonUtility.GetRoomRulePlayerNum(roomInfo),
				JrPhotonUtility.GetRoomOtherRules(roomInfo));

			// Example: 2 free seats and a match rate of 80 give 100000 + 8000 + 2 = 108002, while
			// a full room with the same rate gives 8000. Rooms with a free seat stay ahead as long
			// as matchRate*100 plus the free seats stays below 100000.
			this.sortValue = (emptyPlayer > 0) ? 1 : 0;
			this.sortValue *= 100000;
			this.sortValue += (matchRate * 100);
			this.sortValue += emptyPlayer;
		}

		/// <summary>
		/// 比較関数.
		/// </summary>		
		public int CompareTo(object obj) {
			// Subtracting this key from the other one sorts the highest sortValue first.
			return (((RoomInfoForSort)obj).sortValue - this.sortValue);
		}
	}
}
