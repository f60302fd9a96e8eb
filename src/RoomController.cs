/*
 * Holds the state of the room scene controller and the read-only properties that derive rules and
 * the game phase from it. Each rule property first asks TemporaryData whether the game is local.
 * Local games read rules through UserRule and JrUtility, while network games read Photon room
 * properties through JrPhotonUtility; ruleList also uses the local rules whenever
 * PhotonNetwork.inRoom is false. The phase properties isGameStart, isGameNow, isDay, isEvening and
 * isNight all test currentStateGame, so they change as soon as that field is reassigned.
 * isSilent15 and enableExtentForNumPerDay combine a rule value from ruleList with fields of this
 * class such as extentNumPerDay, so their results depend on both.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// 部屋シーンの制御.
/// </summary>
public partial class RoomController : SceneBehaviour
{
    /// <summary>
    /// Has no initializer, so it starts at the RoomBg.STATE_BG value whose underlying number is
    /// zero until something assigns it.
    /// </summary>
    private RoomBg.STATE_BG currentStateBg;
    /// <summary>
    /// Read by every phase property below and by isSilent15 and ruleCharaList. It starts at
    /// PREPARE, which none of isGameStart, isGameNow, isDay, isEvening or isNight counts, so all of
    /// them are false until the state is changed.
    /// </summary>
    private RoomController.STATE_GAME currentStateGame = RoomController.STATE_GAME.PREPARE;
    /// <summary>
    /// Starts at the same PREPARE value as currentStateGame, so the two fields agree until one of
    /// them is assigned.
    /// </summary>
    private RoomController.STATE_GAME reserveStateGame = RoomController.STATE_GAME.PREPARE;
    private bool enableNextTurn = false;
    private RoomController.CommandNextTurn reserveCommandNextTurn;
    private List<CommandNextTurn> reserveNextTurnList = new List<CommandNextTurn>();
    private List<CommandNextTurn> devExecCommandNextTurn = new List<CommandNextTurn>();
    /// <summary>
    /// These three request lists, like the other collections here, are created empty at
    /// construction rather than left null, so Count and foreach work on them before any request is
    /// added.
    /// </summary>
    private List<RoomController.JoinRequest> mJoinRequests = new List<RoomController.JoinRequest>();
    private List<RoomController.JoinCancelRequest> mJoinCancelRequests = new List<RoomController.JoinCancelRequest>();
    private List<RoomController.ExtentRequest> mExtentRequests = new List<RoomController.ExtentRequest>();
    // リクエストを受け付けるかどうか
    private bool enableExtentRequest = true;

    /// <summary>
    /// Private fields marked SerializeField are filled from the scene through the Unity Inspector.
    /// Renaming one loses the reference stored in the scene unless the serialized data is migrated,
    /// so these names should be treated as part of the scene data.
    /// </summary>
    [SerializeField]
    private RoomBg roomBg;
    [SerializeField]
    private RoomUISwitcher uiSwithcer;

    /// <summary>
    /// 自動でスクロールするかのフラグ.
    /// </summary>
    private bool enableCommentScroll = true;

    [SerializeField]
    private ScrollView commentView;
    [SerializeField]
    private ScrollLoading roomCommentLoading;

    [SerializeField]
    private Transform memberArea;
    [SerializeField]
    private RoomMemberObject prefab_memberObject;
    [SerializeField]
    private UIPanel panel_members;
    [SerializeField]
    private Transform root_members;
    [SerializeField]
    private Transform ofs_members;
    [SerializeField]
    private BoxCollider2D col_members;
    private List<RoomMemberObject> poolMemberObject = new List<RoomMemberObject>();
    /// <summary>
    /// Keyed by an int. Dictionary.Add throws on a duplicate key, so an entry for a key that
    /// already exists must be replaced through the indexer or removed first.
    /// </summary>
    private Dictionary<int, RoomMemberObject> joinMember = new Dictionary<int, RoomMemberObject>();
    private RoomMemberObject gmMemberObject;

    private RoomMemberObject filterCOMemberObject;

    private RoomMemberObject filterVoteMemberObject;
    private RoomMemberObject filterWolfMemberObject;

    private List<int> wolfMembers = new List<int>();

    /// <summary>
    /// Vector3 and Vector2 are structs, so these three fields hold their own copies of the values
    /// assigned to them and do not follow later moves of the member area transform or panel.
    /// </summary>
    private Vector3 initMemberAreaPosition;
    private Vector3 initMemberAreaOffset;
    private Vector2 initMemberAreaClipOffset;

    [SerializeField]
    private Transform commentOffset;
    [SerializeField]
    private Transform commentInputOffset;

    private bool commentInput = false;
    /// <summary>
    /// チャット欄のアニメーション終了を検知するフラグ.
    /// </summary>
    private bool flagEndAdjustComment = false;

    private bool enableComment = false;

    /// <summary>
    /// 最後に保留コメントを生成した時間
    /// </summary>
    private float lastCreateReserveCommentTime = 0;

    [SerializeField]
    private MyInputDetector btn_change_comment;
    [SerializeField]
    private DialogRoomComment dialog_confirm_comment;

    // コメント表示
    private bool updateCommentEnable = true;
    /// <summary>
    /// Starts as string.Empty rather than null, so string operations on it need no null check
    /// before the first comment is stored.
    /// </summary>
    private string ownComment = string.Empty;
    /// <summary>
    /// タブ切り替え等で最後まで入力してたコメント
    /// </summary>
    Dictionary<GameConst.COM_GROUP, string> lastComments = new Dictionary<GameConst.COM_GROUP, string>();
    
    /// <summary>
    /// Holds the same element type as reserveCommentList below, so a RoomCommentData can be moved
    /// between the two lists without conversion.
    /// </summary>
    private List<RoomCommentData> orgCommentList = new List<RoomCommentData>();
    /// <summary>
    /// 即時表示されないコメント
    /// </summary>
    private List<RoomCommentData> reserveCommentList = new List<RoomCommentData>();
    /// <summary>
    /// 書きこんだコメントの自分のキー
    /// DELETEの時、削除する行の特定に使用
    /// </summary>
    private Dictionary<int, int> commentRowIdList = new Dictionary<int, int>();
    /// <summary>
    /// NGワードの表示するやつ
    /// </summary>
    [SerializeField]
    private GameObject board_ngword;
    [SerializeField]
    private UILabel label_board_ngword;
    private List<string> ngwordList = new List<string>();
    private int ngwordCount;
    private float ngwordTime;

    /// <summary>
    /// 書きこみできるグループ
    /// </summary>
    List<GameConst.COM_GROUP> enableCommentGroups = new List<GameConst.COM_GROUP>();
    /// <summary>
    /// 発言グループ切り替えボタン
    /// </summary>
    [SerializeField]
    private MyInputDetector btn_change_comment_group_village;
    [SerializeField]
    private MyInputDetector btn_change_comment_group_wolf;
    /// <summary>
    /// 画像表示
    /// </summary>
    [SerializeField]
    private Transform show_comment_group_grave;
    [SerializeField]
    private Transform mark_exist_comment_wolf;
    [SerializeField]
    private UILabel label_mark_exist_comment_wolf;
    private int count_mark_exist_comment_wolf;
    /// <summary>
    /// 書き込み中のグループ
    /// </summary>
    private GameConst.COM_GROUP currentCommentGroupId = GameConst.COM_GROUP.VILLAGE;

    /* 直後の人狼タブの書き込み欄が見えているか */
    bool changeGroupWolfFirst = true;
    /// <summary>
    /// コメントの自動スクロールタイマー.
    /// </summary>
    private float timeForceAutoScrollBase;
    /// <summary>
    /// 自動スクロールタイマーに設定する時間（秒）.
    /// </summary>
    private const float SETTIME_FORCEAUTOSCROLL = 5f;

    /// <summary>
    /// 前に見ていたチャットグループ
    /// </summary>
    private GameConst.COM_GROUP prevCommentGroup;

    private bool isLoadingGroup = false;

    /// <summary>
    /// フィルターで絞り込む人
    /// </summary>
    private int filterTargetUserId = 0;
    private bool filterSelecting = false;

    /// <summary>
    /// 参加者数のUI
    /// </summary>
    [SerializeField]
    private Transform count_player;
    [SerializeField]
    private UILabel label_count_player;
    /// <summary>
    /// 観戦者数
    /// </summary>
    [SerializeField]
    private Transform count_watcher;
    [SerializeField]
    private UILabel label_count_watcher;
    /// <summary>
    /// 観戦者の情報
    /// </summary>
    private Dictionary<int, WatcherInfo> watcherInfos = new Dictionary<int, WatcherInfo>();

    /// <summary>
    /// 参加/観戦開始の準備処理
    /// </summary>
    [SerializeField]
    private MyInputDetector btn_prepare_join;
    /// <summary>
    /// 参加待ち解除
    /// </summary>
    [SerializeField]
    private MyInputDetector btn_prepare_join_cancel;
    /// <summary>
    /// ゲームスタートボタン
    /// </summary>
    [SerializeField]
    private MyInputDetector btn_play_start;

    /// <summary>
    /// 退室処理
    /// </summary>
    [SerializeField]
    private MyInputDetector btn_command_exit;
    /// <summary>
    /// 結果表示
    /// </summary>
    [SerializeField]
    private MyInputDetector btn_command_result;
    /// <summary>
    /// 次への希望表示
    /// </summary>
    [SerializeField]
    private MyInputDetector btn_next_hope;
    /// <summary>
    /// 発言絞込み（誰かの発言だけを表示）
    /// </summary>
    [SerializeField]
    private MyInputDetector btn_filter_comment;
    /// <summary>
    /// 発言絞込みを解除
    /// </summary>
    [SerializeField]
    private MyInputDetector btn_filter_comment_cancel;

    /// <summary>
    /// システム通知のセリフ
    /// </summary>
    [SerializeField]
    private ScrollLabel commandMessage;
    /// <summary>
    /// セリフをスクロールさせるためのタッチ判定
    /// </summary>
    [SerializeField]
    private MyInputDetector btn_scroll_head;
    [SerializeField]
    private MyInputDetector btn_scroll_tail;

    /// <summary>
    /// 右端のタイマー
    /// </summary>
    [SerializeField]
    private TimerObject count_time_org;
    /// <summary>
    /// 画面中央に表示するタイマー
    /// </summary>
    [SerializeField]
    private TimerObject count_time_lerge;
    /// <summary>
    /// 中央タイマーを押して消したかどうか
    /// </summary>
    private bool naviTimeAt60 = true;
    private bool naviTimeAt30 = true;
    private bool naviTimeAt10 = true;

    /// <summary>
    /// 中央タイマーのボタン
    /// </summary>
    [SerializeField]
    private MyInputDetector btn_largeTimer;

    /// <summary>
    /// 通常役職カード
    /// </summary>
    [SerializeField]
    private RoleCard roleCard;
    /// <summary>
    /// 役職カードステージ
    /// </summary>
    [SerializeField]
    private StageRole stageRole;
    /// <summary>
    /// リザルト役職カードステージ
    /// </summary>
    [SerializeField]
    private StagePlayer stagePlayer;
    /// <summary>
    /// GM通知吹き出し
    /// </summary>
    [SerializeField]
    private GMNarration gmNarration;
    /// <summary>
    /// ローカルゲームの役職対象選択
    /// </summary>
    [SerializeField]
    private DialogRoomLocalTalentSelect dialog_talentSelect;
    /// <summary>
    /// ローカルでの投票結果画面
    /// </summary>
    [SerializeField]
    private VoteResultLocal voteResultLocal;
    /// <summary>
    /// ローカル役職選択から通常プレイ画面に戻るためのボタン
    /// </summary>
    [SerializeField]
    private MyInputDetector btn_talent_back;


    /// <summary>
    /// ローカルのみで使う生存人狼の数
    /// </summary>
    private int localCountAliveWolf;

    /// <summary>
    /// 生存者数表示レイアウト
    /// </summary>
    [SerializeField]
    private StageBoardUseLife board_useLife;

    /// <summary>
    /// ターン日付表示レイアウト
    /// </summary>
    [SerializeField]
    private StageBoardTurnDate board_turndate;
    /// <summary>
    /// 経過日数にプラスする日数
    /// </summary>
    private float addTurnDate = 0;
    /// <summary>
    /// 保留中のターン日付表示
    /// </summary>
    private string reserveTurnDate = null;

    /// <summary>
    /// 直前に見たショートカットの通知時間
    /// </summary>
    private long lastShortcutTime = 0;
    /// <summary>
    /// 直前に見たショートカットのキャンセル通知時間
    /// </summary>
    private long lastShortcutCancelTime = 0;
    /// <summary>
    /// 直前に見たエクステントの通知時間
    /// </summary>
    private long lastExtentTime = 0;
    /// <summary>
    /// 直前に見たエクステントのキャンセル通知時間
    /// </summary>
    private long lastExtentCancelTime = 0;

    /// <summary>
    /// 中止表示レイアウト
    /// </summary>
    [SerializeField]
    private GameObject board_suspended;

    /// <summary>
    /// アクション担当者への警告
    /// </summary>
    [SerializeField]
    private ScrollLabel board_warning_action;
    /// <summary>
    /// システムからのワーニング
    /// </summary>
    [SerializeField]
    private ScrollLabel board_warning_system;
    private GameConst.WARNING_SYSTEM backWarningSystem;

    /// <summary>
    /// 部屋作成時ローディング
    /// </summary>
    [SerializeField]
    private GameObject room_loading;

    [SerializeField]
    private AudioClip bgm_result;
    [SerializeField]
    private AudioClip se_door;
    [SerializeField]
    private AudioClip se_bell;
    [SerializeField]
    private AudioClip se_wolf;
    [SerializeField]
    private AudioClip se_good;
    [SerializeField]
    private AudioClip se_time_shortcut;
    [SerializeField]
    private AudioClip se_time_extent;

    /// <summary>
    /// ゲーム結果の表示レイアウト
    /// </summary>
    [SerializeField]
    private StageResult stageResult;
    /// <summary>
    /// システムメッセージダイアログ
    /// </summary>
    [SerializeField]
    DialogRoomSystemMessage dialog_system;

    /// <summary>
    /// プレイを終了していいかの確認 GM
    /// </summary>
    [SerializeField]
    DialogRoomClose dialog_roomClose;
    /// <summary>
    /// プレイを終了していいかの確認 USER
    /// </summary>
    [SerializeField]
    DialogRoomClosed dialog_roomClosed;
    /// <summary>
    /// 送信完了すると閉じちゃうブロック
    /// </summary>
    [SerializeField]
    private DialogBlock dialog_block;

    /// <summary>
    /// 「進行に移ってもよいですか？」(OK/Cancel)
    /// </summary>
    [SerializeField]
    private DialogRoomForward dialog_roomForward;
    [SerializeField]
    private DialogRoomForward dialog_roomForward_red;

    /// <summary>
    /// キャラクター詳細表示
    /// </summary>
    [SerializeField]
    DialogCharaDetail dialog_charaDetail;
    /// <summary>
    /// キャラクター詳細表示（選択用）
    /// </summary>
    [SerializeField]
    DialogRoomSelectCharacterDetail dialog_selectCharaDetail;

    /// <summary>
    /// プレイヤーを選択するダイアログ
    /// </summary>
    [SerializeField]
    DialogRoomSelectPlayer dialog_room_player_select;
    /// <summary>
    /// （ゲーム開始時）観戦者だったら見れるよって表示する
    /// </summary>
    [SerializeField]
    DialogRoomWatcherStart dialog_roomWatcherStart;
    /// <summary>
    /// キャラを選択するダイアログ
    /// </summary>
    [SerializeField]
    DialogRoomSelectCharacter dialog_room_chara_select;
    /// <summary>
    /// ターゲット選択
    /// </summary>
    [SerializeField]
    DialogRoomSelectTargetPlayer dialog_room_targetplayer_select;
    /// <summary>
    /// 役職を使わない確認
    /// </summary>
    [SerializeField]
    DialogRoomTalentNoUse dialog_room_talent_nouse;
    /// <summary>
    /// 魔女が出た場合の確認
    /// </summary>
    [SerializeField]
    DialogRoomTalentWitch dialog_room_talent_witch;
    /// <summary>
    /// 蘇生対象確認
    /// </summary>
    [SerializeField]
    DialogRoomTalentRiviveWolf dialog_room_talent_rivivewolf;
    [SerializeField]
    DialogRoomTalentTalentWolf dialog_room_talent_talentwolf;
    /// <summary>
    /// 役職実行したよ
    /// </summary>
    [SerializeField]
    DialogRoomConfirmTalent dialog_room_confirm_talent;
    [SerializeField]
    DialogRoomTalentTheme dialog_room_talent_theme;
    [SerializeField]
    private DialogSelectRadeImportance dialog_room_rade_importance;

    /// <summary>
    /// 勝敗結果
    /// </summary>
    [SerializeField]
    DialogRoomResult dialog_room_result;
    /// <summary>
    /// リザルト統計
    /// </summary>
    [SerializeField]
    DialogRoomResultRecord dialog_room_resultRecord;
    /// <summary>
    /// ワールド投稿関連
    /// </summary>
    [SerializeField]
    DialogBase dialog_room_for_world_iine;
    /// <summary>
    /// 友達申請
    /// </summary>
    [SerializeField]
    DialogBase dialog_room_for_friend_apply;
    /// <summary>
    /// 結果のキャラ詳細
    /// </summary>
    [SerializeField]
    DialogRoomResultCharaDetailsub dialog_room_result_chara_detail_sub;
    /// <summary>
    /// 結果ポイント詳細
    /// </summary>
    [SerializeField]
    DialogRoomResultPointDetail dialog_room_result_point_detail;

    /// <summary>
    /// サブメニューを開くボタン
    /// </summary>
    [SerializeField]
    private MyInputDetector btn_menu;
    /// <summary>
    /// 上記タップで開放するメニュー
    /// </summary>
    [SerializeField]
    DialogRoomMenu dialog_room_menu;
    /// <summary>
    /// ルールページを開くボタン
    /// </summary>
    [SerializeField]
    private MyInputDetector btn_rule;
    /// <summary>
    /// ルールダイアログ
    /// </summary>
    [SerializeField]
    DialogRoomRule dialog_room_rule;
    /// <summary>
    /// ルールダイアログ　ローカルゲーム専用のやつ
    /// </summary>
    [SerializeField]
    DialogRoomRule dialog_room_rule_local;

    /// <summary>
    /// コンフィグ
    /// </summary>
    [SerializeField]
    DialogRoomConfig dialog_room_config;
    /// <summary>
    /// 用語辞典
    /// </summary>
    [SerializeField]
    DialogRoomGlossary dialog_room_glossary;

    /// <summary>
    /// スタンプ
    /// </summary>
    [SerializeField]
    private MyInputDetector btn_openStamp;
    [SerializeField]
    private StampController stampController;
    /// <summary>
    /// CO
    /// </summary>
    [SerializeField]
    private MyInputDetector btn_openCO;
    [SerializeField]
    private CoController coController;
    /// <summary>
    /// 吹き出し
    /// </summary>
    [SerializeField]
    private MyInputDetector btn_openFukidashi;
    [SerializeField]
    private FukidashiController fukidashiController;

    #region 実装用
    /// <summary>
    /// 画面を操作できるかの確認表示
    /// </summary>
    [SerializeField]
    Transform dev_checkTouchEnable;
    /// <summary>
    /// デバッグ用の結果画面
    /// </summary>
    [SerializeField]
    DialogRoomForceResult dev_dialogForceResult;
    /// <summary>
    /// デバッグでゲーム進行状態を変更するやつ
    /// </summary>
    [SerializeField]
    DialogRoomForceStage dev_dialogForceStage;
    /// <summary>
    /// フォトンログを見れるやつ
    /// </summary>
    [SerializeField]
    DialogRoomPhotonLog dev_dialogPhotonLog;
    /// <summary>
    /// フォトン通知リストの種類別にみれるやつ
    /// </summary>
    [SerializeField]
    DialogRoomPhotonLogMaster dev_dialogPhotonLogMaster;
    #endregion
    
    /// <summary>
    /// These player identity ints default to 0 until assigned. ownerUserId below falls back to
    /// UserStatus.Instance.id_user directly, not to ownUserId, so that property works even before
    /// these fields are set.
    /// </summary>
    private int ownUserId;
    private int ownCharaId;
    private int ownActCharaId;
    private int ownSubCharaId;

    private int ownGropuId;
    private GameConst.TALENT_MASTER ownTalentId;
    private GameConst.TALENT_MASTER ownRealTalentId;
    /// <summary>
    /// 使用中の役職能力
    /// </summary>
    private GameConst.TALENT_USE currentUseTalentId;
    /// <summary>
    /// ゲームに参加しているか
    /// </summary>
    private bool joinGame;
    /// <summary>
    /// 自分が生存者か
    /// </summary>
    private bool isAlive;

    private bool flgExecComment;
    private bool flgShowCommentWarning;
    private bool showBannerLayout;
    private bool flagGameStart;
    private int localPlayCount;

    /// <summary>
    /// 延長回数
    /// </summary>
    private int extentNumPerDay;
    /// <summary>
    /// この日延長を行った回数
    /// </summary>
    private int execExtentNumPerDay;

    /// <summary>
    /// 残りの延長可能回数
    /// </summary>
    private int reserveExtentNum;

    private bool compInRoom = false;
    private bool requestJoinGame = false;

    #region サブメニューの画面
    /// <summary>
    /// サブメニューボタンのトグル用
    /// </summary>
    private bool openSubMenu = false;
    #endregion

    #region タイミング管理
    /// <summary>
    /// Holds an IEnumerator, the type Unity runs as a coroutine. It is null until assigned, so code
    /// that stops it must check for null first.
    /// </summary>
    private IEnumerator enumCheckTimeout;

    /// <summary>
    /// All turn-day counters start at the int default of 0. Each kind of check (vote, talent,
    /// other, time shortcut) has its own field, so updating one does not move the others.
    /// </summary>
    private int currentTurnDay;
    private int reserveTurnDay;
    private int checkVoteTurnDay;
    private int checkTalentTurnDay;
    private int checkOtherTurnDay;
    private int checkTimeShortCutTurnDay;
    private int checkTimeShortCutTurnDayForCheck;
    #endregion

    #region 入室者リスト管理
    private bool reserveJoinGame;
    private int reserveCommentCount;
    #endregion

    private int currentJoinNum;
    private int currentAliveNum;

    /// <summary>
    /// Created together with the controller, so it is non-null from the first frame unless
    /// reassigned.
    /// </summary>
    private TurnChecker turnChecker = new TurnChecker();
    /// <summary>
    /// timeProgressVoteEnd, timeProgressTalentEnd, timeProgressOtherEnd and timeProgressNextDay are
    /// SerializeField floats, so their values come from the scene rather than from code. Each
    /// flag...Force field next to them is a plain bool that starts false.
    /// </summary>
    [SerializeField]
    private float timeProgressVoteEnd;
    private bool flagProgressVoteEndForce;
    [SerializeField]
    private float timeProgressTalentEnd;
    private bool flagProgressTalentEndForce;
    [SerializeField]
    private float timeProgressOtherEnd;
    private bool flagProgressOtherEndForce;
    /// <summary>
    /// 次のフェーズへの移行処理
    /// 次へ希望
    /// </summary>
    [SerializeField]
    private float timeProgressNextDay;
    /// <summary>
    /// 次へ希望の数
    /// </summary>
    private int countNextHope;
    private bool flagChangePhotonOwner;
    /// <summary>
    /// 開始時のサーバー時間
    /// </summary>
    private DateTime serverTimeAtStart;
    /// <summary>
    /// ゲームの最大日数
    /// </summary>
    private int dayLimit = 30;

    /// <summary>
    /// 次のターンの日時
    /// </summary>
    private DateTime nextTurnDate = Utility.getNow();
    private int daySickWolf;
    private int dayDeadElder;
    // 強欲人狼が同じ日に２回能力実行したかどうか
    private bool greedWolfSelectTwice;
    // プレイヤーのリストを組み替える
    private bool resetPlayerSequence;

    /// <summary>
    /// Each of these five log lists holds int values and starts empty. List allows duplicates, so
    /// the same value can be recorded twice unless the caller checks Contains first.
    /// </summary>
    private List<int> logDayShortCut = new List<int>();
    private List<int> logDayVoteEnd = new List<int>();
    private List<int> logDayTalentEnd = new List<int>();
    private List<int> logDayOtherEveningEnd = new List<int>();
    private List<int> logDayOtherNightEnd = new List<int>();

    #region 用語辞典
    private List<int> checkedGlossarys = new List<int>();
    private List<string> reserveCheckTexts = new List<string>();
    /// <summary>
    /// Only the outer dictionary exists at construction. Each key's List&lt;int&gt; must be created
    /// when that key is first added, because the indexer throws KeyNotFoundException for a missing
    /// key.
    /// </summary>
    Dictionary<string, List<int>> searchGlossarys = new Dictionary<string, List<int>>();
    private List<CheckEvent> checkEvents = new List<CheckEvent>();
    private List<string> devCheckEvents = new List<string>();
    /// <summary>
    /// Two-level map from int to int to List&lt;int&gt;. Only the outer dictionary is created here,
    /// so the inner dictionary and the innermost list must each be created before indexing into
    /// them, or a KeyNotFoundException is thrown.
    /// </summary>
    private Dictionary<int, Dictionary<int, List<int>>> checkedEventEachUser = new Dictionary<int, Dictionary<int, List<int>>>();
    #endregion

    private Dictionary<int, int> voteResult = new Dictionary<int, int>();
    private List<int> executionUserIds = new List<int>();

    private List<int> dayDeadUserIds = new List<int>();

    private List<int> totuUserIds = new List<int>();
    /// <summary>
    /// 人狼は今日だれ噛むの？の番号
    /// </summary>
    private Dictionary<int, int> attackedUserIds = new Dictionary<int, int>();
    private List<ExTalentData> exTalentResults = new List<ExTalentData>();

    // ローカルプレイ用
    private Dictionary<int, Dictionary<int, int>> localVoteDates = new Dictionary<int, Dictionary<int, int>>();

    // 誰の所属陣営が勝った
    private List<int> winGroupIds = new List<int>();
    // 勝った人だれ
    private List<int> addWinUserIds = new List<int>();

    /// <summary>
    /// 処刑の対象、以外も死ぬ人たち
    /// </summary>
    private List<int> executeDestroyMembers = new List<int>();

    /// <summary>
    /// スタンプを送った時間
    /// </summary>
    private List<float> stampTimes = new List<float>();
    private List<float> coTimes = new List<float>();
    /// <summary>
    /// Float constant declared next to stampTimes and coTimes. As a const it is fixed at compile
    /// time and, unlike the SerializeField values, cannot be changed from the Inspector.
    /// </summary>
    private const float SPAN_STAMP = 3f;

    #region 実装用

    /// <summary>
    /// 仮実装でGMに話しかけてもらう内容
    /// </summary>
    private Dictionary<int, RoomController.DevCommentData> devSystemCommentDatas = new Dictionary<int, RoomController.DevCommentData>();
    private List<string> devStateLogs = new List<string>();
    private int devTalentUserId;
    private bool devSelectTalentTarget;
    private bool devSelectOwnTalentTarget;
    private int devCommentValue;
    #endregion

    /// <summary>
    /// Cache for ruleCharaList in local games. Null means it has not been built yet, and the getter
    /// fills it on the first read.
    /// </summary>
    private int[] localRuleCharaList;

    private bool prevSilent15;
    private bool showTimeout;

    private float _timeShowRoomLoading;
    private bool devTouchActive;

    #region ローカルゲーム用
    private LOCAL_SELECT_MODE currentLocalSelectMode;
    private LOCAL_PLAYERS_POS localSelectInScreen;
    private int localSelectUserId;
    /// <summary>
    /// もともと選べる人数
    /// </summary>
    private int remainingLocalSelectMax;
    /// <summary>
    /// 占った人、処刑された人、そのたモロモロ
    /// </summary>
    private List<int> remainingLocalSelectUserIds = new List<int>();
    private bool firstDeadPlayer;
    private int roomCreateCount;
    #endregion

    private bool prepareRoom = true;

    // 接続処理を行えるかどうか
    private bool enableConnectCommon = true;
    /// <summary>
    /// These three flags start true, like enableConnectCommon above, so whatever they guard is
    /// allowed from the start until code sets them to false.
    /// </summary>
    private bool enableTurnProgress = true;
    private bool enableReceiveTalentResult = true;
    private bool execTimerTrigger = true;

    private bool isCommentIn = true;

    private bool forceReloadStampList = true;
    private Vector3 ofsMemberObjectOrg;

    private bool tillSendGameEnd = false;

    /// <summary>
    /// 保留中のGMコメント
    /// </summary>
    private List<RoomController.ReserveGmComment> reserveGmComment = new List<RoomController.ReserveGmComment>();

    private List<int> devComUserIds = new List<int>();

    private GameConst.FRAMETYPE currentFrameTypeId = GameConst.FRAMETYPE.NORMAL;

    private bool isCommentMoving = false;

    #region サーバーの会話の番号をオブジェクトを通してローカルで見たいリスト.
    /// <summary>
    /// ログに送れるリスト
    /// </summary>
    private List<RoomController.DevCommentAutoScrollData> logDevCommentAutoScroll = new List<RoomController.DevCommentAutoScrollData>();
    #endregion

    private bool progressBgChange = false;

    /// <summary>
    /// その日の延長がまだ可能か
    /// <para>ローカルは常にtrue。</para>
    /// </summary>
    private bool enableExtentForNumPerDay {
        get {
            // Local games short-circuit to true before any rule is read. Network games use the
            // EXTENTNUM value from ruleList as the limit. For example, with a limit of 2, an
            // extentNumPerDay of 0 or 1 gives true and 2 gives false. The counter compared is
            // extentNumPerDay.
            return TemporaryData.Instance.IsLocalGame() || this.extentNumPerDay < JrUtility.getRoomRules(this.ruleList, GameConst.RULEID.EXTENTNUM);
        }
    }

    private string ownUserName {
        get {
            // Rebuilt on every read from the stored user name, the result of Utility.getDeviceName
            // called with 6, and the user's name status. Nothing is cached, so a change in
            // UserStatus shows up on the next read.
            return Utility.getViewName(UserStatus.Instance.name_user, Utility.getDeviceName(6), UserStatus.Instance.selfNameStatus);
        }
    }

    private int ownerUserId {
        get {
            int user_id = 0;
            // Only network games ask Photon for the room owner. Local games keep 0, and a network
            // room that reports 0 is treated the same way, so both fall back to the local user's
            // id. For example, owner 0 in a network room yields UserStatus.Instance.id_user.
            if(TemporaryData.Instance.IsNetworkGame()) {
                user_id = JrPhotonUtility.GetRoomOwnerPlayerId();
            }
            if (user_id == 0) {
                user_id = UserStatus.Instance.id_user; 
            }
            return user_id;
        }
    }

    private bool photonOwner {
        get {
            // Read fresh on each access, so it follows a master-client switch with no bookkeeping.
            // It is a separate source from the room owner id used by ownerUserId, so the two
            // answers are not tied together here.
            return PhotonNetwork.isMasterClient;
        }
    }

    private int[] ruleList {
        get {
            // Uses the locally built rule list both for local games and for network games that are
            // not yet inside a Photon room, so before the room is joined it reflects the local
            // settings. The source method is called on every read.
            if (TemporaryData.Instance.IsLocalGame() || !PhotonNetwork.inRoom) {
                return JrUtility.createCurrentRoomRulesList();
            }
            return JrPhotonUtility.GetRoomOtherRules();
        }
    }

    private int[] ruleCharaList {
        get {
            if (TemporaryData.Instance.IsLocalGame()) {
                // Built once from the used character list and rulePlayerNum, sorted ascending in
                // place, then returned from the cache on later reads. While the field is non-null,
                // later changes to the used list or the player count are not picked up.
                if (this.localRuleCharaList == null) {
                    this.localRuleCharaList = JrUtility.getRoomPlayableCharacterList(TemporaryData.Instance.usedCharaList().ToArray(), this.rulePlayerNum).ToArray();
                    System.Array.Sort<int>(this.localRuleCharaList);
                }
                return this.localRuleCharaList;
            } else if(currentStateGame == STATE_GAME.PREPARE) {
                return TemporaryData.Instance.usedCharaList().ToArray();
            }
            return JrPhotonUtility.GetRoomRuleCharacter();
        }
    }

    private bool usePhoton {
        get {
            // Uses IsUsePhotonGame, a different check from the IsNetworkGame call in ownerUserId
            // and the IsLocalGame calls elsewhere, so this property is not treated as the inverse
            // of either.
            return TemporaryData.Instance.IsUsePhotonGame();
        }
    }

    /// <summary>
    /// 最低人数
    /// </summary>
    private int roomLeastPlayer {
        get {
            // In a local game this returns the same value as rulePlayerNum, the current rule's
            // player count, so the minimum equals the full count. Only network rooms read the two
            // numbers from separate Photon properties.
            if (TemporaryData.Instance.IsLocalGame()) {
                return UserRule.Instance.currentRule.playerNum;
            }
            return JrPhotonUtility.GetRoomLeastPlayer();
        }
    }

    /// <summary>
    /// ルールのプレイヤー人数
    /// </summary>
    private int rulePlayerNum {
        get {
            // Also passed to the local character list build in ruleCharaList, but only on its
            // first read, because that list is cached afterwards.
            if (TemporaryData.Instance.IsLocalGame()) {
                return UserRule.Instance.currentRule.playerNum;
            }
            return JrPhotonUtility.GetRoomRulePlayerNum();
        }
    }

    /// <summary>
    /// 昼の時間のルール
    /// </summary>
    private int ruleDayTime {
        get {
            // Read through ruleList, so it comes from local rules or the Photon room under the
            // same conditions as ruleList. isSilent15 multiplies it by 60 before subtracting
            // getTurnTime().
            return JrUtility.getRoomRules(this.ruleList, GameConst.RULEID.DAYTIME);
        }
    }

    /// <summary>
    /// ルール上の人狼の数
    /// </summary>
    private int ruleWolfCount {
        get {
            // Counts entries of ruleCharaList whose character maps to a wolf talent, so a repeated
            // id is counted each time it appears. Because ruleCharaList changes its source with
            // the game state, the count in a network game can differ between PREPARE and later
            // phases. For example, five ids of which two are wolf characters give 2.
            int count = 0;
            foreach (int chara_id in this.ruleCharaList) {
                if (JrUtility.isTalentWolfFromCharaId(chara_id)) {
                    count++;
                }
            }
            return count;
        }
    }

    /// <summary>
    /// 昼の残り15秒のルールが適用される状態か
    /// </summary>
    private bool isSilent15 {
        get {
            // All five conditions must hold: the SILENT15 rule is above 0, the state is DAY, no
            // extension has been counted, the group being written is not WOLF, and fewer than 15
            // remain. Example with ruleDayTime 3: 3 * 60 = 180, so getTurnTime() 165 gives 15
            // (false) and 166 gives 14 (true). A value past 180 makes the difference negative,
            // which still passes.
            return JrUtility.getRoomRules(this.ruleList, GameConst.RULEID.SILENT15) > 0 &&
                    this.currentStateGame == RoomController.STATE_GAME.DAY &&
                    (this.ruleDayTime * 60 - this.getTurnTime() < 15) && 
                    this.extentNumPerDay == 0 && this.currentCommentGroupId != GameConst.COM_GROUP.WOLF;
        }
    }

    /// <summary>
    /// 役職確認以降のゲーム進行中かどうか
    /// </summary>
    private bool isGameStart {
        get {
            // CHECKROLE and PROLOG count as started here but are not part of isGameNow, so code
            // that needs the running day-evening-night cycle should test isGameNow instead.
            // PREPARE is excluded from both.
            return this.currentStateGame == RoomController.STATE_GAME.CHECKROLE ||
                this.currentStateGame == RoomController.STATE_GAME.PROLOG ||
                this.isGameNow;
        }
    }

    /// <summary>
    /// ゲーム中かどうか
    /// <para>昼ターン〜夜ターン(true)</para>
    /// </summary>
    private bool isGameNow {
        get {
            // The nine states are DAY plus every state listed in isEvening and isNight, so this
            // equals isGameNow being true exactly when the state is DAY or isEvening or isNight.
            return this.currentStateGame == RoomController.STATE_GAME.DAY ||
                this.currentStateGame == RoomController.STATE_GAME.EVENING ||
                this.currentStateGame == RoomController.STATE_GAME.EXECUTE ||
                this.currentStateGame == RoomController.STATE_GAME.EVENING_OTHER ||
                this.currentStateGame == RoomController.STATE_GAME.EVENING_OTHER_VIEW ||
                this.currentStateGame == RoomController.STATE_GAME.NIGHT ||
                this.currentStateGame == RoomController.STATE_GAME.TALENT ||
                this.currentStateGame == RoomController.STATE_GAME.NIGHT_OTHER ||
                this.currentStateGame == RoomController.STATE_GAME.NIGHT_OTHER_VIEW;
        }
    }

    /// <summary>
    /// 昼の状態の時
    /// </summary>
    private bool isDay {
        get {
            // Unlike isGameNow, this counts CHECKROLE and PROLOG as day, so isDay can be true
            // while isGameNow is false.
            return this.currentStateGame == RoomController.STATE_GAME.CHECKROLE ||
                this.currentStateGame == RoomController.STATE_GAME.PROLOG ||
                this.currentStateGame == RoomController.STATE_GAME.DAY;
        }
    }

    /// <summary>
    /// 夕の状態の時
    /// </summary>
    private bool isEvening {
        get {
            // EXECUTE is grouped with the evening states. isDay, isEvening and isNight list no
            // state in common, so at most one of them is true at a time.
            return this.currentStateGame == RoomController.STATE_GAME.EVENING ||
                this.currentStateGame == RoomController.STATE_GAME.EXECUTE ||
                this.currentStateGame == RoomController.STATE_GAME.EVENING_OTHER ||
                this.currentStateGame == RoomController.STATE_GAME.EVENING_OTHER_VIEW;
        }
    }

    /// <summary>
    /// 夜の状態の時
    /// </summary>
    private bool isNight {
        get {
            // TALENT belongs to night. In PREPARE, isDay, isEvening and isNight are all false.
            return this.currentStateGame == RoomController.STATE_GAME.NIGHT ||
                this.currentStateGame == RoomController.STATE_GAME.TALENT ||
                this.currentStateGame == RoomController.STATE_GAME.NIGHT_OTHER ||
                this.currentStateGame == RoomController.STATE_GAME.NIGHT_OTHER_VIEW;
        }
    }

    private Vector3 mainCardPosition {
        get {
            // Reads the position from roleCard on every access, so it depends on the roleCard
            // reference being set in the scene through the Inspector.
            return roleCard.wolrdPosition;
        }
    }
}
