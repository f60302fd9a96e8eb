/*
 * Plays the end-of-game result presentation using NGUI widgets, an Animator and three particle
 * roots. Each public win or draw coroutine sets the role texture, frame and result text, plays an
 * animator state, turns on one particle root and a sound, then waits on animWait, which only
 * AnimEnd clears. WinFox, WinKoibito and WinZombie(false) go through _WinOther instead: it stores
 * a group number in groupPeekChange, and AnimPeek later reads that number to swap the display
 * partway through the animation. FadeOut and End tear the display down afterwards. Every sequence
 * shares animWait and the same widgets.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class StageResult : MonoBehaviour
{
    [SerializeField] private Transform all                = null;
    [SerializeField] private Animator animator            = null;
    [SerializeField] private Animator peke                = null;
    [SerializeField] private UITexture common_texRole     = null;
    [SerializeField] private UITexture common_texFrameL   = null;
    [SerializeField] private UITexture common_texFrameR   = null;
    [SerializeField] private Transform textAll            = null;
    [SerializeField] private Transform win                = null;
    [SerializeField] private UISprite winText             = null;
    private const string WINTEXT_SHIMIN                   = "txt_win_shimin";
    private const string WINTEXT_JINRO                    = "txt_win_jinro";
    private const string WINTEXT_YOKO                     = "txt_win_yoko";
    private const string WINTEXT_KOIBITO                  = "txt_win_koibito";
    private const string WINTEXT_ZONBI                    = "txt_win_zonbi";
    [SerializeField] private Transform addWin             = null;
    [SerializeField] private UISprite addWinText          = null;
    private const string ADDWINTEXT_TERUTERU              = "txt_win_teruteru";
    private const string ADDWINTEXT_KOUMORI               = "txt_win_koumoriotoko";
    private const string ADDWINTEXT_BUTAOTOKO             = "txt_win_butaotoko";
    private const string ADDWINTEXT_JYUNKYOSYA            = "txt_win_junkyosya";
    private const string ADDWINTEXT_SANTA                 = "txt_win_santa";
    [SerializeField] private UISprite vil_addLight1       = null;
    [SerializeField] private UISprite vil_addLight2       = null;
    [SerializeField] private Transform vil_addParticle    = null;
    /// <summary>
    /// Filled once in Start from all three particle roots. StartEffects and FadeOut toggle emission
    /// on every entry, whichever root is active.
    /// </summary>
    private List<ParticleSystem> effectParticles          = new List<ParticleSystem>();
    /// <summary>
    /// Start value read by the WinVillage light tween. The tween's setter never writes back to it,
    /// so it stays 0.
    /// </summary>
    private float enumParam                               = 0.0f;
    /// <summary>
    /// Set when the light tween starts and cleared by its OnComplete, so WinVillage can wait for
    /// the full 1.5 s fade.
    /// </summary>
    private bool enumWait                                 = false;
    public float test                                     = 0.5f;
    public float test2                                    = 0.5f;
    /// <summary>
    /// Raised by each sequence before it plays an animator state and cleared only by AnimEnd. Every
    /// wait loop in this class spins on it.
    /// </summary>
    private bool animWait                                 = false;
    [SerializeField] private Transform wolf_addParticle   = null;
    [SerializeField] private Transform other_addParticle  = null;
    [SerializeField] private Transform draw               = null;
    [SerializeField] private AudioClip se_peke            = null;
    [SerializeField] private Texture texFrameShimin       = null;
    [SerializeField] private Texture texFrameJinro        = null;
    [SerializeField] private Texture texFrameYoko         = null;
    [SerializeField] private Texture texFrameKoibito      = null;
    [SerializeField] private Texture texFrameZombie       = null;
    [SerializeField] private Texture texFrameSonota       = null;
    /// <summary>
    /// Group number stored by _WinOther (3, 4 or 5). AnimPeek consumes it once and then resets it
    /// to 0.
    /// </summary>
    private int groupPeekChange                           = 0;
    private string framePeekChange                        = string.Empty;
    private string winTextPeekChange                      = string.Empty;


    private void Start()
    {
        // Collected once here, so particle systems added under these roots later are not toggled
        // by StartEffects or FadeOut.
        effectParticles.AddRange(vil_addParticle.GetComponentsInChildren<ParticleSystem>());
        effectParticles.AddRange(wolf_addParticle.GetComponentsInChildren<ParticleSystem>());
        effectParticles.AddRange(other_addParticle.GetComponentsInChildren<ParticleSystem>());
    }


    /// <summary>
    /// Both side frames share one texture, and MakePixelPerfect resizes each widget to that
    /// texture's size.
    /// </summary>
    private void SetFrame(Texture tex)
    {
        common_texFrameL.mainTexture = tex;
        common_texFrameL.MakePixelPerfect();

        common_texFrameR.mainTexture = tex;
        common_texFrameR.MakePixelPerfect();
    }


    /// <summary>
    /// Shows the main result text and hides the extra-winner text. The sprite is sized to its
    /// native pixels and then shown at twice that scale.
    /// </summary>
    private void SetWinText(string spriteName)
    {
        win.gameObject.SetActive(true);
        addWin.gameObject.SetActive(false);

        winText.spriteName = spriteName;
        winText.MakePixelPerfect();
        winText.transform.localScale = new Vector3(2.0f, 2.0f, 1.0f);
    }


    /// <summary>
    /// Mirror of SetWinText: it shows the extra-winner text and hides the main one, so only one
    /// text block is visible at a time.
    /// </summary>
    private void SetAddWinText(string spriteName)
    {
        win.gameObject.SetActive(false);
        addWin.gameObject.SetActive(true);

        addWinText.spriteName = spriteName;
        addWinText.MakePixelPerfect();
        addWinText.transform.localScale = new Vector3(2.0f, 2.0f, 1.0f);
    }


    /// <summary>
    /// Shows character 1 with texFrameShimin and WINTEXT_SHIMIN, then adds the village lights and
    /// particles half a second into the win state.
    /// </summary>
    public IEnumerator WinVillage()
    {
        common_texRole.mainTexture = JrAssetBundleManager.Instance.GetCharacterTexture(1);
        SetFrame(texFrameShimin);
        SetWinText(WINTEXT_SHIMIN);
        all.gameObject.SetActive(true);
        // Raised before Play, so the wait loop below holds until AnimEnd reports that the state
        // has finished.
        animWait = true;
        animator.Play("Base Layer.StageResult_win");
        yield return new WaitForSeconds(0.5f);
        StartEffects();
        enumParam = 0.0f;
        vil_addLight1.alpha = enumParam;
        vil_addLight2.alpha = enumParam;
        vil_addParticle.gameObject.SetActive(true);
        vil_addLight1.enabled = true;
        vil_addLight2.enabled = true;
        // Fades both light sprites up over 1.5 s. The setter halves the tween value, so alpha ends
        // at 0.5 rather than 1.
        DOTween.To(() => { return enumParam; }, (p) => { vil_addLight1.alpha = p * 0.5f; vil_addLight2.alpha = p * 0.5f; }, 1.0f, 1.5f).OnComplete(() => { enumWait = false; });
        enumWait = true;
        // Timed from the tween's start: the sound plays 0.75 s into the 1.5 s light fade, and the
        // enumWait loop then covers the remaining 0.75 s.
        yield return new WaitForSeconds(0.75f);
        SingletonMonoBehaviour<JrSoundManager>.Instance.PlaySe("snd_room_result", "jin_win_human");
        // Both waits are needed because the light tween and the animator state finish
        // independently of each other.
        while (enumWait)
        {
            yield return null;
        }
        while (animWait)
        {
            yield return null;
        }
        // Holds the final frame for 1 s before returning the animator to its default state.
        yield return new WaitForSeconds(1.0f);
        animator.Play("Base Layer.Default");
    }


    /// <summary>
    /// Same opening as WinVillage but without the light fade. The sound plays 1.5 s into the state,
    /// and a fixed 1 s pause comes before the animWait loop.
    /// </summary>
    public IEnumerator WinWolf()
    {
        common_texRole.mainTexture = JrAssetBundleManager.Instance.GetCharacterTexture(2);
        SetFrame(texFrameJinro);
        SetWinText(WINTEXT_JINRO);
        all.gameObject.SetActive(true);
        animWait = true;
        animator.Play("Base Layer.StageResult_win");
        yield return new WaitForSeconds(0.5f);
        StartEffects();
        wolf_addParticle.gameObject.SetActive(true);
        yield return new WaitForSeconds(1.0f);
        SingletonMonoBehaviour<JrSoundManager>.Instance.PlaySe("snd_room_result", "se_wolf_delay_eco");
        yield return new WaitForSeconds(1.0f);
        while (animWait)
        {
            yield return null;
        }
        yield return new WaitForSeconds(1.0f);
        animator.Play("Base Layer.Default");
    }


    /// <summary>
    /// Unlike the win sequences, this shows only the draw object; all, the role texture and the
    /// particles are left untouched.
    /// </summary>
    public IEnumerator Draw()
    {
        draw.gameObject.SetActive(true);
        animWait = true;
        animator.Play("Base Layer.StageResult_draw");
        SingletonMonoBehaviour<JrSoundManager>.Instance.PlaySe("snd_room_result", "jin_annihilation");
        while (animWait)
        {
            yield return null;
        }
        yield return new WaitForSeconds(1.0f);
        animator.Play("Base Layer.Default");
    }


    public IEnumerator WinFox()
    {
        yield return StartCoroutine(_WinOther(3));
    }


    public IEnumerator WinKoibito()
    {
        yield return StartCoroutine(_WinOther(4));
    }


    /// <summary>
    /// With onlyWin true the WINTEXT_ZONBI result is shown directly, as WinWolf does; with false it
    /// goes through _WinOther and appears as group 5 after the reveal.
    /// </summary>
    public IEnumerator WinZombie(bool onlyWin)
    {
        if (!onlyWin)
        {
            yield return StartCoroutine(_WinOther(5));
        }
        else
        {
            common_texRole.mainTexture = JrAssetBundleManager.Instance.GetCharacterTexture(42);
            SetFrame(texFrameZombie);
            SetWinText(WINTEXT_ZONBI);
            all.gameObject.SetActive(true);
            animWait = true;
            animator.Play("Base Layer.StageResult_win");
            yield return new WaitForSeconds(0.5f);
            StartEffects();
            other_addParticle.gameObject.SetActive(true);
            yield return new WaitForSeconds(0.5f);
            SingletonMonoBehaviour<JrSoundManager>.Instance.PlaySe("snd_room_result", "jin_win_another");
            yield return new WaitForSeconds(1.0f);
            while (animWait)
            {
                yield return null;
            }
            yield return new WaitForSeconds(1.0f);
            animator.Play("Base Layer.Default");
        }
    }


    /// <summary>
    /// winGroup is stored for AnimPeek, so the role, frame and text are filled in by that callback
    /// during StageResult_win_gyakuten rather than here.
    /// </summary>
    private IEnumerator _WinOther(int winGroup)
    {
        groupPeekChange = winGroup;
        // Waits the full length of the peke animation before the win state starts.
        yield return StartCoroutine(Peke());
        animWait = true;
        animator.Play("Base Layer.StageResult_win_gyakuten");
        yield return new WaitForSeconds(1.0f);
        SingletonMonoBehaviour<JrSoundManager>.Instance.PlaySe("snd_room_result", "jin_win_another");
        yield return new WaitForSeconds(1.0f);
        while (animWait)
        {
            yield return null;
        }
        // Holds for 2 s, longer than the 1 s hold used by WinVillage and WinWolf.
        yield return new WaitForSeconds(2.0f);
        animator.Play("Base Layer.Default");
    }


    public IEnumerator AddWin(int charaId)
    {
        common_texRole.mainTexture = JrAssetBundleManager.Instance.GetCharacterTexture(charaId);
        SetFrame(texFrameSonota);
        // An unmatched id, for example 20, sets no sprite, so the text objects and sprite name
        // from the previous call remain.
        if (charaId == 12)
        {
            SetAddWinText(ADDWINTEXT_TERUTERU);
        }
        else if (charaId == 15)
        {
            SetAddWinText(ADDWINTEXT_KOUMORI);
        }
        else if (charaId == 13)
        {
            SetAddWinText(ADDWINTEXT_BUTAOTOKO);
        }
        else if (charaId == 14)
        {
            SetAddWinText(ADDWINTEXT_JYUNKYOSYA);
        }
        else if (charaId == 43)
        {
            SetAddWinText(ADDWINTEXT_SANTA);
        }
        all.gameObject.SetActive(true);
        animWait = true;
        animator.Play("Base Layer.StageResult_win");
        yield return new WaitForSeconds(0.5f);
        StartEffects();
        other_addParticle.gameObject.SetActive(true);
        yield return new WaitForSeconds(0.5f);
        SingletonMonoBehaviour<JrSoundManager>.Instance.PlaySe("snd_room_result", "jin_win_another");
        yield return new WaitForSeconds(1.0f);
        while (animWait)
        {
            yield return null;
        }
        yield return new WaitForSeconds(2.0f);
        animator.Play("Base Layer.Default");
    }


    /// <summary>
    /// The peke controller must hold at least one clip; the wait equals the length of its first
    /// clip.
    /// </summary>
    private IEnumerator Peke()
    {
        peke.gameObject.SetActive(true);
        SoundManager.PlaySe(se_peke);
        yield return new WaitForSeconds(peke.runtimeAnimatorController.animationClips[0].length);
    }


    /// <summary>
    /// Emission is switched off rather than deactivating the roots, so particles already emitted
    /// can finish their lifetime. The fade state then plays, and the coroutine ends when AnimEnd
    /// clears animWait.
    /// </summary>
    public IEnumerator FadeOut()
    {
        foreach (var particle in effectParticles)
        {
            ParticleSystem.EmissionModule emission = particle.emission;
            emission.enabled = false;
        }
        float alpha = 1.0f;
        // Tweens the light alpha from 1 to 0.01 over 0.5 s. The lights stay enabled until End
        // hides them.
        DOTween.To(() => { return alpha; }, (a) => { vil_addLight1.alpha = a; vil_addLight2.alpha = a; }, 0.01f, 0.5f);
        animWait = true;
        animator.Play("Base Layer.StageResult_fade");
        while (animWait)
        {
            yield return null;
        }
    }


    /// <summary>
    /// Re-enables emission on every collected system; only systems under an active root are
    /// visible.
    /// </summary>
    private void StartEffects()
    {
        foreach (var particle in effectParticles)
        {
            ParticleSystem.EmissionModule emission = particle.emission;
            emission.enabled = true;
        }
    }


    private void PlaySe_Peke()
    {
        SoundManager.PlaySe(se_peke);
    }


    private void PlaySe_WINOPEN()
    {
        SingletonMonoBehaviour<JrSoundManager>.Instance.PlaySe("snd_room_result", "jin_open");
    }


    /// <summary>
    /// Does nothing unless _WinOther has set groupPeekChange, and clearing the value at the end
    /// makes a second call a no-op. Example: WinKoibito stores 4, so the first call shows character
    /// 23 with texFrameKoibito and WINTEXT_KOIBITO. HideAllEffect turns off every effect root
    /// before the chosen group turns other_addParticle back on.
    /// </summary>
    public void AnimPeek()
    {
        if (groupPeekChange > 0)
        {
            HideAllEffect();
            peke.gameObject.SetActive(false);
            if (groupPeekChange == 3)
            {
                common_texRole.mainTexture = JrAssetBundleManager.Instance.GetCharacterTexture(8);
                SetFrame(texFrameYoko);
                SetWinText(WINTEXT_YOKO);
                StartEffects();
                other_addParticle.gameObject.SetActive(true);
            }
            else if (groupPeekChange == 4)
            {
                common_texRole.mainTexture = JrAssetBundleManager.Instance.GetCharacterTexture(23);
                SetFrame(texFrameKoibito);
                SetWinText(WINTEXT_KOIBITO);
                StartEffects();
                other_addParticle.gameObject.SetActive(true);
            }
            else if (groupPeekChange == 5)
            {
                common_texRole.mainTexture = JrAssetBundleManager.Instance.GetCharacterTexture(42);
                SetFrame(texFrameZombie);
                SetWinText(WINTEXT_ZONBI);
                StartEffects();
                other_addParticle.gameObject.SetActive(true);
            }
            groupPeekChange = 0;
        }
    }


    /// <summary>
    /// Releases every animWait loop in this class; this is the only place that clears the flag.
    /// </summary>
    public void AnimEnd()
    {
        animWait = false;
    }


    /// <summary>
    /// Hides the whole result display, the draw object and all effects in one step.
    /// </summary>
    public void End(bool dev)
    {
        all.gameObject.SetActive(false);
        draw.gameObject.SetActive(false);
        HideAllEffect();
    }


    /// <summary>
    /// Also disables the two light sprites; WinVillage enables them again before its fade.
    /// </summary>
    private void HideAllEffect()
    {
        vil_addParticle.gameObject.SetActive(false);
        vil_addLight1.enabled = false;
        vil_addLight2.enabled = false;
        wolf_addParticle.gameObject.SetActive(false);
        other_addParticle.gameObject.SetActive(false);
    }
}
