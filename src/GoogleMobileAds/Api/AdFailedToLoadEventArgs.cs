using System;

namespace GoogleMobileAds.Api
{
    /// <summary>
    ///  Defines ad failed to load event args.
    /// </summary>
    public class AdFailedToLoadEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the message of the failed to load event.
        /// </summary>
        public string Message { get; set; }
    }
}
