/*
 * Runs the A-scan and metrology analysis on hand-made raw data and checks what lands in the
 * configuration's result parameters. Each test builds its own ParameterConfig with CreateConfig
 * and initializes a controller or analysis with it. It then sets the parameters under test, writes
 * echoes with Echo into a flat short array in which vector v holds samples v * Length to v *
 * Length + Length - 1, and runs one step. The Ascan and Metrology subclasses work on the
 * controllers' own fields, and the results are read back from the same config that was passed in,
 * so no state is shared between tests.
 */
using MiraNeoAscanMode;
using DataManagement;
using LicensingEngine;
using MiraNeoParameters;
using Xunit;

namespace MiraNeo.Tests
{
    /// <summary>
    /// The A-scan and metrology jobs below their views: the signal views need PresentationCore,
    /// which Mono lacks, so the controllers are started without a main-thread handler (no views)
    /// and their own selection and analysis steps are run as SetAscanData and SetData run them.
    /// </summary>
    public class AscanTests
    {
        /// <summary>
        /// Samples per vector: sample i of vector v sits at v * Length + i, and a frame of 8 * 4
        /// receivers, 32 vectors, is 32 * Length long.
        /// </summary>
        const int Length = 4096;

        private static ParameterConfig CreateConfig()
        {
            var config = new ParameterConfig { FeaturesContainer = new FeaturesContainer(FeatureType.None) };
            config.CreateParameters();
            config.Init();
            return config;
        }

        class Ascan : AscanController
        {
            // SetAscanData without the views: the receiver's trace in its representation, then
            // DoAnalysis's analysis of it.
            public void Frame(short[] raw)
            {
                ProcessData(raw);
                // Both analysis inputs get the same processed trace, so both gates search the
                // selected receiver's trace.
                _analysis.Data1 = _processedData;
                _analysis.Data2 = _processedData;
                _analysis.DoAnalysis();
            }
        }

        class Metrology : MetrologyController
        {
            // SetData without the views and the protocol panel.
            public (bool, bool) Measure(short[] data, short[] gain)
            {
                _deviceData = data;
                _hwGains = gain;
                _windowResult = _examination.DoFullExamination(_deviceData);
                SelectData();
                _analysis.Data1 = _viz1Data;
                _analysis.Data2 = _viz2Data;
                _analysis.DoAnalysis();
                return (_validity1, _validity2);
            }

            // The panel as CreateViewModel makes it, showing the given content.
            public WPFShared.ViewModelBase Panel(MetrologyPanelEnum state)
            {
                // A new panel controller is made on every call, so each call of Panel or Protocol
                // works on a fresh view model.
                _panelViewController = new MetrologyPanelViewController(_config);
                _panelViewController.CreateViewModel();
                _panelViewController.ChangePanelState(state);
                return ((MiraNeoGuiBasic.ContainerViewModel)_panelViewController.ViewModel).ContentVM;
            }

            // The protocol panel, then SetData's protocol.
            public MetrologyPairItem[] Protocol(short[] data, short[] gain)
            {
                var protocol = (MetrologyProtocolViewModel)Panel(MetrologyPanelEnum.PROTOCOL);
                _deviceData = data;
                _hwGains = gain;
                _windowResult = _examination.DoFullExamination(_deviceData);
                CreateProtocol();
                return protocol.Items;
            }
        }

        static void Echo(short[] data, int vector, int from, int to, short value)
        {
            // Sets samples from through to, both included, of one vector; for vector 3, samples
            // 100 to 103 are indices 12388 to 12391.
            for (int i = from; i <= to; i++) data[vector * Length + i] = value;
        }

        [Fact]
        public void AscanFrameGivesTheGateResultsOfTheSelectedReceiverInItsRepresentation()
        {
            var config = CreateConfig();
            var ascan = new Ascan();
            ascan.Initialize(config);
            config.Single8x4Receiver.SetNewValue(3);
            var frame = new short[8 * 4 * Length];
            Echo(frame, 0, 60, 60, 1800);        // another receiver
            Echo(frame, 3, 100, 103, -1800);     // a negative echo inside gate 1 (30..150 µs, 75 %)
            config.AscanRepresentation.SetNewValue(AscanRepresentationEnum.RF);

            ascan.Frame(frame);
            Assert.Null(config.AscanTimeFirstResult.Time);      // RF: the level looks for positive echoes

            config.AscanRepresentation.SetNewValue(AscanRepresentationEnum.HF);
            ascan.Frame(frame);
            // The negative echo fills samples 100 to 103 and its time is taken at 101, the middle
            // of that plateau by integer halving of 100 + 103, converted through the ADC
            // frequency; the amplitude 20 log10(1801) is the magnitude 1800 plus one.
            Assert.Equal(101 * 1000000 / config.VectorLength.ADCFrequency_Hz, config.AscanTimeFirstResult.Time);
            Assert.Equal(20 * System.Math.Log10(1801), (double)config.AscanAmplitudeFirstResult.Amplitude, 3);
        }

        [Fact]
        public void MetrologyChecksEveryScanInTheWindowAndAnalysesTheSelectedPair()
        {
            var config = CreateConfig();
            var metrology = new Metrology();
            metrology.Initialize(config);
            config.Pair8x4Sensor.SetNewValue(1, 0);   // sensors 2 and 3
            config.MetrologyWindowBegin.SetNewValue(40);   // inside both gates (30..150 µs)
            config.MetrologyWindowLength.SetNewValue(50);
            double perUs = config.VectorLength.ADCFrequency_Hz_Default / 1e6;
            // Window edges in samples: begin and length in microseconds times samples per
            // microsecond at the default ADC frequency; the echoes sit 5 samples past each edge.
            int begin = (int)(config.MetrologyWindowBegin.Time * perUs);
            int end = begin + (int)(config.MetrologyWindowLength.Time * perUs);
            var data = new short[32 * Length];
            var gain = new short[32];
            Echo(data, 2, begin + 5, begin + 5, 1600);              // 78 %: one echo in the window
            Echo(data, 3, begin + 5, begin + 5, 1800);              // 88 %: saturated
            Echo(data, 3, end + 5, end + 5, 1600);

            var (forward, backward) = metrology.Measure(data, gain);

            // Sensor 2 passes with one echo in the window, while sensor 3 fails with a saturated
            // echo and another after the window, yet both amplitudes are still written as 20 log10
            // of the peak plus one.
            Assert.True(forward);
            Assert.False(backward);
            Assert.Equal(20 * System.Math.Log10(1601), (double)config.MetrologyForwardAmplitudeResult.Amplitude, 3);
            Assert.Equal(20 * System.Math.Log10(1801), (double)config.MetrologyBackwardAmplitudeResult.Amplitude, 3);
        }

        [Fact]
        public void ExaminationFailsNoiseOutsideTheWindowAndAScanWithoutEcho()
        {
            var config = CreateConfig();
            var examination = new AscanExamination();
            examination.Initialize(config);
            double perUs = config.VectorLength.ADCFrequency_Hz_Default / 1e6;
            int begin = (int)(config.MetrologyWindowBegin.Time * perUs);
            var data = new short[32 * Length];
            for (int v = 0; v < 3; v++) Echo(data, v, begin + 1, begin + 1, 1600);
            Echo(data, 1, begin - 1, begin - 1, -110);   // 5 % before the window
            Echo(data, 2, Length - 1, Length - 1, 110);  // 5 % at the end of the trace

            var result = examination.DoFullExamination(data);

            // Only vector 0 passes; vector 1 has noise just before the window, vector 2 has noise
            // at the last sample and vector 3 has no echo; a null frame gives a null result.
            Assert.Equal(new[] { true, false, false, false }, new[] { result[0], result[1], result[2], result[3] });
            Assert.Null(examination.DoFullExamination(null));
        }

        [Fact]
        public void ProtocolNamesEachPairAndChecksItsGainsAgainstTheClampedTolerance()
        {
            var config = CreateConfig();
            var metrology = new Metrology();
            metrology.Initialize(config);
            config.MetrologyBaseGain.SetNewValue(30);
            config.MetrologyTolerance.SetNewValue(10);   // 20..36 dB, the top clamped at 36
            var gain = new short[32];
            // Channel 10 at 36 dB sits on the clamped top and passes; channel 11 at 19 dB is one
            // below the bottom of 30 - 10 = 20 and fails.
            gain[10] = 36;
            gain[11] = 19;

            var items = metrology.Protocol(new short[32 * Length], gain);

            // 32 channels give 16 pairs; pair index 5 covers channels 10 and 11, and its window
            // fails because the all-zero frame has no echo.
            Assert.Equal(16, items.Length);
            Assert.Equal("3.2 - 4.2", items[5].PairName);
            Assert.Equal((true, false), (items[5].GainValidity1, items[5].GainValidity2));
            Assert.False(items[5].WindowValidity1);
        }

        [Fact]
        public void MetrologyParametersStayVisibleToAUserWithoutTheDeveloperFeature()
        {
            var metrology = new Metrology();
            metrology.Initialize(CreateConfig());
            var parameters = (MiraNeoGuiBasic.PanelParametersViewModel)metrology.Panel(MetrologyPanelEnum.CONFIG);

            metrology.SetExpert(false);     // MainController.ShowExpertState without FeatureType.Developer

            // The panel was taken before expert mode was switched off, and all seven rows still
            // have the height 50.
            Assert.Equal(7, parameters.ListParameters.Count);
            Assert.All(parameters.ListParameters, item => Assert.Equal(50, item.ValueHeight));
        }

        static AscanAnalysisConfiguration Analysis(ParameterSet config, AscanAlgorithmEnum algorithm)
        {
            config.AscanAlgorithm.SetNewValue(algorithm);
            // An ADC frequency of 1000000 Hz makes one sample one microsecond, so the time results
            // read as sample indices; the gates differ only in the sign of the last argument,
            // which the test pairs with the negative echo.
            return new AscanAnalysisConfiguration
            {
                ADCFrequency_Hz = 1000000,
                Algorithm = config.AscanAlgorithm,
                GateFirst = new GateDescriptionItem(10, 50, 50),
                GateSecond = new GateDescriptionItem(10, 50, -50),
                AmplitudeFirstResult = config.AscanAmplitudeFirstResult,
                TimeFirstResult = config.AscanTimeFirstResult,
                AmplitudeSecondResult = config.AscanAmplitudeSecondResult,
                TimeSecondResult = config.AscanTimeSecondResult,
                AmplitudeDeltaResult = config.AscanAmplitudeDeltaResult,
                TimeDeltaResult = config.AscanTimeDeltaResult,
            };
        }

        [Fact]
        public void PeakTakesTheMiddleOfTheFirstHighestPlateauAndANegativeLevelTheNegativeEcho()
        {
            var config = CreateConfig();
            var trace = new short[200];
            for (int i = 20; i <= 23; i++) trace[i] = 1500;
            trace[24] = 1400;
            trace[25] = 1500;                       // same height after a dip: not the same plateau
            trace[15] = 1100;                       // first over 50 %
            for (int i = 30; i <= 31; i++) trace[i] = -1300;
            var analysis = new AscanAnalysis { Data1 = trace, Data2 = trace };

            analysis.Initialize(Analysis(config, AscanAlgorithmEnum.DISTANCE_PEAK));
            analysis.DoAnalysis();
            // Peak: the plateau 20 to 23 ends at the dip at 24, so its middle is 21, not the 22
            // that 20 to 25 would give; the lower 1100 at 15 is not taken and the pair 30 to 31
            // gives 30, so the delta is 30 - 21 = 9.
            Assert.Equal((21, 30), (config.AscanTimeFirstResult.Time, config.AscanTimeSecondResult.Time));
            Assert.Equal(9, config.AscanTimeDeltaResult.Time);
            Assert.Equal((float)(20 * System.Math.Log10(1501) - 20 * System.Math.Log10(1301)), config.AscanAmplitudeDeltaResult.Amplitude.Value, 3);

            analysis.Initialize(Analysis(config, AscanAlgorithmEnum.FRONT));
            analysis.DoAnalysis();
            // Front: the first sample past the level counts, 15 for the first gate and 30 for the
            // negative one, and no delta is reported.
            Assert.Equal((15, 30), (config.AscanTimeFirstResult.Time, config.AscanTimeSecondResult.Time));
            Assert.Null(config.AscanTimeDeltaResult.Time);
            Assert.Null(config.AscanAmplitudeDeltaResult.Amplitude);
        }
    }
}
