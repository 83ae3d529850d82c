using System.Threading.Tasks;

namespace LicensingEngine
{
    /// <summary>
    /// Server-side license operations; tokens are raw and implementations normalise them.
    /// </summary>
    public interface ILicensingChecker
    {
        /// <summary>
        /// Requests a server, if license is valid
        /// </summary>
        Task<LicenseStatus> RequestLicenseCheck(string licenseToken, string deviceId);

        /// <summary>
        /// Activate
        /// </summary>
        Task<LicenseStatus> ActivateLicense(string licenseToken, string deviceId);

        /// <summary>
        /// De-activate
        /// </summary>
        Task<LicenseStatus> DeactivateLicense(string licenseToken, string deviceId);

        /// <summary>
        /// Obtains a product from server for a given license code
        /// </summary>
        Task<LicensedProduct> GetProductForLicenseToken(string licenseToken);
    }
}
