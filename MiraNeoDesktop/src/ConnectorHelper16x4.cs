/*
 * Starts paired communication in the 16x4 layout with the first two IPs; fewer than two does
 * nothing and extra IPs are ignored.
 */
using CommunicationShared;
using System;

namespace MiraNeoDesktop
{
    class ConnectorHelper16x4 : ConnectorHelper
    {
        protected override void ConnectToDevices(params String[] ips)
        {
            if (ips == null || ips.Length <= 1)
                return;
            MiraNeoCommunicationEngine?.PushMessage(CommunicationShared.StartPairCommunicationMessage.New16x4(ips[0], ips[1]));
        }
    }
}
