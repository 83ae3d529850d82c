using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CommunicationShared
{
    /// <summary>
    ///    Interface for use asynchronous communication between host and devices.
    ///    Provides functionality getting status.
    /// </summary>
    public interface IDevicesPinger : IDisposable
    {
        /// <summary>
        /// Raised with the new list of devices.
        /// </summary>
        event Action<List<string>> DeviceListChanged;
        event Action<AccessPointStatus> APStatusChanged;

        /// <summary>
        /// Start and Stop complete with a string result.
        /// </summary>
        Task<string> Start();

        Task<string> Stop();

        List<string> Scan();

        AccessPointStatus GetAccessPointStatus();
    }
}
