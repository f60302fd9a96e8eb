/*
 * Fetches, caches and optionally stores on disk each user's profile icon, and decides whether a
 * given viewer may see it. GetIcon starts a _GetIcon coroutine, which shows the default texture
 * and then tries, in order, the in-memory cache, local files when saving is on, and finally the
 * server through HttpConnecter. Fetches are queued so only LIMIT_EXEC_QUEUE run at once, and
 * concurrent requests for one user wait for the first. Four dictionaries keyed by user id hold
 * texture, last access, status and version; AddCache and ClearCache always change all four
 * together. Init must run before any fetch, because it creates those dictionaries and schedules
 * the cache and file cleanup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

public class IconManager : SingletonMonoBehaviour<IconManager>
{
    private const bool ICON_SAVELOCAL = false;
    /// <summary>
    /// Age in hours a local icon file may reach before it is refetched or purged. icon_savelocal is
    /// true only while this is positive, so returning 0 makes it false.
    /// </summary>
    private int icon_savetime {
        get {
            return 0;
        }
    }
    private bool icon_savelocal {
        get {
            return icon_savetime > 0;
        }
    }
    /// <summary>
    /// Pause in milliseconds after each server fetch before the queue slot is released; 0 means no
    /// pause.
    /// </summary>
    private int icon_get_interval {
        get {
            return 0;
        }
    }

    private const string ICON_PATH = "/icon";
    /// <summary>
    /// Textures are first created at 128 x 128, then filled from the PNG data.
    /// </summary>
    private const int ICON_SIZE = 128;
    /// <summary>
    /// Age in hours after which another user's cached icon is dropped.
    /// </summary>
    private const int ICON_CACHE_EXPIRE = 1;
    private const int ICON_FILE_EXPIRE = 6;
    private const int LIMIT_EXEC_QUEUE = 1;
    private const int ICON_FILE_DETAIL_VERSION = 0;
    /// <summary>
    /// Indices into the two-element array from LoadIconVersionDetail, in the same order as the
    /// version,status text of the version file.
    /// </summary>
    private const int ICON_FILE_DETAIL_STATUS = 1;
    private const int ICON_FILE_DETAIL_MAX = 2;
    /// <summary>
    /// Textures assigned from the inspector. icon_default is shown while loading, and icon_block
    /// replaces the own icon when it is rejected or banned.
    /// </summary>
    public Texture2D icon_default;
    public Texture2D icon_noentry;
    public Texture2D icon_block;
    public Texture2D icon_vote;
    public Texture2D icon_co;
    public Texture2D icon_wolf;

    private int selfUserId;
    /// <summary>
    /// Last image read by CacheTmpIcon, kept until UseTmpIcon caches it or ClearTmpIcon drops it.
    /// </summary>
    public byte[] icon_bytes_tmp { get; private set; }
    public Texture2D icon_tmp { get; private set; }

    /// <summary>
    /// User ids whose server fetch is in flight; other coroutines for the same id wait on it
    /// instead of fetching twice.
    /// </summary>
    private List<int> loadingList = new List<int>();
    private bool initialized;
    private Dictionary<int, Texture2D> icon_cache;
    private Dictionary<int, GameConst.ICON_STATUS> icon_cacheStatus;
    private Dictionary<int, int> icon_cacheVersion;
    private Dictionary<int, DateTime> icon_cacheTime;
    /// <summary>
    /// Number of _GetIcon coroutines holding a fetch slot. It goes up before the request and down
    /// after the optional interval.
    /// </summary>
    private int execQueueCount;

    /// <summary>
    /// Every coroutine stops on scene change, so the queue count and the loading list that a fetch
    /// cut off mid-wait would have cleared are reset here.
    /// </summary>
    private void OnLevelWasLoaded(int level)
    {
        StopAllCoroutines();
        execQueueCount = 0;
        loadingList.Clear();
    }

    /// <summary>
    /// The initialized guard makes repeated calls keep the existing cache. ClearSelfIcon resets the
    /// flag, so the next call builds empty dictionaries. InvokeRepeating schedules by method name,
    /// first after one full period and then at that period.
    /// </summary>
    public void Init(int selfUserId)
    {
        if (initialized) return;
        initialized = true;

        icon_cache = new Dictionary<int, Texture2D>();
        icon_cacheTime = new Dictionary<int, DateTime>();
        icon_cacheStatus = new Dictionary<int, GameConst.ICON_STATUS>();
        icon_cacheVersion = new Dictionary<int, int>();
        SetUserId(selfUserId);

        {
            // 1時間ごとにクリア
            float span = 60 * 60;
            InvokeRepeating("RefleshCache", span, span);
        }
        {
            // 12時間ごとにクリア
            float span = 60 * 60 * 12;
            InvokeRepeating("RefleshFile", span, span);
        }
    }

    public void SetUserId(int selfUserId)
    {
        this.selfUserId = selfUserId;
        // When a file exists, the own icon is loaded from disk into the cache with status OK and
        // version 0, so it appears without a server round trip.
        if (selfUserId > 0 && ExistIcon(selfUserId))
        {
            AddCache(selfUserId, LoadIcon(selfUserId), DateTime.Now, GameConst.ICON_STATUS.OK, 0);
        }
    }

    public Texture2D GetIconNoEntry()
    {
        return icon_noentry;
    }

    public void GetIconSelf(UITexture targetTexture)
    {
        GetIcon(selfUserId, GameConst.FRIEND_STATUS.REACH, targetTexture, true);
    }

    public void GetIconDefault(UITexture targetTexture)
    {
        targetTexture.mainTexture = icon_default;
    }

    /// <summary>
    /// Convenience overload: it shows the default texture first and assigns the fetched texture to
    /// targetTexture itself.
    /// </summary>
    public void GetIcon(int userId, GameConst.FRIEND_STATUS friendStatus, UITexture targetTexture, bool ignoreApplyStatusNone = false)
    {
        StartCoroutine(_GetIcon(userId, friendStatus, targetTexture, ignoreApplyStatusNone, true, null));
    }

    public void GetIcon(int userId, GameConst.FRIEND_STATUS friendStatus, UITexture targetTexture, bool ignoreApplyStatusNone, bool setDefault)
    {
        StartCoroutine(_GetIcon(userId, friendStatus, targetTexture, ignoreApplyStatusNone, setDefault, null));
    }

    /// <summary>
    /// With setAction given, a texture fetched from the server goes to setAction instead of
    /// targetTexture. Cache and local-file hits still assign targetTexture directly.
    /// </summary>
    public void GetIcon(int userId, GameConst.FRIEND_STATUS friendStatus, UITexture targetTexture, bool ignoreApplyStatusNone, Action<int, Texture2D> setAction)
    {
        StartCoroutine(_GetIcon(userId, friendStatus, targetTexture, ignoreApplyStatusNone, true, setAction));
    }

    /// <summary>
    /// The caller only starts this coroutine. The result arrives over later frames by assigning
    /// targetTexture.mainTexture or by calling setAction.
    /// </summary>
    private IEnumerator _GetIcon(int userId, GameConst.FRIEND_STATUS friendStatus, UITexture targetTexture, bool ignoreApplyStatusNone, bool setDefault, Action<int, Texture2D> setAction)
    {
        //
        // 設定されているプロフィール画像の状態を反映する
        //
        if (targetTexture == null)
        {
            yield break;
        }
        // The default stays visible whenever a step below returns without assigning, for example
        // when the status forbids showing the icon.
        if (setDefault)
        {
            targetTexture.mainTexture = icon_default;
        }
        // -1 means no user, so only the default is shown.
        if (userId == -1)
        {
            yield break;
        }
        if (userId == selfUserId)
        {
            // 自分は強制的に取得する
            if (UserStatus.Instance.selfIconStatus == GameConst.ICON_STATUS.NG ||
                    UserStatus.Instance.isBanIcon)
            {
                targetTexture.mainTexture = icon_block;
                yield break;
            }
        }

        //
        // 既に取得済みならそれを使用する
        //
        if (icon_cacheTime.ContainsKey(userId))
        {
            bool expired = false;
            if (userId != selfUserId)
            {
                // キャッシュが古いときはクリア
                if ((DateTime.Now - icon_cacheTime[userId]).Hours > ICON_CACHE_EXPIRE)
                {
                    ClearCache(userId);
                    expired = true;
                }
            }

            // On a hit the access time is reset, so expiry counts from the last use. The own icon
            // is shown whatever its cached status; for other users EnableUserIcon decides, and a
            // refusal leaves the current texture in place.
            if (!expired)
            {
                // キャッシュ最終アクセスを更新
                icon_cacheTime[userId] = DateTime.Now;

                // プロフィールの状態を反映
                if (userId == selfUserId || EnableUserIcon(icon_cacheStatus[userId], friendStatus, ignoreApplyStatusNone))
                {
                    targetTexture.mainTexture = icon_cache[userId];
                }
                yield break;
            }
        }

        //
        // 以下、まだ読み込んでないときのみ実行する
        //
        int iconVersion = 0;
        GameConst.ICON_STATUS iconStatus = userId == selfUserId ? GameConst.ICON_STATUS.OK : GameConst.ICON_STATUS.NONE;

        //
        // アイコン保存設定が有効時はまずローカルから読み込んでみる
        //
        if (icon_savelocal)
        {
            // use stays true for the own user and for users with no version file, so an existing
            // icon file is then taken as is. With a version file, an old one is deleted and
            // refetched; otherwise the stored status decides.
            bool use = true;
            // アイコンバージョン情報ファイルがないときはサーバーへ取りに行く
            if (userId != selfUserId && ExistIconVersionFile(userId))
            {
                // 最後の取得から一定時間以上経ってたらサーバーへ取りに行く
                if ((DateTime.Now - GetIconVersionFileLastAccess(userId)).Hours > icon_savetime)
                {
                    use = false;
                    DeleteIcon(userId);
                }
                else
                {
                    var ver = LoadIconVersionDetail(userId);
                    use = EnableUserIcon(ver[ICON_FILE_DETAIL_STATUS], friendStatus, ignoreApplyStatusNone);
                    // バージョンはサーバーに確認しに行くので取得しない
                }
            }

            // An icon read from a local file is cached with status OK and version 0.
            if (use && ExistIcon(userId))
            {
                Texture2D tex = LoadIcon(userId);
                targetTexture.mainTexture = tex;
                AddCache(userId, tex, DateTime.Now, GameConst.ICON_STATUS.OK, iconVersion);
                yield break;
            }
        }

        // The logged-in user's icon is never requested from the server here. Without a cache or
        // disk hit, the default stays.
        if (UserStatus.Instance.id_user == userId)
        {
            yield break;
        }

        bool recheckIconCache = false;
        // Another coroutine is already fetching this user, so this one polls once per frame until
        // that fetch finishes.
        while (loadingList.Contains(userId))
        {
            recheckIconCache = true;
            yield return null;
        }
        // After waiting, the other fetch's result is taken from the cache. If no entry is there,
        // for example because it was cleared meanwhile, this coroutine fetches for itself.
        if (recheckIconCache)
        {
            // キャッシュをチェック
            if (icon_cacheTime.ContainsKey(userId))
            {
                if (EnableUserIcon(icon_cacheStatus[userId], friendStatus, ignoreApplyStatusNone))
                {
                    targetTexture.mainTexture = icon_cache[userId];
                }
                yield break;
            }
        }

        // The local limit starts at 0 and so always takes LIMIT_EXEC_QUEUE. With a limit of 1, a
        // second fetch polls every 0.1 s until the first decrements execQueueCount.
        int limit_exec_queue = 0;
        if (limit_exec_queue == 0) 
        {
            limit_exec_queue = LIMIT_EXEC_QUEUE;
        }
        while (execQueueCount >= limit_exec_queue)
        {
            yield return new WaitForSeconds(0.1f);
        }
        // The slot is taken only after the wait loop and released at the very end of the
        // coroutine.
        execQueueCount++;

        //
        // サーバーからアイコンを取得する
        //
        loadingList.Add(userId);

        // The callback clears wait, and the coroutine polls it each frame, so loadingList and
        // execQueueCount are released only after the response has been handled.
        bool wait = true;
        HttpConnecter.ConnectIconGet(userId, iconVersion,
                (status, version, data) =>
                {
                    // A response with data is cached with the server's status and version even
                    // when this viewer may not see it, so calls from other viewers can reuse it. A
                    // null body is cached as a null texture with status NONE; EnableUserIcon
                    // rejects NONE, so later calls keep the default until the entry expires.
                    if (data != null)
                    {
                        //
                        // アイコン保存設定が有効のときローカル保存する
                        //
                        if (icon_savelocal)
                        {
                            SaveIcon(userId, data);
                            SaveIconVersion(userId, version, status);
                        }
                        Texture2D tex = CreateIcon(data);
                        AddCache(userId, tex, DateTime.Now, (GameConst.ICON_STATUS)status, version);
                        if (EnableUserIcon(status, friendStatus, ignoreApplyStatusNone))
                        {
                            if (setAction == null)
                            {
                                // targetTexture is checked again because the response arrives
                                // frames after the request.
                                if (targetTexture != null)
                                {
                                    targetTexture.mainTexture = tex;
                                }
                            }
                            else if (setAction != null)
                            {
                                setAction(userId, tex);
                            }
                        }
                    }
                    else
                    {
                        AddCache(userId, null, DateTime.Now, GameConst.ICON_STATUS.NONE, 0);
                    }
                    wait = false;
                });

        while (wait)
        {
            yield return null;
        }
        loadingList.Remove(userId);

        // The interval is in milliseconds: 500 waits 0.5 s while still holding the queue slot.
        if (icon_get_interval > 0)
        {
            yield return new WaitForSeconds(icon_get_interval / 1000f);
        }
        execQueueCount--;
    }

    /// <summary>
    /// Overload for raw status integers from the server or the version file; the int is cast
    /// straight to ICON_STATUS.
    /// </summary>
    public bool EnableUserIcon(int iconStatus, GameConst.FRIEND_STATUS friendStatus, bool ignoreApplyStatusNone)
    {
        return EnableUserIcon((GameConst.ICON_STATUS)iconStatus, friendStatus, ignoreApplyStatusNone);
    }

    /// <summary>
    /// OK is shown to everyone, APPLY only when friendStatus is REACH, and NG_LITTLE when
    /// friendStatus is REACH or ignoreApplyStatusNone is set. NG, NONE and any other value are
    /// hidden.
    /// </summary>
    public bool EnableUserIcon(GameConst.ICON_STATUS iconStatus, GameConst.FRIEND_STATUS friendStatus, bool ignoreApplyStatusNone)
    {
        if (iconStatus == GameConst.ICON_STATUS.OK)
        {
            return true;
        }
        else if (iconStatus == GameConst.ICON_STATUS.APPLY)
        {
            if (friendStatus == GameConst.FRIEND_STATUS.REACH)
            {
                return true;
            }
        }
        else if (iconStatus == GameConst.ICON_STATUS.NG_LITTLE)
        {
            if (friendStatus == GameConst.FRIEND_STATUS.REACH)
            {
                return true;
            }
            if (ignoreApplyStatusNone)
            {
                return true;
            }
        }
        else if (iconStatus == GameConst.ICON_STATUS.NG)
        {
        }

        return false;
    }

    /// <summary>
    /// Empty or missing paths are ignored. The texture is created once and then reused, each call
    /// reloading its pixels from the file, and the raw bytes stay in icon_bytes_tmp.
    /// </summary>
    public void CacheTmpIcon(string filepath)
    {
        if (string.IsNullOrEmpty(filepath) || !File.Exists(filepath))
        {
            return;
        }
        if (icon_tmp == null)
        {
            icon_tmp = new Texture2D(ICON_SIZE, ICON_SIZE, TextureFormat.ARGB32, false);
            icon_tmp.Compress(true);
        }
        icon_bytes_tmp = File.ReadAllBytes(filepath);
        icon_tmp.LoadImage(icon_bytes_tmp);
    }

    /// <summary>
    /// Caches icon_tmp as the own icon with status OK and version 0, so the next GetIconSelf shows
    /// it. The cache holds the same texture object, and ClearTmpIcon only drops this class's
    /// references to it.
    /// </summary>
    public void UseTmpIcon()
    {
        AddCache(selfUserId, icon_tmp, DateTime.Now, GameConst.ICON_STATUS.OK, 0);
    }

    public void ClearTmpIcon()
    {
        icon_bytes_tmp = null;
        icon_tmp = null;
    }

    // 指定ユーザーアイコンの情報を更新する
    // Newsからアイコンのロールバックがあったときなどはキャッシュをクリアしないといけない
    public void UpdateIconInfo(int userId, int iconVersion, int iconStatus)
    {
        //
        // サーバーの情報を見て、キャッシュをクリアすべきかジャッジする
        //
        bool clearFlag = false;
        // A difference in either cached value clears the whole entry, so the next _GetIcon
        // refetches. For example, cached version 3 against a reported 4 clears it. An id with no
        // cached entry leaves clearFlag false.
        if (icon_cacheVersion.ContainsKey(userId))
        {
            clearFlag |= (icon_cacheVersion[userId] != iconVersion);
        }
        if (icon_cacheStatus.ContainsKey(userId))
        {
            clearFlag |= (((int)icon_cacheStatus[userId]) != iconStatus);
        }
        if (clearFlag)
        {
            ClearCache(userId);
        }

        if (icon_savelocal && ExistIconVersionFile(userId))
        {
            var ver = LoadIconVersionDetail(userId);
            // ローカルにあるアイコンのバージョン（操作バージョンではない）とステータスが取得した情報と違えば消す
            if (ver[ICON_FILE_DETAIL_VERSION] != iconVersion || ver[ICON_FILE_DETAIL_STATUS] != iconStatus)
            {
                DeleteIcon(userId);
            }
        }
    }

    /// <summary>
    /// Copies an image file into the icon directory as this user's icon; an empty or missing path
    /// does nothing.
    /// </summary>
    public void SaveIcon(int userId, string filepath)
    {
        if (string.IsNullOrEmpty(filepath) || !File.Exists(filepath))
        {
            return;
        }
        SaveIcon(userId, File.ReadAllBytes(filepath));
    }

    public void SaveIcon(int userId, byte[] data)
    {
        // Overwrites any existing file; GetIconPath creates the directory first if it is missing.
        File.WriteAllBytes(GetIconPath(userId), data);
    }

    private Texture2D LoadIcon(int userId)
    {
        return CreateIcon(File.ReadAllBytes(GetIconPath(userId)));
    }

    /// <summary>
    /// LoadImage decodes the image bytes and resizes the texture to the image's own dimensions,
    /// replacing the 128 x 128 placeholder.
    /// </summary>
    public Texture2D CreateIcon(byte[] data)
    {
        Texture2D ret = new Texture2D(ICON_SIZE, ICON_SIZE, TextureFormat.ARGB32, false);
        ret.Compress(true);
        ret.LoadImage(data);
        return ret;
    }

    /// <summary>
    /// アイコンと共にキャッシュ削除される
    /// </summary>
    public void ClearSelfIcon()
    {
        ClearSelfIcon(selfUserId);
    }

    /// <summary>
    /// Clears the cache and local files for a positive id and forgets selfUserId. initialized is
    /// reset in every case, so the next Init runs again.
    /// </summary>
    public void ClearSelfIcon(int targetUserId)
    {
        if (targetUserId > 0)
        {
            ClearCache(targetUserId);
            DeleteIcon(targetUserId);
            selfUserId = 0;
        }
        initialized = false;
    }

    /// <summary>
    /// File.Delete does not throw for an absent file, so this works when only one of the two files
    /// exists.
    /// </summary>
    private void DeleteIcon(int userId)
    {
        File.Delete(GetIconPath(userId));
        File.Delete(GetIconVersionPath(userId));
    }

    /// <summary>
    /// Builds the icon folder under the save path and creates it on first use, so every path helper
    /// works before any file has been written.
    /// </summary>
    private string GetIconDirectory()
    {
        string dataPath = Utility.getSavePath(string.Empty);
        if (!Directory.Exists(dataPath + ICON_PATH))
        {
            Directory.CreateDirectory(dataPath + ICON_PATH);
        }
        return dataPath + ICON_PATH;
    }

    private string GetIconPath(int userId)
    {
        // User 42 maps to icon_42.png inside the icon directory.
        return GetIconDirectory() + "/icon_" + userId + ".png";
    }

    public bool ExistIcon(int userId)
    {
        return File.Exists(GetIconPath(userId));
    }

    private string LoadIconVersion(int userId)
    {
        return File.ReadAllText(GetIconVersionPath(userId));
    }

    /// <summary>
    /// バージヨンとステータスを返却する
    /// </summary>
    private int[] LoadIconVersionDetail(int userId)
    {
        string iconver = LoadIconVersion(userId);
        // Reads text written by SaveIconVersion: "3,1" gives {3, 1}. int.Parse throws on anything
        // else, and a file without a comma makes list[1] throw.
        string[] list = iconver.Split(new string[]{ "," }, StringSplitOptions.None);
        int ver = int.Parse(list[0]);
        int status = int.Parse(list[1]);
        return new int[] { ver, status };
    }

    public void SaveIconVersion(int userId, int version, int status)
    {
        // Stored as plain text version,status, the format LoadIconVersionDetail reads back.
        string ver = version + "," +status;
        File.WriteAllText(GetIconVersionPath(userId), ver);
    }

    private string GetIconVersionPath(int userId)
    {
        // アイコンファイル内の余分な情報として含めるのは危険なのでアイコンバージョン専用ファイルを管理する
        return GetIconDirectory() + "/iconver_" + userId + ".bytes";
    }

    private bool ExistIconVersionFile(int userId)
    {
        return File.Exists(GetIconVersionPath(userId));
    }

    private DateTime GetIconVersionFileLastAccess(int userId)
    {
        // 本来は最終アクセスが欲しいが環境依存の挙動から最終更新を使用する
        return File.GetLastWriteTime(GetIconVersionPath(userId));
    }

    /*
     * キャッシュ関係
     */

    // キャッシュを定期的にクリアさせる
    private void RefleshCache()
    {
        // Expired keys are collected first because removing from a dictionary while enumerating
        // its keys throws. The own entry is skipped, so it stays cached.
        List<int> targetIcons = new List<int>();
        foreach (var key in icon_cacheTime.Keys)
        {
            if (key == selfUserId)
            {
                continue;
            }
            if ((DateTime.Now - icon_cacheTime[key]).Hours > ICON_CACHE_EXPIRE)
            {
                targetIcons.Add(key);
            }
        }
        foreach (int target in targetIcons)
        {
            ClearCache(target);
        }
    }

    /// <summary>
    /// Clearing first lets Add succeed for an id that is already cached; afterwards all four
    /// dictionaries hold the same key.
    /// </summary>
    private void AddCache(int userId, Texture2D tex2d, DateTime cacheTime, GameConst.ICON_STATUS status, int version)
    {
        ClearCache(userId);
        icon_cache.Add(userId, tex2d);
        icon_cacheTime.Add(userId, cacheTime);
        icon_cacheStatus.Add(userId, status);
        icon_cacheVersion.Add(userId, version);
    }

    private void ClearCache(int userId)
    {
        if (icon_cache != null && icon_cache.ContainsKey(userId))
        {
            icon_cache[userId] = null;
            icon_cache.Remove(userId);
        }
        if (icon_cacheTime != null && icon_cacheTime.ContainsKey(userId))
        {
            icon_cacheTime.Remove(userId);
        }
        if (icon_cacheStatus != null && icon_cacheStatus.ContainsKey(userId))
        {
            icon_cacheStatus.Remove(userId);
        }
        if (icon_cacheVersion != null && icon_cacheVersion.ContainsKey(userId))
        {
            icon_cacheVersion.Remove(userId);
        }
    }

    // ファイルを定期的にクリアさせる
    private void RefleshFile()
    {
        // Scans only the version files. Each old enough file yields a user id, and DeleteIcon
        // removes both that file and the matching icon. Age here is measured from the creation
        // time, while _GetIcon uses the last write time.
        string[] paths = Directory.GetFiles(GetIconDirectory(), "*.bytes");
        List<int> targetIcons = new List<int>();
        foreach (string path in paths)
        {
            if ((DateTime.Now - File.GetCreationTime(path)).Hours > icon_savetime)
            {
                // For a path ending in iconver_42.bytes, the substring from the prefix is
                // "iconver_42.bytes", and removing the prefix and extension leaves "42".
                int pos = path.IndexOf("iconver_");
                int userId = int.Parse(path.Substring(pos).Replace("iconver_", string.Empty).Replace(".bytes", string.Empty));
                DeleteIcon(userId);
            }
        }
    }
}
