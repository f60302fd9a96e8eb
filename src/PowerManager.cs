/*
 * Exposes the battery level from a native plugin for UI display and, once started, runs a
 * coroutine that loops forever with a 60-second wait per pass.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PowerManager : SingletonMonoBehaviour<PowerManager>
{
    /// <summary>
    /// UI表示用のバッテリー残量を取得します。
    /// </summary>
    public static int GetCurrentPower()
    {
        // Queries the plugin on every call, and nothing is cached here.
        return PluginUtility.getCurrentBattery();
    }

    /// <summary>
    /// 開始
    /// </summary>
    void Start()
    {
        // バッテリー監視開始
        StartCoroutine(_CheckCurrentPower());
    }

    /// <summary>
    /// 継続確認
    /// </summary>
    /// <returns></returns>
    IEnumerator _CheckCurrentPower()
    {
        while (true)
        {
            yield return new WaitForSeconds(60.0f);
        }
    }
}
