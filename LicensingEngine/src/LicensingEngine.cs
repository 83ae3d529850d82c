/*
 * Coordinates the locally saved license, held through DataManagement, with the server operations
 * of LicensingChecker, and reduces their statuses to ELicenseStatus values. Activation compares
 * the token's product with SupportedProduct, activates on the server with this machine's system
 * ID, and stores the returned serials, features, device ID and time locally. CheckLicense asks the
 * server about the stored serial and computer ID and refreshes the saved features on success.
 * Deactivation removes the local copy unless the server step reports no internet or an error.
 * Feature and serial queries read only the local copy.
 */
using System;
using System.Threading.Tasks;
using log4net;

namespace LicensingEngine
{
    public class LicensingEngine
    {
        /// <summary>
        /// Outcome of CheckDevicesSerials. Valid also covers licenses with the Developer feature,
        /// which skip the serial comparison.
        /// </summary>
        public enum SerialsCheckResult
        {
            Valid,
            LicenseLoadingError,
            LicenseSerialsEmpty,
            PairDeviceSerialsNotMatch
        }

        protected static readonly ILog Log = LogManager.GetLogger(typeof(LicensingEngine));

        #region properties

        /// <summary>
        /// When null, CheckProductForKey skips the product comparison and reports ProductOk.
        /// </summary>
        public LicensedProduct SupportedProduct { get; set; }
        /// <summary>
        /// LoadLicense and SaveLicense catch and log exceptions from this, but DeleteLicense calls
        /// it without a guard.
        /// </summary>
        public ILicensingDataManagement DataManagement { get; set; }

        public ILicensingChecker LicensingChecker { get; set; }

        #endregion

        #region interface

        /// <summary>
        /// Removes only the local copy; the activation on the server stays in place.
        /// </summary>
        public void DeleteLicense()
        {
            Log.Info("Delete license");
            DataManagement.DeleteLicense();
        }

        /// <summary>
        /// Deactivate a license on a web server.
        /// Attention: In case of lack of internet connection no deactivation will happen. That's why it's not safe to use this parameter for any license checking
        /// </summary>
        /// <returns>status of the deactivation</returns>
        public async Task<ELicenseStatus> DeactivateLicense()
        {
            Log.Info("DeactivateLicense");

            // The local license is loaded before LicensingChecker is tested, so a missing license
            // returns LicenseNotFound even when no checker is set.
            var license = LoadLicense();
            if (license == null)
            {
                Log.Info("DeactivateLicense: license == null -> LicenseNotFound");
                return ELicenseStatus.LicenseNotFound;
            }

            if (LicensingChecker == null)
            {
                Log.Warn($"LicensingChecker == null");
                throw new ArgumentNullException(nameof(LicensingChecker));
            }

            // Uses the same cached device ID source as ActivateLicense.
            var deviceId = SystemIdentifierGetter.SystemId;
            var serverResponse = await LicensingChecker.DeactivateLicense(license.SerialNumber, deviceId);

            // Only the no-internet and error statuses stop here. Success and any status these
            // cases do not match, including null, fall through and delete the local license.
            switch (serverResponse)
            {
                case LicenseCheckStatusSuccess _:
                    Log.Info("DeactivateLicense: LicenseCheckStatusSuccess");
                    break;
                case LicenseCheckStatusNoInternet _:
                    Log.Info("Unable to check license in internet");
                    return ELicenseStatus.NoInternet;
                case LicenseStatusError _:
                    Log.Info("DeactivateLicense: error");
                    return ELicenseStatus.GeneralError;
            }

            DeleteLicense();
            return ELicenseStatus.LicenseOk;
        }

        /// <summary>
        /// Gets the information whether the given master and slave serial are in connection with the saved license
        /// </summary>
        public SerialsCheckResult CheckDevicesSerials(string master, string slave, bool isPair = false)
        {
            Log.Info("CheckDevicesSerials");
            var license = LoadLicense();
            if (license == null)
            {
                Log.Info("CheckDevicesSerials: license == null -> return false");
                return SerialsCheckResult.LicenseLoadingError;
            }

            //we check serials only if we don't have Developer feature
            if (license.LicenseFeatures.HasFlag(FeatureType.Developer))
            {
                return SerialsCheckResult.Valid;
            }

            // Only the first stored serial is compared, against either device. With serials [X,
            // Y], a master of Y gives PairDeviceSerialsNotMatch, while a master or slave of X
            // gives Valid.
            var serials = license.DevicesSerialNumbers;

            // An empty or missing serial list is reported separately from a mismatch.
            if (serials == null || serials.Count == 0)
            {
                Log.Info("CheckDevicesSerials: license contains no serials to check -> return false");
                return SerialsCheckResult.LicenseSerialsEmpty;
            }

            //if first serial is correct -> license checking is passed
            if (serials[0] == master || serials[0] == slave)
            {
                return SerialsCheckResult.Valid;
            }

            return SerialsCheckResult.PairDeviceSerialsNotMatch;
        }

        public FeaturesContainer GetFeaturesContainer()
        {
            Log.Info("GetFeaturesContainer");
            var license = LoadLicense();
            Log.Info("GetFeaturesContainer: license is "+(license==null?"NULL":"OK"));
            if (license != null)
            {
                return new FeaturesContainer(license.LicenseFeatures);
            }
            // Without a saved license, the container holds no features.
            return new FeaturesContainer(FeatureType.None);
        }

        /// <summary>
        /// Checks if a feature is supported by the given license
        /// It also checks for the presence of "developer" flag in license. If found the method will return true for any feature
        /// </summary>
        /// <param name="feature">string representation of the license feature, which must be check</param>
        /// <returns>true, if the license has either given features or Developer flag</returns>
        public bool CheckLicenseFeature(string feature)
        {
            // Any feature name containing "develop" in any letter case, such as "Developers", is
            // treated as Developer. feature must not be null, because ToLower is called on it.
            if (feature.ToLower().Contains("develop"))
            {
                feature = FeatureType.Developer.ToString();
            }
            // Parsing ignores case and, as Enum.TryParse does, also accepts numeric strings and
            // comma-separated names: "2" gives EBoosting, and "Developer, EBoosting" gives both
            // bits.
            if (!Enum.TryParse(feature, true, out FeatureType flag))
            {
                Log.Warn($"CheckLicenseFeature: unable to find enum for feature '{feature}' -> return false");
                return false;
            }

            var license = LoadLicense();
            if (license == null)
            {
                Log.Warn("CheckLicenseFeature: license == null -> false");
                return false;
            }

            // Developer grants every feature. Otherwise HasFlag needs all bits of flag to be
            // present, and a parsed None, being zero, always passes.
            return license.LicenseFeatures.HasFlag(FeatureType.Developer) || license.LicenseFeatures.HasFlag(flag);
        }

        /// <summary>
        /// Check saved license locally and by async request to a server
        /// </summary>
        /// <returns>status of the license check</returns>
        public async Task<ELicenseStatus> CheckLicense()
        {
            Log.Info("CheckLicense");
            //load license - check if saved locally
            var license = LoadLicense();
            if (license == null)
            {
                Log.Info("CheckLicense: license == null -> LicenseNotFound");
                return ELicenseStatus.LicenseNotFound;
            }

            GetCurrentTime();

            //license saved
            if (LicensingChecker == null)
            {
                Log.Warn($"LicensingChecker == null");
                throw new ArgumentNullException(nameof(LicensingChecker));
            }

            Log.Info("CheckLicense: check license for serial " + license.SerialNumber);
            // The server is asked with the computer ID stored at activation, not the current
            // system ID, so the device match in LicensingChecker compares against the value the
            // server returned then.
            var serverResponse = await LicensingChecker.RequestLicenseCheck(license.SerialNumber, license.ComputerID);
            switch (serverResponse)
            {
                case LicenseCheckStatusSuccess success:
                    Log.Info("CheckLicense: LicenseCheckStatusSuccess");
                    // On success, the server's features replace the saved ones and the license is
                    // written back, so later local feature queries reflect the server.
                    license.LicenseFeatures = success.Features;
                    SaveLicense(license);
                    return ELicenseStatus.LicenseOk;

                case LicenseCheckStatusNoInternet _:
                    Log.Info("Unable to check license in internet");
                    return ELicenseStatus.NoInternet;

                case LicenseStatusDeviceIdNotMatch _:
                    Log.Info("Device ID not matches with saved on server during activation");
                    return ELicenseStatus.DeviceIDNotMatch;

                // A serial that the server reports as not activated is treated the same as having
                // no license.
                case LicenseCheckStatusNotActivated _:
                    Log.Info("License for given serial is not activated");
                    return ELicenseStatus.LicenseNotFound;

                case LicenseStatusError _:
                    Log.Info("CheckLicense: error");
                    return ELicenseStatus.GeneralError;
            }

            // Reached for null or for any status that no case above matches.
            return ELicenseStatus.GeneralError;
        }

        /// <summary>
        /// Returns null both when nothing is stored and when loading throws, including when
        /// DataManagement is unset; callers treat null as no license.
        /// </summary>
        public LicensingLocalDetails LoadLicense()
        {
            LicensingLocalDetails license = null;
            try
            {
                license = DataManagement.LoadLicensingInfo();
                Log.Info("CheckLicense: loaded license");
            }
            catch(Exception e)
            {
                Log.Info("Exception on loading license: " + e.Message);
            }

            return license;
        }

        #endregion

        #region help

        private static DateTime GetCurrentTime()
        {            
            return DateTime.Now;
        }

        /// <summary>
        /// Matching any one of name, alias or ID is enough; for example, a product with a different
        /// name but the same ID gives ProductOk. A null product from the checker, meaning a bad
        /// token or a failed lookup, gives ProductNotFound.
        /// </summary>
        public async Task<ELicenseStatus> CheckProductForKey(string serialNumber)
        {
            //if no product for license check is set -> consider the check is OK
            if (SupportedProduct != null)
            {
                var prodct = await LicensingChecker.GetProductForLicenseToken(serialNumber);
                if (prodct == null)
                {
                    Log.Warn($"Unable to obtain product allowed for key {serialNumber}");
                    return ELicenseStatus.ProductNotFound;

                }
                if ((prodct.ProductName == SupportedProduct.ProductName)
                    || (prodct.ProductNameAlias == SupportedProduct.ProductNameAlias)
                    || (prodct.ProductId == SupportedProduct.ProductId))
                {
                    return ELicenseStatus.ProductOk;
                }
                Log.Warn($"Product supported by license does not match with software product: name == {prodct.ProductName}, alias == {prodct.ProductNameAlias}, id == {prodct.ProductId}");
                return ELicenseStatus.ProductNotMatch;
            }
            Log.Warn("ActivateLicense: supported product is not defined, ignore product check");
            return ELicenseStatus.ProductOk;
        }
        
        /// <summary>
        /// The product check runs first, so a key for another product is never sent for activation.
        /// Exceptions from either step become GeneralError before any local change is made.
        /// </summary>
        public async Task<ELicenseStatus> ActivateLicense(string serialNumber)
        {
            Log.Info("Call activating license for serial "+serialNumber);

            var deviceId = SystemIdentifierGetter.SystemId;
            LicenseStatus serverResponse = null;
            try
            {
                var productCheckResult = await CheckProductForKey(serialNumber); 
                if (productCheckResult != ELicenseStatus.ProductOk)
                {
                    Log.Warn("Product check failed => do not activate a license");
                    return productCheckResult;
                }
                serverResponse = await LicensingChecker.ActivateLicense(serialNumber, deviceId);
                Log.Info($"Activation on licensing server done. Result: {serverResponse}");
            }
            catch(Exception ex)
            {
                Log.Warn("Exception on license activation: "+ex.Message);
                return ELicenseStatus.GeneralError;
            }
            // An existing saved license is reused, so on no internet or a general error only its
            // serial changes and its other stored fields remain.
            var tempLocalLicense = LoadLicense() ?? new LicensingLocalDetails();
            tempLocalLicense.SerialNumber = serialNumber;
            var result = ELicenseStatus.GeneralError;
            switch (serverResponse)
            {
                // Success copies the server's activation time, device ID, serials and features
                // into the local record.
                case LicenseCheckStatusSuccess successResponse:
                    tempLocalLicense.ActivationTime = successResponse.LastActivationTimeStamp;
                    tempLocalLicense.ComputerID = successResponse.DeviceId;
                    tempLocalLicense.DevicesSerialNumbers = successResponse.Serials;
                    tempLocalLicense.LicenseFeatures = successResponse.Features;
                    result = ELicenseStatus.LicenseOk;
                    break;

                case LicenseActivationStatusNoInternet _:
                    result = ELicenseStatus.NoInternet;
                    break;

                // These statuses return without saving, which leaves the stored license as it was.
                case LicenseActivationStatusNotFound _:
                    return ELicenseStatus.LicenseNotFound;

                case LicenseStatusWrongSerialNumberFormat _:
                    return ELicenseStatus.InvalidSerialNumberFormat;

                case LicenseStatusExpired _:
                    return ELicenseStatus.LicenseExpired;

                case LicenseStatusTooManyActivations _:
                    Log.Warn("Too many activation result of ActivateLicense");
                    return ELicenseStatus.TooManyActivations;

                case LicenseStatusError _:
                    result = ELicenseStatus.GeneralError;
                    break;

            }
            
            // Reached on success, no internet, an error status or an unmatched response; an
            // unmatched response keeps GeneralError.
            SaveLicense(tempLocalLicense);
            return result;
        }

        /// <summary>
        /// Failures are only logged, so callers cannot tell whether the license was written.
        /// </summary>
        public void SaveLicense(LicensingLocalDetails license)
        {
            try
            {
                Log.Info("Save activated license local");
                DataManagement.SaveLicensingInfo(license);
            }
            catch (Exception e)
            {
                Log.Error("Exception on saving local license information: " + e.Message);
            }
        }
        #endregion
    }
}
