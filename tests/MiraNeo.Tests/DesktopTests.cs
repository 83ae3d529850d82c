/*
 * Exercises the desktop program's pieces that run without WPF. DesktopStartTests stores a licence
 * locally, lets LicensingGUIController check it against the shared licence server fixture, and
 * expects a refusal after at least one server request. DesktopTests feeds the array self-check a
 * synthetic frame with one dead sensor, drives the battery watcher through low readings while
 * logging when each warning arrives, and shows the event channel surviving a throwing subscriber
 * and a restart. DesktopConnectionTests starts a probe pair on its own loopback addresses and a
 * communication engine on a background thread for each test, and checks that ConnectorHelper16x4
 * connects only when both devices are the configured ones.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using CommunicationShared;
using DeviceEmulator;
using LicensingEngine;
using LicensingGUI;
using MiraNeoDesktop;
using MiraNeoDesktop.Helpers;
using MiraNeoDiagnostics;
using MiraNeoParameters;
using PubSub;
using Xunit;

namespace MiraNeo.Tests
{
    /// <summary>
    /// The start of MiraNeoDesktop as far as it runs without WPF: App.Application_Startup asks
    /// LicenseChecker, which builds LicensingGUIController on LicensingEngineBootStrapperMiraNeoDesktop
    /// and lets the program go on only for LicenseOk. The licence server stand-in is the one
    /// LicensingTests use.
    /// </summary>
    [Collection("Licence server")]
    public class DesktopStartTests
    {
        private readonly LicenceServerFixture _fixture;

        public DesktopStartTests(LicenceServerFixture fixture) => _fixture = fixture;

        [Fact]
        public async Task StoredLicenceRefusedByTheServerStopsTheStart()
        {
            // A unique file name for each run keeps this stored licence apart from any other; the
            // finally block deletes it.
            var fileName = $"license-{Guid.NewGuid():N}.txt";
            var engine = new LicensingEngineBootStrapperMiraNeoDesktop { LicenseFileName = fileName }.GetLicensingEngine();
            // The licence is bound to this machine's identifier; the refusal is then expected from
            // the server, as the rising request count shows.
            engine.SaveLicense(new LicensingLocalDetails
            {
                SerialNumber = "AB12CD34EF56GH78",
                ComputerID = SystemIdentifierGetter.SystemId,
                ActivationTime = DateTime.Now
            });
            try
            {
                var controller = new LicensingGUIController
                {
                    LicensingEngineBootStrapper = new LicensingEngineBootStrapperMiraNeoDesktop { LicenseFileName = fileName }
                };
                controller.Init();
                // The count is taken after Init, so only requests made during CheckLicense count
                // towards the rise.
                var requests = _fixture.Server.RequestCount;

                var status = await controller.CheckLicense();

                // Any status but LicenseOk stops the start.
                Assert.NotEqual(ELicenseStatus.LicenseOk, status);
                Assert.True(_fixture.Server.RequestCount > requests);
                Assert.False(controller.IsActivationSuccess);
            }
            finally
            {
                ((LicensingDataManagement)engine.DataManagement).StorageHelper.DeleteLicenseFile();
            }
        }
    }

    public class DesktopTests
    {
        /// <summary>
        /// 9 × 32 × 4096 = 1,179,648 noise samples.
        /// </summary>
        private const int NoiseLength = 9 * 32 * 4096;
        /// <summary>
        /// 32 × 32 × 4096 = 4,194,304 samples, one 4096-sample trace for each transmitter-receiver
        /// pair.
        /// </summary>
        private const int SignalsLength = 32 * 32 * 4096;

        /// <summary>
        /// Self-check frame as the probe sends it: 9 noise blocks of 32 traces, then the 32 x 32
        /// transmitter-receiver traces. Every pair carries the same burst; the pairs of the dead
        /// sensor carry nothing.
        /// </summary>
        private static short[] SelfcheckFrame(int deadSensor, out double expectedSnr)
        {
            var frame = new short[NoiseLength + SignalsLength];
            // 151 samples of a sine with amplitude 1000 and a period of 20 samples, about 7.5
            // periods.
            var burst = Enumerable.Range(0, 151).Select(i => (short)(1000 * Math.Sin(2 * Math.PI * i / 20))).ToArray();
            // Noise alternates between +10 and -10, so every noise sample has power 100.
            for (int i = 0; i < NoiseLength; i++)
                frame[i] = (short)(i % 2 == 0 ? 10 : -10);
            for (int tx = 0; tx < 32; tx++)
                for (int rx = 0; rx < 32; rx++)
                    if (tx != deadSensor && rx != deadSensor)
                        Array.Copy(burst, 0, frame, NoiseLength + (tx * 32 + rx) * 4096, burst.Length);

            // Signal is the burst energy and noise is 151 samples at power 100; the factor 2
            // cancels in the ratio, about 75,000,000 / 15,100 ≈ 5,000, or about 37 dB.
            double signal = 2 * burst.Sum(v => (double)v * v);
            double noise = 2 * 151 * 100;
            expectedSnr = 10 * Math.Log10(signal / noise);
            return frame;
        }

        [Fact]
        public void ArraySelfcheckFailsTheDeadSensorAndSavesTheResult()
        {
            var folder = Path.Combine(Path.GetTempPath(), $"selfcheck-{Guid.NewGuid():N}");
            Directory.CreateDirectory(folder);
            try
            {
                // As MainController's ControllersCreator starts it, with the main thread inline.
                var controller = new ArraySelfcheckController();
                // Marshalled actions run inline, so the results are in place when SetData returns.
                controller.InvokeActionInMainThread += action => action();
                controller.Init(folder);

                controller.SetData(SelfcheckFrame(deadSensor: 10, out double snr));

                var result = controller.MainViewModel;
                // Only sensor 10 fails; its similarity is 0 while a healthy neighbour such as
                // sensor 11 scores about 1.
                Assert.Equal(Enumerable.Range(0, 32).Select(s => s != 10), result.Status);
                Assert.Equal(0f, result.Simpc[10]);
                Assert.Equal(1f, result.Simpc[11], 3);
                // Medb[0] must match the SNR worked out above to two decimals.
                Assert.Equal(snr, result.Medb[0], 2);
                // status.bin is 32 bytes, one for each sensor, and raw_data.bin holds the whole
                // frame at two bytes per sample.
                Assert.Equal(32, File.ReadAllBytes(Path.Combine(folder, "status.bin")).Length);
                Assert.Equal((NoiseLength + SignalsLength) * 2, new FileInfo(Path.Combine(folder, "raw_data.bin")).Length);

                // A frame of another length clears the result.
                controller.SetData(new short[4096]);
                Assert.Null(result.Status);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// Status and currents are fixed; bit 0b1000 in both conditions is set when the test puts
        /// the battery on the adapter.
        /// </summary>
        private static BatteryInfo Battery(int level, bool adapter = false) => new BatteryInfo
        {
            Status = 0x1100,
            LevelLeft = level,
            LevelRight = level,
            CurrentLeft = -450,
            CurrentRight = -450,
            ConditionLeft = adapter ? 0b1000 : 0,
            ConditionRight = adapter ? 0b1000 : 0
        };

        [Fact]
        public void BatteryWatchWarnsForAConnectedProbeRunningLowAndRepeatsOnlyAfterTheInterval()
        {
            // The items MainController hands the watcher: _config.BatteryInfo and _config.ConnectionConfiguration.
            var battery = new BatteryInfoItem();
            var connection = new ConnectionConfigurationItem();
            // The master is described but not yet connected.
            connection.SetNewMaster(new DeviceDescription { IP = "127.0.0.2", SN = "00000001", MAC = "02:00:00:00:00:02" });
            // Each warning with the time it came; the test's own thread may wake late on a loaded
            // machine, so the rules are read from these times, not from when it looks.
            var warnings = new List<Tuple<bool, bool, DateTime>>();
            // The interval is in milliseconds, as the later check that the repeat came more than
            // 300 ms afterwards shows.
            var watcher = new BatteryUnderloadWatcher(battery, connection) { WarningInterval = 300 };
            // The handler can run on the watcher's timer thread, so every add and every read of
            // the list takes the lock.
            watcher.BatteryLevelWarning += (master, slave) => { lock (warnings) warnings.Add(Tuple.Create(master, slave, DateTime.Now)); };
            watcher.Start();
            try
            {
                // A low level without a connection gives no warning.
                battery.SetNewMasterInfo(Battery(8));
                Assert.Empty(warnings);

                // Once connected, levels 7 and 6 raise the first warning before SetNewMasterInfo
                // returns, as the NotEmpty check right after requires.
                connection.SetConnection(true);
                battery.SetNewMasterInfo(Battery(7));
                battery.SetNewMasterInfo(Battery(6));
                Assert.NotEmpty(warnings);

                // The level change within the interval is not warned; the timer repeats the
                // warning once the interval has passed.
                var deadline = DateTime.Now.AddSeconds(15);
                while (DateTime.Now < deadline && warnings.Count < 2) Thread.Sleep(20);
                // There must be at least two warnings, all for the master only, with the second
                // more than one interval after the first.
                lock (warnings)
                {
                    Assert.True(warnings.Count >= 2, "no repeated warning");
                    Assert.All(warnings, w => Assert.True(w.Item1 && !w.Item2));
                    Assert.True((warnings[1].Item3 - warnings[0].Item3).TotalMilliseconds > 300, "repeated too soon");
                }

                // On the charger the warning stops, once the ticks already under way are done.
                battery.SetNewMasterInfo(Battery(5, adapter: true));
                // The first second lets ticks already under way finish; the count taken then must
                // not grow during the next second.
                Thread.Sleep(1000);
                int count;
                lock (warnings) count = warnings.Count;
                Thread.Sleep(1000);
                Assert.Equal(count, warnings.Count);
            }
            finally
            {
                watcher.Dispose();
            }
        }

        [Fact]
        public void EventChannelGoesOnPublishingAfterASubscriberThrewAndAfterARestart()
        {
            // As MainController hands the engine's events on to the hub's subscribers.
            var hub = new Hub();
            var published = new BlockingCollection<string>();
            // The subscriber throws for "bad" and records everything else.
            hub.Subscribe<string>(this, s => { if (s == "bad") throw new InvalidOperationException(s); published.Add(s); });
            using (var channel = new ChannelsPubSubHelper(hub))
            {
                channel.StartChannel();
                // The exception from "bad" must not stop the channel: "good" has to be the first
                // recorded item within 5 s.
                channel.SetData("bad");
                channel.SetData("good");
                Assert.True(published.TryTake(out string first, 5000), "nothing published after the subscriber threw");
                Assert.Equal("good", first);

                // Stop and then start again on the same channel; publishing must resume.
                channel.StopChannel();
                channel.StartChannel();
                channel.SetData("again");
                Assert.True(published.TryTake(out string second, 5000), "nothing published after the restart");
                Assert.Equal("again", second);
            }
        }
    }

    /// <summary>
    /// ConnectorHelper16x4 as MainController.ConnectToPairDevice builds it, against the probe
    /// stand-ins on loopback addresses of their own.
    /// </summary>
    public class DesktopConnectionTests : IDisposable
    {
        /// <summary>
        /// Loopback addresses of this class's own, so its emulated probes do not clash with other
        /// test classes.
        /// </summary>
        private const string MasterAddress = "127.0.8.2";
        private const string SlaveAddress = "127.0.8.3";

        private readonly ProbePair _pair;
        private readonly MiraNeoCommunicationEngine _engine = new MiraNeoCommunicationEngine();
        private readonly Hub _hub = new Hub();

        public DesktopConnectionTests()
        {
            _pair = new ProbePair(IPAddress.Parse(MasterAddress), "00000001", "02:00:00:00:00:02",
                                  IPAddress.Parse(SlaveAddress), "00000002", "02:00:00:00:00:03");
            _pair.Start();
            // Start runs on a background thread so it cannot keep the test process alive; Dispose
            // stops the engine before the probes.
            new Thread(_engine.Start) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _engine.Dispose();
            _pair.Dispose();
        }

        [Fact]
        public void ConnectorReportsEveryDeviceThatIsNotTheConfiguredProbeAndDoesNotConnect()
        {
            // Collects every access-point status the connector publishes on the test's hub.
            var statuses = new List<EventAccessPointStatus>();
            _hub.Subscribe<EventAccessPointStatus>(this, s => statuses.Add(s));
            bool connectAsked = false;
            _engine.NetworkConnectedEvent += ok => connectAsked = true;

            var connector = new ConnectorHelper16x4
            {
                // The master answers with another serial; nothing answers on the slave's address.
                Devices =
                {
                    new DeviceDescription { IP = MasterAddress, SN = "00000009", MAC = "02:00:00:00:00:02" },
                    new DeviceDescription { IP = "127.0.8.9", SN = "00000002", MAC = "02:00:00:00:00:03" }
                },
                MiraNeoCommunicationEngine = _engine,
                PubSubHub = _hub,
                MinimalSupportedFirmwareVersion = SupportedDeviceVersion.Version
            };

            // Connect returns false and publishes one UnexpectedError status for each device, in
            // device order.
            Assert.False(connector.Connect());
            Assert.Equal(new[] { MasterAddress, "127.0.8.9" }, statuses.Select(s => s.IP));
            Assert.All(statuses, s => Assert.Equal(EDeviceValidStatus.UnexpectedError, s.IsValid));
            // After 1.5 s a late connection would have shown, yet the engine never connected and
            // the master never received a SET MAIN STATE command.
            Thread.Sleep(1500);
            Assert.False(connectAsked);
            lock (_pair.Master.ReceivedCommands)
                Assert.DoesNotContain(_pair.Master.ReceivedCommands, c => c.StartsWith("SET MAIN STATE"));
        }

        [Fact]
        public void ConnectorConnectsThePairWhenBothProbesAreTheConfiguredOnes()
        {
            var statuses = new List<EventAccessPointStatus>();
            _hub.Subscribe<EventAccessPointStatus>(this, s => statuses.Add(s));
            bool connected = false;
            var answered = new AutoResetEvent(false);
            _engine.NetworkConnectedEvent += ok => { connected = ok; answered.Set(); };

            // Both descriptions match the emulated probes' serials and hardware addresses.
            var connector = new ConnectorHelper16x4
            {
                Devices =
                {
                    new DeviceDescription { IP = MasterAddress, SN = "00000001", MAC = "02:00:00:00:00:02" },
                    new DeviceDescription { IP = SlaveAddress, SN = "00000002", MAC = "02:00:00:00:00:03" }
                },
                MiraNeoCommunicationEngine = _engine,
                PubSubHub = _hub,
                MinimalSupportedFirmwareVersion = SupportedDeviceVersion.Version
            };

            // A device or port gets 1 s to answer; as MainController's connection timer, a failed
            // attempt or a pair that did not connect is tried again.
            for (int attempt = 0; attempt < 3 && !connected; attempt++)
            {
                // Each attempt checks only the statuses it produced itself.
                statuses.Clear();
                // A failed Connect goes straight to the next attempt; a successful one must mark
                // every device Valid and then get the engine's answer within 30 s.
                if (!connector.Connect()) continue;
                Assert.All(statuses, s => Assert.Equal(EDeviceValidStatus.Valid, s.IsValid));
                Assert.True(answered.WaitOne(30000), "no NetworkConnectedEvent");
            }
            // connected holds the last event's value, so true means the final answer was a
            // successful connection.
            Assert.True(connected, "pair not connected");
        }
    }
}
