/*
 * Access point whose identification step accepts every reported IP and builds its serial number,
 * MAC and version text from the IP itself. Its constructor always throws
 * InvalidOperationException, so an instance can never be created.
 */
using CommunicationShared;
using System;
using System.Collections.Generic;

namespace MiraNeoDesktop
{
    public class AccessPointLetThemAllCome: AccessPoint
    {
        public AccessPointLetThemAllCome()
        {
            ThrowInRelease();
        }

        private void ThrowInRelease()
        {
            throw new InvalidOperationException("AccessPointLetThemAllCome should not be used in release. Probably someone has forgotten to use another implementation!");
        }

        protected override List<DeviceDescription> GetDevicesDescriptionsFromIps(List<string> devicesIps)
        {
            var res=new List<DeviceDescription>();
            if(devicesIps != null && devicesIps.Count > 0)
            {
                foreach(var dip in devicesIps)
                {
                    // For an IP "X" this yields SN "SN X", MAC "MAC X" and Version "V. X", so
                    // every IP gets a distinct serial number.
                    res.Add(new DeviceDescription() { IP = dip, SN = $"SN {dip}", MAC = $"MAC {dip}", Version = $"V. {dip}" });
                }
            }
            return res;
        }
    }
}
