/*
 * Wraps a gRPC client for a remote access-point service that owns one channel to the configured
 * address and port and rebuilds it whenever it is not Ready. It exposes start, stop, scan, status
 * and Wi-Fi settings calls that return error text, null or Off instead of failing when the channel
 * is down. After each successful connection it opens two server-streaming subscriptions through
 * Subscriber instances, one for device addresses and one for access-point status; their pushed
 * updates refresh the cached list and status and are re-raised as events. The last settings passed
 * to SetAccessPointSettings are kept and sent again after every reconnection. Defining
 * _NOT_MOBILE_ here keeps the calls to the two Conditional subscription methods compiled in.
 */
#define _NOT_MOBILE_

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AccessPoint.RPC;
using CommunicationShared;
using Grpc.Core;
using Channel = Grpc.Core.Channel;

namespace AccessPointRPCClient
{
    public class AccessPointRPCClient : IDevicesPinger, IDisposable
    {
        public int RPC_PORT { get; set; } = 5001;
        /// <summary>
        /// Read from the AccessPointRPCServerIp application setting, and the fixed default address
        /// is used only when that key is absent.
        /// </summary>
        public string RPC_ServerIp { get; set; } = System.Configuration.ConfigurationManager.AppSettings["AccessPointRPCServerIp"] ?? "192.168.20.52";

        private AccessPointRPC.AccessPointRPCClient _client;
        private Channel _channel;
        private Subscriber<AddressesResponse> _subscriberAddresses;
        private Subscriber<AccessPointStatusResponse> _subscriberAPStatus;
        /// <summary>
        /// Starts as Off so a status exists before any server reply. It is replaced by every
        /// streamed update and by each successful GetAccessPointStatus.
        /// </summary>
        private AccessPointStatusResponse _currentStatus = new AccessPointStatusResponse { Status = AccessPointStatusResponse.Types.Status.Off };
        private List<string> _currentDevicesList;

        /// <summary>
        /// Holds the last settings accepted by SetAccessPointSettings, which StartRPCConnection
        /// sends again after it rebuilds the channel. It stays null until the first non-null
        /// settings arrive, and until then the resend returns false without doing anything.
        /// </summary>
        private WiFiSettings _accessPointSettings;

        /// <summary>
        /// Arguments are sender, message and level, in that order. This class logs progress at 1,
        /// lost or unusable connections at 2 and caught exceptions at 3.
        /// </summary>
        public event Action<string, string, int> LogMessage;

        private void RaiseLogMessage(string message, int logLevel = 0, string sender = "AccessPointRPCClient")
        {
            LogMessage?.Invoke(sender, message, logLevel);
        }

        public string RPCServerTarget => $"{RPC_ServerIp}:{RPC_PORT}";

        /// <summary>
        /// Only the Ready state counts, so Idle, Connecting, TransientFailure and Shutdown all
        /// report false. That makes StartRPCConnection rebuild the channel and makes Scan and
        /// GetAccessPointStatus return their fallback values.
        /// </summary>
        public bool IsRPCChannelOk => _channel != null && _channel.State == ChannelState.Ready;

        /// <summary>
        /// Waits at most 3 seconds for the current channel to become Ready. Grpc.Core reports a
        /// missed deadline as TaskCanceledException, and in that case the channel is shut down so
        /// it stops retrying and false is returned. With no channel nothing is awaited and the
        /// result is false.
        /// </summary>
        private async Task<bool> ConnectToChannelAsync()
        {
            try
            {
                var deadline = DateTime.UtcNow.AddSeconds(3);
                if (_channel != null)
                {
                    await _channel.ConnectAsync(deadline);
                }
                
                return IsRPCChannelOk;
            }
            catch (TaskCanceledException)
            {
                if (_channel != null)
                {
                    await _channel.ShutdownAsync();
                }
                return false;
            }
        }

        private async Task<bool> StartCommunicationWithServerInternal()
        {
            RaiseLogMessage("AccessPointRPCClient start communication with server at " + RPCServerTarget, 1);

            // A new channel is created on every attempt. The previous channel, if any, and its
            // subscriptions are shut down before it is replaced.
            UnsubscribeFromAPEvents();
            if (_channel != null)
            {
                try
                {
                    await _channel.ShutdownAsync();
                }
                catch (InvalidOperationException)
                {
                    // The channel was already shut down.
                }
            }
            // RPCServerTarget joins address and port, so with the default port the target ends in
            // ":5001". Insecure credentials mean plain-text HTTP/2.
            _channel = new Channel(RPCServerTarget, ChannelCredentials.Insecure);
            if (!await ConnectToChannelAsync())
            {
                return false;
            }

            try
            {
                // When connecting fails this line is not reached, and _client keeps referring to
                // the previous channel. Scan and GetAccessPointStatus check IsRPCChannelOk before
                // using it.
                _client = new AccessPointRPC.AccessPointRPCClient(_channel);
                SubscribeToAPEvents();
            }
            catch (Exception e)
            {
                RaiseLogMessage(e.Message, 3, "AccessPointRPCClient");
                return false;
            }

            return true;
        }

        [Conditional("_NOT_MOBILE_")]
        private void SubscribeToAPEvents()
        {
            _subscriberAddresses = new Subscriber<AddressesResponse>
            {
                GetListenStream = GetAddressesStream
            };

            _subscriberAddresses.LogMessage += _subscriber_LogMessage;
            _subscriberAddresses.EventToInvoke += Subscriber_DevicesListChanged;
            _subscriberAddresses.FailureOccured += _subscriberAddresses_FailureOccured;

            _subscriberAPStatus = new Subscriber<AccessPointStatusResponse>
            {
                GetListenStream = GetAccessPointStatusStream
            };

            _subscriberAPStatus.LogMessage += _subscriber_LogMessage;
            _subscriberAPStatus.EventToInvoke += Subscriber_AccessPointStatusChanged;
            _subscriberAPStatus.FailureOccured += _subscriberAPStatus_FailureOccured;

            
            // Each Subscribe starts on the thread pool and is not awaited, so this method returns
            // while both streams are still being read. A stream ends on cancellation, on server
            // close or on failure, and failures surface only through FailureOccured and
            // LogMessage.
            Task.Run(async () =>
            {
                await _subscriberAddresses.Subscribe();
            }).GetAwaiter();
            
            Task.Run(async () =>
            {
                await _subscriberAPStatus.Subscribe();
            }).GetAwaiter();
        }

        [Conditional("_NOT_MOBILE_")]
        private void UnsubscribeFromAPEvents()
        {
            if (_subscriberAddresses != null)
            {
                _subscriberAddresses.LogMessage -= _subscriber_LogMessage;
                _subscriberAddresses.EventToInvoke -= Subscriber_DevicesListChanged;
                _subscriberAddresses.FailureOccured -= _subscriberAddresses_FailureOccured;

                _subscriberAddresses.Unsubscribe();
                _subscriberAddresses.Dispose();
                _subscriberAddresses = null;
            }

            if (_subscriberAPStatus != null)
            {
                _subscriberAPStatus.LogMessage -= _subscriber_LogMessage;
                _subscriberAPStatus.EventToInvoke -= Subscriber_AccessPointStatusChanged;
                _subscriberAPStatus.FailureOccured -= _subscriberAPStatus_FailureOccured;

                _subscriberAPStatus.Unsubscribe();
                _subscriberAPStatus.Dispose();
                _subscriberAPStatus = null;
            }
        }

        private void _subscriber_LogMessage(string sender, string message, int logLevel)
        {
            LogMessage?.Invoke(sender, message, logLevel);
        }

        /// <summary>
        /// Returns at once when the channel is Ready, and otherwise rebuilds the channel and
        /// subscriptions. On success it resends the stored settings; their own call back into this
        /// method returns true immediately because the channel is now Ready.
        /// </summary>
        public async Task<bool> StartRPCConnection()
        {
            if (IsRPCChannelOk)
                return true;

            var result = await StartCommunicationWithServerInternal();
            if (!result)
            {
                RaiseLogMessage("Unable to revive RPC communication", 2, "AccessPointRPCClient");
            }
            else
            {
                SetAccessPointSettings(_accessPointSettings);
            }

            return result;
        }

        /// <summary>
        /// Waits up to 5000 ms for shutdown and returns whether it finished in time. The channel
        /// field is kept, so IsRPCChannelOk turns false and a later StartRPCConnection builds a new
        /// channel.
        /// </summary>
        public bool StopRPCConnection()
        {
            if (_channel == null)
            {
                return true;
            }

            var shutdownSuccessfull = _channel.ShutdownAsync().Wait(5000);

            RaiseLogMessage($"AccessPointRPCClient shutdown status: {shutdownSuccessfull}", 1);

            return shutdownSuccessfull;
        }

        /// <summary>
        /// Stream factory for the status subscriber. If the call cannot be started it logs and
        /// returns null, which Subscriber treats as a failure.
        /// </summary>
        private AsyncServerStreamingCall<AccessPointStatusResponse> GetAccessPointStatusStream(Subscription s, CancellationToken ct)
        {
            try
            {
                return _client.SubscribeAccessPointStatus(s, cancellationToken: ct);
            }
            catch (Exception e)
            {
                RaiseLogMessage("AccessPointRPCClient.GetAccessPointStatusStream() caused an exception: " + e.Message, 3);
            }

            return null;
        }

        private AsyncServerStreamingCall<AddressesResponse> GetAddressesStream(Subscription s, CancellationToken ct)
        {
            try
            {
                return _client.SubscribeAvailableAddresses(s, cancellationToken: ct);
            }
            catch (Exception e)
            {
                RaiseLogMessage("AccessPointRPCClient.GetAddressesStream() caused an exception: " + e.Message, 3);
            }

            return null;
        }

        private void _subscriberAddresses_FailureOccured()
        {
            RaiseLogMessage("_subscriberAddresses_FailureOccured", 2);
        }
        private void _subscriberAPStatus_FailureOccured()
        {
            RaiseLogMessage("_subscriberAPStatus_FailureOccured", 2);
        }

        private void Subscriber_AccessPointStatusChanged(AccessPointStatusResponse apStatus)
        {
            OnApStatusChanged(apStatus);
        }

        private void Subscriber_DevicesListChanged(AddressesResponse addresses)
        {
            OnDeviceListChanged(ConvertAddressResponseToIpsList(addresses));
        }

        /// <summary>
        /// A null response gives null, not an empty list. Otherwise each address item is reduced to
        /// its Ip string, in the order the server sent them.
        /// </summary>
        private static List<string> ConvertAddressResponseToIpsList(AddressesResponse addresses)
        {
            if (addresses == null)
            {
                return null;
            }

            var items = addresses.Items;

            return items?.Select(ad => ad.Ip).ToList();
        }

        /// <summary>
        /// An empty string means success, and any other value is an error text. The connection is
        /// ensured first, then a blocking call is made with a 10-second deadline. An RpcException
        /// from it, such as an expired deadline, is caught and returned as text.
        /// </summary>
        public async Task<string> Start()
        {
            try
            {
                if (await StartRPCConnection())
                {
                    _client?.StartAccessPoint(new Google.Protobuf.WellKnownTypes.Empty(), deadline: GetWaitDeadline());

                    return string.Empty;
                }
                else
                {
                    return "Error on communication with RPC server";
                }
            }
            catch (Exception e)
            {
                RaiseLogMessage("AccessPointRPCClient.Start() caused an exception: " + e.Message, 3);

                return "Error on starting access point: " + e.Message;
            }
        }

        /// <summary>
        /// Same flow and return convention as Start, but it sends StopAccessPoint.
        /// </summary>
        public async Task<string> Stop()
        {
            try
            {
                if (await StartRPCConnection())
                {
                    _client?.StopAccessPoint(new Google.Protobuf.WellKnownTypes.Empty(), deadline: GetWaitDeadline());

                    return string.Empty;
                }
                else
                {
                    return "Error on communication with RPC server";
                }
            }
            catch (Exception e)
            {
                RaiseLogMessage("AccessPointRPCClient.Stop() caused an exception: " + e.Message, 3);

                return "Error on stopping access point: " + e.Message;
            }
        }

        /// <summary>
        /// Grpc.Core deadlines are UTC DateTimes, and every unary call here allows 10 seconds from
        /// the moment of the call.
        /// </summary>
        private static DateTime GetWaitDeadline()
        {
            return DateTime.UtcNow.AddSeconds(10);
        }

        /// <summary>
        /// Does not reconnect and returns null when the channel is not Ready. Otherwise it makes a
        /// blocking call and caches the result, replacing any list pushed by the address stream.
        /// Exceptions from the call reach the caller.
        /// </summary>
        public List<string> Scan()
        {
            if (!IsRPCChannelOk)
            {
                return null;
            }

            var addresses = _client?.GetAvailableAddresses(new Google.Protobuf.WellKnownTypes.Empty(), deadline: GetWaitDeadline());

            _currentDevicesList = ConvertAddressResponseToIpsList(addresses);

            return _currentDevicesList;
        }

        public event Action<AccessPointStatus> APStatusChanged;
        /// <summary>
        /// Invoked from the subscriber's reading task, so APStatusChanged handlers run on a
        /// thread-pool thread.
        /// </summary>
        protected virtual void OnApStatusChanged(AccessPointStatusResponse obj)
        {
            _currentStatus = obj;

            var status = ConvertStatus(_currentStatus);

            APStatusChanged?.Invoke(status);
        }

        /// <summary>
        /// Does not reconnect, and a channel that is not Ready reads as Off. An RpcException from
        /// the blocking call is not caught here.
        /// </summary>
        public AccessPointStatus GetAccessPointStatus()
        {
            if (!IsRPCChannelOk)
            {
                return AccessPointStatus.Off;
            }

            var apStatus = _client?.GetAccessPointStatus(new Google.Protobuf.WellKnownTypes.Empty(), deadline: GetWaitDeadline());

            if (apStatus != null)
            {
                _currentStatus = apStatus;
                return ConvertStatus(_currentStatus);
            }

            return AccessPointStatus.Off;
        }

        /// <summary>
        /// Any value outside the three known ones falls to Off, so callers only ever see Off,
        /// InProgress or On.
        /// </summary>
        private static AccessPointStatus ConvertStatus(AccessPointStatusResponse obj)
        {
            AccessPointStatus status;

            switch (obj.Status)
            {
                case AccessPointStatusResponse.Types.Status.Off:
                    status = AccessPointStatus.Off;
                    break;
                case AccessPointStatusResponse.Types.Status.Inprogress:
                    status = AccessPointStatus.InProgress;
                    break;
                case AccessPointStatusResponse.Types.Status.On:
                    status = AccessPointStatus.On;
                    break;
                default:
                    status = AccessPointStatus.Off;
                    break;
            }

            return status;
        }

        public event Action<List<string>> DeviceListChanged;
        /// <summary>
        /// Also runs on the subscriber's thread-pool task. A null list, from a null response, is
        /// cached and passed on unchanged.
        /// </summary>
        protected virtual void OnDeviceListChanged(List<string> obj)
        {
            _currentDevicesList = obj;

            DeviceListChanged?.Invoke(obj);
        }

        /// <summary>
        /// Null settings return false without being stored. Other settings are stored before
        /// connecting, so even after a failed attempt they are resent on the next successful
        /// reconnection.
        /// </summary>
        public bool SetAccessPointSettings(WiFiSettings accessPointSettings)
        {
            if (accessPointSettings == null)
                return false;

            _accessPointSettings = accessPointSettings;

            // Blocks for up to 10 seconds. The connection is started on the thread pool so that
            // its continuations do not need the calling thread. The channel state is checked
            // afterwards rather than trusting the returned value.
            Task.Run(() => StartRPCConnection()).Wait(10000);

            // If the connection attempt outlasts the 10-second wait it keeps running in the
            // background, but this check fails and the settings are not sent now.
            if (!IsRPCChannelOk)
            {
                RaiseLogMessage("SetAccessPointSettings: access point RPC is not ok", 2);
                return false;
            }

            try
            {
                // Unary call with a 10-second deadline. Any failure is logged and turned into
                // false.
                _client.SetWiFiSettings(accessPointSettings, deadline: GetWaitDeadline());
                return true;
            }
            catch (Exception e)
            {
                RaiseLogMessage("AccessPointRPCClient.SetAccessPointSettings() caused an exception: " + e.Message, 3);
                return false;
            }
        }

        /// <summary>
        /// Streams are cancelled and their handlers detached before the channel is shut down, which
        /// waits up to 5 seconds.
        /// </summary>
        public void Dispose()
        {
            UnsubscribeFromAPEvents();

            StopRPCConnection();
        }
    }
}
