/*
 * Device pinger that finds devices by pinging a numbered range of addresses under a subnet prefix,
 * but only while some active network interface has an IPv4 address containing that prefix. Start
 * and Stop do nothing and the status is always Running. The shown code never raises its two
 * events, so a caller learns of devices only through Scan.
 */
using CommunicationShared;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace MiraNeoDesktop
{
    #region IDevicesPingerHotspot
    public class DevicesPingerHotspot : IDevicesPinger, IDisposable
    {
        #region Fields and properties
        /// <summary>
        /// A text prefix including the trailing dot; addresses are built by appending a number to
        /// it.
        /// </summary>
        protected string _subnet;
        protected int _ipBegin;
        protected int _ipEnd;

        public event Action<List<string>> DeviceListChanged;
        public event Action<AccessPointStatus> APStatusChanged;
        #endregion

        #region Construction and Destruction

        /// <summary>
        /// With this constructor the whole last-octet range 0..255 is scanned, 256 addresses.
        /// </summary>
        public DevicesPingerHotspot(string subnet)
        {
            _subnet = subnet;
            _ipBegin = 0;
            _ipEnd = 255;
        }

        /// <summary>
        /// Default narrows the scan to 16..47 of the HotspotSubnet app setting, i.e. 32 addresses.
        /// </summary>
        public DevicesPingerHotspot() :this(System.Configuration.ConfigurationManager.AppSettings["HotspotSubnet"])
        {
            _ipBegin = 16;
            _ipEnd = 47;
        }
        #endregion

        #region DevicesPingerHotspot Members

        public async Task<string> Start()
        {
            // in fact pinger is not responsible for access point management, so no "Start" here.
            return await Task.FromResult(string.Empty);
        }

        public async Task<string> Stop()
        {
            // in fact pinger is not responsible for access point management, so no "Stop" here.
            return await Task.FromResult(string.Empty);
        }

        public AccessPointStatus GetAccessPointStatus()
        {
            return AccessPointStatus.Running;
        }

        /// <summary>
        /// A missing subnet setting throws. If no local interface matches the prefix, the result is
        /// an empty list and no ping is sent.
        /// </summary>
        public List<string> Scan()
        {
            var ipPattern = _subnet;
            var ipStart = _ipBegin;
            var ipEnd = _ipEnd;

            if (string.IsNullOrEmpty(ipPattern))
            {
                throw new ArgumentOutOfRangeException("IpPattern");
            }

            if (GetHotspots(_subnet)?.Count > 0)
            {
                return PingAllAddresses();
            }

            return new List<string>();
        }

        private List<string> GetHotspots(string ipPattern)
        {
            var hotspots = new List<string>();

            foreach (var networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (networkInterface.OperationalStatus != OperationalStatus.Up)
                {
                    continue;
                }

                foreach (var addressInfo in networkInterface.GetIPProperties().UnicastAddresses)
                {
                    var currentIpAddress = addressInfo.Address.ToString();
                    // A substring test, so the prefix may also match in the middle of an address,
                    // not only at its start.
                    if (addressInfo.Address.AddressFamily == AddressFamily.InterNetwork && currentIpAddress.Contains(ipPattern))
                    {
                        hotspots.Add(currentIpAddress);
                    }
                }
            }

            return hotspots;
        }

        /// <summary>
        /// Lists the distinct first-three-octet prefixes of all active IPv4 interfaces, in the same
        /// "a.b.c." form the constructor expects.
        /// </summary>
        public static List<string> GetSubnets()
        {
            var nics = NetworkInterface.GetAllNetworkInterfaces().Where(x => x.OperationalStatus == OperationalStatus.Up).ToArray();
            List<string> subnets = new List<string>();
            foreach (var networkInterface in nics)
            {
                var unicastAdresses = networkInterface.GetIPProperties().UnicastAddresses;
                foreach (var addressInfo in unicastAdresses)
                {
                    if (addressInfo.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        var adressBytes = addressInfo.Address.GetAddressBytes();
                        if (adressBytes.Length == 4)
                        {
                            var subnet = $"{adressBytes[0]}.{adressBytes[1]}.{adressBytes[2]}.";
                            if (!subnets.Contains(subnet))
                            {
                                subnets.Add(subnet);
                            }
                        }
                    }
                }
            }
            return subnets;
        }

        private List<string> PingAllAddresses()
        {
            // Each address gets a 100 ms ping in parallel. Results arrive in completion order, so
            // the list is not sorted; the lock is needed because List is not thread-safe.
            var adresses = Enumerable.Range(_ipBegin, _ipEnd - _ipBegin + 1).Select(ind => $"{_subnet}{ind}").ToList();
            var activeDevices = new List<string>();
            Parallel.ForEach(adresses, (ip) =>
            {
                using (var pingSender = new Ping())
                {
                    var reply = pingSender.Send(ip, 100);
                    if (reply.Status == IPStatus.Success)
                    {
                        lock (activeDevices)
                        {
                            activeDevices.Add(ip);
                        }
                    }
                }
            });

            return activeDevices;
        }
        #endregion

        #region IDisposable support
        /// <summary>
        /// Empty, but lets the access point's Dispose cast this pinger to IDisposable.
        /// </summary>
        public void Dispose()
        {
        }
        #endregion
    }
    #endregion
}
