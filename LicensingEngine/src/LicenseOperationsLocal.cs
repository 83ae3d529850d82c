/*
 * Simulates the license server in memory for tests, using the same handler interface as the HTTP
 * version. Activation, deactivation and checks compare the token with CorrectSerialNumber and then
 * adjust ActivationsCount and DeviceToken. Each returns either a LicenseResponseContainerError
 * with one of the numeric codes below or a success container built from the current properties.
 * Because the state lives in the instance, the order of calls matters: a check fails with code 34
 * until an activation has raised ActivationsCount, and a deactivation lowers it again.
 */
namespace LicensingEngine
{
    using System;
    using System.Threading.Tasks;
    using log4net;

    /// <summary>
    /// Local implementation of license checks suitable for debug and test scenario
    /// </summary>
    public class LicenseOperationsLocal : ILicenseOperationsHandler
    {
        protected static readonly ILog Log = LogManager.GetLogger(typeof(LicensingChecker));

        /// <summary>
        /// Numeric codes placed in LicenseResponseContainerError.code, one for each simulated
        /// failure.
        /// </summary>
        private const int ErrorCodeNotFound = 31;
        private const int ErrorCodeExpired = 33;
        private const int ErrorCodeNotActivated = 34;
        private const int ErrorCodeTooManyActivations = 42;
        private const int ErrorCodeDeactivationFailed = 43;

        /// <summary>
        /// License expires at timestamp
        /// </summary>
        public DateTime LicenseExpirationDate { get; set; } = DateTime.Now;
        /// <summary>
        /// How many activations are allowed
        /// </summary>
        public int AllowedActivations { get; set; } = 1;

        /// <summary>
        /// Correct serial number for comparison
        /// </summary>
        private string _correctSerialNumber = "B8479128622D8566";
        /// <summary>
        /// Correct token for local comparison
        /// </summary>
        public string CorrectSerialNumber
        {
            get => this._correctSerialNumber;
            set
            {
                // Stores the normalized form, so a token assigned here with dashes or in lowercase
                // is later compared in uppercase without dashes; a value that fails normalization
                // throws.
                var correctValue = LicenseTokenCorrector.CorrectLicenseToken(value);

                if (string.IsNullOrEmpty(correctValue))
                {
                    throw new InvalidOperationException($"Wrong token for tests: {value}");
                }

                this._correctSerialNumber = correctValue;
            }
        }

        /// <summary>
        /// Number of activations when the license has been already activated, 0 otherwise
        /// </summary>
        public int ActivationsCount { get; set; }

        /// <summary>
        /// License type for test generation
        /// </summary>
        public LicenseType LicenseType { get; set; }

        /// <summary>
        /// Holds the device id of the latest successful activation; a deactivation must present the
        /// same id.
        /// </summary>
        public string DeviceToken { get; set; }

        /// <summary>
        /// Product container
        /// </summary>
        public LicenseCheckResponseContainerSuccess.ProductContainer LicensedProduct { get; set; }

        /// <summary>
        /// Builds a success reply from the current properties plus fixed versions, serials and a
        /// features value of 1; the "software" key maps to null, so consumers see that key with no
        /// version.
        /// </summary>
        private async Task<LicenseCheckResponseContainerSuccess> CreateLicenseContainerSuccess()
        {
            var versions = new System.Collections.Generic.Dictionary<string, LicenseCheckResponseContainerSuccess.VersionContainer>
            {
                {"app", new LicenseCheckResponseContainerSuccess.VersionContainer() {code = 30321, name = "3.3.21" } },
                {"doc", new LicenseCheckResponseContainerSuccess.VersionContainer() {code = 10100, name = "1.1.0" } },
                {"software", null},
                {"firmware", new LicenseCheckResponseContainerSuccess.VersionContainer() {code = 30903, name = "3.9.3" } }
            };
            // DateTimeOffset applies the machine's local offset to these local times, so both
            // values become Unix seconds.
            long expiredAt = new DateTimeOffset(this.LicenseExpirationDate).ToUnixTimeSeconds() ;
            long timeStamp = new DateTimeOffset(DateTime.Now).ToUnixTimeSeconds();

            // Task.FromResult keeps the asynchronous signature while the method completes
            // synchronously.
            return await Task.FromResult(new LicenseCheckResponseContainerSuccess
            {
                timestamp = timeStamp,
                version = versions,
                data = new LicenseCheckResponseContainerSuccess.DataContainer
                {
                    serials = "1200010,1200014",
                    features = 1,
                },
                type = (int)LicenseType,
                expiredAt = expiredAt,
                activation = new LicenseCheckResponseContainerSuccess.ActivationContainer
                {
                    max = this.AllowedActivations,
                    time = timeStamp,
                    value = ActivationsCount,
                    token = this.DeviceToken,
                },
                product = this.LicensedProduct,
            });
        }

        /// <summary>
        /// Compares the raw input with the normalized stored value, so the caller must pass the
        /// token already uppercased and without dashes.
        /// </summary>
        private bool CheckSerialNumber(string licenseToken)
        {
            return licenseToken == this.CorrectSerialNumber;
        }

        /// <summary>
        /// Expiry is inclusive: an expiration equal to the checked time already counts as expired.
        /// Since the property defaults to the construction time, activation reports expired unless
        /// a later date is set.
        /// </summary>
        private bool IsLicenseExpired(DateTime timeToCheck)
        {
            return this.LicenseExpirationDate.CompareTo(timeToCheck) <= 0;
        }

        public async Task<LicenseResponseContainer> RequestDeactivation(string licenseToken, string deviceId)
        {
            Log.Info($"RequestDeactivation({licenseToken} , {deviceId})");

            var result = new LicenseResponseContainerError();

            if (!this.CheckSerialNumber(licenseToken))
            {
                Log.Warn($"License serial number not matches");
                result.code = ErrorCodeNotFound;
                return result;
            }

            // Checked before the activation count, so a wrong device reports code 43 even when
            // nothing is activated.
            if (this.DeviceToken != deviceId)
            {
                Log.Warn($"Device id for deactivation does not match with the id used for activation");
                result.code = ErrorCodeDeactivationFailed;
                return result;
            }

            if (this.ActivationsCount == 0)
            {
                Log.Warn($"The license has been already deactivated (number of deactivations > number of activations)");
                result.code = ErrorCodeDeactivationFailed;
                return result;
            }

            // Only the count drops; DeviceToken keeps the old id, and the success reply shows the
            // reduced count.
            --this.ActivationsCount;
            Log.Info("Deactivation finished");
            return await this.CreateLicenseContainerSuccess();
        }

        /// <summary>
        /// Simulate License activation. Shoud be "synchronous" in respect to test. As the real server does
        /// </summary>
        public async Task<LicenseResponseContainer> RequestActivation(string licenseToken, string deviceId)
        {
            Log.Info($"RequestActivation({licenseToken} , {deviceId})");

            var result = new LicenseResponseContainerError();

            if (!this.CheckSerialNumber(licenseToken))
            {
                Log.Warn($"License serial number not matches");
                result.code = ErrorCodeNotFound;
                return result;
            }

            // Order matters: serial first (31), then expiry (33), then the activation limit (42);
            // the first check that fails decides the code.
            if (this.IsLicenseExpired(DateTime.Now))
            {
                Log.Warn($"License is expired");
                result.code = ErrorCodeExpired;
                return result;
            }

            // E.g. with AllowedActivations 1: at count 0, 1 < 1 is false and activation proceeds;
            // at count 1, 1 < 2 is true and code 42 is returned.
            if (this.AllowedActivations < ActivationsCount + 1)
            {
                Log.Warn($"Too many activations for the license");
                result.code = ErrorCodeTooManyActivations;
                return result;
            }

            ++this.ActivationsCount;
            // Each new activation replaces the device id, so only the latest device can
            // deactivate.
            this.DeviceToken = deviceId;
            Log.Info("License activated");
            return await this.CreateLicenseContainerSuccess();
        }

        /// <summary>
        /// Simulate License check. Shoud be "synchronous" in respect to test.
        /// As the real server does
        /// </summary>
        public async Task<LicenseResponseContainer> RequestLicenseCheck(string licenseToken)
        {
            Log.Info($"RequestLicenseCheck({licenseToken})");

            // Unlike activation and deactivation, an empty token throws here instead of returning
            // an error container.
            if (string.IsNullOrEmpty(licenseToken))
            {
                Log.Warn($"License token is empty");
                throw new InvalidTokenFormatException("Token has wrong format");
            }

            if (!this.CheckSerialNumber(licenseToken))
            {
                Log.Warn($"License serial number not matches");
                return new LicenseResponseContainerError { code = ErrorCodeNotFound };
            }

            // Expiry is not checked here, so an expired but activated license still gets a success
            // reply.
            if (this.ActivationsCount == 0)
            {
                Log.Warn($"License is not activated");
                return new LicenseResponseContainerError { code = ErrorCodeNotActivated };
            }

            Log.Info("License check finished");
            return await this.CreateLicenseContainerSuccess();
        }

        /// <summary>
        /// Simulate legacy call License check. Shoud be "synchronous" in respect to test.
        /// As the real server does
        /// </summary>
        public async Task<LicenseResponseContainer> RequestLicenseCheckWithoutActivationValidation(string licenseToken)
        {
            // allow to check non-matching license but w/o returning product info
            var licenseToCheckSuccess = await this.CreateLicenseContainerSuccess();

            // Compares the raw token with no checks for activation or expiry, so any token
            // succeeds and a mismatch only clears the product.
            if (this.CorrectSerialNumber != licenseToken)
            {
                licenseToCheckSuccess.product = null;
            }

            return licenseToCheckSuccess;
        }
    }
}
