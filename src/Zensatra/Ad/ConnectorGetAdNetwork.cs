/*
 * Asks the ad server which banner, movie and interstitial networks to use and turns its reply into
 * three lists of typed entries plus a reload time. Connect resets the results and starts _Connect
 * with the get_adnetwork URL, a delegate that adds device and screen fields to the request
 * dictionary, and ParseResponse as the handler for the reply. The results can be read once the
 * coroutine has finished. In each entry, parameter holds network-specific values in a fixed order
 * that depends on id.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


namespace Zensatra.Ad {
public class ConnectorGetAdNetwork : Connector {

	/// <summary>
	/// For example, a Nend banner carries the api_key string followed by spot_id converted to int.
	/// </summary>
	public class AdInfo {
		public AdNetwork.Id id;
		public int priority;
		public List<object> parameter = new List<object>();
	}

	public List<AdInfo> adInfos { get; private set; }
	/// <summary>
	/// Stays 0 unless the reply carries a reload_time string that parses as an integer.
	/// </summary>
	public int reloadTime { get; private set; }

	/// <summary>
	/// The lists are replaced with new ones rather than cleared, so a caller still holding the
	/// previous lists keeps the old entries.
	/// </summary>
	public IEnumerator Connect(string adType = "") {
		// init to avoid client's NullReferenceException
		adInfos = new List<AdInfo>();
		reloadTime = 0;
		movieInfos = new List<MovieInfo>();
		interstitialInfos = new List<InterstitialInfo>();

		string url = AdConfig.AD_SERVER_URL + "/index.php/get_adnetwork";
		yield return StartCoroutine(
			_Connect(
				url,
				delegate(Dictionary<string, object> dic) {
					dic["os_detail"] = SystemInfo.operatingSystem;
					dic["device_model"] = SystemInfo.deviceModel;
					dic["ad_type"] = adType;
					dic["screen_width"] = Screen.width;
					dic["screen_height"] = Screen.height;
				},
				ParseResponse
			)
		);
	}

	/// <summary>
	/// Each section is optional, and a missing key leaves that list empty. Values of an unexpected
	/// type make the casts throw, which ends the parse partway through.
	/// </summary>
	void ParseResponse(Dictionary<string, object> msgpackData) {
		if(msgpackData.ContainsKey("adnetwork")) {
			foreach(var dic in (List<object>)msgpackData["adnetwork"]) {
				AdInfo adInfo = GetAdInfo((Dictionary<string, object>)dic);
				if(adInfo != null) {
					adInfos.Add(adInfo);
				}
			}
		}

		int tmp;
		// A value of "30" gives 30, while "abc" fails TryParse and leaves reloadTime at 0. A value
		// that is not a string makes the cast throw.
		if(msgpackData.ContainsKey("reload_time") && int.TryParse((string)msgpackData["reload_time"], out tmp)) {
			reloadTime = tmp;
		}

		if(msgpackData.ContainsKey("movie")) {
			foreach(var dic in (List<object>)msgpackData["movie"]) {
				MovieInfo movieInfo = GetMovieInfo((Dictionary<string, object>)dic);
				if(movieInfo != null) {
					movieInfos.Add(movieInfo);
				}
			}
		}

		if(msgpackData.ContainsKey("interstitial")) {
			foreach(var dic in (List<object>)msgpackData["interstitial"]) {
				InterstitialInfo interstitialInfo = GetInterstitialInfo((Dictionary<string, object>)dic);
				if(interstitialInfo != null) {
					interstitialInfos.Add(interstitialInfo);
				}
			}
		}
	}

	AdInfo GetAdInfo(Dictionary<string, object> dic) {
		AdNetwork.Id id = AdConfig.Code2Id((string)dic["ad_code"]);
		// A code that maps to Null is dropped by ParseResponse. A mapped id with no case below
		// throws instead, which stops the whole parse.
		if(id == AdNetwork.Id.Null) return null;
		AdInfo adInfo = new AdInfo();
		adInfo.id = id;
		// Priority arrives as a string, and int.Parse throws if it is not numeric.
		adInfo.priority = int.Parse((string)dic["priority"]);

		List<object> parameter = adInfo.parameter;
		switch(id) {
			case AdNetwork.Id.AdMobMediation:
				{
					parameter.Add(dic["mediation_id"]);
				}
				break;
			case AdNetwork.Id.Nend:
				{
					parameter.Add(dic["api_key"]);
					// Only the banner entry converts spot_id to int here; the Nend movie and
					// interstitial entries keep the raw value.
					parameter.Add(int.Parse((string)dic["spot_id"]));
				}
				break;
			case AdNetwork.Id.Zensatra:
				{
					// Each house ad becomes one AdPluginZensatra.AdInfo parameter, in server
					// order.
					foreach(var dicZensatra in (List<object>)dic["zensatra_ads"]) {
						parameter.Add(GetZensatraAdInfo((Dictionary<string, object>)dicZensatra));
					}
				}
				break;
			case AdNetwork.Id.AdMob:
				{
					parameter.Add(dic["banner_ad_unit_id"]);
				}
				break;
			case AdNetwork.Id.iAd:
				{
				}
				break;
			case AdNetwork.Id.iMobile:
				{
					parameter.Add(dic["publisher_id"]);
					parameter.Add(dic["media_id"]);
					// The key is read exactly as spelled here, so the server must send it under
					// this name.
					parameter.Add(dic["sopt_id"]);
				}
				break;
			default:
				throw new System.Exception("not supported adInfo.id=" + adInfo.id);
		}
		return adInfo;
	}

	/// <summary>
	/// Copies the image, click and scheme URLs and parses the priority for one house ad.
	/// </summary>
	AdPluginZensatra.AdInfo GetZensatraAdInfo(Dictionary<string, object> dic) {
		AdPluginZensatra.AdInfo adInfo = new AdPluginZensatra.AdInfo();
		adInfo.bannerUrl  = (string)dic["image_url"];
		adInfo.clickUrl   = (string)dic["click_url"];
		adInfo.urlScheme  = (string)dic["url_scheme"];
		adInfo.priority   = int.Parse((string)dic["priority"]);
		return adInfo;
	}

	public class MovieInfo {
		public AdNetworkMovie.Id id;
		public int priority;
		public List<object> parameter = new List<object>();
	}

	public List<MovieInfo> movieInfos { get; private set; }

	MovieInfo GetMovieInfo(Dictionary<string, object> dic) {
		AdNetworkMovie.Id id = AdConfig.Code2IdMovie((string)dic["movie_code"]);
		if(id == AdNetworkMovie.Id.Null) return null;
		MovieInfo movieInfo = new MovieInfo();
		movieInfo.id = id;
		movieInfo.priority = int.Parse((string)dic["priority"]);

		List<object> parameter = movieInfo.parameter;
		switch(id) {
			case AdNetworkMovie.Id.UnityAds:
				{
					parameter.Add(dic["game_id"]);
				}
				break;
			case AdNetworkMovie.Id.AppLovin:
				{
				}
				break;
			case AdNetworkMovie.Id.Maio:
				{
					parameter.Add(dic["media_id"]);
				}
				break;
			case AdNetworkMovie.Id.Nend:
				{
					parameter.Add(dic["api_key"]);
					parameter.Add(dic["spot_id"]);
				}
				break;
			default:
				throw new System.Exception("not supported movieInfo.id=" + movieInfo.id);
		}
		return movieInfo;

	}

	public class InterstitialInfo {
		public AdNetworkInterstitial.Id id;
		public int priority;
		public List<object> parameter = new List<object>();
	}

	public List<InterstitialInfo> interstitialInfos { get; private set; }

	InterstitialInfo GetInterstitialInfo(Dictionary<string, object> dic) {
		// Interstitials use the same "ad_code" key as banners but map it through their own table.
		AdNetworkInterstitial.Id id = AdConfig.Code2IdInterstitial((string)dic["ad_code"]);
		if(id == AdNetworkInterstitial.Id.Null) return null;
		InterstitialInfo interstitialInfo = new InterstitialInfo();
		interstitialInfo.id = id;
		interstitialInfo.priority = int.Parse((string)dic["priority"]);

		List<object> parameter = interstitialInfo.parameter;
		switch(id) {
			// All three Nend variants share the same two parameters: api_key, then spot_id.
			case AdNetworkInterstitial.Id.Nend:
			case AdNetworkInterstitial.Id.NendVideo:
			case AdNetworkInterstitial.Id.NendFullBoard:
				{
					parameter.Add(dic["api_key"]);
					parameter.Add(dic["spot_id"]);
				}
				break;
			case AdNetworkInterstitial.Id.AdMob:
				{
					parameter.Add(dic["ad_unit_id"]);
				}
				break;
			case AdNetworkInterstitial.Id.AppLovin:
				{
				}
				break;
			default:
				throw new System.Exception("not supported adInfo.id=" + interstitialInfo.id);
		}
		return interstitialInfo;
	}

}

} // namespace
