/*
 * Banner layout tweaks for iPhone X, loaded once from the Resources asset named ZensatraAdSetting
 * and then cached in a static field.
 */
namespace Zensatra.Ad
{
	using System;
	using UnityEngine;
	using UnityEngine.UI;
	
	public class AdSetting : ScriptableObject
	{
		public float bannerOffsetBottomForIPhoneX;
		public Boolean ignoreStatusBarHeightForIPhoneX;
		
		private static AdSetting _instance;
		
		public static AdSetting instance
		{
			get
			{
				return _instance ?? (_instance = Resources.Load<AdSetting>("ZensatraAdSetting"));
			}
		}
	}
}
