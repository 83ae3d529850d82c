/*
 * Supplies a per-machine ID, hex-encoded from the system identification scoped to the app
 * publisher, and caches the first non-null value for the process. A fixed fallback string is used
 * when no identification source exists.
 */
using System.Diagnostics;
using Windows.Security.Cryptography;
using Windows.System.Profile;

namespace LicensingEngine
{
    public static class SystemIdentifierGetter
    {
        private static string _SystemId;

        /// <summary>
        /// If IdGetter is null, the result is null and is not cached, so a later access tries
        /// again; the fallback string is cached like a real ID.
        /// </summary>
        public static string SystemId => _SystemId ??= IdGetter?.GetSystemId();

        /// <summary>
        /// Device id getter used to obtain the system id of this machine.
        /// </summary>
        public static SystemIdentificationIdGetter IdGetter = new ();

        public class SystemIdentificationIdGetter
        {
            public string GetSystemId()
            {
                var systemIdForPublisher = SystemIdentification.GetSystemIdForPublisher();
                if (systemIdForPublisher.Source != SystemIdentificationSource.None)
                {
                    return CryptographicBuffer.EncodeToHexString(systemIdForPublisher.Id);
                }
                Trace.TraceWarning("Unable to get system id");
                return "123456";
            }
        }
    }
}
