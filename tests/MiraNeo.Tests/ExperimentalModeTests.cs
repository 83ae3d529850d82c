/*
 * Tests the experimental LAUS mode, with a probe pair emulated on loopback addresses for the
 * measuring test. The constructor builds default parameters without Init and points the controller
 * at flatwave, chirp and LAUS folders under a temporary root. It also runs marshalled actions
 * inline and hands the controller an adorner layer for its pop-ups. One test connects an engine,
 * turns the LAUS command into a measuring state, presses the master's button, and checks the saved
 * file and the next pair. The other two drive only the view model: stepping through the grid, and
 * turning the transmitter pop-up's selection into flat indices.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using CommunicationShared;
using ControlAdornerLayer;
using DataManagement;
using DeviceEmulator;
using LicensingEngine;
using MiraNeoExperimentalMode;
using MiraNeoParameters;
using Xunit;

namespace MiraNeo.Tests
{
    /// <summary>
    /// The experimental LAUS mode: ExperimentalController made and initialised as MainController's
    /// ControllersCreator does it, its LAUS function turned into the measuring state as
    /// MainController.GetExperimentalMeasuringState does, against the probe stand-ins on loopback.
    /// </summary>
    public class ExperimentalModeTests : IDisposable
    {
        private const string MasterAddress = "127.0.9.2";
        private const string SlaveAddress = "127.0.9.3";
        /// <summary>
        /// Bounds every wait on the probes and on the engine.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        private readonly string _root = Path.Combine(Path.GetTempPath(), "miraneo-laus-" + Guid.NewGuid().ToString("N"));
        private readonly ParameterConfig _config;
        private readonly ExperimentalController _controller = new ExperimentalController();
        private readonly AdornerLayerController _adorner = new AdornerLayerController();
        private readonly string _lausPath;

        public ExperimentalModeTests()
        {
            Directory.CreateDirectory(_root);
            _config = new ParameterConfig { FeaturesContainer = new FeaturesContainer(FeatureType.None) };
            // The parameters as MainController.CreateParameters makes them, with their defaults
            // (Init would load and store them in the user's application data).
            _config.CreateParameters();

            // The helper derives the flatwave, chirp and LAUS folders under the temporary root.
            var paths = new DataFileSystemHelper(Path.Combine(_root, "data"));
            _lausPath = paths.GetLausPath();
            _controller.InvokeActionInMainThread += action => action();
            _controller.Initialize(_config);
            // The three paths are passed as one string joined by '#': flatwave, then chirp, then
            // LAUS.
            _controller.SetDataPath(paths.GetFlatwavePath() + "#" + paths.GetChirpPath() + "#" + _lausPath);
            _controller.SetAdornerLayer(_adorner);
        }

        public void Dispose()
        {
            _controller.Dispose();
            Directory.Delete(_root, true);
        }

        private LausViewModel Laus => (LausViewModel)_controller.MainViewModel;

        /// <summary>
        /// Runs the select command of cell pos in row row of the positions grid.
        /// </summary>
        private void Select(int row, int pos) => Laus.PositionsVM.Positions[row].Row[pos].CommandSelect.Execute(null);

        /// <summary>
        /// Polls the probe's received commands every 10 ms under its lock; if the time runs out,
        /// the last assertion fails and shows the list.
        /// </summary>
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
        public void LausMeasurementOfThePairIsSavedForTheSelectedPairWhichIsThenMarkedAndPassed()
        {
            // A higher pool minimum keeps the engine, probes and event handlers from queuing
            // behind each other.
            ThreadPool.SetMinThreads(32, 32);
            using (var pair = new ProbePair(IPAddress.Parse(MasterAddress), "00000021", "02:00:00:00:00:22",
                                            IPAddress.Parse(SlaveAddress), "00000022", "02:00:00:00:00:23"))
            {
                var engine = new MiraNeoCommunicationEngine();
                try
                {
                    pair.Start();
                    new Thread(engine.Start) { IsBackground = true }.Start();
                    // The engine gives each port 1 s to connect; a loaded machine may need another try.
                    bool connected = false;
                    var answered = new AutoResetEvent(false);
                    engine.NetworkConnectedEvent += ok => { connected = ok; answered.Set(); };
                    // Up to three connect attempts, each answered within the timeout; the loop
                    // stops at the first success.
                    for (int attempt = 0; attempt < 3 && !connected; attempt++)
                    {
                        engine.PushMessage(StartPairCommunicationMessage.New16x4(MasterAddress, SlaveAddress));
                        Assert.True(answered.WaitOne(Timeout), "no NetworkConnectedEvent");
                    }
                    Assert.True(connected, "pair not connected");

                    // MainController: LausFunctionChangedEvent sends the measuring state, LAUS data
                    // goes to SetLausData.
                    _controller.LausFunctionChangedEvent += () => engine.PushMessage(new SetMeasuringStateMessage(
                        _config.EnergyBoosting.EBoosting == EnergyBoostingEnum.OFF
                            ? (_controller.IsPlain ? 23 : _controller.IsTFM ? 21 : 0)
                            : (_controller.IsPlain ? 24 : _controller.IsTFM ? 22 : 0)));
                    engine.LausDataReadyEvent += _controller.SetLausData;

                    // The LAUS command selects TFM, after which both probes must receive SET
                    // MEASURING STATE 63.
                    Laus.CommandLaus.Execute(null);
                    Assert.True(_controller.IsTFM);
                    WaitForCommand(pair.Master, "SET MEASURING STATE 63");
                    WaitForCommand(pair.Slave, "SET MEASURING STATE 63");

                    var saved = new ManualResetEventSlim();
                    // A second handler on the same event, added after the controller's own,
                    // signals that data has arrived.
                    engine.LausDataReadyEvent += (a, b, c, d) => saved.Set();
                    var changed = new List<string>();
                    Laus.PositionsVM.Positions[0].Row[1].PropertyChanged += (o, e) => changed.Add(e.PropertyName);
                    // The button press makes the master measure; cell (0, 1) must report a
                    // ColorInside change when it is marked.
                    pair.Master.PressButton();
                    Assert.True(saved.Wait(Timeout), "no LAUS data");
                    Assert.Contains("ColorInside", changed);
                }
                finally
                {
                    engine.Dispose();
                }
            }

            // The TFM block is the third; the pair T=1 R=2 was marked measured, the next is chosen.
            string file = Path.Combine(_lausPath, "laus_1_2_3.bin");
            Assert.True(File.Exists(file));
            Assert.True(new FileInfo(file).Length > 0);
            // The pair after T=1 R=2 becomes the selected one.
            Assert.Equal("T=1 R=3", Laus.LabelSensors);

            // Clearing all deletes every saved LAUS file.
            Laus.CommandClearAll.Execute(null);
            Assert.Empty(Directory.GetFiles(_lausPath));
        }

        [Fact]
        public void NextPositionSkipsTheDiagonalAndWrapsAtTheEndOfTheGrid()
        {
            // Full grid of 8 positions: (1,0) steps over the diagonal (1,1); the last row's
            // diagonal wraps to the start.
            Select(1, 0);
            // Cell (1, 0) is T=2 R=1; the diagonal (1, 1) is skipped, giving T=2 R=3.
            Laus.GoToNextPosition();
            Assert.Equal("T=2 R=3", Laus.LabelSensors);
            Select(7, 6);
            // Cell (7, 6) is T=8 R=7; its next cell is the diagonal, so the step wraps to the
            // first cell off the diagonal, T=1 R=2.
            Laus.GoToNextPosition();
            Assert.Equal("T=1 R=2", Laus.LabelSensors);

            // Triangle: only receivers after the transmitter; the row before last wraps.
            Laus.IsCheckedTriangle = true;
            Select(0, 7);
            // From T=1 R=8 the next row starts at its first receiver after the transmitter, T=2
            // R=3.
            Laus.GoToNextPosition();
            Assert.Equal("T=2 R=3", Laus.LabelSensors);
            Select(6, 7);
            // From T=7 R=8 the last row has no receiver after its transmitter, so the step wraps
            // to T=1 R=2.
            Laus.GoToNextPosition();
            Assert.Equal("T=1 R=2", Laus.LabelSensors);

            // Diagonal cells cannot be selected.
            Select(3, 3);
            Assert.Equal("T=1 R=2", Laus.LabelSensors);
        }

        [Fact]
        public void TransmittersAppliedInTheSensorPopupAreSentAsFlatIndices()
        {
            List<int> transmitters = null, receivers = null;
            // Captures the transmitter and receiver lists that the LAUS command hands out.
            Laus.DoLausMeasurementEvent += (extended, count, tx, rx) => { transmitters = tx; receivers = rx; };

            Laus.CommandTransmiters.Execute(null);
            var selection = Assert.IsType<LausSensorSelectionViewModel>(_adorner.ViewModel.MessagePopupVM);
            // The pop-up starts with all 32 entries selected.
            Assert.Equal(32, selection.GetSelection().Count);
            // The flat index is first × 8 + second, so (2, 3) becomes 19; the text shows each
            // entry one-based with the second number first, so (2, 3) shows as 4.3.
            selection.SetSelection(new List<Tuple<int, int>> { Tuple.Create(0, 0), Tuple.Create(2, 3) });
            selection.CommandApply.Execute(null);
            // Apply closes the pop-up.
            Assert.Null(_adorner.ViewModel.MessagePopupVM);
            Assert.Equal("1.1 4.3 ", Laus.TextTransmitters);
            Assert.Equal("all", Laus.TextReceivers);

            Laus.CommandLaus.Execute(null);
            Assert.Equal(new List<int> { 0, 19 }, transmitters);
            // The receivers were left untouched, so they show as "all" and are sent as all 32.
            Assert.Equal(32, receivers.Count);
        }
    }
}
