/*
 * Uploads queued banner records to the exec_ad_result endpoint, each as a map of its integer
 * result type and the network code from AdConfig.Id2Code; callers read success afterwards.
 */
namespace Zensatra.Ad
{
	using System;
	using System.Collections;
	using System.Collections.Generic;

	public class ConnectorExecAdResult : Connector
	{
		public IEnumerator Connect(List<AdResult.Result> results)
		{
			var url = AdConfig.AD_SERVER_URL + "/index.php/exec_ad_result";
			yield return StartCoroutine(_Connect(url
				, new Action<Dictionary<string, object>>(dic =>
				{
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
