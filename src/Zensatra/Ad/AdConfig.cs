using UnityEngine;
using System;
using System.Collections.Generic;

namespace Zensatra.Ad
{
/// <summary>
/// Static ad settings. Init must run before appCode and appVersion are read; until then both are
/// null.
/// </summary>
public class AdConfig
{
	/// <summary>
	/// ライブラリバージョン
	/// </summary>
	public const string LIBRARY_VERSION = "1.7.2";

	/// <summary>
	/// 対応OSコード
	/// </summary>
	public const int OS_CODE_OTHER = 0;
	public const int OS_CODE_ANDROID = 1;
	public const int OS_CODE_IOS = 2;

	// 共通の広告コード仕様/////////////////////////////////
	public const string AD_CODE_ADMOB_MEDIATION = "admob_mediation";
	/// <summary>
	/// "nend" is shared by the banner, movie and interstitial tables. Changing it affects all three
	/// conversions.
	/// </summary>
	public const string AD_CODE_NEND = "nend";
	public const string AD_CODE_ZENSATRA = "zensatra";
	public const string AD_CODE_ADMOB = "admob";
	public const string AD_CODE_IMOBILE = "imobile";
	// 動画
	public const string AD_CODE_UNITY_ADS = "unity_ads";
	/// <summary>
	/// "applovin" is recognised by both the movie and interstitial tables.
	/// </summary>
	public const string AD_CODE_APPLOVIN = "applovin";
	public const string AD_CODE_MAIO = "maio";
	// インタースティシャル
	public const string AD_CODE_NEND_VIDEO = "nend_video";
	public const string AD_CODE_NEND_FULLBOARD = "nend_full";

	/// <summary>
	/// 広告取得時の環境識別
	/// </summary>
	public enum Env
	{
		/// <summary>
		/// With the initial value, only Staging (debug builds) or Production (release builds) is
		/// chosen. Development is used only if env is assigned elsewhere.
		/// </summary>
		Development = 0,
		Staging = 1,
		Production = 2
	};

	/// <summary>
	/// 環境定義
	/// </summary>
	public static Env env = UnityEngine.Debug.isDebugBuild ? Env.Staging : Env.Production;

	/// <summary>
	/// APIサーバの環境に合わせたURLを取得します
	/// </summary>
	public static string AD_SERVER_URL
	{
		get
		{
			// env is read on every access, so reassigning it switches the URL for all later reads.
			switch (env)
			{
				case Env.Development:
					return "https://dev-ad.adserver.example";
				case Env.Staging:
					return "https://stg-ad.adserver.example";
				case Env.Production:
					return "https://ad.adserver.example";
				default:
					// This is reached only by values outside the enum, such as (Env)5.
					throw new Exception("env=" + env);
			}
		}
	}
	/// <summary>
	/// 広告の結果種別
	/// </summary>
	public enum ResultType
	{
		/// <summary>
		/// 成功
		/// </summary>
		Success = 1,
		/// <summary>
		/// 失敗
		/// </summary>
		Failed = 2,
		/// <summary>
		/// クリック
		/// </summary>
		Click = 3,
		// バナー・インタースティシャルの読み込み結果
		Load = Success,
		LoadFail = Failed,
	}

	/// <summary>
	/// 動画広告の結果種別
	/// </summary>
	public enum ResultTypeMovie
	{
		/// <summary>
		/// Value 3 means Show here, while in ResultType it means Click.
		/// </summary>
		Success = 1,
		Failed = 2,
		Show = 3,
		// 再生結果
		Finish = Success,
		Fail = Failed,
	}

	/// <summary>
	/// 送信モード
	/// </summary>
	public enum ResultSendMode
	{
		/// <summary>
		/// 表示毎に送信
		/// </summary>
		EveryTime,

		/// <summary>
		/// 起動時のみ送信
		/// </summary>
		InBoot,

		/// <summary>
		/// 送信停止
		/// </summary>
		Stop,
	}

	/// <summary>
	/// 各種アドネットワークコードからID-enumに変換する
	/// </summary>
	/// <returns>The to identifier.</returns>
	/// <param name="adCode">Ad code.</param>
	public static AdNetwork.Id Code2Id(string adCode)
	{
		// The match is exact and case-sensitive. Unknown codes and null fall through to None.
		switch (adCode)
		{
		case AdConfig.AD_CODE_ADMOB_MEDIATION: return AdNetwork.Id.AdMobMediation;
		case AdConfig.AD_CODE_NEND: return AdNetwork.Id.Nend;
		case AdConfig.AD_CODE_ZENSATRA: return AdNetwork.Id.Zensatra;
		case AdConfig.AD_CODE_ADMOB: return AdNetwork.Id.AdMob;
		case AdConfig.AD_CODE_IMOBILE: return AdNetwork.Id.iMobile;
		default: return AdNetwork.Id.None; // 存在しない時はNone扱い
		}
	}

	/// <summary>
	/// AdNetworkのID-enumを各種アドネットワークコードに変換する
	/// </summary>
	/// <returns>The to code.</returns>
	/// <param name="adId">Ad identifier.</param>
	public static string Id2Code(AdNetwork.Id adId)
	{
		switch (adId)
		{
		case AdNetwork.Id.AdMobMediation: return AdConfig.AD_CODE_ADMOB_MEDIATION;
		case AdNetwork.Id.Nend: return AdConfig.AD_CODE_NEND;
		case AdNetwork.Id.Zensatra: return AdConfig.AD_CODE_ZENSATRA;
		case AdNetwork.Id.AdMob: return AdConfig.AD_CODE_ADMOB;
		case AdNetwork.Id.iMobile: return AdConfig.AD_CODE_IMOBILE;
		// Ids with no code return their enum name, such as "None". Passing that back to Code2Id
		// gives None again.
		default: return adId.ToString();
		}
	}

	/// <summary>
	/// 各種アドネットワークコードからID-enumに変換する
	/// </summary>
	/// <returns>The to identifier.</returns>
	/// <param name="movieCode">Ad code.</param>
	public static AdNetworkMovie.Id Code2IdMovie(string movieCode)
	{
		// "nend" maps to the movie Nend id here as well.
		switch (movieCode)
		{
		case AdConfig.AD_CODE_UNITY_ADS: return AdNetworkMovie.Id.UnityAds;
		case AdConfig.AD_CODE_APPLOVIN: return AdNetworkMovie.Id.AppLovin;
		case AdConfig.AD_CODE_MAIO: return AdNetworkMovie.Id.Maio;
		case AdConfig.AD_CODE_NEND: return AdNetworkMovie.Id.Nend;
		default: return AdNetworkMovie.Id.None; // 存在しない時はNone扱い
		}
	}

	/// <summary>
	/// AdNetworkMovieのID-enumを各種アドネットワークコードに変換する
	/// </summary>
	/// <returns>The to code.</returns>
	/// <param name="movieId">Ad identifier.</param>
	public static string Id2Code(AdNetworkMovie.Id movieId)
	{
		switch (movieId)
		{
		case AdNetworkMovie.Id.UnityAds: return AdConfig.AD_CODE_UNITY_ADS;
		case AdNetworkMovie.Id.AppLovin: return AdConfig.AD_CODE_APPLOVIN;
		case AdNetworkMovie.Id.Maio: return AdConfig.AD_CODE_MAIO;
		case AdNetworkMovie.Id.Nend: return AdConfig.AD_CODE_NEND;
		default: return movieId.ToString();
		}
	}

	/// <summary>
	/// 各種アドネットワークコードから広告インタースティシャルのID-enumに変換する
	/// </summary>
	/// <returns>The to identifier.</returns>
	/// <param name="adCode">Ad code.</param>
	public static AdNetworkInterstitial.Id Code2IdInterstitial(string adCode)
	{
		// "nend_video" and "nend_full" are recognised only by this table.
		switch (adCode)
		{
		case AdConfig.AD_CODE_NEND: return AdNetworkInterstitial.Id.Nend;
		case AdConfig.AD_CODE_ADMOB: return AdNetworkInterstitial.Id.AdMob;
		case AdConfig.AD_CODE_APPLOVIN: return AdNetworkInterstitial.Id.AppLovin;
		case AdConfig.AD_CODE_NEND_VIDEO: return AdNetworkInterstitial.Id.NendVideo;
		case AdConfig.AD_CODE_NEND_FULLBOARD: return AdNetworkInterstitial.Id.NendFullBoard;
		default: return AdNetworkInterstitial.Id.None; // 存在しない時はNone扱い
		}
	}

	/// <summary>
	/// AdNetworkInterstitialのID-enumを各種アドネットワークコードに変換する
	/// </summary>
	/// <returns>The to code.</returns>
	/// <param name="adId">Ad identifier.</param>
	public static string Id2Code(AdNetworkInterstitial.Id adId)
	{
		switch (adId)
		{
		case AdNetworkInterstitial.Id.Nend: return AdConfig.AD_CODE_NEND;
		case AdNetworkInterstitial.Id.AdMob: return AdConfig.AD_CODE_ADMOB;
		case AdNetworkInterstitial.Id.AppLovin: return AdConfig.AD_CODE_APPLOVIN;
		case AdNetworkInterstitial.Id.NendVideo: return AdConfig.AD_CODE_NEND_VIDEO;
		case AdNetworkInterstitial.Id.NendFullBoard: return AdConfig.AD_CODE_NEND_FULLBOARD;
		default: return adId.ToString();
		}
	}

	/// <summary>
	/// アプリコード（共通）
	/// </summary>
	/// <value>The app code.</value>
	public static string appCode { get; private set; }

	/// <summary>
	/// アプリバージョン
	/// </summary>
	/// <value>The app version info.</value>
	public static string appVersion { get; private set; }

	/// <summary>
	/// 起動時に実行する必要があります。
	/// </summary>
	public static void Init(string appCode, string appVersion)
	{
		// Calling Init again overwrites both values.
		AdConfig.appCode = appCode;
		AdConfig.appVersion = appVersion;
	}

	/// <summary>
	/// AdMobのテストデバイスを追加します。
	/// </summary>
	public static List<string> adMobTestDevices = new List<string>();
	public static void AddAdMobTestDevice(string deviceId)
	{
		// Duplicate ids are ignored here. The list is public, so direct edits bypass this check.
		if (!adMobTestDevices.Contains(deviceId))
		{
			adMobTestDevices.Add(deviceId);
		}
	}
}
}
