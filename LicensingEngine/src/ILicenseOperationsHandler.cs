/*
 * Asynchronous server operations on a license token that return response containers, which
 * LicensingChecker calls with corrected tokens and maps to status objects.
 */
using System.Threading.Tasks;

namespace LicensingEngine
{
    public interface ILicenseOperationsHandler
    {
        Task<LicenseResponseContainer> RequestDeactivation(string licenseToken, string deviceId);
        Task<LicenseResponseContainer> RequestActivation(string licenseToken, string deviceId);
        Task<LicenseResponseContainer> RequestLicenseCheck(string licenseToken);
        Task<LicenseResponseContainer> RequestLicenseCheckWithoutActivationValidation(string licenseToken);
    }
}
