/*
 * Extends AssetBundleManager with game-specific lookups: it maps characters, players, stamps and
 * speech bubbles to bundle and asset names, queues asynchronous texture and sound loads, and
 * caches a few data assets read straight from bundle files. An async request for an asset that is
 * already loaded calls endAction at once. Otherwise a task is queued, and a drain coroutine for
 * that queue (character textures, stamp textures or sounds) starts tasks through the base
 * GetTextureAsync or GetSoundAsync, counting the loads in flight. LoadRoomAssetBundles and
 * UnloadRoomAssetBundles bracket a room, and ClearAllAssets drops everything.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class JrAssetBundleManager : AssetBundleManager
{
    /// <summary>
    /// Casts the base class's shared instance, so it works only when that instance is this
    /// subclass.
    /// </summary>
    public static JrAssetBundleManager Instance
    {
        get
        {
            return (JrAssetBundleManager)instance;
        }
    }

    public const string AST_BG_DAYTIME = "room_bg_daytime";
    public const string TEX_BG_DAYTIME = "BG_daytime";
    public const string AST_BG_EVENING = "room_bg_evening";
    public const string TEX_BG_EVENING = "BG_evening";
    public const string AST_BG_NIGHT = "room_bg_night";
    public const string TEX_BG_NIGHT = "BG_night";
    public const string AST_BG_MIDNIGHT = "room_bg_midnight";
    public const string TEX_BG_MIDNIGHT = "BG_midnight";

    void OnDestroy()
    {
    }
	
    /// <summary>
    /// 『ローカル非同期』キャラクターの全ての画像を含んだ『ローカル非同期』AssetBundleのロード
    /// </summary>
    /// <returns><see cref="IEnumerator"/></returns>
    public IEnumerator LoadAllCharacterTexture(int charaId)
    {
        // Characters in one asset group share a bundle: asset 3 and id 12 give bundle
        // img_character_3 and texture chara_12. The whole bundle is loaded by name, not the single
        // texture.
        int charaGroup = MasterCharacter.Instance.GetData(charaId).asset;
        string assetName = "img_character_" + charaGroup;
        string texName = "chara_" + charaId;

        // テクスチャが既にロード済であればデータの取得はしない
        if (HaveTexture(assetName, texName))
        {
            yield break;
        }

        yield return StartCoroutine(AssetBundleManager.Instance.LoadTexture(assetName));
    }

    /// <summary>
    /// 『同期ロード』AssetBundleからキャラクター画像を取得する
    /// </summary>
    public Texture GetCharacterTexture(int charaId)
    {
        // Synchronous: returns only what GetTexture finds among loaded bundles, so the character's
        // group must be loaded first.
        int charaGroup = MasterCharacter.Instance.GetData(charaId).asset;
        string assetName = "img_character_" + charaGroup;
        string texName = "chara_" + charaId;

        // 取得したテクスチャを返却
        return GetTexture(assetName, texName);
    }

    /// <summary>
    /// 『ローカル非同期』キャラクター画像を取得し返却する
    /// </summary>
    /// <param name="charaId">キャラクターID</param>
    /// <param name="callFrom">呼び出し元のオブジェクト。消えると読み込みを中断する。正味不要だと思うが念のため。</param>
    /// <param name="endAction">ロードが終わった時に呼び出すメソッド</param>
    public void GetCharacterTextureAsync(int charaId, GameObject callFrom, Action<int, Texture> endAction)
    {
        int charaGroup = MasterCharacter.Instance.GetData(charaId).asset;
        string assetName = "img_character_" + charaGroup;
        string texName = "chara_" + charaId;

        // テクスチャが既にロード済みのテクスチャが存在する場合
        if (HaveTexture(assetName, texName))
        {
            // テクスチャ返却メソッドをコール
            endAction(charaId, GetTexture(assetName, texName));
            return;
        }

        // ロードタスクが存在しないのに、ローディングが行われていないなら、コールバックを外して停止させる。
        if (enumLoadCharaTexture != null && taskCharaTextureList.Count == 0 && loadCharaTextureProgressCount == 0)
        {
            // A coroutine reference left set while nothing is queued or loading is treated as
            // finished, so it is stopped and cleared. Otherwise the new task would wait in a queue
            // that nothing drains.
            StopCoroutine(enumLoadCharaTexture);
            enumLoadCharaTexture = null;
        }

        // ロードのタスク追加
        taskCharaTextureList.Add(new TaskTextureAsync(assetName, texName, charaId, callFrom, endAction));

        // コールバックが存在しなければ、新しくロードを開始しコールバックを作る
        if (enumLoadCharaTexture == null)
        {
            // The IEnumerator is kept so it can be stopped later; while it is null, no drain loop
            // is running.
            enumLoadCharaTexture = _LoadCharaTexture();
            StartCoroutine(enumLoadCharaTexture);
        }
    }

    /// <summary>
    /// キャラクター画像をロード中限定で同時に3つまでロードする
    /// </summary>
    private IEnumerator _LoadCharaTexture()
    {
        // タスクが残っているかカウンターが存在する場合ループを続ける
        while (taskCharaTextureList.Count > 0 || loadCharaTextureProgressCount > 0)
        {
            // カウンターが最大枚数以上だった場合
            while (loadCharaTextureProgressCount > 3)
            {
                //  次のフレームまで処理を一時停止
                yield return null;
            }

            // 時間をおいて複数回メソッドを呼ばれた場合に、負になるのを防ぐため
            if (taskCharaTextureList.Count > 0)
            {
                // カウンターを加算
                loadCharaTextureProgressCount++;

                // 先頭のタスクをコピー
                TaskTextureAsync task = taskCharaTextureList[0];

                // 先頭タスクを削除
                taskCharaTextureList.RemoveAt(0);

                // Texture辞書にコピーしたやつを登録
                StartCoroutine(GetTextureAsync(task.bundleName, task.stampName, task.stampId, task.callFrom, task.endAction, () =>
                {
                    // カウンターを減算
                    loadCharaTextureProgressCount--;

                }));
            }

            // 次のフレームまで処理を一時停止
            yield return null;
        }

        // Clearing the field on exit lets the next request start a new loop. The loop takes at
        // most one task per frame in FIFO order and pauses only while more than 3 loads run, so a
        // count of 3 still starts a fourth. The lambda given to GetTextureAsync decrements the
        // counter, and the loop runs until the counter is back to 0.
        enumLoadCharaTexture = null;
    }

    /// <summary>
    /// キャラクター画像をメモリから解放する
    /// </summary>
    /// <param name="charaId">キャラクターId</param>
    public void UnloadCharaTexture(int charaId)
    {
        int charaGroup = MasterCharacter.Instance.GetData(charaId).asset;
        string assetName = "img_character_" + charaGroup;
        string texName = "chara_" + charaId;

        // Resolves the same bundle and texture names as GetCharacterTexture before unloading.
        UnloadTexture(assetName, texName);
    }

    /// <summary>
    /// 個別インデックスからプレイヤー画像を返却する
    /// </summary>
    public Texture GetPlayerTexture(int imgIndex)
    {
        // imgIndex 5 gives face_05 in img_player_0, and 23 gives face_23 in img_player_2.
        return GetTexture(getPlayerAssetName(imgIndex), "face_" + imgIndex.ToString("d2"));
    }

    /// <summary>
    /// 個別インデックスからプレイヤーのアセット名を返却する
    /// </summary>
    private string getPlayerAssetName(int imgIndex)
    {
        // Ten consecutive indices share one bundle through integer division: 0 to 9 give
        // img_player_0, and 10 to 19 give img_player_1.
        return "img_player_" + (imgIndex / 10).ToString();
    }

    /// <summary>
    /// 『同期ロード』AssetBundleからスタンプ画像を取得する
    /// </summary>
    public Texture GetStampTexture(int groupId, string stampName)
    {
        // The stamp group's master data names the texture bundle, which must already be loaded for
        // GetTexture to find the stamp.
        string bundleName = MasterStamp.Instance.GetGroupData(groupId).texBundleName;

        return GetTexture(bundleName, stampName);
    }

    /// <summary>
    /// 『ローカル非同期』スタンプ画像を取得する
    /// </summary>
    /// <param name="groupId">スタンプグループID</param>
    /// <param name="stampName">スタンプの名前(OBJECT名指定)</param>
    /// <param name="stampId">更新対象スタンプを示すID</param>
    /// <param name="callFrom">呼び出し元のオブジェクト。消えると読み込みを中断する。正味不要だと思うが念のため。</param>
    /// <param name="endAction">ロードが終わった時に呼び出すメソッド</param>
    public void GetStampTextureAsync(int groupId, string stampName, int stampId, GameObject callFrom, Action<int, Texture> endAction)
    {
        // stampId, not groupId, is handed back to endAction, so the caller can tell which stamp
        // the texture belongs to.
        string bundleName = MasterStamp.Instance.GetGroupData(groupId).texBundleName;

        // テクスチャが既にロード済みのテクスチャが存在する場合
        if (HaveTexture(bundleName, stampName))
        {
            // テクスチャ返却メソッドをコール
            endAction(stampId, GetTexture(bundleName, stampName));
            return;
        }

        // ロードタスクが存在しないのに、ローディングが行われていないなら、コールバックを外して停止させる。
        if (enumLoadStampTexture != null && taskStampTextureList.Count == 0 && loadStampTexProgressCount == 0)
        {
            // Same stale-loop check as the character queue: a set reference with nothing queued
            // and nothing loading is stopped and dropped.
            StopCoroutine(enumLoadStampTexture);
            enumLoadStampTexture = null;
        }

        // ロードのタスク追加
        taskStampTextureList.Add(new TaskTextureAsync(bundleName, stampName, stampId, callFrom, endAction));

        // コールバックが存在しなければ、新しくロードを開始しコールバックを作る
        if (enumLoadStampTexture == null)
        {
            enumLoadStampTexture = _LoadStampTexture();
            StartCoroutine(enumLoadStampTexture);
        }

    }

    /// <summary>
    /// 葉っぱスタンプをロード中限定で同時に3枚までロードする
    /// </summary>
    private IEnumerator _LoadStampTexture()
    {
        // タスクが残っているかカウンターが存在する場合ループを続ける
        while (taskStampTextureList.Count > 0 || loadStampTexProgressCount > 0)
        {
            // カウンターが最大枚数以上だった場合
            while (loadStampTexProgressCount > 3)
            {
                //  次のフレームまで処理を一時停止
                yield return null;
            }

            // 時間をおいて複数回メソッドを呼ばれた場合に、負になるのを防ぐため
            if (taskStampTextureList.Count > 0)
            {
                // カウンターを加算
                loadStampTexProgressCount++;

                // 先頭のタスクをコピー
                TaskTextureAsync task = taskStampTextureList[0];

                // 先頭タスクを削除
                taskStampTextureList.RemoveAt(0);

                // Texture辞書にコピーしたやつを登録
                StartCoroutine(GetTextureAsync(task.bundleName, task.stampName, task.stampId, task.callFrom, task.endAction, () =>
                {
                    // カウンターを減算
                    loadStampTexProgressCount--;

                }));
            }

            // 次のフレームまで処理を一時停止
            yield return null;
        }

        // Works like the character loop: one task per frame, a pause only while more than 3 loads
        // are in flight, and the field is cleared on exit so the next request restarts the loop.
        enumLoadStampTexture = null;
    }

    /// <summary>
    /// 『同期ロード』AssetBundleからスタンプのサウンドを取得する
    /// </summary>
    public AudioClip GetStampSe(int groupId, string stampSoundName)
    {
        // The sound bundle comes from the group's sndBundleName, separate from its texture bundle.
        string bundleName = MasterStamp.Instance.GetGroupData(groupId).sndBundleName;

        return GetSound(bundleName, stampSoundName);
    }

    /// <summary>
    /// 『非同期ロード』コメント受信時サウンドを取得する
    /// </summary>
    public void GetCommentSeAsync(GameConst.FRAMETYPE frameType, Action<AudioClip> endAction)
    {
        // All comment sounds live in one bundle. NORMAL, THINK and AFFIRME pick the clip; any
        // other frame type returns without calling endAction.
        string bundleName = "snd_room_comment";
        string seName = string.Empty;

        switch (frameType)
        {
            case GameConst.FRAMETYPE.NORMAL: seName = "se_messege_normal"; break;
            case GameConst.FRAMETYPE.THINK: seName = "se_messege_thinking"; break;
            case GameConst.FRAMETYPE.AFFIRME: seName = "se_messege_anger"; break;
            default: return;
        }

        // サウンドが既にロード済みのテクスチャが存在する場合
        if (HaveSound(bundleName, seName))
        {
            // サウンド返却メソッドをコール
            endAction(GetSound(bundleName, seName));
            return;
        }

        // ロードタスクが存在しないのに、ローディングが行われていないなら、コールバックを外して停止させる。
        if (enumLoadStampSe != null && taskStampSeList.Count == 0 && loadSoundProgressCount == 0)
        {
            // Comment sounds share the stamp-sound queue and loop, so they load one at a time
            // along with stamp sounds.
            StopCoroutine(enumLoadStampSe);
            enumLoadStampSe = null;
        }

        // ロードのタスク追加
        taskStampSeList.Add(new TaskStampSeAsync(bundleName, seName, endAction));

        // コールバックが存在しなければ、新しくロードを開始しコールバックを作る
        if (enumLoadStampSe == null)
        {
            enumLoadStampSe = _LoadStampSound();
            StartCoroutine(enumLoadStampSe);
        }
    }



    /// <summary>
    /// 『ローカル非同期』サウンドを取得する
    /// </summary>
    /// <param name="groupId">スタンプグループID</param>
    /// <param name="stampSoundName">スタンプのサウンド名</param>
    /// <param name="endAction">ロードが終わった時に呼び出すメソッド</param>
    public void GetStampSeAsync(int groupId, string stampSoundName, Action<AudioClip> endAction)
    {
        // Resolves the group's sound bundle and hands over to the name-based overload.
        string bundleName = MasterStamp.Instance.GetGroupData(groupId).sndBundleName;
        GetStampSeAsync(bundleName, stampSoundName, endAction);
    }
    /// <summary>
    /// Callers that already know the bundle name use this overload directly. A clip that is already
    /// loaded reaches endAction synchronously.
    /// </summary>
    public void GetStampSeAsync(string assetBundleName, string stampSoundName, Action<AudioClip> endAction)
    {
        // サウンドが既にロード済みのテクスチャが存在する場合
        if (HaveSound(assetBundleName, stampSoundName))
        {
            // サウンド返却メソッドをコール
            endAction(GetSound(assetBundleName, stampSoundName));
            return;
        }

        // ロードタスクが存在しないのに、ローディングが行われていないなら、コールバックを外して停止させる。
        if (enumLoadStampSe != null && taskStampSeList.Count == 0 && loadSoundProgressCount == 0)
        {
            StopCoroutine(enumLoadStampSe);
            enumLoadStampSe = null;
        }

        // ロードのタスク追加
        taskStampSeList.Add(new TaskStampSeAsync(assetBundleName, stampSoundName, endAction));

        // コールバックが存在しなければ、新しくロードを開始しコールバックを作る
        if (enumLoadStampSe == null)
        {
            enumLoadStampSe = _LoadStampSound();
            StartCoroutine(enumLoadStampSe);
        }

    }

    /// <summary>
    /// One pending texture request. Character tasks reuse stampName for the texture name and
    /// stampId for the character id that goes back to endAction. callFrom is stored and passed on
    /// to GetTextureAsync.
    /// </summary>
    private class TaskTextureAsync
    {
        public string bundleName;
        public string stampName;
        public int stampId;
        public UnityEngine.GameObject callFrom;
        public Action<int, Texture> endAction;

        public TaskTextureAsync(string bundleName, string stampName, int stampId, GameObject callFrom, Action<int, Texture> endAction)
        {
            this.bundleName = bundleName;
            this.stampName = stampName;
            this.stampId = stampId;
            this.callFrom = callFrom;
            this.endAction = endAction;
        }
    }
    /// <summary>
    /// One pending sound request, drained by _LoadStampSound.
    /// </summary>
    private class TaskStampSeAsync
    {
        public string bundleName;
        public string stampSoundName;
        public Action<AudioClip> endAction;

        public TaskStampSeAsync(string bundleName, string stampSoundName, Action<AudioClip> endAction)
        {
            this.bundleName = bundleName;
            this.stampSoundName = stampSoundName;
            this.endAction = endAction;
        }
    }

    /// <summary>
    /// Each queue has a counter of loads started but not yet reported done, a FIFO task list, and
    /// its running drain coroutine or null.
    /// </summary>
    private int loadStampTexProgressCount;
    private List<TaskTextureAsync> taskStampTextureList = new List<TaskTextureAsync>();
    private System.Collections.IEnumerator enumLoadStampTexture;

    private int loadCharaTextureProgressCount;
    private List<TaskTextureAsync> taskCharaTextureList = new List<TaskTextureAsync>();
    private IEnumerator enumLoadCharaTexture;

    private int loadSoundProgressCount;
    private List<TaskStampSeAsync> taskStampSeList = new List<TaskStampSeAsync>();
    private System.Collections.IEnumerator enumLoadStampSe;


    /// <summary>
    /// スタンプのサウンドを1個ずつロードする
    /// </summary>
    private IEnumerator _LoadStampSound()
    {
        // タスクが残っているかカウンターが存在する場合ループを続ける
        while (taskStampSeList.Count > 0 || loadSoundProgressCount > 0)
        {
            // ロード中のものがある場合
            while (loadSoundProgressCount > 0)
            {
                //  次のフレームまで処理を一時停止
                yield return null;
            }

            // 時間をおいて複数回メソッドを呼ばれた場合に、負になるのを防ぐため
            if (taskStampSeList.Count > 0)
            {
                // カウンターを加算
                loadSoundProgressCount++;

                // 先頭のタスクをコピー
                TaskStampSeAsync task = taskStampSeList[0];

                // 先頭タスクを削除
                taskStampSeList.RemoveAt(0);

                // サウンド辞書にコピーしたやつを登録
                StartCoroutine(GetSoundAsync(task.bundleName, task.stampSoundName, task.endAction, () =>
                {
                    // カウンターを減算
                    loadSoundProgressCount--;

                }));
            }

            // 次のフレームまで処理を一時停止
            yield return null;
        }

        // Unlike the texture loops, this one waits until nothing is in flight before starting the
        // next task, so sounds load strictly one after another. The field is cleared on exit so
        // the next request restarts the loop.
        enumLoadStampSe = null;
    }

    /// <summary>
    /// 吹き出画像取得
    /// </summary>
    /// <returns>指定したフキダシのTexture2D</returns>
    /// <param name="fukidashiName">吹き出し名(ex:img_fukidashi_base_01)</param>
    public Texture GetFukidashiTexture(string fukidashiName)
    {
        // All bubble textures come from the img_fukidashi bundle, which LoadRoomAssetBundles loads
        // for non-local rooms.
        string bundleName = "img_fukidashi";

        return GetTexture(bundleName, fukidashiName);
    }

    /// <summary>
    /// NaviList assets read from bundle files, keyed by bare file name.
    /// </summary>
    private Dictionary<string, NaviList> naviList = new Dictionary<string, NaviList>();

    public NaviList GetNaviList(string filename)
    {
        // The bundle path is getBasePath() plus the file name; the cache key is the file name
        // alone.
        string path = getBasePath();
        path += filename;

        if (!naviList.ContainsKey(filename))
        {
            // On first request the bundle is loaded synchronously and its first asset is taken as
            // the NaviList. Unload(false) then releases the bundle while keeping that asset in
            // memory.
            AssetBundle bundle = AssetBundle.LoadFromFile(path);

            UnityEngine.Object[] assets = bundle.LoadAllAssets();

            naviList.Add(filename, (NaviList)assets[0]);

            bundle.Unload(false);
        }
        return naviList[filename];
    }

    /// <summary>
    /// Removes only the cache entry; unlike UnloadNaviListAll, the asset itself is not unloaded.
    /// </summary>
    public void UnloadNaviList(string filename)
    {
        if (naviList.ContainsKey(filename))
        {
            naviList[filename] = null;
            naviList.Remove(filename);
        }
    }

    void UnloadNaviListAll()
    {
        // The keys are copied because the loop assigns dictionary values, which would invalidate
        // an enumerator over the live key collection.
        List<string> keys = new List<string>(naviList.Keys);

        foreach (string key in keys)
        {
            // Frees each NaviList asset from memory before its entry is dropped.
            Resources.UnloadAsset(naviList[key]);

            naviList[key] = null;
        }

        naviList.Clear();
    }

    /// <summary>
    /// Forgets the cached lists without unloading their assets.
    /// </summary>
    public void ClearNaviListAll()
    {
        naviList.Clear();
    }

    private Dictionary<int, CharaSetList> charaSetList = new Dictionary<int, CharaSetList>();

    /// <summary>
    /// Cached per player count. For example, 8 players reads asset set08 from the data_charaset
    /// bundle file, which is opened synchronously and released with Unload(false) once the asset is
    /// held.
    /// </summary>
    public CharaSetList GetCharaSetList(int playerCount)
    {
        if (charaSetList.ContainsKey(playerCount))
        {
            return charaSetList[playerCount];
        }

        string targetObjectName = "set" + playerCount.ToString("d2");

        string path = getBasePath();
        path += "data_charaset";

        AssetBundle bundle = AssetBundle.LoadFromFile(path);

        charaSetList.Add(playerCount, bundle.LoadAsset<CharaSetList>(targetObjectName));

        bundle.Unload(false);

        return charaSetList[playerCount];
    }

    public void ClearCharaSetListAll()
    {
        charaSetList.Clear();
    }

    /// <summary>
    /// Coroutine that loads a room's assets one after another, each load finishing before the next
    /// starts.
    /// </summary>
    public IEnumerator LoadRoomAssetBundles()
    {
        // ロビーから入室した時のみ
        if (!TemporaryData.Instance.IsLocalGame())
        {
            // スタンプアトラス。ロビーから入れなくして一部屋目のローカルデーターも排除して共有と同じことをやらせる
            yield return StartCoroutine(LoadTexture("img_stampgroup"));

            yield return StartCoroutine(LoadTexture("img_fukidashi"));
        }
       
        // A local game loads only the image bundle of player 0.
        if (TemporaryData.Instance.IsLocalGame())
        {
            yield return StartCoroutine(LoadTexture(getPlayerAssetName(MasterPlayer.Instance.GetData(0).playerImgIdx)));
        }
        else
        {
            // Ten faces share a bundle, so bundle names already loaded are remembered to avoid
            // loading the same bundle twice.
            List<string> loadedBundle = new List<string>();

            // プレイヤー画像アトラス
            int checkPlayerId = 0;
            do
            {
                int imgIndex = MasterPlayer.Instance.GetData(checkPlayerId).playerImgIdx;

                // Image indices of 128 or more are skipped and trigger no bundle load.
                if (imgIndex < 128)
                {
                    string bundleName = getPlayerAssetName(imgIndex);

                    if (!loadedBundle.Contains(bundleName))
                    {
                        yield return StartCoroutine(LoadTexture(bundleName));

                        loadedBundle.Add(bundleName);
                    }
                }
                // Starting from id 0, the loop follows NextPlayerId and ends when it returns 0
                // again, so player 0 is always visited once.
                checkPlayerId = MasterPlayer.Instance.NextPlayerId(checkPlayerId);
            }
            while (checkPlayerId != 0);
        }

        yield return StartCoroutine(LoadSound("bgm_room_matching"));
        yield return StartCoroutine(LoadSound("bgm_room_day"));
        // Vote and night BGM are read from StreamingAssets; the other sounds go through LoadSound.
        yield return StartCoroutine(LoadSoundFromStreamingAssets("bgm_room_vote"));
        yield return StartCoroutine(LoadSoundFromStreamingAssets("bgm_room_night"));
        yield return StartCoroutine(LoadSound("snd_room_result"));
    }

    /// <summary>
    /// Mirrors LoadRoomAssetBundles. It also releases snd_room_comment, which GetCommentSeAsync
    /// loads on demand, the NaviLists, and the texture and sound bundles of every stamp group in
    /// the master data that names one.
    /// </summary>
    public void UnloadRoomAssetBundles()
    {
        UnloadTextureList("img_stampgroup");
        UnloadTextureList("img_fukidashi");

        UnloadSoundList("bgm_room_matching");
        UnloadSoundList("bgm_room_day");
        UnloadSoundList("bgm_room_vote");
        UnloadSoundList("bgm_room_night");
        UnloadSoundList("snd_room_comment");
        UnloadSoundList("snd_room_result");

        UnloadNaviListAll();

        if (TemporaryData.Instance.IsLocalGame())
        {
            UnloadTextureList(getPlayerAssetName(MasterPlayer.Instance.GetData(0).playerImgIdx));
        }
        else
        {
            int checkPlayerId = 0;
            do
            {
                int imgIndex = MasterPlayer.Instance.GetData(checkPlayerId).playerImgIdx;
                UnloadTextureList(getPlayerAssetName(imgIndex));

                checkPlayerId = MasterPlayer.Instance.NextPlayerId(checkPlayerId);
            }
            while (checkPlayerId != 0);
        }

        List<KeyValuePair<int, MasterStamp.MasterStampGroupData>> stampGroupList = MasterStamp.Instance.GetGroupList();

        foreach (KeyValuePair<int, MasterStamp.MasterStampGroupData> stampGroupData in stampGroupList)
        {
            if (!string.IsNullOrEmpty(stampGroupData.Value.texBundleName))
            {
                UnloadTextureList(stampGroupData.Value.texBundleName);
            }
            if (!string.IsNullOrEmpty(stampGroupData.Value.sndBundleName))
            {
                UnloadSoundList(stampGroupData.Value.sndBundleName);
            }
        }
    }

    /// <summary>
    /// Drops the navi and chara-set caches without unloading their assets, then has the base class
    /// unload every texture and sound.
    /// </summary>
    public void ClearAllAssets()
    {
        ClearNaviListAll();
        ClearCharaSetListAll();
        UnloadTextureAll();
        UnloadSoundAll();
    }
}
