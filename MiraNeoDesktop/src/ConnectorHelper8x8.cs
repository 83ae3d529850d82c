/*
 * Starts paired communication in the 8x8 layout with the first two IPs; with fewer than two
 * nothing is sent.
 */
using System;
using CommunicationShared;

using System.Collections.Generic;using System.Linq;using System.Text;
namespace MiraNeoDesktop
{
    class ConnectorHelper8x8 : ConnectorHelper
    {
        protected override void ConnectToDevices(params String[] ips)
        {
            if (ips == null || ips.Length <= 1)
                return;
            MiraNeoCommunicationEngine?.PushMessage(
                StartPairCommunicationMessage.New8x8(ips[0], ips[1]));
        }
    }
}
