/*
 * Holds the player's match statistics, per-mode scores and cached friend records in a lazily
 * created singleton, and turns them into display figures. Own records are RecordData kept in a
 * two-level map keyed by game type and then group id. The total methods fold those maps with
 * RecordData.Sum, and GetRecordValue turns a folded record into one number such as a win rate or
 * minutes. GetEncodeData writes scores and records for three game types as JSON, and
 * ParseDecodeData reads that shape back into one TmpRecordData per game type. FriendRecord stores
 * those per friend, with a derived group 101 summing groups 3 to 100.
 */
using Zensatra;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 戦績クラス
/// </summary>
public class Record {

    /// <summary>
    /// The three maps are set here and not in a constructor, so a Record built with new rather than
    /// reached through Instance has null maps and its methods throw.
    /// </summary>
    private static Record _instance = null;
    public static Record Instance {
        get {
            if (_instance == null) {
                _instance = new Record();
                _instance.recordList = new Dictionary<int, Dictionary<int, RecordData>>();
                _instance.scoreList = new Dictionary<int, ScoreData>();
                _instance.friendRecordList = new Dictionary<int, FriendRecord>();
            }
            return _instance;
        }
    }

    /// <summary>戦績リスト</summary>
    private Dictionary<int, Dictionary<int, RecordData>> recordList;

    /// <summary>スコアリスト</summary>
    private Dictionary<int, ScoreData> scoreList;

    /// <summary>フレンド戦績リスト</summary>
    private Dictionary<int, FriendRecord> friendRecordList;

    /// <summary>
    /// Short keys of the JSON object built by GetEncodeData and read by ParseDecodeData. The three
    /// score keys pair with game types 1, 12 and 11 in that order, and the record key holds an
    /// array of per-record JSON strings.
    /// </summary>
    private const string HASHKEY_SCORE_WORLD = "s_w";
    private const string HASHKEY_SCORE_KEYWORD = "s_k";
    private const string HASHKEY_SCORE_LIST = "s_l";
    private const string HASHKEY_RECORD_ARRAY = "r_a";

    /// <summary>
    /// Size toward which UpsertFriendRecord trims the friend cache before adding an entry.
    /// </summary>
    private const int LIMIT_FRIENDRECORD = 300;

    // 順番ここで管理
    public static readonly RECORDINFO[] RECORDS = {
        new RECORDINFO(GameConst.GAMEMODE.ALL, GameConst.GAMEMODE.ALL, VALUE.NUM_PLAY, "総プレイ回数", "回"),
        new RECORDINFO(GameConst.GAMEMODE.ALL, GameConst.GAMEMODE.ALL, VALUE.MAX_PLAYER, "最大プレイ人数", "人"),
        new RECORDINFO(GameConst.GAMEMODE.ALL, GameConst.GAMEMODE.ALL, VALUE.AVG_PLAYTIME, "平均対戦時間", "分"),
        new RECORDINFO(GameConst.GAMEMODE.ALL, GameConst.GAMEMODE.ALL, VALUE.MAX_PLAYTIME, "最長対戦時間", "分"),
        new RECORDINFO(GameConst.GAMEMODE.ALL, GameConst.GAMEMODE.WORLD, VALUE.NUM_PLAY, "全国対戦プレイ回数", "回"),
        new RECORDINFO(GameConst.GAMEMODE.ALL, GameConst.GAMEMODE.FRIEND_KEYWORD, VALUE.NUM_PLAY, "合言葉対戦プレイ回数", "回"),
        new RECORDINFO(GameConst.GAMEMODE.ALL, GameConst.GAMEMODE.FRIEND_LIST, VALUE.NUM_PLAY, "友達対戦プレイ回数", "回"),
        new RECORDINFO(GameConst.GAMEMODE.ALL, GameConst.GAMEMODE.LOCAL, VALUE.NUM_PLAY, "対面対戦プレイ回数", "回"),
        new RECORDINFO(GameConst.GAMEMODE.ALL, GameConst.GAMEMODE.ALL, VALUE.NUM_DEAD, "死亡した回数", "回"),
        new RECORDINFO(GameConst.GAMEMODE.ALL, GameConst.GAMEMODE.ALL, VALUE.NUM_DEAD_VOTE, "処刑された回数", "回"),
        new RECORDINFO(GameConst.GAMEMODE.ALL, GameConst.GAMEMODE.ALL, VALUE.NUM_DEAD_RAID, "襲撃された回数", "回"),
        new RECORDINFO(GameConst.GAMEMODE.ALL, GameConst.GAMEMODE.ALL, VALUE.NUM_ALIVE, "生存した回数", "回"),
        new RECORDINFO(GameConst.GAMEMODE.WORLD, GameConst.GAMEMODE.WORLD, VALUE.NUM_PLAY, "対戦回数", "回"),
        new RECORDINFO(GameConst.GAMEMODE.WORLD, GameConst.GAMEMODE.WORLD, VALUE.NUM_WIN, "勝利回数", "回"),
        new RECORDINFO(GameConst.GAMEMODE.WORLD, GameConst.GAMEMODE.WORLD, VALUE.NUM_LOSE, "敗北回数", "回"),
        new RECORDINFO(GameConst.GAMEMODE.WORLD, GameConst.GAMEMODE.WORLD, VALUE.RATE_WIN, "勝率", "％"),
        new RECORDINFO(GameConst.GAMEMODE.WORLD, GameConst.GAMEMODE.WORLD, VALUE.NUM_GOOD, "イイネをした回数", "回"),
        new RECORDINFO(GameConst.GAMEMODE.WORLD, GameConst.GAMEMODE.WORLD, VALUE.NUM_GOOD_RECEIVE, "イイネをされた回数", "回"),
        new RECORDINFO(GameConst.GAMEMODE.FRIEND_KEYWORD, GameConst.GAMEMODE.FRIEND_KEYWORD, VALUE.NUM_PLAY, "対戦回数", "回"),
        new RECORDINFO(GameConst.GAMEMODE.FRIEND_KEYWORD, GameConst.GAMEMODE.FRIEND_KEYWORD, VALUE.NUM_WIN, "勝利回数", "回"),
        new RECORDINFO(GameConst.GAMEMODE.FRIEND_KEYWORD, GameConst.GAMEMODE.FRIEND_KEYWORD, VALUE.NUM_LOSE, "敗北回数", "回"),
        new RECORDINFO(GameConst.GAMEMODE.FRIEND_KEYWORD, GameConst.GAMEMODE.FRIEND_KEYWORD, VALUE.RATE_WIN, "勝率", "％"),
        new RECORDINFO(GameConst.GAMEMODE.FRIEND_LIST, GameConst.GAMEMODE.FRIEND_LIST, VALUE.NUM_PLAY, "対戦回数", "回"),
        new RECORDINFO(GameConst.GAMEMODE.FRIEND_LIST, GameConst.GAMEMODE.FRIEND_LIST, VALUE.NUM_WIN, "勝利回数", "回"),
        new RECORDINFO(GameConst.GAMEMODE.FRIEND_LIST, GameConst.GAMEMODE.FRIEND_LIST, VALUE.NUM_LOSE, "敗北回数", "回"),
        new RECORDINFO(GameConst.GAMEMODE.FRIEND_LIST, GameConst.GAMEMODE.FRIEND_LIST, VALUE.RATE_WIN, "勝率", "％"),
    };

    /// <summary>
    /// Selects the figure GetRecordValue returns. NUM_GOOD and NUM_GOOD_RECEIVE have no case there,
    /// so they fall to the default and read as 0. TmpRecordData totals answer only NUM_PLAY,
    /// NUM_WIN and NUM_LOSE.
    /// </summary>
    public enum VALUE
    {
        NUM_PLAY = 0,
        NUM_WIN = 1,
        NUM_LOSE = 2,
        RATE_WIN = 3,
        MAX_PLAYER = 4,
        AVG_PLAYTIME = 5,
        MAX_PLAYTIME = 6,
        NUM_DEAD = 7,
        NUM_DEAD_VOTE = 8,
        NUM_DEAD_RAID = 9,
        NUM_ALIVE = 10,
        NUM_GOOD = 11,
        NUM_GOOD_RECEIVE = 12,
    }

    /// <summary>
    /// 戦績追加
    /// </summary>
    /// <param name="gameType">ゲームモード</param>
    /// <param name="groupId">グループ</param>
    /// <param name="numPlay">総プレイ回数</param>
    /// <param name="numWin">勝利回数</param>
    /// <param name="numLose">敗北回数</param>
    public void AddRecord (int gameType, int groupId, int numPlay, int numWin, int numLose, int num_dead, int num_dead_vote, int num_dead_wolf, int num_alive, int max_joinnum, int max_playtime, int avg_playtime) {
        // The inner map for a game type is created on first use.
        if (!recordList.ContainsKey (gameType)) {
            recordList.Add (gameType, new Dictionary<int, RecordData> ());
        }
        // Removing an existing entry for the same group first lets the new RecordData replace it,
        // instead of Add throwing on a duplicate key.
        if (recordList[gameType].ContainsKey (groupId)) {
            recordList[gameType].Remove (groupId);
        }
        recordList[gameType].Add (groupId, new RecordData (gameType, groupId, numPlay, numWin, numLose, num_dead, num_dead_vote, num_dead_wolf, num_alive, max_joinnum, max_playtime, avg_playtime));
    }

    /// <summary>
    /// 戦績の取得（生データ）
    /// </summary>
    /// <param name="gameType"></param>
    /// <param name="groupId"></param>
    /// <returns></returns>
    public RecordData GetRecord (GameConst.GAMEMODE gameType, int groupId) {
        return GetRecord ((int)gameType, groupId);
    }

    public RecordData GetRecord (int gameType, int groupId) {
        // Game type 99 is answered with the grand total over every game type and group, not with a
        // stored record.
        if (gameType == 99) {
            return GetRecordAllTotal ();
        }
        if (recordList.ContainsKey (gameType) && recordList[gameType].ContainsKey (groupId)) {
            return recordList[gameType][groupId];
        }
        // A missing pair yields a fresh zeroed record carrying the requested keys. It is not
        // stored, so changes made to it are lost.
        return new RecordData (gameType, groupId);
    }

    /// <summary>
    /// 指定したゲームモードの戦績トータルの取得（グループトータル）
    /// </summary>
    /// <param name="gameType"></param>
    /// <returns></returns>
    public RecordData GetRecordGTTotal (GameConst.GAMEMODE gameType) {
        return GetRecordGTTotal (recordList, gameType);
    }

    public RecordData GetRecordGTTotal (Dictionary<int, Dictionary<int, RecordData>> targetRecordList, GameConst.GAMEMODE gameType) {
        return GetRecordGTTotal (targetRecordList, (int)gameType);
    }

    public RecordData GetRecordGTTotal (Dictionary<int, Dictionary<int, RecordData>> targetRecordList, int gameType) {
        // The result starts at group id 0 with every count zero, so an unknown game type returns
        // zeros.
        RecordData result = new RecordData (gameType, 0);

        // Game type 99 is redirected to the grand total of the same map, not only of the
        // singleton's own list.
        if (gameType == 99) {
            return GetRecordAllTotal (targetRecordList);
        }
        if (targetRecordList.ContainsKey (gameType)) {
            foreach (RecordData data in targetRecordList[gameType].Values) {
                result.Sum (data);
            }
        }
        return result;
    }

    /// <summary>
    /// 指定したグループの戦績トータルの取得（ゲームタイプトータル）
    /// </summary>
    /// <param name="groupId"></param>
    /// <returns></returns>
    public RecordData GetRecordGIDTotal (int groupId) {
        // Walks every game type and adds this group's entry where one exists. The result is
        // labelled game type 0, and an unused group gives all zeros.
        RecordData result = new RecordData (0, groupId);

        foreach (int gameType in recordList.Keys) {
            if (recordList[gameType].ContainsKey (groupId)) {
                result.Sum (recordList[gameType][groupId]);
            }
        }
        return result;
    }

    /// <summary>
    /// 戦績全トータルの取得（グループ、ゲームタイプ全トータル）
    /// </summary>
    /// <returns></returns>
    public RecordData GetRecordAllTotal () {
        return GetRecordAllTotal (recordList);
    }

    public RecordData GetRecordAllTotal (Dictionary<int, Dictionary<int, RecordData>> targetList) {
        // Folds every record of every game type into one record labelled 0/0, so an empty map
        // gives all zeros. Taking the map as a parameter lets callers total a map other than the
        // singleton's own.
        RecordData result = new RecordData (0, 0);

        foreach (int gameType in targetList.Keys) {
            foreach (RecordData data in targetList[gameType].Values) {
                result.Sum (data);
            }
        }
        return result;
    }

    /// <summary>
    /// 指定したゲームタイプのグループごとの指定した戦績情報を取得
    /// </summary>
    /// <param name="gameType"></param>
    /// <param name="targetValue"></param>
    /// <returns></returns>
    public int GetRecordValue (GameConst.GAMEMODE gameType, int groupId, VALUE targetValue) {
        // Goes through GetRecord, so game type 99 reads the grand total and a missing entry reads
        // as zeros.
        return GetRecordValue (GetRecord (gameType, groupId), targetValue);
    }

    /// <summary>
    /// 戦績情報から指定した数値を取得
    /// </summary>
    /// <param name="recordData"></param>
    /// <param name="targetValue"></param>
    /// <returns></returns>
    public int GetRecordValue (RecordData recordData, VALUE targetValue) {
        switch (targetValue) {
            case VALUE.NUM_PLAY:
                return recordData.numPlay;
            case VALUE.NUM_WIN:
                return recordData.numWin;
            case VALUE.NUM_LOSE:
                return recordData.numLose;
            // Win rate is a whole percent, truncated: 7 wins in 9 plays gives 700 / 9 = 77. Zero
            // plays returns 0 instead of dividing by zero.
            case VALUE.RATE_WIN:
                if (recordData.numPlay == 0) {
                    return 0;
                }
                return recordData.numWin * 100 / recordData.numPlay;
            case VALUE.MAX_PLAYER:
                return recordData.maxJoinnum;
            // The average is rebuilt from the summed totalPlaytime, because Sum never changes
            // avgPlaytime. Example: 4 plays averaging 300 s (total 1200) plus 1 play of 600 s
            // gives 1800 / 5 = 360 s, then 360 / 60 = 6 minutes.
            case VALUE.AVG_PLAYTIME:
                if (recordData.numPlay == 0) {
                    return 0;
                }
                return recordData.totalPlaytime / recordData.numPlay / 60;
            case VALUE.MAX_PLAYTIME:
                // Seconds become whole minutes, truncated: 150 s shows as 2.
                return recordData.maxPlaytime / 60;
            case VALUE.NUM_DEAD:
                return recordData.numDead;
            case VALUE.NUM_DEAD_VOTE:
                return recordData.numDeadVote;
            // The raid figure is stored in numDeadWolf.
            case VALUE.NUM_DEAD_RAID:
                return recordData.numDeadWolf;
            case VALUE.NUM_ALIVE:
                return recordData.numAlive;

            default:
                break;
        }
        return 0;
    }

    /// <summary>
    /// 指定したゲームタイプの戦績トータルから指定の戦績情報を取得（グループトータル）
    /// </summary>
    /// <param name="gameType"></param>
    /// <param name="targetValue"></param>
    /// <returns></returns>
    public int GetRecordValueGTTotal (GameConst.GAMEMODE gameType, VALUE targetValue) {
        return GetRecordValueGTTotal (recordList, gameType, targetValue);
    }

    public int GetRecordValueGTTotal (Dictionary<int, Dictionary<int, RecordData>> targetRecordList, GameConst.GAMEMODE gameType, VALUE targetValue) {
        // The groups of one game type are totalled first and the figure is taken afterwards. Rates
        // and averages therefore come from summed counts, not from averaging per-group rates.
        return GetRecordValue (GetRecordGTTotal (targetRecordList, gameType), targetValue);
    }

    /// <summary>
    /// 戦績の全トータルから指定の戦績情報を取得
    /// </summary>
    /// <param name="targetValue"></param>
    /// <returns></returns>
    public int GetRecordValueAllTotal (VALUE targetValue) {
        return GetRecordValue (GetRecordAllTotal (), targetValue);
    }

    /// <summary>
    /// データのクリア
    /// </summary>
    public void ClearData () {
        // Only the player's own records and scores are cleared; friendRecordList keeps its
        // entries.
        recordList.Clear ();
        scoreList.Clear ();
    }

    /*
     * -----------------------------------------------------------
     *                          Record
     * -----------------------------------------------------------
     */
    /// <summary>
    /// 戦績インナークラス
    /// </summary>
    public class RecordData {
        /// <summary>
        /// Leaves every field zero, including gameType and groupId; decode or Load fills the record
        /// afterwards.
        /// </summary>
        public RecordData () {

        }
        public RecordData (int gameType, int groupId) {
            this.gameType = gameType;
            this.groupId = groupId;
        }
        /// <summary>
        /// Sets only the win/lose counts, while deaths, maxima and times stay zero.
        /// UpdateGroupOther builds its group 101 sums with this form.
        /// </summary>
        public RecordData (int gameType, int groupId, int numPlay, int numWin, int numLose) {
            this.gameType = gameType;
            this.groupId = groupId;
            this.numPlay = numPlay;
            this.numWin = numWin;
            this.numLose = numLose;
        }
        public RecordData (int gameType, int groupId, int numPlay, int numWin, int numLose, int numDead, int numDeadVote, int numDeadWolf, int numAlive, int maxJoinnum, int maxPlaytime, int avgPlaytime) {
            this.gameType = gameType;
            this.groupId = groupId;
            this.numPlay = numPlay;
            this.numWin = numWin;
            this.numLose = numLose;

            this.numDead = numDead;
            this.numDeadVote = numDeadVote;
            this.numDeadWolf = numDeadWolf;
            this.numAlive = numAlive;
            this.maxJoinnum = maxJoinnum;
            this.maxPlaytime = maxPlaytime;
            this.avgPlaytime = avgPlaytime;
            // avgPlaytime times numPlay reconstructs the total seconds, so Sum can add totals and
            // GetRecordValue can divide them back into a weighted average.
            this.totalPlaytime = avgPlaytime * numPlay;
        }

        /// <summary>ゲームタイプ（GameConst.GAMEMODE）</summary>
        public int gameType { get; private set; }
        /// <summary>グループ（GameConst.GAMESCENE_GROUP）</summary>
        public int groupId { get; private set; }
        // カウント数
        /// <summary>総プレイ回数</summary>
        public int numPlay { get; private set; }
        /// <summary>勝利回数</summary>
        public int numWin { get; private set; }
        /// <summary>敗北回数</summary>
        public int numLose { get; private set; }
        /// <summary>死亡した回数</summary>
        public int numDead { get; private set; }
        /// <summary>死亡した回数（投票）</summary>
        public int numDeadVote { get; private set; }
        /// <summary>死亡した回数（人狼襲撃）</summary>
        public int numDeadWolf { get; private set; }
        /// <summary>死亡しなかった回数（生存）</summary>
        public int numAlive { get; private set; }
        /// <summary>人生で最も多かった人数</summary>
        public int maxJoinnum { get; private set; }
        /// <summary>最長ゲーム時間（秒）</summary>
        public int maxPlaytime { get; private set; }
        /// <summary>平均ゲーム時間（秒）</summary>
        public int avgPlaytime { get; private set; }
        /// <summary>全ゲーム時間（秒）</summary>
        public int totalPlaytime { get; private set; }

        /// <summary>
        /// Counts and totalPlaytime add, maxJoinnum and maxPlaytime keep the larger value, and
        /// avgPlaytime, gameType and groupId stay as they were. Int additions wrap silently on
        /// overflow outside a checked context.
        /// </summary>
        public void Sum (RecordData sumData) {
            numPlay += sumData.numPlay;
            numWin += sumData.numWin;
            numLose += sumData.numLose;
            numDead += sumData.numDead;
            numDeadVote += sumData.numDeadVote;
            numDeadWolf += sumData.numDeadWolf;
            numAlive += sumData.numAlive;
            maxJoinnum = Math.Max (maxJoinnum, sumData.maxJoinnum);
            maxPlaytime = Math.Max (maxPlaytime, sumData.maxPlaytime);
            totalPlaytime += sumData.totalPlaytime;
        }

        /// <summary>
        /// Counts one finished game. numPlay rises on every call, and numWin or numLose rises only
        /// for WIN or LOSE, so any other result adds a play without a win or a loss.
        /// </summary>
        public void UpdateLocal (GameConst.GAMERESULT gameResult) {
            numPlay++;
            if (gameResult == GameConst.GAMERESULT.WIN) {
                numWin++;
            }
            else if (gameResult == GameConst.GAMERESULT.LOSE) {
                numLose++;
            }
        }

        /// <summary>
        /// データをエンコードして返す
        /// </summary>
        /// <returns></returns>
        public string encode () {
            // Only game type, group and the three play counts are written, under short keys.
            // Deaths, maxima and times are not part of this JSON, so they read back as zero.
            Dictionary<string, string> encodeData = new Dictionary<string, string> () {
                { "gt", gameType.ToString () },
                { "gi", groupId.ToString () },
                { "np", numPlay.ToString () },
                { "nw", numWin.ToString () },
                { "nl", numLose.ToString () },
            };
            return MiniJSON.jsonEncode (encodeData);
        }

        /// <summary>
        /// 指定データをデコードして自身にセットする
        /// </summary>
        /// <param name="decodeData"></param>
        public void decode (string decodeData) {
            // The input must be a JSON object holding all five keys with integer text. A missing
            // key makes the Hashtable indexer return null and ToString throw, and non-numeric text
            // makes int.Parse throw.
            Hashtable data = MiniJSON.jsonDecode (decodeData) as Hashtable;

            gameType = int.Parse (data["gt"].ToString ());
            groupId = int.Parse (data["gi"].ToString ());
            numPlay = int.Parse (data["np"].ToString ());
            numWin = int.Parse (data["nw"].ToString ());
            numLose = int.Parse (data["nl"].ToString ());
        }

        public void Load (List<byte> datas, ref int offset) {
            // The length prefix counts bytes from just after itself, so sizeOffset marks where the
            // body starts.
            int size = Utility.ReadByteToInt (datas, ref offset);
            int sizeOffset = offset;
            gameType = Utility.ReadByteToByte (datas, ref offset);
            groupId = Utility.ReadByteToByte (datas, ref offset);
            numPlay = Utility.ReadByteToInt (datas, ref offset);
            numWin = Utility.ReadByteToInt (datas, ref offset);
            numLose = Utility.ReadByteToInt (datas, ref offset);
            // Any bytes left inside the declared size are skipped one at a time. A record longer
            // than the five known fields is passed over, and offset ends at the start of the next
            // record.
            while (offset - sizeOffset < size) {
                Utility.ReadByteToByte (datas, ref offset);
            }
        }

        public void Save (List<byte> datas) {
            // The body is built in its own list first, so its byte count can be written as the
            // prefix Load expects before the body is appended.
            List<byte> data = new List<byte> ();

            // gameType and groupId are stored as single bytes, so they round-trip only for values
            // from 0 to 255.
            Utility.WriteByteFromByte (data, (byte)gameType);
            Utility.WriteByteFromByte (data, (byte)groupId);
            Utility.WriteByteFromInt (data, numPlay);
            Utility.WriteByteFromInt (data, numWin);
            Utility.WriteByteFromInt (data, numLose);

            Utility.WriteByteFromInt (datas, data.Count);
            datas.AddRange (data);
        }
    }

    /*
     * -----------------------------------------------------------
     *                          Score
     * -----------------------------------------------------------
     */
    public class ScoreData {
        public ScoreData () {
            gameType = 0;
            score = 0;
        }
        public ScoreData (int gameType, int score) {
            this.gameType = gameType;
            this.score = score;
        }
        public int gameType { get; private set; }
        public int score { get; private set; }

        /// <summary>
        /// Overwrites both the game type and the score, which is what later AddScore calls are
        /// matched against.
        /// </summary>
        public void SetScore (int gameType, int score) {
            this.gameType = gameType;
            this.score = score;
        }

        public void AddScore (int gameType, int score) {
            // Adds only when the game type matches the stored one. A ScoreData still at its
            // default game type 0 ignores additions for any other type.
            if (this.gameType == gameType) {
                this.score += score;
            }
        }
    }
    /// <summary>
    /// スコア追加
    /// </summary>
    /// <param name="gameType"></param>
    /// <param name="score"></param>
    public void AddScore (int gameType, int score) {
        // This replaces the stored score for the game type with a new ScoreData holding exactly
        // the given value; it does not add to an existing score.
        if (scoreList.ContainsKey (gameType)) {
            scoreList.Remove (gameType);
        }
        // 新規で追加
        scoreList.Add (gameType, new ScoreData (gameType, score));
    }

    /// <summary>
    /// スコア取得
    /// </summary>
    /// <param name="gameType"></param>
    /// <returns></returns>
    public ScoreData GetScoreData (int gameType) {
        if (scoreList.ContainsKey (gameType)) {
            return scoreList[gameType];
        }
        // A missing type returns a fresh ScoreData(0, 0) that is not stored.
        return new ScoreData (0, 0);
    }

    /*
     * -----------------------------------------------------------
     *                        Score & Records
     * -----------------------------------------------------------
     */
    /// <summary>
    /// 戦績スコアパラメータセットデータ
    /// </summary>
    public class TmpRecordData {
        /// <summary>
        /// Records of one game type keyed by group id. ParseDecodeData and FriendRecord build one
        /// of these per game type.
        /// </summary>
        public Dictionary<int, RecordData> recordDatas;

        /// <summary>
        /// Score for the same game type. Its own gameType stays 0 until SetScore runs, and that
        /// affects AddScore.
        /// </summary>
        public ScoreData scoreData;

        public TmpRecordData () {
            recordDatas = new Dictionary<int, RecordData> ();
            scoreData = new ScoreData ();
        }

        public void AddRecord (RecordData setRecordData) {
            // Keyed by the record's own groupId, so a second record for the same group replaces
            // the first.
            if (recordDatas.ContainsKey (setRecordData.groupId)) {
                recordDatas.Remove (setRecordData.groupId);
            }
            recordDatas.Add (setRecordData.groupId, setRecordData);
        }

        public RecordData GetRecord (int groupId) {
            if (recordDatas.ContainsKey (groupId)) {
                return recordDatas[groupId];
            }
            // A missing group yields a new zeroed record with game type and group 0, and it is not
            // stored.
            return new RecordData ();
        }

        public void UpdateRecord (int gameType, int groupId, GameConst.GAMERESULT gameResult, int addScore) {
            // The group's record is created on its first result. The result is then counted, and
            // the score is added subject to ScoreData.AddScore's game-type match.
            if (!recordDatas.ContainsKey (groupId)) {
                RecordData record = new RecordData (gameType, groupId);
                recordDatas.Add (groupId, record);
            }
            recordDatas[groupId].UpdateLocal (gameResult);
            scoreData.AddScore (gameType, addScore);
        }

        public int GetOtherData (VALUE getValueType) {
            int result = 0;
            foreach (RecordData recordData in recordDatas.Values) {
                // The four conditions together cover exactly groups 3 to 100. This skips groups 0
                // to 2, the derived group 101 and anything above, so recomputing group 101 never
                // includes itself. Value types other than the three counts give 0.
                if (recordData.groupId == 3 ||
                    recordData.groupId == 4 ||
                    recordData.groupId == 5 ||
                    recordData.groupId >= 6 && recordData.groupId < 101) {
                    if (getValueType == VALUE.NUM_PLAY) {
                        result += recordData.numPlay;
                    }
                    else if (getValueType == VALUE.NUM_WIN) {
                        result += recordData.numWin;
                    }
                    else if (getValueType == VALUE.NUM_LOSE) {
                        result += recordData.numLose;
                    }
                }
            }
            return result;
        }

        public int GetTotalData (VALUE getValueType) {
            int result = 0;
            foreach (RecordData recordData in recordDatas.Values) {
                // Sums every group below 101, including 0 to 2, and leaves out group 101 so the
                // derived sum is not counted twice.
                if (recordData.groupId < 101) {
                    if (getValueType == VALUE.NUM_PLAY) {
                        result += recordData.numPlay;
                    }
                    else if (getValueType == VALUE.NUM_WIN) {
                        result += recordData.numWin;
                    }
                    else if (getValueType == VALUE.NUM_LOSE) {
                        result += recordData.numLose;
                    }
                }
            }
            return result;
        }
    }

    /// <summary>
    /// フレンド戦績インナークラス
    /// </summary>
    public class FriendRecord {
        /// <summary>
        /// One TmpRecordData per game type; SetRecord replaces this map wholesale.
        /// </summary>
        public Dictionary<int, TmpRecordData> tmpRecords = new Dictionary<int, TmpRecordData> ();

        /// <summary>
        /// userName stays null and updated keeps the DateTime default. GetFriendRecord hands out
        /// such an instance for unknown users.
        /// </summary>
        public FriendRecord () {
            userId = 0;
        }

        public FriendRecord (int userId, string userName) {
            this.userId = userId;
            this.userName = userName;
        }

        public int userId { get; private set; }
        public string userName { get; private set; }
        /// <summary>
        /// Set from TemporaryData's server time on every SetRecord or UpdateRecord call;
        /// GetSortedFriendRecord orders friends by it.
        /// </summary>
        public DateTime updated { get; private set; }

        public void SetRecord (Dictionary<int, TmpRecordData> tmpRecords) {
            // Copying the dictionary means later adds or removes on the caller's map do not reach
            // this one, though the TmpRecordData values are shared.
            this.tmpRecords = new Dictionary<int, TmpRecordData> (tmpRecords);
            // The group 101 sums are rebuilt at once so they match the copied records.
            UpdateGroupOther ();
            updated = TemporaryData.Instance.serverDateTime;
        }

        public void UpdateRecord (int gameType, int groupId, GameConst.GAMERESULT gameResult, int score) {
            // A game type seen for the first time gets a new TmpRecordData seeded with an empty
            // record for the group before the result is applied.
            if (!tmpRecords.ContainsKey (gameType)) {
                tmpRecords.Add (gameType, new TmpRecordData ());
                tmpRecords[gameType].AddRecord (new RecordData (gameType, groupId));
            }
            tmpRecords[gameType].UpdateRecord (gameType, groupId, gameResult, score);
            // Group 101 must be rebuilt after every change. Example: groups 3 and 7 with 2 and 5
            // plays give group 101 seven plays.
            UpdateGroupOther ();
            updated = TemporaryData.Instance.serverDateTime;
        }

        /// <summary>
        /// For each game type, replaces group 101 with a record summing the play, win and lose
        /// counts of groups 3 to 100; its other fields are zero. Only the inner per-type maps
        /// change, so enumerating tmpRecords.Keys while adding stays valid.
        /// </summary>
        private void UpdateGroupOther () {
            Dictionary<int, TmpRecordData>.KeyCollection gameTypeColl = tmpRecords.Keys;
            foreach (int gameType in gameTypeColl) {
                int num_play = tmpRecords[gameType].GetOtherData (VALUE.NUM_PLAY);
                int num_win = tmpRecords[gameType].GetOtherData (VALUE.NUM_WIN);
                int num_lose = tmpRecords[gameType].GetOtherData (VALUE.NUM_LOSE);
                RecordData recordData = new RecordData (gameType, 101, num_play, num_win, num_lose);
                tmpRecords[gameType].AddRecord (recordData);
            }
        }

        public RecordData GetRecord (int gameType, int groupId) {
            // Unknown game types give a zeroed record that is not stored.
            if (!tmpRecords.ContainsKey (gameType)) {
                return new RecordData ();
            }
            return tmpRecords[gameType].GetRecord (groupId);
        }

        public int GetTotalCount (int gameType, VALUE valueType) {
            // Unknown game types count as 0; known ones total every group below 101.
            if (!tmpRecords.ContainsKey (gameType)) {
                return 0;
            }
            return tmpRecords[gameType].GetTotalData (valueType);
        }

        public int GetScore (int gameType) {
            // Unknown game types score 0.
            if (!tmpRecords.ContainsKey (gameType)) {
                return 0;
            }
            return tmpRecords[gameType].scoreData.score;
        }
    }

    /// <summary>
    /// 共通処理(Encode)
    /// </summary>
    /// <returns></returns>
    public string GetEncodeData () {
        Hashtable allData = new Hashtable ();

        // Scores are read straight from scoreList under keys 1, 12 and 11, each defaulting to 0,
        // so all three score keys are always present in the output.
        allData.Add (HASHKEY_SCORE_WORLD, scoreList.ContainsKey (1) ? scoreList[1].score : 0);
        allData.Add (HASHKEY_SCORE_KEYWORD, scoreList.ContainsKey (12) ? scoreList[12].score : 0);
        allData.Add (HASHKEY_SCORE_LIST, scoreList.ContainsKey (11) ? scoreList[11].score : 0);

        // 戦績情報を作成してセット.
        ArrayList recordArray = new ArrayList ();
        // Only records of game types 1, 12 and 11 are exported. RecordData.encode turns each one
        // into its own JSON string, so the array holds encoded strings rather than nested objects.
        foreach (int type in recordList.Keys) {
            if (type != 1 && type != 12 && type != 11) {
                continue;
            }
            foreach (RecordData data in recordList[type].Values) {
                recordArray.Add (data.encode ());
            }
        }
        // The record key is left out when nothing is exported, and ParseDecodeData reads its
        // absence as no records.
        if (recordArray.Count > 0) {
            allData.Add (HASHKEY_RECORD_ARRAY, recordArray);
        }
        return MiniJSON.jsonEncode (allData);
    }

    /// <summary>
    /// 共通処理(Decode)
    /// </summary>
    public Dictionary<int, TmpRecordData> ParseDecodeData (string decodeData) {
        // Always returns exactly three entries, keyed 1, 12 and 11, even for an empty object. An
        // absent score key leaves that type's ScoreData at game type 0 and score 0.
        Dictionary<int, TmpRecordData> result = new Dictionary<int, TmpRecordData> ();
        TmpRecordData s_w = new TmpRecordData ();
        TmpRecordData s_k = new TmpRecordData ();
        TmpRecordData s_l = new TmpRecordData ();

        // If the text is not a JSON object, the as-cast gives null and the next ContainsKey
        // throws.
        Hashtable allData = MiniJSON.jsonDecode (decodeData) as Hashtable;
        if (allData.ContainsKey (HASHKEY_SCORE_WORLD)) {
            s_w.scoreData.SetScore (1, int.Parse (allData[HASHKEY_SCORE_WORLD].ToString ()));
        }
        if (allData.ContainsKey (HASHKEY_SCORE_KEYWORD)) {
            s_k.scoreData.SetScore (12, int.Parse (allData[HASHKEY_SCORE_KEYWORD].ToString ()));
        }
        if (allData.ContainsKey (HASHKEY_SCORE_LIST)) {
            s_l.scoreData.SetScore (11, int.Parse (allData[HASHKEY_SCORE_LIST].ToString ()));
        }
        result.Add (1, s_w);
        result.Add (12, s_k);
        result.Add (11, s_l);
        if (allData.ContainsKey (HASHKEY_RECORD_ARRAY)) {
            ArrayList recordArray = allData[HASHKEY_RECORD_ARRAY] as ArrayList;
            // Each element must be a string holding one encoded record. Decoded records carry only
            // the five encoded fields.
            foreach (object data in recordArray) {
                RecordData tmpRecordData = new RecordData ();
                tmpRecordData.decode ((string)data);
                // A record whose game type is not one of the three keys is dropped. A second
                // record for the same group replaces the first.
                if (result.ContainsKey (tmpRecordData.gameType)) {
                    result[tmpRecordData.gameType].AddRecord (tmpRecordData);
                }
            }
        }
        return result;
    }

    /*
     * -----------------------------------------------------------
     *                        Friend Record
     * -----------------------------------------------------------
     */
    /// <summary>
    /// フレンド戦績のセット
    /// </summary>
    /// <param name="userId"></param>
    /// <param name="userName"></param>
    /// <param name="encodeData"></param>
    public void UpsertFriendRecord (int userId, string userName, string encodeData) {
        // The user's old entry is removed first, so it neither blocks Add nor counts toward the
        // cap.
        if (friendRecordList.ContainsKey (userId)) {
            friendRecordList.Remove (userId);
        }
        // Trimming runs only while the map holds more than the cap, and it removes entries from
        // the end of the sorted order before the new entry is added. Example: with 305 entries the
        // loop runs 5 times and removes sorted positions 304 down to 300.
        if (friendRecordList.Count > LIMIT_FRIENDRECORD) {
            List<KeyValuePair<int, FriendRecord>> sortedList = GetSortedFriendRecord ();
            int userCount = sortedList.Count;
            for (int i = 0; i < userCount - LIMIT_FRIENDRECORD; i++) {
                friendRecordList.Remove (sortedList[sortedList.Count - 1 - i].Key);
            }
        }
        FriendRecord tmpFriendRecord = new FriendRecord (userId, userName);
        // The encoded text must follow the GetEncodeData shape. SetRecord then adds the group 101
        // sums and the timestamp.
        tmpFriendRecord.SetRecord (ParseDecodeData (encodeData));
        friendRecordList.Add (userId, tmpFriendRecord);
    }

    /// <summary>
    /// 更新日時でソートしたフレンド戦績のリストを取得
    /// </summary>
    /// <returns></returns>
    public List<KeyValuePair<int, FriendRecord>> GetSortedFriendRecord () {
        // The pairs are copied into a list, so sorting leaves friendRecordList untouched.
        List<KeyValuePair<int, FriendRecord>> myList = new List<KeyValuePair<int, FriendRecord>> (friendRecordList);

        // Sort
        myList.Sort ((p1, p2) => {
            // A REACH status adds a weight of 10000, which outweighs DateTime.CompareTo's -1, 0 or
            // 1. REACH entries therefore sort after all others, and each band runs from oldest
            // update to newest. Example: p1 REACH and older than p2 gives 10000 - 1 = 9999, so p1
            // comes after p2.
            int p1Reach = Friend.Instance.GetFriendStatus (p1.Key) == GameConst.FRIEND_STATUS.REACH ? 10000 : 0;
            int p2Reach = Friend.Instance.GetFriendStatus (p2.Key) == GameConst.FRIEND_STATUS.REACH ? 10000 : 0;
            return (p1Reach - p2Reach) + p1.Value.updated.CompareTo (p2.Value.updated);
        });

        return myList;
    }

    public FriendRecord GetFriendRecord (int userId) {
        if (friendRecordList.ContainsKey (userId)) {
            return friendRecordList[userId];
        }
        // Unknown users get a blank FriendRecord that is not stored, so updates made to it are
        // lost.
        return new FriendRecord ();
    }

    public void UpdateFriendResult (int userId, string userName, int gameType, int groupId, GameConst.GAMERESULT gameResult, int score) {
        if (!friendRecordList.ContainsKey (userId)) {
            FriendRecord tmpFriendRecord = new FriendRecord (userId, userName);
            // An empty object is decoded to start a new friend with zero scores for the three game
            // types before the update.
            tmpFriendRecord.SetRecord (ParseDecodeData ("{}"));
            friendRecordList.Add (userId, tmpFriendRecord);
        }
        // FriendRecord.UpdateRecord applies the result, rebuilds group 101 and refreshes the
        // timestamp.
        friendRecordList[userId].UpdateRecord (gameType, groupId, gameResult, score);
    }

    /// <summary>
    /// 戦績名、単位などを格納した戦績情報パラメータクラス
    /// </summary>
    public class RECORDINFO {
        /// <summary>
        /// viewtype and gametype are kept apart because RECORDS pairs them differently. For
        /// example, viewtype ALL is paired with gametype WORLD for the world play count.
        /// </summary>
        public GameConst.GAMEMODE viewtype;
        public GameConst.GAMEMODE gametype;
        public Record.VALUE valueType;
        public string title;
        public string unit;

        public RECORDINFO (GameConst.GAMEMODE viewtype, GameConst.GAMEMODE gametype, Record.VALUE valueType, string title, string unit) {
            this.viewtype = viewtype;
            this.gametype = gametype;
            this.valueType = valueType;
            this.title = title;
            this.unit = unit;
        }
    }
}
