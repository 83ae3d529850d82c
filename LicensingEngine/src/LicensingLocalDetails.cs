namespace LicensingEngine
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Per-machine license record, encrypted as a whole by LicensingDataManagement before saving.
    /// </summary>
    public class LicensingLocalDetails
    {
        public string SerialNumber { get; set; }

        /// <summary>
        /// Null means not activated
        /// </summary>
        public Nullable<DateTime> ActivationTime { get; set; }

        public DateTime InstallationTime { get; set; }

        /// <summary>
        /// Unique computer id
        /// </summary>
        public string ComputerID { get; set; }

        public List<string> DevicesSerialNumbers { get; set; }

        /// <summary>
        /// List of features enabled with this license
        /// </summary>
        public FeatureType LicenseFeatures { get; set; }
    }
}
