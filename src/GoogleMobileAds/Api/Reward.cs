using System;

namespace GoogleMobileAds.Api
{
    /// <summary>
    /// Reward event args.
    /// </summary>
    public class Reward : EventArgs
    {
        /// <summary>
        /// Gets or sets type of the reward.
        /// </summary>
        /// <value>The type of the reward.</value>
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets amount rewarded.
        /// </summary>
        /// <value>The amount rewarded.</value>
        public double Amount { get; set; }
    }
}
