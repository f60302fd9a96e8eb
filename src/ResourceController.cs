using System.Collections;
using UnityEngine;

public class ResourceController : SceneBehaviour {
	[SerializeField] private FeatherManager featherManager;
	[SerializeField] private Camera featherCamera;
	[SerializeField] private UITexture zensatraLogo, fadeWhite;
	[SerializeField] private Transform ui;
	[SerializeField] private UILabel text_count, text_percent;

	private UnityEngine.Networking.UnityWebRequest request;
	private bool errTimeout = false;

	protected override IEnumerator LateExecStart () {
		SingletonMonoBehaviour<ResumeChecker>.Instance.resumeConnect = false;

		SoundManager.StopBGM();

		featherCamera.transform.localPosition = Vector3.back*1300;
		featherCamera.farClipPlane = 2500f;
		featherCamera.nearClipPlane = 0.3f;
		featherCamera.orthographic = false;
		featherCamera.fieldOfView = 40.0f * SingletonMonoBehaviour<UIForward>.Instance.adjusterRate();
		float setScale = 1f;
		featherManager.SetParticleSize(setScale);
		fadeWhite.enabled = false;
		fadeWhite.alpha = 0.01f;
		zensatraLogo.enabled = false;
		zensatraLogo.alpha = 0.01f;

		// 再接続時にここに来た場合に備える
		if(TemporaryData.Instance.flagUpdateResourceData){
			Loading.Instance.Show(true, true);
			
			TemporaryData.Instance.res_urlList.Clear();
			
			enumWait = true;
			
			HttpConnecter.ConnectGetResource(
				(int r)=>{enumWait = false;},
				(int r, string c)=>{enumWait = false;}
			);
			while (enumWait)
			{
				yield return null;
			}
			while (HttpConnecter.Instance.enumParseResource)
			{
				yield return null;
			}		
			TemporaryData.Instance.flagUpdateResourceData = false;
			Loading.Instance.Show(false);
		}

		ui.transform.localPosition = Vector3.down * (UIForward.Instance.ScreenHeight / 2 - 80);
		text_count.text = "0/" + TemporaryData.Instance.res_urlList.Count;
		text_percent.text = "0%";

		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		Caching.CleanCache();

		waitFade = false;

		while (Fade.Instance.fading) { 
			yield return null; 
		}

		StartCoroutine(ExecUpdate());
		
		yield return null;
	}

	private IEnumerator ExecUpdate () {
		int nowCount = 0;

		while (nowCount < TemporaryData.Instance.res_urlList.Count) {
			text_percent.text = "0%";
			errTimeout = false;

			string url = (TemporaryData.Instance.res_baseUrl + "/" + TemporaryData.Instance.res_urlList[nowCount]).Replace("\\", "");
			request = UnityEngine.Networking.UnityWebRequest.GetAssetBundle(url);
			request.method = "POST";
			request.disposeDownloadHandlerOnDispose = true;
			request.downloadHandler = new UnityEngine.Networking.DownloadHandlerBuffer();
			StartCoroutine("CheckDownload");
			yield return request.Send();
			if (request.responseCode != 200 || request.error != null || errTimeout) {
				request.Dispose();
				request = null;
				StopCoroutine("CheckDownload");

				enumWait = true;
				ForwardDialog.Instance.ShowDialog("通信エラーが発生しました\n再接続しますか", ForwardDialog.ButtonText.OK, ForwardDialog.ButtonText.QUIT, 
				() => 
				{
					enumWait = false;
				}, 
				() =>
				{
					#if !UNITY_IPHONE || UNITY_EDITOR
						Application.Quit();
					#endif
				});
			
				while (enumWait) 
				{	
					yield return null;
				}
	
				featherManager.DestroyFeathers();
			} else {
				featherManager.UpdateProgressLimit(1f);
				while (!featherManager.isComplete) {
					yield return null;
				}
				string filename = url.Substring(url.LastIndexOf("/") + 1);
				JrAssetBundleManager.Instance.SaveLocal(filename, request.downloadHandler.data);
				request.Dispose();
				request = null;
				StopCoroutine("CheckDownload");
				yield return new WaitForSeconds(0.1f);

				if (!JrAssetBundleManager.Instance.ExistLocal(filename)) {
					enumWait = true;
					ForwardDialog.Instance.ShowDialog("ファイルの保存に失敗しました\n再接続しますか", ForwardDialog.ButtonText.OK, ForwardDialog.ButtonText.QUIT, 
					() => 
					{
						enumWait = false;
					}, 
					() =>
					{
						#if !UNITY_IPHONE || UNITY_EDITOR
							Application.Quit();
						#endif
					});
			
					while (enumWait) 
					{
						yield return null;
					}
				}
				
				else {
					yield return new WaitForSeconds(0.1f);
					nowCount++;
					text_count.text = nowCount + "/" + TemporaryData.Instance.res_urlList.Count;
				}
			}
		}
		
		JrAssetBundleManager.Instance.ClearAllAssets();

		yield return new WaitForSeconds(1);

		//リソースバージョンアップ処理が確認できたらセーブする
		//初期値０->1に更新
		if(TemporaryData.Instance.res_newVersionValue > 0){
			UserStatus.Instance.res_version_first = 1;
			UserStatus.Instance.setResVersion(TemporaryData.Instance.res_newVersionValue);
			UserStatus.Instance.Save();
		}

		ui.gameObject.SetActive(false);
		fadeWhite.enabled = true;
		MyTween.Add(fadeWhite.gameObject, 1.0f).FadeIn();
		yield return new WaitForSeconds(1);
		zensatraLogo.enabled = true;
		MyTween.Add(zensatraLogo.gameObject, 1.8f).FadeIn();
		yield return new WaitForSeconds(2);

		Screen.sleepTimeout = SleepTimeout.SystemSetting;

		SceneController.instance.NextScene(SceneController.SCENE.TITLE);
	}
		
	private IEnumerator CheckDownload () {
		float startTime = Time.time;
		featherManager.ProgressStart();
		while (true) {
			featherManager.UpdateProgressLimit(request.downloadProgress);
			text_percent.text = Mathf.RoundToInt(featherManager.progressCurrent * 100) + "%";
			if (Time.time - startTime > 15f) {
				errTimeout = true;
				request.Abort();
				break;
			}
			if (request.isError)
			{
				break;
			}
			if (featherManager.progressCurrent >= 1f)
			{
				break;
			}
			yield return null;
		}
	}
}
