namespace LicensingEngine
{
    /// <summary>
    /// Persists the single local license; load may throw or return null when none exists.
    /// </summary>
    public interface ILicensingDataManagement
    {
        /// <summary>
        /// Save licensing details
        /// </summary>
        void SaveLicensingInfo(LicensingLocalDetails licensingLocalDetails);

        /// <summary>
        /// Load licensing informations
        /// </summary>
        LicensingLocalDetails LoadLicensingInfo();

        /// <summary>
        /// Deletes the license, if any is present
        /// </summary>
        void DeleteLicense();
    }
}
