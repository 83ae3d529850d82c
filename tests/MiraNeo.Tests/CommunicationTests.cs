using System;
using System.Linq;
using System.Net;
using System.Threading;
using CommunicationShared;
using DeviceEmulator;
using MiraNeoParameters;
using Xunit;

// The test classes run one after another: Mono's JIT on Arm crashes now and then when several
// test threads compile at once, and the program gives a device connection only 1 s.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MiraNeo.Tests
{
    /// <summary>
    /// The communication engine as MiraNeoDesktop drives it (messages pushed with PushMessage, results
    /// through its events) against the probe stand-ins on loopback addresses.
    /// </summary>
    public class CommunicationTests : IDisposable
    {
        private const string MasterAddress = "127.0.6.2";
        private const string SlaveAddress = "127.0.6.3";
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

        private readonly ProbePair _pair;
        private readonly MiraNeoCommunicationEngine _engine = new MiraNeoCommunicationEngine();

        public CommunicationTests()
        {
            // The engine connects each port on a pool thread within 1 s; threads that earlier
            // tests left running must not starve the pool.
            ThreadPool.SetMinThreads(32, 32);
            _pair = new ProbePair(IPAddress.Parse(MasterAddress), "00000001", "02:00:00:00:00:02",
                                  IPAddress.Parse(SlaveAddress), "00000002", "02:00:00:00:00:03");
            _pair.Start();
            new Thread(_engine.Start) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _engine.Dispose();
            _pair.Dispose();
        }

        private bool Connect16x4(string master = MasterAddress, string slave = SlaveAddress)
        {
            bool? connected = null;
            var done = new ManualResetEventSlim();
            _engine.NetworkConnectedEvent += ok => { connected = ok; done.Set(); };
            _engine.PushMessage(StartPairCommunicationMessage.New16x4(master, slave));
            Assert.True(done.Wait(Timeout), "no NetworkConnectedEvent");
            return connected.Value;
        }

        /// <summary>
        /// The engine gives each port 1 s to connect; on a loaded machine a second try may be needed.
        /// </summary>
        private bool ConnectPair()
        {
            for (int attempt = 0; attempt < 3; attempt++)
                if (Connect16x4()) return true;
            return false;
        }

        private static void WaitForCommand(ProbeEmulator probe, string command)
        {
            var deadline = DateTime.Now + Timeout;
            while (DateTime.Now < deadline)
            {
                lock (probe.ReceivedCommands)
                    if (probe.ReceivedCommands.Contains(command)) return;
                Thread.Sleep(10);
            }
            Assert.Contains(command, probe.ReceivedCommands);
        }

        [Fact]
        public void ConnectedPairReceivesTheMeasuringParametersPushedToTheEngine()
        {
            Assert.True(ConnectPair());
            WaitForCommand(_pair.Master, "SET MAIN STATE 2");
            WaitForCommand(_pair.Slave, "SET MAIN STATE 4");

            _engine.PushMessage(new SetGainMessage(30));
            _engine.PushMessage(new SetVectorLengthMessage(1024));
            _engine.PushMessage(new SetTGCMessage(0.3f));

            // A 16x4 transmitter in column 9 sits on the slave: the master is told -1.
            var transmitter = new Single16x4TransmitterItem();
            transmitter.SetNewValue(9, 1);
            _engine.PushMessage(new SetSingle16x4TransmitterMessage(transmitter.Sensor));

            foreach (var probe in new[] { _pair.Master, _pair.Slave })
            {
                WaitForCommand(probe, "SET GAIN 30");
                WaitForCommand(probe, "SET VECTOR LENGTH 1024");
                WaitForCommand(probe, "SET TGC X 500 150");
            }
            WaitForCommand(_pair.Master, "SET TRANSMITTER 16X4 SINGLE -1");
            WaitForCommand(_pair.Slave, "SET TRANSMITTER 16X4 SINGLE 9");
            Assert.Equal(1024, _pair.Slave.VectorLength);
        }

        [Fact]
        public void BatteryInfoOfBothProbesIsReportedThroughTheEngineEvents()
        {
            Assert.True(ConnectPair());
            BatteryInfo master = null, slave = null;
            var both = new CountdownEvent(2);
            _engine.MasterBatteryInfoEvent += info => { master = info; both.Signal(); };
            _engine.SlaveBatteryInfoEvent += info => { slave = info; both.Signal(); };

            _engine.PushMessage(new GetBatteryInfoMessage());

            Assert.True(both.Wait(Timeout), "battery info missing");
            foreach (var info in new[] { master, slave })
            {
                Assert.Equal(0x1100, info.Status);
                Assert.InRange(info.LevelLeft, 5, 95);
                Assert.Equal(-450, info.CurrentRight);
                Assert.Equal(3400, info.DesignCapacityLeft);
                Assert.Equal(2985, info.TemperatureRight);
            }
        }

        /// <summary>
        /// A B-scan shot: the state is set, the shot starts with the button message, and the
        /// collector hands on the master and slave data merged, each vector sorted to its place.
        /// </summary>
        [Theory]
        [InlineData(5, false)]   // linear B-scan (device state 51)
        [InlineData(7, true)]    // matrix B-scan (device state 55)
        public void ShotDataOfThePairArrivesSortedFromTheCollector(int state, bool isMatrix)
        {
            const int length = 1024;
            Assert.True(ConnectPair());
            short[] speed = null, data = null;
            int size = 0;
            var received = new ManualResetEventSlim();
            Action<short[], short[], int, TimeSpan> onData = (s, d, n, t) => { speed = s; data = d; size = n; received.Set(); };
            if (isMatrix) _engine.MatrixDataReceivedEvent += onData;
            else _engine.LinearDataReceivedEvent += onData;

            _engine.PushMessage(new SetVectorLengthMessage(length));
            _engine.PushMessage(new SetMeasuringStateMessage(state));
            _engine.PushMessage(new SetButtonMessage(true, true));

            Assert.True(received.Wait(Timeout), "no data");
            Assert.Equal((isMatrix ? 2016 : 120) * DataHelper.SORTED_VECTOR_LENGTH, data.Length);
            Assert.True(size > 0);

            // Shot 0 of each probe sends tx 0 / rx 1 as its first vector: the master's lands in
            // vector 0, the slave's in vector 7 (the first slots of their halves).
            short[] expected = _pair.Master.Echo.Vector(0, 1, length, 1000000);
            Assert.Contains(expected, v => v != 0);
            Assert.Equal(expected, data.Skip(0).Take(length).ToArray());
            Assert.Equal(expected, data.Skip(7 * DataHelper.SORTED_VECTOR_LENGTH).Take(length).ToArray());
            Assert.Equal(expected, speed.Skip(0).Take(length).ToArray());
            // The master's second vector (tx 0 / rx 2) follows in vector 1.
            Assert.Equal(_pair.Master.Echo.Vector(0, 2, length, 1000000),
                         data.Skip(DataHelper.SORTED_VECTOR_LENGTH).Take(length).ToArray());
        }

        [Fact]
        public void ContinuousMeasurementRepeatsTheShotUntilSwitchedOff()
        {
            Assert.True(ConnectPair());
            int shots = 0;
            _engine.LinearDataReceivedEvent += (s, d, n, t) => Interlocked.Increment(ref shots);

            _engine.PushMessage(new SetVectorLengthMessage(1024));
            _engine.PushMessage(new SetContiniousMessage(true));
            _engine.PushMessage(new SetMeasuringStateMessage(5));
            _engine.PushMessage(new SetButtonMessage(true, true));
            var deadline = DateTime.Now + Timeout;
            while (Volatile.Read(ref shots) < 3 && DateTime.Now < deadline)
                Thread.Sleep(10);
            Assert.True(shots >= 3, "the shot is not repeated");

            // A shot under way when it is switched off still arrives; no further one is started.
            _engine.PushMessage(new SetContiniousMessage(false));
            Thread.Sleep(1000);
            int afterSwitchOff = Volatile.Read(ref shots);
            Thread.Sleep(1000);
            Assert.Equal(afterSwitchOff, Volatile.Read(ref shots));
        }

        [Fact]
        public void ReceiveQueueFilledToCapacityIsNotTakenForEmpty()
        {
            // As MiraNeoDataReceiver queues the bytes that came in: one cell stays free.
            var queue = new CircularQueue<byte>(8);
            Assert.False(queue.CanEnqueue(new byte[8]));
            queue.Enqueue(new byte[] { 1, 2, 3, 4, 5, 6, 7 });
            Assert.False(queue.IsEmpty());
            Assert.True(queue.Read(0, 7, out byte[] read));
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7 }, read);
        }

        [Fact]
        public void ShortPressOnTheProbeButtonStartsAShotOnBothProbes()
        {
            Assert.True(ConnectPair());
            var pressed = new ManualResetEventSlim();
            _engine.ButtonShortPressEvent += () => pressed.Set();
            // Button messages are listened to once a measuring state was set.
            _engine.PushMessage(new SetMeasuringStateMessage(0));
            WaitForCommand(_pair.Master, "SET MEASURING STATE 0");

            _pair.Master.PressButton();

            Assert.True(pressed.Wait(Timeout), "no ButtonShortPressEvent");
            WaitForCommand(_pair.Slave, "SET BUTTON 1");
            WaitForCommand(_pair.Master, "SET BUTTON 1");
        }

        [Fact]
        public void DiagnosticInfoReportsTheDeviceErrorFlagsAsStates()
        {
            Assert.True(ConnectPair());
            DiagnosticInfo info = null;
            var received = new ManualResetEventSlim();
            _engine.DiagnosticInfoEvent += i => { info = i; received.Set(); };

            _engine.PushMessage(new GetDiagnosticInfoMessage(true));

            Assert.True(received.Wait(Timeout), "no DiagnosticInfoEvent");
            Assert.True(info.AVState);          // the device answered "AV ERROR" with NO
            Assert.True(info.CalibrationState);
            Assert.True(info.INA2State);
            Assert.Equal("5010", info.INA2Voltage_mV);
            Assert.Equal("2100", info.CalibrationMax_m5[31]);
        }

        [Fact]
        public void IdentityEngineReadsTheSignatureOfAProbeAndMakesItBlink()
        {
            var identity = new MiraNeoIdentityEngine();

            // A connection gets 1 s; as MainController's connection timer, the read is tried again.
            string sn = null, mac = null, version = null;
            bool read = false;
            for (int attempt = 0; attempt < 3 && !read; attempt++)
                read = identity.GetDeviceSignature(SlaveAddress, out sn, out mac, out version);
            Assert.True(read);
            Assert.Equal("00000002", sn);
            Assert.Equal("02:00:00:00:00:03", mac);
            Assert.Equal(ProbeEmulator.LongVersion, version);

            Assert.True(identity.Show(MasterAddress));
            WaitForCommand(_pair.Master, "SET BLINK");
            Assert.False(identity.GetDeviceSignature("127.0.6.9", out sn, out mac, out version));
        }

        [Fact]
        public void RefusedConnectionIsReportedAsNotConnected()
        {
            // Nothing listens on this slave address, so the pair is not driven.
            Assert.False(Connect16x4(MasterAddress, "127.0.6.9"));
            _engine.PushMessage(new SetGainMessage(12));
            Thread.Sleep(200);
            Assert.DoesNotContain("SET GAIN 12", _pair.Master.ReceivedCommands);
        }
    }
}
