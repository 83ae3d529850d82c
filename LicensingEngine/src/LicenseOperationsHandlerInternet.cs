/*
 * Performs license operations against a remote server over HTTP. Each public request builds an
 * empty multipart body whose content headers carry the normalized license token and, for
 * activation and deactivation, the device id. It posts that body to one of four endpoints under
 * BaseURL, and ParseResponseString then reads the JSON "status" field to choose the success or the
 * error container. A missing, non-200 or unrecognized response ends in InvalidOperationException,
 * and a malformed license token ends in InvalidTokenFormatException before any request is sent.
 */
namespace LicensingEngine
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;
    using log4net;
    using Newtonsoft.Json.Linq;

    public class LicenseOperationsHandlerInternet : ILicenseOperationsHandler
    {
        protected static readonly ILog Log = LogManager.GetLogger(typeof(LicenseOperationsHandlerInternet));

        private const string LICENSE_CHECK = "api/license-av-check";
        private const string LICENSE_CHECK_NO_ACTIVATION_VALIDATION = "api/license-check";
        private const string LICENSE_ACTIVATE = "api/license-av-start";
        private const string LICENSE_DEACTIVATE = "api/license-av-stop";

        private const string STATUS_SUCCESS = "success";
        private const string STATUS_ERROR = "error";

        public string BaseURL { get; set; } = System.Configuration.ConfigurationManager.AppSettings["LicenseServerBaseURL"] ?? "http://license.example/";

        /// <summary>
        /// Rebuilt on every access, so a changed BaseURL takes effect on the next request; an
        /// invalid string throws UriFormatException here.
        /// </summary>
        private Uri URIBase
        {
            get
            {
                return new Uri(this.BaseURL);
            }
        }

        private Uri URLLicenseCheck
        {
            get
            {
                return new Uri(this.URIBase, LICENSE_CHECK);
            }
        }

        private Uri URLLicenseCheckWithoutValidation
        {
            get
            {
                return new Uri(this.URIBase, LICENSE_CHECK_NO_ACTIVATION_VALIDATION);
            }
        }

        private Uri URLLicenseActivate
        {
            get
            {
                return new Uri(this.URIBase, LICENSE_ACTIVATE);
            }
        }

        private Uri URLLicenseDeactivate
        {
            get
            {
                return new Uri(this.URIBase, LICENSE_DEACTIVATE);
            }
        }

        private readonly HeaderComposer _headerComposer = new HeaderComposer();

        private async Task<string> ProceedApiAccess(Uri uriToCall, HttpContent httpContent)
        {
            using (var httpClient = new HttpClient())
            {
                // A request that takes longer than five seconds is cancelled, and this surfaces as
                // TaskCanceledException from PostAsync rather than as a null result.
                httpClient.Timeout = TimeSpan.FromSeconds(5);
                var result = await httpClient.PostAsync(uriToCall, httpContent);

                // A null return here or below makes ParseResponseString throw, because
                // GetStatusEnum maps null input to no status.
                if (result?.Content == null)
                {
                    Log.Warn($"{nameof(this.ProceedApiAccess)}: server returns empty content");
                    return null;
                }

                // Only 200 counts as success; other 2xx codes are treated as failures too.
                if (result.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    Log.Warn($"{nameof(this.ProceedApiAccess)}: server returns non-successful status code: {result.StatusCode}");
                    return null;
                }

                return await result.Content.ReadAsStringAsync();
            }
        }

        /// <summary>
        /// The Conditional attribute removes calls to this method from builds that lack the DEBUG
        /// symbol.
        /// </summary>
        [Conditional("DEBUG")]
        private static void LogResponse(string responseString)
        {
            Log.Debug("Response: " + responseString);
        }

        /// <summary>
        /// Sends the same pair of headers as activation, the license token and the device id, but
        /// to the stop endpoint.
        /// </summary>
        public async Task<LicenseResponseContainer> RequestDeactivation(string licenseToken, string deviceId)
        {
            var httpContentHeaders = this._headerComposer.GetLicenseActivationHeaders(licenseToken, deviceId);
            var responseString = await this.ProceedApiAccess(this.URLLicenseDeactivate, httpContentHeaders);
            return ParseResponseString(responseString);
        }

        public async Task<LicenseResponseContainer> RequestActivation(string licenseToken, string deviceId)
        {
            var httpContentHeaders = this._headerComposer.GetLicenseActivationHeaders(licenseToken, deviceId);
            var responseString = await this.ProceedApiAccess(this.URLLicenseActivate, httpContentHeaders);
            return ParseResponseString(responseString);
        }

        public async Task<LicenseResponseContainer> RequestLicenseCheck(string licenseToken)
        {
            var httpContentHeaders = this._headerComposer.GetLicenseCheckHeaders(licenseToken);
            var responseString = await this.ProceedApiAccess(this.URLLicenseCheck, httpContentHeaders);
            return ParseResponseString(responseString);
        }

        /// <summary>
        /// Uses the same headers as RequestLicenseCheck, carrying only the license token; only the
        /// endpoint differs.
        /// </summary>
        public async Task<LicenseResponseContainer> RequestLicenseCheckWithoutActivationValidation(string licenseToken)
        {
            var httpContentHeaders = this._headerComposer.GetLicenseCheckHeaders(licenseToken);
            var responseString = await this.ProceedApiAccess(this.URLLicenseCheckWithoutValidation, httpContentHeaders);
            return ParseResponseString(responseString);
        }

        /// <summary>
        /// The success reply from every endpoint is read as LicenseCheckResponseContainerSuccess;
        /// the status only chooses between that and LicenseResponseContainerError.
        /// </summary>
        private static LicenseResponseContainer ParseResponseString(string responseString)
        {
            switch (GetStatusEnum(responseString))
            {
                case EInternetLicenseStatus.success:
                    return JsonSerializer.Deserialize<LicenseCheckResponseContainerSuccess>(responseString);

                case EInternetLicenseStatus.error:
                    return JsonSerializer.Deserialize<LicenseResponseContainerError>(responseString);
            }

            // Reached when GetStatusEnum returns null: no response text, JSON that can't be
            // parsed, or a status other than success or error.
            throw new InvalidOperationException($"{nameof(ParseResponseString)}" +
                                                $"(): status is not recognized: {responseString}");
        }

        private enum EInternetLicenseStatus
        {
            success,
            error
        }

        /// <summary>
        /// Returns null, the nullable's default, in each failure case instead of throwing, and
        /// leaves the decision to ParseResponseString.
        /// </summary>
        private static EInternetLicenseStatus? GetStatusEnum(string responseString)
        {
            if(responseString == null) {
                Log.Warn("GetStatusEnum: responseString is null");
                return default;
            }

            JObject json;

            try
            {
                // Parse also throws for valid JSON that is not an object, such as an array, and
                // the catch turns that into null.
                json = JObject.Parse(responseString);
            }
            catch (Exception ex)
            {
                Log.Warn($"Unable to convert server response \'{responseString}\' to status: {ex.Message}");
                return default;
            }

            // Lowercasing first lets "SUCCESS" or "Error" match the lowercase enum names, since
            // this TryParse overload is case-sensitive; a missing status field gives null, which
            // TryParse rejects.
            if (Enum.TryParse(((string)json["status"])?.ToLower(), out EInternetLicenseStatus resultOut))
            {
                return resultOut;
            }

            return default;
        }

        /// <summary>
        /// Places the tokens as content headers on an otherwise empty MultipartContent, so they
        /// travel as headers of the posted body.
        /// </summary>
        private class HeaderComposer
        {
            private const string REQUEST_LICENSE_TOKEN = "License-Token";
            private const string REQUEST_ACTIVATION_TOKEN = "Activation-Token";

            private static KeyValuePair<string, string> GetHeader(string key, string value)
            {
                return new KeyValuePair<string, string>(key, value);
            }

            /// <summary>
            /// A failed normalization throws InvalidTokenFormatException, so a token such as "abc"
            /// never reaches the network.
            /// </summary>
            private static string CorrectLicenseToken(string value)
            {
                string result = LicenseTokenCorrector.CorrectLicenseToken(value);

                if (result == null)
                {
                    throw new InvalidTokenFormatException($"Token {value} is not valid");
                }

                return result;
            }

            public MultipartContent GetLicenseCheckHeaders(string licenseToken)
            {
                var headerTokens = GetHeader(REQUEST_LICENSE_TOKEN, CorrectLicenseToken(licenseToken));

                return new MultipartContent
                {
                    Headers =
                    {
                        { headerTokens.Key, headerTokens.Value },
                    }
                };
            }

            public MultipartContent GetLicenseActivationHeaders(string licenseToken, string deviceId)
            {
                MultipartContent licenseCheckHeaders = this.GetLicenseCheckHeaders(licenseToken);

                if (licenseCheckHeaders == null)
                {
                    throw new ArgumentNullException($"{nameof(this.GetLicenseCheckHeaders)}({nameof(licenseToken)})");
                }

                // The device id is sent as given, without the normalization applied to the license
                // token.
                var headerTokens = GetHeader(REQUEST_ACTIVATION_TOKEN, deviceId);
                licenseCheckHeaders.Headers.Add(headerTokens.Key, headerTokens.Value);

                return licenseCheckHeaders;
            }
        }
    }
}
