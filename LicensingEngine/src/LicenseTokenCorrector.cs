/*
 * Normalizes license tokens by stripping dashes and uppercasing, and returns null for empty input
 * or for any result that is not exactly 16 characters long.
 */
namespace LicensingEngine
{
    using System.Diagnostics;

    class InvalidTokenFormatException : System.Exception
    {
        public InvalidTokenFormatException(string message) : base(message)
        {
        }
    }

    public static class LicenseTokenCorrector
    {
        public static string CorrectLicenseToken(string licenseToken)
        {
            if (string.IsNullOrEmpty(licenseToken))
            {
                return null;
            }

            const int correctLength = 16;
            // Length is checked after stripping, so "abcd-efgh-ijkl-mnop" becomes
            // "ABCDEFGHIJKLMNOP" and passes.
            string result = licenseToken.Replace("-", "").ToUpper();

            if (result.Length != correctLength)
            {
                Trace.TraceWarning("Token length != 16");
                return null;
            }

            return result;
        }
    }
}
