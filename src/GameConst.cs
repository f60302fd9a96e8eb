/*
 * Holds the fixed data of a werewolf (jinro) game: compile-time switches, timings, numeric ids for
 * roles, talents, actions, events and players, Japanese UI text, sprite and asset names, and the
 * enums that type those ids. Most members are const, so each value is copied into every place that
 * reads it when that code is compiled. Several static arrays are lookup tables whose positions
 * line up with an enum or with int constants declared beside them, such as COLOR read by
 * COLOR_BG_* and then R, G, B. Many enums mix implicit values, explicit values and aliases, so two
 * names can share one number. The two static methods, which turn a BLOCK_REASON into its numeric
 * id and its label, are the only code with logic.
 */
using UnityEngine;

/// <summary>
/// Every member is const, static or a nested type, so the class is used through its type name and
/// needs no instance.
/// </summary>
public class GameConst
{
	/// <summary>
	/// These DEV_ switches are const bool set to false; because C# copies a const into each reader,
	/// code guarded by one is settled at build time, and flipping one takes effect only once every
	/// assembly that reads it is rebuilt.
	/// </summary>
	public const bool DEV_EDITOR = false;
	public const bool DEV_ONLINE_SHOW_ALL_MSG = false;
	public const bool DEV_LOCAL_SKIP_CHECK_CHARA = false;
	public const bool DEV_LOCAL_SKIP_VOTE_DEAD_SIMIN = false;
	public const bool DEV_LOCAL_SKIP_NIGHT_SIMIN = false;
	public const bool DEV_LOCAL_SKIP_GM = false;
	public const bool DEV_EVENING_URANAI_DEAD = false;
	public const int MSTVERSION_CHECK = 1;
	public const int RESVERSION_CHECK = 1;
	/// <summary>
	/// OSOWN is 1, the same number as OS.ANDROID below; the two are separate literals, so changing
	/// one leaves the other as it is.
	/// </summary>
	public const int OSOWN = 1;
	public const bool ENABLE_PUSH = false;
	public const int VERSION_LOCAL_ROOM = 6;
	/// <summary>
	/// SAVE_DIRECTORY starts with a slash, so appending it to a base folder by concatenation gives
	/// one separator; passed as the second argument to Path.Combine it is a rooted path on
	/// Unix-like systems and replaces the base.
	/// </summary>
	public const string SAVE_DIRECTORY = "/jrvs";
	public const int SAVE_ROOMCOUNT = 5;
	public const string APP_NAME = "人狼ジャッジメント";
	public const string AD_CODE = "jrvs";
	public const string AD_VERSION = "1";
	public const string AD_ZENSATRA = "zensatra";
	/// <summary>
	/// In .NET custom formats '/' and ':' stand for the culture's date and time separators, so
	/// output follows the formatting culture unless an invariant one is passed; HH is a 24-hour
	/// clock, and DATEFORMAT_YMD is the same pattern without the time.
	/// </summary>
	public const string DATEFORMAT = "yyyy/MM/dd HH:mm:ss";
	public const string DATEFORMAT_YMD = "yyyy/MM/dd";
	public const string PREFIX_KEYWORD = "jrkw";
	/// <summary>
	/// The \n sequences are line breaks embedded in the text, so each displayed line is fixed here
	/// rather than by wrapping.
	/// </summary>
	public const string TXT_CONFIRM_BLOCKFIRST = "「ブロック」した相手は、\nあなたが作成した部屋に入ることが\n出来なくなります。\nただし、他人の作成した部屋に\nあなたが入った場合は\nこのブロックは効果がありません。\n予めご了承ください。\nブロックしますか？";
	public const string TXT_ONLY_ONLINE = "通信できる場所でないと\n選択できません";
	public const string TXT_UNBALE_ONLINE = "大変申し訳ありませんが\n現在一時的にオンライン対戦を\n停止させていただいております\nご了承下さい";
	public const string TXT_UNBALE_PURCHASE = "大変申し訳ありませんが\n現在一時的に課金機能を\n停止させていただいております\nご了承下さい";
	public const float SPAN_LOADFRAME = 0.5f;
	public const float TIME_STAY = 1.2f;
	public const float TIME_EF_SKY = 1f;
	public const float TIME_EF_BOARD = 2.4f;
	public const float TIME_COMMENT_INOUT = 0.55f;
	public const float TIME_MEMBER_ROLECARD_IN = 0.5f;
	public const float TIME_MEMBER_ROLECARD_OUT = 0.4f;
	public const float TIME_MEMBER_FOCUS = 1f;
	public const float TIME_MEMBER_WORKOUT_MOVE = 0.7f;
	public const float TIME_MEMBER_WORKOUT_MOVEWAIT = 0.5f;
	public const float TIME_MEMBER_WORKOUT_ROTATE = 0.3f;
	public const float TIME_MEMBER_WORKOUT_SHOW = 1f;
	public const float TIME_CHARACHANGE_LABEL_SHOW = 0.3f;
	public const float TIME_CHARACHANGE_LABEL_SHOWWAIT = 0.2f;
	public const float TIME_CHARACHANGE_SYSTEM_SHOW = 5f;
	public const float TIME_PRESENT_SYSTEM_SHOW = 4f;
	public const float TIME_MARK_APPEAR = 0.3f;
	public const float TIME_MEMBER_WORKOUT = 6f;
	public const float TIME_CHARACHANGE = 6.2f;
	public const float TIME_ROOM_SYNCWAIT = 10f;
	public const float TIME_ROOM_DIALOG_INSTAGE = 5f;
	public const float TIME_DESTROY_BGM_WAIT = 7f;
	/// <summary>
	/// Both ADDOFS limits are 7, so the next-day limit currently gives the same timing as the
	/// first.
	/// </summary>
	public const float TIME_ROOM_ADDOFS_LIMITTIME = 7f;
	public const float TIME_ROOM_ADDOFS_LIMITTIME_NEXTDAY = 7f;
	public const int FRIENDLIST_PURPOSE_LIST = 0;
	public const int FRIENDLIST_PURPOSE_RECORD = 1;
	/// <summary>
	/// Two adjacent return codes, 400 and 401, tell the two join refusals apart and are compared as
	/// plain ints.
	/// </summary>
	public const int PHOTON_RETURNCODE_NGJOIN_OVERPLAYER = 400;
	public const int PHOTON_RETURNCODE_NGJOIN_SAMEPLAYER = 401;
	public const float TIME_EXTENT = 120f;
	public const int MAX_LOCALUSER_MEMORY = 50;
	public const int MAX_GLOSSARY = 32;
	public const int NGWORD_COUNT_ATTENTION = 2;
	public const int NGWORD_COUNT_LIMIT_COMMENT = 5;
	public const int LIMIT_TIME_SHORTCUT = 10000;
	public const int LIMIT_TIME_SEQUENCE_SHORTCUT = 2000;
	/// <summary>
	/// GROUP_NONE to GROUP_ZONBIE (0-5) match the six positions of GROUP_STR, while GROUP_OTHER
	/// (6), GROUP_SUMOTHER (101) and DRAW (201) fall outside that array and throw
	/// IndexOutOfRangeException if used to index it; ROLE_GROUP repeats 1-5 and 201.
	/// </summary>
	public const int GROUP_NONE = 0;
	public const int GROUP_VILLAGE = 1;
	public const int GROUP_WOLF = 2;
	public const int GROUP_FOX = 3;
	public const int GROUP_KOIBITO = 4;
	public const int GROUP_ZONBIE = 5;
	public const int GROUP_OTHER = 6;
	public const int GROUP_SUMOTHER = 101;
	public const int DRAW = 201;
	public const string TALENT_STR_MESSAGE_PRESENT_COMP = "全員にプレゼントを贈り終えています。";
	public const string TALENT_STR_MESSAGE_DOUBT = "プレイヤーの中から一番人狼だと思うプレイヤーを選んでください";
	public const string TALENT_STR_MESSAGE_DOG_SELECT = "一人だけ飼い主にする事が出来ます";
	public const string TALENT_STR_MESSAGE_DOG_BITE = "飼い主をかみ殺す事が出来ます";
	public const string TALENT_STR_MESSAGE_TALENTED_LIVE = "能ある人狼が生きている間は襲撃しない事もできます";
	public const string TALENT_STR_MESSAGE_WOLF_SICK = "病人を襲撃したため今夜は襲撃できません\n気になるプレイヤーを他の人狼に伝える事ができます";
	public const string TALENT_STR_MESSAGE_WOLF_GOUYOKU = "強欲な人狼が選択した二人が襲撃されます";
	public const string TALENT_STR_CONFIRM_WITCH_POISON = "に\n毒薬を使用しますか？";
	public const string TALENT_STR_CONFIRM_WITCH_RAISE = "に\n蘇生薬を使用しますか？";
	public const string TALENT_STR_CONFIRM_DOG_SELECT = "を\n飼い主にしますか？";
	public const string TALENT_STR_CONFIRM_DOG_BITE = "を\n襲撃しますか？";
	public const string TALENT_STR_CONFIRM_DOUBT_WOLF = "でよろしいですか";
	public const string TALENT_STR_CONFIRM_WOLF_ATTEND = "でよろしいですか";
	public const string TALENT_STR_CONFIRM_RIVIVE_FAKE = "でよろしいですか";
	public const string TALENT_STR_CONFIRM_TALENTED_SILENT = "でよろしいですか";
	public const string TALENT_STR_CONFIRM_RIVIVE_FAKE_BRANCH = "仮死状態になりますか？";
	/// <summary>
	/// CHARAID_LEADER and CHARAID_HUMAN are both 1, so a test against either matches the same id.
	/// Every CHARAID_ value lies in 0-56, the index range of SPNAME_CHARATEXT, whose entry 0 is
	/// empty.
	/// </summary>
	public const int CHARAID_LEADER = 1;
	public const int CHARAID_HUMAN = 1;
	public const int CHARAID_WOLF = 2;
	public const int CHARAID_FORTUNE = 3;
	public const int CHARAID_KYOUYU = 7;
	public const int CHARAID_YOUKO = 8;
	public const int CHARAID_PANYA = 9;
	public const int CHARAID_HAITOKUSYA = 11;
	public const int CHARAID_TERUTERU = 12;
	public const int CHARAID_PIGMAN = 13;
	public const int CHARAID_JYUNKYOUSYA = 14;
	public const int CHARAID_KOUMORI = 15;
	public const int CHARAID_OOKAMI = 16;
	public const int CHARAID_KAITOU = 18;
	public const int CHARAID_TOUBOUSYA = 21;
	public const int CHARAID_PSYCHO = 22;
	public const int CHARAID_KOIBITO = 23;
	public const int CHARAID_NOROWARESHIMONO = 25;
	public const int CHARAID_FORTUNE_PUPIL = 27;
	public const int CHARAID_AKAZUKIN = 28;
	public const int CHARAID_KIZOKU = 29;
	public const int CHARAID_DOREI = 30;
	public const int CHARAID_DOKUSAISYA = 34;
	public const int CHARAID_WARANINGYOU = 35;
	public const int CHARAID_ANTQUEEN = 36;
	public const int CHARAID_OVERTALKWOLF = 41;
	public const int CHARAID_ZOMBIE = 42;
	public const int CHARAID_SANTA = 43;
	public const int CHARAID_SICKER = 44;
	public const int CHARAID_WITCH = 45;
	public const int CHARAID_FORTUNE_FAKE = 47;
	public const int CHARAID_ELDER = 48;
	public const int CHARAID_WRAITH = 49;
	public const int CHARAID_RIVAIVALWOLF = 52;
	public const int CHARAID_KYOUJIN_SASAYAKU = 54;
	public const int CHARAID_CHILDFOX = 56;
	/// <summary>
	/// Implicit values run from NONE 0 to WAIT_PROLOG 11 in declaration order, so inserting a
	/// member renumbers every member after it.
	/// </summary>
	public enum WARNING_SYSTEM
	{
		NONE,
		WATCHER,
		WAIT_CPU,
		WAIT_ACT,
		WARNING_TALK,
		SILENT,
		VOTE,
		CURSE,
		CURSE_WAIT,
		TALENT,
		SICKWOLF,
		WAIT_PROLOG
	}

	public enum WARNING_ACTION
	{
		NONE,
		FILTER
	}

	/// <summary>
	/// Player ids sit in bands: 0, 19, 1001, 2001, 3001 and 3002. The USERID_ values below are
	/// negative (-6 to -1), so none of them equals any of these ids.
	/// </summary>
	public const int PLAYERID_SYSTEM = 0;
	public const int PLAYERID_CHIRS = 19;
	public const int PLAYERID_USER = 1001;
	public const int PLAYERID_LOCAL = 2001;
	public const int PLAYERID_LEADER = 3001;
	public const int PLAYERID_WATCHER = 3002;
	public const int USERID_FILTER_WOLF = -6;
	public const int USERID_FILTER_VOTE = -5;
	public const int USERID_FILTER_CO = -4;
	public const int USERID_DATE = -3;
	public const int USERID_SYSTEM = -2;
	public const int USERID_LEADER = -1;
	public const int TURNID_LEADER_DEAD = 2;
	public const int TURNDAY_LEADER_DEAD = 1;
	/// <summary>
	/// TALENT_NOUSE and TALENTPARAM_DEFAULT share -1, while TALENT_FAIL and TALENT_SUCCESS are 0
	/// and 1, so a -1 stays distinct from both outcomes.
	/// </summary>
	public const int TALENT_NOUSE = -1;
	public const int TALENTPARAM_DEFAULT = -1;
	public const int TALENT_FAIL = 0;
	public const int TALENT_SUCCESS = 1;

	/// <summary>
	/// Values run implicitly from NONE 0 to PRESENT 16, then jump: WOLF_INTELI 19, FORTUNE_FAKE 21
	/// so WRAITH 22 and NEEDLE 23, FORTUNE_FOX 26, local ids 101 and 104, 201-206 from
	/// WITCH_POISON, and DOG_OWNER 211 with DOG_BITE 212. FORTUNE to PRESENT, WOLF_INTELI,
	/// FORTUNE_FAKE, WRAITH, NEEDLE and FORTUNE_FOX each have the same number as the TALENT_MASTER
	/// member of that name.
	/// </summary>
	public enum TALENT_USE
	{
		FILTER = -2,
		CLEAR = -1,
		NONE,
		RADE,
		FORTUNE,
		PSYCHIC,
		GUARD,
		STEAL,
		WANA,
		TOUBOU,
		KENJA,
		HOLYGUARD,
		MIKOGUARD,
		MURDER,
		TAKEALONG,
		YOUJUTU,
		LIEWOLF,
		OUTBREAK,
		PRESENT,
		WOLF_INTELI = 19,
		FORTUNE_FAKE = 21,
		WRAITH,
		NEEDLE,
		FORTUNE_FOX = 26,
		NOUSE = 100,
		LOCAL_DOUBT_WOLF = 101,
		LOCAL_ATTEND_WOLF = 104,
		WITCH_POISON = 201,
		WITCH_RAISE,
		WITCH_NOUSE,
		WOLF_RIVIVE_FAKE,
		WOLF_TALENTED_SILENT,
		WOLF_GOUYOKU,
		DOG_OWNER = 211,
		DOG_BITE,
		WRAITH_COPY = 216
	}

	public const string TEXT_TALENT_WITCH_POISON = "毒薬";
	public const string TEXT_TALENT_WITCH_RAISE = "蘇生薬";
	public const int COUNT_TALENT_WITCH_TOTAL = 2;
	public const int COUNT_TALENT_WITCH_RAISE = 1;
	public const int JOIN_FREE = 0;
	public const int JOIN_MUST = 1;
	public const int JOIN_DEFAULT = 2;
	/// <summary>
	/// The JOIN_ values 0-2 fit in the low four bits that JOIN_BIT_STATUS (15, 0x0F) masks, and
	/// JOIN_BIT_NUM (240, 0xF0) masks the next four. For 50 (0x32): 50 &amp; 15 = 2, JOIN_DEFAULT,
	/// and 50 &amp; 240 = 48, which is 3 after a right shift by four.
	/// </summary>
	public const int JOIN_BIT_STATUS = 15;
	public const int JOIN_BIT_NUM = 240;
	public const int RETURNCODE_OK = 1;
	public const int RETURNCODE_ERROR = 11;
	public const int DAY_LIMIT = 30;
	/// <summary>
	/// Apart from NONE, DEADOP_PEKE (1) and DEADOP_WORKOUT (4) are separate bits, so they can be
	/// OR'd into one int and tested with &amp;.
	/// </summary>
	public const int DEADOP_NONE = 0;
	public const int DEADOP_PEKE = 1;
	public const int DEADOP_WORKOUT = 4;
	public const int WORKOUTOP_NONE = 0;
	public const int WORKOUTOP_AFTERDEAD = 1;
	/// <summary>
	/// Room size is bounded at 4 to 20 players with a default of 9, and the day-time setting at 1
	/// to 6 with a default of 5; each default lies inside its range.
	/// </summary>
	public const int ROOM_PLAYERMIN = 4;
	public const int ROOM_PLAYERMAX = 20;
	public const int ROOM_PLAYERDEFAULT = 9;
	public const int ROOM_DAYTIMEMIN = 1;
	public const int ROOM_DAYTIMEMAX = 6;
	public const int ROOM_DAYTIMEDEFAULT = 5;
	/// <summary>
	/// RULEID_MAX is 18, the number of RULEID members (DAYTIME 0 to NAVI_COMMENT 17), so it works
	/// as an exclusive bound; a new RULEID member leaves it one short unless it is raised too.
	/// </summary>
	public const int RULEID_MAX = 18;
	public const int EVENT_CONNECT_GAMESTART = 1;
	public const int EVENT_EXEC_TALENT = 2;
	public const int EVENT_WATCH_NIGHTACTION = 3;
	public const int EVENT_EXEC_OTHER = 5;
	public const int EVENT_SHOW_OTHER = 6;
	public const int EVENT_WATCH_EVENINGACTION = 7;
	public const int EVENT_PROLOG = 8;
	public const int EVENT_CHECKDAY_COMMON = 0;
	/// <summary>
	/// EVE_ ids are not in numeric order: LEAVEWATCHER is 18, after NEXTDAY 15 to ENDNIGHT 17.
	/// EVE_RESULT_CONNECT and EVENT_RESULT_HOPENEXT are both 101, so their values cannot tell them
	/// apart.
	/// </summary>
	public const int EVE_LEADER_COM01 = 1;
	public const int EVE_LEADER_COM02 = 2;
	public const int EVE_GMCOM_GAMESTART = 11;
	public const int EVE_GMCOM_ENTERROOM = 12;
	public const int EVE_GMCOM_LEAVEROOM = 13;
	public const int EVE_GMCOM_ENTERWATCHER = 14;
	public const int EVE_GMCOM_LEAVEWATCHER = 18;
	public const int EVE_GMCOM_NEXTDAY = 15;
	public const int EVE_GMCOM_ENDEVENING = 16;
	public const int EVE_GMCOM_ENDNIGHT = 17;
	public const int EVE_NEXT_TURN = 19;
	public const int EVE_SYSTEM_SHORTCUT = 21;
	public const int EVE_SYSTEM_EXTENT = 22;
	public const int EVE_RESULT_CONNECT = 101;
	public const int EVENT_RESULT_HOPENEXT = 101;
	/// <summary>
	/// POS_MEMBERAREA_ONLINE_INIT (-380) is the same number as POS[POS_ROOM_ROLECARD][POS_Y] below;
	/// they are separate literals, so editing one leaves the other.
	/// </summary>
	public const float POS_MEMBERAREA_ONLINE_INIT = -380f;
	public const float POS_MEMBERAREA_LOCAL_INIT = -850f;
	public const float POS_MEMBERAREA_LOCAL_SELECT = 270f;
	public const float POS_MEMBERAREA_DEFAULT = -350f;
	public const float POS_PLAYERCOUNT_ONLINE_INIT = -242f;
	public const float POS_PLAYERCOUNT_LOCAL_INIT = -733f;
	public const float DIST_ROOM_MEMBER = 140f;
	public const float SCALE_STAGEROLE_DEFAULT = 0.5f;
	public const float SCALE_STAGEROLE_CENTER = 2f;
	public const float POSITION_STAGEROLE_CENTER_Y = 170f;
	/// <summary>
	/// POS_X/POS_Y and SCA_X/SCA_Y fit as inner indexes, and POS_ROOM_ROLECARD/SCA_ROOM_ROLECARD as
	/// outer indexes, of the POS and SCA tables: POS[0][0] is 257 and SCA[0][1] is 0.3.
	/// </summary>
	public const int POS_X = 0;
	public const int POS_Y = 1;
	public const int POS_ROOM_ROLECARD = 0;
	public const int SCA_X = 0;
	public const int SCA_Y = 1;
	public const int SCA_ROOM_ROLECARD = 0;
	/// <summary>
	/// R, G and B (0-2) fit the three components of each inner COLOR array, and COLOR_BG_DAY,
	/// EVENING and NIGHT (0-2) its three rows.
	/// </summary>
	public const int R = 0;
	public const int G = 1;
	public const int B = 2;
	public const int COLOR_BG_DAY = 0;
	public const int COLOR_BG_EVENING = 1;
	public const int COLOR_BG_NIGHT = 2;
	/// <summary>
	/// STAMP_PREFIX, CO_PREFIX, FUKIDASHI_PREFIX and PREFIX_KEYWORD all start with "jr", so only
	/// the characters after it tell them apart.
	/// </summary>
	public const string STAMP_PREFIX = "jrsta";
	public const int STAMP_COMMNA_COUNT = 4;
	public const string CO_PREFIX = "jrco";
	public const string FUKIDASHI_PREFIX = "jrfd";
	/// <summary>
	/// STAMP_GROUP_OROGINAL_OFFSET and STAMP_GROUP_OROGINAL are both 11; groups 1-4 use the same
	/// numbers as STAMPGROUP FROM_HISTORY to REMOTE_RECEIVE.
	/// </summary>
	public const int STAMP_GROUP_TEMPORARY = 1;
	public const int STAMP_GROUP_CHARACTER = 2;
	public const int STAMP_GROUP_PLAYER = 3;
	public const int STAMP_GROUP_USER = 4;
	public const int STAMP_GROUP_OROGINAL_OFFSET = 11;
	public const int STAMP_GROUP_OROGINAL = 11;
	public const string ASSET_CHARA = "img_character";
	public const string PREFIX_CHARA = "chara_";
	public const string ASSET_PLAYER = "img_player_";
	public const string PREFIX_PLAYER = "face_";
	public const string ASSET_IMG_STAMPGROUP = "img_stampgroup";
	public const string ASSET_FUKIDASHI = "img_fukidashi";
	public const string SPNAME_CHARATEXT_A = "txt_yk_A";
	public const string SPNAME_CHARATEXT_B = "txt_yk_B";
	public const string SPNAME_FRAME_CIRCLE_SYSTEM = "icon_frm_gm";
	public const string SPNAME_FRAME_CIRCLE_PLAYER = "icon_frm_sir";
	public const string SPNAME_FRAME_RECT_SELF = "icon_frm_sq_red";
	public const string SPNAME_FRAME_RECT_PLAYER = "icon_frm_sq_gl";
	public const string SPNAME_FRAME_RECT_GM = "icon_frm_sq_bk";
	/// <summary>
	/// The three filter frames name the same sprite, so vote, CO and wolf filter rows draw alike
	/// until one constant is changed.
	/// </summary>
	public const string SPNAME_FRAME_RECT_FILTER_VOTE = "icon_frm_sq_dpgl";
	public const string SPNAME_FRAME_RECT_FILTER_CO = "icon_frm_sq_dpgl";
	public const string SPNAME_FRAME_RECT_FILTER_WOLF = "icon_frm_sq_dpgl";
	public const string SPNAME_WARNING_RED = "obj_terop_1";
	public const string SPNAME_WARNING_BLUE = "obj_terop_2";
	/// <summary>
	/// The first two names recur as literals in FORTUNERESULT_STR_ATGAME_SPRITE and
	/// PSYCHICRESULT_STR_ATGAME_SPRITE, and SPNAME_FORTUNE_OOKAMI in the latter, so renaming a
	/// sprite means editing both places.
	/// </summary>
	public const string SPNAME_FORTUNE_HUMAN = "txt_urni_jinrodenai";
	public const string SPNAME_FORTUNE_JINROW = "txt_urni_jinro";
	public const string SPNAME_FORTUNE_HUMAN_KAMO = "txt_urni_jinrodenaikamo";
	public const string SPNAME_FORTUNE_JINROW_KAMO = "txt_urni_jinrokamo";
	public const string SPNAME_FORTUNE_AYASHII = "txt_urni_uranaisippai";
	public const string SPNAME_FORTUNE_OOKAMI = "txt_urni_oookami";
	public const string MSG_GM_TURNACTION_ONLYYOU = "※このメッセージはあなたにしか見えません";
	public const string MSG_GM_TURNACTION_ONLYWOLF = "※このメッセージは人狼にしか見えません";
	public const string MSG_GM_TURNACTION_ONLYINTELIWOLF = "※このメッセージは賢狼にしか見えません";
	public const string MSG_GM_TURNACTION_ONLYPSYCHIC = "※このメッセージは霊媒能力を持つ人にしか見えません";
	public const int ARTICLE_REWARD = -1;

	/// <summary>
	/// Maps a BLOCK_REASON to its numeric id, which does not follow declaration order:
	/// CONTINUOUSCHAT is enum value 1 but id 6, FASCIST is 2 but id 1, FORCEROOMCLOSE is 5 but id
	/// 7. OTHER and any value outside the cases, such as a cast int, give 99, so casting the enum
	/// to int does not give the same number.
	/// </summary>
	public static int BLOCK_REASON_ID(GameConst.BLOCK_REASON reason)
	{
		switch (reason)
		{
		case GameConst.BLOCK_REASON.OTHER:
			return 99;
		case GameConst.BLOCK_REASON.COMMENT_ANNOY:
			return 0;
		case GameConst.BLOCK_REASON.FASCIST:
			return 1;
		case GameConst.BLOCK_REASON.CONTINUOUSCHAT:
			return 6;
		case GameConst.BLOCK_REASON.CHITCHAT:
			return 2;
		case GameConst.BLOCK_REASON.VANDALISM:
			return 3;
		case GameConst.BLOCK_REASON.BAD_NAME:
			return 4;
		case GameConst.BLOCK_REASON.BAD_ICON:
			return 5;
		case GameConst.BLOCK_REASON.FORCEROOMCLOSE:
			return 7;
		}
		return 99;
	}

	/// <summary>
	/// Returns the Japanese label for each listed reason; a value outside the enum gets
	/// string.Empty rather than an exception.
	/// </summary>
	public static string BLOCK_REASON_TEXT(GameConst.BLOCK_REASON reason)
	{
		switch (reason)
		{
		case GameConst.BLOCK_REASON.COMMENT_ANNOY:
			return "迷惑な発言";
		case GameConst.BLOCK_REASON.FASCIST:
			return "利敵行為";
		case GameConst.BLOCK_REASON.CONTINUOUSCHAT:
			return "連投行為";
		case GameConst.BLOCK_REASON.CHITCHAT:
			return "雑談常習";
		case GameConst.BLOCK_REASON.VANDALISM:
			return "荒らし行為";
		case GameConst.BLOCK_REASON.BAD_NAME:
			return "不快なユーザー名";
		case GameConst.BLOCK_REASON.BAD_ICON:
			return "不快なアイコン画像";
		case GameConst.BLOCK_REASON.FORCEROOMCLOSE:
			return "屋敷強制削除";
		case GameConst.BLOCK_REASON.OTHER:
			return "その他";
		default:
			return string.Empty;
		}
	}

	/// <summary>
	/// Declaration order gives COMMENT_ANNOY 0 to OTHER 8; the ids come from BLOCK_REASON_ID, so
	/// reordering members changes their enum values but not those ids.
	/// </summary>
	public enum BLOCK_REASON
	{
		COMMENT_ANNOY,
		CONTINUOUSCHAT,
		FASCIST,
		CHITCHAT,
		VANDALISM,
		FORCEROOMCLOSE,
		BAD_NAME,
		BAD_ICON,
		OTHER
	}

	public enum RULETYPE
	{
		RULEOBJ_NUM,
		RULEOBJ_NUM_SP
	}

	public enum RULE_DEDICATETYPE
	{
		NONE,
		CHARA,
		TALENT
	}

	/// <summary>
	/// Members run 0 to 17 in declaration order, and RULEID_MAX holds their count.
	/// </summary>
	public enum RULEID
	{
		DAYTIME,
		DIFFICULTY,
		NGWORD,
		HOPE_CHARACTER,
		STAMP,
		VOTE_TALK,
		VOTE_SHOW,
		VOTE_SAME_RANDOM,
		VILKATARI,
		SILENT15,
		FORTUNE,
		GUARD_CONTINUITY,
		WATCHER_COMMENT,
		KYOUYUUSYA_TAKEALONG,
		TIME_PASSAGE,
		TOUOBU,
		EXTENTNUM,
		NAVI_COMMENT
	}

	public enum RULE_TIME_PASSAGE
	{
		ALL,
		OVERHALF
	}

	public enum RULE
	{
		OFF,
		ON
	}

	/// <summary>
	/// EASY 0 to ALL 3 line up with the four entries of DIFF_SP and DIFF_STR in the same order.
	/// </summary>
	public enum DIFFICULTY
	{
		EASY,
		NORMAL,
		HARD,
		ALL
	}

	public enum CHARAOPEN
	{
		CLOSE,
		OPEN_NETWORK,
		OPEN_LOCAL,
		OPEN_ALL
	}

	/// <summary>
	/// PUBLIC and TALK are aliases of VILLAGE (1) and WOLF (2); when enum names share a value,
	/// which one ToString returns is not fixed, so either name may show in output.
	/// </summary>
	public enum COM_GROUP
	{
		NONE,
		VILLAGE,
		WOLF,
		GRAVE,
		ALL,
		PUBLIC = VILLAGE,
		TALK = WOLF
	}

	/// <summary>
	/// An implicit value is the member before it plus one, so after DAY = DATE (21) come SET 22,
	/// EACH 23, AGENDA 24 and WARSTART_THEME 25. FREE and COMINGOUT are aliases of TEXT (1) and CO
	/// (3).
	/// </summary>
	public enum COMMENTTYPE
	{
		TEXT = 1,
		STAMP,
		CO,
		STAMP_CHARA,
		STAMP_PLAYER,
		STAMP_USERICON,
		SYSTEM = 11,
		DATE = 21,
		FREE = TEXT,
		COMINGOUT = CO,
		DAY = DATE,
		SET,
		EACH,
		AGENDA,
		WARSTART_THEME
	}

	/// <summary>
	/// COMMEX_EXEC values sit in the low four bits masked by its BIT (15) and COMMEX_TYPE flags in
	/// the high four masked by its BIT (240), so one int holds both: for 18, 18 &amp; 15 = 2 is
	/// SE_SHORTCUT and 18 &amp; 240 = 16 is PLAYSE.
	/// </summary>
	public enum COMMEX_EXEC
	{
		NONE,
		SE_DOOR,
		SE_SHORTCUT,
		SE_EXTENT = 4,
		BIT = 15
	}

	/// <summary>
	/// Each flag is a single bit (16, 32, 64, 128), so several can be OR'd; COMMENT_FLAG reuses 64
	/// and 128.
	/// </summary>
	public enum COMMEX_TYPE
	{
		NONE,
		PLAYSE = 16,
		SYSTEM_VOTE = 32,
		SYSTEM_TURNACTION = 64,
		DESTORY_OUTCLUDE_SHOWUSERID = 128,
		BIT = 240
	}

	/// <summary>
	/// NG_ALL to FREE (0-3) pair with NGWORD_BIT {1, 2, 4, 0} and with NGWORD_STR; FREE's bit is 0,
	/// so AND-ing with it always gives zero.
	/// </summary>
	public enum NGWORD_TYPE
	{
		NG_ALL,
		NG_R12,
		NG_R20,
		FREE
	}

	/// <summary>
	/// After NONE the FROM_ values are powers of two (1, 2, 4, 8), and the last four names are
	/// aliases of them.
	/// </summary>
	public enum CHARADETAIL_FROM
	{
		NONE,
		FROM_SELECT,
		FROM_LOCAL_CHECK,
		FROM_MENU = 4,
		FROM_RESULT = 8,
		CHARY_SELECT = FROM_SELECT,
		COMMENT = FROM_LOCAL_CHECK,
		RULE = FROM_MENU,
		RESULT = FROM_RESULT
	}

	/// <summary>
	/// WIN 1, LOSE 2 and DRAW 4 are separate bits.
	/// </summary>
	public enum GAMERESULT
	{
		WIN = 1,
		LOSE,
		DRAW = 4
	}

	public enum FRAMETYPE
	{
		GM,
		NORMAL,
		AFFIRME,
		THINK,
		WOLF
	}

	/// <summary>
	/// MAX is an alias of RANDOM (2), the largest other value.
	/// </summary>
	public enum FORTUNE_RULE
	{
		NONE,
		EXIST,
		RANDOM,
		MAX = 2
	}

	/// <summary>
	/// ISHUMAN to ISHUMAN_TAIROU are 0-4, the five positions of each FORTUNERESULT_STR_ array; FAIL
	/// is 99 and falls outside them.
	/// </summary>
	public enum FORTUNERESULT
	{
		ISHUMAN,
		ISJINROW,
		DEAD,
		DEAD_SELF,
		ISHUMAN_TAIROU,
		FAIL = 99
	}

	/// <summary>
	/// ISHUMAN, ISJINROW and ISOOKAMI are 0-2, matching the three entries of each
	/// PSYCHICRESULT_STR_ array.
	/// </summary>
	public enum PSYCHICRESULT
	{
		ISHUMAN,
		ISJINROW,
		ISOOKAMI
	}

	/// <summary>
	/// The 12 members, 0-11, match the 12 texts of ATTACKRESULT_STR in order.
	/// </summary>
	public enum ATTACKRESULT
	{
		DEAD,
		NOATTACK,
		ALIVE,
		TAKEALONG_WOLF,
		TOUBOU,
		PSYICHO,
		CHANGE_JINROW,
		SUSPEND_ONCE,
		MIGAWARI,
		TAKEALONG_SELECT,
		DEAD_WITH_SICK,
		ATTACK_BUT_ALIVE
	}

	/// <summary>
	/// TAKEALONG_RANDOM jumps to 3, so 2 has no name and TAKEALONG_RANDOM_NOTWOLF is 4.
	/// </summary>
	public enum VOTERESULT
	{
		DEAD,
		TAKEALONG_SELECT,
		TAKEALONG_RANDOM = 3,
		TAKEALONG_RANDOM_NOTWOLF
	}

	/// <summary>
	/// Evening deaths use 10-20 and night deaths 30-49, with DAYOVER 99; keeping a new member
	/// inside its block keeps comparisons against DEAD_EVENING and DEAD_NIGHT meaningful. The names
	/// at the end are aliases: DEAD_KOIBITO is 16 and DEAD_MORNING_KOIBITO 39.
	/// </summary>
	public enum DEADTYPE
	{
		ALIVE,
		DEAD_EVENING = 10,
		TOTU,
		VOTE,
		DAYDEAD,
		TAKEALONG_RANDOM,
		TAKEALONG_KURONEKO,
		ZISATU_KOIBITO_EVENING,
		TAKEALONG_ZYOOU_EVENING,
		ZISATU_KYOUYUU_EVENING,
		ZISATU_HAITOKU_EVENING,
		TAKEALONG_WARA,
		DEAD_NIGHT = 30,
		WOLF,
		CURSE,
		ZISATU_HAITOKU_NIGHT,
		TAKEALONG_WOLF,
		DEADBYSTEAL,
		WANA,
		TOUBOU,
		PSYCHO,
		ZISATU_KOIBITO_NIGHT,
		TAKEALONG_ZYOOU_NIGHT,
		PRESENT_ALL,
		MURDER,
		NOTHEME,
		POISON_DRAG,
		BITE_OWNER,
		NEEDLE_TWICE,
		SUSPENDED,
		ZISATU_KYOUYUU_NIGHT,
		TOUBOU_NOCHOOSE,
		DAYOVER = 99,
		DEAD_KOIBITO = ZISATU_KOIBITO_EVENING,
		DEAD_ZYOOU = TAKEALONG_ZYOOU_EVENING,
		DEAD_KAIKETU = ZISATU_KYOUYUU_EVENING,
		DEAD_HAITOKU = ZISATU_HAITOKU_EVENING,
		DEAD_MORNING_HAITOKU = ZISATU_HAITOKU_NIGHT,
		DEAD_MORNING_KOIBITO = ZISATU_KOIBITO_NIGHT,
		DEAD_MORNING_ZYOOU = TAKEALONG_ZYOOU_NIGHT,
		DEAD_MORNING_KAIKETU = ZISATU_KYOUYUU_NIGHT
	}

	public enum SUSPENDDEADSTATUS
	{
		NONE,
		RESERVE,
		SUSPEND,
		SUSPENDED,
		REVIVAL_OTHER
	}

	public enum PANYACOM
	{
		NONE,
		ALIVE,
		DEAD
	}

	/// <summary>
	/// After KIZOKU (4) the values skip 5-8 to JINROWANDSASAYAKI (9) and YOUKOKOGITUNE (10).
	/// </summary>
	public enum SEEOTHER
	{
		JINROW = 1,
		KYOUYU,
		YOUKO,
		KIZOKU,
		JINROWANDSASAYAKI = 9,
		YOUKOKOGITUNE = 10
	}

	public enum ADDWIN
	{
		NONE,
		WIN_EXECUTE,
		WIN_ATTACKED,
		WIN_DEATH,
		WIN_ALIVE
	}

	public enum EXWIN
	{
		NONE,
		ALIVE,
		DEAD_KIZOKU
	}

	/// <summary>
	/// Holds one inner array for each COM_GROUP value from NONE (0) to ALL (4), in that order,
	/// growing from empty to VILLAGE, WOLF and GRAVE. The outer field is readonly, but the arrays
	/// inside can still be written.
	/// </summary>
	public static readonly GameConst.COM_GROUP[][] COM_GROUP_LOADLISTS = new GameConst.COM_GROUP[][]
	{
		new GameConst.COM_GROUP[0],
		new GameConst.COM_GROUP[]
		{
			GameConst.COM_GROUP.VILLAGE
		},
		new GameConst.COM_GROUP[]
		{
			GameConst.COM_GROUP.VILLAGE,
			GameConst.COM_GROUP.WOLF
		},
		new GameConst.COM_GROUP[]
		{
			GameConst.COM_GROUP.VILLAGE,
			GameConst.COM_GROUP.GRAVE
		},
		new GameConst.COM_GROUP[]
		{
			GameConst.COM_GROUP.VILLAGE,
			GameConst.COM_GROUP.WOLF,
			GameConst.COM_GROUP.GRAVE
		}
	};

	/// <summary>
	/// Same order as NGWORD_TYPE: NG_ALL 1, NG_R12 2, NG_R20 4, FREE 0.
	/// </summary>
	public static readonly int[] NGWORD_BIT = new int[]
	{
		1,
		2,
		4,
		0
	};

	/// <summary>
	/// Holds 27 entries, the number of TALENT_MASTER values from NONE (0) to FORTUNE_FOX (26).
	/// Unlike the readonly tables, this field can be reassigned at run time.
	/// </summary>
	public static string[] TALENT_STR_MESSAGE = new string[]
	{
		"一番人狼だと思うプレイヤーを選んでください",
		"一人だけ襲撃する事が出来ます",
		"一人だけ人狼かどうかを占う事が出来ます",
		"処刑されたプレイヤーが人狼かどうかを確認する事が出来ます",
		"一人だけ人狼の襲撃から護る事が出来ます",
		"一度だけ役職を盗む事が出来ます",
		"一人だけ人狼の襲撃から護る事が出来ます",
		"逃亡先を選択する事が出来ます",
		"一人だけ役職を知る事が出来ます",
		"一度だけ自分以外の誰かを聖なる力で護る事が出来ます",
		"一度だけ自分を聖なる力で護る事が出来ます",
		"一度だけ指定した一人を暗殺する事が出来ます",
		"一人だけ道連れにする事が出来ます",
		"一人だけ役職を知る事が出来ます",
		"一人だけ人狼に仕立て上げる事が出来ます",
		"一人だけ感染させる事が出来ます",
		"一人だけにプレゼントを贈る事が出来ます",
		"一定回数、毒薬もしくは蘇生薬を使用する事が出来ます",
		"一度だけ「仮死」状態になる事ができます",
		"一人だけ襲撃する事が出来ます",
		"一人だけ飼い主にする事が出来ます",
		"一人だけ人狼かどうかを占う事が出来ます",
		"一人だけ取りつく事が出来ます",
		"一人だけ注射する事が出来ます",
		"一人だけ襲撃する事が出来ます",
		"一度だけ一晩で二人襲撃する事が出来ます",
		"一人だけ人狼かどうかを占う事が出来ます"
	};

	/// <summary>
	/// Holds 28 entries, one more than TALENT_STR_MESSAGE, with string.Empty at index 3; each other
	/// entry starts with a Japanese particle, so it reads as the end of a sentence.
	/// </summary>
	public static string[] TALENT_STR_CONFIRM = new string[]
	{
		"が人狼だと思いますか？",
		"を襲撃しますか？",
		"を占いますか？",
		string.Empty,
		"を護衛しますか？",
		"から\n役職を盗みますか？",
		"の場所に\n罠を設置しますか？",
		"の場所に\n逃げ込みますか？",
		"を占いますか？",
		"に\n聖なる護りを発動しますか？",
		"に\n聖なる護りを発動しますか？",
		"を暗殺しますか？",
		"を道連れにしますか？",
		"を占いますか？",
		"を人狼に仕立てますか？",
		"を感染させますか？",
		"に\nプレゼントを贈りますか？",
		"に薬を使用しますか？",
		"を襲撃しますか？",
		"を襲撃しますか？",
		"を飼い主にしますか？",
		"を占いますか？",
		"を指定しますか？",
		"に注射しますか？",
		"を襲撃しますか？",
		"を襲撃しますか？",
		"を占いますか？",
		"が人狼だと思いますか？"
	};

	public static string[] GROUP_STR = new string[]
	{
		"その他",
		"市民陣営",
		"人狼陣営",
		"妖狐陣営",
		"恋人陣営",
		"ゾンビ陣営"
	};

	/// <summary>
	/// Index 0 is empty, so only indexes 1-3 carry text.
	/// </summary>
	public static string[] ALIVEGROUP_STR = new string[]
	{
		string.Empty,
		"市民として数える",
		"人狼として数える",
		"数えない"
	};

	public static string[] ATTACKRESULT_STR = new string[]
	{
		"死亡",
		"襲撃されない",
		"死なない",
		"死亡\n※人狼一人を道連れにする",
		"死なない\n※逃亡先が襲撃されたら死亡",
		"死なない\n※人狼が一人死亡",
		"人狼に変化する",
		"一度だけ仮死状態になる",
		"死亡\nただし、奴隷が生きていた場合身代わりにさせる",
		"死亡\n※一人だけ道連れにできる",
		"死亡\n※次の夜に人狼は行動できない",
		"1度目の襲撃を受けても死亡せず\n2度目の襲撃で死亡"
	};

	/// <summary>
	/// ATINFO, ATGAME and ATGAME_SPRITE each hold five entries, so any FORTUNERESULT except FAIL
	/// can index all three.
	/// </summary>
	public static string[] FORTUNERESULT_STR_ATINFO = new string[]
	{
		"人狼でない",
		"人狼である",
		"人狼でない\n※だたし、呪殺される",
		"人狼でない\n※占い師が死亡する",
		"人狼でない"
	};

	public static string[] FORTUNERESULT_STR_ATGAME = new string[]
	{
		"人狼でない",
		"人狼",
		"人狼でない",
		"人狼でない",
		"人狼でない"
	};

	/// <summary>
	/// Entries 0, 2, 3 and 4 share one sprite name, so only ISJINROW draws a different image.
	/// </summary>
	public static string[] FORTUNERESULT_STR_ATGAME_SPRITE = new string[]
	{
		"txt_urni_jinrodenai",
		"txt_urni_jinro",
		"txt_urni_jinrodenai",
		"txt_urni_jinrodenai",
		"txt_urni_jinrodenai"
	};

	public static string[] PSYCHICRESULT_STR = new string[]
	{
		"人狼でない",
		"人狼である",
		"大狼である"
	};

	public static string[] PSYCHICRESULT_STR_ATGAME = new string[]
	{
		"人狼でない",
		"人狼",
		"大狼"
	};

	/// <summary>
	/// Entry 2 is the same name as SPNAME_FORTUNE_OOKAMI.
	/// </summary>
	public static string[] PSYCHICRESULT_STR_ATGAME_SPRITE = new string[]
	{
		"txt_urni_jinrodenai",
		"txt_urni_jinro",
		"txt_urni_oookami"
	};

	public static readonly string[] DIFF_SP = new string[]
	{
		"easy",
		"normal",
		"hard",
		"all"
	};

	public static readonly string[] DIFF_STR = new string[]
	{
		"初心者",
		"中級者",
		"上級者",
		"誰でも"
	};

	public static readonly string[] NGWORD_STR = new string[]
	{
		"目上相手",
		"一般",
		"友達",
		"フリー"
	};

	/// <summary>
	/// Lists EVE_GMCOM_ENTERROOM (12), LEAVEROOM (13), ENTERWATCHER (14), LEAVEWATCHER (18),
	/// EVE_SYSTEM_SHORTCUT (21), EVE_SYSTEM_EXTENT (22) and EVE_NEXT_TURN (19) as bare numbers, so
	/// renumbering any of those constants does not update this list.
	/// </summary>
	public static readonly int[] EVE_deleteSoonReceived = new int[]
	{
		12,
		13,
		14,
		18,
		21,
		22,
		19
	};

	public static readonly float[][] POS = new float[][]
	{
		new float[]
		{
			257f,
			-380f
		}
	};

	public static readonly float[][] SCA = new float[][]
	{
		new float[]
		{
			0.3f,
			0.3f
		}
	};

	/// <summary>
	/// Read as COLOR[COLOR_BG_*][R/G/B], for example COLOR[COLOR_BG_NIGHT][B] is 0.3125; every
	/// component lies in 0-1, the range of Unity's Color.
	/// </summary>
	public static readonly float[][] COLOR = new float[][]
	{
		new float[]
		{
			0.375f,
			0.258f,
			1f
		},
		new float[]
		{
			0.8125f,
			0.375f,
			0.25f
		},
		new float[]
		{
			0.0625f,
			0.125f,
			0.3125f
		}
	};

	/// <summary>
	/// Holds 57 entries: index 0 is empty and 1-56 hold one name each, so an index above 56 throws.
	/// </summary>
	public static readonly string[] SPNAME_CHARATEXT = new string[]
	{
		string.Empty,
		"txt_yk_shimin",
		"txt_yk_jinro",
		"txt_yk_uranaishi",
		"txt_yk_reinosya",
		"txt_yk_karyudo",
		"txt_yk_kyojin",
		"txt_yk_futago",
		"txt_yk_yoko",
		"txt_yk_panya",
		"txt_yk_kyosinsya",
		"txt_yk_haitokusya",
		"txt_yk_teruterubozu",
		"txt_yk_butaotoko",
		"txt_yk_junkyosya",
		"txt_yk_koumoriotoko",
		"txt_yk_ookami",
		"txt_yk_nekomata",
		"txt_yk_kaito",
		"txt_yk_okamitsuki",
		"txt_yk_wanashi",
		"txt_yk_tobosya",
		"txt_yk_saiko",
		"txt_yk_koibito",
		"txt_yk_kenjya",
		"txt_yk_norowareshimono",
		"txt_yk_shityo",
		"txt_yk_uranaishinodeshi",
		"txt_yk_akazukin",
		"txt_yk_kizoku",
		"txt_yk_dorei",
		"txt_yk_seisyokusya",
		"txt_yk_miko",
		"txt_yk_ansatsusya",
		"txt_yk_dokusaisya",
		"txt_yk_waraningyo",
		"txt_yk_joou",
		"txt_yk_yojutsushi",
		"txt_yk_okamisyounen",
		"txt_yk_kuroneko",
		"txt_yk_kenro",
		"txt_yk_jozetsunajinro",
		"txt_yk_zonbi",
		"txt_yk_santa",
		"txt_yk_byounin",
		"txt_yk_majo",
		"txt_yk_banken",
		"txt_yk_niseuranaishi",
		"txt_yk_tyouro",
		"txt_yk_ikiryo",
		"txt_yk_isya",
		"txt_yk_jinrokira",
		"txt_yk_yomigaerujinro",
		"txt_yk_nouarujinro",
		"txt_yk_sasayakukyojin",
		"txt_yk_goyokunajinro",
		"txt_yk_kogitsune"
	};

	/// <summary>
	/// Index 0 is empty and 1-8 hold help texts with embedded line breaks.
	/// </summary>
	public static readonly string[] OPTION_HELP = new string[]
	{
		string.Empty,
		"ヘルプページを表示します。\nわからないことがあれば、まずはこちらをご確認ください。",
		"ゲーム中に流れている音楽を鳴らすかどうかを設定できます。",
		"ゲーム中に流れる効果音を鳴らすかどうかを設定できます。",
		"お持ちの端末を振動をさせるかどうかを設定します。\n※振動機能のついていない端末では振動しません。",
		"プッシュ通知を有効にすると、友達対戦を行う際に友達に招待の通知を送ることができます。\n\n友達対戦で部屋を作成した後、通知を送りたい友達を選択して通知を送信します。\n\nただし以下の場合には、友達に通知が届きません。\n・友達のOSバージョンが、プッシュ通知に対応していない場合\n・友達のアプリバージョンが、プッシュ通知に対応していない場合\n・友達が端末の設定で、プッシュ通知の許可をしていない場合\n・友達がアプリの設定で、プッシュ通知の許可をしていない場合\n・友達がiOSでアプリを明示的に終了している場合",
		"他の端末へ「人狼ジャッジメント」のデータを引っ越す際に必要なコードを発行します\nアプリの初回起動時にタイトル画面に引継ぎのボタンが表示されます。\nボタンをタップしてユーザ名、お客様コードを入力してください。\n引継ぎをすると最後にサーバーにセーブしたデータに復元されます。\n引継ぎ出来ない時は「お問い合わせ」よりサポートまでお問い合わせください。",
		"データを初期化します。\n初期化して、新しくはじめると以前のデータに戻せなくなりますので、ご注意ください。\nお客様コードを使用しても元に戻すことは出来ません。",
		"サポートに問い合せメールを送ります。\nメールに書かれている情報を消さずにお送りください。\n※携帯電話の迷惑メール受信設定などを行っておりますと返信メールが受け取れないことがございます。「support.example」からのメールを受け取れるように設定してください。"
	};

	public enum OS
	{
		ALL,
		ANDROID,
		IOS
	}

	/// <summary>
	/// Numbers fall in bands: 10 and 100-127 for choices, 201-242 for outcomes, 301-399 from CO to
	/// DAYOVER, 401-403 local, 999 RESULT. Unvalued members take the previous value plus one, so
	/// EXECUTION 201 gives RADE_WOLF 202 and CURSE 204; inserting inside such a run renumbers the
	/// rest of it and the ROOMLOG_EVENT members defined from them.
	/// </summary>
	public enum ACTION
	{
		SELECT_PLAYER = 100,
		SELECT_CHARACTER = 10,
		VOTE = 101,
		RADE = 102,
		DIVINE = 103,
		GUARD = 105,
		STEAL = 106,
		WANA = 107,
		TOUBOU = 108,
		KENJA = 109,
		OUTBREAK = 110,
		PRESENT = 111,
		TAKEALONG = 112,
		WITCH_POISON = 113,
		WITCH_RAISE = 114,
		DOG_SELECTOWNER = 115,
		DOG_BITEOWNER = 116,
		FORTUNE_FAKE = 117,
		NEEDLE = 118,
		WOLF_RIVIVE_FAKE = 119,
		WOLF_TALENTED_SILENT = 120,
		FORTUNE_FOX = 121,
		WRAITH = 122,
		HOLYGUARD_SET = 123,
		MIKOGUARD_SET = 124,
		MURDER = 125,
		YOUJUTU = 126,
		LIEWOLF = 127,
		EXECUTION = 201,
		RADE_WOLF,
		TOTU,
		CURSE,
		ZISATU_HAITOKU = 206,
		TAKEALONG_WOLF,
		KAITOU,
		WANADEAD,
		DEADBYTOUBOU = 211,
		PSYCHO,
		ZISATU_KOIBITO,
		TAKEALONG_ZYOOU,
		CHANGEWOLF,
		PRESENT_ALL,
		SUSPEND_ONCE,
		DEADBYSTEAL,
		HOLYGUARD_INVOKE = 220,
		DEAD_MURDER = 221,
		TAKEALONG_KURONEKO = 223,
		TAKEALONG_WARA,
		MIGAWARI,
		MIKOGUARD_INVOKE = 227,
		NOTHEME = 229,
		SICK,
		DRAG_POISON,
		DRAG_RAISE,
		BITE_OWNER,
		NEEDLE_TWICE,
		TAKEALONG_RANDOM,
		SUSPENDED,
		ATTACK_BUT_ALIVE,
		CHANGE_FORTUNE,
		RIVIVE,
		ZISATU_KYOUYUU,
		SANTA_WIN,
		TOUBOU_NOCHOOSE,
		CO = 301,
		ZITAN = 311,
		ZITAN_CANCEL = 312,
		ZIEN = 321,
		ZIEN_CANCEL = 322,
		DAYOVER = 399,
		LOCAL_DOUBT_WOLF = 401,
		NOUSE,
		LOCAL_ATTEND_WOLF = 403,
		RESULT = 999
	}

	public enum ROOMEXITMODE
	{
		NONE,
		TO_TITLE,
		TO_LOBBY,
		TO_LOCAL_RETRY,
		FORCE_CLOSE
	}

	public enum ROOMSTATUS
	{
		ALL,
		LOBBY,
		CLOSED = 9,
		PLAYNOW = 10,
		GAMEEND = 20
	}

	/// <summary>
	/// NETWORK (31) is declared after LOG (91), so declaration order is not numeric order;
	/// FRIEND_LIST and FRIEND_KEYWORD take 11 and 12.
	/// </summary>
	public enum GAMEMODE
	{
		NONE,
		WORLD,
		FRIEND = 10,
		FRIEND_LIST,
		FRIEND_KEYWORD,
		LOCAL = 21,
		LOG = 91,
		NETWORK = 31,
		ALL = 99
	}

	/// <summary>
	/// NOT is an alias of NONE (0).
	/// </summary>
	public enum FRIEND_STATUS
	{
		NONE,
		CANCEL,
		CANCELED,
		APPLY = 5,
		APPLIED,
		REACH = 10,
		SELF = 99,
		NOT = NONE
	}

	/// <summary>
	/// EACH is 3, the OR of BLOCKING (1) and BLOCKED (2), so a bit test for either also matches
	/// EACH.
	/// </summary>
	public enum BLOCK_STATUS
	{
		NONE,
		BLOCKING,
		BLOCKED,
		EACH
	}

	public enum SHOP
	{
		LIFE = 1,
		CHARA
	}

	public enum ITEMID
	{
		LIFE = 1,
		ROLE = 9,
		ROLE_SET
	}

	public enum NAME_STATUS
	{
		NONE,
		APPLY,
		OK = 10,
		NG,
		HOLD = 20
	}

	/// <summary>
	/// FIRST is an alias of NONE (0), and NG_LITTLE takes 12 after NG.
	/// </summary>
	public enum ICON_STATUS
	{
		NONE,
		APPLY,
		OK = 10,
		NG,
		NG_LITTLE,
		FIRST = NONE
	}

	public enum MST_CHARA_MAXJOINTYPE
	{
		COUNT = 1,
		CALC,
		CALC_PAIR
	}

	/// <summary>
	/// Values form groups: 0-21 with 5 and 18 unnamed, 31, 41, 51-52, 101, results from 150 and
	/// messages from 161 to 172. RESULT_YOUJUTU_BUT_DEAD and RESULT_KENJA_BUT_DEAD are set to 152
	/// and 153, the values of RESULT_YOUJUTU and RESULT_KENJA, so each pair is one value and
	/// RESULT_PANYA follows as 154.
	/// </summary>
	public enum EXTALENTKEY
	{
		STEAL_STAGE,
		STEAL,
		CHANGE_JINROW,
		OUTBREAK,
		PRESENT,
		CHANGE_FORTUNE = 6,
		SUSPEND_DEAD,
		REVIVAL,
		REVIVAL_RESERVE,
		HOLYGUARD_SET,
		HOLYGUARD_INVOKE,
		LIEWOLF,
		CURSE_WARANINGYOU,
		MIKOGUARD_SET,
		MIKOGUARD_INVOKE,
		SICK,
		SELECT_DOGOWNER,
		ATTACK_BUT_ALIVE = 19,
		NEEDLE,
		WRAITH_SET,
		PRESENT_WIN = 31,
		WRAITH_COPY = 41,
		WARANIGYOU_EXEC = 51,
		HOLYGUARD_SET_AGAIN = 52,
		ELDER_DEAD = 101,
		RESULT_RADE = 150,
		RESULT_FORTUNE,
		RESULT_YOUJUTU,
		RESULT_YOUJUTU_BUT_DEAD = 152,
		RESULT_KENJA,
		RESULT_KENJA_BUT_DEAD = 153,
		RESULT_PANYA,
		RESULT_FAKE_FORTUNE,
		RESULT_PSYCHIC,
		RESULT_KENROW,
		RESULT_FOX_FORTUNE,
		MSG_POISON = 161,
		MSG_RIVIVE,
		MSG_BITEOWNER,
		MSG_GUARD,
		MSG_WANA,
		MSG_TOUBOU,
		MSG_ANSATU,
		MSG_NEEDLE,
		GEKIZO,
		MANEKI,
		STAR_HACK,
		RECOVER_SUSPENDED_AKAZUKIN,
		RECOVER_SUSPENDED_AKAZUKIN_USED_WARING_NOROI
	}

	/// <summary>
	/// WOLF_ALL is -3; NONE to FORTUNE_FOX run 0-26 without gaps, and VILLAGE and WOLF_NORMAL are
	/// aliases of NONE and WOLF.
	/// </summary>
	public enum TALENT_MASTER
	{
		WOLF_ALL = -3,
		NONE = 0,
		WOLF,
		FORTUNE,
		PSYCHIC,
		GUARD,
		STEAL,
		WANA,
		TOUBOU,
		KENJA,
		HOLYGUARD,
		MIKOGUARD,
		MURDER,
		TAKEALONG,
		YOUJUTU,
		LIEWOLF,
		OUTBREAK,
		PRESENT,
		WITCH,
		WOLF_RIVIVE,
		WOLF_INTELI,
		DOG,
		FORTUNE_FAKE,
		WRAITH,
		NEEDLE,
		WOLF_TALENTED,
		WOLF_GREED,
		FORTUNE_FOX,
		VILLAGE = NONE,
		WOLF_NORMAL = WOLF
	}

	/// <summary>
	/// Many names share a number: EXECUTE and RADE are 0, DAYDEAD and ATTACK 1, TOTU and DEAD_DAY
	/// 2, HOLYGUARD_SET and MIKOGUARD_SET 22, and FORTUNE through SUSPEND_DEAD all 25. Messages
	/// with equal numbers tie, and nothing here orders them.
	/// </summary>
	public enum PRIOIRY_GMMSG
	{
		EXECUTE,
		DAYDEAD,
		TOTU,
		RADE = 0,
		ATTACK,
		DEAD_DAY = 2,
		DEAD_OTHER = 11,
		PSYCHIC = 21,
		HOLYGUARD_SET,
		MIKOGUARD_SET = 22,
		STEAL = 24,
		FORTUNE,
		LIEWOLF = 25,
		SICKWOLF = 25,
		DOGOWNER = 25,
		WRAITH_SET = 25,
		ATTACK_BUT_ALIVE = 25,
		WITCH = 25,
		GUARD = 25,
		WANA = 25,
		TOUBOU = 25,
		ANSATU = 25,
		NEEDLE = 25,
		SUSPEND_DEAD = 25,
		ZOMBIE = 31,
		SANTA,
		CHANGE = 41,
		WRAITH_COPY = 42,
		HOLYGUARD_INVOKE = 81,
		MIKOGUARD_INVOKE,
		RIVIVE = 91,
		WIN_SANTA = 101,
		PANYA = 111,
		THEME = 112
	}

	/// <summary>
	/// Room log event ids. They are the GameConst.ACTION ids of the same choices, so the room log
	/// and the TurnChecker log read alike.
	/// </summary>
	public enum ROOMLOG_EVENT
	{
		/// <summary>
		/// FIRST_CHARACTER is 10 and FIRST_PLAYER 100, so declaration order here is not numeric
		/// order.
		/// </summary>
		FIRST_CHARACTER = ACTION.SELECT_CHARACTER,
		FIRST_PLAYER = ACTION.SELECT_PLAYER,
		VOTE = ACTION.VOTE,
		TALENT_WOLF = ACTION.RADE,
		TALENT_FORTUNE = ACTION.DIVINE,
		TALENT_GUARD = ACTION.GUARD,
		TALENT_STEAL = ACTION.STEAL,
		TALENT_WANA = ACTION.WANA,
		TALENT_TOUBOU = ACTION.TOUBOU,
		TALENT_KENJA = ACTION.KENJA,
		TALENT_HOLYGUARD = ACTION.HOLYGUARD_SET,
		TALENT_MIKOGUARD = ACTION.MIKOGUARD_SET,
		TALENT_MURDER = ACTION.MURDER,
		TALENT_TAKEALONG = ACTION.TAKEALONG,
		TALENT_YOUJUTU = ACTION.YOUJUTU,
		TALENT_LIEWOLF = ACTION.LIEWOLF,
		TALENT_OUTBREAK = ACTION.OUTBREAK,
		TALENT_PRESENT = ACTION.PRESENT,
		TALENT_WITCH_POISON = ACTION.WITCH_POISON,
		TALENT_WITCH_RAISE = ACTION.WITCH_RAISE,
		TALENT_DOG_OWNER = ACTION.DOG_SELECTOWNER,
		TALENT_DOG_BITE = ACTION.DOG_BITEOWNER,
		TALENT_FORTUNE_FAKE = ACTION.FORTUNE_FAKE,
		TALENT_NEEDLE = ACTION.NEEDLE,
		TALENT_WOLF_RIVIVE_FAKE = ACTION.WOLF_RIVIVE_FAKE,
		TALENT_WOLF_TALENTED_SILENT = ACTION.WOLF_TALENTED_SILENT,
		TALENT_FORTUNE_FOX = ACTION.FORTUNE_FOX,
		TALENT_WRAITH = ACTION.WRAITH,
		LOCAL_DOUBT_WOLF = ACTION.LOCAL_DOUBT_WOLF,
		/// <summary>
		/// LOCAL_NOUSE takes ACTION.NOUSE, an implicit 402 that moves if a member is inserted after
		/// ACTION.LOCAL_DOUBT_WOLF.
		/// </summary>
		LOCAL_NOUSE = ACTION.NOUSE,
		LOCAL_ATTEND_WOLF = ACTION.LOCAL_ATTEND_WOLF
	}

	/// <summary>
	/// Stamp groups: 0 is no group (StampController), 2-4 are the lists Stamp draws, and groups from
	/// CHARACTER_ID on are the master's stamp sets, sent as plain stamps.
	/// </summary>
	public enum STAMPGROUP
	{
		/// <summary>
		/// Members 1-4 have the same numbers as STAMP_GROUP_TEMPORARY to STAMP_GROUP_USER;
		/// LOCAL_GOOD is an alias of CHARACTER_ID (10), one below STAMP_GROUP_OROGINAL (11).
		/// </summary>
		FROM_HISTORY = 1,
		CHARACTER_HEADER,
		PLAYER_RECEIVE,
		REMOTE_RECEIVE,
		CHARACTER_ID = 10,
		LOCAL_GOOD = CHARACTER_ID
	}

	/// <summary>
	/// Win groups, as they stand in winGroupIds: 1 village, 2 wolf, 3 fox, 4 lovers, 5 zombie and
	/// 201 for a game that nobody won.
	/// </summary>
	public enum ROLE_GROUP
	{
		/// <summary>
		/// The numbers equal GROUP_VILLAGE to GROUP_ZONBIE and DRAW.
		/// </summary>
		MURABITO = 1,
		SYOUNYUSHA = 2,
		MUSUME = 3,
		KOIBITO = 4,
		ZYUSNSYA = 5,
		JUZINRO = 201
	}

	public enum ROOMEVENT_CHECK
	{
		START_GAME,
		PROLOG_LEADER,
		PROLOG_SELF
	}

	public enum GAMEROLE
	{
		VILLAGE = 1,
		WOLF,
		MOB
	}

	public enum TRIGGERRESULT
	{
		NONE,
		YES
	}

	/// <summary>
	/// Comment exParam flags; the same bits as COMMEX_TYPE.
	/// </summary>
	public enum COMMENT_FLAG
	{
		/// <summary>
		/// Both 64 and 128 lie inside COMMEX_TYPE.BIT (240), so masking a value with it keeps these
		/// flags.
		/// </summary>
		SHOW_IN_PREPARE = COMMEX_TYPE.SYSTEM_TURNACTION,
		INTERRUPTION = COMMEX_TYPE.DESTORY_OUTCLUDE_SHOWUSERID
	}

	public enum COM_TYPE
	{
		ENTER,
		EXIT
	}

	/// <summary>
	/// Character ids of the werewolf and the madman, read as ints.
	/// </summary>
	public static class CHARA_ID
	{
		/// <summary>
		/// MADMAN (6) has no CHARAID_ constant above, though SPNAME_CHARATEXT has an entry at 6;
		/// WEREWOLF follows CHARAID_WOLF and so is 2.
		/// </summary>
		public const int MADMAN = 6;
		public const int WEREWOLF = CHARAID_WOLF;
	}

	public enum CHARACTER
	{
		/// <summary>
		/// BAKER (9) and TALKATIVE_WOLF (41) equal CHARAID_PANYA and CHARAID_OVERTALKWOLF.
		/// </summary>
		BAKER = 9,
		TALKATIVE_WOLF = 41
	}

	public enum CHARA
	{
		/// <summary>
		/// MADMAN_HIDE is 41, the same number as CHARACTER.TALKATIVE_WOLF and CHARAID_OVERTALKWOLF,
		/// not CHARA_ID.MADMAN (6).
		/// </summary>
		MADMAN_HIDE = 41
	}

	public enum CM_TYPE
	{
		/// <summary>
		/// NORMAL is 1, the value of COMMENTTYPE.TEXT.
		/// </summary>
		NORMAL = COMMENTTYPE.TEXT
	}
}
