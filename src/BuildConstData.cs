/*
 * Serializable asset holding the build values that BuildConst loads and reads.
 */
using UnityEngine;
using System;

[Serializable]
public class BuildConstData : ScriptableObject
{
    public int version;
    public BuildConst.ENV env;
    public bool debug;
    public bool forPhoto;
    public string version_setting;
    public string version_setting_short;
}
