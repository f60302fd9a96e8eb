/*
 * Holds one in-memory record of the player's account, the versions of downloaded data, option
 * settings and remembered screen state, and keeps most of it in one binary save file. Load moves a
 * save from its unslashed file name, writes defaults when no file exists, and otherwise reads it
 * with LoadData, resetting to defaults if the stored save version is not 1. The setters change
 * only memory, so callers must call Save for a change to reach disk. Save and LoadData share one
 * fixed field order, which must change in both together. InitData clears account-bound state and
 * can also reset other singletons' local and server-derived data.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;


/// <summary>
/// デバイスに保存しておくユーザーステータス
/// </summary>
public class UserStatus {
	// インスタンス
	private static UserStatus instance = null;

	/// <summary>
	/// Private, so the Instance getter is the only place an object is created.
	/// </summary>
	private UserStatus(){

	}
	public static UserStatus Instance {

		// The object is created on first access, with field defaults only; nothing is read from
		// disk until Load is called.
		get {
			if (instance == null) {
				instance = new UserStatus();
			}
			return instance;
		}
	}

	/// <summary>
	/// 設定値のON/OFF
	/// </summary>
	public enum CONFIG : int {
		OFF = 0,
		ON = 1,
	}

	/// <summary>
	/// ユーザー情報の初期化
	/// </summary>
	public void setUserStatus( int userId, string userName, string friendCode, byte iconStatus, byte nameStatus, int userStatus){
		// Of the values set here, only id_user is written by Save. The name, friend code, status
		// bits and icon and name statuses live only in memory and must be set again after each
		// Load.
		this.id_user = userId;
		this._name_user = userName;
		this.status_user = userStatus;
		this.friend_code = friendCode;
		// The bytes are cast to the enums without a range check, so an unknown byte becomes an
		// unnamed enum value.
		this.selfIconStatus = (GameConst.ICON_STATUS)iconStatus;
		this.selfNameStatus = (GameConst.NAME_STATUS)nameStatus;
	}
	/// <summary>
	/// 引き継ぎコードの登録
	/// </summary>
	public void SetTransferCode(string code_transfer){
		// Like the other setters below, this changes memory only; code_transfer and count_transfer
		// reach disk on the next Save.
		this.code_transfer = code_transfer;
	}
	/// <summary>
	/// 引き継ぎ回数のセット
	/// </summary>
	public void SetTransferCount(int count_transfer){
		this.count_transfer = count_transfer;
	}
	/// <summary>
	/// アプリケーションバージョン
	/// </summary>
	public void setAppVersion(short version){
		this.app_version = version;
	}
	/// <summary>
	/// アセットバンドルバージョン
	/// </summary>
	public void setResVersion(int version){
		this.res_version = version;
	}
	public void setMasterDefineVersion(short version){
		this.mst_define_version = version;
	}
	/// <summary>
	/// キャラクターマスターデータバージョン
	/// </summary>
	public void setMasterCharacterVersion(short version){
		this.mst_chara_version = version;
	}
	/// <summary>
	/// プレイヤーマスターデータバージョン
	/// </summary>
	public void setMasterPlayerVersion(short version){
		this.mst_player_version = version;
	}
	/// <summary>
	/// スタンプマスターデータバージョン
	/// </summary>
	public void setMasterStampVersion(short version){
		this.mst_stamp_version = version;
	}
	/// <summary>
	/// 説明文マスターデータバージョン
	/// </summary>
	public void setMasterExplainVersion(short version){
		this.mst_explain_version = version;
	}
	/// <summary>
	/// NGワードマスターデータバージョン
	/// </summary>
	public void setMasterNgwordVersion(short version){
		this.mst_ngword_version = version;
	}
	/// <summary>
	/// テーマワードマスターデータバージョン
	/// </summary>
	public void setMasterThemewordVersion(short version){
		this.mst_themeword_version = version;
	}
	/// <summary>
	/// ショップマスターデータバージョン
	/// </summary>
	public void setMasterShopVersion(short version){
		this.mst_shop_version = version;
	}
	/// <summary>
	/// イベント用マスターデータバージョン
	/// </summary>
	public void setMasterEventVersion(short version) {
		this.mst_event_version = version;
	}
	/// <summary>
	/// アイコンバージョン
	/// </summary>
	public void setIconVersion(byte version){
		this.icon_version = version;
	}
	/// <summary>
	/// ローカルルームリストバージョン
	/// </summary>
	public void setLocalRoomVersion( byte version){
		this.localroom_version = version;
	}
	/// <summary>
	/// プッシュ通知オプション設定をセットする
	/// </summary>
	public void SetOptionSendServerPush( byte flag){
		// Any non-zero byte means ON. For example, 2 maps to ON and 0 to OFF.
		this.cfg_sendpush = (flag>0)?CONFIG.ON:CONFIG.OFF;
	}
	/// <summary>
	/// 最後にやっていた部屋IDを指定する
	/// </summary>
	public void setLastRoomId( int roomId){
		this.last_roomId = roomId;
	}
	/// <summary>
	/// 最後にやっていた部屋IDをクリアする
	/// </summary>
	public void clearLastRoomId(){
		// Zero is the value Init and InitData also use for no remembered room.
		this.last_roomId = 0;
	}
	public void initReview() {
		// This field is also written by Save and reset by both Init and InitData.
		this.review_checkdate = string.Empty;
	}

	/// <summary>
	/// ユーザーIDを返します。（ゲーム内でユーザーを特定するIDです）
	/// </summary>
	public string id_userappid{
		get{
			// Candidates are tried in order: the Unity device identifier as is, then the MD5
			// hashes of IMEI, IMSI, the wlan0 MAC and the eth0 MAC. Each is accepted unless
			// checkInvalid finds it in invalid_identifer.
			string id = SystemInfo.deviceUniqueIdentifier;
			bool isInvalid = this.checkInvalid(id);
			if (!isInvalid) {
				return id;
			}
			id = PluginUtility.getIMEI ();
			// When a plugin returns null or empty, no hash is made and isInvalid keeps its earlier
			// true value, so the next source is tried.
			if (!string.IsNullOrEmpty (id)) {
				id = Cipher.hash_md5 (id);
				isInvalid = this.checkInvalid (id);
			}
			if (!isInvalid) {
				return id;
			}
			id = PluginUtility.getIMSI ();
			if (!string.IsNullOrEmpty (id)) {
				id = Cipher.hash_md5 (id);
				isInvalid = this.checkInvalid (id);
			}
			if (!isInvalid) {
				return id;
			}
			id = PluginUtility.getMacAddress ("wlan0");
			if (!string.IsNullOrEmpty (id)) {
				id = Cipher.hash_md5 (id);
				isInvalid = this.checkInvalid (id);
			}
			if (!isInvalid) {
				return id;
			}
			id = PluginUtility.getMacAddress ("eth0");
			if (!string.IsNullOrEmpty (id)) {
				id = Cipher.hash_md5 (id);
				isInvalid = this.checkInvalid (id);
			}
			if (!isInvalid) {
				return id;
			}
			// Reached when every source failed. It returns whatever the eth0 step left in id,
			// which may be null, empty or a listed value.
			return id;
		}
	}

	/// <summary>
	/// 無効な識別子かどうかをチェックする
	/// </summary>
	private bool checkInvalid(string checkString){
		// CompareTo is a culture-sensitive comparison, and a result of 0 means an exact match with
		// an entry. A null checkString compares greater than any string, so it never matches.
		foreach (string invalid in invalid_identifer) {
			if (invalid.CompareTo (checkString) == 0) {
				return true;
			}
		}
		return false;
	}


	//===============Inner==============
	//保存バージョンバイナリ
	private int saveversion = 1;
	//ユーザー名
	private string _name_user = string.Empty;
	// 感想文を書いた時の通信日時
	public string review_checkdate = string.Empty;
	// 無効な端末識別子
	private static string[] invalid_identifer = {
		"cd9e459ea708a948d5c2f5a6ca8838cf"
		, "a739e25e1b02fac2c9d8f5d10fbc8856"
	};
	public byte titleGameSelect = 0;	// 前回タイトル選択画面で選択した数字

	/// <summary>
	/// These two statuses, and the two check flags below them, feed name_user and NG handling. Of
	/// the four, only the check flags are saved.
	/// </summary>
	public GameConst.ICON_STATUS selfIconStatus = GameConst.ICON_STATUS.NONE;
	public GameConst.NAME_STATUS selfNameStatus = GameConst.NAME_STATUS.NONE;
	public bool checkIconNg = false;
	public bool checkNameNg = false;

	public byte last_lobby_roomlist_tab = 0;		// 前回選んでいたロビールームタブ番号
	public string last_friend_keyword = string.Empty;	// 前回入力したフレンド検索キーワード
	public bool hide_banner = false;				// バナー広告非表示フラグ
	public bool flag_confirmBlock = false;	// 荒らし報告を確認したか

	public bool flag_confirmMovieAd = false;	// 動画広告視聴するか確認画面を確認したか

	public int mst_version_first =0;	// 初回起動時のマスターバージョン
	public int res_version_first =0;	// 初回起動時のリソースバージョン

	public string term_unableCreateRoom = string.Empty;	// 部屋作成不可期間

	public string date_checkNetwork = string.Empty;	// 通信状況のチェック日時

	public string date_checkNetworkManner = string.Empty;	// 通信マナー確認日時

	public bool flag_checkWorldIine = false;	// 世界いいねの確認

	public bool flag_checkFriendApply = false;	// フレンド申請の確認

	/// <summary>
	/// This field is not written by Save and is not reset by Init or InitData.
	/// </summary>
	public CONFIG cfg_DevPurchase;	// 開発用の購入設定

	//==============プロパティ=============
	//プレイヤーID
	public int id_user{ get; private set;}
	//アプリケーションバージョン
	public short app_version{get; private set;}
	//リソースバージョン
	public int res_version{get; private set;}
	//定義マスターバージョン
	public short mst_define_version{ get; private set;}
	//キャラクターマスターバージョン
	public short mst_chara_version{ get; private set;}
	//プレイヤーマスターバージョン
	public short mst_player_version{ get; private set;}
	//説明文マスターバージョン
	public short mst_explain_version{ get; private set;}
	//スタンプマスターバージョン
	public short mst_stamp_version{ get; private set;}
	//NGワードマスターバージョン
	public short mst_ngword_version{ get; private set;}
	//テーマワードマスターバージョン
	public short mst_themeword_version{ get; private set;}
	//ショップマスターバージョン
	public short mst_shop_version{ get; private set;}
	//イベント用マスターバージョン
	public short mst_event_version { get; private set;}

	//アイコンバージョン
	public byte icon_version { get; private set;}
	//ローカルルームバージョン
	public byte localroom_version{ get; private set;}
	//ユーザーステータス
	public int status_user{ get; private set;}
	//ユーザーネーム
	public string name_user { get{
			// When offline with no server user id (0), the device name is shown in place of any
			// stored name.
			if ( (this.id_user == 0) && (SingletonMonoBehaviour<HttpConnecter>.Instance.playOffline)) {
				return Utility.getDeviceName (ConfigConst.USERNAME_LENGTH);
			} else {
				// The device name is also used when the name-ban bit (4) is set in status_user or
				// the name status is NG. For example, status_user 6 sets the icon and name bans
				// but not the network ban (8).
				return (this.isBanName || (this.selfNameStatus == GameConst.NAME_STATUS.NG))? Utility.getDeviceName (ConfigConst.USERNAME_LENGTH) : this._name_user;
			}
		}}
	//ステータス：ネットワーク対戦禁止フラグ
	public bool isBanNetworkPlay{ get{ return ((this.status_user & 8)>0);}}
	//ステータス：アイコン変更禁止フラグ
	public bool isBanIcon{ get{ return ((this.status_user & 2)>0);}}
	//ステータス：名前変更禁止フラグ
	public bool isBanName{ get{ return ((this.status_user & 4)>0);}}
	//フレンドコード
	public string friend_code{ get; private set;}
	//引き継ぎコード
	public string code_transfer{ get; private set;}
	//引き継ぎ回数
	public int count_transfer{ get; private set;}

	//直近にやっていたルームID取得のための変数
	public int last_roomId{ get; private set;}
	//オプション設定
	public byte cfg_bgm = ConfigConst.SOUND_MAX;
	public byte cfg_se = ConfigConst.SOUND_MAX;
	public byte cfg_vib = ConfigConst.VIB_DEFAULT;
	public CONFIG cfg_sendpush = CONFIG.ON;

	/// <summary>
	/// 初期化
	/// </summary>
	public void Init() {
		// Every field that Save writes is reset here, along with the name, NG checks and statuses
		// that are not saved. cfg_DevPurchase is left as it is.
		this.app_version = (short)BuildConst.APP_VERSION;
		this.saveversion = 1;
		this.id_user = 0;
		this.res_version = 0;
		this.res_version_first = 0;
		this.mst_version_first = 0;
		this.mst_define_version = 0;
		this.mst_chara_version = 0;
		this.mst_player_version = 0;
		this.mst_explain_version = 0;
		this.mst_stamp_version = 0;
		this.mst_ngword_version = 0;
		this.mst_themeword_version = 0;
		this.mst_shop_version = 0;
		this.mst_event_version = 0;
		this.icon_version = 0;
		this.localroom_version = 0;
		this._name_user = string.Empty;
		this.code_transfer = string.Empty;
		this.count_transfer = 0;
		this.cfg_bgm = ConfigConst.SOUND_MAX;
		this.cfg_se = ConfigConst.SOUND_MAX;
		this.cfg_vib = ConfigConst.VIB_DEFAULT;
		this.cfg_sendpush = CONFIG.ON;
		this.last_roomId = 0;
		this.titleGameSelect = 0;
		this.review_checkdate = string.Empty;
		this.last_friend_keyword = string.Empty;
		this.last_lobby_roomlist_tab = 0;
		this.flag_confirmBlock = false;
		this.flag_confirmMovieAd = false;
		this.flag_checkFriendApply = false;
		this.flag_checkWorldIine = false;
		// 現在のアイコンステータス
		this.selfIconStatus = GameConst.ICON_STATUS.NONE;
		// 現在の名前ステータス
		this.selfNameStatus = GameConst.NAME_STATUS.NONE;
		this.checkIconNg = false;
		this.checkNameNg = false;
		this.term_unableCreateRoom = string.Empty;
		this.date_checkNetwork = string.Empty;
		this.date_checkNetworkManner = string.Empty;

		// The save file is deleted rather than rewritten, so calling Init alone leaves no file
		// until Save runs. Load always follows Init with Save.
		System.IO.File.Delete( this.getSavePath("/jrvs.bin") );
	}

	public void InitData(bool initLocalData, bool initServerData, int prevGameUserId) {
		// Unlike Init, this keeps app, resource and master data versions, the first-launch
		// versions, the sound and vibration settings and term_unableCreateRoom. It neither deletes
		// nor saves the file.
		this.id_user = 0;
		this.icon_version = 0;
		this.localroom_version = 0;
		this._name_user = string.Empty;
		this.code_transfer = string.Empty;
		this.count_transfer = 0;
		this.cfg_sendpush = CONFIG.ON;
		this.last_roomId = 0;
		this.titleGameSelect = 0;
		this.review_checkdate = string.Empty;
		this.last_friend_keyword = string.Empty;
		this.last_lobby_roomlist_tab = 0;
		this.flag_confirmBlock = false;
		this.flag_confirmMovieAd = false;
		this.flag_checkFriendApply = false;
		this.flag_checkWorldIine = false;
		// 現在のアイコンステータス
		this.selfIconStatus = GameConst.ICON_STATUS.NONE;
		// 現在の名前ステータス
		this.selfNameStatus = GameConst.NAME_STATUS.NONE;
		this.checkIconNg = false;
		this.checkNameNg = false;
		this.date_checkNetwork = string.Empty;
		this.date_checkNetworkManner = string.Empty;

		// The previous user id is passed in because id_user has already been zeroed above.
		SingletonMonoBehaviour<IconManager>.Instance.ClearSelfIcon (prevGameUserId);

		if (initLocalData) {
			// The local cascade runs before the server-data cascade when both flags are set.
			this.InitLocalData ();
		}
		if (initServerData) {
			this.InitLocalServerData ();
		}
	}
	public string GetInitName() {
		return Utility.getDeviceName(ConfigConst.USERNAME_LENGTH);
	}
	public void InitLocalData() {
		// ルール設定
		UserRule.Instance.Init ();
		// Each singleton is reset and then saved at once, so its defaults replace whatever was on
		// disk.
		UserRule.Instance.Save ();
		// ユーザーローカルデータ
		UserLocalUser.Instance.Init ();
		UserLocalUser.Instance.Save ();
		// スタンプ履歴
		UserStampHistory.Instance.Init ();
		UserStampHistory.Instance.Save ();
		// 引き継ぎデータ
		UserBreakData.Instance.Init ();
		UserBreakData.Instance.Save (false);
		// 起動エラー情報の初期化
		BootError.Instance.Init ();
		BootError.Instance.Save ();
		// 通信エラーログの削除処理
		SingletonMonoBehaviour<HttpConnecter>.Instance.DeleteErrorConnectLog ();
	}
	public void InitLocalServerData() {
		// フレンドリスト
		Friend.Instance.ClearFriendList ();
		Friend.Instance.ClearExecCheckList ();
		Friend.Instance.ClearRecentBattle ();
		Gift.Instance.ClearData();

		Message.Instance.ClearData ();
		News.Instance.ClearData ();
		Param.Instance.ClearData ();
		PurchaseChara.Instance.ClearData ();

		// 自己ベストデータ
		Record.Instance.ClearData ();

		Zensatra.Trigger.Instance.ClearData ();

		// The list is cleared before refilling so that it holds one entry for each key that
		// MasterCharacter currently returns. This needs master character data to be loaded
		// already.
		TemporaryData.Instance.charaList.Clear ();
		foreach (int key in MasterCharacter.Instance.GetDataKeyList()) {
			bool useDefault = MasterCharacter.Instance.GetData (key).useDefault;
			TemporaryData.Instance.charaList.Add (key, new CharaData (key,useDefault));
		}
	}

	/// <summary>
	/// ロード
	/// </summary>
	public void Load(){
		// Dropping the first character gives the name without the leading slash. A file under
		// that name is moved to the slashed file, once.
		string filename = "/jrvs.bin".Substring(1);
		// The contents are copied to the slashed name before the old file is deleted, so a failed
		// write leaves the old file in place.
		if (System.IO.File.Exists(this.getSavePath(filename)))
		{
			byte[] bytedata = System.IO.File.ReadAllBytes(this.getSavePath(filename));
			System.IO.File.WriteAllBytes(this.getSavePath("/jrvs.bin"), bytedata);
			System.IO.File.Delete(this.getSavePath(filename));
		}

		// A missing file counts as a first run, and defaults are written so that later loads find
		// a file.
		if ( !System.IO.File.Exists(this.getSavePath("/jrvs.bin")) ) {
			// ファイルが作られていない場合
			// デフォルトデータを作成してセーブする。
			this.Init();
			this.Save();
		} else {
			// データを読む
			this.LoadData();
			// LoadData stops early on a mismatched version. The fields read so far are then thrown
			// away by Init.
			if ( this.saveversion != 1 ) {
				// バージョンが違う場合
				// データを初期化する
				this.Init();
				this.Save();
			}
		}
	}

	/// <summary>
	/// データ読み込み
	/// </summary>
	private void LoadData() {
		List<byte> buflist = new List<byte>();
		// The file layout is an int save version, an int payload length, and then the payload that
		// Save builds.
		byte[] bytedata = this.ReadFile("/jrvs.bin");

		if (bytedata.Length > 0 ) {
			buflist.AddRange(bytedata);
		} else {
			// An empty file leaves every field, saveversion included, at its in-memory value, so
			// Load does not reset anything.
			return;
		}
		int top = 0;
		this.saveversion = Utility.ReadByteToInt(buflist, ref top);
		if (this.saveversion != 1) {
			return;
		}

		int datasize = Utility.ReadByteToInt(buflist, ref top);
		int buftop = 0;
		// List.GetRange throws if datasize runs past the bytes actually read, so a truncated file
		// fails here.
		List<byte> tmpbuf = buflist.GetRange(top, datasize);

		this.res_version = Utility.ReadByteToInt(tmpbuf, ref buftop);
		this.id_user = Utility.ReadByteToInt(tmpbuf, ref buftop);

		// 旧データ
		Utility.ReadByteToByte(tmpbuf, ref buftop);
		Utility.ReadByteToByte(tmpbuf, ref buftop);
		Utility.ReadByteToByte(tmpbuf, ref buftop);

		this.cfg_vib = Utility.ReadByteToByte(tmpbuf, ref buftop);
		this.cfg_bgm = Utility.ReadByteToByte(tmpbuf, ref buftop);
		this.cfg_se = Utility.ReadByteToByte(tmpbuf, ref buftop);
		this.cfg_sendpush = (CONFIG)Utility.ReadByteToByte(tmpbuf, ref buftop);
		this.app_version = Utility.ReadByteToShort(tmpbuf, ref buftop);
		this.mst_chara_version = Utility.ReadByteToShort(tmpbuf, ref buftop);
		this.mst_player_version = Utility.ReadByteToShort(tmpbuf, ref buftop);
		this.icon_version = Utility.ReadByteToByte(tmpbuf, ref buftop);

		this.last_roomId = Utility.ReadByteToInt(tmpbuf, ref buftop);
		// From here on, each field is read only if bytes remain, so a shorter save from before
		// that field existed keeps the current in-memory value. New fields must be appended at the
		// end, in the same order as in Save.
		if (tmpbuf.Count > buftop) {
			this.localroom_version = Utility.ReadByteToByte (tmpbuf, ref buftop);
		}
		if (tmpbuf.Count > buftop) {
			this.titleGameSelect = Utility.ReadByteToByte (tmpbuf, ref buftop);
		}

		if (tmpbuf.Count > buftop) {
			this.last_friend_keyword = Utility.ReadByteToString (tmpbuf, ref buftop);
		}
		if (tmpbuf.Count > buftop) {
			this.flag_confirmBlock = Utility.ReadByteToBool (tmpbuf, ref buftop);
		}
		if (tmpbuf.Count > buftop) {
			this.flag_confirmMovieAd = Utility.ReadByteToBool (tmpbuf, ref buftop);
		}

		if (tmpbuf.Count > buftop) {
			this.mst_explain_version = Utility.ReadByteToShort (tmpbuf, ref buftop);
		}
		if (tmpbuf.Count > buftop) {
			this.mst_stamp_version = Utility.ReadByteToShort (tmpbuf, ref buftop);
		}
		if (tmpbuf.Count > buftop) {
			this.mst_ngword_version = Utility.ReadByteToShort (tmpbuf, ref buftop);
		}
		if (tmpbuf.Count > buftop) {
			this.mst_themeword_version = Utility.ReadByteToShort (tmpbuf, ref buftop);
		}
		if (tmpbuf.Count > buftop) {
			this.flag_checkFriendApply = Utility.ReadByteToBool (tmpbuf, ref buftop);
		}
		if (tmpbuf.Count > buftop) {
			this.term_unableCreateRoom = Utility.ReadByteToString (tmpbuf, ref buftop);
		}
		if (tmpbuf.Count > buftop) {
			this.mst_shop_version = Utility.ReadByteToShort (tmpbuf, ref buftop);
		}
		if (tmpbuf.Count > buftop) {
			this.code_transfer = Utility.ReadByteToString (tmpbuf, ref buftop);
		}
		if (tmpbuf.Count > buftop) {
			this.count_transfer = Utility.ReadByteToInt (tmpbuf, ref buftop);
		}
		if (tmpbuf.Count > buftop) {
			this.mst_define_version = Utility.ReadByteToShort (tmpbuf, ref buftop);
		}
		if (tmpbuf.Count > buftop) {
			this.review_checkdate = Utility.ReadByteToString (tmpbuf, ref buftop);
		}
		if (tmpbuf.Count > buftop) {
			this.date_checkNetwork = Utility.ReadByteToString (tmpbuf, ref buftop);
		}
		if (tmpbuf.Count > buftop) {
			this.mst_event_version = Utility.ReadByteToShort (tmpbuf, ref buftop);
		}
		if (tmpbuf.Count > buftop) {
			this.res_version_first = Utility.ReadByteToInt (tmpbuf, ref buftop);
		}
		if (tmpbuf.Count > buftop) {
			this.mst_version_first = Utility.ReadByteToInt (tmpbuf, ref buftop);
		}
		if (tmpbuf.Count > buftop) {
			this.flag_checkWorldIine = Utility.ReadByteToBool (tmpbuf, ref buftop);
		}
		if (tmpbuf.Count > buftop) {
			this.last_lobby_roomlist_tab = Utility.ReadByteToByte (tmpbuf, ref buftop);
		}

		if (tmpbuf.Count > buftop) {
			this.checkIconNg = Utility.ReadByteToBool (tmpbuf, ref buftop);
		}
		if (tmpbuf.Count > buftop) {
			this.checkNameNg = Utility.ReadByteToBool (tmpbuf, ref buftop);
		}
		if (tmpbuf.Count > buftop) {
			this.date_checkNetworkManner = Utility.ReadByteToString (tmpbuf, ref buftop);
		}
		// This check goes through the name_user getter, which can reach the HttpConnecter
		// singleton and the device name.
		if (string.IsNullOrEmpty (this.name_user)) {
			//旧データサポート
			this._name_user = string.Empty;
		}
		if (string.IsNullOrEmpty (this.code_transfer)) {
			//旧データサポート
			this.code_transfer = string.Empty;
		}
		if (string.IsNullOrEmpty (this.review_checkdate)) {
			//旧データサポート
			this.review_checkdate = string.Empty;
		}
		if (string.IsNullOrEmpty (this.date_checkNetwork)) {
			//旧データサポート
			this.date_checkNetwork = string.Empty;
		}
		if (string.IsNullOrEmpty (this.date_checkNetworkManner)) {
			//旧データサポート
			this.date_checkNetworkManner = string.Empty;
		}
	}

	/// <summary>
	/// 保存ファイルの読み込み
	/// </summary>
	private byte[] ReadFile(string filename) {
		// FileMode.Open throws if the file is missing. Callers reach this only after checking that
		// it exists.
		FileStream fs = new FileStream(this.getSavePath(filename), FileMode.Open);
		byte[] bytedata = new byte[fs.Length];

		// The whole file is read in a single Read call, with its length cast to int.
		fs.Read(bytedata, 0, (int)fs.Length);
		fs.Close();
		fs = null;
		return bytedata;
	}

	/// <summary>
	/// データをセーブ
	/// </summary>
	public void Save(){
		// The payload is built first so that its byte count is known before the header is written.
		List<byte> buflist = new List<byte>();

		Utility.WriteByteFromInt(buflist, this.res_version);
		Utility.WriteByteFromInt(buflist, this.id_user);
		// Four vibration bytes are written. LoadData skips the first three and reads the fourth as
		// cfg_vib.
		Utility.WriteByteFromByte(buflist, this.cfg_vib);
		Utility.WriteByteFromByte(buflist, this.cfg_vib);
		Utility.WriteByteFromByte(buflist, this.cfg_vib);
		Utility.WriteByteFromByte(buflist, this.cfg_vib);
		Utility.WriteByteFromByte(buflist, this.cfg_bgm);
		Utility.WriteByteFromByte(buflist, this.cfg_se);
		Utility.WriteByteFromByte(buflist, (byte)this.cfg_sendpush);
		Utility.WriteByteFromShort(buflist, this.app_version);
		Utility.WriteByteFromShort(buflist, this.mst_chara_version);
		Utility.WriteByteFromShort(buflist, this.mst_player_version);
		Utility.WriteByteFromByte(buflist, this.icon_version);
		// The fields from last_roomId up to icon_version are read without a length check, while
		// every later one is guarded. Any new field goes after date_checkNetworkManner.
		Utility.WriteByteFromInt(buflist, this.last_roomId);
		Utility.WriteByteFromByte(buflist, localroom_version);
		Utility.WriteByteFromByte(buflist, titleGameSelect);
		Utility.WriteByteFromString(buflist, last_friend_keyword);
		Utility.WriteByteFromBool(buflist, flag_confirmBlock);
		Utility.WriteByteFromBool(buflist, flag_confirmMovieAd);
		Utility.WriteByteFromShort(buflist, this.mst_explain_version);
		Utility.WriteByteFromShort(buflist, this.mst_stamp_version);
		Utility.WriteByteFromShort(buflist, this.mst_ngword_version);
		Utility.WriteByteFromShort(buflist, this.mst_themeword_version);
		Utility.WriteByteFromBool (buflist, this.flag_checkFriendApply);
		Utility.WriteByteFromString (buflist, this.term_unableCreateRoom);
		Utility.WriteByteFromShort (buflist, this.mst_shop_version);
		Utility.WriteByteFromString (buflist, this.code_transfer);
		Utility.WriteByteFromInt (buflist, this.count_transfer);
		Utility.WriteByteFromShort (buflist, this.mst_define_version);
		Utility.WriteByteFromString (buflist, this.review_checkdate);
		Utility.WriteByteFromString (buflist, this.date_checkNetwork);
		Utility.WriteByteFromShort (buflist, this.mst_event_version);
		Utility.WriteByteFromInt (buflist, this.res_version_first);
		Utility.WriteByteFromInt (buflist, this.mst_version_first);
		Utility.WriteByteFromBool (buflist, this.flag_checkWorldIine);
		Utility.WriteByteFromByte (buflist, this.last_lobby_roomlist_tab);
		Utility.WriteByteFromBool (buflist, this.checkIconNg);
		Utility.WriteByteFromBool (buflist, this.checkNameNg);
		Utility.WriteByteFromString (buflist, this.date_checkNetworkManner);


		List<byte> buflist2 = new List<byte>();
		// The header holds saveversion followed by the payload count that LoadData passes to
		// GetRange.
		Utility.WriteByteFromInt(buflist2, this.saveversion);
		Utility.WriteByteFromInt(buflist2, buflist.Count);
		buflist2.AddRange(buflist.ToArray());

		this.WriteFile("/jrvs.bin", buflist2.ToArray());
	}

	/// <summary>
	/// 保存ファイルに書き込みます。
	/// </summary>
	/// <param name="filename">Filename.</param>
	/// <param name="bytedata">書き込むデータ</param>
	private void WriteFile(string filename, byte[] bytedata ){
		// The old file is removed first. FileMode.Create would also truncate it, so the data is
		// written fresh in either case.
		if ( System.IO.File.Exists(this.getSavePath(filename)) ) {
			System.IO.File.Delete(this.getSavePath(filename));
		}
		FileStream fsWrite = new FileStream(this.getSavePath(filename), FileMode.Create);
		fsWrite.Write(bytedata, 0, bytedata.Length);
		// Flush runs before Close so the bytes are pushed to the file before the stream is
		// released.
		fsWrite.Flush();
		fsWrite.Close();
		fsWrite = null;
	}

	/// <summary>
	/// セーブファイルパスの生成
	/// </summary>
	/// <param name="filename">保存ファイル名</param>
	public string getSavePath(string filename){
		// Callers pass names with a leading slash, such as "/jrvs.bin". Load is the only caller
		// that passes an unslashed name.
		return Utility.getSavePath(filename);
	}
}
