/*
 * Shows or hides two development banners, each paired with a tap detector; tapping either one
 * opens the app list through HttpConnecter.
 */
using UnityEngine;

public class DevBanner : SingletonMonoBehaviour<DevBanner> {

	[SerializeField] private MyInputDetector upper_col;
	[SerializeField] private Transform upper_banner;

	[SerializeField] private MyInputDetector bottom_col;
	[SerializeField] private Transform bottom_banner;

	void Start(){
		upper_col.EntryTapAction(() =>{}, () => {
			HttpConnecter.OpenAppliList();
		});
		bottom_col.EntryTapAction(() =>{}, () => {
			HttpConnecter.OpenAppliList();
		});
	}

	public void ShowUpper(bool enable){
		// The AND means a true request still hides both objects when APP_ENV is PRODUCTION, while
		// false hides them in every environment.
		enable &= (BuildConst.APP_ENV != BuildConst.ENV.PRODUCTION);
		upper_col.gameObject.SetActive (enable);
		upper_banner.gameObject.SetActive (enable);
	}

	public void ShowBottom(bool enable){
		enable &= (BuildConst.APP_ENV != BuildConst.ENV.PRODUCTION);
		bottom_col.gameObject.SetActive (enable);
		bottom_banner.gameObject.SetActive (enable);
	}
}
