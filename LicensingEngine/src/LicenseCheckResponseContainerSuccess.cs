namespace LicensingEngine
{
    using System.Collections.Generic;

    /// <summary>
    /// Field names are lowercase so they match the response keys as they stand.
    /// </summary>
    public class LicenseCheckResponseContainerSuccess : LicenseResponseContainer
    {
        /// <summary>
        /// License data timestamp
        /// </summary>
        public long timestamp;

        /// <summary>
        /// Packed versions
        /// </summary>
        public Dictionary<string, VersionContainer> version;

        /// <summary>
        /// License data
        /// </summary>
        public DataContainer data;

        /// <summary>
        /// License type
        /// </summary>
        public int type;

        /// <summary>
        /// The timestamp type while this license is actual
        /// </summary>
        public long expiredAt;

        /// <summary>
        /// Product for which it is licensed
        /// </summary>
        public ProductContainer product;

        /// <summary>
        /// Activation details
        /// </summary>
        public ActivationContainer activation;

        /// <summary>
        /// Only status is fixed here. Entries in version may be null, as the local handler's
        /// "software" entry shows.
        /// </summary>
        public LicenseCheckResponseContainerSuccess()
        {
            this.status = "success";
        }

        /// <summary>
        /// code is int here but long in AppVersion, so a code always widens without loss.
        /// </summary>
        public class VersionContainer
        {
            public int code;
            public string name;
        }

        public class DataContainer
        {
            /// <summary>
            /// Data serial numbers
            /// </summary>
            public string serials;

            /// <summary>
            /// Features number
            /// </summary>
            public uint features;
        }

        /// <summary>
        /// value is the current activation count; the local handler raises it on activation and
        /// lowers it on deactivation.
        /// </summary>
        public class ActivationContainer
        {
            /// <summary>
            /// Activation token
            /// </summary>
            public string token;

            /// <summary>
            /// Activation time
            /// </summary>
            public long time;

            /// <summary>
            /// How many times the license has been activated
            /// </summary>
            public int value;

            /// <summary>
            /// How many activations are allowed
            /// Empty value means infinity
            /// </summary>
            public int? max;
        }

        public class ProductContainer
        {
            /// <summary>
            /// Product name
            /// </summary>
            public string name;

            /// <summary>
            /// Product id
            /// </summary>
            public int id;

            /// <summary>
            /// Product alias
            /// </summary>
            public string alias;
        }
    }
}
