/*
 * Uploads queued movie-ad records to the exec_ad_result_movie endpoint, each as result_type plus
 * the ad_code that AdConfig.Id2Code returns for the movie id; success tells the caller whether to
 * clear them.
 */
namespace Zensatra.Ad
{
	using System;
	using System.Collections;
	using System.Collections.Generic;

	public class ConnectorExecAdResultMovie : Connector
	{
		public IEnumerator Connect(List<AdResult.ResultMovie> results)
		{
			var url = AdConfig.AD_SERVER_URL + "/index.php/exec_ad_result_movie";
			yield return StartCoroutine(_Connect(url
				, new Action<Dictionary<string, object>>(dic =>
				{
					dic["result"] = results.ConvertAll(r => new Dictionary<string, object>
					{
							{"result_type",   (int)r.resultType},
							{"ad_code",      AdConfig.Id2Code(r.movieId)},
					}).ToArray();
				})
				, null));
		}
	}
}
