/*
 * Holds run-time state that lives in memory for one app session, reached through a single lazily
 * created instance. Screens write flags, ids and counts into its public fields, and later screens
 * read them back. The server clock is tracked by storing a server time string together with the
 * client millisecond count taken at the same moment, so later reads add the client time that has
 * passed since. Room setup keeps per-character counts in charaList, which the add and sub methods,
 * InitRoomChara, CalcLeastPlayer and usedCharaList all read or change. A small keyed log store
 * collects debug lines.
 */
using System.Collections.Generic;
using System.Text;
using System;

// - 実行時に一時的に必要なデータを保存・保持しておく
// - 画面遷移したら消えていいような保存データは、ここに入れる

public class TemporaryData
{
	/// <summary>
	/// The one shared object, created on the first read of Instance rather than when the class
	/// loads.
	/// </summary>
	private static TemporaryData instance = null;

	/// <summary>
	/// Private, so the only way to get an object is through Instance.
	/// </summary>
	private TemporaryData()
	{
	}

	public static TemporaryData Instance
	{
		get
		{
			// Created on the first read; every later read returns the same object.
			if (instance == null)
			{
				instance = new TemporaryData();
			}
			return instance;
		}
	}

	// サーバー時刻を設定した時のクライアント時刻(ミリ秒)
	public long addTimeBase;
	


	//------ 指定のシーンからのみ、実行モードを切り替えられる
	//
	// ユーザー情報の新規登録を実行するか
	//   TITLE で処理を行う
	public bool flagConfPush;


	//------ タイトル表示管理
	//
	// タイトル画像を表示する
	//  ユーザーデータを取得した場合には表示しない
	public bool flagBootAnimation = true;
	
	// バナー広告を表示する
	public bool flagShowBannerAd = true;

	//------ 動画広告
	//
	// 動画広告を表示するか
	//  アプリトップでのみ使用する(値をクリアするタイミングが決まっている)
	//  広告を視聴可能な状態かどうかはここでは判断できない
	public bool flagShowMovieAd;
	public bool enableShowMovieAd;

	// 観戦者として入室するか
	public bool flagEnterAsWatcher;

	// 前回動画広告を表示した時刻
	public string timePrevShowMovieTime = string.Empty;

	// サーバー接続記録
	public bool flagConnectRecord;





	//------ サーバーアクセス
	//

	// サーバー時刻
	public string serverTimeBase { get; private set; }

	// サーバーの時刻・現在時刻
	public DateTime serverDateTime
	{
		get
		{
			// Before SetServerTime has run, serverTimeBase is null, so the local time from
			// Utility.getNow is returned instead.
			if (string.IsNullOrEmpty(serverTimeBase))
			{
				return Utility.getNow();
			}

			// DateTime.Parse reads the string with the current culture and throws FormatException
			// if it cannot be parsed.
			DateTime timeBaseDateTime = DateTime.Parse(serverTimeBase);
			// If SetServerTime ran when getMillSeconds returned 10000 and it now returns 12500,
			// 2.5 seconds are added to the parsed server time.
			TimeSpan timespan = TimeSpan.FromMilliseconds(Utility.getMillSeconds() - addTimeBase);
			return timeBaseDateTime + timespan;
		}
	}

    public string serverDateTimeString
    {
        get
        {
            // In a custom .NET format, "/" is replaced by the culture's date separator, and HH
            // gives a 24-hour clock.
            return serverDateTime.ToString("yyyy/MM/dd HH:mm:ss");
        }
    }

	/// <summary>
	/// Both fields are set together because addTimeBase is the client reference point that
	/// serverDateTime measures elapsed time from.
	/// </summary>
	public void SetServerTime(string serverTime)
	{
		serverTimeBase = serverTime;
		addTimeBase = Utility.getMillSeconds();
	}



	//------ アプリ状態取得
	//

	// アプリ終了
	//  起動時のデータチェック時にアプリを終了する
	public bool flagAppQuitAtError = true;



	//------ データアップデート状態バージョン表示用
	//
	public bool flagUpdateResourceData;
	public bool flagUpdateMasterData;

	public int res_newVersionValue;


    //------ TITLE 情報更新状態
    // 
    public bool flagPurchaseTimeOut;            // タイムアウト判定
    public bool flagPurchaseResultError;        // 結果判定


	//------ 強制ルーム解散
	//
	public int roomForceCloseUserId = 0;
	public string roomForceCloseUserName = string.Empty;
	public int roomForceCloseRoomIdJoin = 0;
	public int roomForceCloseRoomIdEnter = 0;
	public string roomForceCloseTime = string.Empty;

	public string GetRoomForceCloseData()
	{
		// Joins five fields with commas in a fixed order: user id, user name, join room id, enter
		// room id and time.
		string buf =
			roomForceCloseUserId.ToString() + "," +
			roomForceCloseUserName + "," +
			roomForceCloseRoomIdJoin.ToString() + "," +
			roomForceCloseRoomIdEnter.ToString() + "," +
            roomForceCloseTime;

        // Returns the text encrypted by Cipher.encrypt_rijndael with a fixed key, not the plain
        // comma-separated string.
        return Cipher.encrypt_rijndael(buf, "ROOM_CLOSE_KEY_PLACEHOLDER");
	}





	//------ タイトルのデータチェック
	//

	// データを削除するか
	public bool flagLocalRetry;


	//------ デバック用処理
	//

	// 開発者用に押すカウント
	public int devCount;


	//-------- 中断セーブアプリ情報
	//
	// 元のアプリの状態
	public GameConst.GAMEMODE currentGameMode = GameConst.GAMEMODE.WORLD;
	public void SetGameMode(GameConst.GAMEMODE setGameMode)
	{
		currentGameMode = setGameMode;
	}
	/// <summary>
	/// Checks the same three modes as IsUsePhotonGame. IsFriendGame checks the same modes without
	/// WORLD.
	/// </summary>
	public bool IsNetworkGame()
	{
		return
			currentGameMode == GameConst.GAMEMODE.WORLD ||
			currentGameMode == GameConst.GAMEMODE.FRIEND_LIST ||
			currentGameMode == GameConst.GAMEMODE.FRIEND_KEYWORD;
	}
    public bool IsWorldGame()
    {
        return currentGameMode == GameConst.GAMEMODE.WORLD;
    }
    public bool IsFriendGame()
	{
		return
			currentGameMode == GameConst.GAMEMODE.FRIEND_LIST ||
			currentGameMode == GameConst.GAMEMODE.FRIEND_KEYWORD;
	}
	public bool IsListGame()
	{
		return currentGameMode == GameConst.GAMEMODE.FRIEND_LIST;
	}
	public bool IsKeywordGame()
	{
		return currentGameMode == GameConst.GAMEMODE.FRIEND_KEYWORD;
	}
	public bool IsLocalGame()
	{
		return currentGameMode == GameConst.GAMEMODE.LOCAL;
	}
    public bool IsLogGame()
    {
        return currentGameMode == GameConst.GAMEMODE.LOG;
    }

	public bool IsUsePhotonGame()
	{
		return
			currentGameMode == GameConst.GAMEMODE.WORLD ||
			currentGameMode == GameConst.GAMEMODE.FRIEND_LIST ||
			currentGameMode == GameConst.GAMEMODE.FRIEND_KEYWORD;
	}
	/// <summary>
	/// Returns the enum's underlying integer, so lobby type numbers follow the values declared in
	/// GAMEMODE.
	/// </summary>
	public int getLobbyType()
	{
		return (int)currentGameMode;
	}

    public bool flagBreakSaveFile_RecentBattle;
    public bool flagBreakSaveFile_UserRule;
    public bool flagBreakSaveFile_BreakData;
    public bool flagStartFromLocalBreakData;
    public bool flagPlaySeAtRoomScene = true;

    // フレンドロビーへの遷移元シーン
    public SceneController.SCENE fromSceneForLobbyFriend = SceneController.SCENE.TITLE;

    // マスターデータのバージョンを指定してサーバーから取得するフラグ
    public bool flagLobbyRoomListAutoUpdate;
    public short mst_versionDefine;
    public short mst_versionCharacter;
    public short mst_versionPlayer;
    public short mst_versionExplain;
    public short mst_versionStamp;
    public short mst_versionNgword;
    public short mst_versionThemeword;
    public short mst_versionShop;
    public short mst_versionEvent;


	//------ ルーム作成

	// ルーム解散の原因
	public GameConst.ROOMEXITMODE roomExitMode;

	public int roomLeastPlayer;
	public int roomActualLeastPlayer;
	public int roomCharaSetId;
	public bool isEditRuleMode;

	public RoomData createRoom;
	public string createRoomName;
	public int enterRoomId;
	public int joinRoomId;
	public int joinLobbyId;
	public int RoomForwardDialogExitRoomId;

	/// <summary>
	/// Only ids already in charaList change, and unknown ids are ignored. The step size is the
	/// master-data addNumJoin of that character.
	/// </summary>
	public void AddRoomCharaSet( int charaId )
	{
		if( charaList.ContainsKey( charaId ) )
		{
			MasterCharacter.MasterCharacterData chara = MasterCharacter.Instance.GetData( charaId );
			charaList[charaId].Add( chara.addNumJoin );
		}
	}
	public void SubRoomCharaSet( int charaId )
	{
		if( charaList.ContainsKey( charaId ) )
		{
			MasterCharacter.MasterCharacterData chara = MasterCharacter.Instance.GetData( charaId );
			charaList[charaId].Sub( chara.addNumJoin );
		}
	}
	/// <summary>
	/// The count is copied before the loop, so the bound stays fixed even if Sub changes usePlayer.
	/// Sub(1) is called once for each slot in the copied count.
	/// </summary>
	public void InitRoomChara()
	{
		foreach( CharaData chara in charaList.Values )
		{
			int usePlayer = chara.usePlayer;
			for( int i = 0; i < usePlayer; ++i )
			{
				chara.Sub(1);
			}
		}
		roomActualLeastPlayer = 0;
	}
	/// <summary>
	/// Sums usePlayer over the characters whose master data has useLeast set. roomLeastPlayer is
	/// that sum, but never below 4. For example, counts of 2 and 1 sum to 3, so roomLeastPlayer
	/// becomes 4, while a sum of 6 gives 6.
	/// </summary>
	public void CalcLeastPlayer()
	{
		roomActualLeastPlayer = 0;
		foreach( int charaId in charaList.Keys )
		{
			MasterCharacter.MasterCharacterData chara = MasterCharacter.Instance.GetData( charaId );
			if( chara.useLeast == true )
			{
				roomActualLeastPlayer += charaList[charaId].usePlayer;
			}
		}
		roomLeastPlayer = Math.Max( 4, roomActualLeastPlayer ); 
	}


	// います、キャラ
	public Dictionary<int,CharaData> charaList = new Dictionary<int, CharaData>();


	//------ ルーム検索
	public Dictionary<int,RoomData> roomList = new Dictionary<int, RoomData>();  // RoomData

	/// <summary>
	/// Expands the counts into a flat list with one entry per used slot, so a character with
	/// usePlayer 3 appears three times. The local list hides the field, so this.charaList is needed
	/// to name the dictionary.
	/// </summary>
	public List<int> usedCharaList()
	{
		List<int> charaList = new List<int>();
		foreach(CharaData charData in this.charaList.Values )
		{
			for( int i = 0; i < charData.usePlayer; ++i )
			{
				charaList.Add( charData.charaId );
			}
		}

		return charaList;
	}


    //------ Room Guest
    //

    // ローカルにルーム情報を保存するタイミング
    public bool shouldSaveRoomLocal { get; private set; }


    //------ Join Count debug
    public enum DevLogType
    {
        JOINCOUNT,
    }
    Dictionary<DevLogType, List<string>> devLogs = new Dictionary<DevLogType, List<string>>();

    /// <summary>
    /// Creates the list for a log type on first use, then appends the line.
    /// </summary>
    public void AddDevLogs( DevLogType logType,string log )
    {
        if(!devLogs.ContainsKey( logType ) )
        {
            devLogs.Add( logType, new List<string>() );
        }

        devLogs[logType].Add( log );

    }

    /// <summary>
    /// Returns "NO DATA" only when no log of this type was ever added. After ClearDevLogs it
    /// returns an empty string instead. Each entry is followed by "|" and a line break.
    /// </summary>
    public string GetDevLogs(DevLogType logType)
    {
        if (!devLogs.ContainsKey(logType))
        {
            return "NO DATA";
        }

        StringBuilder sb = new StringBuilder();
        for(int i=0;i< devLogs[logType].Count; ++i)
        {
            sb.Append(devLogs[logType][i]);
            sb.AppendLine("|");
        }

        return sb.ToString();
    }

    /// <summary>
    /// Empties the list but keeps the key, so GetDevLogs no longer reports "NO DATA" for this type.
    /// </summary>
    public void ClearDevLogs( DevLogType logType )
    {
        if (!devLogs.ContainsKey(logType))
        {
            return;
        }
        devLogs[logType].Clear();
    }


	// リソースデータURL
	public string res_baseUrl = string.Empty;
	public List<string> res_urlList = new List<string>();
}
