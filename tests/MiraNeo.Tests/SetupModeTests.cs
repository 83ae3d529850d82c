using System;
using System.Net;
using System.Threading;
using CommunicationShared;
using ControlAdornerLayer;
using DataManagement;
using DeviceEmulator;
using LicensingEngine;
using MiraNeoParameters;
using MiraNeoPopupControls;
using MiraNeoSetupMode;
using Xunit;

namespace MiraNeo.Tests
{
    /// <summary>
    /// The setup mode's device tests against the probe stand-ins on loopback. SetupController
    /// builds its view models with MiraNeoGuiBasic's parameter rows, which need PresentationCore and so do not
    /// load under Mono; the tests start one step below it, at the pair view it hands its events
    /// from, and handle those events as MainController's SetupController_* handlers do.
    /// </summary>
    public class SetupModeTests : IDisposable
    {
        private const string MasterAddress = "127.0.7.2";
        private const string SlaveAddress = "127.0.7.3";
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        private readonly ParameterConfig _config;
        private readonly ProbePair _pair;
        private readonly MiraNeoCommunicationEngine _engine = new MiraNeoCommunicationEngine();
        private readonly SelfcheckViewModel _selfcheckVM = new SelfcheckViewModel();
        private readonly AdornerLayerController _adorner = new AdornerLayerController();
        private readonly SetupViewConnectionViewModel _view;

        public SetupModeTests()
        {
            _config = new ParameterConfig { FeaturesContainer = new FeaturesContainer(FeatureType.None) };
            // The parameters as MainController.CreateParameters makes them, with their defaults
            // (Init would load and store them in the user's application data).
            _config.CreateParameters();

            ThreadPool.SetMinThreads(32, 32);
            _pair = new ProbePair(IPAddress.Parse(MasterAddress), "00000011", "02:00:00:00:00:12",
                                  IPAddress.Parse(SlaveAddress), "00000012", "02:00:00:00:00:13");
            new Thread(_engine.Start) { IsBackground = true }.Start();

            _view = new SetupViewConnectionViewModel(_config.ConnectionConfiguration, _selfcheckVM);
            _view.SetAdornerLayer(_adorner);
            // MainController: measuring state 9/10 self-check, 11/12 LED test, back to setup's 0.
            _view.StartSelfcheckEvent += isMaster => _engine.PushMessage(new SetMeasuringStateMessage(isMaster ? 9 : 10));
            _view.ExitSelfcheckEvent += () => _engine.PushMessage(new SetMeasuringStateMessage(0));
            _view.StartLedTestEvent += isMaster => _engine.PushMessage(new SetMeasuringStateMessage(isMaster ? 11 : 12));
            _view.ExitLedTestEvent += () => _engine.PushMessage(new SetMeasuringStateMessage(0));
            _view.ApplyLedMaskEvent += mask => _engine.PushMessage(new SetLedMaskMessage(mask));
            _view.DiagnosticInfoEvent += isMaster => _engine.PushMessage(new GetDiagnosticInfoMessage(isMaster));
            // SetupController.SetDiagnosticInfo and ButtonTestPress hand these on to the view.
            _engine.DiagnosticInfoEvent += _view.ShowDiagnosticInfo;
            _engine.ButtonTestPressEvent += _view.ButtonTestPress;

            // xunit does not dispose a test class whose constructor throws; the probes are let go
            // here so that the next test can take their addresses.
            try
            {
                _pair.Start();
                Assert.True(ConnectPair(), "pair not connected");
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        public void Dispose()
        {
            _engine.Dispose();
            _pair.Dispose();
        }

        private bool ConnectPair()
        {
            for (int attempt = 0; attempt < 3; attempt++)
            {
                bool? connected = null;
                var done = new ManualResetEventSlim();
                Action<bool> onConnected = ok => { connected = ok; done.Set(); };
                _engine.NetworkConnectedEvent += onConnected;
                _engine.PushMessage(StartPairCommunicationMessage.New16x4(MasterAddress, SlaveAddress));
                Assert.True(done.Wait(Timeout), "no NetworkConnectedEvent");
                _engine.NetworkConnectedEvent -= onConnected;
                if (connected.Value) return true;
            }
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
        public void SelfcheckOfTheMasterRunsOnThePairAndEndsBackInSetupState()
        {
            short[] data = null;
            var received = new ManualResetEventSlim();
            _engine.SensorCheckDataReadyEvent += d => { data = d; received.Set(); };

            _view.CommandSelfcheckMaster.Execute(null);

            Assert.Same(_selfcheckVM, _adorner.ViewModel.MessagePopupVM);
            Assert.True(_selfcheckVM.IsActve);
            WaitForCommand(_pair.Master, "SET MEASURING STATE 9");
            WaitForCommand(_pair.Slave, "SET MEASURING STATE 10");

            _pair.Master.PressButton();
            Assert.True(received.Wait(Timeout), "no self-check data");
            // ArraySelfcheckController takes 9 noise and 32 signal blocks of 32 x 4096 samples.
            Assert.Equal(1179648 + 4194304, data.Length);

            _selfcheckVM.CommandExit.Execute(null);
            Assert.False(_selfcheckVM.IsActve);
            Assert.Null(_adorner.ViewModel.MessagePopupVM);
            WaitForCommand(_pair.Master, "SET MEASURING STATE 0");
        }

        [Fact]
        public void LedTestOfTheSlaveSetsTheCheckedLightsAndCountsTestButtonPresses()
        {
            _view.CommandLedTestSlave.Execute(null);
            var ledTest = Assert.IsType<LedTestViewModel>(_adorner.ViewModel.MessagePopupVM);
            WaitForCommand(_pair.Slave, "SET MEASURING STATE 11");
            WaitForCommand(_pair.Master, "SET MEASURING STATE 12");

            // The mask order is Error, Update, Master, Connect, On: bits 0 and 4.
            ledTest.IsCheckedError = true;
            ledTest.IsCheckedOn = true;
            ledTest.CommandApply.Execute(null);
            WaitForCommand(_pair.Slave, "SET LED MASK 17");
            WaitForCommand(_pair.Master, "SET LED MASK 17");

            var pressed = new ManualResetEventSlim();
            _engine.ButtonTestPressEvent += () => pressed.Set();
            _pair.Slave.PressButton(test: true);
            Assert.True(pressed.Wait(Timeout), "no ButtonTestPressEvent");
            Assert.Equal("1", ledTest.LabelCounter);

            ledTest.CommandExit.Execute(null);
            Assert.Null(_adorner.ViewModel.MessagePopupVM);
            WaitForCommand(_pair.Slave, "SET MEASURING STATE 0");
        }

        [Fact]
        public void DiagnosticInfoOfTheMasterIsShownAsAPopup()
        {
            _view.CommandDiagnosticMaster.Execute(null);

            var deadline = DateTime.Now + Timeout;
            while (!(_adorner.ViewModel.MessagePopupVM is DiagnosticInfoViewModel) && DateTime.Now < deadline)
                Thread.Sleep(10);
            var info = Assert.IsType<DiagnosticInfoViewModel>(_adorner.ViewModel.MessagePopupVM);
            Assert.Equal("GOOD", info.TextAVState);
            Assert.Equal("5010", info.TextINA2Voltage);
            Assert.Equal("12", info.TextHVTimePlus);
        }

        [Fact]
        public void DisposedSetupControllerNoLongerFollowsTheConfigurationType()
        {
            // Without a main-thread invoker no view models are made: a type change that still
            // reached the handler would throw.
            var setup = new SetupController();
            bool disposed = false;
            setup.Disposing += c => disposed = c == setup;
            setup.Initialize("1.0.0.0", "3.25.3", _config, _selfcheckVM);

            setup.Dispose();
            Assert.True(disposed);
            _config.ConnectionConfiguration.SetNewConfigurationType(ConfigurationTypeEnum.TYPE_8x8);
        }
    }
}
