/*
 * Caches textures and audio clips loaded from asset bundle files, keyed first by bundle name and
 * then by each asset's own name. Bundles come from the persistent data folder, and sounds can also
 * come from StreamingAssets. Every load opens the bundle, adds each non-null asset through
 * AddTexture or AddSound, and then calls Unload(false), so the cached assets stay usable after the
 * bundle is gone. The Get methods check the cache first and read the file only on a miss. The
 * Unload methods free cached assets with Resources.UnloadAsset and drop their entries. Sound loads
 * and unloads of the two log bundle names also add timestamped steps to the log lists.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Keeps the downloaded asset bundles under the app's data folder, and holds the textures and
/// sounds loaded from them by bundle name and asset name.
/// </summary>
public class AssetBundleManager : SingletonMonoBehaviour<AssetBundleManager>
{
    /// <summary>
    /// getBasePath appends this to persistentDataPath, so the returned path ends in a slash and
    /// callers append a bare file name.
    /// </summary>
    private const string BUNDLE_DIRECTORY = "/assetbundle/";

    /// <summary>
    /// AddSoundLog records steps only for these two bundle names and ignores all others.
    /// </summary>
    private const string LOG_BUNDLE_VOTE = "bgm_room_vote";
    private const string LOG_BUNDLE_MATCHING = "bgm_room_matching";

    /// <summary>
    /// Load steps of the vote and matching BGM bundles, attached to an error report that names them.
    /// </summary>
    public List<string> tmpVoteLogs = new List<string>();
    /// <summary>
    /// Nothing here clears either list, so each logged step adds one entry.
    /// </summary>
    public List<string> tmpMatchingLogs = new List<string>();

    /// <summary>
    /// The inner key is the asset's own name (tex.name), not the name a caller asked for, so
    /// HaveTexture finds a loaded texture only when texName matches that name.
    /// </summary>
    private Dictionary<string, Dictionary<string, Texture>> textureList = new Dictionary<string, Dictionary<string, Texture>>();
    private Dictionary<string, Dictionary<string, AudioClip>> soundList = new Dictionary<string, Dictionary<string, AudioClip>>();

    /// <summary>
    /// ダウンロードしたAssetBundleの保存先(末尾スラッシュ付き)
    /// </summary>
    public string getBasePath()
    {
        // This runs on every path lookup, so the folder is created on first use, even by an
        // ExistLocal check.
        string path = Application.persistentDataPath + BUNDLE_DIRECTORY;

        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
        return path;
    }

    /// <summary>
    /// ダウンロードしたAssetBundleを保存する
    /// </summary>
    public void SaveLocal(string filename, byte[] data)
    {
        try
        {
            // WriteAllBytes replaces any existing file with the same name.
            File.WriteAllBytes(getBasePath() + filename, data);
        }
        catch (Exception e)
        {
            // The caller checks ExistLocal afterwards and offers a retry.
            Debug.LogWarning("SaveLocal " + filename + " : " + e.Message);
        }
    }

    public bool ExistLocal(string filename)
    {
        return File.Exists(getBasePath() + filename);
    }

    //--------------------------------------------
    // Texture
    //--------------------------------------------
    public bool HaveTexture(string bundleName, string texName)
    {
        // Both checks are needed because a bundle entry can remain after UnloadTexture has removed
        // one texture from it.
        return textureList.ContainsKey(bundleName) && textureList[bundleName].ContainsKey(texName);
    }

    /// <summary>
    /// 『同期ロード』ロード済みでなければバンドルから1枚読み込んで返す
    /// </summary>
    public Texture GetTexture(string bundleName, string texName)
    {
        if (HaveTexture(bundleName, texName))
        {
            return textureList[bundleName][texName];
        }

        // LoadFromFile reads the file on the calling frame and returns null when the bundle cannot
        // be opened, so nothing is cached in that case.
        AssetBundle bundle = AssetBundle.LoadFromFile(getBasePath() + bundleName);
        if (bundle == null)
        {
            return null;
        }
        // If the bundle has no texture named texName, tex is null, AddTexture ignores it, and the
        // caller gets null.
        Texture tex = bundle.LoadAsset<Texture>(texName);
        // Unload(false) releases the bundle but keeps the assets already loaded from it, so the
        // cached texture stays valid.
        bundle.Unload(false);

        AddTexture(bundleName, tex);
        return tex;
    }

    /// <summary>
    /// 『ローカル非同期』バンドルから1枚読み込む。callFromが消えたら中断する。finishActionは必ず呼ぶ。
    /// </summary>
    public IEnumerator GetTextureAsync(string bundleName, string texName, int id, GameObject callFrom, Action<int, Texture> endAction, Action finishAction)
    {
        // On a cache hit nothing yields, so endAction and finishAction both run inside the
        // StartCoroutine call that starts this.
        if (!HaveTexture(bundleName, texName))
        {
            AssetBundleCreateRequest bundleRequest = AssetBundle.LoadFromFileAsync(getBasePath() + bundleName);
            yield return bundleRequest;

            AssetBundle bundle = bundleRequest.assetBundle;
            // If the caller was destroyed while the bundle loaded, the asset load is skipped, but
            // finishAction still runs so the caller's bookkeeping can complete.
            if (bundle == null || IsGone(callFrom))
            {
                if (bundle != null)
                {
                    bundle.Unload(false);
                }
                if (finishAction != null) finishAction();
                yield break;
            }

            AssetBundleRequest assetRequest = bundle.LoadAssetAsync<Texture>(texName);
            yield return assetRequest;

            // The texture is cached before the second IsGone check, so a later request hits the
            // cache even if this caller has gone.
            AddTexture(bundleName, assetRequest.asset as Texture);
            bundle.Unload(false);

            if (IsGone(callFrom))
            {
                if (finishAction != null) finishAction();
                yield break;
            }
        }

        // Checking the cache again covers an asset that loaded as null: endAction is skipped, but
        // finishAction still runs.
        if (endAction != null && HaveTexture(bundleName, texName))
        {
            endAction(id, textureList[bundleName][texName]);
        }
        if (finishAction != null) finishAction();
    }

    /// <summary>
    /// 『ローカル非同期』バンドル内の全テクスチャを読み込む
    /// </summary>
    public IEnumerator LoadTexture(string bundleName)
    {
        AssetBundleCreateRequest bundleRequest = AssetBundle.LoadFromFileAsync(getBasePath() + bundleName);
        yield return bundleRequest;

        AssetBundle bundle = bundleRequest.assetBundle;
        if (bundle == null)
        {
            yield break;
        }

        // Each texture in the bundle is keyed by its own name, so two textures with the same name
        // leave only the last one cached.
        AssetBundleRequest assetRequest = bundle.LoadAllAssetsAsync<Texture>();
        yield return assetRequest;

        if (assetRequest.allAssets != null)
        {
            foreach (UnityEngine.Object asset in assetRequest.allAssets)
            {
                AddTexture(bundleName, asset as Texture);
            }
        }
        bundle.Unload(false);
    }

    public void UnloadTexture(string bundleName, string texName)
    {
        if (!HaveTexture(bundleName, texName))
        {
            return;
        }
        // Removing the entry after freeing the texture makes HaveTexture return false, so the next
        // Get reloads it from the file.
        Resources.UnloadAsset(textureList[bundleName][texName]);
        textureList[bundleName].Remove(texName);
    }

    public void UnloadTextureList(string bundleName)
    {
        if (!textureList.ContainsKey(bundleName))
        {
            return;
        }
        foreach (Texture tex in textureList[bundleName].Values)
        {
            Resources.UnloadAsset(tex);
        }
        textureList.Remove(bundleName);
    }

    public void UnloadTextureAll()
    {
        // The keys are copied because UnloadTextureList removes entries from textureList, and
        // changing a dictionary while enumerating it throws.
        foreach (string bundleName in new List<string>(textureList.Keys))
        {
            UnloadTextureList(bundleName);
        }
        textureList.Clear();
    }

    private void AddTexture(string bundleName, Texture tex)
    {
        if (tex == null)
        {
            return;
        }
        if (!textureList.ContainsKey(bundleName))
        {
            textureList.Add(bundleName, new Dictionary<string, Texture>());
        }
        // The indexer replaces an earlier asset with the same name, where Add would throw.
        textureList[bundleName][tex.name] = tex;
    }

    //--------------------------------------------
    // Sound
    //--------------------------------------------
    public bool HaveSound(string bundleName, string soundName)
    {
        return soundList.ContainsKey(bundleName) && soundList[bundleName].ContainsKey(soundName);
    }

    /// <summary>
    /// 『同期ロード』ロード済みでなければバンドルから1つ読み込んで返す
    /// </summary>
    public AudioClip GetSound(string bundleName, string soundName)
    {
        if (HaveSound(bundleName, soundName))
        {
            return soundList[bundleName][soundName];
        }

        AssetBundle bundle = AssetBundle.LoadFromFile(getBasePath() + bundleName);
        if (bundle == null)
        {
            return null;
        }
        AudioClip clip = bundle.LoadAsset<AudioClip>(soundName);
        bundle.Unload(false);

        AddSound(bundleName, clip);
        return clip;
    }

    /// <summary>
    /// 『ローカル非同期』バンドルから1つ読み込む。finishActionは必ず呼ぶ。
    /// </summary>
    public IEnumerator GetSoundAsync(string bundleName, string soundName, Action<AudioClip> endAction, Action finishAction)
    {
        if (!HaveSound(bundleName, soundName))
        {
            AssetBundleCreateRequest bundleRequest = AssetBundle.LoadFromFileAsync(getBasePath() + bundleName);
            yield return bundleRequest;

            AssetBundle bundle = bundleRequest.assetBundle;
            if (bundle == null)
            {
                if (finishAction != null) finishAction();
                yield break;
            }

            AssetBundleRequest assetRequest = bundle.LoadAssetAsync<AudioClip>(soundName);
            yield return assetRequest;

            // A null asset is ignored by AddSound, and the bundle is still unloaded afterwards.
            AddSound(bundleName, assetRequest.asset as AudioClip);
            bundle.Unload(false);
        }

        // If the clip loaded as null, endAction is skipped, but finishAction still runs.
        if (endAction != null && HaveSound(bundleName, soundName))
        {
            endAction(soundList[bundleName][soundName]);
        }
        if (finishAction != null) finishAction();
    }

    /// <summary>
    /// 『ローカル非同期』ダウンロード済みバンドル内の全サウンドを読み込む
    /// </summary>
    public IEnumerator LoadSound(string bundleName)
    {
        // The two public loaders differ only in the file path, so both fill the same cache entry
        // under bundleName.
        return _LoadSound(bundleName, getBasePath() + bundleName);
    }

    /// <summary>
    /// 『ローカル非同期』アプリ同梱(StreamingAssets)のバンドル内の全サウンドを読み込む
    /// </summary>
    public IEnumerator LoadSoundFromStreamingAssets(string bundleName)
    {
        return _LoadSound(bundleName, Application.streamingAssetsPath + "/" + bundleName);
    }

    private IEnumerator _LoadSound(string bundleName, string path)
    {
        // Only the vote and matching BGM bundles leave these entries; AddSoundLog ignores other
        // names.
        AddSoundLog(bundleName, "load start " + path);

        AssetBundleCreateRequest bundleRequest = AssetBundle.LoadFromFileAsync(path);
        yield return bundleRequest;

        AssetBundle bundle = bundleRequest.assetBundle;
        if (bundle == null)
        {
            AddSoundLog(bundleName, "bundle null");
            yield break;
        }

        AssetBundleRequest assetRequest = bundle.LoadAllAssetsAsync<AudioClip>();
        yield return assetRequest;

        if (assetRequest.allAssets != null)
        {
            foreach (UnityEngine.Object asset in assetRequest.allAssets)
            {
                AddSound(bundleName, asset as AudioClip);
            }
        }
        bundle.Unload(false);

        // The count covers every clip cached under the bundle, including earlier ones. For
        // example, a bundle with no clips and no prior entry logs "load end 0".
        AddSoundLog(bundleName, "load end " + (soundList.ContainsKey(bundleName) ? soundList[bundleName].Count : 0));
    }

    public void UnloadSoundList(string bundleName)
    {
        if (!soundList.ContainsKey(bundleName))
        {
            return;
        }
        foreach (AudioClip clip in soundList[bundleName].Values)
        {
            Resources.UnloadAsset(clip);
        }
        soundList.Remove(bundleName);
        AddSoundLog(bundleName, "unload");
    }

    public void UnloadSoundAll()
    {
        // The keys are copied for the same reason as in UnloadTextureAll: UnloadSoundList removes
        // entries during the loop.
        foreach (string bundleName in new List<string>(soundList.Keys))
        {
            UnloadSoundList(bundleName);
        }
        soundList.Clear();
    }

    private void AddSound(string bundleName, AudioClip clip)
    {
        if (clip == null)
        {
            return;
        }
        if (!soundList.ContainsKey(bundleName))
        {
            soundList.Add(bundleName, new Dictionary<string, AudioClip>());
        }
        // A clip whose name is already cached replaces the earlier one.
        soundList[bundleName][clip.name] = clip;
    }

    private void AddSoundLog(string bundleName, string log)
    {
        if (bundleName == LOG_BUNDLE_VOTE)
        {
            // Time.time gives the seconds since the app started, so the entries show the order and
            // timing of the steps.
            tmpVoteLogs.Add(Time.time + " " + bundleName + " " + log);
        }
        else if (bundleName == LOG_BUNDLE_MATCHING)
        {
            tmpMatchingLogs.Add(Time.time + " " + bundleName + " " + log);
        }
    }

    /// <summary>
    /// 呼び出し元が指定されていて、既に破棄されている
    /// </summary>
    private static bool IsGone(GameObject callFrom)
    {
        // ReferenceEquals tells an argument that was never given apart from one that was
        // destroyed, which Unity's == also reports as null. Passing null gives false, so loading
        // goes on; passing an object destroyed since the call gives true.
        return !ReferenceEquals(callFrom, null) && callFrom == null;
    }
}
