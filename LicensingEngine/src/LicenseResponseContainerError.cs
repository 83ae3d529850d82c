/*
 * Base response container holding the status string, plus the error variant, which presets "error"
 * and carries the numeric code returned with it.
 */
namespace LicensingEngine
{
   public abstract class LicenseResponseContainer
    {
        /// <summary>
        /// Response status
        /// </summary>
        public string status;

        protected LicenseResponseContainer()
        {
        }
    }

    public class LicenseResponseContainerError : LicenseResponseContainer
    {
        /// <summary>
        /// Error code.
        /// </summary>
        public int code;

        public LicenseResponseContainerError()
        {
            this.status = "error";
        }
    }
}
