/*
 * Checks a recorded device in order: it must answer a ping, report the same serial number and MAC
 * as recorded, and have firmware at least MinimalSupportedFirmwareVersion. The first failed step
 * decides the returned status. As a side effect the device's Version is overwritten with the one
 * it reports.
 */
using MiraNeoDiagnostics;
using CommunicationShared;
using System.Linq;
using System.Net.NetworkInformation;

namespace MiraNeoDesktop
{
    public class DeviceValidChecker
    {
        public string MinimalSupportedFirmwareVersion { get; set; }

        public EDeviceValidStatus IsDeviceValid(DeviceDescription device)
        {
            // A null device is reported as an unexpected error, not as not found.
            if (device == null) 
            {
                return EDeviceValidStatus.UnexpectedError;
            }

            var address = device.IP;

            // ping
            if (!CheckPing(address))
            {
                return EDeviceValidStatus.NotFound;
            }

            // some identity (sn, mac, version)
            MiraNeoIdentityEngine identityEngine = new MiraNeoIdentityEngine();
            if (!identityEngine.GetDeviceSignature(address, out string deviceSn, out string deviceMac, out string deviceVersion))
            {
                return EDeviceValidStatus.UnexpectedError;
            }
            // Case-sensitive comparison; any mismatch with the recorded identity counts as an
            // unexpected error.
            if ((string.Compare(device.SN, deviceSn) != 0) || (string.Compare(device.MAC, deviceMac) != 0))
            {
                return EDeviceValidStatus.UnexpectedError;
            }

            // Written before the version check, so even a device rejected for its version carries
            // the freshly read version.
            device.Version = deviceVersion;

            // version
            var deviceFirmwareVersion = GetFirmwareVersion(deviceVersion);
            // If there are no parentheses the whole module field is compared as is, which only
            // passes when it is plain dotted numbers.
            var open = deviceFirmwareVersion?.IndexOf('(') ?? -1;
            var close = deviceFirmwareVersion?.LastIndexOf(')') ?? -1;
            if (open >= 0 && close > open)
            {
                // "Mod V. ( 3. 1. 7.78 )" gives "3.1.7": the numbers in the parentheses, as many
                // as the minimal version has; the build number after them is not compared.
                var parts = deviceFirmwareVersion.Substring(open + 1, close - open - 1).Split('.');
                // Parts keep their spaces, such as " 3", which int.TryParse accepts. If the
                // minimum has more parts than the device string, the part counts differ and the
                // check fails.
                deviceFirmwareVersion = string.Join(".", parts.Take(MinimalSupportedFirmwareVersion?.Split('.').Length ?? parts.Length));
            }
            if (!CheckVersion(deviceFirmwareVersion, MinimalSupportedFirmwareVersion))
            {
                return EDeviceValidStatus.NotSupportedVersion;
            }

            return EDeviceValidStatus.Valid;
        }

        /// <summary>
        /// Returns the fourth '|' field trimmed, here "Mod V. ( 3. 1. 7.78 )"; fewer than four
        /// fields give null.
        /// </summary>
        public string GetFirmwareVersion(string longVersion)
        {
            if (string.IsNullOrWhiteSpace(longVersion))
            {
                return null;
            }

            // like "Prod|batch007|App V. ( 3. 1. 7.60 )|Mod V. ( 3. 1. 7.78 )|Anl V. ( 0. 0. 6.17 )|"
            var parts = longVersion.Split('|');
            if (parts.Length >= 4)
            {
                return parts[3].Trim();
            }
            return null;
        }
        
        /// <summary>
        /// Compares part by part from the left and stops at the first difference: "3.1.7" against
        /// minimum "3.0.9" passes at the second part. Equal versions pass. Differing part counts, a
        /// non-number or a blank input fail.
        /// </summary>
        private bool CheckVersion(string deviceVersion, string supportedVersion)
        {
            if (string.IsNullOrWhiteSpace(deviceVersion) || string.IsNullOrWhiteSpace(supportedVersion))
            {
                return false;
            }

            var deviceParts = deviceVersion.Split('.');
            var supportedParts = supportedVersion.Split('.');
            if (deviceParts.Length != supportedParts.Length)
            {
                return false;
            }

            for (int i = 0; i < deviceParts.Length; i++)
            {
                if (!int.TryParse(deviceParts[i], out var deviceVer))
                {
                    return false;
                }
                if (!int.TryParse(supportedParts[i], out var supportedVer))
                {
                    return false;
                }
                if (deviceVer < supportedVer)
                {
                    return false;
                }
                if (deviceVer > supportedVer)
                {
                    return true;
                }
            }
            return true;
        }

        /// <summary>
        /// Uses the single-argument Send, with no explicit timeout.
        /// </summary>
        private static bool CheckPing(string ip)
        {
            using (var ping = new Ping())
            {
                var reply = ping.Send(ip);
                if (reply == null || reply.Status != IPStatus.Success)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
