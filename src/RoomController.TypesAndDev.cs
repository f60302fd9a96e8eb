/*
 * Declares the nested state enums and small record classes that RoomController uses for game
 * progression, queued events, join, cancel and extension requests, delayed GM messages and
 * next-turn commands, along with development-only helpers. CommandNextTurn orders itself by turn
 * day and then by state value, so sorted commands follow progression order; its Enable and
 * Deletable checks compare a command against the controller's current turn and state. The Photon
 * room callbacks only set a flag or refresh counts. The dev methods add dummy players through the
 * join RPC and send canned comments for them. They also record and upload comment-scroll logs, and
 * play win, death and revive scenes in coroutines that hide the comment view first and show it
 * again at the end.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public partial class RoomController : SceneBehaviour
{
    /// <summary>
    /// The integer value of each member is meaningful: CommandNextTurn compares states numerically,
    /// so within one turn day a member declared later counts as later progress.
    /// </summary>
    public enum STATE_GAME {
		NONE = 0,			// 未設定
		/// <summary>
		/// Only PREPARE is pinned; the rest count up from it, giving DAY = 5, EVENING = 6, NIGHT =
		/// 10, WAIT_DAY = 14, END = 17 and LOG = 18.
		/// </summary>
		PREPARE = 1,		// 準備画面
		MATCHING,			// マッチ中
		CHECKROLE,			// 役職確認
		PROLOG,				// プロローグ
		DAY,				// 昼開始
		EVENING,			// 夕方開始
		EXECUTE,			// 投票結果
		EVENING_OTHER,		// 結果・夕方
		EVENING_OTHER_VIEW,	// 結果・夕方表示
		NIGHT,				// 夜開始
		TALENT,				// 夜能力結果
		NIGHT_OTHER,		// 結果・夜
		NIGHT_OTHER_VIEW,	// 結果・夜表示
		WAIT_DAY,			// 次の日まで待つ
		LOCAL_SELECT,		// 夜能力(選択)の処理で止まっている(ローカル)
		LOCAL_NAVI,			// 他村人のターンへとナビゲーション中(ローカル)
		END,				// 終了
		LOG,				// ログ表示中
		/// <summary>
		/// These aliases share the value of the member they name, so comparisons treat them as that
		/// member, and one switch cannot label both an alias and its target.
		/// </summary>
		VOTEEND = EXECUTE,				// 投票結果受信後の次ステート
		TALENTEND = TALENT,				// 夜能力結果受信後の次ステート
		EVENINGEND = EVENING_OTHER,		// 結果・夕方の終了
		NIGHTEND = NIGHT_OTHER,			// 結果・夜の終了
		SAUNA = EVENING_OTHER_VIEW,		// 結果・夕方の終了後の次ステート
		MORNING = NIGHT_OTHER_VIEW,		// 結果・夜の終了後の次ステート
	};
	private enum LOCAL_SELECT_MODE {
		NONE = 0,
		HOPE_CHARA, // PC参加時の希望キャラ設定
		CHECK_CHARA,	// キャラクタ選択中
		VOTE,		// 投票中
		TALENT,		// 能力発動中
		CHECK_ONCE_EVENING,	// (コメント占い)占い師がコメントであてるキャラクタを選ぶ夕方のターン(ゲームは続行する)
		CHECK_ONCE_EVENING_FORGAMEEND,	// (コメント占い)占い師がコメントであてるキャラクタを選ぶ夕方のターン(ゲーム終了確定)
		CHECK_ONCE_NIGHT,	// (コメント占い)占い師がコメントであてるキャラクタを選ぶ夜のターン(ゲームは続行する)
		CHECK_ONCE_NIGHT_FORGAMEEND,	// (コメント占い)占い師がコメントであてるキャラクタを選ぶ夜のターン(ゲーム終了確定)
        CURSE_EVENING,  // 噛まれ後の他プレイヤー選択(夕方)
        CURSE_NIGHT,    // 噛まれ後の他プレイヤー選択(夜)
    };
    private enum CHECKEVENT_TIMING {
        ADD = 0,
        RECEIVE = 1,
    }
    // イベント格納クラス
    private class CheckEvent {
        public CheckEvent(int eventId, int turnDay, int eventKeyUserId, int eventParam1, int eventParam2, string eventString, string eventString2) {
            this.eventId = eventId;
            this.eventTurnDay = turnDay;
            this.eventKeyUserId = eventKeyUserId;
            this.eventParam1 = eventParam1;
            this.eventParam2 = eventParam2;
            this.eventString = eventString;
            this.eventString2 = eventString2;
        }

        /// <summary>
        /// Overwrites any earlier value; it is not appended.
        /// </summary>
        public void addDevDateParam(string devDateParam) { this.devDateParam = devDateParam; }

        public bool IsEqual(int eventId, int checkTurnDay) {
            return (this.eventId == eventId && this.eventTurnDay == checkTurnDay);
        }

        public bool IsEqual(int eventId, int checkTurnDay, int eventKeyUserId) {
            return (this.eventId == eventId && this.eventTurnDay == checkTurnDay && this.eventKeyUserId == eventKeyUserId);
        }

        /// <summary>
        /// True only when all three keys match and received has been set to true by the caller.
        /// </summary>
        public bool IsReceived(int eventId, int checkTurnDay, int eventKeyUserId) {
            return (IsEqual(eventId, checkTurnDay, eventKeyUserId) && this.received);
        }
  
        public int eventId;
        public int eventTurnDay;
        public int eventKeyUserId;
        public int eventParam1;
        public int eventParam2;
        public string eventString = string.Empty;
        public string eventString2 = string.Empty;
        public bool added;
        public bool received;
        // デバッグ用
        public string devDateParam = string.Empty;
    };
    // 参加情報の格納クラス
    private class JoinRequest {
        /// <summary>
        /// hopeSubCharaId comes last, after isDevPlayer, not next to hopeCharaId, so positional
        /// callers must keep that order.
        /// </summary>
        public JoinRequest(int userId, string userName, int playerId, int hopeCharaId, int goodCount, string encodeRecordData, bool isDevPlayer, int hopeSubCharaId) {
            this.userId = userId;
            this.userName = userName;
            this.playerId = playerId;
            this.hopeCharaId = hopeCharaId;
            this.goodCount = goodCount;
            this.encodeRecordData = encodeRecordData;
            this.isDevPlayer = isDevPlayer;
            this.hopeSubCharaId = hopeSubCharaId;
        }

        public int userId;
        public string userName;
        public int playerId;
        public int hopeCharaId;
        public int goodCount;
        public string encodeRecordData;
        public bool isDevPlayer;
        public int hopeSubCharaId;
    };
    // キャンセル情報の格納クラス
    private class JoinCancelRequest {
        public JoinCancelRequest(int userId) {
            this.userId = userId;
        }

        public int userId;
    };
    // 延長情報の格納クラス
    private class ExtentRequest {
        public ExtentRequest(int userId, int turnDay, bool isCancel) {
            this.userId = userId;
            this.turnDay = turnDay;
            this.isCancel = isCancel;
        }

        public int userId;
        public int turnDay;
        public bool isCancel;
    };
    // 始めのタイミングと送るタイミングがずれるものに使用
    private class ReserveGmComment {
        /// <summary>
        /// The single-user form wraps the id in a one-element array so readers always handle
        /// targetUserIds as an array; messageForResult stays null until AddMessageForResult is
        /// called.
        /// </summary>
        public ReserveGmComment(GameConst.TALENT_MASTER targetTalentId, int targetUserId, int photonTarget, string message, int exParam, int delay, GameConst.PRIOIRY_GMMSG priority) {
            this.targetTalentId = targetTalentId;
            this.targetUserIds = new int[] { targetUserId };
            this.photonTarget = photonTarget;
            this.message = message;
            this.exParam = exParam;
            this.delay = delay;
            this.priority = (int)priority;
        }

        public ReserveGmComment(GameConst.TALENT_MASTER targetTalentId, int[] targetUserIds, int photonTarget, string message, int exParam, int delay, GameConst.PRIOIRY_GMMSG priority) {
            this.targetTalentId = targetTalentId;
            // Stores the caller's array itself, so later changes to that array by the caller show
            // through targetUserIds.
            this.targetUserIds = targetUserIds;
            this.photonTarget = photonTarget;
            this.message = message;
            this.exParam = exParam;
            this.delay = delay;
            this.priority = (int)priority;
        }

        public GameConst.TALENT_MASTER targetTalentId { get; private set; }
        public int[] targetUserIds { get; private set; }
        public int photonTarget { get; private set; }
        public string message { get; private set; }
        public string messageForResult { get; private set; }
        public int priority { get; private set; }
        public int exParam { get; private set; }
        public int delay { get; private set; }

        public void AddMessageForResult(string messageForResult) {
            this.messageForResult = messageForResult;
        }
    };
	// 次のステート進行命令の格納クラス
	private class CommandNextTurn : System.IComparable {
		public CommandNextTurn(int nextTurnDay, STATE_GAME nextState, string nextTurnDate, int senderUserId) {
			this.nextTurnDay = nextTurnDay;
			this.nextState = nextState;
			this.nextTurnDate = nextTurnDate;
            this.senderUserId = senderUserId;
        }

		public STATE_GAME nextState { get; private set; }
		public int nextTurnDay { get; private set; }
		public string nextTurnDate { get; private set; }
		public bool isExecuted { get; private set; }
		public string log { get; private set; }
        public int senderUserId { get; private set; }

        public int CompareTo(object obj) {
			CommandNextTurn other = (CommandNextTurn)obj;
			// A WAIT_DAY command is counted on the day before its nextTurnDay. Example: (day 3,
			// WAIT_DAY) against (day 2, NIGHT) gives effective days 2 and 2, then 14 - 10 = 4, so
			// the wait sorts after the night; (day 3, DAY) has effective day 3 and sorts after
			// both.
			int turnDay = nextState == STATE_GAME.WAIT_DAY ? nextTurnDay - 1 : nextTurnDay;
			int otherTurnDay = other.nextState == STATE_GAME.WAIT_DAY ? other.nextTurnDay - 1 : other.nextTurnDay;
			if ( turnDay == otherTurnDay ) {
				return (int)nextState - (int)other.nextState;
			}
			return turnDay - otherTurnDay;
		}

		public bool IsEqual(CommandNextTurn command) {
			// Only day and state are compared; sender, date, executed flag and log are ignored, so
			// the same step sent by two users counts as equal.
			return ( command.nextTurnDay == nextTurnDay && command.nextState == nextState );
		}

		public void SetExecuted(bool isExecuted) {
			this.isExecuted = isExecuted;
		}

		public bool Enable(int currentTurnDay, STATE_GAME currentStateGame) {
			// True only for a command still ahead of current progress; on the same day the state
			// must be strictly later, so a command for the current state is not enabled. Example
			// at day 2 EVENING (6): (2, NIGHT) is true, (2, DAY) is false, (3, PREPARE) is true
			// and (1, END) is false. Unlike CompareTo, WAIT_DAY gets no day shift here.
			if ( currentTurnDay == nextTurnDay ) {
				return (int)currentStateGame < (int)nextState;
			}
			return ( currentTurnDay < nextTurnDay );
		}

		public void SetLog(int currentTurnDay, STATE_GAME currentStateGame) {
			bool v = Enable( currentTurnDay, currentStateGame );
			// Yields text such as "True 2<3, EVENING<DAY", with the bool in its default
			// "True"/"False" form.
			log = v + " " + currentTurnDay + "<" + nextTurnDay + ", " + currentStateGame + "<" + nextState;
		}

		// 現在のターンより前のターンなら削除対象
		public bool Deletable(int currentTurnDay) {
			// Commands for the current day are kept even when Enable is false; only strictly
			// earlier days are removable.
			return (nextTurnDay < currentTurnDay);
		}
	};

	//
	// 開発用コメント記録
	//
	private class DevCommentData {
		public int cntId;
		public int rowId;
		/// <summary>
		/// Starts at 0 and is only changed later through UpdateDevCommentData.
		/// </summary>
		public int checkedRowId;
		public int status;
		public string comment;

		public DevCommentData(int cntId, int rowId, int status, string comment) {
			this.cntId = cntId;
			this.rowId = rowId;
			this.status = status;
			this.comment = comment;
		}

		public string getComment() {
			// Returns at most the first 10 characters; comment must not be null, since Length is
			// read directly.
			if ( comment.Length < 10 ) {
				return comment;
			}
			return comment.Substring( 0, 10 );
		}

		public string toString() {
			StringBuilder sb = new StringBuilder();
			// Example: rowId 5, checkedRowId 12, status 3 and comment "hello" give "005(012) s=03
			// hello" plus a newline; "d3" and "d2" pad with zeros but never cut longer numbers.
			sb.Append( rowId.ToString( "d3" ) );
			sb.Append( "(" );
			sb.Append( checkedRowId.ToString( "d3" ) );
			sb.Append( ") s=" );
			sb.Append( status.ToString( "d2" ) );
			sb.Append( " " );
			sb.AppendLine( getComment() );
			return sb.ToString();
		}
	}

	//
	// 開発用コメントログ記録
	//
	public class DevCommentAutoScrollData {
		private string comment = string.Empty;
		private bool forceScroll;
		private int dataCount;
		private int lastObjectIndex;
		private int bottomId;
		private int lastDataId;
		private bool toHead;
		private float nextPosition;
		private float heightPanelClip;

		public DevCommentAutoScrollData(string comment, bool forceScroll, int dataCount, int lastObjectIndex, int bottomId, int lastDataId, bool toHead, float nextPosition, float heightPanelClip) {
			this.comment = comment;
			this.forceScroll = forceScroll;
			this.dataCount = dataCount;
			this.lastObjectIndex = lastObjectIndex;
			this.bottomId = bottomId;
			this.lastDataId = lastDataId;
			this.toHead = toHead;
			this.nextPosition = nextPosition;
			this.heightPanelClip = heightPanelClip;
		}

		public string getComment() {
			// Newlines become spaces before the 10-character cut, so each entry in the joined log
			// stays on one line.
			string c = comment.Replace( "\n", " " );
			if ( c.Length < 10 ) {
				return c;
			}
			return c.Substring( 0, 10 );
		}

		public string toString() {
			// Writes the fields as comma-separated values in declaration order, then a space, the
			// shortened comment and a newline.
			StringBuilder sb = new StringBuilder();
			sb.Append( forceScroll );
			sb.Append( "," );
			sb.Append( dataCount );
			sb.Append( "," );
			sb.Append( lastObjectIndex );
			sb.Append( "," );
			sb.Append( bottomId );
			sb.Append( "," );
			sb.Append( lastDataId );
			sb.Append( "," );
			sb.Append( toHead );
			sb.Append( "," );
			sb.Append( nextPosition );
			sb.Append( "," );
			sb.Append( heightPanelClip );
			sb.Append( " " );
			sb.AppendLine( getComment() );
			return sb.ToString();
		}
	}

	// 投票での入村進行時のID
	enum JOINERROR {
		SAMEPLAYER = 0,	// 使用済みPlayer
		OVERPLAYER,
  	};

	// ローカルProfileの位置状態
	private enum LOCAL_PLAYERS_POS {
		OUTSCREEN = 0,
		SELECT,
		STAGE,
	}

	//--------------------------------------------------------
	// 強制退室時のブロックダイアログ処理
	//--------------------------------------------------------
	private void openBlockDialogFromForceClose( int closeUserId, string userName, string friendCode) {
		// The room-closed dialog is hidden while the block dialog is open, and every exit path
		// reopens it: close, failure, or the confirmation dialog after a successful block.
		dialog_roomClosed.CloseDialog();
		// These are plain assignments, so each call replaces the handlers set by the previous
		// call.
		dialog_block.closeAction = () => {
			dialog_roomClosed.OpenDialog();
		};
		dialog_block.blockAction = (int userId, GameConst.BLOCK_REASON reasonId) => {
			HttpConnecter.ConnectFriendBlock( 
				userId, 
				(int)reasonId, 
				(int r) => { 
					dialog_block.CloseDialog();
					SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("ブロックしました", () => { dialog_roomClosed.OpenDialog(); } );
				}, 
				(int r, string c) => { 
					dialog_block.CloseDialog();
					dialog_roomClosed.OpenDialog();
				}
			);
		};
		dialog_block.SetInfo( closeUserId, userName, friendCode, Friend.Instance.GetFriendStatus( closeUserId ) );
		dialog_block.OpenDialog();
	}

	private void UpdateRoomInfo(Room room) {
	}

	//--------------------------------------------------------
	// 代理オーナーコールバック
	//--------------------------------------------------------
	private void PhotonOnwerChenged(int photonPlayerId) {
		// Only raises the flag; photonPlayerId is not used.
		flagChangePhotonOwner = true;
	}

	//--------------------------------------------------------
	// プレイヤー入室コールバック
	//--------------------------------------------------------
	private void PlayerEnterRoom(int photonPlayerId) {
		// The player count is refreshed only after the game has ended, while the watcher count is
		// refreshed on every entry.
		if ( currentStateGame == STATE_GAME.END ) {
			UpdatePlayerCount();
		}
		UpdateWatcherCount();
	}

	//--------------------------------------------------------
	// プレイヤー退室コールバック
	//--------------------------------------------------------
	private void PlayerLeaveRoom(int photonPlayerId) {
		// Same rule as the entry callback: the player count only at END, the watcher count always.
		if ( currentStateGame == STATE_GAME.END ) {
			UpdatePlayerCount();
		}
		UpdateWatcherCount();
	}

	//--------------------------------------------------------
	// 拡張タレント結果格納用コレクション作成
	//--------------------------------------------------------
	private void ParseExTalentData(List<int> exTalnetDatas) {
		// The flat list holds records of varying length; each ExTalentData constructor reads from
		// index i and advances it through ref. The loop therefore has no increment of its own, and
		// each construction must move i forward. An empty list leaves exTalentResults empty.
		exTalentResults.Clear();
		if ( exTalnetDatas.Count > 0 ) {
			for ( int i = 0; i < exTalnetDatas.Count; ) {
				exTalentResults.Add( new ExTalentData( exTalnetDatas, ref i ) );
			}
		}
	}

	//--------------------------------------------------------
	// 開発用のダミー用のプレイヤーの作成
	//--------------------------------------------------------
	private void DevJoinRoomCom() {
		// Fills the room up to the rule size, for example 9 - 5 = 4 dummies; zero or a negative
		// result creates none.
		int dummyNum = rulePlayerNum - currentJoinNum;
		// Collects every Photon player id already in use so that no two dummies get the same one.
		List<int> allPhtonPlayers = new List<int>();
		foreach ( RoomMemberObject member in joinMember.Values ) {
			allPhtonPlayers.Add( member.playerId );
		}
		for ( int i = 0; i < dummyNum; i++ ) {
			int userId = ownUserId;
			// Starts from the own user id and draws random ids between 50000 and 100000 until one
			// is not already in joinMember.
			for ( ; joinMember.ContainsKey( userId ); userId = Utility.getRandom( 50000, 100000 ) ) ;
			string userName = "dev" + userId;
			int photonPlayerId = 0;
			// Asks searchEnablePlayer for the next candidate after the previous one until an id
			// not yet taken comes back, and reserves it at once.
			for (; ;) {
				photonPlayerId = searchEnablePlayer( photonPlayerId, 1 );
				if ( !allPhtonPlayers.Contains( photonPlayerId ) ) {
					allPhtonPlayers.Add( photonPlayerId );
					break;
				}
			}
			// Remembered so that DevCommnetCom can post comments on behalf of these dummies.
			devComUserIds.Add( userId );
			JrPhotonHandler.Instance.CallRPCJoinRoom( userId, userName, photonPlayerId, 0, 0, 0, string.Empty, true );
		}
	}

	//
	// 開発用のダミープレイヤーのコメント送信
	//
	private void DevCommnetCom() {
		// Only the Photon owner sends comments for the dummies.
		if ( photonOwner ) {
			foreach ( int userId in devComUserIds ) {
				// 死んでいない場合のみ
				if ( joinMember[userId].deadType == (int)GameConst.DEADTYPE.ALIVE ) {
					// A dummy's first comment seeds its row counter at 1. The row id sent is the
					// stored value plus one, and this method does not change the stored value.
					if ( !commentRowIdList.ContainsKey( userId ) ) {
						commentRowIdList.Add( userId, 1 );
					}
					JrPhotonHandler.Instance.CallRPCSendComment( userId, joinMember[userId].playerId, joinMember[userId].playerName, this.currentTurnDay, (int)this.currentStateGame,
						(int)GameConst.CM_TYPE.NORMAL, 1, 1, 0, null, true, 0, "僕は人狼じゃない！", TemporaryData.Instance.serverDateTimeString, 0, commentRowIdList[userId] + 1, 0 );
				}
			}
		}
	}

	//
	// コメント記録更新
	//
	private void UpdateDevCommentData(int userId, int cntId, int updateStatus, int checkedRowId = -1) {
		// Only user id -2 updates system comment records; other ids and unknown cntId values are
		// ignored. The default checkedRowId of -1 leaves the stored checked row unchanged.
		if ( userId == -2 && devSystemCommentDatas.ContainsKey( cntId ) ) {
			devSystemCommentDatas[cntId].status = updateStatus;
			if ( checkedRowId >= 0 ) {
				devSystemCommentDatas[cntId].checkedRowId = checkedRowId;
			}
		}
	}

	//
	// コメント表示位置の計算記録
	//
	private void LogDevCommentAutoScroll(DevCommentAutoScrollData logData) {
		// Entries build up until SendLogDevComment joins them; that method does not clear the
		// list.
		logDevCommentAutoScroll.Add( logData );
	}

	//
	// 全ログの送信
	//
	private void SendLogDevComment() {
		// Reuses the shared sb field; the success callback replaces it again to build the notice
		// text.
		sb = new StringBuilder();
		foreach ( DevCommentAutoScrollData d in logDevCommentAutoScroll ) {
			sb.Append( d.toString() );
		}
		// Log type 1 carries the scroll logs. On success, a mail link is opened holding the
		// URL-escaped user id, name and server time; on failure, a dialog is shown.
		HttpConnecter.ConnectDevLog( 1, sb.ToString(),
			(int r) => {
				sb = new StringBuilder();
				sb.Append( UserStatus.Instance.id_user );
				sb.Append( " - " );
				sb.Append( UserStatus.Instance.name_user );
				sb.Append( "が " );
				sb.Append( TemporaryData.Instance.serverDateTimeString );
				sb.Append( " にログを送りました" );
				string body = "mailto:devlog@mail.example?subject=check&body=" + System.Uri.EscapeDataString( sb.ToString() );
				Application.OpenURL( body );
			},
			(int r, string c) => {
				SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("送信に失敗しました");
			}
		);
	}

	// デバッグログ送信
	private void DevSendTemporaryLog() {
		// Log type 2 carries the join-count entries kept in TemporaryData.
		HttpConnecter.ConnectDevLog( 2, TemporaryData.Instance.GetDevLogs( TemporaryData.DevLogType.JOINCOUNT ),
			(int r) => {
				SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("完了！");
			},
			(int r, string c) => {
				SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("失敗！");
			}
		);
	}

	// NGID情報設定
	private void DevSetNgUser() {
		// Adds the local user to the room's NG user list.
		JrPhotonUtility.AddUserToRoomNGUserList( this.ownUserId );
	}

	//
	// 勝利時テストのハンドラ
	//
	private void DevCheckResult() {
		dev_dialogForceResult.execAction = () => {
			StartCoroutine( _CheckWin() );
		};
		dev_dialogForceResult.OpenDialog();
	}

	//
	// 勝利時テスト
	//
	private IEnumerator _CheckWin() {
		// Hides the comment view, then shows the evening background when the dialog chose evening
		// and midnight for any other choice.
		yield return StartCoroutine( CommentViewFrameOut( 0.55f ) );
		if ( dev_dialogForceResult.setTime == RoomBg.STATE_BG.EVENING ) {
			yield return StartCoroutine( ChangeBgDate( RoomBg.STATE_BG.EVENING, 1f ) );
		}
		else {
			yield return StartCoroutine( ChangeBgDate( RoomBg.STATE_BG.MIDNIGHT, 1f ) );
		}
		// パラメータ設定
		if ( dev_dialogForceResult.setWinVil == 0 ) {
			winGroupIds.Add( (int)GameConst.ROLE_GROUP.MURABITO );
		}
		if ( dev_dialogForceResult.setWinVil == 1 ) {
			winGroupIds.Add( (int)GameConst.ROLE_GROUP.SYOUNYUSHA );
		}
		if ( dev_dialogForceResult.setWinVil == 2 ) {
			winGroupIds.Add( (int)GameConst.ROLE_GROUP.JUZINRO );
		}
		if ( dev_dialogForceResult.setWinYouko ) {
			winGroupIds.Add( (int)GameConst.ROLE_GROUP.MUSUME );
		}
		if ( dev_dialogForceResult.setWinKoibito ) {
			winGroupIds.Add( (int)GameConst.ROLE_GROUP.KOIBITO );
		}
		if ( dev_dialogForceResult.setWinZombie ) {
			winGroupIds.Add( (int)GameConst.ROLE_GROUP.ZYUSNSYA );
		}
		// Extra winners are added only when their id is positive; zero means unset.
		if ( dev_dialogForceResult.setAddWin1 > 0 ) {
			addWinUserIds.Add( dev_dialogForceResult.setAddWin1 );
		}
		if ( dev_dialogForceResult.setAddWin2 > 0 ) {
			addWinUserIds.Add( dev_dialogForceResult.setAddWin2 );
		}

		SoundManager.StopBGM( true );
		yield return StartCoroutine( _Win( true, dev_dialogForceResult.waitTime ) );
		yield return StartCoroutine( ChangeBgDate( RoomBg.STATE_BG.DAY, 1f ) );
		yield return StartCoroutine( CommentViewFrameIn( 0.55f ) );
		SingletonMonoBehaviour<JrSoundManager>.Instance.PlayBgm("bgm_room_matching", "se_wind02");
		// Cleared after the scene so the test does not leave win data behind.
		winGroupIds.Clear();
		addWinUserIds.Clear();
	}

	//
	// 死亡時テストのハンドラ
	//
	private void DevCheckStage() {
		dev_dialogForceStage.execAction = () => {
			// Each button starts the same death scene with a different death type.
			StartCoroutine( _DevDead( GameConst.DEADTYPE.VOTE ) );
		};
		dev_dialogForceStage.raidAction = () => {
			StartCoroutine( _DevDead( GameConst.DEADTYPE.WOLF ) );
		};
		dev_dialogForceStage.sibouAction = () => {
			StartCoroutine( _DevDead( GameConst.DEADTYPE.DAYDEAD ) );
		};
		dev_dialogForceStage.totuAction = () => {
			StartCoroutine( _DevDead( GameConst.DEADTYPE.TOTU ) );
		};
		// 復活テスト
		dev_dialogForceStage.reviveExecuteAction = () => {
			StartCoroutine( _DevRevive( GameConst.DEADTYPE.VOTE ) );
		};
		dev_dialogForceStage.reviveRaidAction = () => {
			StartCoroutine( _DevRevive( GameConst.DEADTYPE.WOLF ) );
		};
		dev_dialogForceStage.reviveRaidAction = () => {
			StartCoroutine( _DevRevive( GameConst.DEADTYPE.WOLF ) );
		};
		// サンタ勝利
		dev_dialogForceStage.santaWinAction = () => {
			StartCoroutine( _DevSantaWin() );
		};
		dev_dialogForceStage.OpenDialog();
	}

	//
	// 死亡時テスト
	//
	private IEnumerator _DevDead(GameConst.DEADTYPE reason) {
		yield return StartCoroutine( CommentViewFrameOut( 1f ) );
		// Plays the death scene for the local user and then resets that member to ALIVE, so the
		// test does not leave the player dead.
		yield return StartCoroutine( _ShowDead( (int)reason, ownUserId ) );
		yield return new WaitForSeconds( 1f );
		joinMember[ownUserId].SetDead( (int)GameConst.DEADTYPE.ALIVE );
		yield return StartCoroutine( CommentViewFrameIn( 1f ) );
	}

	//
	// 復活時テスト
	//
	private IEnumerator _DevRevive(GameConst.DEADTYPE reason) {
		yield return StartCoroutine( CommentViewFrameOut( 1f ) );
		// The member is first marked dead with the chosen reason, so that Revival and the stage
		// revive animation start from a dead state; it is set to ALIVE again at the end.
		joinMember[ownUserId].SetDead( (int)reason, 0, true );
		joinMember[ownUserId].Revival( false );
		yield return new WaitForSeconds( 1f );
		yield return StartCoroutine( FocusMemberObject( ownUserId ) );
		yield return StartCoroutine( stagePlayer.Revive( joinMember[ownUserId] ) );
		joinMember[ownUserId].SetDead( (int)GameConst.DEADTYPE.ALIVE );
		yield return StartCoroutine( CommentViewFrameIn( 1f ) );
	}

	//
	// サンタ勝利
	//
	private IEnumerator _DevSantaWin() {
		yield return StartCoroutine( CommentViewFrameOut( 1f ) );
		// Plays the Santa win scene for the local user, then resets that member to ALIVE.
		yield return StartCoroutine( _ShowWinSanta( ownUserId ) );
		joinMember[ownUserId].SetDead( (int)GameConst.DEADTYPE.ALIVE );
		yield return StartCoroutine( CommentViewFrameIn( 1f ) );
	}

	//
	// ステートログを記録
	//
	private void AddDevStateLogs(string log) {
		// Entries build up for the whole session; nothing here trims or clears them.
		devStateLogs.Add( log );
	}
}
