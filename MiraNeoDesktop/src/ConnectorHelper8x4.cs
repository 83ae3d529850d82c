/*
 * Starts 8x4 communication with the first IP only; an empty or null list does nothing.
 */
using CommunicationShared;
using System;

namespace MiraNeoDesktop
{
    class ConnectorHelper8x4 : ConnectorHelper
    {
        protected override void ConnectToDevices(params String[] ips)
        {
            if (ips == null || ips.Length == 0)
                return;
            MiraNeoCommunicationEngine?.PushMessage(StartPairCommunicationMessage.New8x4(ips[0]));
        }
    }
}
