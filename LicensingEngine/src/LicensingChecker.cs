/*
 * Talks to the licensing server through LicenseOperationsHandler and turns its raw response
 * containers into typed license status objects. Each operation first normalizes the token with
 * LicenseTokenCorrector and returns a wrong-format status when that yields null or empty. Every
 * server call goes through RequestLicenseActionInt, which awaits the handler task, turns
 * exceptions into statuses, and sends success containers to ParseLicenseSuccess and error
 * containers to GetErrorStatus. Activation and deactivation both run a license check first and use
 * its status to decide whether to send the second request.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using log4net;
using Newtonsoft.Json;

namespace LicensingEngine
{
    public class LicensingChecker : ILicensingChecker
    {
        protected static readonly ILog Log = LogManager.GetLogger(typeof(LicensingChecker));

        /// <summary>
        /// Must be set before any public request, because the public methods call it directly to
        /// build the task they pass on.
        /// </summary>
        public ILicenseOperationsHandler LicenseOperationsHandler { get; set; }

        /// <summary>
        /// Server timestamps are Unix seconds and are converted to the machine's local time.
        /// </summary>
        private static DateTime GetDateFromTimeStamp(long timestamp) => DateTimeOffset.FromUnixTimeSeconds(timestamp).LocalDateTime;

        /// <summary>
        /// Copies the server's success payload into a status object. Missing version, activation,
        /// data or product sections are tolerated by leaving those properties at their defaults.
        /// </summary>
        private static LicenseCheckStatusSuccess ParseLicenseSuccess(LicenseCheckResponseContainerSuccess success)
        {
            var successResult = new LicenseCheckStatusSuccess();
            if (success.version != null && success.version.TryGetValue("app", out var versionInfo))
            {
                if (versionInfo != null)
                {
                    successResult.AppVersion = new AppVersion(versionInfo.code, versionInfo.name);
                }
            }

            // The server's numeric type maps by value onto LicenseType, so 0 becomes SW1 and 1
            // becomes SW2.
            var type = (LicenseType)success.type;
            successResult.LicenseType = type;
            successResult.TimeStamp = GetDateFromTimeStamp(success.timestamp);
            if (success.activation!=null)
            {
                successResult.AllowedActivations = success.activation.max;
                successResult.NumberOfActivations = success.activation.value;
                successResult.DeviceId = success.activation.token;
                successResult.LastActivationTimeStamp = GetDateFromTimeStamp(success.activation.time);
            }
            

            // Only SW2 licenses get an expiry date; for other types ExpireDate keeps its default,
            // which DeactivateLicense tests against null.
            if (type==LicenseType.SW2)
            {
                successResult.ExpireDate = GetDateFromTimeStamp(success.expiredAt);
            }

            if (success.data!=null)
            {
                // features is a bit mask, so 3 gives Developer | EBoosting. serials is a
                // comma-separated list, so "A,B" yields two entries in that order.
                successResult.Features = (FeatureType) success.data.features;
                successResult.Serials = success.data.serials.Split(',').ToList();
            }

            if (success.product!=null)
            {
                successResult.Product = new LicensedProduct()
                                        {
                                            ProductId = success.product.id,
                                            ProductName = success.product.name,
                                            ProductNameAlias = success.product.alias
                                        };
            }
            return successResult;
        }

        /// <summary>
        /// Maps a server error code to a specific status. Codes outside the listed cases throw
        /// ArgumentOutOfRangeException, and RequestLicenseActionInt does not catch it because it
        /// calls this method after its try block.
        /// </summary>
        private static LicenseStatus GetErrorStatus(LicenseResponseContainerError error)
        {
            var errorCode = (ErrorCode)error.code;
            switch (errorCode)
            {
                // These three codes share one general error status that keeps the original code
                // for callers to inspect.
                case ErrorCode.None:
                case ErrorCode.UnknownType:
                case ErrorCode.Empty:
                    return new LicenseStatusGeneralError() { ErrorCode = errorCode };

                // Both connectivity codes collapse into the same no-internet status.
                case ErrorCode.ServerUnavailable:
                case ErrorCode.NoInternet:
                    return new LicenseActivationStatusNoInternet();

                case ErrorCode.NotFound:
                    return new LicenseActivationStatusNotFound();

                case ErrorCode.Expired:
                    return new LicenseStatusExpired();

                case ErrorCode.TooManyActivations:
                    return new LicenseStatusTooManyActivations();

                case ErrorCode.NotActivated:
                    return new LicenseCheckStatusNotActivated();

                case ErrorCode.ValidationError:
                    return new LicenseActivationStatusValidationError();

                case ErrorCode.LicenseAlreadyActivated:
                    return new LicenseActivationStatusAlreadyActivated();

                case ErrorCode.DeactivationFailed:
                    return new LicenseDeactivationFailed();

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Awaits a handler task and converts its outcome into a status.
        /// </summary>
        private async Task<LicenseStatus> RequestLicenseActionInt(Task<LicenseResponseContainer> licenseAction)
        {
            if (LicenseOperationsHandler == null || licenseAction == null)
            {
                return null;
            }
            LicenseResponseContainer licenseResponseContainer;
            // An InvalidTokenFormatException becomes a wrong-format status; any other exception,
            // including a network failure, is reported as no internet.
            try
            {
                licenseResponseContainer = await licenseAction;
            }
            catch (InvalidTokenFormatException e)
            {
                Log.Warn("InvalidTokenFormatException: " + e.Message);
                return new LicenseStatusWrongSerialNumberFormat();
            }
            catch (Exception e)
            {
                Log.Warn($"CheckLicense: Exception on licensing API access: " + e.Message);
                return new LicenseCheckStatusNoInternet();
            }
            // A null container, or a container of an unknown type, falls through to the default
            // general error.
            switch (licenseResponseContainer)
            {
                case LicenseCheckResponseContainerSuccess successContainer:
                    return ParseLicenseSuccess(successContainer);
                case LicenseResponseContainerError errorContainer:
                    return GetErrorStatus(errorContainer);
                default:
                    return new LicenseStatusGeneralError();
            }
        }

        /// <summary>
        /// A successful check is accepted only if the device ID stored on the server equals
        /// deviceId; otherwise the success is replaced by a device-mismatch status. Non-success
        /// statuses pass through unchanged.
        /// </summary>
        public async Task<LicenseStatus> RequestLicenseCheck(string licenseToken, string deviceId)
        {
            
            Log.Info("RequestLicenseCheck for serial "+licenseToken);

            var formattedToken = LicenseTokenCorrector.CorrectLicenseToken(licenseToken);
            if (string.IsNullOrEmpty(formattedToken))
            {
                return new LicenseStatusWrongSerialNumberFormat();
            }

            var result = await RequestLicenseActionInt(LicenseOperationsHandler.RequestLicenseCheck(formattedToken));
            if (result is LicenseCheckStatusSuccess successResult && !CheckDeviceID(successResult, deviceId))
            {
                Log.Info($"Check device ID failed => license check failed.");
                return new LicenseStatusDeviceIdNotMatch();
            }
            return result;
        }

        /// <summary>
        /// Fails when either input is null or when the server holds no device ID, so an empty
        /// server ID never matches, not even an empty local ID.
        /// </summary>
        private bool CheckDeviceID(LicenseCheckStatusSuccess serverResponse, string localId)
        {
            if (serverResponse == null || localId == null)
            {
                Log.Warn($"CheckDeviceID: serverResponse == null || licensingLocal == null");
                return false;
            }

            var result = !String.IsNullOrEmpty(serverResponse.DeviceId) && localId == serverResponse.DeviceId;
            if (!result)
            {
                Log.Info($"Local saved device token ({localId}) does not match with the ID ({serverResponse.DeviceId}) saved on server");
            }
            return result;
        }
        

        /// <summary>
        /// Deactivation is sent only after a successful check. Any other check status, such as not
        /// activated or no internet, is returned without contacting the server a second time.
        /// </summary>
        public async Task<LicenseStatus> DeactivateLicense(string licenseToken, string deviceId)
        {
            Log.Info("DeactivateLicense for serial " + licenseToken);

            var formattedToken = LicenseTokenCorrector.CorrectLicenseToken(licenseToken);
            if (string.IsNullOrEmpty(formattedToken))
            {
                return new LicenseStatusWrongSerialNumberFormat();
            }
            
            var result = await RequestLicenseActionInt(LicenseOperationsHandler.RequestLicenseCheck(formattedToken));
            if (result is LicenseCheckStatusSuccess successResult)
            {
                // Compares the server's timestamp, not the local clock, with the expiry date. For
                // example, a server time one day past ExpireDate returns expired and leaves the
                // activation in place.
                if (successResult.ExpireDate != null && successResult.TimeStamp > successResult.ExpireDate)
                {
                    Log.Info("DeactivateLicense: support is expired -> do nothing");
                    return new LicenseStatusExpired();
                }
                Log.Info("DeactivateLicense: proceed to deactivation");
                // The deactivation status replaces the check result, so the caller sees only the
                // outcome of the second request.
                result = await RequestLicenseActionInt(LicenseOperationsHandler.RequestDeactivation(formattedToken, deviceId));
            }
            Log.Info($"DeactivateLicense: result status {result}"); 
            return result;
        }

        /// <summary>
        /// A successful check means this token is already activated, and that is reported as too
        /// many activations. Only a not-activated status leads to the activation request; every
        /// other status is returned as it is.
        /// </summary>
        public async Task<LicenseStatus> ActivateLicense(string licenseToken, string deviceId)
        {
            Log.Info("ActivateLicense for serial " + licenseToken);

            var formattedToken = LicenseTokenCorrector.CorrectLicenseToken(licenseToken);
            if (string.IsNullOrEmpty(formattedToken))
            {
                return new LicenseStatusWrongSerialNumberFormat();
            }
            var checkResult = await RequestLicenseActionInt(LicenseOperationsHandler.RequestLicenseCheck(formattedToken));
            if (checkResult is LicenseCheckStatusSuccess)
            {
                Log.Info("ActivateLicense: check of license results success -> the license has been already activated");
                return new LicenseStatusTooManyActivations();
            }

            if (checkResult is LicenseCheckStatusNotActivated)
            {
                Log.Info("ActivateLicense: check of license results 'not activated' -> proceed to activation");
                var activationResult = await RequestLicenseActionInt(LicenseOperationsHandler.RequestActivation(formattedToken,deviceId));
                return activationResult;
            }

            Log.Warn($"ActivateLicense: unable to activate, license check status : {checkResult}");

            return checkResult;
        }

        /// <summary>
        /// Uses the check variant without activation validation, so the product can be read for a
        /// token that is not yet activated. Any failure yields null rather than a status.
        /// </summary>
        public async Task<LicensedProduct> GetProductForLicenseToken(string licenseToken)
        {
            var formattedToken = LicenseTokenCorrector.CorrectLicenseToken(licenseToken);
            if (string.IsNullOrEmpty(formattedToken))
            {
                Log.Warn($"GetProductForLicenseToken: license token is wrong: "+licenseToken);
                return null;
            }

            var result = await RequestLicenseActionInt(LicenseOperationsHandler.RequestLicenseCheckWithoutActivationValidation(formattedToken));
            if (result is LicenseCheckStatusSuccess successResult)
            {
                return successResult.Product;
            }
            Log.Warn($"GetProductForLicenseToken: getting product for token {licenseToken} failed, status is {result}");
            return null;
        }

    }
}
