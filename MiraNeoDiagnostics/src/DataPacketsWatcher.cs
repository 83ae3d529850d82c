/*
 * Writes debug log lines describing data traffic seen on the hub. It covers raw network data and
 * complete device blocks, each from the master and from the slave. Network handlers log the buffer
 * length, or EMPTY when the buffer is null. Block handlers log header and data sizes only when
 * both arrays are present. The constructor subscribes, and Dispose removes all four subscriptions.
 */
using log4net;
using PubSub;
using System;

namespace MiraNeoDiagnostics
{
    internal class DataPacketsWatcher : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(DataPacketsWatcher));

        private readonly Hub _pubsubhub;

        public DataPacketsWatcher(Hub pubsubhub)
        {
            _pubsubhub = pubsubhub;
            SubscribeToEvents();
        }

        public void SubscribeToEvents()
        {
            if (_pubsubhub != null)
            {
                _pubsubhub.Subscribe<EventNewDataFromNetworkMaster>(this, OnEventNewDataFromNetworkMaster);
                _pubsubhub.Subscribe<EventNewDataFromNetworkSlave>(this, OnEventNewDataFromNetworkSlave);
                _pubsubhub.Subscribe<EventNewDataBlockFromDeviceCameMaster>(this, OnEventNewDataBlockFromDeviceCameMaster);
                _pubsubhub.Subscribe<EventNewDataBlockFromDeviceCameSlave>(this, OnEventNewDataBlockFromDeviceCameSlave);
            }
        }

        private void OnEventNewDataFromNetworkMaster(EventNewDataFromNetworkMaster eventArgs)
        {
            if (eventArgs != null)
            {
                Output(eventArgs.Buffer != null ? $"Data from MASTER: {eventArgs.Buffer.Length} b" : "Data from MASTER: EMPTY");
            }
        }

        private void OnEventNewDataBlockFromDeviceCameMaster(EventNewDataBlockFromDeviceCameMaster eventArgs)
        {
            // A null event, header or buffer produces no log line at all, unlike the network
            // handlers, which log EMPTY.
            if (eventArgs?.Header != null && eventArgs.Buffer != null)
            {
                Output($"MASTER full block. Header {eventArgs.Header.Length} b, data {eventArgs.Buffer.Length} b");
            }
        }

        private void OnEventNewDataFromNetworkSlave(EventNewDataFromNetworkSlave eventArgs)
        {
            if (eventArgs != null)
            {
                Output(eventArgs.Buffer != null ? $"Data from SLAVE: {eventArgs.Buffer.Length} b" : "Data from SLAVE: EMPTY");
            }
        }

        private void OnEventNewDataBlockFromDeviceCameSlave(EventNewDataBlockFromDeviceCameSlave eventArgs)
        {
            if (eventArgs?.Header != null && eventArgs.Buffer != null)
            {
                Output($"SLAVE full block. Header {eventArgs.Header.Length} b, data {eventArgs.Buffer.Length} b");
            }
        }

        /// <summary>
        /// All four handlers write through here at Debug level.
        /// </summary>
        private void Output(string stringToOutput)
        {
            Log.Debug(stringToOutput);
        }

        public void UnsubscribeFromEvents()
        {
            _pubsubhub?.Unsubscribe(this);
        }

        public void Dispose()
        {
            UnsubscribeFromEvents();
        }
    }
}
