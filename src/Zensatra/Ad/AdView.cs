/*
 * Shows a banner built from a downloaded asset bundle as a child of bannerRectT. LoadAd skips work
 * while a download is running or when the same URL is already shown. Otherwise a coroutine
 * destroys the old image, downloads the bundle, instantiates its first asset, scales it and
 * applies visibility. SetPosition sets the anchors at once, but its vertical offset reaches the
 * image only in SetBannerSize, so it has to be called before loading. A click is reported to a
 * parent AdManager and opens clickUrl shortly afterwards.
 */
namespace Zensatra.Ad
{
	using System;
	using System.Collections;
	using UnityEngine;
	using UnityEngine.EventSystems;
	using UnityEngine.UI;
	
	public class AdView : MonoBehaviour
	{
		public RectTransform bannerRectT;
		public Button bannerButton;
		public GameObject eventSystem;

		private Image bannerImage;
		private String bannerUrlLast;
		private String clickUrl;
		private Boolean visible;
		private float offsetY;
		private Boolean loadingAd;
		
		/// <summary>
		/// The referenced EventSystem is enabled only when the scene has none, so the button can
		/// receive clicks.
		/// </summary>
		private void Start()
		{
			if (EventSystem.current == null)
				eventSystem.SetActive(true);
		}
		
		public void OnClickBanner()
		{
			var manager = GetComponentInParent<AdManager>();
			if (manager != null)
				manager.OnClickBanner(String.Empty);
			// OpenURL runs 0.1 seconds later through Invoke and does nothing when clickUrl is
			// empty.
			Invoke("OpenURL", .1f);
		}
		
		private void OpenURL()
		{
			if (String.IsNullOrEmpty(clickUrl) == false)
			{
				if (Debug.isDebugBuild)
					Debug.Log("OpenURL(" + clickUrl + ")");
				Application.OpenURL(clickUrl);
			}
		}
		
		/// <summary>
		/// The first switch picks the vertical anchor and pivot, the second the horizontal ones.
		/// Example: TopRight with statusBarHeight 20 gives anchors and pivot (1,1) and offsetY -20.
		/// Any Bottom position on iPhone X uses bannerOffsetBottomForIPhoneX instead of 0.
		/// </summary>
		public void SetPosition(AdPlugin.Position position, float statusBarHeight = 0f)
		{
			float x1, x2, y1, y2, px, py;
			switch (position)
			{
				case AdPlugin.Position.Top:
				case AdPlugin.Position.TopLeft:
				case AdPlugin.Position.TopRight:
					y1 = 1f; y2 = 1f;
					py = 1f;
					break;
				case AdPlugin.Position.Bottom:
				case AdPlugin.Position.BottomLeft:
				case AdPlugin.Position.BottomRight:
					y1 = 0f; y2 = 0f;
					py = 0f;
					break;
				default:
					throw new Exception("unsupported position=" + position);
			}
			switch (position)
			{
				case AdPlugin.Position.TopLeft:
				case AdPlugin.Position.BottomLeft:
					x1 = 0f; x2 = 0f;
					px = 0f;
					break;
				case AdPlugin.Position.Top:
				case AdPlugin.Position.Bottom:
					x1 = 0.5f; x2 = 0.5f;
					px = .5f;
					break;
				case AdPlugin.Position.TopRight:
				case AdPlugin.Position.BottomRight:
					x1 = 1f; x2 = 1f;
					px = 1f;
					break;
				default:
					throw new Exception("unsupported position=" + position);
			}
			bannerRectT.anchorMin = new Vector2(x1, y1);
			bannerRectT.anchorMax = new Vector2(x2, y2);
			bannerRectT.pivot = new Vector2(px, py);
			offsetY = 0f;
			if (position == AdPlugin.Position.Top
				|| position == AdPlugin.Position.TopLeft
				|| position == AdPlugin.Position.TopRight)
			{
				offsetY = -statusBarHeight;
			}
			if (AdPluginNative.IsIPhoneX())
			{
				if (position == AdPlugin.Position.Bottom
					|| position == AdPlugin.Position.BottomLeft
					|| position == AdPlugin.Position.BottomRight)
				{
					offsetY = AdSetting.instance.bannerOffsetBottomForIPhoneX;
				}
			}
		}
		
		public void SetVisible(Boolean visible)
		{
			this.visible = visible;
			UpdateVisible();
		}
		
		private void UpdateVisible()
		{
			if (bannerImage != null)
				bannerImage.gameObject.SetActive(visible);
			bannerButton.interactable = visible && bannerImage != null;
		}
		
		/// <summary>
		/// A call made during a download returns without touching clickUrl or calling onFinish.
		/// When the same URL is already shown, only clickUrl is updated.
		/// </summary>
		public void LoadAd(String bannerUrl, String clickUrl, Action<Boolean> onFinish)
		{
			if (loadingAd)     return;
			this.clickUrl = clickUrl;
			if (bannerImage != null && bannerUrlLast == bannerUrl)
				return;
			StartCoroutine(LoadAd(bannerUrl, onFinish));
		}
		
		private IEnumerator LoadAd(String bannerUrl, Action<Boolean> onFinish)
		{
			loadingAd = true;
			// Cleared before downloading, so a failed load never matches a later request and the
			// next LoadAd retries.
			bannerUrlLast = String.Empty;
			if (bannerImage != null)
			{
				Destroy(bannerImage.gameObject);
				bannerImage = null;
			}
			yield return StartCoroutine(LoadBannerImage(bannerUrl));
			var result = bannerImage != null;
			if (result)
			{
				SetBannerSize();
				UpdateVisible();
				bannerUrlLast = bannerUrl;
			}
			if (onFinish != null)
				onFinish(result);
			loadingAd = false;
		}
		
		private IEnumerator LoadBannerImage(String bannerUrl)
		{
			AssetBundle assetBundle = null;
			// Version 0 means a bundle already cached for this URL is reused instead of downloaded
			// again.
			using (var www = WWW.LoadFromCacheOrDownload(bannerUrl, 0))
			{
				yield return www;
				if (www.error != null)
				{
					Debug.Log(www.error);
					if (Debug.isDebugBuild)
						throw new Exception(www.error);
				}
				else
				try
				{
					assetBundle = www.assetBundle;
				}
				catch (Exception e)
				{
					if (Debug.isDebugBuild)
						throw e;
				}
			}
			if (assetBundle != null)
			{
				try
				{
					CreateBannerImage(assetBundle);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					if (Debug.isDebugBuild)
						throw e;
				}
				finally
				{
					// Unload(false) frees the bundle but keeps the instantiated banner; it runs
					// even when creating the image throws.
					assetBundle.Unload(false);
				}
				yield return null;
			}
		}

		private void CreateBannerImage(AssetBundle assetBundle)
		{
			// Only the first asset is used. A non-GameObject asset yields null and no image is
			// set, and an empty bundle throws, which LoadBannerImage logs.
			var asset = assetBundle.LoadAllAssets()[0];
			var obj = Instantiate(asset) as GameObject;
			if (obj != null)
			{
				var tr = obj.transform;
				tr.SetParent(bannerRectT, false);
				bannerImage = obj.GetComponent<Image>();
				obj.SetActive(visible);
			}
		}

		private void SetBannerSize()
		{
			if (bannerImage == null)
				return;
			bannerImage.SetNativeSize();

			var rt = bannerImage.rectTransform;
			var sizeDelta = rt.sizeDelta;
			if (Mathf.Approximately(sizeDelta.x, 0f) || Mathf.Approximately(sizeDelta.y, 0f))
				return;
			// Scales the width to the shorter screen side. Example: native size 640x100 on a
			// 1080x1920 screen gives rate 1.6875 and a size of 1080x168.75.
			var rate = Mathf.Min(Screen.width, Screen.height) / sizeDelta.x;
			if (Mathf.Approximately(rate, 1f) == false)
				rt.sizeDelta = sizeDelta * rate;
			rt.pivot = bannerRectT.pivot;
			rt.localPosition = new Vector3(0f, offsetY, 0f);
		}
		
		/// <summary>
		/// Loads a bundle from any path without the cache and makes it visible; errors are only
		/// logged.
		/// </summary>
		public IEnumerator TestAd(String assetBundlePath)
		{
			if (bannerImage != null)
			{
				Destroy(bannerImage.gameObject);
				bannerImage = null;
			}
			AssetBundle assetBundle = null;
			using (var www = new WWW(assetBundlePath))
			{
				yield return www;
				if (www.error != null)
				{
					Debug.Log(www.error);
				}
				else
				{
					assetBundle = www.assetBundle;
				}
			}
			if (assetBundle != null)
			{
				CreateBannerImage(assetBundle);
				assetBundle.Unload(false);
				yield return null;
			}
			if (bannerImage != null)
			{
				SetBannerSize();
				SetVisible(true);
			}
		}
	}
}
