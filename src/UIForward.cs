/*
 * Exposes the UIRoot's design size and a screen width scaled to the safe area's aspect. Helpers
 * place the device info panel, toggle the header and work out a font shrink ratio.
 */
using UnityEngine;

/// <summary>
/// 画面制御（ちょっとした装飾のみを受け持つ想定）
/// </summary>
public class UIForward : SingletonMonoBehaviour<UIForward> {
	public int NGUIHeight { get { return this.GetComponent<UIRoot>().manualHeight; } }
	public int NGUIWidth { get { return this.GetComponent<UIRoot>().manualWidth; } }


	public float NGUIAspectRate() {
		return (float) NGUIHeight / NGUIWidth;
	}

	public int ScreenHeight { get { return this.NGUIHeight; } }
	public int ScreenWidth {
		get {
			Rect safeArea = PluginUtility.GetSafeArea();
			// Keeps the design height and scales the width by the safe area's aspect, so a 1080 by
			// 1920 safe area with height 1280 gives 720.
			return (int)(safeArea.width * ScreenHeight / safeArea.height);
		}
	}

	#region デバイス情報
	[SerializeField]
	private DeviceInfos	deviceInfos;
	public void SetDeviceInfosPosition(bool showUpperBanner = true) {
		if (!TemporaryData.Instance.flagShowBannerAd || HttpConnecter.instance.playOffline) showUpperBanner = false;

		// When the UIRoot fits width and more than 200 screen pixels are left beyond the design
		// height, the banner offset is dropped.
		if (this.GetComponent<UIRoot>().fitWidth && Screen.height - NGUIHeight * Screen.width / NGUIWidth > 200) {
			showUpperBanner = false;
		}
		float upperBannerHeight = showUpperBanner?100:0;
		// The panel sits 20 units below the top edge, or 120 units when the banner offset applies.
		this.deviceInfos.transform.localPosition = new Vector3(0, (ScreenHeight / 2f) - upperBannerHeight - 20);
	}

	public void SetDeviceInfosEnable(bool enable) {
		this.deviceInfos.gameObject.SetActive(enable);
	}

	#endregion

	#region 調整情報
	public float adjusterRate() {
		if (this.GetComponent<UIRootAdjuster>() != null) {
			return Mathf.Max(this.GetComponent<UIRootAdjuster>().r, 1);
		}
		return 1;
	}

	private enum ADJUST{
		NONE,
		HEIGHT,
		WIDTH,
	}
	#endregion

	#region XHeader
	[SerializeField]
	private Transform xHeader;
	public void SetXHeaderActive(bool isActive) {
		this.xHeader.gameObject.SetActive(isActive);
	}
	#endregion

	#region フォントサイズ調整
	private float bootScale=1;
	private float viewScale=1;
	public float adjustScale{get; private set;}
	/// <summary>
	/// フォント縮小率を設定
	/// </summary>
	public void SetScaleInfo(float bootScale,float viewScale){
		this.bootScale=bootScale;
		this.viewScale=viewScale;
		adjustScale=1;
		if(viewScale<bootScale){
			// This equals viewScale / bootScale, so a boot scale of 20 and a view scale of 15 give
			// 0.75. A view scale at or above the boot scale keeps 1.
			adjustScale=1-(bootScale-viewScale)/bootScale;
		}
	}

	#endregion
}
