/*
 * Maps each label ID to a sprite name and a fallback text string, stored in one static dictionary
 * that callers index by ID. The enum supplies the keys and the nested class holds each pair. The
 * table is built once, when the class is first used. Some IDs are aliases that share another
 * member's value, so they resolve to that member's entry and need no row of their own.
 */
using System.Collections.Generic;

/// <summary>
/// Holds only data: the enum, the record type and the lookup table, with no methods of its own.
/// </summary>
public class GraphicTextMap {
	/// <summary>
	/// A member without an explicit value takes the previous value plus one, so inserting or
	/// reordering a member renumbers everything after it. For example, DEV_OPTION_USERID is
	/// currently 8, because OPTION_BGM starts at 0 and seven members come between them.
	/// </summary>
	public enum ID {
		NONE = 0,
		/// <summary>
		/// NONE and OPTION_BGM are both 0, so they are the same key. The table lists that entry
		/// once, under NONE. A second row under OPTION_BGM would be a duplicate Add, which throws
		/// while the static table is being built and leaves the whole class unusable.
		/// </summary>
		OPTION_BGM = 0,
		OPTION_SE,
		OPTION_HELP,
		OPTION_USERCODE,
		OPTION_VIB,
		OPTION_PUSH,
		OPTION_INITDATA,
		OPTION_TOIAWASE,
		DEV_OPTION_USERID,
		DEV_OPTION_ROLE_OPENALL,
		DEV_OPTION_LIFE_HEALALL,
		DEV_OPTION_LIFE_SET1,
		DEV_OPTION_LIFE_SET0,
		DEV_OPTION_REVIEW_RESET,
		DEV_OPTION_AD_IS_OPEN,
		DEV_OPTION_AD_BANNER_HIDE,
		DEV_OPTION_SCREENSIZE,
		DEV_OPTION_IAB_SKIP_RECEIPT,
		DEV_OPTION_IAB_TIMEOUT,
		DEV_OPTION_IAB_ERR,
		DEV_OPTION_IAB_INIT,
		DEV_OPTION_RES_DL,
		DEV_OPTION_BOOTSCENE,
		DEV_OPTION_AD_AND_ERROR,
		DEV_OPTION_NG_CLEAR,
		BUTTON_ON,
		BUTTON_OFF,
		BUTTON_OPEN,
		BUTTON_CLOSE,
		BUTTON_CONFIRM,
		BUTTON_INIT,
		BUTTON_PROGRESS,
		BUTTON_BACK,
		BUTTON_TALKING,
		BUTTON_YES,
		BUTTON_NO,
		BUTTON_TITLE,
		BUTTON_OK,
		BUTTON_QUIT,
		BUTTON_TOIAWASE,
		BUTTON_STORE,
		BUTTON_HELP,
		BUTTON_START,
		BUTTON_RECORD,
		BUTTON_RECORD_FRIEND,
		BUTTON_WATCH,
		BUTTON_SAVE,
		BUTTON_CREATE,
		BUTTON_INROOM,
		BUTTON_NEXT,
		BUTTON_DELETE,
		BUTTON_FRIEND_APPLY,
		BUTTON_FRIEND_ACCEPT,
		BUTTON_FRIEND_RESERVE,
		BUTTON_FRIEND_CANCEL_APPLY,
		BUTTON_FRIEND_CANCEL_RELEASE,
		BUTTON_BLOCK,
		BUTTON_BLOCK_CANCEL,
		BUTTON_LOBBY_PROGRESS_ROOM,
		BUTTON_LOBBY_PROGRESS_WATCH,
		BUTTON_ROOM_TALENT_OK,
		BUTTON_ROOM_TALENT_KAGO,
		BUTTON_ROOM_TALENT_MURDER,
		BUTTON_ROOM_TALENT_RAID,
		BUTTON_ROOM_TALENT_BITE,
		BUTTON_ROOM_TALENT_WOLF_SILENT,
		BUTTON_ROOM_TALENT_WOLR_RIVIVE_FAKE,
		BUTTON_ROOM_TALENT_WITCH_POISON,
		BUTTON_ROOM_TALENT_WITCH_RAISE,
		BUTTON_ROOM_TALENT_NOUSE,
		BUTTON_ROOM_TALENT_WOLF_GOUYOKU,
		DEV_BUTTON_EXEC,
		DEV_BUTTON_COPY,
		DEV_BUTTON_HEAL,
		/// <summary>
		/// These aliases reuse existing values instead of creating new ones, so DATA[ID.OK] returns
		/// the BUTTON_OK entry and DATA[ID.lobby_rooms] returns the BUTTON_CREATE entry; a table
		/// row for an alias would be a duplicate key. A new implicit member added after
		/// lobby_create5 would take BUTTON_NEXT's value plus one, which is the same value as
		/// BUTTON_DELETE.
		/// </summary>
		OK = BUTTON_OK,
		ID_BTN_NEXT = BUTTON_NEXT,
		SELECT_BTN_PROGRESS = BUTTON_PROGRESS,
		SELECT_BTN_GRAVE = BUTTON_TALKING,
		detail_back = BUTTON_BACK,
		lobby_rooms = BUTTON_CREATE,
		lobby_create5 = BUTTON_NEXT,
	}

	/// <summary>
	/// Pairs a sprite name with a text string for one ID. The rows for DEV IDs carry an empty
	/// sprite name and only text.
	/// </summary>
	public class GraphicsTextData {
		/// <summary>
		/// A sprite name can belong to more than one ID. BUTTON_OK shares a sprite with
		/// BUTTON_ROOM_TALENT_OK, and BUTTON_ROOM_TALENT_WOLF_SILENT shares one with
		/// BUTTON_ROOM_TALENT_NOUSE.
		/// </summary>
		public string spriteName;
		/// <summary>
		/// The text can differ even where the sprite is shared: BUTTON_OK uses full-width
		/// characters, while BUTTON_ROOM_TALENT_OK uses plain ASCII for the same sprite.
		/// </summary>
		public string text;

		/// <summary>
		/// The fields are public and writable, so any code holding an entry can change what every
		/// later lookup of that ID returns.
		/// </summary>
		public GraphicsTextData( string spriteName, string text ) {
			this.spriteName = spriteName;
			this.text = text;
		}
	}

	/// <summary>
	/// Being static readonly fixes only the reference; the dictionary and its entries can still be
	/// changed at runtime. Every declared enum value has a row, so the indexer succeeds for any
	/// named ID. An integer cast to ID outside the declared values makes the indexer throw
	/// KeyNotFoundException, which TryGetValue avoids. The order of the rows here has no effect on
	/// lookup.
	/// </summary>
	public static readonly Dictionary<ID, GraphicsTextData> DATA = new Dictionary<GraphicTextMap.ID, GraphicsTextData>{
		{ID.NONE,											new GraphicsTextData("txt_system_bgm","ＢＧＭ")},
		{ID.OPTION_HELP,									new GraphicsTextData("txt_system_herup","ヘルプ")},
		{ID.OPTION_USERCODE,								new GraphicsTextData("txt_system_okyakusama","お客様コード")},
		{ID.OPTION_SE,										new GraphicsTextData("txt_system_se","ＳＥ")},
		{ID.OPTION_VIB,										new GraphicsTextData("txt_system_shindo","振動")},
		{ID.OPTION_PUSH,									new GraphicsTextData("txt_system_pushtuti","プッシュ通知")},
		{ID.OPTION_INITDATA,								new GraphicsTextData("txt_system_datasyokika","データ初期化")},
		{ID.OPTION_TOIAWASE,								new GraphicsTextData("txt_system_otoiawase","お問い合わせ")},
		{ID.DEV_OPTION_USERID,								new GraphicsTextData("","[DEV]userId")},
		{ID.DEV_OPTION_ROLE_OPENALL,						new GraphicsTextData("","[DEV]全役職解放")},
		{ID.DEV_OPTION_LIFE_HEALALL,						new GraphicsTextData("","[DEV]ライフ回復")},
		{ID.DEV_OPTION_LIFE_SET1,							new GraphicsTextData("","[DEV]ライフ１")},
		{ID.DEV_OPTION_LIFE_SET0,							new GraphicsTextData("","[DEV]ライフ０")},
		{ID.DEV_OPTION_REVIEW_RESET,						new GraphicsTextData("","[DEV]再レビュー")},
		{ID.DEV_OPTION_AD_IS_OPEN,							new GraphicsTextData("","[DEV]全画面広告")},
		{ID.DEV_OPTION_AD_BANNER_HIDE,						new GraphicsTextData("","[DEV]バナー非表示")},
		{ID.DEV_OPTION_SCREENSIZE,							new GraphicsTextData("","[DEV]スクリーンサイズ")},
		{ID.DEV_OPTION_IAB_SKIP_RECEIPT,					new GraphicsTextData("","[DEV]レシートチェックOff")},
		{ID.DEV_OPTION_IAB_TIMEOUT,							new GraphicsTextData("","[DEV]課金タイムアウト")},
		{ID.DEV_OPTION_IAB_ERR,								new GraphicsTextData("","[DEV]課金通信失敗")},
		{ID.DEV_OPTION_IAB_INIT,							new GraphicsTextData("","[DEV]非消耗課金初期化")},
		{ID.DEV_OPTION_RES_DL,								new GraphicsTextData("","[DEV]リソースダウンロード")},
		{ID.DEV_OPTION_BOOTSCENE,							new GraphicsTextData("","[DEV]テストシーン起動")},
		{ID.DEV_OPTION_AD_AND_ERROR,						new GraphicsTextData("","[DEV]自社広告＆エラー")},
		{ID.DEV_OPTION_NG_CLEAR,							new GraphicsTextData("","[DEV]NGクリア")},
		{ID.BUTTON_ON,										new GraphicsTextData("txt_gr_on","ON")},
		{ID.BUTTON_OFF,										new GraphicsTextData("txt_gr_off","OFF")},
		{ID.BUTTON_OPEN,									new GraphicsTextData("txt_gr_hiraku","開く")},
		{ID.BUTTON_CLOSE,									new GraphicsTextData("txt_gr_toziru","閉じる")},
		{ID.BUTTON_CONFIRM,									new GraphicsTextData("txt_gr_kakunin","確認")},
		{ID.BUTTON_PROGRESS,								new GraphicsTextData("txt_gr_susumu","進む")},
		{ID.BUTTON_BACK,									new GraphicsTextData("txt_gr_modoru","戻る")},
		{ID.BUTTON_YES,										new GraphicsTextData("txt_gr_hai","はい")},
		{ID.BUTTON_NO,										new GraphicsTextData("txt_gr_iie","いいえ")},
		{ID.BUTTON_TITLE,									new GraphicsTextData("txt_gr_taitoru","タイトル")},
		{ID.BUTTON_OK,										new GraphicsTextData("txt_gr_ok","ＯＫ")},
		{ID.BUTTON_QUIT,									new GraphicsTextData("txt_gr_syuryou","終了")},
		{ID.BUTTON_TALKING,									new GraphicsTextData("txt_gr_hanasiau","話し合う")},
		{ID.BUTTON_INIT,									new GraphicsTextData("txt_gr_syokika","初期化")},
		{ID.BUTTON_TOIAWASE,								new GraphicsTextData("txt_gr_toiawase","問い合わせ")},
		{ID.BUTTON_STORE,									new GraphicsTextData("txt_gr_stoa","ストア")},
		{ID.BUTTON_HELP,									new GraphicsTextData("txt_gr_help","ヘルプ")},
		{ID.BUTTON_START,									new GraphicsTextData("txt_gr_kaishi","開始")},
		{ID.BUTTON_RECORD,									new GraphicsTextData("txt_gr_senseki","戦績")},
		{ID.BUTTON_RECORD_FRIEND,							new GraphicsTextData("txt_gr_tomodatisenseki","友達戦績")},
		{ID.BUTTON_WATCH,									new GraphicsTextData("txt_gr_kansen","観戦")},
		{ID.BUTTON_SAVE,									new GraphicsTextData("txt_gr_hozon","保存")},
		{ID.BUTTON_CREATE,									new GraphicsTextData("txt_gr_sakusei","作成")},
		{ID.BUTTON_INROOM,									new GraphicsTextData("txt_gr_nyushitsu","入室")},
		{ID.BUTTON_NEXT,									new GraphicsTextData("txt_gr_tsugihe","次へ")},
		{ID.BUTTON_DELETE,									new GraphicsTextData("txt_gr_sakujo","削除")},
		{ID.BUTTON_FRIEND_APPLY,							new GraphicsTextData("txt_gr_shinsei","申請")},
		{ID.BUTTON_FRIEND_ACCEPT,							new GraphicsTextData("txt_gr_syounin","承認")},
		{ID.BUTTON_FRIEND_RESERVE,							new GraphicsTextData("txt_gr_horyu","保留")},
		{ID.BUTTON_FRIEND_CANCEL_APPLY,						new GraphicsTextData("txt_gr_shinseitorikeshi","申請取消")},
		{ID.BUTTON_FRIEND_CANCEL_RELEASE,					new GraphicsTextData("txt_gr_tomodatikaijo","友達解除")},
		{ID.BUTTON_BLOCK,									new GraphicsTextData("txt_gr_block","ブロック")},
		{ID.BUTTON_BLOCK_CANCEL,							new GraphicsTextData("txt_gr_brockkaijo","ブロック解除")},
		{ID.BUTTON_LOBBY_PROGRESS_ROOM,						new GraphicsTextData("txt_lobby_nyushitu","入室")},
		{ID.BUTTON_LOBBY_PROGRESS_WATCH,					new GraphicsTextData("txt_lobby_kansen","観戦")},
		{ID.BUTTON_ROOM_TALENT_OK,							new GraphicsTextData("txt_gr_ok","OK")},
		{ID.BUTTON_ROOM_TALENT_KAGO,						new GraphicsTextData("txt_gr_kagowohatsudou","加護を発動")},
		{ID.BUTTON_ROOM_TALENT_MURDER,						new GraphicsTextData("txt_gr_ansatsusuru","暗殺する")},
		{ID.BUTTON_ROOM_TALENT_RAID,						new GraphicsTextData("txt_gr_syugekisuru","襲撃する")},
		{ID.BUTTON_ROOM_TALENT_BITE,						new GraphicsTextData("txt_gr_kamikorosu","かみ殺す")},
		{ID.BUTTON_ROOM_TALENT_WOLF_SILENT,					new GraphicsTextData("txt_gr_nanimoshinai","何もしない")},
		{ID.BUTTON_ROOM_TALENT_WOLR_RIVIVE_FAKE,			new GraphicsTextData("txt_gr_kashi","仮死")},
		{ID.BUTTON_ROOM_TALENT_WITCH_POISON,				new GraphicsTextData("txt_gr_dokuyakuwotsukau","毒薬を使う")},
		{ID.BUTTON_ROOM_TALENT_WITCH_RAISE,					new GraphicsTextData("txt_gr_soseiyakuwotsukau","蘇生薬を使う")},
		{ID.BUTTON_ROOM_TALENT_NOUSE,						new GraphicsTextData("txt_gr_nanimoshinai","何もしない")},
		{ID.BUTTON_ROOM_TALENT_WOLF_GOUYOKU,				new GraphicsTextData("txt_gr_hutarisyugeki","二人襲撃")},
		{ID.DEV_BUTTON_EXEC,								new GraphicsTextData("","実行")},
		{ID.DEV_BUTTON_COPY,								new GraphicsTextData("","コピー")},
		{ID.DEV_BUTTON_HEAL,								new GraphicsTextData("","[dev]回復")},
	};
}
