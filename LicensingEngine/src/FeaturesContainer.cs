namespace LicensingEngine
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// Helper class for storing and generating features stuffs
    /// </summary>
    public class FeaturesContainer
    {
        /// <summary>
        /// Flags value: one license can carry several features at once.
        /// </summary>
        private readonly FeatureType _availableFeatures;

        /// <summary>
        /// Constructor uses license's available features
        /// </summary>
        public FeaturesContainer(FeatureType  availableFeatures)
        {
            this._availableFeatures = availableFeatures;
        }

        /// <summary>
        /// Check if license has a given feature
        /// </summary>
        public bool HasFeature(FeatureType feature)
        {
            // Developer grants every feature. A requested value of zero always passes, because
            // HasFlag of zero is true.
            return this._availableFeatures.HasFlag(FeatureType.Developer) || this._availableFeatures.HasFlag(feature);
        }

        /// <summary>
        /// Implements checking available features on app's or script's demand 
        /// </summary>
        public bool OnCheckFeature(string feature)
        {
            // Names are matched case-sensitively. Numeric strings and comma-separated names also
            // parse.
            if (Enum.TryParse(feature, out FeatureType featureTypeValue))
            {
                return this.HasFeature(featureTypeValue);
            }

            // An unknown name does not throw; only a Developer license grants it.
            Trace.TraceWarning($"{nameof(this.OnCheckFeature)}: unable to parse feature to check \'{feature}\', check if DEVELOPER enabled");
            return this.HasFeature(FeatureType.Developer); // if you are developer you can use any feature
        }
    }
}
