/// <summary>
/// Defines compile-time constants for the names of local data files, grouped under headers for
/// master data, friend data and user data. Most names are followed by an integer constant that
/// shares their suffix. Twenty of the twenty-one names start with "/" and end in ".bin".
/// FN_MASTER_RULESET is the bare string "RuleSet", and it and FN_FRIEND_CHECKLIST have no integer
/// beside them. Because these are const, their values are copied into any code that uses them when
/// that code compiles.
/// </summary>
public class LocalFileConst
{
	//-----------------------
	// マスターデータ
	//-----------------------
	//defin
	public const string	FN_MASTER_DEFINE     = "/md.bin";
	/// <summary>
	/// Each integer is a separate value next to the name it is grouped with; nothing in the class
	/// links an FV_ constant to its FN_ partner, so changing one leaves the other as it is.
	/// </summary>
	public const int		FV_MASTER_DEFINE     = 2;
	//shop
	public const string	FN_MASTER_SHOP       = "/msp.bin";
	public const int		FV_MASTER_SHOP       = 5;
	//キャラクター
	public const string	FN_MASTER_CHARACTER  = "/mc.bin";
	public const int		FV_MASTER_CHARACTER  = 3;
	//プレイヤー
	public const string	FN_MASTER_PLAYER     = "/mp.bin";
	public const int		FV_MASTER_PLAYER     = 1;
	//スタンププリセット
	public const string	FN_MASTER_STAMP      = "/ms.bin";
	public const int		FV_MASTER_STAMP      = 1;
	//吹き出し
	public const string	FN_MASTER_FUKIDASHI  = "/mfd.bin";
	public const int		FV_MASTER_FUKIDASHI  = 1;
	//解説
	public const string	FN_MASTER_EXPLAIN    = "/mex.bin";
	public const int		FV_MASTER_EXPLAIN    = 1;
	//テーマワード
	public const string	FN_MASTER_THEMEWORD  = "/mtw.bin";
	public const int		FV_MASTER_THEMEWORD  = 1;
	//NGワード
	public const string	FN_MASTER_NGWORD     = "/mng.bin";
	public const int		FV_MASTER_NGWORD     = 1;
	//イベント
	public const string	FN_MASTER_EVENT      = "/mev.bin";
	public const int		FV_MASTER_EVENT      = 1;
	//ルール定義
	public const string	FN_MASTER_RULESET    = "RuleSet";
	
	//-----------------------
	//フレンド情報
	//-----------------------
	//対戦記録
	public const string	FN_FRIEND_RECENTBATTLE = "/frb.bin";
	public const int		FV_FRIEND_RECENTBATTLE = 1;
	//フレンドチェックリスト
	public const string	FN_FRIEND_CHECKLIST = "/fecl.bin";
	
	//-----------------------
	//ユーザー情報
	//-----------------------
	//ローカル情報
	public const string	FN_USER_LOCAL = "/jrvsloc.bin";
	public const int		FV_USER_LOCAL = 1;
	//戦績記録
	public const string	FN_RECORD_FRIEND = "/jrvsrf.bin";
	public const int		FV_RECORD_FRIEND = 1;
	//ルール
	public const string	FN_RULE_USER = "/jrvsrule.bin";
	public const int		FV_RULE_USER = 8;
	//ユーザー状態
	public const string	FN_USER_STATUS = "/jrvs.bin";
	public const int		FV_USER_STATUS = 1;
	//スタンプ履歴
	public const string	FN_STAMP_HISTORY = "/jrvsstahis.bin";
	public const int		FV_STAMP_HISTORY = 2;
	//セーブ用処理中断
	public const string	FN_USER_BREAK = "/jrvsubreak.bin";
	public const int		FV_USER_BREAK = 5;
	//ブートエラー情報
	public const string	FN_USER_BOOTERROR = "/jrvsuber.bin";
	public const int		FV_USER_BOOTERROR = 1;
	//ログアウト失敗処理中断
	public const string	FN_USER_LOGERROR = "/jrvsule.bin";
	public const int		FV_USER_LOGERROR = 1;
}
