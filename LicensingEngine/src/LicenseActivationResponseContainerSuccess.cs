/*
 * Success response container whose status is preset to "success" at construction.
 */
namespace LicensingEngine
{
    public class LicenseActivationResponseContainerSuccess : LicenseResponseContainer
    {
        public LicenseActivationResponseContainerSuccess()
        {
            this.status = "success";
        }
    }
}
