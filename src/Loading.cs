/*
 * Drives a reference-counted loading indicator made of a spinning circle, a fading shadow overlay
 * and a collider. Show raises or lowers showCount and hitCount, resetting both when showCount
 * reaches zero or forceHide is set, while Hit changes only hitCount. While the indicator is shown,
 * a Rotation coroutine spins the circle and _OnShadow fades the shadow up to the level chosen by
 * SetShadow. On hide, the spin stops and _OffShadow fades the shadow out and disables it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Loading : SingletonMonoBehaviour<Loading>
{
    [SerializeField]
    UIWidget wCircle;

    [SerializeField]
    UIWidget wShadow;

    [SerializeField]
    BoxCollider2D wCollider;

    public enum POSITION
    {
        RB = 1,
        CENTER,
    };

    public enum SHADOW
    {
        OFF = 1,
        ON,
    };

    private SHADOW shadow = SHADOW.OFF;

    private const float SHADOW_ALPHA_MAX = 0.5f;

    private IEnumerator _Rotation;
    private IEnumerator _Shadow;

    /// <summary>
    /// Nesting counts: the circle shows while showCount is above 0 and the collider is on while
    /// hitCount is above 0.
    /// </summary>
    private int showCount = 0;
    private int hitCount = 0;

    public void Show(bool showEnable, bool hitEnable = false,  bool forceHide = false)
    {
        // Show(true) alone lowers hitCount to -1, so a later Show(true, true) only brings it back
        // to 0 and the collider stays off.
        showCount += showEnable ? 1 : -1;
        hitCount += hitEnable ? 1 : -1;

        // 0以下ならリセット
        if (forceHide || showCount <= 0)
        {
            showCount = 0;
            hitCount = 0;
        }

        wCircle.enabled = showCount > 0;
        wCollider.enabled = hitCount > 0;


        // 表示中
        if (showCount > 0)
        {
            // The spin starts once per shown period; repeated Show calls keep the running one.
            if (_Rotation == null)
            {
                _Rotation = Rotation();
                StartCoroutine(_Rotation);
            }

            // The running fade is stopped first so that only one shadow coroutine runs at a time.
            if (_Shadow != null)
            {
                StopCoroutine(_Shadow);
            }
            _Shadow = _OnShadow();
            StartCoroutine(_Shadow);
        }
        // 非表示
        else
        {
            if (_Rotation != null)
            {
                StopCoroutine(_Rotation);
                _Rotation = null;
            }

            if (_Shadow != null)
            {
                StopCoroutine(_Shadow);
            }
            _Shadow = _OffShadow();
            StartCoroutine(_Shadow);
        }
    }

    // コライダーだけをON/OFF
    public void Hit(bool enable)
    {

        hitCount += enable ? 1 : -1;

        wCollider.enabled = hitCount > 0;
    }

    public bool isCollider
    {
        get
        {
            return wCollider.enabled;
        }
    }

    /// <summary>
    /// 影用のコルーチン
    /// </summary>
    /// <returns></returns>
    private IEnumerator _OnShadow()
    {
        // 表示時間
        float animTime = 0.15f;

        float time = Time.time;


        // アクティブ
        wShadow.enabled = true;

        float targetAlpha = GetShadowParam();

        while (true)
        {
            float progress = (Time.time - time) / animTime;
            if (progress >= 1f)
            {
                break;
            }

            // Max keeps the alpha from dropping if it is already above the ramp; for example, a
            // target of 0.5 at 0.075 s of 0.15 s gives at least 0.25.
            wShadow.alpha = Mathf.Max(wShadow.alpha, targetAlpha * progress);

            yield return null;
        }

        wShadow.alpha = targetAlpha;
    }

    /// <summary>
    /// 影を消すコルーチン
    /// </summary>
    /// <returns></returns>
    private IEnumerator _OffShadow()
    {
        // 表示時間
        float animTime = 0.15f;

        float time = Time.time;

        float targetAlpha = GetShadowParam();

        while (true)
        {
            float progress = (Time.time - time) / animTime;
            if (progress >= 1f)
            {
                break;
            }

            // Min only lets the alpha fall, following a ramp from the target down to 0.
            wShadow.alpha = Mathf.Min(wShadow.alpha, targetAlpha * (1f - progress));

            yield return null;
        }

        wShadow.alpha = 0f;

        wShadow.enabled = false;
    }

    private IEnumerator Rotation()
    {
        // 回転を表示まで待つ
        yield return new WaitForSeconds(0.1f);

        while (true)
        {
            // Turns the circle -5 degrees about Z per frame, so the spin speed follows the frame
            // rate.
            wCircle.transform.Rotate(Vector3.forward * -5f);

            yield return null;
        }
    }

    public void SetPosition(POSITION pos)
    {
        switch (pos)
        {
            case POSITION.CENTER:
                wCircle.transform.localPosition = Vector3.zero;
                break;
            case POSITION.RB:
                wCircle.transform.localPosition = new Vector3(250f, -500f, 0f);
                break;
        }
    }

    /// <summary>
    /// シャドウ設定
    /// </summary>
    /// <param name="shadow"></param>
    public void SetShadow(SHADOW shadow)
    {
        // The new level applies at once and is also the target for later fades.
        this.shadow = shadow;

        switch (shadow)
        {
            case SHADOW.OFF:
                wShadow.alpha = 0f;
                break;
            case SHADOW.ON:
                wShadow.alpha = SHADOW_ALPHA_MAX;
                break;
        }
    }

    private float GetShadowParam()
    {
        switch (shadow)
        {
            case SHADOW.OFF:
                return 0f;
            case SHADOW.ON:
                return SHADOW_ALPHA_MAX;
        }

        // Values outside the enum fade to full opacity.
        return 1f;
    }
}
