using System.Collections.Generic;

namespace GoogleMobileAds.Api.Mediation
{
    /// <summary>
    /// Extra parameters for requesting an ad from an individual ad network in order to perform
    /// mediation.  Subclass and implement the required platform-specific fields for use with the
    /// platform-specific subclasses of the AdRequest.Builder.
    /// </summary>
    public abstract class MediationExtras
    {
        /// <summary>
        /// Gets or sets the Extras.
        /// </summary>
        /// <value>The extras.</value>
        public Dictionary<string, string> Extras { get; protected set; }

        /// <summary>
        /// Gets the class name of the platform-specific Android mediation extras builder.
        /// </summary>
        /// <value>The name of the Android mediation extra builder class.</value>
        public abstract string AndroidMediationExtraBuilderClassName { get; }

        /// <summary>
        /// Gets the class name of the platform-specific iOS mediation extras builder.
        /// </summary>
        /// <value>The name of the iOS mediation extra builder class.</value>
        public abstract string IOSMediationExtraBuilderClassName { get; }
    }
}
