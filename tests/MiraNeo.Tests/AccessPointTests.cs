/*
 * Runs the access point RPC client, through its IDevicesPinger interface, against an in-process
 * AccessPointServer on loopback. Each test attaches BlockingCollections to the client's status and
 * device-list events, then checks both the direct replies and the pushed updates. WaitFor drains
 * those collections until a matching update arrives or five seconds pass. The second test reserves
 * a free port and calls the client before any server listens there, to see failures reported. It
 * then starts the server and checks that Start pushes the settings kept from the failed call.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using AccessPoint.RPC;
using AccessPointService;
using AccessPointRPCClient;
using CommunicationShared;
using Grpc.Core;
using Xunit;
using Client = AccessPointRPCClient.AccessPointRPCClient;

namespace MiraNeo.Tests
{
    /// <summary>
    /// The access point link: AccessPointRPCClient as the program's IDevicesPinger, against the
    /// access point stand-in (stubs/AccessPointService) on the loopback address of the
    /// AccessPointRPCServerIp setting in the test project's App.config.
    /// </summary>
    public class AccessPointTests
    {
        private static readonly string[] Stations = { "127.0.0.2", "127.0.0.3" };
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(5);

        private static Client NewClient()
        {
            var client = new Client();
            // Fails the test unless the client's configured server address is a loopback one,
            // since every server here listens on 127.0.0.1.
            Assert.True(IPAddress.IsLoopback(IPAddress.Parse(client.RPC_ServerIp)));
            return client;
        }

        private static T WaitFor<T>(BlockingCollection<T> received, Func<T, bool> match)
        {
            var end = DateTime.UtcNow + Timeout;
            // The time left is recomputed on each pass and clamped at zero, because TryTake throws
            // on a negative timeout other than -1 ms. Items that don't match are taken and
            // dropped, so a later WaitFor on the same collection sees only newer updates.
            while (received.TryTake(out var item, end - DateTime.UtcNow > TimeSpan.Zero ? end - DateTime.UtcNow : TimeSpan.Zero))
            {
                if (match(item))
                    return item;
            }
            throw new TimeoutException("No matching update from the access point");
        }

        [Fact]
        public async Task WiFiSettings_Start_Scan_Stop_ReachTheAccessPoint()
        {
            using (var server = new AccessPointServer("127.0.0.1", 5001, Stations))
            {
                server.Start();
                using (var client = NewClient())
                {
                    IDevicesPinger pinger = client;
                    var statuses = new BlockingCollection<AccessPointStatus>();
                    var deviceLists = new BlockingCollection<List<string>>();
                    // Handlers go on before Start, so updates pushed as soon as the subscriptions
                    // open still land in the collections.
                    pinger.APStatusChanged += statuses.Add;
                    pinger.DeviceListChanged += deviceLists.Add;

                    var settings = new WiFiSettings { Ssid = "MiraNeo-AP", Password = "probe-pair" };
                    Assert.True(await Task.Run(() => client.SetAccessPointSettings(settings)));
                    Assert.Equal(settings, server.Device.WiFiSettings);
                    Assert.Equal(AccessPointStatus.Off, pinger.GetAccessPointStatus());

                    Assert.Equal(string.Empty, await pinger.Start());
                    Assert.Equal(AccessPointStatus.On, pinger.GetAccessPointStatus());
                    Assert.Equal(Stations, pinger.Scan());
                    // GetAccessPointStatus already answered On, but the event comes in
                    // asynchronously, so it is awaited separately.
                    WaitFor(statuses, s => s == AccessPointStatus.On);
                    WaitFor(deviceLists, l => l.Count == Stations.Length);

                    Assert.Equal(string.Empty, await pinger.Stop());
                    Assert.Equal(AccessPointStatus.Off, pinger.GetAccessPointStatus());
                    Assert.Empty(pinger.Scan());
                }
            }
        }

        [Fact]
        public async Task RefusedConnection_IsReported_AndKeptSettingsArePushedOnReconnect()
        {
            // Port 0 lets the system pick a free port; stopping the listener releases it, so
            // nothing answers there until server.Start below.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            // The server is made but not started yet, so its port refuses the first connection.
            using (var server = new AccessPointServer("127.0.0.1", port, Stations))
            using (var client = NewClient())
            {
                client.RPC_PORT = port;
                var statuses = new BlockingCollection<AccessPointStatus>();
                client.APStatusChanged += statuses.Add;
                var settings = new WiFiSettings { Ssid = "MiraNeo-AP", Password = "probe-pair" };

                // With no listener, the settings call reports false, and Scan returns null rather
                // than an empty list.
                Assert.False(await Task.Run(() => client.SetAccessPointSettings(settings)));
                Assert.Equal(AccessPointStatus.Off, client.GetAccessPointStatus());
                Assert.Null(client.Scan());

                // A status stream that cannot reach the server reports the failure.
                var channel = new Channel("127.0.0.1", port, ChannelCredentials.Insecure);
                // GetListenStream builds the streaming call for each subscription with its
                // cancellation token. Subscribe completes only after the stream has failed, so the
                // flag is already set when it is checked.
                var subscriber = new Subscriber<AccessPointStatusResponse>
                {
                    GetListenStream = (subscription, token) => new AccessPointRPC.AccessPointRPCClient(channel).SubscribeAccessPointStatus(subscription, cancellationToken: token)
                };
                bool failed = false;
                subscriber.FailureOccured += () => failed = true;
                await subscriber.Subscribe();
                Assert.True(failed);
                await channel.ShutdownAsync();

                server.Start();
                Assert.Equal(string.Empty, await client.Start());
                // The server now holds the settings from the call that failed earlier, pushed
                // during Start.
                Assert.Equal(settings, server.Device.WiFiSettings);
                // The reconnect rebuilt the subscriptions.
                WaitFor(statuses, s => s == AccessPointStatus.On);
            }
        }
    }
}
