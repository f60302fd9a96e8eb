/*
 * Exposes build settings read from a BuildConstData asset that is loaded from Resources under the
 * name "BuildConstData" on first use and then cached in a static field. Each APP_ property returns
 * one field of that asset, and every read goes through the lazy constdata getter, so the
 * properties can be used in any order. env_string, env_path and ZENSATRAAD_CODE derive short
 * strings from the environment value, treating anything other than PRODUCTION or STAGING as the
 * fallback case.
 */
using UnityEngine;

public class BuildConst
{
    /// <summary>
    /// Cached asset; null until constdata is first read.
    /// </summary>
    private static BuildConstData _constdata;

    /// <summary>
    /// Explicit values; env_string and ZENSATRAAD_CODE treat any value other than PRODUCTION or
    /// STAGING as development.
    /// </summary>
    public enum ENV
    {
        PRODUCTION = 3,
        STAGING = 2,
        DEVELOPMENT = 1,
    }

    // バージョン
    public static int APP_VERSION
    {
        get
        {
            return constdata.version;
        }
    }

    public static ENV APP_ENV
    {
        get
        {
            return constdata.env;
        }
    }

    public static bool APP_DEBUG
    {
        get
        {
            return constdata.debug;
        }
    }

    public static bool APP_FORPHOTO
    {
        get
        {
            return constdata.forPhoto;
        }
    }

    public static string APP_VERSION_SETTING
    {
        get
        {
            return constdata.version_setting;
        }
    }

    public static string APP_SHORT_VERSION_SETTING
    {
        get
        {
            return constdata.version_setting_short;
        }
    }

    public static readonly string ZENSATRAAD_VERSION = "1.0.0";

    private static BuildConstData constdata
    {
        get
        {
            // If the load finds no asset, the cache stays null and the load is retried on the next
            // read, while the property reading a field from it throws NullReferenceException.
            if (_constdata == null)
            {
                _constdata = UnityEngine.Resources.Load<BuildConstData>("BuildConstData");

            }
            return _constdata;
        }
    }

    //環境文字
    public static string env_string
    {
        get
        {
            // Example: env set to DEVELOPMENT (1) fails both checks and yields "dev".
            if (APP_ENV == ENV.PRODUCTION)
            {
                return "prd";
            }
            else if (APP_ENV == ENV.STAGING)
            {
                return "stg";
            }
            else
            {
                return "dev";
            }
        }
    }

    //パスに使用する文字
    public static string env_path
    {
        get
        {
            // Example: STAGING gives "/stg".
            return "/" + env_string;
        }
    }


    public static string ZENSATRAAD_CODE
    {
        get
        {
            // Production and staging return the same code; only other values reach the else
            // branch.
            if (APP_ENV == ENV.PRODUCTION)
            {
                return "speedvs";
            }
            else if (APP_ENV == ENV.STAGING)
            {
                return "speedvs";
            }
            else
            {
                return "sample";
            }
        }
    }
}
