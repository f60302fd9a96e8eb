/*
 * Loads and plays music and sound effects by a group name and a clip name, getting clips from an
 * asset bundle or falling back to bundled Resources. Only clips loaded from Resources are cached,
 * and the Clean methods unload them; bundle clips are left to the bundle manager. When no clip is
 * found, nothing plays.
 */
using System.Collections.Generic;
using UnityEngine;

public class JrSoundManager : SingletonMonoBehaviour<JrSoundManager> {
    /// <summary>
    /// Constants come in pairs: an AST_ name is a sound-bundle group and the matching name without
    /// the prefix is a clip inside it.
    /// </summary>
    public const string AST_SND_ROOM_BGM_MATCHING = "bgm_room_matching";
    public const string ROOM_BGM_MATCHING = "se_wind02";
    public const string AST_SND_ROOM_BGM_DAY = "bgm_room_day";
    public const string ROOM_BGM_DAY = "bgm02";
    public const string AST_SND_ROOM_BGM_VOTE = "bgm_room_vote";
    public const string ROOM_BGM_VOTE = "bgm05";
    public const string AST_SND_ROOM_BGM_NIGHT = "bgm_room_night";
    public const string ROOM_BGM_NIGHT = "bgm06";
    public const string AST_SND_ROOM_SE_COMMENT = "snd_room_comment";
    public const string AST_SND_ROOM_JG_RESULT = "snd_room_result";
    public const string ROOM_JG_RESULT_OPENCARD = "jin_open";
    public const string ROOM_JG_RESULT_VILLAGE = "jin_win_human";
    public const string ROOM_JG_RESULT_WOLF = "se_wolf_delay_eco";
    public const string ROOM_JG_RESULT_OTHER = "jin_win_another";
    public const string ROOM_JG_RESULT_DRAW = "jin_annihilation";
    /// <summary>
    /// Cache of clips loaded from Resources, keyed by clip name alone.
    /// </summary>
    private Dictionary<string, AudioClip> loadedSoundsInResources = new Dictionary<string, AudioClip>();

    public JrSoundManager() {
    }

    public void PlayBgm(string soundGroupName, string soundName, float delay = 0f, bool fade = false) {
        AudioClip clip = GetSoundFile(soundGroupName, soundName);
        if (clip != null) {
            SoundManager.PlayBGM(clip, delay, fade);
        }
    }

    public void PlaySe(string soundGroupName, string soundName, float delay = 0f, bool fade = false) {
        AudioClip clip = GetSoundFile(soundGroupName, soundName);
        if (clip != null) {
            SoundManager.PlaySe(clip, delay, fade);
        }
    }

    /// <summary>
    /// Lookup order is the cache, then the asset bundle, then Resources at "group/name". Because
    /// the cache key ignores the group, a cached "bgm02" is returned for any group asked for it.
    /// Bundle hits are not cached, and a miss everywhere returns null.
    /// </summary>
    private AudioClip GetSoundFile(string soundGroupName, string soundName) {
        if (loadedSoundsInResources.ContainsKey(soundName)) {
            return loadedSoundsInResources[soundName];
        }
        if (SingletonMonoBehaviour<AssetBundleManager>.instance.HaveSound(soundGroupName, soundName)) {
            return SingletonMonoBehaviour<AssetBundleManager>.instance.GetSound(soundGroupName, soundName);
        }
        AudioClip clip = Resources.Load<AudioClip>(soundGroupName + "/" + soundName);
        if (clip != null) {
            loadedSoundsInResources.Add(soundName, clip);
            return clip;
        }
        return null;
    }

    public void CleanFile(string soundName) {
        if (loadedSoundsInResources.ContainsKey(soundName)) {
            Resources.UnloadAsset(loadedSoundsInResources[soundName]);
            loadedSoundsInResources[soundName] = null;
            loadedSoundsInResources.Remove(soundName);
        }
    }

    public void CleanAll() {
        // The keys are copied first because assigning an entry while enumerating the live key
        // collection would invalidate the enumerator.
        foreach (string key in new List<string>(loadedSoundsInResources.Keys)) {
            Resources.UnloadAsset(loadedSoundsInResources[key]);
            loadedSoundsInResources[key] = null;
        }
        loadedSoundsInResources.Clear();
    }

    /// <summary>
    /// Releases the Resources clips when the singleton is destroyed.
    /// </summary>
    private void OnDestroy() {
        CleanAll();
    }
}
