/*
 * Uploads queued interstitial records to the exec_ad_result_interstitial endpoint, using the
 * banner record shape: result_type as an integer and ad_code from AdConfig.Id2Code.
 */
namespace Zensatra.Ad
{
	using System;
	using System.Collections;
	using System.Collections.Generic;

	public class ConnectorExecAdResultInterstitial : Connector
	{
		public IEnumerator Connect(List<AdResult.ResultInterstitial> results)
		{
			var url = AdConfig.AD_SERVER_URL + "/index.php/exec_ad_result_interstitial";
			yield return StartCoroutine(_Connect(url
			                                     , new Action<Dictionary<string, object>>(dic =>
			                                                                              {
					// No response callback is passed, so only the shared settings in the reply are
					// applied.
					dic["result"] = results.ConvertAll(r => new Dictionary<string, object>
				{
						{"result_type",   (int)r.resultType},
						{"ad_code",      AdConfig.Id2Code(r.adNetworkId)},
				}).ToArray();
			})
			                                     , null));
		}
	}
}
