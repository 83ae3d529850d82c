/*
 * Two stores for the licensing details kept on the local machine. One only holds the last saved
 * object in memory; the other encrypts the details to a string and hands it to a storage helper.
 * Both expose save, load and delete, and load yields null when nothing is stored.
 */
namespace LicensingEngine
{
    using log4net;

    public class LicensingDataManagementDummy : ILicensingDataManagement
    {
        protected static readonly ILog Log = LogManager.GetLogger(typeof(LicensingDataManagementDummy));

        /// <summary>
        /// In-memory copy; it is null until a save and again after DeleteLicense.
        /// </summary>
        public LicensingLocalDetails LocalDetails { get; set; }

        public void SaveLicensingInfo(LicensingLocalDetails licensingLocalDetails)
        {
            Log.Info("SaveLicensingInfo");
            this.LocalDetails = licensingLocalDetails;
        }

        public LicensingLocalDetails LoadLicensingInfo()
        {
            Log.Info("LoadLicensingInfo");
            return this.LocalDetails;
        }

        public void DeleteLicense()
        {
            Log.Info("DeleteLicense");
            this.LocalDetails = null;
        }
    }


    public class LicensingDataManagement : ILicensingDataManagement
    {
        protected static readonly ILog Log = LogManager.GetLogger(typeof(LicensingDataManagement));

        /// <summary>
        /// StorageHelper and Encryption must both be assigned before any call, or the methods fail
        /// with a null reference.
        /// </summary>
        public IStorageHelper StorageHelper { get; set; }

        public IEncryption<LicensingLocalDetails> Encryption { get; set; }

        public void SaveLicensingInfo(LicensingLocalDetails licensingLocalDetails)
        {
            Log.Info("Save license local");
            string licensingLocalDetailsEncrypted = this.Encryption.Encrypt(licensingLocalDetails);
            this.StorageHelper.SaveLicensingInfo(licensingLocalDetailsEncrypted);
        }

        public LicensingLocalDetails LoadLicensingInfo()
        {
            Log.Info("Load license local");
            string licensingLocalDetailsEncrypted = this.StorageHelper.LoadLicensingInfo();
            // Returning early keeps Decrypt from receiving null when nothing has been stored.
            if (licensingLocalDetailsEncrypted == null) return null;
            return this.Encryption.Decrypt(licensingLocalDetailsEncrypted);
        }

        public void DeleteLicense()
        {
            Log.Info("Delete license local");
            this.StorageHelper.DeleteLicenseFile();
        }
    }
}
