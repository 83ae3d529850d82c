/*
 * Keeps a lock-guarded list of identified devices (IP, serial number, MAC, version) on top of an
 * IDevicesPinger. DevicesPinger must be assigned before Init, which forwards the pinger's events.
 * A pinger device-list event rebuilds the list, keeping known entries and identifying only new
 * IPs, then raises DevicesDescriptionsChanged. Scan replaces the list with a fresh identification
 * of every reachable IP. RefreshDevicesIPs matches caller-held descriptions against that list by
 * serial number.
 */
using CommunicationShared;
using MiraNeoDiagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System;

namespace MiraNeoDesktop
{
    public class AccessPoint : IDisposable
    {
        #region Fields and properties
        /// <summary>
        /// Null until the first Scan or pinger event; the code treats null as "no known devices".
        /// </summary>
        private List<DeviceDescription> _devicesList;
        private object _devicesListLocker = new object();

        public IDevicesPinger DevicesPinger { get; set; }
        public event Action<List<DeviceDescription>> DevicesDescriptionsChanged;
        #endregion
        #region Functions and Methods

        /// <summary>
        /// Calling Init twice subscribes the handlers twice, so each pinger event would be
        /// forwarded twice.
        /// </summary>
        public void Init()
        {
            if (DevicesPinger != null)
            {
                DevicesPinger.DeviceListChanged += DevicesPinger_DeviceListChanged;
                DevicesPinger.APStatusChanged += DevicesPinger_APStatusChanged;
            }
        }

        public event Action<AccessPointStatus> APStatusChanged;
        public AccessPointStatus GetAccessPointStatus()
        {
            if (DevicesPinger != null)
            {
                return DevicesPinger.GetAccessPointStatus();
            }
            // Without a pinger the access point is reported as not running rather than throwing.
            return AccessPointStatus.NotRunning;
        }

        private void DevicesPinger_APStatusChanged(AccessPointStatus obj)
        {
            APStatusChanged?.Invoke(obj);
        }

        /// <summary>
        /// Example: the list holds .16 and .17 and the pinger reports .17 and .18; only .18 is
        /// identified, .17 is kept as is and .16 is dropped. Identification of new IPs runs while
        /// the lock is held, so other list users wait for it.
        /// </summary>
        private void DevicesPinger_DeviceListChanged(List<string> devices)
        {
            lock (_devicesListLocker)
            {
                // create devices list 
                var newIps = devices.Where(d => _devicesList?.FirstOrDefault(dd => dd.IP == d) == null).ToList();
                var newDevicesList = GetDevicesDescriptionsFromIps(newIps);

                // The query is lazy, but its source is the old list captured here, so AddRange
                // below still reads the old entries after _devicesList is replaced.
                var oldDevices = _devicesList?.Where(dd => devices.Contains(dd.IP));
                _devicesList = new List<DeviceDescription>();
                if (oldDevices != null)
                {
                    _devicesList.AddRange(oldDevices);
                }
                _devicesList.AddRange(newDevicesList);
            }

            // Raised outside the lock; handlers receive the list object that was just built.
            DevicesDescriptionsChanged?.Invoke(_devicesList);
        }

        /// <summary>
        /// Returns whatever message the pinger gives, or a fixed failure text when no pinger is
        /// set.
        /// </summary>
        public async Task<string> StartAccessPoint()
        {
            if (DevicesPinger != null)
            {
                return await DevicesPinger.Start();
            }
            return "Unable to start access point";
        }

        public async Task<string> StopAccessPoint()
        {
            if (DevicesPinger != null)
            {
                return await DevicesPinger.Stop();
            }
            return "Unable to stop access point";
        }

        /// <summary>
        /// With no pinger devicesIps is null, which yields an empty list. The network scan runs
        /// outside the lock; only identification and assignment are locked.
        /// </summary>
        public List<DeviceDescription> Scan()
        {
            var devicesIps = DevicesPinger?.Scan();
            lock (_devicesListLocker)
            {
                _devicesList = GetDevicesDescriptionsFromIps(devicesIps);
            }
            return _devicesList;
        }

        /// <summary>
        /// Each IP whose signature cannot be read is dropped, so the result can be shorter than the
        /// input; a null or empty input gives an empty list. Subclasses override this to change
        /// identification.
        /// </summary>
        protected virtual List<DeviceDescription> GetDevicesDescriptionsFromIps(List<string> devicesIps)
        {
            var res = new List<DeviceDescription>();
            if (devicesIps?.Count > 0)
            {
                var iden = new MiraNeoIdentityEngine();
                foreach (var ip in devicesIps)
                {
                    if (iden.GetDeviceSignature(ip, out string sn, out string mac, out string version))
                    {
                        res.Add(new DeviceDescription() { IP = ip, SN = sn, MAC = mac, Version = version });
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// The lock is re-entrant, so the nested Scan call can take it again. Matching is by serial
        /// number: each caller object whose SN is in the current list gets that entry's IP written
        /// into it, and the same objects are returned. Null entries and unmatched serial numbers
        /// are left out of the result.
        /// </summary>
        public List<DeviceDescription> RefreshDevicesIPs(List<DeviceDescription> deviceDescriptionsToCheck)
        {
            lock (_devicesListLocker) 
            {
                if (_devicesList == null)
                {
                    _devicesList = Scan();
                }

                var foundDevices = deviceDescriptionsToCheck.Where(inDevice => inDevice!= null && _devicesList.FirstOrDefault(d => d.SN == inDevice.SN) != null).ToList();
                foreach (var foundDevice in foundDevices)
                {
                    var currentAvailableDevice = _devicesList.FirstOrDefault(d => d.SN == foundDevice.SN);
                    if (currentAvailableDevice!= null)
                    {
                        foundDevice.IP = currentAvailableDevice.IP;
                    }
                }

                return foundDevices;
            }
        }
        
        public bool Show(string ipAddress)
        {
            return new MiraNeoIdentityEngine().Show(ipAddress);
        }
        #endregion

        #region IDisposable support
        /// <summary>
        /// The pinger must also implement IDisposable, or the cast throws.
        /// </summary>
        public void Dispose()
        {
            if (DevicesPinger != null)
            {
                DevicesPinger.DeviceListChanged -= DevicesPinger_DeviceListChanged;
                DevicesPinger.APStatusChanged -= DevicesPinger_APStatusChanged;
                ((IDisposable)DevicesPinger).Dispose();
            }
        }
        #endregion
    }
}
