using System;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    /// <summary>
    ///  Defines custom native event args.
    /// </summary>
    public class CustomNativeEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the custom native ad.
        /// </summary>
        public CustomNativeTemplateAd nativeAd { get; set; }
    }
}
