/*
 * Sends the game's requests to its HTTP API and turns the JSON replies into game state. Static
 * Connect* methods build a query and call Connecting, whose _Connect coroutine waits for the
 * previous request, adds shared fields, shows the loading overlay and calls HTTPManager.
 * connectSuccess spreads the reply's sections into data singletons and then calls back with the
 * server status, while connectError uses each destination's ERROR_TYPE to retry, cancel, go
 * offline or stay silent. The in-flight request lives in shared fields, so these requests run one
 * at a time. Purchases, restores and log sends each have their own queue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

using Zensatra;
using Zensatra.IAP;

using System.Text;
using System.IO;

/// <summary>
/// A singleton MonoBehaviour, so its coroutines (requests, master parsing, purchase queues) and the
/// Update-driven log sender all run on one scene object; the static methods reach that object
/// through Instance or instance.
/// </summary>
public class HttpConnecter : SingletonMonoBehaviour<HttpConnecter> {

	/**
     * 接続先のenum
     */
	public enum ConnectDest {
		/// <summary>
		/// Each member keys one entry in Infos. Every member listed here has an entry, and a new
		/// member needs one too, or GetUrl, _Connect and connectError throw KeyNotFoundException.
		/// Members that share a URL (USER_RECORD and USER_RECORD_OTHER, ROOM_RESULT and
		/// ROOM_RESULT_LOCAL, TRANSFER_GET and TRANSFER_GET_USERCREATE, TRIGGER_EXEC and
		/// TRIGGER_EXEC_NOSYNC, ROOM_SEND_CHAT and ROOM_SEND_CHAT_LOG) still count as different
		/// destinations in the duplicate check in Connecting, and some pairs differ in ERROR_TYPE.
		/// </summary>
		BOOT, MASTER_GET, RESOURCE_GET,
		RESUME,
        USER_CREATE, USER_GET, USER_MODIFY, USER_INIT, USER_GAMESTART, USER_GOOD, USER_RECORD, USER_RECORD_OTHER,
        ICON_INIT, ICON_SET, ICON_GET, ICON_GET2,
		ROOM_STATUS, ROOM_SEND_CHAT, ROOM_SEND_CHAT_LOG, ROOM_CREATE, ROOM_ENTER, ROOM_JOIN, ROOM_JOIN_CANCEL,
		ROOM_SET_PLAYER, ROOM_EXIT, ROOM_START, ROOM_RESULT, ROOM_RESULT_LOCAL, ROOM_PLAYLOG,
		FRIEND_LIST, FRIEND_APPLY, FRIEND_CANCEL, FRIEND_BLOCK, FRIEND_UNBLOCK, FRIEND_SEARCH,
		REPORT_READ_NEWS, REPORT_READ_NOTICE, REPORT_READ_GIFT, REPORT_ERROR,
        TRIGGER_EXEC, TRIGGER_EXEC_NOSYNC,
		PURCHASE_PREPARE, PURCHASE_RESULT, PURCHASE_RESTORE,
		TRANSFER_GET_USERCREATE, TRANSFER_GET, TRANSFER_PUT,
		REWARD_START, REWARD_END,
		RANKING_GET,
		PUSH_CONF,
        DEV_LIFE_HEAL, DEV_GAME_LOGTEXT, DEV_TRIGGER_INIT, DEV_RECORD_CONTROL,
	}

    /**
     * エラー時の処理タイプを指定する
     */
    private enum ERROR_TYPE {
        /// <summary>
        /// connectError treats RETRY and RETRY_CANCEL the same way: a Yes/No dialog whose Yes
        /// resends through ConnectRetry and whose No calls the caller's error callback. IGNORE and
        /// NOUSE both clear connecting and return with no dialog and no callback at all.
        /// </summary>
        RETRY,          //やり直し or 終了
        RETRY_CANCEL,   //やり直し or 処理中断
        RETRY_OFFLINE,  //やり直し or オフラインプレイ
        IGNORE,         //無視（処理続行）
        NOUSE,          //使用しない
    }

	#region 接続情報
	/// <summary>
	/// Base addresses. DOMAIN and DOMAIN_HELP pick one by BuildConst.APP_ENV, and every relative
	/// path in this class is appended to them, which is why each path starts without a leading
	/// slash.
	/// </summary>
	public const string DOMAIN_DEV = "https://dev-werewolf.studio.example/";
	public const string DOMAIN_STG = "https://stg-werewolf.studio.example/";
	public const string DOMAIN_PRD = "https://app-werewolf.studio.example/";
    public const string DOMAIN_PRD_HELP = "https://res-werewolf.studio.example/";
    public const string DOMAIN_ZENSATRA = "https://www.studio.example/";

    /// <summary>
    /// Set by ConnectOfflineEnd when the user chooses offline play. From then on _Connect answers
    /// every request with RESPONSE_OK at once, without touching the network, and nothing in this
    /// class clears it again.
    /// </summary>
    public bool playOffline = false;

    /// <summary>
    /// Any environment other than production or staging, including values added to BuildConst.ENV
    /// later, falls back to the dev domain.
    /// </summary>
    public static string DOMAIN {
        get {
            if( BuildConst.APP_ENV == BuildConst.ENV.PRODUCTION ) {
                return DOMAIN_PRD;
            } else if ( BuildConst.APP_ENV == BuildConst.ENV.STAGING ) {
                return DOMAIN_STG;
            } else {
                return DOMAIN_DEV;
            }
        }
    }

    /// <summary>
    /// Only production has a separate help host; staging and dev serve the help pages from the same
    /// host as their API.
    /// </summary>
    public static string DOMAIN_HELP {
        get {
            if( BuildConst.APP_ENV == BuildConst.ENV.PRODUCTION ) {
                return DOMAIN_PRD_HELP;
            } else if ( BuildConst.APP_ENV == BuildConst.ENV.STAGING ) {
                return DOMAIN_STG;
            } else {
                return DOMAIN_DEV;
            }
        }
    }

    /// <summary>
    /// 接続情報
    /// </summary>
    class ConnectInfo {
        public string url;
        /// <summary>
        /// Read only by connectError, which decides from it whether a failed request shows a dialog
        /// at all and which buttons and actions that dialog offers.
        /// </summary>
        public ERROR_TYPE errorType;

        public ConnectInfo( string url, ERROR_TYPE errorType ) {
            this.url = url;
            this.errorType = errorType;
        }
    }

	/// <summary>
	/// 接続テーブル
	/// </summary>
	private static readonly Dictionary<ConnectDest,ConnectInfo> Infos = new Dictionary<ConnectDest, ConnectInfo> {
		//起動時の接続
        {ConnectDest.BOOT, new ConnectInfo("index.php/boot/top", ERROR_TYPE.RETRY) },
        {ConnectDest.MASTER_GET, new ConnectInfo("index.php/master/get", ERROR_TYPE.RETRY_OFFLINE) },
		{ConnectDest.RESOURCE_GET, new ConnectInfo("index.php/master/res", ERROR_TYPE.RETRY) },
		//通常起動時の接続
		{ConnectDest.RESUME, new ConnectInfo("index.php/user/resume", ERROR_TYPE.RETRY) },
		//ユーザー作成
		{ConnectDest.USER_CREATE, new ConnectInfo("index.php/user/create", ERROR_TYPE.RETRY) },
		//ユーザー情報取得
		{ConnectDest.USER_GET, new ConnectInfo("index.php/user/status", ERROR_TYPE.RETRY) },
		//ユーザー情報修正
		{ConnectDest.USER_MODIFY, new ConnectInfo("index.php/user/modify", ERROR_TYPE.RETRY_CANCEL) },
		//ユーザー情報の初期化
		{ConnectDest.USER_INIT, new ConnectInfo("index.php/user/init", ERROR_TYPE.RETRY_CANCEL) },
        //ゲーム開始
        { ConnectDest.USER_GAMESTART, new ConnectInfo("index.php/user/gamestart", ERROR_TYPE.RETRY) },
        //いいね
        { ConnectDest.USER_GOOD, new ConnectInfo("index.php/user/good", ERROR_TYPE.RETRY_CANCEL) },
        //下宿成績
        { ConnectDest.USER_RECORD, new ConnectInfo("index.php/user/grecord", ERROR_TYPE.RETRY_CANCEL) },
        { ConnectDest.USER_RECORD_OTHER, new ConnectInfo("index.php/user/grecord", ERROR_TYPE.RETRY_CANCEL) },
        //アイコン
		{ConnectDest.ICON_INIT, new ConnectInfo("index.php/user/iicon", ERROR_TYPE.RETRY_CANCEL) },
		{ConnectDest.ICON_SET, new ConnectInfo("index.php/user/cicon", ERROR_TYPE.RETRY_CANCEL) },
		{ConnectDest.ICON_GET, new ConnectInfo("index.php/user/gicon", ERROR_TYPE.IGNORE) },
        { ConnectDest.ICON_GET2, new ConnectInfo("index.php/gicon", ERROR_TYPE.IGNORE) },
        //ロビー
        { ConnectDest.ROOM_STATUS, new ConnectInfo("index.php/room/status", ERROR_TYPE.NOUSE) },
        { ConnectDest.ROOM_SEND_CHAT, new ConnectInfo("index.php/room/set_com", ERROR_TYPE.IGNORE) },
        { ConnectDest.ROOM_SEND_CHAT_LOG, new ConnectInfo("index.php/room/set_com", ERROR_TYPE.IGNORE) },
        //部屋セットアップ
		{ConnectDest.ROOM_CREATE, new ConnectInfo("index.php/room/create", ERROR_TYPE.RETRY_CANCEL) },
		{ConnectDest.ROOM_ENTER, new ConnectInfo("index.php/room/enter", ERROR_TYPE.RETRY_CANCEL) },
		{ConnectDest.ROOM_JOIN, new ConnectInfo("index.php/room/join", ERROR_TYPE.RETRY_CANCEL) },
		{ConnectDest.ROOM_JOIN_CANCEL, new ConnectInfo("index.php/room/cancel", ERROR_TYPE.RETRY) },
		{ConnectDest.ROOM_SET_PLAYER, new ConnectInfo("index.php/room/set_player", ERROR_TYPE.RETRY_CANCEL) },
		{ConnectDest.ROOM_EXIT, new ConnectInfo("index.php/room/exit", ERROR_TYPE.RETRY_CANCEL) },
        { ConnectDest.ROOM_START, new ConnectInfo("index.php/room/start", ERROR_TYPE.NOUSE) },
        //対戦終了時のデータ送信
        { ConnectDest.ROOM_RESULT, new ConnectInfo("index.php/room/result", ERROR_TYPE.RETRY) },
        { ConnectDest.ROOM_RESULT_LOCAL, new ConnectInfo("index.php/room/result", ERROR_TYPE.RETRY) },
        { ConnectDest.ROOM_PLAYLOG, new ConnectInfo("index.php/room/play", ERROR_TYPE.IGNORE) },
		//フレンド
		{ConnectDest.FRIEND_LIST, new ConnectInfo("index.php/friend/list", ERROR_TYPE.RETRY) },
		{ConnectDest.FRIEND_APPLY, new ConnectInfo("index.php/friend/apply", ERROR_TYPE.RETRY_CANCEL) },
		{ConnectDest.FRIEND_CANCEL, new ConnectInfo("index.php/friend/cancel", ERROR_TYPE.RETRY_CANCEL) },
		{ConnectDest.FRIEND_BLOCK, new ConnectInfo("index.php/friend/block", ERROR_TYPE.RETRY_CANCEL) },
		{ConnectDest.FRIEND_UNBLOCK, new ConnectInfo("index.php/friend/unblock", ERROR_TYPE.RETRY_CANCEL) },
		{ConnectDest.FRIEND_SEARCH, new ConnectInfo("index.php/friend/info", ERROR_TYPE.RETRY_CANCEL) },
		//一般連絡系
		{ConnectDest.REPORT_READ_NEWS, new ConnectInfo("index.php/report/rnews", ERROR_TYPE.RETRY_CANCEL) },
		{ConnectDest.REPORT_READ_NOTICE, new ConnectInfo("index.php/report/rnotice", ERROR_TYPE.RETRY_CANCEL) },
		{ConnectDest.REPORT_READ_GIFT, new ConnectInfo("index.php/report/rgift", ERROR_TYPE.RETRY_CANCEL) },
		{ConnectDest.REPORT_ERROR, new ConnectInfo("index.php/report/error", ERROR_TYPE.IGNORE) },
        //トリガー処理
        { ConnectDest.TRIGGER_EXEC, new ConnectInfo("index.php/trigger/extr", ERROR_TYPE.RETRY_CANCEL) },
        { ConnectDest.TRIGGER_EXEC_NOSYNC, new ConnectInfo("index.php/trigger/extr", ERROR_TYPE.IGNORE) },
        //購入処理
        { ConnectDest.PURCHASE_PREPARE, new ConnectInfo("index.php/pp/top", ERROR_TYPE.RETRY_CANCEL) },
        { ConnectDest.PURCHASE_RESULT, new ConnectInfo("index.php/pc/top", ERROR_TYPE.RETRY) },
        { ConnectDest.PURCHASE_RESTORE, new ConnectInfo("index.php/pr/top", ERROR_TYPE.RETRY) },
        //データ引き継ぎ
        { ConnectDest.TRANSFER_GET_USERCREATE, new ConnectInfo("index.php/transfer/get", ERROR_TYPE.RETRY_CANCEL) },
        { ConnectDest.TRANSFER_GET, new ConnectInfo("index.php/transfer/get", ERROR_TYPE.RETRY_CANCEL) },
        { ConnectDest.TRANSFER_PUT, new ConnectInfo("index.php/transfer/put", ERROR_TYPE.RETRY_CANCEL) },
        //広告関連
        { ConnectDest.REWARD_START, new ConnectInfo("index.php/ad/start", ERROR_TYPE.RETRY_CANCEL) },
        { ConnectDest.REWARD_END, new ConnectInfo("index.php/ad/end", ERROR_TYPE.RETRY) },
        // ランキング
        { ConnectDest.RANKING_GET, new ConnectInfo("index.php/ranking/get", ERROR_TYPE.RETRY_CANCEL) },
        // プッシュ通知
        { ConnectDest.PUSH_CONF, new ConnectInfo("index.php/user/pushconf", ERROR_TYPE.IGNORE) },
        // 開発機能
        { ConnectDest.DEV_LIFE_HEAL, new ConnectInfo("index.php/dev/heal", ERROR_TYPE.RETRY_CANCEL) },
        { ConnectDest.DEV_GAME_LOGTEXT, new ConnectInfo("index.php/dev/devlog", ERROR_TYPE.RETRY_CANCEL) },
        { ConnectDest.DEV_TRIGGER_INIT, new ConnectInfo("index.php/dev/del_trigger", ERROR_TYPE.RETRY_CANCEL) },
        { ConnectDest.DEV_RECORD_CONTROL, new ConnectInfo("index.php/dev/ctrl_record", ERROR_TYPE.RETRY_CANCEL) },
    };

    /// <summary>
    /// Relative help pages appended to DOMAIN_HELP by the OpenHelp* methods; the part after # picks
    /// a section within the page.
    /// </summary>
    private const string URL_HELP = "help/index.html";
    private const string URL_HELP_VERSIONUP_ANDROID = "help/99.html#06";
	private const string URL_HELP_VERSIONUP_IOS = "help/99.html#05";
    private const string URL_HELP_ICON = "help/05.html#00";
    private const string URL_HELP_BOOTERROR = "help/99.html#07";
    private const string URL_HELP_MANNER = "help/05.html#01";
    /// <summary>
    /// Absolute address, opened as-is with no environment prefix.
    /// </summary>
    private const string URL_APPLILIST = "https://www.studio.example/sp/products.html";

    private const string IOS_APPID = "YOUR_IOS_APP_ID";
    public const string STOREURL_IOS = "https://itunes.apple.com/app/idYOUR_IOS_APP_ID";
    private const string REVIEWURL_IOS = "http://itunes.apple.com/app/idYOUR_IOS_APP_ID?action=write-review";
    /// <summary>
    /// The https form opens the store page in a browser, while the market: form asks Android to
    /// open the store app directly.
    /// </summary>
    public const string STOREURL_ANDROID_HTTP = "https://play.google.com/store/apps/details?id=YOUR_ANDROID_PACKAGE_ID&hl=ja";
	public const string STOREURL_ANDROID = "market://details?id=YOUR_ANDROID_PACKAGE_ID&hl=ja";
    private const string REVIEWURL_ANDROID = "market://details?id=YOUR_ANDROID_PACKAGE_ID&hl=ja";
    public const string INVITEURL_LINE = "https://www.studio.example/sns/jrvs.html";
    #endregion

    #region 問い合わせ
    /// <summary>
    /// Selects what OpenToiawase writes into the inquiry field; DEFAULT is also what the
    /// account-ban dialog's support button uses.
    /// </summary>
    public enum ToiawaseType {
        DEFAULT, BOOTERROR, FORCECLOSE,
    }

    public static void OpenAppliList() {
        Application.OpenURL( URL_APPLILIST );
    }
    /// <summary>
    /// Opens the help index under DOMAIN_HELP for the current build environment.
    /// </summary>
    public static void OpenHelp() {
        string url = DOMAIN_HELP + URL_HELP;
        Application.OpenURL(url);
    }

    /// <summary>
    /// Android help is the default; only RuntimePlatform.IPhonePlayer gets the iOS section, so the
    /// editor and every other platform show the Android page.
    /// </summary>
    public static void OpenHelpVersionUp() {
        string url = DOMAIN_HELP + URL_HELP_VERSIONUP_ANDROID;
        if( Application.platform == RuntimePlatform.IPhonePlayer ) {
            url = DOMAIN_HELP + URL_HELP_VERSIONUP_IOS;
        }
        Application.OpenURL(url);
    }
    public static void OpenHelpIcon() {
        string url = DOMAIN_HELP + URL_HELP_ICON;
        Application.OpenURL(url);
    }
    public static void OpenHelpBootError() {
        string url = DOMAIN_HELP + URL_HELP_BOOTERROR;
        Application.OpenURL(url);
    }
    public static void OpenHelpManner() {
        string url = DOMAIN_HELP + URL_HELP_MANNER;
        Application.OpenURL(url);
    }

    //引き継ぎ用コードをメール
    public static void OpenMailTransferCode() {
        // An empty address leaves the mailto recipient blank, so the user picks one in the mail
        // app. The body carries the user name and transfer code read from UserStatus at the moment
        // of the call.
        string email = string.Empty;
        string subject = "人狼ジャッジメント お客様コード";

        StringBuilder body = new StringBuilder();
        // AppendLine ends each line with Environment.NewLine; those line breaks are
        // percent-encoded along with everything else below.
        body.Append("ユーザー名は「");
        body.Append(UserStatus.Instance.name_user);
        body.AppendLine("」です。");
        body.Append("お客様コードは「");
        body.Append(UserStatus.Instance.code_transfer);
        body.AppendLine("」です。");
        body.AppendLine("大切に保管し、第三者へ教えたり");
        body.AppendLine("公開したりしないでください。");

        string text_subject = body.ToString();
        subject = System.Uri.EscapeDataString(subject);
        text_subject = System.Uri.EscapeDataString(text_subject);

        string url = "mailto:" + UnityEngine.WWW.EscapeURL(email) + "?subject=" + subject + "&body=" + text_subject;
        Application.OpenURL(url);
    }

    //問い合わせメール
    public static void OpenToiawase( ToiawaseType toiawaseType ) {
		// Builds a support mail to a fixed address. The body ends with the transfer code, install
		// id, an encrypted user id, versions and device data, under a note asking the user not to
		// edit them.
		string email = "support-jrvs@studio.example";
        string subject = "お問い合わせ（人狼ジャッジメント）";

        string authString = string.Empty;
        // Users without a server id (id_user 0 or less) get an empty token, so the ID line ends in
        // a bare slash, for example "ID:<install id>/".
        if( UserStatus.Instance.id_user > 0 ) {
            authString = Cipher.encrypt_rijndael( "userid=" + UserStatus.Instance.id_user, "YOUR_CIPHER_KEY" );
        }

        // Body layout: greeting, the user's name, the inquiry field, three blank lines, the
        // mail-filter notes, and then the fixed identification block.
        StringBuilder sb = new StringBuilder();
        sb.Append("この度は「人狼ジャッジメント」をご遊戯いただき、ありがとうございます。");
        sb.AppendLine();
        sb.AppendLine();
        sb.Append("あなたのお名前：");
        sb.Append(UserStatus.Instance.name_user);
        sb.AppendLine();
        sb.AppendLine();

        // The type fills the inquiry field: BOOTERROR writes the two BootError values in brackets
        // separated by a comma, FORCECLOSE appends the saved room force-close data on the
        // following lines, and DEFAULT leaves the field empty for the user to type into.
        if( toiawaseType == ToiawaseType.BOOTERROR ) {
            sb.Append("お問い合わせ内容：起動しない[");
            sb.Append(BootError.Instance.value_bootError1);
            sb.Append(",");
            sb.Append(BootError.Instance.value_bootError2);
            sb.Append("]");
        } else if ( toiawaseType == ToiawaseType.FORCECLOSE ) {
            sb.AppendLine("お問い合わせ内容：強制閉鎖");
            sb.Append(TemporaryData.Instance.GetRoomForceCloseData());
            sb.AppendLine( string.Empty );
        } else {
            sb.Append("お問い合わせ内容：");
        }
        sb.AppendLine();
        sb.AppendLine();
        sb.AppendLine();
        sb.Append("※携帯電話の迷惑メール受信設定などを行なっておりますと");
        sb.AppendLine();
        sb.Append("※返信メールが受け取れないことがございます。");
        sb.AppendLine();
        sb.Append("※「studio.example」からのメールを受け取れるように設定してください。");
        sb.AppendLine();
        sb.Append("※以下の内容は変更しないようにお願いいたします。");
        sb.AppendLine();
        sb.Append("お客様コード:");
        sb.Append(UserStatus.Instance.code_transfer);
        sb.AppendLine();
        sb.Append("ID:");
        sb.Append( UserStatus.Instance.id_userappid );
        sb.Append( "/" );
        sb.Append(authString);
        sb.AppendLine();
        // Version line: the native bundle version, BuildConst.APP_VERSION and the operating system
        // string, separated by " / ".
        sb.Append("Ver:");
        sb.Append( PluginUtility.BundleVersion );
        sb.Append( " / " );
        sb.Append( BuildConst.APP_VERSION );
        sb.Append( " / " );
        sb.Append( SystemInfo.operatingSystem );
        sb.AppendLine();
        // Environment line: device model and graphics device name from SystemInfo, separated by a
        // space.
        sb.Append("環境:");
        sb.Append( SystemInfo.deviceModel );
        sb.Append( " " );
        sb.Append( SystemInfo.graphicsDeviceName );

        // Same escaping as the transfer-code mail before the mailto URL is handed to the OS.
        string text_subject = sb.ToString();
        subject = System.Uri.EscapeDataString(subject);
        text_subject = System.Uri.EscapeDataString(text_subject);

        string url = "mailto:" + UnityEngine.WWW.EscapeURL(email) + "?subject=" + subject + "&body=" + text_subject;
        Application.OpenURL(url);
    }
    #endregion

    public static void OpenVersionUp() {

        // Production opens the Android market: store link whatever the platform; every other
        // environment opens a fixed test distribution page.
        if( BuildConst.APP_ENV == BuildConst.ENV.PRODUCTION ) {
            Application.OpenURL( STOREURL_ANDROID );
        } else {
            Application.OpenURL( "https://testflight.studio.example/app?id=18" );
        }
    }

    public static void OpenReview() {
        Application.OpenURL( STOREURL_ANDROID );
    }

        //つぶやきをシェア---

    public static void TsubuyakiTwitter( string title, string text ) {
        // text is inserted by string.Format without any escaping, so callers must pass it already
        // URL-encoded; the finished URL and title go to the native share plugin.
        string urlFormat = "https://twitter.com/share?text={0}";
        string url = string.Format( urlFormat, text );
        PluginUtility.instance.Share( url, title );
    }
    /// <summary>
    /// Same as TsubuyakiTwitter but with the LINE message link format; text must likewise arrive
    /// URL-encoded.
    /// </summary>
    public static void TsubuyakiLine( string title, string text ) {
        string urlFormat = "http://line.me/R/msg/text/?{0}";
        string url = string.Format( urlFormat, text );
        PluginUtility.instance.Share( url, title );
    }
    /// <summary>
    /// Same mailto pattern as OpenMailTransferCode, with the caller's title as subject and text as
    /// body, both escaped here rather than by the caller.
    /// </summary>
    public static void TsubuyakiMail( string title, string text ) {

        string email = string.Empty;
        string subject = title;

        subject = System.Uri.EscapeDataString(subject);
        string text_subject = System.Uri.EscapeDataString(text);

        string url = "mailto:" + UnityEngine.WWW.EscapeURL(email) + "?subject=" + subject + "&body=" + text_subject;
        Application.OpenURL(url);
    }

    /**
     * 共通のクエリを設定する
     */
    private void SetCommonQuery( Dictionary<string, string> query ) {
		// Adds the fields every request through _Connect carries; os is always sent as 1.
		// Dictionary.Add throws on an existing key, so a caller's query must not already hold
		// userid, os, appver, defver, tc or bv, and this method must run at most once per
		// dictionary.
		query.Add("userid", UserStatus.Instance.id_user.ToString() );
		query.Add("os", 1.ToString() );
        query.Add("appver", BuildConst.APP_VERSION.ToString());
		query.Add("defver", UserStatus.Instance.mst_define_version.ToString() );
		query.Add("tc", UserStatus.Instance.count_transfer.ToString());
        query.Add("bv", UnityEngine.Application.version);
    }

    /// <summary>
    /// 接続先のURLを取得する
    /// </summary>
    public static string GetUrl( ConnectDest dest ) {
        // Builds the same address _Connect uses; throws KeyNotFoundException for a destination
        // missing from Infos.
        return DOMAIN + Infos[dest].url;
    }

    /// <summary>
    /// 接続状態を初期化する
    /// </summary>
    public static void Clean() {
        // Resets the shared request state, including both callbacks and the connecting flag.
        // _Connect calls it before each request so nothing from a previous reply leaks into the
        // next one.
        Instance.return_code = 0;
        Instance.return_bytes = null;
        Instance.connecting = false;
        Instance.onSuccessAction = null;
        Instance.onErrorAction = null;
    }

    /** 
	 * 外部から接続を開始する
	*/
	private static void Connecting( ConnectDest dest, Dictionary<string, string> query, SuccessAction successAction, ErrorAction errorAction ) {
		
        // Drops the call when the same destination is already in flight, for example a second tap
        // on the same button; the dropped call's callbacks are never invoked. A different
        // destination is still started and waits inside _Connect.
        if( Instance.connecting && Instance.connectDest == dest ) {
            //同じリクエスト中だったら戻る※対戦結果だけ２繋ぎ
            return;
        }

        // Each accepted call starts its own coroutine. Several may wait at the same time; the
        // first to resume sets connecting before it yields again, so the rest keep waiting and
        // leave the loop one by one.
        Instance.StartCoroutine(Instance._Connect(dest,query,successAction,errorAction) );
	}

    /// <summary>
    /// コネクタの本体
    /// </summary>
    private IEnumerator _Connect( ConnectDest dest, Dictionary<string, string> query, SuccessAction successAction, ErrorAction errorAction) {

        // Offline mode answers every request with RESPONSE_OK straight away; no query is sent and
        // no reply sections are applied.
        if(playOffline) {
            if( successAction != null ) {
                successAction(HttpConnecter.RESPONSE_OK);
            }
            yield break;
        }

		// Serialises requests: waits frame by frame until the running request clears connecting in
		// connectSuccess, connectError's silent branches, ConnectErrorEnd or ConnectOfflineEnd.
		while (this.connecting) {
			yield return null;
		}

        // Clean runs only after the wait, so it cannot wipe the state of the request that was
        // still running.
        Clean();
        SetCommonQuery( query );

        // Sends the client's current version of each master table and of the resources. Only
        // requests through this path carry these fields; the log queue and the icon fetch do not.
        query.Add("mv_char", UserStatus.Instance.mst_chara_version.ToString() );
		query.Add("mv_play", UserStatus.Instance.mst_player_version.ToString() );
		query.Add("mv_stmp", UserStatus.Instance.mst_stamp_version.ToString() );
		query.Add("mv_expl", UserStatus.Instance.mst_explain_version.ToString() );
		query.Add("mv_ngw", UserStatus.Instance.mst_ngword_version.ToString() );
		query.Add("mv_tw", UserStatus.Instance.mst_themeword_version.ToString() );
        query.Add("mv_shop", UserStatus.Instance.mst_shop_version.ToString());
        query.Add("mv_ev", UserStatus.Instance.mst_event_version.ToString());
        query.Add("resver", UserStatus.Instance.res_version.ToString() );

		// From here until the reply, connecting, return_code, the callbacks and connectDest
		// describe this request and are read by connectSuccess, connectError, ConnectRetry and
		// ConnectErrorEnd.
		this.connecting = true;
		this.return_code = 0;
		this.onSuccessAction = successAction;
        this.onErrorAction = errorAction;
		
		this.connectDest = dest;
		// The URL is built from Instance.connectDest, which was just set to dest, so it matches
		// the address ConnectRetry resends to later.
		string url = DOMAIN + Infos[Instance.connectDest].url;
        // ROOM_STATUS runs without the loading overlay, unlike every other destination sent here.
        if( dest != ConnectDest.ROOM_STATUS ) {
            OpenConnectingDialog();
        }

        // connectSuccess receives the finished request and its text; connectError receives a
        // numeric code, which it shows in brackets when it is positive.
        HTTPManager.Connect(url, query, connectSuccess, connectError, HTTPManager.RequestType.Normal);
    }
    /// <summary>
    /// 接続先
    /// </summary>
    private ConnectDest connectDest = ConnectDest.BOOT;
    /// <summary>
    /// Non-zero only after ConnectGetRecordOtehr. While set, connectSuccess files the reply's param
    /// and record rows under this user in Ranking instead of the player's own Param and Record;
    /// connectSuccess sets it back to 0 at its end.
    /// </summary>
    private int connectTargetUserId = 0;

    /// <summary>
    /// 成功時のコールバック
    /// </summary>
    /// <param name="n">レスポンスコード</param>
    public delegate void SuccessAction(int n);

    /// <summary>
    /// Receives the server status for every reply that reaches the end of connectSuccess, not only
    /// RESPONSE_OK, so callers compare the code themselves; in offline mode it always receives
    /// RESPONSE_OK.
    /// </summary>
    private SuccessAction onSuccessAction;

    /// <summary>
    /// 失敗時のコールバック
    /// </summary>
    /// <param name="n">ステータスコード</param>
    /// <param name="s">ステータス文字列</param>
    public delegate void ErrorAction(int n,string s);

    /// <summary>
    /// Invoked through this field only by ConnectErrorEnd after the user declines a retry, with
    /// return_code: 0 for a failed transfer, since _Connect reset it, or the server status for 400
    /// and 5xx replies.
    /// </summary>
    private ErrorAction onErrorAction;

    #region 接続API

    /**
      * 起動時接続API
     */
    public static void ConnectBoot(SuccessAction successAction, ErrorAction errorAction) {

		// Empty query: _Connect adds the shared fields and master versions, so boot needs nothing
		// else.
		Dictionary<string,string> query = new Dictionary<string, string>();

        Connecting(ConnectDest.BOOT,query,successAction,errorAction);
	}

    /// <summary>
    /// 通常起動時のAPI
    /// </summary>
    public static void ConnectResume( SuccessAction successAction, ErrorAction errorAction) {
		
		Dictionary<string,string> query = new Dictionary<string,string>();
		// termid carries UserStatus.id_userappid; most user endpoints send it under this key,
		// while ConnectTransferUser sends the same value as appid.
		query.Add("termid", UserStatus.Instance.id_userappid );
        Connecting(ConnectDest.RESUME, query, successAction, errorAction);
    }

    /// <summary>
    /// マスター情報取得
    /// </summary>
    public static void ConnectGetMaster(SuccessAction successAction, ErrorAction errorAction) {

        Dictionary<string,string> query = new Dictionary<string,string>();
		
        Connecting(ConnectDest.MASTER_GET, query, successAction, errorAction);

    }

    /// <summary>
    /// リソース情報取得
    /// </summary>
    public static void ConnectGetResource(SuccessAction successAction, ErrorAction errorAction) {

        Dictionary<string,string> query = new Dictionary<string,string>();
		
        Connecting(ConnectDest.RESOURCE_GET, query, successAction, errorAction);
    }

    /// <summary>
    /// ユーザーデータ作成
    /// </summary>
    public static void ConnectCreateUser( string username, SuccessAction successAction, ErrorAction errorAction) {

        Dictionary<string,string> query = new Dictionary<string,string>();
		// Sends the chosen nickname together with the OS and device model strings from SystemInfo.
		query.Add("termid", UserStatus.Instance.id_userappid );
		query.Add("nickname", username );
        query.Add("osver", SystemInfo.operatingSystem);
        query.Add("device", SystemInfo.deviceModel);

        Connecting(ConnectDest.USER_CREATE, query, successAction, errorAction);

    }

    /// <summary>
    /// 引き継ぎコード取得
    /// </summary>
    public static void ConnectTransferCodeGet( bool createUser, SuccessAction successAction, ErrorAction errorAction) {

        Dictionary<string, string> query = new Dictionary<string, string>();
        // Both destinations hit the same URL with the same error handling; choosing one by
        // createUser keeps them apart in the duplicate check in Connecting.
        if( createUser == true ) {
            Connecting( ConnectDest.TRANSFER_GET_USERCREATE, query, successAction, errorAction);
            return;
        }

        Connecting( ConnectDest.TRANSFER_GET, query, successAction, errorAction);
    }

    /// <summary>
    /// データ引き継ぎ
    /// </summary>
    public static void ConnectTransferUser( string username, string transfercode, SuccessAction successAction, ErrorAction errorAction) {

        Dictionary<string, string> query = new Dictionary<string, string>();
        // Sends the typed transfer code and name together with this install's appid, OS and device
        // strings.
        query.Add("appid", UserStatus.Instance.id_userappid );
        query.Add("code", transfercode );
        query.Add("name", username);
        query.Add("osver", SystemInfo.operatingSystem);
        query.Add("device", SystemInfo.deviceModel);

        Connecting(ConnectDest.TRANSFER_PUT, query, successAction, errorAction);

    }

    /// <summary>
    ///  ユーザーデータ変更
    /// </summary>
    public static void ConnectModifyUser( string username, SuccessAction successAction, ErrorAction errorAction) {

        Dictionary<string,string> query = new Dictionary<string,string>();
		// Same termid and nickname keys as user creation, without the OS or device fields.
		query.Add("termid", UserStatus.Instance.id_userappid );
		query.Add("nickname", username );

		Connecting(ConnectDest.USER_MODIFY, query, successAction, errorAction);
    }

    /// <summary>
    ///  旧データ引き継ぎ時に不要データを削除
    /// </summary>
    public static void ConnectInitializeUser( SuccessAction successAction, ErrorAction errorAction ) {
        Dictionary<string, string> query = new Dictionary<string, string>();
        query.Add("termid", UserStatus.Instance.id_userappid);

        Connecting(ConnectDest.USER_INIT, query, successAction, errorAction);
    }

    /// <summary>
    ///  ユーザー情報を取得
    /// </summary>
    public static void ConnectGetUser( SuccessAction successAction, ErrorAction errorAction ) {
        Dictionary<string, string> query = new Dictionary<string, string>();
        query.Add("termid", UserStatus.Instance.id_userappid);

        Connecting(ConnectDest.USER_GET, query, successAction, errorAction);
    }

    /// <summary>
    ///  下宿成績
    /// </summary>
	public static void ConnectGetRecord( SuccessAction successAction, ErrorAction errorAction ) {
		Dictionary<string, string> query = new Dictionary<string, string>();
		// No targetid here and connectTargetUserId is not set, so the reply's param and record
		// rows go to the player's own Param and Record.
		Connecting(ConnectDest.USER_RECORD, query, successAction, errorAction);
	}
	public static void ConnectGetRecordOtehr( int targetUserId, SuccessAction successAction, ErrorAction errorAction ) {
        // Set before the request starts, because connectSuccess reads it when the reply arrives to
        // route param and record rows to Ranking for targetUserId.
        instance.connectTargetUserId = targetUserId;
		Dictionary<string, string> query = new Dictionary<string, string>();
		query.Add("targetid", targetUserId.ToString() );
		Connecting(ConnectDest.USER_RECORD_OTHER, query, successAction, errorAction);
	}

    /// <summary>
    /// ゲームスタート（対面対戦で複数デバイスを使用した時に使用スルー通知用）
    /// </summary>
    public static void ConnectUserGameStart( int roomId, SuccessAction successAction, ErrorAction errorAction ) {

        Dictionary<string, string> query = new Dictionary<string, string>();
        query.Add( "roomid", roomId.ToString() );

        Connecting(ConnectDest.USER_GAMESTART, query, successAction, errorAction);
    }

    /// <summary>
    /// いいねボタンを押す
    /// </summary>
    public static void ConnectUserGoodJob( int roomId, int targetUserId, SuccessAction successAction, ErrorAction errorAction) {
		
        Dictionary<string, string> query = new Dictionary<string, string>();
        query.Add("roomid", roomId.ToString() );
		query.Add("targetid", targetUserId.ToString() );

		Connecting(ConnectDest.USER_GOOD, query, successAction, errorAction);
    }

    /// <summary>
    ///  アイコンを初期化
    /// </summary>
    public static void ConnectIconInit( SuccessAction successAction, ErrorAction errorAction) {
        Dictionary<string, string> query = new Dictionary<string, string>();

		Connecting(ConnectDest.ICON_INIT, query, successAction, errorAction);
    }

    /// <summary>
    /// アイコンを登録する
    /// </summary>
    public static void ConnectIconSet( SuccessAction successAction, ErrorAction errorAction) {
        Dictionary<string, string> query = new Dictionary<string, string>();

		// Uploads IconManager.icon_bytes_tmp as base64, so the new icon must be staged there
		// before this call.
		query.Add("icon", Cipher.encode_base64(IconManager.Instance.icon_bytes_tmp));

        Connecting(ConnectDest.ICON_SET, query, successAction, errorAction);
    }

    /// <summary>
    /// アイコンを取得する
    /// </summary>
    public static void ConnectIconGet(int targetUserId, int targetIconVer,System.Action<int, int, byte[]> endAction) {

        // Icon fetches bypass Connecting: each runs its own coroutine with no shared state, no
        // loading overlay and no retry dialog, so fetches can overlap each other and any running
        // request.
        Instance.StartCoroutine(Instance._ConnectGetIcon(targetUserId, targetIconVer, endAction) );
    }
    private IEnumerator _ConnectGetIcon(int userId, int iconVer, System.Action<int, int, byte[]> endAction) {

        // Builds its own form instead of calling SetCommonQuery: of the shared fields only userid,
        // os, appver and bv are sent, plus the icon version and target user, and it always posts
        // to ICON_GET2's path.
        WWWForm query = new WWWForm();
        query.AddField("iconver",iconVer.ToString());
        query.AddField("targetid",userId.ToString());
        query.AddField("userid",UserStatus.Instance.id_user.ToString());
        query.AddField("os", 1.ToString());
        query.AddField("appver", BuildConst.APP_VERSION.ToString());
        query.AddField("bv", UnityEngine.Application.version);
        
        string url = DOMAIN + Infos[ConnectDest.ICON_GET2].url;
        long tmp = Utility.getMillSeconds();

        WWW con = new WWW(url,query);

        // Yielding on the WWW object resumes this coroutine once the download has finished or
        // failed.
        yield return con;

        // Defaults handed to endAction when the download fails or the status is not RESPONSE_OK:
        // status 0, version 0 and null data.
        int icon_status = 0;
        int icon_version = 0;
        byte[] icon_data = null;

        if (con.error == null) {
            List<byte> bytes = new List<byte>(con.bytes);
            int offset = 0;
            // Binary reply read in order: an int status, then only on RESPONSE_OK a byte icon
            // status, a short version and a base64 string decoded to image bytes; offset advances
            // past each field as it is read.
            int return_code = Utility.ReadByteToInt(bytes, ref offset);
            if (return_code == HttpConnecter.RESPONSE_OK) {
                icon_status = Utility.ReadByteToByte(bytes, ref offset);
                icon_version = Utility.ReadByteToShort(bytes, ref offset);
                icon_data = Cipher.decode_base64_tobyte(Utility.ReadByteToString(bytes, ref offset));
            }
        }

        if( endAction != null ) {
            endAction(icon_status, icon_version, icon_data);
        }

    }

    /// <summary>
    /// チャット送信
    /// </summary>
    public static void ConnectSendComment(int roomId, int groupId, int turnDay, string comment,int offset, bool containNg, SuccessAction successAction, ErrorAction errorAction,bool forlog) {

        Dictionary<string, string> query = new Dictionary<string, string>();
        query.Add("termid", UserStatus.Instance.id_userappid);
        query.Add("lobby", TemporaryData.Instance.getLobbyType().ToString());
        query.Add("roomid", roomId.ToString() );
		query.Add("groupid", groupId.ToString() );
		query.Add("day", turnDay.ToString() );
		query.Add("comtype", "1" );
		query.Add("comment", comment );

        query.Add("offset", offset.ToString());
        // t is the server time string held by TemporaryData; isng is "1" when the caller found an
        // NG word in the comment, otherwise "0".
        query.Add( "t", TemporaryData.Instance.serverDateTimeString );
        query.Add("isng", containNg ? "1" : "0");

        // Log sends skip Connecting: the shared fields are added here because _Connect will not
        // run, the request joins the queue drained by Update, and successAction and errorAction
        // are never called.
        if( forlog ) {
            instance.SetCommonQuery(query);
            instance.ConnectLog(ConnectDest.ROOM_SEND_CHAT_LOG, query);
        } else {
            Connecting(ConnectDest.ROOM_SEND_CHAT, query, successAction, errorAction);
        }
    }

    /// <summary>
    /// 部屋を作成
    /// </summary>
    public static void ConnectRoomCreate(string roomName, int rulePlayNum, int rulePlayTime, string roleList, string ruleList, int playerId, int playerRnd, SuccessAction successAction, ErrorAction errorAction) {
		
		Dictionary<string,string> query = new Dictionary<string,string> ();
		// turn_type is always sent as "0"; roleList and ruleList go as strings already built by
		// the caller.
		query.Add ("rule_player_num", rulePlayNum.ToString() );
		query.Add ("rule_play_time", rulePlayTime.ToString() );
		query.Add ("rule_chara", roleList );
		query.Add ("rule_other", ruleList );
		query.Add ("room_name", roomName );
		query.Add ("turn_type", "0" );
		query.Add ("playerid", playerId.ToString() );
		query.Add ("playerrnd", playerRnd.ToString() );
        // lobby comes from TemporaryData.getLobbyType, the same value chat and join requests send.
        query.Add("lobby", TemporaryData.Instance.getLobbyType().ToString());

        Connecting(ConnectDest.ROOM_CREATE, query, successAction, errorAction);
	}

    /// <summary>
    ///  部屋検索（待機所）
    /// </summary>
	public static void ConnectRoomEnter( int roomId, bool forlog, SuccessAction successAction, ErrorAction errorAction ) {

		Dictionary<string,string> query = new Dictionary<string, string>();
		query.Add ("roomid", roomId.ToString() );
        // forlog adds nodata=1; without it the key is left out entirely rather than sent as 0.
        if( forlog == true ) {
            query.Add("nodata", "1");
        }
        Connecting(ConnectDest.ROOM_ENTER, query, successAction, errorAction);
	}

    /// <summary>
    ///  部屋に参加する
    /// </summary>
	public static void ConnectRoomJoin( int roomId, int playerId, bool forlog, SuccessAction successAction, ErrorAction errorAction ) {

		Dictionary<string,string> query = new Dictionary<string, string>();
		query.Add ("roomid", roomId.ToString() );
		query.Add ("playerid", playerId.ToString() );
        query.Add("lobby", TemporaryData.Instance.getLobbyType().ToString());
        if ( forlog == true ) {
            query.Add("nodata", "1");
        }
        Connecting(ConnectDest.ROOM_JOIN, query, successAction, errorAction);
	}

    /// <summary>
    ///  部屋参加キャンセル
    /// </summary>
	public static void ConnectRoomJoinCacnel( int roomId, bool forlog, SuccessAction successAction, ErrorAction errorAction ) {

		Dictionary<string,string> query = new Dictionary<string, string>();
		query.Add ("roomid", roomId.ToString() );
        if( forlog == true ) {
            query.Add("nodata", "1");
        }
        Connecting(ConnectDest.ROOM_JOIN_CANCEL, query, successAction, errorAction);
	}

    /// <summary>
    /// 部屋から退出する
    /// </summary>
    /// <param name="roomId"></param>
    /// <param name="successAction"></param>
    /// <param name="errorAction"></param>
    public static void ConnectRoomExit( int roomId, bool forceClose, bool forlog, SuccessAction successAction, ErrorAction errorAction ) {

        Dictionary<string,string> query = new Dictionary<string, string>();
        query.Add("roomid", roomId.ToString() );
        // close=1 is sent only for a forced close; otherwise the key is omitted.
        if( forceClose ) {
            query.Add("close", "1");
        }
        Connecting(ConnectDest.ROOM_EXIT, query, successAction, errorAction);
    }

    /// <summary>
    /// 部屋の結果を送信する
    /// </summary>
    public static void ConnectRoomResult(int gametype, int roomId, int ownerId,int joinNum, int winGroupId, string addWinUserIds, int lastTurnDay,int playTime,string gameData, SuccessAction successAction, ErrorAction errorAction) {
		Dictionary<string, string> query = new Dictionary<string, string>();

		// ROOM_RESULT and ROOM_RESULT_LOCAL post the same fields to the same URL; the local
		// variant adds pc, the play count, and as a separate destination it is not dropped as a
		// duplicate of a running ROOM_RESULT.
		query.Add("gametype", gametype.ToString());

        query.Add("roomid", roomId.ToString());
        query.Add("ownerid", ownerId.ToString());
        query.Add("joinnum", joinNum.ToString());
        query.Add("wingrp", winGroupId.ToString());
        query.Add("awids", addWinUserIds);
        query.Add("turnday", lastTurnDay.ToString());
        query.Add("playtime", playTime.ToString() );
        query.Add("data", gameData);

        Connecting(ConnectDest.ROOM_RESULT,query, successAction, errorAction);
    }

    /// <summary>
    /// 部屋の結果を送信する
    /// </summary>
    public static void ConnectRoomResultLocal( int gametype, int roomId, int ownerId,int joinNum, int winGroupId, string addWinUserIds, int lastTurnDay,int playTime,string gameData,int playCount, SuccessAction successAction, ErrorAction errorAction) {
		Dictionary<string, string> query = new Dictionary<string, string>();
		query.Add("gametype", gametype.ToString());
        query.Add("roomid", roomId.ToString());
        query.Add("ownerid", ownerId.ToString());
        query.Add("joinnum", joinNum.ToString());
        query.Add("wingrp", winGroupId.ToString());
        query.Add("awids", addWinUserIds);
        query.Add("turnday", lastTurnDay.ToString());
        query.Add("playtime", playTime.ToString() );
        query.Add("data", gameData);
        query.Add( "pc" , playCount.ToString());
        Connecting(ConnectDest.ROOM_RESULT_LOCAL,query, successAction, errorAction);
    }

    /// <summary>
    /// フレンド情報取得
    /// </summary>
	public static void ConnectFriendList( int purpose, SuccessAction successAction, ErrorAction errorAction) {

        // The friend list is emptied before the request is sent, so it stays empty if the request
        // fails or the reply brings no entries; connectSuccess refills it only from a non-empty
        // list.
        Friend.Instance.ClearFriendList();

        Dictionary<string, string> query = new Dictionary<string, string>();
        // purpose is passed through as a number; the reply's friend section refills the list.
        query.Add("purpose", purpose.ToString());

        Connecting(ConnectDest.FRIEND_LIST, query, successAction, errorAction);
    }

    /// <summary>
    /// フレンド申請
    /// </summary>
    public static void ConnectFriendApply(int targetUserId, SuccessAction successAction, ErrorAction errorAction) {

        // Wraps the caller's callback: RESPONSE_OK passes straight through, while any other status
        // first shows an unexpected-error dialog with the code in brackets and then still goes to
        // successAction, not errorAction.
        SuccessAction tmpSuccessAction = delegate (int rc) {
            if (rc == RESPONSE_OK) {
                if (successAction != null) {
                    successAction(rc);
                }
            } else {
                ForwardDialog.instance.ShowDialog("予期せぬ処理が発生しました\n[" + rc + "]", delegate () {
                    if (successAction != null) {
                        successAction(rc);
                    }
                });
            }
        };

		Dictionary<string, string> query = new Dictionary<string, string>();
		query.Add("target", targetUserId.ToString());

        // Only the success side is wrapped; errorAction reaches Connecting unchanged and fires
        // after a declined retry.
        Connecting(ConnectDest.FRIEND_APPLY, query, tmpSuccessAction, errorAction);
    }

    /// <summary>
    /// フレンド削除
    /// </summary>
    public static void ConnectFriendCancel(int targetUserId, SuccessAction successAction, ErrorAction errorAction) {

        SuccessAction tmpSuccessAction = delegate (int rc) {
            if (rc == RESPONSE_OK) {
                if (successAction != null) {
                    successAction(rc);
                }
            } else {
                ForwardDialog.instance.ShowDialog("予期せぬ処理が発生しました\n[" + rc + "]", delegate () {
                    if (successAction != null) {
                        successAction(rc);
                    }
                });
            }
        };

		Dictionary<string, string> query = new Dictionary<string, string>();
		query.Add("target", targetUserId.ToString());

        // connectSuccess replaces the friend list only when the reply holds at least one entry, so
        // when the last friend is removed the stale entry is cleared here up front.
        if (Friend.Instance.GetFriendListCount() == 1) {
            Friend.Instance.ClearFriendList();
        }

        Connecting(ConnectDest.FRIEND_CANCEL, query, tmpSuccessAction, errorAction);
    }

    /// <summary>
    /// フレンドブロック
    /// </summary>
    public static void ConnectFriendBlock(int targetUserId, int reasonId, SuccessAction successAction, ErrorAction errorAction) {

        // Asks for confirmation first, and either answer sets flag_confirmBlock and saves
        // UserStatus. Yes sends the block through _ConnectFriendBlock; No reports errorAction(0,
        // empty) without any request.
        ForwardDialog.instance.ShowDialog("「ブロック」した相手は、\nあなたが作成した部屋に入ることが\n出来なくなります。\nただし、他人の作成した部屋に\nあなたが入った場合は\nこのブロックは効果がありません。\n予めご了承ください。\nブロックしますか？", delegate () {
            UserStatus.Instance.flag_confirmBlock = true;
            UserStatus.Instance.Save();
            _ConnectFriendBlock(targetUserId, reasonId, successAction, errorAction);
        }, delegate () {
            UserStatus.Instance.flag_confirmBlock = true;
            UserStatus.Instance.Save();
            if (errorAction != null) {
                errorAction(0, string.Empty);
            }
        });

    }
    private static void _ConnectFriendBlock(int targetUserId, int reasonId, SuccessAction successAction, ErrorAction errorAction) {

        // Converts the caller's value, read as a GameConst.BLOCK_REASON, into the id that is sent
        // as reason through GameConst.BLOCK_REASON_ID.
        reasonId = GameConst.BLOCK_REASON_ID((GameConst.BLOCK_REASON)reasonId);

        SuccessAction tmpSuccessAction = delegate (int rc) {
            if (rc == RESPONSE_OK) {
                if (successAction != null) {
                    successAction(rc);
                }
            } else {
                ForwardDialog.instance.ShowDialog("予期せぬ処理が発生しました\n[" + rc + "]", delegate () {
                    if (successAction != null) {
                        successAction(rc);
                    }
                });
            }
        };

        Dictionary<string, string> query = new Dictionary<string, string>();
        query.Add("target", targetUserId.ToString());
        query.Add("reason", reasonId.ToString());

        Connecting(ConnectDest.FRIEND_BLOCK, query, tmpSuccessAction, errorAction);
    }

    /// <summary>
    /// フレンドブロック解除
    /// </summary>
    public static void ConnectFriendUnBlock(int targetUserId, SuccessAction successAction, ErrorAction errorAction) {

        SuccessAction tmpSuccessAction = delegate (int rc) {
            if (rc == RESPONSE_OK) {
                if (successAction != null) {
                    successAction(rc);
                }
            } else {
                ForwardDialog.instance.ShowDialog("予期せぬ処理が発生しました\n[" + rc + "]", delegate () {
                    if (successAction != null) {
                        successAction(rc);
                    }
                });
            }
        };

		Dictionary<string, string> query = new Dictionary<string, string>();
		query.Add("target", targetUserId.ToString());

        // Same last-entry clearing as ConnectFriendCancel, because an empty friend list in the
        // reply leaves the local list untouched.
        if (Friend.Instance.GetFriendListCount() == 1) {
            Friend.Instance.ClearFriendList();
        }

        Connecting(ConnectDest.FRIEND_UNBLOCK, query, tmpSuccessAction, errorAction);
    }

    /// <summary>
    /// フレンド検索
    /// </summary>
    public static void ConnectFriendSearch(string targetFriendCode, SuccessAction successAction, ErrorAction errorAction) {
        
        // RESPONSE_ERR_NOUSER (401) becomes a not-found dialog followed by errorAction(401,
        // empty). 401 is neither 400 nor in the 500 to 599 band, so connectSuccess lets it through
        // to this callback.
        SuccessAction tmpSuccessAction = delegate (int rc) {
            if (rc == RESPONSE_OK) {
                if (successAction != null) {
                    successAction(rc);
                }
            } else if (rc == RESPONSE_ERR_NOUSER) {
                ForwardDialog.instance.ShowDialog("対象のユーザーが存在しませんでした", delegate () {
                    if (errorAction != null) {
                        errorAction(rc, string.Empty);
                    }
                });
            } else {
                ForwardDialog.instance.ShowDialog("予期せぬ処理が発生しました\n[" + rc + "]", delegate () {
                    if (successAction != null) {
                        successAction(rc);
                    }
                });
            }
        };

        Dictionary<string, string> query = new Dictionary<string, string>();
        query.Add("friendid", targetFriendCode);

        Connecting(ConnectDest.FRIEND_SEARCH, query, tmpSuccessAction, errorAction);
    }

    /// <summary>
    /// ランキング情報取得
    /// </summary>
    public static void ConnectRankingGet(int rankingType, int scoreType, int viewType, int getCount, SuccessAction successAction, ErrorAction errorAction) {

        Dictionary<string, string> query = new Dictionary<string, string>();
        query.Add("rtype", rankingType.ToString());
        query.Add("stype", scoreType.ToString());
        query.Add("vtype", viewType.ToString());
        query.Add("rnum", getCount.ToString());

        Connecting(ConnectDest.RANKING_GET, query, successAction, errorAction);
    }

	/// <summary>
	/// ニュースを読んだ
	/// </summary>
	public static void ConnectReadNews( int newsId, SuccessAction successAction, ErrorAction errorAction) {

		Dictionary<string, string> query = new Dictionary<string, string>();
		query.Add("newsid", newsId.ToString());

        Connecting(ConnectDest.REPORT_READ_NEWS, query, successAction, errorAction);
    }

	/// <summary>
	/// メッセージを読んだ
	/// </summary>
	public static void ConnectReadNotice( int noticeId, SuccessAction successAction, ErrorAction errorAction) {
		
		Dictionary<string, string> query = new Dictionary<string, string>();
		query.Add("noticeid", noticeId.ToString());
		
        Connecting(ConnectDest.REPORT_READ_NOTICE, query, successAction, errorAction);
    }
	
	/// <summary>
	/// ギフトを読んだ
	/// </summary>
	public static void ConnectReadGift( int giftId, SuccessAction successAction, ErrorAction errorAction) {
		
		Dictionary<string, string> query = new Dictionary<string, string>();
		query.Add("giftid", giftId.ToString());
		
        Connecting(ConnectDest.REPORT_READ_GIFT, query, successAction, errorAction);
	}
	
	/// <summary>
	/// ギフトを一括受信
	/// </summary>
	public static void ConnectReadGiftAll(SuccessAction successAction, ErrorAction errorAction) {
		
		Dictionary<string, string> query = new Dictionary<string, string>();
		// Sends the literal "all" in place of a gift id to the same endpoint and destination as
		// ConnectReadGift.
		query.Add("giftid", "all");
		
        Connecting(ConnectDest.REPORT_READ_GIFT, query, successAction, errorAction);
    }

    /// <summary>
    /// トリガー完了
    /// </summary>
    public static void ConnectExecTrigger( int triggerId, int result, bool addlife, bool sync, SuccessAction successAction, ErrorAction errorAction) {

        Dictionary<string, string> query = new Dictionary<string, string>();
        query.Add("trgid", triggerId.ToString());
        query.Add("result", result.ToString());
        // rwdoff=1 is added only when addlife is false. sync then chooses between two destinations
        // on one URL: TRIGGER_EXEC shows the retry dialog on failure, while TRIGGER_EXEC_NOSYNC
        // fails silently with no callback.
        if (!addlife) {
            query.Add("rwdoff", "1");
        }

        if( sync ) {
            Connecting(ConnectDest.TRIGGER_EXEC, query, successAction, errorAction);
        } else {
            Connecting(ConnectDest.TRIGGER_EXEC_NOSYNC, query, successAction, errorAction);
        }

    }

    /// <summary>
    /// 広告視聴開始
    /// </summary>
    public static void ConnectRewardStart(SuccessAction successAction, ErrorAction errorAction) {

        Dictionary<string, string> query = new Dictionary<string, string>();

        // REWARD_START is RETRY_CANCEL and REWARD_END is RETRY; connectError presents both
        // failures with the same Yes/No dialog.
        Connecting(ConnectDest.REWARD_START, query, successAction, errorAction);
    }

    /// <summary>
    /// 広告視聴終了
    /// </summary>
    public static void ConnectRewardEnd(SuccessAction successAction, ErrorAction errorAction) {

        Dictionary<string, string> query = new Dictionary<string, string>();

        Connecting(ConnectDest.REWARD_END, query, successAction, errorAction);
    }

    /// <summary>
    /// プッシュ通知を登録
    /// </summary>
    /// <param name="token"></param>
    public static void ConnectRegistPush(string token) {
        Dictionary<string, string> query = new Dictionary<string, string>();
        query.Add("token", token);
        query.Add("enable", "1");
        // No callbacks: PUSH_CONF is IGNORE, so failures pass silently. Register and unregister
        // share this destination, so one issued while the other is still in flight is dropped by
        // Connecting.
        Connecting(ConnectDest.PUSH_CONF, query, null, null);
    }

    /// <summary>
    /// プッシュ通知を解除
    /// </summary>
    public static void ConnectUnRegistPush() {
        Dictionary<string, string> query = new Dictionary<string, string>();
        query.Add("enable", "0");
        // Unregistering sends only enable=0, without a token.
        Connecting(ConnectDest.PUSH_CONF, query, null, null);
    }

    /// <summary>
    /// ゲームログ送信
    /// </summary>
    public static void ConnectRoomLog(int roomId, int turnDay, int gameStatus, string data) {

        // Goes through the log queue instead of Connecting, so SetCommonQuery is called here to
        // add the shared fields that _Connect would otherwise add.
        Dictionary<string, string> tmpQuery = new Dictionary<string, string>();
        instance.SetCommonQuery(tmpQuery);

        tmpQuery.Add("roomid", roomId.ToString());
        tmpQuery.Add("turnday", turnDay.ToString());
        tmpQuery.Add("gamestatus", gameStatus.ToString());
        tmpQuery.Add("t", TemporaryData.Instance.serverDateTimeString);

        tmpQuery.Add("data", data);

        instance.ConnectLog(ConnectDest.ROOM_PLAYLOG, tmpQuery);
    }

    /// <summary>
    /// 開発モード：命を回復する
    /// </summary>
    public static void ConnectDevHeal(SuccessAction successAction, ErrorAction errorAction) {
        Dictionary<string, string> query = new Dictionary<string, string>();
        Connecting(ConnectDest.DEV_LIFE_HEAL, query, successAction, errorAction);
    }

    /// <summary>
    /// 開発モード：命を任意に設定できる
    /// </summary>
    public static void ConnectDevLifeSet(int lifeCount, SuccessAction successAction, ErrorAction errorAction) {
        // Reuses DEV_LIFE_HEAL with a count field; ConnectDevHeal sends the same destination
        // without it.
        Dictionary<string, string> query = new Dictionary<string, string>();
        query.Add("count", lifeCount.ToString());
        Connecting(ConnectDest.DEV_LIFE_HEAL, query, successAction, errorAction);
    }

    /// <summary>
    /// 開発ログ用
    /// </summary>
    public static void ConnectDevLog(int logtype, string text, SuccessAction successAction, ErrorAction errorAction) {

        Dictionary<string, string> query = new Dictionary<string, string>();
        // Sends Application.version as v; the shared bv field, added in _Connect, carries the same
        // value.
        query.Add("v", UnityEngine.Application.version);
        query.Add("ety", logtype.ToString());
        query.Add("ete", text);

        Connecting(ConnectDest.DEV_GAME_LOGTEXT, query, successAction, errorAction);
    }

    /// <summary>
    /// トリガーの状態をリセットする（開発用）
    /// </summary>
    public static void ConnectDevTriggerInit(int triggerId, SuccessAction successAction, ErrorAction errorAction) {

        Dictionary<string, string> query = new Dictionary<string, string>();
        query.Add("trgid", triggerId.ToString());

        Connecting(ConnectDest.DEV_TRIGGER_INIT, query, successAction, errorAction);
    }

    /// <summary>
    /// 対戦成績を0にする
    /// </summary>
    public static void ConnectDevRecordControl(string controlType, SuccessAction successAction, ErrorAction errorAction) {

        Dictionary<string, string> query = new Dictionary<string, string>();
        query.Add("type", controlType);

        Connecting(ConnectDest.DEV_RECORD_CONTROL, query, successAction, errorAction);
    }
    #endregion

    #region InAppPurchase
    /// <summary>
    /// Registers this object's success, fail and restore handlers with IAPManager; they are the
    /// entry points for every store result handled below.
    /// </summary>
    public void InAppPurchaseInit(List<IAPManager.ZensatraProduct> productList) {
        
        IAPManager.instance.Initialize(
            productList,
            this.IAPPurchaseSuccess,
            this.IAPPurchaseFail,
            this.IAPPurchaseRestore);
    }

    /// <summary>
    /// Param of the purchase record being built or checked; ConnectPurchase clears it and the
    /// private ConnectPurchaseResult sets it from the record being sent.
    /// </summary>
    private string purchaseParam = string.Empty;

    /// <summary>
    /// True from the store call until a success, a failure or the 15-second timeout after resume;
    /// it decides whether store results report to the caller's purchase callbacks.
    /// </summary>
    private bool purchaseFlow = false;
    /// <summary>
    /// Entry point for a purchase: stores the article and callbacks on the instance for the
    /// prepare, store and receipt steps, then starts the flow. Only one purchase can be tracked at
    /// a time, since every step reads these fields.
    /// </summary>
    public static void ConnectPurchase(int articleId, SuccessAction successAction, ErrorAction errorAction) {
        Instance.purchaseArticleId = articleId;
        Instance.purchaseParam = string.Empty;
        Instance.purchaseSuccessAction = successAction;
        Instance.purchaseErrorAction = errorAction;
        Instance.InAppPurcaseStart();
    }

    private int purchaseArticleId = 0;
    /// <summary>
    /// Filled from the purchase section of a reply (trid) in connectSuccess and by the private
    /// ConnectPurchaseResult; null or empty means no server transaction id is known.
    /// </summary>
    private string purchaseTransactionId = null;
    private SuccessAction purchaseSuccessAction = null;
    private ErrorAction purchaseErrorAction = null;
    private bool purchaseStatusIsResume = false;

    // 開発モード課金を使用するかどうか
    private bool purchaseDevelop() {
        // Dev purchases: any non-production build where the cfg_DevPurchase setting is not OFF;
        // production builds never take this path.
        return BuildConst.APP_ENV != BuildConst.ENV.PRODUCTION && ( UserStatus.Instance.cfg_DevPurchase != UserStatus.CONFIG.OFF);
    }

    //インアプリ課金を開始する
    private void InAppPurcaseStart() {
        StartCoroutine("_InAppPurcaseStart");
    }
    private IEnumerator _InAppPurcaseStart() {

        // Cleared so that a trid in the prepare reply, written by connectSuccess, is the one
        // stored in the new purchase record.
        purchaseTransactionId = null;

        Dictionary<string, string> query = new Dictionary<string, string>();
        // Only the article id is sent; the shared fields are added by _Connect as for any request.
        query.Add("articleid", purchaseArticleId.ToString() );

        bool wait = true;
        bool success = false;
        // The prepare request reports through local flags. The error callback also forwards to
        // purchaseErrorAction, so a declined retry ends the whole flow here.
        Connecting(ConnectDest.PURCHASE_PREPARE, query, delegate (int rc) {
            wait = false;
            success = true;
        }, delegate (int rc, string rcStr) {
            wait = false;
            if(instance.purchaseErrorAction != null) {
                instance.purchaseErrorAction.Invoke(rc, rcStr);
            }
        });

        // Polls each frame until one of the two callbacks has run; while the retry dialog for a
        // failed prepare is open, this loop keeps waiting.
        while (wait) {
            yield return null;
        }

        // success only means the request completed; the server status itself is checked next
        // through return_code.
        if (success == false) {
            yield break;
        }

        // Any status other than RESPONSE_OK goes to purchaseSuccessAction with that code, matching
        // how Connecting reports server statuses.
        if( HttpConnecter.instance.return_code == RESPONSE_OK ) {

            // Looks up the store product code for the article in MasterShop before anything is
            // recorded.
            string productCode = MasterShop.Instance.GetData(purchaseArticleId).code;

            //受付成功なので購入記録を作る
            PurchaseRecordManager.Add(new PurchaseRecord(purchaseArticleId, purchaseTransactionId, null, purchaseParam, Utility.getNow().ToString("yyyyMMddHHmmss")));
            // The record is saved before the store opens, with a null receipt and a yyyyMMddHHmmss
            // time stamp, so a later store result can find it by article through getPrepareRecord
            // or by transaction id.
            PurchaseRecordManager.Save();

            // Dev purchases skip the store: the receipt check is sent at once with receipt "DEV"
            // and isdev true, using the caller's callbacks, and without going through the check
            // queue.
            if( purchaseDevelop() ) {
                //開発モードで審査あり、かつ本番課金しない設定なら、本物の購入リザルトを通さない、※デバッガ用
                ConnectPurchaseResult(purchaseArticleId, "DEV", purchaseTransactionId, string.Empty, true, instance.purchaseSuccessAction, instance.purchaseErrorAction);
            }else {

                // 本課金処理
                SingletonMonoBehaviour<ResumeChecker>.instance.resumeConnect = false;
                // The timeout check starts only when ResumeChecker runs resumeAction, and
                // resumeConnect stays false until then; after that, a store result must arrive
                // within 15 seconds.
                SingletonMonoBehaviour<ResumeChecker>.instance.resumeAction = delegate () {
                    SingletonMonoBehaviour<ResumeChecker>.instance.resumeConnect = true;
                    StartCoroutine("_IAPTimeOutCheck");
                };

                // purchaseFlow is set before Purchase so the success and fail handlers see a
                // purchase in progress even if the store answers straight away.
                purchaseFlow = true;
                // IAPManager reports back through IAPPurchaseSuccess or IAPPurchaseFail, the
                // handlers registered in InAppPurchaseInit.
                IAPManager.instance.Purchase(productCode);
            }
        } else {
            if(purchaseSuccessAction != null ) {
                purchaseSuccessAction(this.return_code);
            }
        }
    }

    private IEnumerator _IAPTimeOutCheck() {
        bool timeOut = false;
        float time = Time.time;
        while (this.purchaseFlow) {
            // Example: started at Time.time 100 and still waiting at 115.1, purchaseFlow turns
            // false and the timeout dialog follows. A success or fail handler stops this coroutine
            // by name before that point.
            if( (Time.time - time) > 15 ) {
                this.purchaseFlow = false;
                timeOut = true;
            }
            yield return null;
        }
        // On timeout the prepared record stays saved. The caller gets RESPONSE_NG_PURCHASE_TIMEOUT
        // (491) after the dialog closes, and purchaseErrorAction is then nulled so it fires only
        // once.
        if( timeOut ) {
            //課金が発生しなかったので、購入記録もまだ途中なのでもどさない。（起動に時間がかかることもあるので、）
            StringBuilder errorText = new StringBuilder();
            errorText.AppendLine("エラーが発生しました。");
            errorText.AppendLine("アイテムが反映されていない場合は");
            errorText.AppendLine("アプリの再起動をお試しください。");
            errorText.Append("[-2]");
            ForwardDialog.instance.ShowDialog(errorText.ToString(), delegate () {
                if (this.purchaseErrorAction != null) {
                    this.purchaseErrorAction(HttpConnecter.RESPONSE_NG_PURCHASE_TIMEOUT, errorText.ToString());
                    this.purchaseErrorAction = null;
                }
            });
        }
    }

    //アプリ内課金で成功
    private void IAPPurchaseSuccess(string purchaseProductCode, string receipt) {

        //何故か！？レシートが二重に来る症状が出たので、タイムアウト後はいったん処理しない
        if( BuildConst.APP_ENV != BuildConst.ENV.PRODUCTION ) {
            // Outside production, TemporaryData.flagPurchaseTimeOut makes every store success be
            // ignored completely, with no record or check.
            if( TemporaryData.Instance.flagPurchaseTimeOut == true ) {
                return;
            }
        }

        // Stopped by name; this reaches _IAPTimeOutCheck because it was started with
        // StartCoroutine(string).
        StopCoroutine("_IAPTimeOutCheck");

        // Finds the record for this receipt: the prepared record for the article when no
        // transaction id is known, otherwise the record with that id. If neither exists, a new
        // record gets a generated id, "[dtr]" followed by the current tick count, with empty
        // receipt and param.
        string transactionId = purchaseTransactionId;
        // The article id comes from the store product code through MasterShop.GetArticle, so the
        // shop master must contain that code.
        int articleId = MasterShop.Instance.GetArticle(purchaseProductCode).articleId;

        PurchaseRecord record = null;
        if( string.IsNullOrEmpty(transactionId) ) {
            record = PurchaseRecordManager.getPrepareRecord(articleId);
            if( record != null ) {
                transactionId = record.transactionId;
            }
        }

        if( record == null && !string.IsNullOrEmpty(transactionId) ) {
            record = PurchaseRecordManager.Get( transactionId );
        }

        if( record == null ) {
            transactionId = "[dtr]" + Utility.getNow().Ticks.ToString();
            record = new PurchaseRecord(articleId, transactionId, string.Empty, string.Empty, Utility.getNow().ToString("yyyyMMddHHmmss") );
        }
        
        //再度、レシート書きこみ
        record.receipt = receipt;
       
        // Saved with the receipt before the check request is queued, so the receipt is on disk
        // even if the check fails.
        PurchaseRecordManager.Add(record);
        PurchaseRecordManager.Save();
        

        // Inside a purchase flow the caller's callbacks get the check result; otherwise, for
        // example a receipt arriving after a timeout, the check runs without callbacks.
        if ( this.purchaseFlow ) {
            ConnectPurchaseResult(record, this.purchaseSuccessAction, this.purchaseErrorAction);
        } else {
            ConnectPurchaseResult(record, null, null);
        }

        //ConfirmProductを実行すると、このあと「PurchasePending」が呼び出される不具合があるので「consumeProduct」実行に変更
        IAPManager.instance.Consume(purchaseProductCode);

        // The store product is consumed above without waiting for the receipt check; the flow ends
        // here.
        this.purchaseFlow = false;

    }

    //アプリ内課金で失敗
    private void IAPPurchaseFail(string purchaseProductId, IAPManager.RESULTCODE failReason, int iapErrorCode) {

        Debug.Log("IAPPurchaseFail purchaseProductId=" + purchaseProductId + " failReason=" + failReason + " iapErrorCode=" + iapErrorCode );

        // Stops the timeout check, so a store failure replaces the timeout dialog.
        StopCoroutine("_IAPTimeOutCheck");

        string transactionId = purchaseTransactionId;
        Debug.Log("IAPPurchaseFail tmpPurchaseTransactionId=" + transactionId );

        if( string.IsNullOrEmpty(purchaseTransactionId) ) {
            int articleId = 0;
            PurchaseRecord record = PurchaseRecordManager.getPrepareRecord(articleId);
            Debug.Log("IAPPurchaseFail record is Null =" + (record == null));
            if( record != null ) {
                transactionId = record.transactionId;
            }
        }

        // When a transaction id is known or a prepared record was found, that record is removed
        // and the record file saved.
        if( string.IsNullOrEmpty(transactionId) == false ) {
            PurchaseRecordManager.Remove( transactionId );
            PurchaseRecordManager.Save();
        }

        // Outside a purchase flow nothing is shown. Inside one, the purchase state is reset but
        // purchaseErrorAction is kept, because the dialog callback below still needs it and nulls
        // it after use.
        if( this.purchaseFlow ) {

            this.purchaseFlow = false;
            this.purchaseArticleId = 0;
            this.purchaseParam = string.Empty;
            this.purchaseTransactionId = null;
            this.purchaseSuccessAction = null;

            CloseConnectingDialog();

            StringBuilder errorString = new StringBuilder();

            // Each store failure reason maps to a user message; duplicate, unknown and any other
            // reason share the generic text. The store error code follows in brackets, for example
            // a user cancel with code 1 shows the cancel message and then "[1]".
            switch ( failReason) {
                case IAPManager.RESULTCODE.FAIL_USERCANCEL:
                errorString.Append("キャンセルされました");
                break;

            case IAPManager.RESULTCODE.FAIL_NO_INITIALIZE:
                errorString.Append("課金機能が起動できません\nアプリの再起動が必要です");
                break;

            case IAPManager.RESULTCODE.FAIL_NO_AVAILABLE_PRODUCT:
                errorString.Append("現在、実行できません");
                break;

            case IAPManager.RESULTCODE.FAIL_NO_PRODUCT:
                errorString.Append("商品がありません");
                break;

            case IAPManager.RESULTCODE.FAIL_NETWORK:
                errorString.Append("通信が不安定です");
                break;

            case IAPManager.RESULTCODE.FAIL_DUPLICATE:
                errorString.Append("予期せぬエラーが発生しました");
                break;

            case IAPManager.RESULTCODE.FAIL_UNKNOWN:
                errorString.Append("予期せぬエラーが発生しました");
                break;

            default:
                errorString.Append("予期せぬエラーが発生しました");
                break;
            }
            
            errorString.AppendLine();
            errorString.Append('[');
            errorString.Append( iapErrorCode );
            errorString.Append(']');

            ForwardDialog.instance.ShowDialog(errorString.ToString(), delegate () {
                if (this.purchaseErrorAction != null) {
                    this.purchaseErrorAction(RESPONSE_NG_PURCHASE_IAPERROR, errorString.ToString());
                    this.purchaseErrorAction = null;
                }
            });
        }
    }


    public void ConnectPurchaseResult( PurchaseRecord record, SuccessAction successAction, ErrorAction errorAction) {

        // Outside production, TemporaryData.flagPurchaseResultError replaces the check with a
        // dialog that quits the app, and the record is not sent.
        if( BuildConst.APP_ENV != BuildConst.ENV.PRODUCTION ) {
            //確認用、課金レシートエラー
            if( TemporaryData.Instance.flagPurchaseResultError ) {
                ForwardDialog.instance.ShowDialog("課金処理失敗、アプリ終了", delegate () {
                    Application.Quit();
                });
                return;
            }
        }
        
        //リトライしない通信時の処理が正常に行われているか
        purchaseRecordConnectList.Add(new PurchaseRecordConnectData(record, successAction, errorAction) );
        // Checks are queued and sent one at a time by _ConnectPurchaseRecord; a new drain starts
        // only when none is running, and a running one picks up items added later.
        if ( enumConnectPurchaseRecord == null ) {
            enumConnectPurchaseRecord = _ConnectPurchaseRecord();
            StartCoroutine(enumConnectPurchaseRecord);
        }
    }

    /// <summary>
    /// Pairs a purchase record with the callbacks to call after its check; used by both the
    /// purchase queue and the restore queue.
    /// </summary>
    private class PurchaseRecordConnectData {
        public PurchaseRecordConnectData(PurchaseRecord record, SuccessAction successAction, ErrorAction errorAction) {
            this.record = record;
            this.successAction = successAction;
            this.errorAction = errorAction;
        }

        public PurchaseRecord record { get; private set; }
        public SuccessAction successAction { get; private set; }
        public ErrorAction errorAction { get; private set; }
    }

    /// <summary>
    /// Drains purchaseRecordConnectList one request at a time: connect stays true from sending
    /// until either callback clears it, and the loop ends only when the list is empty and nothing
    /// is in flight. The first pass reads item 0 directly, relying on ConnectPurchaseResult adding
    /// an item before it starts this coroutine.
    /// </summary>
    private IEnumerator _ConnectPurchaseRecord() {
        bool connect = false;
        do
        {
            if( !connect ) {
                connect = true;
                PurchaseRecordConnectData data = purchaseRecordConnectList[0];
                purchaseRecordConnectList.RemoveAt(0);

                // Every queued check is sent with isdev false; the dev path calls the private
                // overload directly instead of queuing.
                ConnectPurchaseResult(
                    data.record.articleId, data.record.receipt, data.record.transactionId,
                    data.record.param, false,
                    delegate (int n) {
                    // Either callback clears connect, letting the next loop pass send the
                    // following item.
                    connect = false;
                    if( data.successAction != null ) {
                        data.successAction(n);
                    }
                },delegate(int n, string s) {
                    connect = false;
                    if( data.errorAction != null ) {
                        data.errorAction(n, s);
                    }
                });
            }

            // Yields on every pass, so waiting for a reply spans frames.
            yield return null;

        } while (purchaseRecordConnectList.Count > 0 || connect);

        // Cleared at the end so the next ConnectPurchaseResult starts a fresh drain.
        enumConnectPurchaseRecord = null;

    }

    /// <summary>
    /// Sends one receipt check. An id starting with "[dtr]" is sent as an empty trid, so only ids
    /// that did not come from a local "[dtr]" label reach the server; any other id is sent
    /// unchanged. The purchase fields are set from the record and the purchase callbacks are
    /// cleared, because the result goes through the callbacks passed in.
    /// </summary>
    private void ConnectPurchaseResult( int articleId, string reciept, string transactionId, string param, bool isdev, SuccessAction successAction, ErrorAction errorAction) {

        string trid = transactionId;
        if( !string.IsNullOrEmpty(trid) ) {
            if( trid.IndexOf("[dtr]") == 0 ) {
                trid = string.Empty;
            }            
        }
                
        purchaseArticleId = articleId;
        purchaseParam = param;
        purchaseTransactionId = trid;
        purchaseSuccessAction = null;
        purchaseErrorAction = null;

        Dictionary<string, string> query = new Dictionary<string, string>();
        query.Add("articleid", articleId.ToString() );
        // The keys reciept and trid are sent as spelled; d is "1" only for dev purchases.
        query.Add("reciept", reciept );
        query.Add("trid", trid );
        query.Add("d", isdev ? "1" : "0");
        // Goes through Connecting like any request, so it waits behind whatever request is running
        // and fails into PURCHASE_RESULT's RETRY dialog.
        Connecting(ConnectDest.PURCHASE_RESULT, query, successAction, errorAction);
    }

    /// <summary>
    /// Handles a restored store purchase: it is not written to PurchaseRecordManager but queued
    /// with a generated "[dtr]" id and the server time as date. The product is consumed only when
    /// the reply is RESPONSE_OK, 340 receipt error or 344 no product; other statuses and failed
    /// requests leave it unconsumed.
    /// </summary>
    private void IAPPurchaseRestore(string purchaseProductCode, string receipt) {

        int articleId = MasterShop.Instance.GetArticle(purchaseProductCode).articleId;
        string transactionId = "[dtr]" + Utility.getNow().Ticks.ToString();

        SuccessAction tmpSuccessAction = delegate (int n) {
            if (n == RESPONSE_OK || n == RESPONSE_NG_PURCHASE_RECEIPTERROR || n == RESPONSE_NG_PURCHASE_NOPRODUCT ) {
                IAPManager.instance.ConsumeRestoreProduct( purchaseProductCode );
            }
        };
        ErrorAction tmpErrorAction = delegate (int n, string s) {
            //失敗したら何もしない
        };

        restoreRecordConnectList.Add(new PurchaseRecordConnectData(new PurchaseRecord(articleId, transactionId, receipt, string.Empty, TemporaryData.Instance.serverDateTimeString), tmpSuccessAction, tmpErrorAction));
        if ( enumConnectRestoreRecord == null ) {
            enumConnectRestoreRecord = _ConnectRestoreRecord();
            StartCoroutine(enumConnectRestoreRecord);
        }
    }

    /// <summary>
    /// Same one-at-a-time drain as _ConnectPurchaseRecord, but each item goes straight to
    /// PURCHASE_RESTORE with its "[dtr]" id as trid, unlike purchase checks, and d fixed at "0".
    /// </summary>
    private IEnumerator _ConnectRestoreRecord() {
        bool connect = false;
        do
        {
            if( !connect ) {
                connect = true;
                PurchaseRecordConnectData data = restoreRecordConnectList[0];
                restoreRecordConnectList.RemoveAt(0);

                Dictionary<string, string> query = new Dictionary<string, string>();
                query.Add("articleid", data.record.articleId.ToString() );
                query.Add("reciept", data.record.receipt);
                query.Add("trid", data.record.transactionId);
                query.Add("d", "0" );

                // A failed restore request shows PURCHASE_RESTORE's RETRY dialog; declining it
                // reaches tmpErrorAction, which does nothing.
                Connecting(ConnectDest.PURCHASE_RESTORE, query, delegate (int n) {
                    Debug.Log("##### Restore Success");
                    connect = false;
                    if (data.successAction != null) {
                        data.successAction(n);
                    }
                }, delegate (int n, string s) {
                    Debug.Log("##### Restore Fail");
                    connect = false;
                    if (data.errorAction != null) {
                        data.errorAction(n, s);
                    }
                });

                // The 0.1 s pause after sending comes before the loop starts checking connect
                // again.
                yield return new WaitForSeconds( 0.1f );
            }

            yield return null;

        } while (restoreRecordConnectList.Count > 0 || connect);

        enumConnectRestoreRecord = null;
    }

    private List<PurchaseRecordConnectData> purchaseRecordConnectList = new List<PurchaseRecordConnectData>();
    /// <summary>
    /// A null enumerator means no purchase drain is running; ConnectPurchaseResult tests it before
    /// starting one.
    /// </summary>
    private IEnumerator enumConnectPurchaseRecord = null;
    private List<PurchaseRecordConnectData> restoreRecordConnectList = new List<PurchaseRecordConnectData>();
    private IEnumerator enumConnectRestoreRecord = null;
    #endregion

    #region コネクション関連の挙動
    /// <summary>
    /// 接続完了時のアクション
    /// </summary>
    private void connectSuccess(UnityWebRequest request, string donwloadHandlerText) {
        
        // Each started master parse coroutine adds this to enumCountParseMaster and subtracts 1
        // when it finishes, so the counter returns to 0 once all are done.
        const int RETRY_COUNT_MASTERPARSE = 1;
        bool clean = false;
        // The overlay is closed first, for every reply, before any status handling.
        CloseConnectingDialog();
        
        // The full response text is logged only outside production.
        string responseText = donwloadHandlerText;
        if( BuildConst.APP_ENV != BuildConst.ENV.PRODUCTION ) {
            Debug.Log(responseText);
        }

        // Running total of downloaded bytes across the replies handled here.
        this.totalBytes += request.downloadedBytes;

        // Expects a JSON object with a result object whose status is numeric; the status becomes
        // return_code for the rest of this method and for the callbacks.
        Hashtable infoData = MiniJSON.jsonDecode(responseText) as Hashtable;
        Hashtable resultData = infoData["result"] as Hashtable;

        this.return_code = int.Parse(resultData["status"].ToString() );
        // Status 400 and everything from 500 up to 599 go to connectError, leaving connecting set
        // until the user chooses; for a RETRY destination 503 shows the dialog with "[503]", while
        // 401 and 600 continue below.
        Debug.Log( this.connectDest + "=>" + return_code );

        //エラーの場合は、他の情報はなしなので、戻る
        if (return_code == RESPONSE_ERR_QUERY || return_code == RESPONSE_ERR || (
            RESPONSE_ERR <= return_code && return_code < RESPONSE_ACCOUNTBAN) ) {
            //エラーを表示して終了
            connectError(return_code);
            return;
        }

        // Shared text buffer for the ban, transferred and unregistered dialogs below.
        StringBuilder message = new StringBuilder();

        //復帰処理
        if (return_code == RESPONSE_APPUPDATE) {

            // Status-specific stops: update, maintenance, ban, transferred and unregistered
            // replies each show a dialog and return without applying the reply, clearing
            // connecting or calling back; all but the unregistered case reset BootError first.
            BootError.Instance.Init();

            //アップデートが必要
            string messageText = "新しいバージョンのアプリが\nリリースされています。\n更新をお願いいたします。\n\n※ストア上で更新ボタンが\n表示されない場合は\nヘルプをご確認ください";

            CloseConnectingDialog();
            // Both buttons quit the app, after opening the store or the version-up help page
            // respectively.
            ForwardDialog.Instance.ShowDialog(ForwardDialog.TYPE.OK_CANCEL, messageText, ForwardDialog.ButtonText.STORE, ForwardDialog.ButtonText.HELP,()=> {
                OpenVersionUp();
                Application.Quit();
            }, () => {
                OpenHelpVersionUp();
                Application.Quit();
            } );

            return;
            
        } else if (return_code == RESPONSE_MAINTE) {
            
            BootError.Instance.Init();

            //メンテナンスに入っている
            string messageText = resultData["text"].ToString();

            CloseConnectingDialog();
            // The maintenance text comes from the server's result.text; the only button quits.
            ForwardDialog.Instance.ShowDialog(messageText, ForwardDialog.ButtonText.QUIT, delegate () {
                Application.Quit();
            } );

			return;
        } else if (return_code == RESPONSE_ACCOUNTBAN) {
            
            BootError.Instance.Init();
            
            //※RESPONSE_ACCOUNTBAN
            CloseConnectingDialog();
            message.AppendLine("禁止行為が確認されたため");
            message.Append("このアカウントは停止されました");

            // QUIT closes the app; the support button opens the inquiry mail with
            // ToiawaseType.DEFAULT.
            ForwardDialog.Instance.ShowDialog(message.ToString(), ForwardDialog.ButtonText.QUIT, ForwardDialog.ButtonText.TOIAWASE, delegate () {
                Application.Quit();
            }, delegate () {
                OpenToiawase(ToiawaseType.DEFAULT);
            });

            return;
        } else if (return_code == RESPONSE_ERR_TRANSFER_EXECUTED ) {

            BootError.Instance.Init();

            CloseConnectingDialog();
            message.AppendLine("このデータは他の端末に");
            message.AppendLine("引き継がれました");
            message.AppendLine("引き継ぎをした端末での");
            message.Append("ご利用お願いいたします");

            // The transferred and unregistered dialogs both offer QUIT or INITDATA; INITDATA
            // resets local data through InitUserData.
            ForwardDialog.Instance.ShowDialog(message.ToString(), ForwardDialog.ButtonText.QUIT, ForwardDialog.ButtonText.INITDATA, delegate () {
                Application.Quit();
            }, delegate () {
                InitUserData();
            });
            return;
        }
        else if (return_code == RESPONSE_UNREGIST) {
            //ユーザーデータが存在しないデバイスから送信された、ユーザー作成かユーザー初期化が来る
            CloseConnectingDialog();
            message.AppendLine("ユーザーデータが見つかりません");
            message.Append("アプリを終了します");

            ForwardDialog.Instance.ShowDialog(message.ToString(), ForwardDialog.ButtonText.QUIT, ForwardDialog.ButtonText.INITDATA, delegate () {
                Application.Quit();
            }, delegate () {
                InitUserData();
            });
            return;
        }

        //マスター情報（これはApplyInfoする前にやる）
        if (infoData.ContainsKey("master")) {
            // Master tables are handled before the other sections. For each table present its ver
            // is copied to TemporaryData at once, and its list is parsed in a coroutine only when
            // non-empty; for example mst_character with ver 12 and no rows only records version
            // 12.
            Hashtable masterData = infoData["master"] as Hashtable;

			// mst_define carries no ver key; its VERSION row is picked out inside
			// parseMasterDefine.
			if (masterData.ContainsKey("mst_define")) {
				ArrayList defineData = masterData["mst_define"] as ArrayList;
                if ( defineData.Count > 0) {
                    enumCountParseMaster += RETRY_COUNT_MASTERPARSE;
                    StartCoroutine( parseMasterDefine(defineData));
                }
			}
			if (masterData.ContainsKey("mst_character")) {
				Hashtable masterCharacter = masterData["mst_character"] as Hashtable;
                TemporaryData.Instance.mst_versionCharacter = short.Parse(masterCharacter["ver"].ToString());
                ArrayList characterData = masterCharacter["list"] as ArrayList;
				if (characterData.Count > 0) {
					enumCountParseMaster += RETRY_COUNT_MASTERPARSE;
                    StartCoroutine( parseMasterCharacter(characterData) );
				}
			}
			if (masterData.ContainsKey("mst_player")) {
				Hashtable masterPlayer = masterData["mst_player"] as Hashtable;
                TemporaryData.Instance.mst_versionPlayer = short.Parse(masterPlayer["ver"].ToString());
				ArrayList playerData = masterPlayer["list"] as ArrayList;
				if (playerData.Count > 0) {
					enumCountParseMaster += RETRY_COUNT_MASTERPARSE;
                    StartCoroutine( parseMasterPlayer(playerData) );
				}
			}
			if (masterData.ContainsKey("mst_explan_name")) {
				Hashtable masterExplain = masterData["mst_explan_name"] as Hashtable;
                // mst_explan_name and mst_explan_desc both write mst_versionExplain, so when both
                // are present the desc version, handled second, is the one kept.
                TemporaryData.Instance.mst_versionExplain = short.Parse(masterExplain["ver"].ToString());
                ArrayList explainNameData = masterExplain["list"] as ArrayList;
				if (explainNameData.Count > 0) {
					enumCountParseMaster += RETRY_COUNT_MASTERPARSE;
                    StartCoroutine( parseMasterExplain(explainNameData) );
				}
			}
			if (masterData.ContainsKey("mst_explan_desc")) {
				Hashtable masterExplain = masterData["mst_explan_desc"] as Hashtable;
                TemporaryData.Instance.mst_versionExplain = short.Parse(masterExplain["ver"].ToString());
                ArrayList explainNameData = masterExplain["list"] as ArrayList;
				if (explainNameData.Count > 0) {
					enumCountParseMaster += RETRY_COUNT_MASTERPARSE;
                    StartCoroutine( parseMasterExplainDesc(explainNameData) );
				}
			}
			if (masterData.ContainsKey("mst_stampgroup")) {
				Hashtable masterStampGroup = masterData["mst_stampgroup"] as Hashtable;
                // Stamp groups and stamps share mst_versionStamp; mst_stamp, handled second, wins
                // when both are present.
                TemporaryData.Instance.mst_versionStamp = short.Parse(masterStampGroup["ver"].ToString());
				ArrayList stampGroupData = masterStampGroup["list"] as ArrayList;
				if (stampGroupData.Count > 0) {
					enumCountParseMaster += RETRY_COUNT_MASTERPARSE;
                    StartCoroutine( parseMasterStampGroup(stampGroupData) );
				}
			}
			if (masterData.ContainsKey("mst_stamp")) {
				Hashtable masterStamp = masterData["mst_stamp"] as Hashtable;
                TemporaryData.Instance.mst_versionStamp = short.Parse(masterStamp["ver"].ToString());
                ArrayList stampData = masterStamp["list"] as ArrayList;
				if (stampData.Count > 0) {
					enumCountParseMaster += RETRY_COUNT_MASTERPARSE;
                    StartCoroutine(parseMasterStamp(stampData));
				}
			}
			if (masterData.ContainsKey("mst_ng_word")) {
				Hashtable masterNgWord = masterData["mst_ng_word"] as Hashtable;
                TemporaryData.Instance.mst_versionNgword = short.Parse(masterNgWord["ver"].ToString());
                ArrayList ngwordData = masterNgWord["list"] as ArrayList;
				if (ngwordData.Count > 0) {
					enumCountParseMaster += RETRY_COUNT_MASTERPARSE;
                    StartCoroutine( parseMasterNgWord(ngwordData) );
				}
			}
			if (masterData.ContainsKey("mst_theme_word")) {
				Hashtable masterThemeword = masterData["mst_theme_word"] as Hashtable;
                TemporaryData.Instance.mst_versionThemeword = short.Parse(masterThemeword["ver"].ToString());
                ArrayList themewordData = masterThemeword["list"] as ArrayList;
				if (themewordData.Count > 0) {
					enumCountParseMaster += RETRY_COUNT_MASTERPARSE;
                    StartCoroutine( parseMasterThemeWord(themewordData));
				}
			}
			if (masterData.ContainsKey("mst_shop")) {
				Hashtable masterShop = masterData["mst_shop"] as Hashtable;
                TemporaryData.Instance.mst_versionShop = short.Parse(masterShop["ver"].ToString());
                ArrayList shopData = masterShop["list"] as ArrayList;
                if (shopData.Count > 0) {
					enumCountParseMaster += RETRY_COUNT_MASTERPARSE;
                    StartCoroutine( parseMasterShop(shopData));
				}
			}
            if (masterData.ContainsKey("mst_event")) {
				Hashtable masterEvent = masterData["mst_event"] as Hashtable;
                TemporaryData.Instance.mst_versionEvent = short.Parse(masterEvent["ver"].ToString());
                ArrayList eventData = masterEvent["list"] as ArrayList;
				if (eventData.Count > 0) {
					enumCountParseMaster += RETRY_COUNT_MASTERPARSE;
                    StartCoroutine( parseMasterEvent(eventData));
				}
			}
		}

        //リソース名前一覧
        if (infoData.ContainsKey("resource")) {
            Hashtable resourceData = infoData["resource"] as Hashtable;
            
            // baseurl and resver are read without a ContainsKey check, so a resource section must
            // carry both.
            TemporaryData.Instance.res_baseUrl = resourceData["baseurl"].ToString();
            TemporaryData.Instance.res_newVersionValue = int.Parse(resourceData["resver"].ToString());

			if (resourceData.ContainsKey("list")) {
				ArrayList resData = resourceData["list"] as ArrayList;
				if (resData.Count > 0) {
					// enumParseResource stays true until parseMasterResource has appended every
					// name; callers can poll it.
					enumParseResource = true;
                    StartCoroutine(parseMasterResource(resData));
				}
			}
		}

        // お知らせ記事情報
		if (infoData.ContainsKey("news")) {
			Hashtable newsData = infoData["news"] as Hashtable;
			if (newsData.ContainsKey("list")) {
				ArrayList newsList = newsData["list"] as ArrayList;
				if (newsList.Count > 0) {
					// News, notices and gifts follow one pattern: a non-empty list sets its
					// enumParse* flag and starts a parse coroutine that clears the flag when done.
					enumParseNews = true;
                    StartCoroutine(parseNews(newsList));
				}
			}
		}
        // メッセージ応答記事情報
		if (infoData.ContainsKey("notice")) {
			Hashtable noticeData = infoData["notice"] as Hashtable;
			if (noticeData.ContainsKey("list")) {
				ArrayList noticeList = noticeData["list"] as ArrayList;
				if (noticeList.Count > 0) {
					enumParseMessage = true;
                    StartCoroutine(parseMessage(noticeList));
				}
			}
		}
		// ギフト情報
		if (infoData.ContainsKey("gift")) {
            Hashtable giftData = infoData["gift"] as Hashtable;
			if (giftData.ContainsKey("list")) {
				ArrayList giftList = giftData["list"] as ArrayList;
				if (giftList.Count > 0) {
					enumParseGift = true;
                    StartCoroutine(parseGift(giftList));
				}
			}
		}

        //引き継ぎ情報
        if (infoData.ContainsKey("transfer")) {
            Hashtable infoTransfer = infoData["transfer"] as Hashtable;
            // Code and count are each applied and saved independently when present.
            if (infoTransfer.ContainsKey("code")) {
                UserStatus.Instance.SetTransferCode(infoTransfer["code"].ToString());
                UserStatus.Instance.Save();
            }
            if (infoTransfer.ContainsKey("count")) {
                UserStatus.Instance.SetTransferCount(int.Parse(infoTransfer["count"].ToString()));
                UserStatus.Instance.Save();
            }
        }

        //広告情報
        if (infoData.ContainsKey("admovie")) {
            Hashtable infoAdMovie = infoData["admovie"] as Hashtable;

            // enable greater than 0 turns movie ads on; result_date updates the last view time
            // unless it is missing, null or the string "0".
            TemporaryData.Instance.enableShowMovieAd = int.Parse( infoAdMovie["enable"].ToString()) > 0 ? true : false;
            if( infoAdMovie.ContainsKey("result_date") && infoAdMovie["result_date"] != null ) {
                string dateValue = infoAdMovie["result_date"].ToString();
                if( "0".CompareTo(dateValue) != 0 ) {
                    TemporaryData.Instance.timePrevShowMovieTime = dateValue;
                }
            }
        }

        //ランキング情報
        if (infoData.ContainsKey("ranking")) {
            Hashtable rankingData = infoData["ranking"] as Hashtable;

            // Missing or null ranking fields default to 0 or an empty date. The ranking is cleared
            // before the new totals and own rank are set, and list rows are added afterwards by
            // parseRanking.
            int selfRank = 0;
            int selfScore = 0;
            string execDate = string.Empty;
            int totalUser = 0;

            if( rankingData.ContainsKey("self_rank") && rankingData["self_rank"] != null ) {
                selfRank = int.Parse(rankingData["self_rank"].ToString());
            }
            if (rankingData.ContainsKey("self_score") && rankingData["self_score"] != null) {
                selfScore = int.Parse(rankingData["self_score"].ToString());
            }
            // exec_date is also skipped when Utility.emptyDateString reports it as an empty date.
            if (rankingData.ContainsKey("exec_date") && rankingData["exec_date"] != null && !Utility.emptyDateString( rankingData["exec_date"].ToString())) {
                execDate = rankingData["exec_date"].ToString();
            }
            if (rankingData.ContainsKey("exec_usernum") && rankingData["exec_usernum"] != null ) {
                totalUser = int.Parse(rankingData["exec_usernum"].ToString());
            }

            Ranking.Instance.ClearRanking();
            Ranking.Instance.SetRankingInfos(execDate, totalUser);
            Ranking.Instance.SetSelfRank(selfRank, selfScore);

            if (rankingData.ContainsKey("list")) {
                ArrayList rankingList = rankingData["list"] as ArrayList;
                if (rankingList.Count > 0) {
                    enumParseRanking = true;
                    StartCoroutine(parseRanking(rankingList));
                }
            }

        }

        //日時情報
		if (infoData.ContainsKey("sysdate")) {
            string valueSysdate = infoData["sysdate"].ToString();

            // Stored through SetServerTime; chat and room log requests later send the resulting
            // string as t.
            TemporaryData.Instance.SetServerTime(valueSysdate);
		}

        //ユーザー情報
		if (infoData.ContainsKey("user")) {
			Hashtable userData = infoData["user"] as Hashtable;
            
            // user_id greater than 0 means the other fields are read from the reply; otherwise the
            // defaults stand, for example user_id 0 stores 0, the device name cut to
            // ConfigConst.USERNAME_LENGTH, an empty friend id and zero statuses. Either way
            // UserStatus is updated and saved.
            int user_id = int.Parse(userData["user_id"].ToString());
            int user_status = 0;
            string user_name = Utility.getDeviceName( ConfigConst.USERNAME_LENGTH );
            string user_code = string.Empty;
            string friend_id = string.Empty;
            byte icon_status = 0;
            byte name_status = 0;


			if ( user_id > 0) {
				user_status = int.Parse(userData["user_status"].ToString());
                if( userData.ContainsKey("nickname") ) {
                    user_name = userData["nickname"].ToString();
                }

                // friend_id is read without a ContainsKey check, unlike nickname and the status
                // fields, so a reply with user_id above 0 must include it.
                friend_id = userData["friend_id"].ToString();
                
                if( userData.ContainsKey("icon_status") ) {
                    icon_status = byte.Parse(userData["icon_status"].ToString());
                }
                if( userData.ContainsKey("name_status") ) {
                    name_status = byte.Parse(userData["name_status"].ToString());
                }

                // join_room and join_lobby reach TemporaryData only when present; absent keys
                // leave the previous values in place.
                if (userData.ContainsKey("join_room")) {
                    int joinRoomId = int.Parse(userData["join_room"].ToString());
                    TemporaryData.Instance.joinRoomId = joinRoomId;
                }
                if (userData.ContainsKey("join_lobby")) {
                    int joinLobbyId = int.Parse(userData["join_lobby"].ToString());
                    TemporaryData.Instance.joinLobbyId = joinLobbyId;
                }
            }

			UserStatus.Instance.setUserStatus(user_id, user_name, friend_id, icon_status, name_status, user_status);
            UserStatus.Instance.Save();
        }

		// チケット情報
		if (infoData.ContainsKey("ticket") && infoData["ticket"] != null) {
			Hashtable characterData = infoData["ticket"] as Hashtable;

            int val_num = int.Parse(characterData["num_current"].ToString());
            int val_numMax = int.Parse(characterData["num_max"].ToString());
            // Missing or null dates fall back to "0000-00-00 00:00:00"; num_current, num_max,
            // status_vip and date_limit_vip are required.
            string val_dateBase = "0000-00-00 00:00:00";
            if (characterData.ContainsKey("date_base") && characterData["date_base"] != null) {
                val_dateBase = characterData["date_base"].ToString(); // 基準日時
            }
            string val_dateCheck = "0000-00-00 00:00:00";
            if (characterData.ContainsKey("date_check") && characterData["date_check"] != null) {
                val_dateCheck = characterData["date_check"].ToString(); // 今確認した時
            }
            byte val_statusVip = byte.Parse(characterData["status_vip"].ToString()); // 有料会員ステータス
            string val_dateLimit = characterData["date_limit_vip"].ToString(); // 有料会員期限

            // span defaults to Ticket's current healSpan; healNum is always 1 and val_vipOn comes
            // from the tc_use define in MasterDefine.
            int span = Ticket.Instance.healSpan;
            if( characterData.ContainsKey("span") && characterData["span"] != null ) {
                span = int.Parse(characterData["span"].ToString());
            }

            int val_vipOn = MasterDefine.Instance.GetIntValue("tc_use");
            int healNum = 1;
            
			Ticket.Instance.SetTicket(val_num, val_numMax, val_dateBase, val_dateCheck, val_statusVip, val_dateLimit, val_vipOn, healNum,span);

		}

		// パラメータ情報
		if (infoData.ContainsKey("param") && infoData["param"] != null) {
			ArrayList paramList = infoData["param"] as ArrayList;
            if (paramList.Count > 0) {
                for(int i = 0; i < paramList.Count; i++) {
                    Hashtable tmpData = paramList[i] as Hashtable;

                    int tmpKey = int.Parse(tmpData["ty"].ToString());
                    int tmpValue = int.Parse(tmpData["n"].ToString());
                    string tmpDate = tmpData["d"].ToString();
                    string tmpText = tmpData["te"].ToString();

                    // Each param row is ty, n, d and te; it goes to Ranking for
                    // connectTargetUserId when that is set, otherwise to the player's own Param.
                    if (connectTargetUserId > 0) {
                        Ranking.Instance.SetRankingParam(connectTargetUserId, tmpKey, tmpValue, tmpDate, tmpText);
                    } else {
                        Param.Instance.AddParam(tmpKey, tmpValue, tmpDate, tmpText);
                    }
                }
            }
		}
		// 指標値
		if (infoData.ContainsKey("score") && infoData["score"] != null) {
			ArrayList scoreList = infoData["score"] as ArrayList;
            if (scoreList.Count > 0) {
                for (int i = 0; i < scoreList.Count; i++) {
                    Hashtable tmpData = scoreList[i] as Hashtable;

                    // Scores are added to Record by type; unlike params and records they are not
                    // redirected to another user.
                    int tmpType = int.Parse(tmpData["ty"].ToString());
                    int tmpN = int.Parse(tmpData["n"].ToString());
                    Record.Instance.AddScore(tmpType, tmpN);
                }
            }
		}
        // レコード情報
        if (infoData.ContainsKey("record") && infoData["record"] != null) {
            ArrayList reclrdList = infoData["record"] as ArrayList;
            if (reclrdList.Count > 0) {
                // Each record row needs all twelve numeric fields.
                for (int i = 0; i < reclrdList.Count; i++) {
                    Hashtable tmpData = reclrdList[i] as Hashtable;
                    int tmpGametype = int.Parse(tmpData["gametype"].ToString());
                    int tmpGroupId = int.Parse(tmpData["group_id"].ToString());
                    int tmpNumPlay = int.Parse(tmpData["num_play"].ToString());
                    int tmpNumWin = int.Parse(tmpData["num_win"].ToString());
                    int tmpNumLose = int.Parse(tmpData["num_lose"].ToString());
                    int tmpNumDead = int.Parse(tmpData["num_dead"].ToString());
                    int tmpNumDeadVote = int.Parse(tmpData["num_dead_vote"].ToString());
                    int tmpNumDeadWolf = int.Parse(tmpData["num_dead_wolf"].ToString());
                    int tmpNumAlive = int.Parse(tmpData["num_alive"].ToString());
                    int tmpMaxJoinNum = int.Parse(tmpData["max_joinnum"].ToString());
                    int tmpMaxPlayTime = int.Parse(tmpData["max_playtime"].ToString());
                    int tmpAvgPlayTime = int.Parse(tmpData["avg_playtime"].ToString());

                    // Record rows follow the same redirect as params: another user's rows go to
                    // Ranking.SetRankingRecord.
                    if (connectTargetUserId > 0) {
                        Ranking.Instance.SetRankingRecord(connectTargetUserId, tmpGametype, tmpGroupId, tmpNumPlay, tmpNumWin, tmpNumLose, tmpNumDead, tmpNumDeadVote, tmpNumDeadWolf, tmpNumAlive, tmpMaxJoinNum, tmpMaxPlayTime, tmpAvgPlayTime);
                    } else {
                        Record.Instance.AddRecord(tmpGametype, tmpGroupId, tmpNumPlay, tmpNumWin, tmpNumLose, tmpNumDead, tmpNumDeadVote, tmpNumDeadWolf, tmpNumAlive, tmpMaxJoinNum, tmpMaxPlayTime, tmpAvgPlayTime);
                    }
                }
            }
        }

        // トリガー情報
        if (infoData.ContainsKey("trigger") && infoData["trigger"] != null) {
            Hashtable triggerResult = infoData["trigger"] as Hashtable;
            if (triggerResult.ContainsKey("list")) {
                ArrayList triggerList = triggerResult["list"] as ArrayList;
                if (triggerList.Count > 0) {
                    for (int i = 0; i < triggerList.Count; i++) {
                        Hashtable postData = triggerList[i] as Hashtable;
                        int tmpTriggerId  = int.Parse(postData["id"].ToString());
                        int tmpTriggerEnable  = int.Parse(postData["enable"].ToString());
                        int tmpTriggerResult  = int.Parse(postData["result"].ToString());
                        string tmpTriggerDate = postData["lastdate"].ToString();

                        // Each trigger row is added with its id, enable, result and last date; no
                        // clear call is made here first.
                        Zensatra.Trigger.Instance.AddTrigger(tmpTriggerId, tmpTriggerEnable, tmpTriggerResult, tmpTriggerDate);
                    }
                }
            }
        }

		//フレンド情報
		if (infoData.ContainsKey("friend") && infoData["friend"] != null) {
			Hashtable friendResult = infoData["friend"] as Hashtable;
            if (friendResult.ContainsKey("list") && friendResult["list"] != null) {
                ArrayList friendList = friendResult["list"] as ArrayList;
                // The friend list is cleared and rebuilt only when the reply holds at least one
                // friend; an empty or missing list leaves the local list as it is.
                if (friendList.Count > 0) {
                    Friend.Instance.ClearFriendList();
                    for (int i = 0; i < friendList.Count; i++) {
                        Hashtable postData = friendList[i] as Hashtable;
                        int tmpUserId = int.Parse(postData["userid"].ToString());
                        int tmpStatus = int.Parse(postData["status"].ToString());
                        int tmpBlock = int.Parse(postData["block"].ToString());
                        string tmpFriendId = postData["friendid"].ToString();
                        string tmpUserName = postData["nickname"].ToString();
                        string tmpDeviceName = postData["device"].ToString();
                        int tmpIconStatus = int.Parse(postData["icon_status"].ToString());
                        int tmpNameStatus = int.Parse(postData["name_status"].ToString());
                        int win = 0;
                        int lose = 0;
                        int yuko = 0;
                        int hisho = 0;
                        int love = 0;

                        // win and lose are totals over all record rows, for example rows with (3
                        // wins, 1 loss) and (2 wins, 4 losses) give 5 and 5.
                        if( postData.ContainsKey("record") && postData["record"] != null ) {
                            ArrayList record = postData["record"] as ArrayList;
                            for( int j = 0; j < record.Count; j++ ) {
                                Hashtable tmp = record[j] as Hashtable;
                                win += int.Parse( tmp["num_win"].ToString() );
                                lose += int.Parse( tmp["num_lose"].ToString() );
                            }
                        }
                        if( postData.ContainsKey("score") && postData["score"] != null ) {
                            ArrayList scores = postData["score"] as ArrayList;
                            for ( int j = 0; j < scores.Count; j++) {
                                Hashtable tmp = scores[j] as Hashtable;
                                int tmpKey = int.Parse(tmp["ty"].ToString());
                                int tmpValue = int.Parse(tmp["n"].ToString());
                                // Score types 1, 11 and 12 fill yuko, love and hisho; every other
                                // type is ignored, and a missing score list leaves all three at 0.
                                if(tmpKey == 1 ) {
                                    yuko = tmpValue;
                                } else if(tmpKey == 11) {
                                    love = tmpValue;
                                } else if (tmpKey == 12) {
                                    hisho = tmpValue;
                                }
                            }
                        }

                        // AddFriend gets the summed wins and losses plus the three picked score
                        // values.
                        Friend.Instance.AddFriend(tmpUserId, tmpUserName, tmpDeviceName, tmpFriendId, tmpStatus,  tmpBlock,  tmpNameStatus, tmpIconStatus, win, lose, yuko, hisho, love);
                    }
                }
            }
            // A single info entry goes to SearchFriend with every record and score value passed as
            // 0.
            if(friendResult.ContainsKey("info") && friendResult["info"] != null ) {
                Hashtable postData = friendResult["info"] as Hashtable;
                int tmpUserId = int.Parse(postData["userid"].ToString());
                int tmpStatus = int.Parse(postData["status"].ToString());
                int tmpBlock = int.Parse(postData["block"].ToString());
                string tmpFriendId = postData["friendid"].ToString();
                string tmpUserName = postData["nickname"].ToString();
                string tmpDeviceName = postData["device"].ToString();
                int tmpIconStatus = int.Parse(postData["icon_status"].ToString());
                int tmpNameStatus = int.Parse(postData["name_status"].ToString());
                Friend.Instance.SearchFriend(tmpUserId, tmpUserName, tmpDeviceName, tmpFriendId, tmpStatus, tmpBlock, tmpNameStatus, tmpIconStatus, 0,0,0,0,0);
            }
        }
        //購入のキャラ情報
        if (infoData.ContainsKey("character") && infoData["character"] != null) {
			Hashtable characterResult = infoData["character"] as Hashtable;
            // Each listed cid marks a bought character in PurchaseChara; only cid is read.
            if(characterResult.ContainsKey("list")) {
                ArrayList characterList = characterResult["list"] as ArrayList;
                if (characterList.Count > 0) {
                    for (int i = 0; i < characterList.Count; i++) {
                        Hashtable tmpData = characterList[i] as Hashtable;
                        int cid = int.Parse(tmpData["cid"].ToString());
                        PurchaseChara.Instance.AddData( cid );
                    }
                }
            }
        }

        //参加した部屋情報
		if (infoData.ContainsKey("room") && infoData["room"] != null) {
			Hashtable roomData = infoData["room"] as Hashtable;
			// Only a room object with room_id is parsed, into TemporaryData.createRoom through
			// parseRoomData.
			if (roomData.ContainsKey("room_id")) {
				//部屋作成結果
                TemporaryData.Instance.createRoom = parseRoomData ( roomData );
            }
        }

		//チェック情報
		if (infoData.ContainsKey("chk")) {
			Hashtable checkData = infoData["chk"] as Hashtable;
            if( checkData.ContainsKey("dlmst") ) {
                // dlmst and dlres greater than 0 set flagUpdateMasterData and
                // flagUpdateResourceData; 0 or less clears them.
                TemporaryData.Instance.flagUpdateMasterData = int.Parse( checkData["dlmst"].ToString()) > 0 ? true : false;
            }
            if( checkData.ContainsKey("dlres") ) {
                TemporaryData.Instance.flagUpdateResourceData = int.Parse( checkData["dlres"].ToString()) > 0 ? true : false;
            }
        }

        //メンテナンス情報
		if (infoData.ContainsKey("maint")) {
            Hashtable maint = infoData["maint"] as Hashtable;
            // tp, sd and ed are all required and go unchanged to Maint.SetMaint.
            int val_type = int.Parse( maint["tp"].ToString() );
            string val_sd = maint["sd"].ToString();
            string val_ed = maint["ed"].ToString();
            Maint.Instance.SetMaint(val_type, val_sd, val_ed);
        }

        //購入情報
        if (infoData.ContainsKey("purchase")) {
            Hashtable purchaseData = infoData["purchase"] as Hashtable;
            // A trid in the purchase section replaces purchaseTransactionId; prepare and result
            // replies both pass through here.
            purchaseTransactionId = purchaseData["trid"].ToString();
        }

        // After a receipt check, RESPONSE_OK and the two invalid-receipt statuses (340, 341)
        // remove the record with purchaseTransactionId and save; any other status keeps the record
        // for a later check.
        if( connectDest == ConnectDest.PURCHASE_RESULT ) {
            //課金レシートチェックの結果
            if( return_code == RESPONSE_OK || return_code == RESPONSE_OK ) {
                PurchaseRecordManager.Remove(purchaseTransactionId);
                PurchaseRecordManager.Save();
            }
            
            if( return_code == RESPONSE_NG_PURCHASE_RECEIPTERROR ||
                return_code == RESPONSE_NG_PURCHASE_RECEIPTUSED
                ){
                //正当でないレシートなので消す
                PurchaseRecordManager.Remove(purchaseTransactionId);
                PurchaseRecordManager.Save();
            }
        }

        if (clean) {
            UserStatus.Instance.Save();
        }

        // Resets the other-user redirect and clears connecting before the callback, so a callback
        // can start the next request directly.
        this.connectTargetUserId = 0;
        connecting = false;
        if( onSuccessAction != null ) {
            onSuccessAction(return_code);
        }
    }

    //通信失敗
    private void connectError(long responseCode) {

        // Handles both failed transfers from HTTPManager and the server error statuses passed by
        // connectSuccess. The code appears in brackets only when positive: 0 adds nothing and 503
        // adds "[503]".
        CloseConnectingDialog();

        StringBuilder errorText = new StringBuilder();
        errorText.AppendLine("通信エラーが発生しました");
        errorText.Append("再接続しますか");
        if( responseCode > 0 ) {
            errorText.AppendLine();
            errorText.Append("[");
            errorText.Append(responseCode);
            errorText.Append("]");
        }

        // Default buttons: Yes resends through ConnectRetry, No ends through ConnectErrorEnd; the
        // branches below change them per ERROR_TYPE.
        System.Action decide = new System.Action(ConnectRetry);
        System.Action cancel = new System.Action(ConnectErrorEnd);
        ForwardDialog.TYPE type = ForwardDialog.TYPE.OK;
        ForwardDialog.ButtonText okButtonText = ForwardDialog.ButtonText.YES;
        ForwardDialog.ButtonText cancelButtonText = ForwardDialog.ButtonText.NO;

        // IGNORE returns before any dialog, with connecting cleared and neither callback called,
        // so the caller is never told about the failure.
        if ( Infos[connectDest].errorType == ERROR_TYPE.IGNORE ) {
            connecting = false;
            return;
        } else if (Infos[connectDest].errorType == ERROR_TYPE.RETRY_CANCEL ) {
            type = ForwardDialog.TYPE.OK_CANCEL;
        } else if (Infos[connectDest].errorType == ERROR_TYPE.RETRY ) {
            type = ForwardDialog.TYPE.OK_CANCEL;
        } else if (Infos[connectDest].errorType == ERROR_TYPE.RETRY_OFFLINE) {

            //オフラインプレイが可能ならばオフラインプレイする
            if ( 1 <= UserStatus.Instance.res_version_first && 1 <= UserStatus.Instance.mst_version_first) {
                type = ForwardDialog.TYPE.OK_CANCEL;
                okButtonText = ForwardDialog.ButtonText.OFFLINE;
                cancelButtonText = ForwardDialog.ButtonText.QUIT;
                decide = new System.Action(ConnectOfflineEnd);
                cancel = new System.Action(Application.Quit);
                errorText = new StringBuilder();
                errorText.AppendLine("通信エラーが発生しました");
                errorText.AppendLine();
                errorText.AppendLine("一部の機能が使えなかったり");
                errorText.AppendLine("オンライン対戦が遊べません。");
                errorText.AppendLine("また対面対戦では購入した");
                errorText.AppendLine("役職が使用できません。");
                errorText.Append("このままゲームを始めますか？");
            } else {
                type = ForwardDialog.TYPE.OK_CANCEL;
                okButtonText = ForwardDialog.ButtonText.YES;
                cancelButtonText = ForwardDialog.ButtonText.QUIT;
                decide = new System.Action(ConnectRetry);
                cancel = new System.Action(Application.Quit);
                errorText = new StringBuilder();
                errorText.AppendLine("通信エラーが発生しました");
                errorText.AppendLine();
                errorText.AppendLine("本アプリを遊ぶために");
                errorText.AppendLine("必要なリソースをダウンロードします");
                errorText.AppendLine("通信環境をご確認ください");
                errorText.AppendLine();
                errorText.Append("再接続しますか？");
            }
            
        } else if(Infos[connectDest].errorType == ERROR_TYPE.NOUSE){
            //使用しない応答用（ダイアログを表示しないで終了）
            connecting = false;
            return;
        }


        // connecting stays true while this dialog is open, so queued requests keep waiting until a
        // button is chosen.
        ForwardDialog.Instance.ShowDialog(type , errorText.ToString(), okButtonText, cancelButtonText, decide, cancel);
    }
    
    private void InitUserData() {
        // Calls InitData with the current id_user, saves, then shows a dialog whose only button
        // quits.
        UserStatus.Instance.InitData( true, true, UserStatus.Instance.id_user );
        UserStatus.Instance.Save();

        StringBuilder sb = new StringBuilder();
        sb.AppendLine("端末内のデータを");
        sb.AppendLine("初期化しました");
        sb.Append("アプリを再起動してください");
        ForwardDialog.Instance.ShowDialog(sb.ToString(), ForwardDialog.ButtonText.QUIT, delegate () {
            Application.Quit();
        });
    }
    #endregion
    
    #region ダイアログ処理
    /// <summary>
    /// Arms the delayed overlay; starting the coroutine by name lets CloseConnectingDialog stop it
    /// with StopCoroutine(string).
    /// </summary>
    public void OpenConnectingDialog() {
        this.reserveDialog = true;
        StartCoroutine("_OpenConnectDialog");
    }
    /// <summary>
    /// Stops a pending overlay, calls Hit(false) on Loading and hides the loading screen only if it
    /// was shown. connectSuccess can call it twice for one reply; the second call finds showLoading
    /// false and skips the hide.
    /// </summary>
    public void CloseConnectingDialog() {
        reserveDialog = false;
        StopCoroutine("_OpenConnectDialog");
        SingletonMonoBehaviour<Loading>.Instance.Hit(false);
        if( showLoading) {
            showLoading = false;
            SingletonMonoBehaviour<Loading>.Instance.Show(false, false, false);
        }
    }
    /// <summary>
    /// reserveDialog marks a requested overlay not yet started; showLoading records that Show(true,
    /// ...) ran, so the close call knows to hide it.
    /// </summary>
    private bool reserveDialog = false;
    private bool showLoading = false;
    /// <summary>
    /// Calls Hit(true) on Loading at once and shows the loading screen only after 0.5 s; a reply
    /// arriving sooner stops this coroutine first, so the screen does not appear.
    /// </summary>
    private IEnumerator _OpenConnectDialog() {
        if (this.reserveDialog) {
            this.reserveDialog = false;
            SingletonMonoBehaviour<Loading>.Instance.Hit(true);
            yield return new WaitForSeconds( 0.5f );
            SingletonMonoBehaviour<Loading>.Instance.Show(true, true, false);
            showLoading = true;
        }
    }
    #endregion
    
    /// <summary>
    /// 通信終了後の共通処理
    /// </summary>
    private void ConnectErrorEnd() {
        // Ends a failed request after the user declines: clears connecting and calls the error
        // callback with return_code and an empty text.
        connecting = false;
        if( onErrorAction != null ) {
            onErrorAction(return_code,string.Empty);
        }
    }
    /// <summary>
    /// Switches to offline mode and reports the failed request to the success callback as
    /// RESPONSE_OK; later requests are answered the same way by _Connect.
    /// </summary>
    private void ConnectOfflineEnd() {
        playOffline = true;
        connecting = false;
        if(onSuccessAction != null ) {
            onSuccessAction(HttpConnecter.RESPONSE_OK);
        }
    }

    /// <summary>
    /// 再接続後の共通の処理
    /// </summary>
    private void ConnectRetry() {
        // Resends the current destination through HTTPManager.ReConnect with only its URL;
        // connecting, connectDest and the callbacks stay as they were.
        OpenConnectingDialog();
        HTTPManager.ReConnect(DOMAIN + Infos[connectDest].url);
    }

    #region フィールド変数
    /// <summary>
    /// Grows by each handled reply's downloadedBytes; nothing in this class resets it.
    /// </summary>
    public ulong totalBytes = 0;
    #endregion

    #region プロパティ
    /// <summary>
    /// Set by _Connect and cleared by connectSuccess, the silent error branches, ConnectErrorEnd,
    /// ConnectOfflineEnd and Clean.
    /// </summary>
    public bool connecting { get; private set; }
    public int return_code { get; private set; }
    public byte[] return_bytes { get; private set; }
    #endregion

    #region 結果データ一覧
    public enum ICON_STATUS {
        NONE = 0,
        APPLY = 1,
        OK = 10,
        NG = 11,
        NG_LITTLE = 12,
    }
    #endregion

	#region 汎用レスポンスコード
	/// <summary>
	/// Server statuses arrive in result.status. connectSuccess sends 400 and 500 to 599 to
	/// connectError, stops on 201, 464, 600, 900 and 901, and passes every other status to the
	/// success callback.
	/// </summary>
	public const int RESPONSE_INIT = 0;
	public const int RESPONSE_OK = 200;		        // 汎用成功
	public const int SC_OK = RESPONSE_OK;
    public const int RESPONSE_UNREGIST = 201;
	public const int RESPONSE_NOTEXT = 211;
	public const int RESPONSE_OVERTEXT = 212;
	public const int RESPONSE_NGWORD = 214;

    public const int RESPONSE_NG_ROOM = 300;
    public const int RESPONSE_NG_ROOMCREATE = 301;
    public const int RESPONSE_NG_ROOMCREATE_JOIN = 302;         //複数端末で買ったかどうか

    public const int RESPONSE_NG_ROOMNOEXIST = 311;
    public const int RESPONSE_NG_ROOMLIMITMEMBER = 313;

	public const int RESPONSE_NG_PLAYERNOEXIST = 315;
    public const int RESPONSE_NG_PLAYERUSED = 316;
    public const int RESPONSE_NG_PASTTURN = 317;


    public const int RESPONSE_NG_PURCHASE_RECEIPTERROR = 340;
    public const int RESPONSE_NG_PURCHASE_RECEIPTUSED = 341;
    public const int RESPONSE_NG_PURCHASE_NOARTHICE = 342;
    public const int RESPONSE_NG_PURCHASE_OVERLIMIT = 343;
    public const int RESPONSE_NG_PURCHASE_NOPRODUCT = 344;

    public const int RESPONSE_ERR_QUERY = 400;	// クエリ不足
    public const int RESPONSE_ERR_NOUSER = 401; // ユーザーが存在しないエラー（フレンド検索で使用）

    public const int RESPONSE_NG_NAME_COUNT_DAILY = 414; //名前変更回数上限
    public const int RESPONSE_NG_ICON_COUNT_DAILY = 415; //名前変更回数上限
    public const int RESPONSE_NG_TICKET_LACK = 421;
    public const int RESPONSE_NG_REWARD_UNABLE = 441; //広告視聴数回数オーバーエラー

    public const int RESPONSE_ERR_TRANSFER_CODENONE = 462; //引き継ぎ用コード、指定失敗
    public const int RESPONSE_ERR_TRANSFER_NAMENONE = 463; //引き継ぎ用コード、そのコードの名前が存在しない時
    public const int RESPONSE_ERR_TRANSFER_EXECUTED = 464; //引き継ぎ用コード、もう一つの端末で引き継いでいた
    /// <summary>
    /// 491 and 492 are produced on the client, by the purchase timeout and store failure paths, and
    /// passed to purchaseErrorAction rather than read from a reply.
    /// </summary>
    public const int RESPONSE_NG_PURCHASE_TIMEOUT = 491;
    public const int RESPONSE_NG_PURCHASE_IAPERROR = 492;
    /// <summary>
    /// Lower bound of the 500 to 599 band that connectSuccess treats as errors; RESPONSE_ACCOUNTBAN
    /// (600) is the exclusive upper bound.
    /// </summary>
    public const int RESPONSE_ERR = 500;	                // 汎用ネットワークエラー
    public const int RESPONSE_ACCOUNTBAN = 600;
    public const int RESPONSE_MAINTE = 900;			        // メンテナンス中
    public const int RESPONSE_APPUPDATE = 901;		        // アプリのバージョン変更エラー
    public const int RESPONSE_IAB_NOAVAIL = 1000;
	#endregion

	//----ここからローカル側の情報
	#region メンテナンス状態

	public const int MAINT_NONE = 0;
	public const int MAINT_SCHEDULED = 1;
	public const int MAINT_EMERGE = 2;

	#endregion
    
    /// <summary>
    /// Number of master parse coroutines still running. connectSuccess adds RETRY_COUNT_MASTERPARSE
    /// (1) per started table and each parser subtracts 1 at its end, so 0 means every started
    /// master list has been stored.
    /// </summary>
    public int enumCountParseMaster { get; private set; }

    #region エニュメら―ターズ(マスター情報)

    /// <summary>
    /// Stores define rows into MasterDefine without clearing it first. The VERSION row goes to
    /// TemporaryData.mst_versionDefine instead; vtype 1 stores vint, vtype 2 stores vtxt with -1 as
    /// the int, and other vtypes are skipped.
    /// </summary>
    private IEnumerator parseMasterDefine(ArrayList defineData) {
        const float timeDuration = 0.5f;
        float timeCheck = Time.time;

        for (int i = 0; i < defineData.Count; i++) {
            Hashtable definePost = defineData[i] as Hashtable;

            // VERSION=定義のバージョンなので、これだけは別格で入れる
            string stringName = definePost["name"].ToString();
            int vtype = int.Parse(definePost["vtype"].ToString());
            if ("VERSION".CompareTo(stringName) == 0) {
                short mst_versionDefine = short.Parse(definePost["vint"].ToString());
                TemporaryData.Instance.mst_versionDefine = mst_versionDefine;
                continue;
            } 

            //int型
            if (vtype == 1) {
                int intvalue = int.Parse(definePost["vint"].ToString());
                MasterDefine.Instance.AddData(stringName, vtype, string.Empty, intvalue);
            } else if( vtype == 2 ) {
                string chartValue = definePost["vtxt"].ToString();
                MasterDefine.Instance.AddData(stringName, vtype, chartValue, -1 );
            }
            
            //処理中に操作無効になると困るので、即時解除
            if ((Time.time - timeCheck) >= timeDuration) {
                timeCheck = Time.time;
                yield return null;
            }
        }
        // Decremented only after the last row, so waiting code sees the count drop when the table
        // is complete.
        enumCountParseMaster--;
    }

    /// <summary>
    /// キャラ情報
    /// </summary>
	private IEnumerator parseMasterCharacter(ArrayList charaData) {
        const float timeDuration = 0.5f;
        float timeCheck = Time.time;
		
        // Existing data is cleared only for a non-empty list, as in every master parser except
        // parseMasterDefine.
        if (charaData.Count > 0) {
			MasterCharacter.Instance.ClearData();
		}
		for (int i = 0; i < charaData.Count; i++) {
			Hashtable chara_hash = charaData[i] as Hashtable;
			int charaId = int.Parse(chara_hash["id"].ToString());
			string charaName = chara_hash["name"].ToString();
			string charaInfo = chara_hash["info"].ToString();
			string goalText = chara_hash["g_tx"].ToString();
			int groupId = int.Parse(chara_hash["group"].ToString());
            int alivecountGroupId = int.Parse(chara_hash["agid"].ToString());

            int termWin = int.Parse(chara_hash["tw"].ToString());
			int termAddwin = int.Parse(chara_hash["taw"].ToString());
			int pointWin = int.Parse(chara_hash["pw"].ToString());
			int isJoin = int.Parse(chara_hash["j_flg"].ToString());
			int addNumJoin = int.Parse(chara_hash["j_add"].ToString());
			int maxJoinType = int.Parse(chara_hash["m_jtype"].ToString());
			int maxJoinCount = int.Parse(chara_hash["m_jcnt"].ToString());
			int talentFirstDay = int.Parse(chara_hash["t_fd"].ToString());
			byte sort = byte.Parse(chara_hash["srt"].ToString());
            int assetId = int.Parse(chara_hash["ast"].ToString());

            //以下、追加したマスター分
            byte countVote = byte.Parse(chara_hash["cv"].ToString());
            // byte.Parse throws for values outside 0 to 255, so these columns must stay in byte
            // range.
            byte countYouko = byte.Parse(chara_hash["cy"].ToString());
            byte talentId = byte.Parse(chara_hash["tid"].ToString());
            byte seeOther = byte.Parse(chara_hash["seeo"].ToString());
            byte boardJinrow = byte.Parse(chara_hash["boj"].ToString());
            byte resulrVote = byte.Parse(chara_hash["resv"].ToString());
            byte resulrWolf = byte.Parse(chara_hash["resw"].ToString());
            byte resultFortune = byte.Parse(chara_hash["resf"].ToString());
            byte resultPsychic = byte.Parse(chara_hash["resp"].ToString());
            byte subCharacter = byte.Parse(chara_hash["sub"].ToString());
            byte deadSteal = byte.Parse(chara_hash["dest"].ToString());
            byte open = byte.Parse(chara_hash["open"].ToString());
            
            int actCharaId = int.Parse(chara_hash["acid"].ToString());
            // usedf greater than 0 becomes true; sub and t_fd are also passed on as
            // greater-than-zero booleans.
            bool useDefault = int.Parse(chara_hash["usedf"].ToString()) > 0;

            MasterCharacter.Instance.AddData(
                charaId, charaName, charaInfo, goalText,open, useDefault, subCharacter > 0, actCharaId,groupId,alivecountGroupId,
				termWin, termAddwin, pointWin, isJoin, addNumJoin, maxJoinType, maxJoinCount, talentFirstDay > 0,
				sort, assetId,
                countVote, countYouko, talentId, seeOther, boardJinrow, resulrVote, resulrWolf, resultFortune, resultPsychic, deadSteal);
            
            if ((Time.time - timeCheck) >= timeDuration) {
                timeCheck = Time.time;
                yield return null;
            }
        }
        enumCountParseMaster--;
    }

    /// <summary>
    /// プレイヤー
    /// </summary>
	private IEnumerator parseMasterPlayer(ArrayList playerData) {
        const float timeDuration = 0.5f;
        float timeCheck = Time.time;

        if (playerData.Count > 0) {
			MasterPlayer.Instance.ClearData();
		}
		for (int i = 0; i < playerData.Count; i++) {
			Hashtable player_hash = playerData[i] as Hashtable;
			int playerId = int.Parse(player_hash["id"].ToString());
			string playerName = player_hash["name"].ToString();
			int playerImgIdx = int.Parse(player_hash["img_idx"].ToString());
            int userEnable = int.Parse(player_hash["enable"].ToString());
            
            MasterPlayer.Instance.AddData(playerId, playerName, playerImgIdx, userEnable);
            
            if ((Time.time - timeCheck) >= timeDuration) {
                timeCheck = Time.time;
                yield return null;
            }
        }
        enumCountParseMaster--;
    }

    /// <summary>
    /// 説明部分
    /// </summary>
	private IEnumerator parseMasterExplain(ArrayList explainData) {
        const float timeDuration = 0.5f;
        float timeCheck = Time.time;

        if (explainData.Count > 0) {
			MasterExplain.Instance.ClearData();
		}
		for (int i = 0; i < explainData.Count; i++) {
			Hashtable explain_hash = explainData[i] as Hashtable;
            int nameId = int.Parse(explain_hash["nid"].ToString());
            string name = explain_hash["value"].ToString();
            int descId = int.Parse(explain_hash["did"].ToString());
            string searchText = explain_hash["w_srch"].ToString();
            string relateText = explain_hash["w_relt"].ToString();

            MasterExplain.Instance.AddData(nameId, name, descId, searchText, relateText);

            if ((Time.time - timeCheck) >= timeDuration) {
                timeCheck = Time.time;
                yield return null;
            }
        }
        enumCountParseMaster--;
    }
    
	private IEnumerator parseMasterExplainDesc(ArrayList explainData) {
        const float timeDuration = 0.5f;
        float timeCheck = Time.time;

        if (explainData.Count > 0) {
            // Clears descriptions with ClearDesc, a separate call from the ClearData used for
            // names in parseMasterExplain.
            MasterExplain.Instance.ClearDesc();
        }
        for (int i = 0; i < explainData.Count; i++) {
            Hashtable explain_hash = explainData[i] as Hashtable;
            int descId = int.Parse(explain_hash["did"].ToString());
            string text = explain_hash["text"].ToString();

            MasterExplain.Instance.AddDesc(descId, text);

            if ((Time.time - timeCheck) >= timeDuration) {
                timeCheck = Time.time;
                yield return null;
            }
        }
        enumCountParseMaster--;
    }
    
    private IEnumerator parseMasterStampGroup(ArrayList listdata) {
        const float timeDuration = 0.5f;
        float timeCheck = Time.time;

        if (listdata.Count > 0) {
            // Groups use ClearGroupData and stamps ClearData, so the two stamp lists are replaced
            // independently.
            MasterStamp.Instance.ClearGroupData();
        }
        for (int i = 0; i < listdata.Count; i++) {
            Hashtable stampGroup_hash = listdata[i] as Hashtable;
            int groupId = int.Parse(stampGroup_hash["gid"].ToString());
            string texOn = stampGroup_hash["ton"].ToString();
            string texOff = stampGroup_hash["toff"].ToString();
            int sort = int.Parse(stampGroup_hash["sort"].ToString());
            int texFrom = int.Parse(stampGroup_hash["it"].ToString());

            string assetImg = stampGroup_hash["aimg"].ToString();
            string assetSnd = stampGroup_hash["asnd"].ToString();
            int showFlag = int.Parse( stampGroup_hash["sf"].ToString() );

            MasterStamp.Instance.AddGroupData(groupId, texOn, texOff, sort, texFrom, assetImg, assetSnd, showFlag > 0 );

            if ((Time.time - timeCheck) >= timeDuration) {
                timeCheck = Time.time;
                yield return null;
            }
        }
        enumCountParseMaster--;
    }

    private IEnumerator parseMasterStamp(ArrayList listdata) {
        const float timeDuration = 0.5f;
        float timeCheck = Time.time;

        if (listdata.Count > 0) {
            MasterStamp.Instance.ClearData();
        }
        for (int i = 0; i < listdata.Count; i++) {
            Hashtable stampGroup_hash = listdata[i] as Hashtable;
            int stampId = int.Parse(stampGroup_hash["sid"].ToString());
            int groupId = int.Parse(stampGroup_hash["gid"].ToString());
            string text = stampGroup_hash["text"].ToString();
            int sort = int.Parse(stampGroup_hash["sort"].ToString());
            string nameImg = string.Empty;
            // tn and sn may be null in the reply and default to empty strings; an and sca are
            // required.
            if( stampGroup_hash["tn"] != null ) {
                nameImg = stampGroup_hash["tn"].ToString();
            }
            string nameSnd = string.Empty;
            if( stampGroup_hash["sn"] != null ) {
                nameSnd = stampGroup_hash["sn"].ToString();
            }
            bool isAnime = int.Parse(stampGroup_hash["an"].ToString()) > 0 ? true : false;
            int scale = int.Parse(stampGroup_hash["sca"].ToString());

            MasterStamp.Instance.AddData(stampId, groupId, text, sort, nameImg, nameSnd, isAnime,scale);

            if ((Time.time - timeCheck) >= timeDuration) {
                timeCheck = Time.time;
                yield return null;
            }
        }
        enumCountParseMaster--;
    }

    private IEnumerator parseMasterNgWord(ArrayList listdata) {
        const float timeDuration = 0.5f;
        float timeCheck = Time.time;

        if (listdata.Count > 0) {
            MasterNgword.Instance.ClearData();
        }
        for (int i = 0; i < listdata.Count; i++) {
            Hashtable ngword_hash = listdata[i] as Hashtable;
            int wordId = int.Parse(ngword_hash["wid"].ToString());
            string word = ngword_hash["word"].ToString();
            int statusBit = int.Parse(ngword_hash["status"].ToString());
            
            MasterNgword.Instance.AddData(wordId, word, statusBit);

            if ((Time.time - timeCheck) >= timeDuration) {
                timeCheck = Time.time;
                yield return null;
            }
        }
        enumCountParseMaster--;
    }
    
    private IEnumerator parseMasterThemeWord(ArrayList listdata) {
        const float timeDuration = 0.5f;
        float timeCheck = Time.time;

        if (listdata.Count > 0) {
            MasterThemeword.Instance.ClearData();
        }
        for (int i = 0; i < listdata.Count; i++) {
            Hashtable ngword_hash = listdata[i] as Hashtable;
            int wordId = int.Parse(ngword_hash["wid"].ToString());
            string word = ngword_hash["word"].ToString();

            MasterThemeword.Instance.AddData(wordId, word);
            
            if ((Time.time - timeCheck) >= timeDuration) {
                timeCheck = Time.time;
                yield return null;
            }
        }
        enumCountParseMaster--;
    }

    private IEnumerator parseMasterShop(ArrayList listdata) {
        const float timeDuration = 0.5f;
        float timeCheck = Time.time;

        if (listdata.Count > 0) {
            MasterShop.Instance.ClearData();
        }
        for (int i = 0; i < listdata.Count; i++) {
            Hashtable shop_hash = listdata[i] as Hashtable;
            int shopId = int.Parse(shop_hash["s_id"].ToString());
            int articleId = int.Parse(shop_hash["a_id"].ToString());
            int productType = int.Parse(shop_hash["ptype"].ToString());
            int itemId = int.Parse(shop_hash["i_id"].ToString());
            string articleName = shop_hash["a_name"].ToString();
            string articleInfo = shop_hash["a_info"].ToString();
            string articleCode = shop_hash["code"].ToString();
            int price = int.Parse(shop_hash["price"].ToString());
            int order = int.Parse(shop_hash["pos"].ToString());
            string start_date = shop_hash["sdate"].ToString();
            string end_date = shop_hash["edate"].ToString();

            string param = string.Empty;
            if( shop_hash.ContainsKey("param") ) {
                param = shop_hash["param"].ToString();
            }

            //未実装だけどiphone用の購入と判定しているので、プラットフォームを入れる。
            int os = 1;

            // Every shop row is stored with a fixed 1 after order and with os set to 1, whatever
            // the device.
            MasterShop.Instance.AddData(shopId, articleId, productType, itemId, articleName, articleInfo, articleCode, price, order, 1, os, start_date, end_date, param);
            
            if ((Time.time - timeCheck) >= timeDuration) {
                timeCheck = Time.time;
                yield return null;
            }
        }
        enumCountParseMaster--;
    }

    private IEnumerator parseMasterEvent(ArrayList listdata) {
        const float timeDuration = 0.5f;
        float timeCheck = Time.time;

        if (listdata.Count > 0) {
            MasterEvent.Instance.ClearData();
        }
        for (int i = 0; i < listdata.Count; i++) {
            Hashtable event_hash = listdata[i] as Hashtable;
            int eventId = int.Parse(event_hash["e_id"].ToString());
            int eventType = int.Parse(event_hash["e_tp"].ToString());
            string startDate = event_hash["sdate"].ToString();
            string endDate = event_hash["edate"].ToString();
            int os = int.Parse(event_hash["os"].ToString());
            int param1 = int.Parse(event_hash["p_1"].ToString());
            int param2 = int.Parse(event_hash["p_2"].ToString());
            int param3 = int.Parse(event_hash["p_3"].ToString());
            int param4 = int.Parse(event_hash["p_4"].ToString());
            int param5 = int.Parse(event_hash["p_5"].ToString());

            string title = string.Empty;
            // Title e_ti and body e_bd may be null and default to empty; the five p_ parameters
            // are required ints.
            if( event_hash["e_ti"] != null ) {
                title = event_hash["e_ti"].ToString();
            }
            string body = string.Empty;
            if ( event_hash["e_bd"] != null ) {
                body = event_hash["e_bd"].ToString();
            }

            MasterEvent.Instance.AddData(eventId, eventType, startDate, endDate, os, param1, param2, param3, param4, param5, title, body );

            if ((Time.time - timeCheck) >= timeDuration) {
                timeCheck = Time.time;
                yield return null;
            }
        }
        enumCountParseMaster--;
    }
    #endregion
    
    #region エニュメられーと(ローカル関連)
    /// <summary>
    /// True while parseMasterResource appends names; connectSuccess sets it before the coroutine
    /// starts.
    /// </summary>
    public bool enumParseResource { get; private set; }
    private IEnumerator parseMasterResource(ArrayList resourceData) {
        const float timeDuration = 0.5f;
        float timeCheck = Time.time;

        for (int i = 0; i < resourceData.Count; i++) {
            string resName = resourceData[i].ToString();
            // Names are appended to res_urlList without clearing it first.
            TemporaryData.Instance.res_urlList.Add(resName);
            
            if ((Time.time - timeCheck) >= timeDuration) {
                timeCheck = Time.time;
                yield return null;
            }
        }
        enumParseResource = false;
    }

    /// <summary>
    /// Each flag is set by connectSuccess when its list is non-empty and cleared by the matching
    /// parser at its end.
    /// </summary>
    public bool enumParseNews { get; private set; }
    public bool enumParseMessage { get; private set; }
    public bool enumParseGift { get; private set; }
    public bool enumParseRanking { get; private set; }

    private IEnumerator parseNews(ArrayList newsData) {
        const float timeDuration = 0.5f;
        float timeCheck = Time.time;

        for (int i =0; i < newsData.Count; i++) {
            Hashtable news_hash = newsData[i] as Hashtable;
            int newsId = int.Parse( news_hash["id"].ToString() );
            string date = news_hash["d"].ToString();
            string title = news_hash["ti"].ToString();
            string text = news_hash["te"].ToString();
            string start_date = news_hash["sd"].ToString();
            string end_date = news_hash["ed"].ToString();
            News.Instance.AddNews( newsId, date, title, text, start_date, end_date );
            
            if ((Time.time - timeCheck) >= timeDuration) {
                timeCheck = Time.time;
                yield return null;
            }
        }
        enumParseNews = false;
    }
    
    private IEnumerator parseMessage(ArrayList messageData) {
        const float timeDuration = 0.5f;
        float timeCheck = Time.time;

        for (int i =0; i < messageData.Count; i++) {
            Hashtable message_hash = messageData[i] as Hashtable;
            int messageId = int.Parse( message_hash["id"].ToString() );
            string date = message_hash["d"].ToString();
            string title = message_hash["ti"].ToString();
            string text = message_hash["te"].ToString();
            Message.Instance.AddMessage(messageId, date, title, text );
            
            if ((Time.time - timeCheck) >= timeDuration) {
                timeCheck = Time.time;
                yield return null;
            }
        }
        enumParseMessage = false;
    }
    
    private IEnumerator parseGift(ArrayList giftData) {
        const float timeDuration = 0.5f;
        float timeCheck = Time.time;
        
        for (int i =0; i < giftData.Count; i++) {
            Hashtable gift_hash = giftData[i] as Hashtable;
            int messageId = int.Parse(gift_hash["id"].ToString());
            string date = gift_hash["d"].ToString();
            string title = string.Empty;
            // ti may be missing or null and defaults to empty; gf must be a list, each element
            // turned into a string.
            if( gift_hash.ContainsKey("ti") && gift_hash["ti"] != null ) {
                title = gift_hash["ti"].ToString();
            }
            string text = gift_hash["te"].ToString();

            ArrayList itemList = gift_hash["gf"] as ArrayList;
            List<string> elementsList = new List<string>();
            for(int j = 0; j < itemList.Count; j++) {
                string element = itemList[j].ToString();
                elementsList.Add( element );
            }

            Gift.Instance.AddGift(messageId, date, title, text, elementsList);
            
            if ((Time.time - timeCheck) >= timeDuration) {
                timeCheck = Time.time;
                yield return null;
            }
        }
        enumParseGift = false;
    }
    
    private IEnumerator parseRanking(ArrayList rankingData) {
        const float timeDuration = 0.5f;
        float timeCheck = Time.time;

        for (int i =0; i < rankingData.Count; i++) {
            Hashtable ranking_hash = rankingData[i] as Hashtable;
            // Each ranking row needs every listed field; fstat and bstat become the friend and
            // block status.
            int userId = int.Parse( ranking_hash["user_id"].ToString() );
            string userName = ranking_hash["user_name"].ToString();
            string deviceName = ranking_hash["device"].ToString();
            int rank = int.Parse(ranking_hash["rank"].ToString());
            int score = int.Parse(ranking_hash["score"].ToString());
            int name_status = int.Parse(ranking_hash["name_status"].ToString());
            int icon_status = int.Parse(ranking_hash["icon_status"].ToString());
            int friend_status = int.Parse(ranking_hash["fstat"].ToString());
            int block_status = int.Parse(ranking_hash["bstat"].ToString());

            Ranking.Instance.AddRanking(userId, userName, deviceName, rank, score, name_status, icon_status, friend_status, block_status);

            if ((Time.time - timeCheck) >= timeDuration) {
                timeCheck = Time.time;
                yield return null;
            }
        }
        enumParseRanking = false;
    }
    /// <summary>
    /// Only room_id, room_name, owner_user_id, rule_player_num and rule_chara are read; the other
    /// RoomData arguments get empty, zero or null values.
    /// </summary>
    private RoomData parseRoomData ( Hashtable room_info_hash ) {
		int val_roomId = int.Parse(room_info_hash["room_id"].ToString());
		string val_roomName = room_info_hash["room_name"].ToString();
		int val_ownerId = int.Parse(room_info_hash["owner_user_id"].ToString());
		int val_rulePlayerNum = int.Parse(room_info_hash["rule_player_num"].ToString());
		string val_jsonRoleList =  room_info_hash["rule_chara"].ToString();

        return new RoomData(val_roomId, val_roomName, val_ownerId, string.Empty, 0, 0, val_rulePlayerNum, val_jsonRoleList, null, null);
    }
    #endregion

    #region ログ送信

    public void ClearFlagEnableConnectLog() {
        flagEnableConnectLog = true;
    }
    /// <summary>
    /// Called by name through Invoke in Update, 2 s after each error-log send finishes, which
    /// spaces the retries out.
    /// </summary>
    public void ClearFlagEnableErrorConnectLog() {
        flagEnableErrorConnectLog = true;
    }

    /// <summary>
    /// Sends at most one queued log per frame. The main queue has priority and runs whenever no
    /// main send is in flight; error entries are retried only when neither kind of send is running,
    /// one at a time, with a 2 s pause after each result.
    /// </summary>
    void Update() {
        if ( connectLogList.Count > 0 && flagEnableConnectLog) {
            flagEnableConnectLog = false;

            // Takes the oldest entry and counts this attempt before sending, so an entry that
            // fails here reaches the error list with one try recorded.
            ConnectLogData data = connectLogList[0];
            connectLogList.RemoveAt(0);
            // Log sends call HTTPManager directly, so they share no state with Connecting, show no
            // dialog and never run connectSuccess.
            data.AddTryCount();

            //----ログ送信
            string url = DOMAIN + Infos[data.dest].url;
            HTTPManager.Connect(url, data.query, delegate( UnityWebRequest www, string t) {
                // Success just reopens the main queue; the entry is not kept anywhere.
                flagEnableConnectLog = true;
            }, delegate (long r) {
                // Failure moves the entry to the error list, which also rewrites the save file.
                AddErrorConnectLog(data);
                flagEnableConnectLog = true;
            }, HTTPManager.RequestType.Normal );
            
        } else if (errorConnectLogList.Count > 0 && flagEnableConnectLog && flagEnableErrorConnectLog) {
            
            //送信成功したログデータを消しつつ、リストに使えるデータがあったら取得
            ConnectLogData data = null;

            for( int i = 0; i < errorConnectLogList.Count; i ++ ) {
                // Picks the first entry with fewer than 3 tries; a log whose main send failed (try
                // 1) gets two retries (tries 2 and 3), and at 3 it stays in the list and the file
                // but is not sent again.
                if( errorConnectLogList[i].tryCount < 3 ) {
                    data = errorConnectLogList[i];
                    errorConnectLogList.RemoveAt(i);
                    break;
                }
            }
            
            //送信データがあったら送信開始する
            if ( data != null ) {
                flagEnableErrorConnectLog = false;
                data.AddTryCount();

                //----ログ送信
                string url = DOMAIN + Infos[data.dest].url;
                HTTPManager.Connect(url, data.query, delegate(UnityWebRequest www, string t) {
                    // On success the entry is already out of the list, so saving rewrites the file
                    // without it.
                    SaveErrorConnectLog();
                    Invoke("ClearFlagEnableErrorConnectLog", 2.0f);
                }, delegate (long r) {
                    // A failed retry goes back to the end of the error list with its higher try
                    // count, and the file is rewritten.
                    AddErrorConnectLog(data);
                    Invoke("ClearFlagEnableErrorConnectLog", 2.0f);
                }, HTTPManager.RequestType.Normal);
            }
        }
    }

    private const float SPAN_COMMENT_ERROR = 2.0f;

    /// <summary>
    /// flagEnableConnectLog is false while a main-queue send runs; flagEnableErrorConnectLog is
    /// false from an error-log send until 2 s after its result.
    /// </summary>
    private bool flagEnableConnectLog = true;
    private bool flagEnableErrorConnectLog = true;

    /// <summary>
    /// connectLogList lives only in memory; errorConnectLogList is mirrored to the save file by
    /// SaveErrorConnectLog.
    /// </summary>
    private List<ConnectLogData> connectLogList = new List<ConnectLogData>();
    private List<ConnectLogData> errorConnectLogList = new List<ConnectLogData>();

    /// <summary>
    /// One queued log request: destination, full query with the shared fields already added, and a
    /// try counter that SaveData does not write, so entries loaded from the file start again at 0
    /// tries.
    /// </summary>
    private class ConnectLogData {

        public ConnectLogData() { }
        public ConnectLogData( ConnectDest dest, Dictionary<string,string> query) {
            this.dest = dest;
            this.query = query;
        }

        public ConnectDest dest { get; private set; }
        public Dictionary<string, string> query { get; private set; }
        public int tryCount { get; private set; }
        public void AddTryCount() {
            this.tryCount++;
        }

        /// <summary>
        /// Writes a length-prefixed entry: the byte count of the body, then dest as an int, the
        /// pair count and each key and value string. The body is built in a separate list first so
        /// its length is known before it is appended.
        /// </summary>
        public void SaveData(List<byte> datas) {
            List<byte> thisData = new List<byte>();
            Utility.WriteByteFromInt(thisData, (int)dest);
            Utility.WriteByteFromInt(thisData, query.Count);
            foreach(string key in query.Keys) {
                Utility.WriteByteFromString(thisData, key);
                Utility.WriteByteFromString(thisData, query[key]);
            }
            Utility.WriteByteFromInt(datas, thisData.Count);
            datas.AddRange(thisData);
        }

        /// <summary>
        /// Reads the length, then the fields, then skips single bytes until the whole body after
        /// the prefix is consumed, so an entry carrying extra trailing bytes still leaves offset at
        /// the start of the next entry.
        /// </summary>
        public void LoadData( List<byte> datas,ref int offset) {
            int thisLength = Utility.ReadByteToInt(datas, ref offset);
            int offsetTmp = offset;
            dest = (ConnectDest)Utility.ReadByteToInt(datas, ref offset);
            query = new Dictionary<string, string>();
            int queryCount = Utility.ReadByteToInt(datas, ref offset);
            for(int i = 0; i < queryCount; i ++ ) {
                string key = Utility.ReadByteToString(datas, ref offset);
                string val = Utility.ReadByteToString(datas, ref offset);
                query.Add(key,val);
            }

            while( (offset - offsetTmp) < thisLength) {
                Utility.ReadByteToByte(datas, ref offset);
            }

        }
    }

    private void ConnectLog(ConnectDest dest, Dictionary<string, string> query) {

        connectLogList.Add( new ConnectLogData(dest,query) );
    }
    /// <summary>
    /// Every addition rewrites the whole error-log file, so the list survives a restart through
    /// LoadErrorConnectLog.
    /// </summary>
    private void AddErrorConnectLog( ConnectLogData errorLogData) {
        errorConnectLogList.Add(errorLogData);

        SaveErrorConnectLog();
    }
    /// <summary>
    /// File layout: an int format version (1), the entry count, then each entry from SaveData; the
    /// old file is deleted before the new bytes are written.
    /// </summary>
    private void SaveErrorConnectLog() {
        List<byte> bytes = new List<byte>();
        Utility.WriteByteFromInt(bytes, 1);
        Utility.WriteByteFromInt(bytes, errorConnectLogList.Count);
        foreach( ConnectLogData data in errorConnectLogList) {
            data.SaveData(bytes);
        }

        DeleteErrorConnectLog();
        string path = Utility.getSavePath( "/jrvsule.bin" );
        if( File.Exists(path) ) {
            File.Delete(path);
        }
        File.WriteAllBytes(path, bytes.ToArray());
    }

    /// <summary>
    /// Reads the saved error logs back and appends them to errorConnectLogList. A missing file does
    /// nothing, and any version other than 1 deletes the file. The list is not cleared first, so
    /// each call appends the file's entries again.
    /// </summary>
    public void LoadErrorConnectLog() {
        string path = Utility.getSavePath( "/jrvsule.bin" );
        if( !File.Exists(path) ) {
            return;
        }

        int offset = 0;
		List<byte> bytes = new List<byte>(File.ReadAllBytes(path));
        int version = Utility.ReadByteToInt(bytes, ref offset);
        if( version != 1) {
            DeleteErrorConnectLog();
            return;
        }

        int errorLogCount = Utility.ReadByteToInt(bytes, ref offset);
        for(int i = 0; i < errorLogCount; i ++ ) {

            ConnectLogData data = new ConnectLogData();
            data.LoadData(bytes, ref offset);
            
            errorConnectLogList.Add(data);
        }
    }
    /// <summary>
    /// Removes the saved error-log file if present; the in-memory list is left unchanged.
    /// </summary>
    public void DeleteErrorConnectLog() {
        string path = Utility.getSavePath( "/jrvsule.bin" );
        if (File.Exists(path)) {
            File.Delete(path);
        }
    }

    #endregion

}
