/*
 * Status bar that spreads connection, clock and battery widgets across the screen width and
 * refreshes them every 3 seconds, starting 1 second after Start.
 */
using UnityEngine;

public class DeviceInfos : MonoBehaviour {

	[SerializeField] private Transform connectInfo;
	[SerializeField] private UISprite sp_connect;

	[SerializeField] private Transform timeInfo;
	[SerializeField] private UILabel label_time_hour;
	[SerializeField] private UILabel label_time_minute;

	[SerializeField] private Transform batteryInfo;
	[SerializeField] private UILabel label_battery;
	[SerializeField] private UISprite sp_battery;
	[SerializeField] private UISprite sp_battery_frame;

	void Start(){
		// Connection sits 50 units in from the left edge, the clock at center and battery 50 units
		// in from the right; a ScreenWidth of 750 places them at -325, 0 and 325.
		connectInfo.transform.localPosition = Utility.setVectorX (connectInfo.transform.localPosition, -(SingletonMonoBehaviour<UIForward>.Instance.ScreenWidth/2f)+50f );
		timeInfo.transform.localPosition = Utility.setVectorX (timeInfo.transform.localPosition, 0f );
		batteryInfo.transform.localPosition = Utility.setVectorX (batteryInfo.transform.localPosition, (SingletonMonoBehaviour<UIForward>.Instance.ScreenWidth/2f)-50f );
		InvokeRepeating("UpdateInfos", 1.0f, 3.0f);
	}

	void UpdateInfos(){
		// Any reachability value other than the three listed falls back to the carrier sprite.
		switch( Application.internetReachability ){
		case NetworkReachability.NotReachable:
			sp_connect.spriteName = "txt_kengai";
			break;
		case NetworkReachability.ReachableViaCarrierDataNetwork:
			sp_connect.spriteName = "txt_4G";
			break;
		case NetworkReachability.ReachableViaLocalAreaNetwork:
			sp_connect.spriteName = "txt_Wi-Fi";
			break;
		default:
			sp_connect.spriteName = "txt_4G";
			break;

		}
		// Resizes the widget to the newly assigned sprite.
		sp_connect.MakePixelPerfect ();

		label_time_hour.text = Utility.getNow().ToString ("HH");
		label_time_minute.text = Utility.getNow().ToString ("mm");

		int currentBattery = PluginUtility.getCurrentBattery ();
		bool isCharged = PluginUtility.IsBatteryCharged ();
		label_battery.text = currentBattery.ToString ();
		// The bar is hidden at 0 percent.
		sp_battery.gameObject.SetActive (currentBattery > 0);
		// Width grows with integer math from 4 at 0 to 34 at 100; 57 percent gives 4 + 1710/100 =
		// 21.
		sp_battery.width = 4 + 30 * currentBattery / 100;
		sp_battery.color = (isCharged) ? Utility.GetColor (0x42ff33ffu) : Color.white;
	}
}
