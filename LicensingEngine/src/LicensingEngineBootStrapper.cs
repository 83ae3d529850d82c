/*
 * Builds a LicensingEngine wired to the HTTP license handler and to encrypted isolated-storage
 * persistence, using the bootstrapper's password, file name and product. Set these before calling
 * GetLicensingEngine, which is the only point where they are read.
 */
namespace LicensingEngine
{
    using System.Diagnostics;

    public class LicensingEngineBootStrapper
    {
        public LicensedProduct SupportedProduct { get; set; }

        /// <summary>
        /// Defaults to SystemIdentifierGetter.SystemId, read when the bootstrapper is created; it
        /// becomes the encryption password for the stored details.
        /// </summary>
        public string Password { get; set; } = SystemIdentifierGetter.SystemId;

        public string LicenseFileName = "license.txt";

        /// <summary>
        /// Creates engine object
        /// </summary>
        public LicensingEngine GetLicensingEngine()
        {
            LicensingEngine engine = new LicensingEngine
            {
                LicensingChecker = new LicensingChecker
                {
                    LicenseOperationsHandler = new LicenseOperationsHandlerInternet(),
                }
            };

            engine.DataManagement = new LicensingDataManagement()
            {
                Encryption = new Encryption<LicensingLocalDetails>()
                {
                    Password = this.Password
                },
                StorageHelper = new IsolatedStorageHelper()
                {
                    FileName = this.LicenseFileName
                }
            };

            // A missing product only logs a warning; the engine is still returned, with a null
            // SupportedProduct.
            if(this.SupportedProduct == null)
            {
                Trace.TraceWarning("!!! LicensingEngineBootStrapper : supported product is not defined !!!");
            }

            engine.SupportedProduct = this.SupportedProduct;
            return engine;
        }
    }
}
