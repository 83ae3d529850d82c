// Stand-in for the access point device that AccessPointRPCClient drives over gRPC (service
// AccessPointRPC.AccessPointRPC of AccessPoint.RPC). It serves on a loopback address only, keeps
// the Wi-Fi settings it is given, turns its access point on and off, and while the access point is
// on it lists the station addresses it was given (by default the DeviceEmulator's probes) as
// connected. Status and address changes go out on the subscription streams.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using AccessPoint.RPC;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;

namespace AccessPointService
{
    /// <summary>
    /// The access point device: the service that AccessPointRPC.BindService serves.
    /// </summary>
    public class AccessPointDevice : AccessPointRPC.AccessPointRPCBase
    {
        private readonly object _lock = new object();
        private readonly List<string> _stations;
        private readonly List<SemaphoreSlim> _listeners = new List<SemaphoreSlim>();
        private AccessPointStatusResponse.Types.Status _status = AccessPointStatusResponse.Types.Status.Off;

        public WiFiSettings WiFiSettings { get; private set; }

        public AccessPointDevice(IEnumerable<string> stations)
        {
            _stations = stations.ToList();
        }

        public override Task<Empty> SetWiFiSettings(WiFiSettings request, ServerCallContext context)
        {
            lock (_lock)
            {
                WiFiSettings = request.Clone();
            }
            return Task.FromResult(new Empty());
        }

        public override Task<Empty> StartAccessPoint(Empty request, ServerCallContext context)
        {
            SetStatus(AccessPointStatusResponse.Types.Status.On);
            return Task.FromResult(new Empty());
        }

        public override Task<Empty> StopAccessPoint(Empty request, ServerCallContext context)
        {
            SetStatus(AccessPointStatusResponse.Types.Status.Off);
            return Task.FromResult(new Empty());
        }

        public override Task<AddressesResponse> GetAvailableAddresses(Empty request, ServerCallContext context)
        {
            return Task.FromResult(Addresses());
        }

        public override Task<AccessPointStatusResponse> GetAccessPointStatus(Empty request, ServerCallContext context)
        {
            return Task.FromResult(Status());
        }

        public override Task SubscribeAvailableAddresses(Subscription request, IServerStreamWriter<AddressesResponse> responseStream, ServerCallContext context)
        {
            return Stream(responseStream, Addresses, context);
        }

        public override Task SubscribeAccessPointStatus(Subscription request, IServerStreamWriter<AccessPointStatusResponse> responseStream, ServerCallContext context)
        {
            return Stream(responseStream, Status, context);
        }

        private AddressesResponse Addresses()
        {
            var response = new AddressesResponse();
            lock (_lock)
            {
                if (_status == AccessPointStatusResponse.Types.Status.On)
                {
                    response.Items.AddRange(_stations.Select(ip => new Address { Ip = ip }));
                }
            }
            return response;
        }

        private AccessPointStatusResponse Status()
        {
            lock (_lock)
            {
                return new AccessPointStatusResponse { Status = _status };
            }
        }

        private void SetStatus(AccessPointStatusResponse.Types.Status status)
        {
            lock (_lock)
            {
                _status = status;
                _listeners.ForEach(l => l.Release());
            }
        }

        /// <summary>
        /// Sends the current state, then again after each change, until the call is cancelled.
        /// </summary>
        private async Task Stream<T>(IServerStreamWriter<T> responseStream, Func<T> current, ServerCallContext context)
        {
            var changed = new SemaphoreSlim(0);
            lock (_lock)
            {
                _listeners.Add(changed);
            }
            try
            {
                while (true)
                {
                    await responseStream.WriteAsync(current());
                    await changed.WaitAsync(context.CancellationToken);
                }
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                lock (_lock)
                {
                    _listeners.Remove(changed);
                }
            }
        }
    }

    /// <summary>
    /// Serves an AccessPointDevice on a loopback address; the tests start it in-process.
    /// </summary>
    public class AccessPointServer : IDisposable
    {
        private readonly Server _server;

        public AccessPointDevice Device { get; }

        public AccessPointServer(string host, int port, IEnumerable<string> stations)
        {
            if (!IPAddress.TryParse(host, out var address) || !IPAddress.IsLoopback(address))
                throw new ArgumentException($"Access point stand-in serves on loopback only, not on {host}");

            Device = new AccessPointDevice(stations);
            _server = new Server
            {
                Services = { AccessPointRPC.BindService(Device) },
                Ports = { new ServerPort(host, port, ServerCredentials.Insecure) }
            };
        }

        public void Start()
        {
            _server.Start();
        }

        /// <summary>
        /// Cancels the calls in progress and waits at most a second for the shutdown: a client
        /// connection that the client's gRPC keeps open a while longer holds it back.
        /// </summary>
        public void Dispose()
        {
            _server.KillAsync().Wait(1000);
        }
    }
}
