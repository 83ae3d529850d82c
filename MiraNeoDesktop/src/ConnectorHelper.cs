/*
 * Validates every device in Devices, publishes one status event per device on the hub, and only
 * when all are valid hands their IPs, in list order, to the subclass's ConnectToDevices.
 * Subclasses decide how many IPs a layout needs.
 */
using System;
using CommunicationShared;
using MiraNeoDiagnostics;
using PubSub;
using System.Linq;
using System.Collections.Generic;
using System.Net.NetworkInformation;

namespace MiraNeoDesktop
{
    abstract class ConnectorHelper
    {
        public Hub PubSubHub { get; set; }
        public MiraNeoCommunicationEngine MiraNeoCommunicationEngine { get; set; }
        public string MinimalSupportedFirmwareVersion { get; set; }
        public List<DeviceDescription> Devices { get; set; } = new List<DeviceDescription>();

        protected abstract void ConnectToDevices(params string[] ips);

        public bool Connect()
        {
            bool valid = true;
            var checker = new DeviceValidChecker() { MinimalSupportedFirmwareVersion = MinimalSupportedFirmwareVersion };

            // Every device is checked even after a failure, so each one gets a status message. An
            // empty list leaves valid true and calls ConnectToDevices with an empty array.
            foreach (var device in Devices)
            {
                var isValid = checker.IsDeviceValid(device);
                PublishAccessPointStatus(isValid, device);
                valid &= (isValid == EDeviceValidStatus.Valid);
            }

            if (valid)
            {
                ConnectToDevices(Devices.Select(d => d.IP).ToArray());
            }
            return valid;
        }

        private void PublishAccessPointStatus(EDeviceValidStatus isValid, DeviceDescription deviceDescription)
        {
            // A null device gets the null-device subtype; the cast gives both branches a common
            // type.
            var message = deviceDescription == null ?
                (EventAccessPointStatus)new EventAccessPointStatusNullDevice()
                {
                }
                :
                new EventAccessPointStatus()
                {
                    IsValid = isValid,
                    IP = deviceDescription.IP,
                    MAC = deviceDescription.MAC,
                    SN = deviceDescription.SN,
                    Version = deviceDescription.Version,
                };

            if(deviceDescription == null)
            {
                System.Diagnostics.Trace.TraceWarning("deviceDescription == null");
            }
            
            // With no hub set, the status is not published but validation still counts.
            PubSubHub?.Publish(message);
        }
    }
}
