/*
 * Plays all game audio through one persistent instance that owns four AudioSources on its
 * GameObject: one for BGM, two for sound effects and one for jingles. Most static calls only
 * record a request, and Update applies the pending requests once per frame, so a call takes effect
 * on the next Update. BGM changes go through _PlayBGM, which either starts the clip at once or
 * runs the CrossFade coroutine. playingBgm holds the target track that CrossFade reads. The
 * delayed variants run PlayDelay on the instance, which then calls the plain variant.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Unity adds an AudioListener next to this component when the component is added in the editor, so
/// the object that carries the sources also carries a listener.
/// </summary>
[RequireComponent(typeof(AudioListener))]
public class SoundManager : MonoBehaviour
{
    // BGM.
    float _volumeBgm = 1.0f;
    /// <summary>
    /// Pending BGM clip, which the next Update consumes and resets to null. Null means no request,
    /// and a later request in the same frame replaces an earlier one.
    /// </summary>
    AudioClip                       requestBgm;
    /// <summary>
    /// Pending jingle, handled like requestBgm: there is one slot, and the last call in a frame
    /// wins.
    /// </summary>
    AudioClip                       requestJingle;
    /// <summary>
    /// Every sound effect queued since the last Update, so several clips requested in one frame all
    /// play. The list is created in Awake, so it exists only on the instance that is kept.
    /// </summary>
    List<AudioClip>                 requestSe;

    /// <summary>
    /// Fade flag from the latest PlayBGM call, read by _PlayBGM when the request is applied. True
    /// forces a CrossFade even when nothing is playing.
    /// </summary>
    bool _fadeBgm;

    /// <summary>
    /// Volume change per second in CrossFade. At 2.5, a fade from 1.0 down to 0 takes about 0.4
    /// seconds, and the fade back up takes as long.
    /// </summary>
    float _fadeSpeed = 2.5f;

    private static SoundManager instance;
    public static SoundManager Instance { get { return instance; } }

    AudioSource sourceBgm{ get; set; }
    public AudioSource sourceSe { get; private set; }
    public AudioSource sourceSe2 { get; private set; }
    public AudioSource sourceJingle { get; private set; }

    public string logPlayOneShot { get; private set; }

    public bool IsBgmPlaying { get { return sourceBgm.isPlaying; } }

    //--------------------------------------------------------------------
    // 初期化.
    //--------------------------------------------------------------------
    void Awake ()
    {
        // The first instance to wake keeps itself and survives scene loads. Any later instance
        // removes its whole GameObject, so only one set of AudioSources exists.
        if(instance == null){
            instance = this;
            DontDestroyOnLoad(gameObject);

            requestSe = new List<AudioClip>();

            // Each source is a separate component on this GameObject, and these properties are the
            // only way the code tells them apart.
            sourceBgm = gameObject.AddComponent<AudioSource>();
            sourceSe = gameObject.AddComponent<AudioSource>();
            sourceSe2 = gameObject.AddComponent<AudioSource>();
            sourceJingle = gameObject.AddComponent<AudioSource>();
        }
        else{
            Destroy(this.gameObject);
        }
    }

    //---------------------------------------------------------------------
     // 更新 リクエストを反映させる
     //---------------------------------------------------------------------
    void Update ()
    {
        // SEのリクエスト
        if( requestSe.Count > 0 )
        {
            // With the SE volume at zero or below, the queued clips are dropped, because the Clear
            // below runs either way.
            if( volumeSe > 0.0f )
            {
                foreach( AudioClip clip in requestSe)
                {
                    // seSourceTarget flips between 1 and 0 for each clip. Starting at 0, the first
                    // clip goes to sourceSe2 and the second to sourceSe, and the next frame
                    // carries on from where this one stopped.
                    seSourceTarget = (seSourceTarget + 1) % 2;

                    if( seSourceTarget % 2 == 0 )
                        sourceSe.PlayOneShot(clip,volumeSe);
                    else
                        sourceSe2.PlayOneShot(clip,volumeSe);
                }
            }
            requestSe.Clear();
        }

        // BGMのリクエスト
        if( requestBgm != null )
        {
            // PlayBGM(null) never reaches this line because of the null check above, so silencing
            // BGM goes through StopBGM.
            _PlayBGM(requestBgm);

            requestBgm = null;
        }

        // ジングルのリクエスト.
        if( requestJingle != null )
        {
            // Jingles play at the SE volume, and they are dropped when that volume is zero or
            // below.
            if( volumeSe > 0.0f ) _PlayOneShot(sourceJingle,requestJingle,volumeSe);

            requestJingle = null;
        }
    }

    //---------------------------------------------------------------------
    // ボリューム - BGM.
    //---------------------------------------------------------------------
    public float volumeBgm
    {
        get { return _volumeBgm; }
        set
        {
            _volumeBgm = value;
            // The new volume reaches the source only while it plays. Otherwise _PlayBGM applies it
            // when the next track starts, and a running CrossFade reads volumeBgm every frame.
            SetVolumeSub(sourceBgm,volumeBgm);
        }
    }

    //---------------------------------------------------------------------
    // ボリューム - SE.
    //---------------------------------------------------------------------
    float _volumeSe = 1.0f;
    /// <summary>
    /// Index of the SE source used last, 0 or 1; Update advances it before each clip.
    /// </summary>
    int seSourceTarget;

    public float volumeSe
    {
        get { return _volumeSe; }
        set
        {
            _volumeSe = value;
            // PlayOneShot on both SE sources takes volumeSe per call, so the sources keep their
            // own volume.
        }
    }

    void SetVolumeSub( AudioSource source , float volume )
    {
        // Null or stopped sources are left unchanged.
        if( source != null && source.isPlaying ) source.volume = volume;
    }

    public static void SetFadeSpeed(float _fadeSpeed)
    {
        // CrossFade reads _fadeSpeed every frame, so a new speed also changes a fade that is
        // already running.
        Instance._fadeSpeed = _fadeSpeed;
    }

    /// <summary>
    /// The track the BGM should end on. It is set as soon as a change is applied, before any fade
    /// finishes, and it is null after StopBGM, which makes CrossFade end in silence.
    /// </summary>
    public AudioClip playingBgm { get; private set; }

    //---------------------------------------------------------------------
    // Se再生.
    //---------------------------------------------------------------------
    public static void PlaySe( AudioClip clip , bool fade = false )
    {
        // なぜかnullが来て落ちてたので回避.
        if(Instance != null && clip != null) Instance.requestSe.Add(clip);
    }

    //---------------------------------------------------------------------
    // Se再生(指定秒数後に再生).
    //---------------------------------------------------------------------
    public static void PlaySe( AudioClip clip , float delay , bool fade = false )
    {
        if(Instance != null)
        {
            // The method group binds to the two-argument PlaySe, so after the delay the clip is
            // queued like a direct call and plays on the following Update.
            Instance.StartCoroutine(PlayDelay(PlaySe,clip,delay,fade));
        }
    }
    
    //---------------------------------------------------------------------
    // ジングル再生.
    //---------------------------------------------------------------------
    public static void PlayJingle( AudioClip clip , bool fade = false )
    {
        // A null clip clears a pending jingle request, because Update skips an empty slot.
        if(Instance != null) Instance.requestJingle = clip;
    }

    //---------------------------------------------------------------------
    // ジングル再生(指定秒数後に再生).
    //---------------------------------------------------------------------
    public static void PlayJingle( AudioClip clip , float delay , bool fade = false )
    {
        if(Instance != null)
        {
            Instance.StartCoroutine(PlayDelay(PlayJingle,clip,delay,fade));
        }
    }

    //---------------------------------------------------------------------
    // サウンドの再生.
    //---------------------------------------------------------------------
    void _PlayOneShot( AudioSource source , AudioClip clip , float volume )
    {
        // Returning before the source is touched means a jingle that is already playing keeps
        // playing when the volume is zero or below.
        if( volume <= 0.0f ) return;

        if( source.isPlaying ) source.Stop();

        // Only the jingle path calls this method, so logPlayOneShot names the last jingle, not the
        // last sound effect.
        logPlayOneShot = clip.name;

        source.PlayOneShot(clip,volume);
    }

    //---------------------------------------------------------------------
    // BGMを再生.
    //---------------------------------------------------------------------
    public static void PlayBGM( AudioClip clip , bool fade = false )
    {
        if(Instance != null)
        {
            // Both fields are overwritten together, so the fade flag of the last call in a frame
            // goes with that call's clip.
            Instance._fadeBgm = fade;
            Instance.requestBgm = clip;
        }
    }

    //---------------------------------------------------------------------
    // BGMを再生(指定秒数後に再生).
    //---------------------------------------------------------------------
    public static void PlayBGM( AudioClip clip , float delay , bool fade = false )
    {
        if(Instance != null) Instance.StartCoroutine(PlayDelay(PlayBGM,clip,delay,fade));
    }

    //---------------------------------------------------------------------
    // BGMの内部処理.
    //---------------------------------------------------------------------
    void _PlayBGM( AudioClip clip )
    {
        // A request for the track that is already wanted does nothing, whether it is the same clip
        // object or another clip with the same name.
        if(playingBgm == clip) return;
        if(playingBgm != null && clip != null && clip.name.CompareTo(playingBgm.name) == 0) return;

        // This is set before the fade starts, because CrossFade reads playingBgm only after it has
        // faded out the old track.
        playingBgm = clip;

        // クロスフェード.
        if(sourceBgm.isPlaying || _fadeBgm)
        {
            // Stopping by name ends a fade that is already running. The new fade starts from the
            // source's current volume, so the level does not jump. The string form is needed
            // because a name stops only coroutines that were started by name.
            StopCoroutine("CrossFade");
            StartCoroutine("CrossFade");
        }
        else
        {
            // Nothing is playing and no fade was asked for, so the track starts at once at the
            // full BGM volume and loops.
            sourceBgm.clip = clip;
            sourceBgm.volume = volumeBgm;
            sourceBgm.loop = true;
            sourceBgm.Play();
        }
    }

    //---------------------------------------------------------------------
    // CrossFade.
    //---------------------------------------------------------------------
    IEnumerator CrossFade()
    {
        // Starting from the source's current volume lets a restarted fade carry on from where the
        // interrupted one left off.
        float volume = sourceBgm.volume;

        if(sourceBgm.isPlaying)
        {
            while(volume > 0.0f)
            {
                sourceBgm.volume = volume;

                // At 60 frames per second and speed 2.5, each step is about 0.042, so a fade from
                // 1.0 lasts about 24 frames.
                volume -= Time.deltaTime * _fadeSpeed;
                yield return null;
            }

            sourceBgm.Stop();

            yield return null;
        }

        // Reached after StopBGM with fading, which leaves the source stopped with its clip still
        // assigned.
        if(playingBgm == null) yield break;

        sourceBgm.clip = playingBgm;
        // The new track always starts at zero and rises, even when nothing was playing before.
        sourceBgm.volume = volume = 0.0f;
        sourceBgm.loop = true;
        sourceBgm.Play();

        yield return null;

        // volumeBgm is read every frame, so the fade-in follows volume changes made during it.
        // When volumeBgm is 0, the loop is skipped.
        while(volume < volumeBgm)
        {
            sourceBgm.volume = volume;

            volume += Time.deltaTime * _fadeSpeed;
            yield return null;
        }

        // The loop can exit one step short of the target, so the exact volume is set at the end.
        sourceBgm.volume = volumeBgm;
    }

    //--------------------------------------------------------------------
    // BGMを停止.
    //--------------------------------------------------------------------
    public static void StopBGM( bool fade = true )
    {
        // A BGM request queued earlier in the same frame is not cleared here, so that track still
        // starts on the next Update.
        if(Instance != null) Instance._StopBGM(fade);
    }
    void _StopBGM( bool fade )
    {
        // Cleared first, so any CrossFade that reaches its fade-in check afterwards ends in
        // silence instead of starting a track.
        playingBgm = null;

        if(sourceBgm == null) return;
        if( sourceBgm.isPlaying )
        {
            if( fade )
            {
                StopCoroutine("CrossFade");
                StartCoroutine("CrossFade");
            }
            else
            {
                // Stopping without a fade also detaches the clip, while the faded path leaves the
                // clip assigned.
                sourceBgm.Stop();
                sourceBgm.clip = null;
            }
        }
    }

    //--------------------------------------------------------------------
    // ジングルを停止.
    //--------------------------------------------------------------------
    public static void StopJG()
    {
        if(Instance != null) Instance._StopJG();
    }
    void _StopJG()
    {
        if(sourceJingle == null) return;
        if( sourceJingle.isPlaying )
        {
            sourceJingle.Stop();
            sourceJingle.clip = null;
        }
    }

    //--------------------------------------------------------------------
    // 指定の秒数後に処理.
    //--------------------------------------------------------------------
    static IEnumerator PlayDelay( System.Action<AudioClip,bool> play , AudioClip clip , float delay , bool fade )
    {
        // WaitForSeconds runs on scaled time, so Time.timeScale stretches the delay. The callback
        // never runs if the GameObject is destroyed or deactivated first.
        yield return new WaitForSeconds(delay);
        play(clip,fade);
    }

    /**
     * BGMのピッチ(再生速度)を変更する.
     */
    public static void PitchBGM( float rate = 1.0f )
    {
        // Only the BGM source changes. 1.0 is normal speed, and the value stays across track
        // changes until it is set again.
        instance.sourceBgm.pitch = rate;
    }
}
