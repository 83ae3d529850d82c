using System;
using System.IO;
using System.Net;
using System.Threading;
using CommunicationShared;
using DataManagement;
using DeviceEmulator;
using GuiTranslation.Languages;
using LicensingEngine;
using MiraNeoParameters;
using MiraNeoSectorProcessing;
using MiraNeoShotMode;
using Xunit;

namespace MiraNeo.Tests
{
    /// <summary>
    /// The B-scan shot and the crack analysis through 015's controllers, joined as MainController
    /// joins them (ControllersCreator, SwitchSectorProcessingToController, the engine's data events).
    /// Under Mono the views' view models cannot be built: ShotMainViewController.CreateViewModels
    /// stops at 031's SliderController (a System.Windows.Media.Color field, PresentationCore), so
    /// Initialize throws there and the job runs up to the hand-over of the image to the volume view.
    /// </summary>
    public class ShotModeTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "miraneo-shot-" + Guid.NewGuid().ToString("N"));
        private readonly string _previousDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

        public ShotModeTests()
        {
            Directory.CreateDirectory(_root);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(_root, "appdata"));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _previousDataHome);
            Directory.Delete(_root, true);
        }

        /// <summary>The CPU handlers (the program takes the shader ones), on a smaller image if asked.</summary>
        private class CpuSectorProcessing : SectorProcessing
        {
            public CpuSectorProcessing(ParameterSet config, int width = 928, int height = 416) : base(config)
            {
                bShader = false;
                _saftConfig.m_SaftArea_px_Width = width;
                _saftConfig.m_SaftArea_px_Height = height;
            }
        }

        private class Bscan : BscanController { public ShotDataManager Data => _dataManager; }
        private class Crack : CrackController { public ShotDataManager Data => _dataManager; }

        private ParameterConfig CreateConfig(ConfigurationTypeEnum type)
        {
            var config = new ParameterConfig { FeaturesContainer = new FeaturesContainer(FeatureType.None) };
            config.CreateParameters();
            config.Init();
            config.ConnectionConfiguration.SetNewConfigurationType(type);
            return config;
        }

        /// <summary>
        /// As ControllersCreator.CreateController and SwitchSectorProcessingToController do it; the
        /// busy calls are recorded.
        /// </summary>
        private T CreateController<T>(ParameterConfig config, SectorProcessing processing, System.Collections.Generic.List<string> busy)
            where T : ShotController, new()
        {
            var controller = new T();
            controller.InvokeActionInMainThread += action => action();
            controller.ActivateBusy = (on, text) => { lock (busy) busy.Add(on + " " + text); };
            Assert.ThrowsAny<TypeLoadException>(() => controller.Initialize(config));
            controller.SetDataPath(Path.Combine(_root, "data"));
            processing.InitializeSaft().Wait();
            controller.SetSectorProcessing(processing);
            return controller;
        }

        [Fact]
        public void BscanShotFromTheProbePairIsReconstructedAndSizesTheShotSlicesAndGates()
        {
            ThreadPool.SetMinThreads(32, 32);
            var config = CreateConfig(ConfigurationTypeEnum.TYPE_16x4);
            var busy = new System.Collections.Generic.List<string>();
            using (var pair = new ProbePair(IPAddress.Parse("127.0.6.12"), "00000001", "02:00:00:00:00:12",
                                            IPAddress.Parse("127.0.6.13"), "00000002", "02:00:00:00:00:13"))
            using (var processing = new CpuSectorProcessing(config, 232, 104))
            using (var finished = new ManualResetEventSlim())
            {
                var engine = new MiraNeoCommunicationEngine();
                var controller = CreateController<Bscan>(config, processing, busy);
                processing.OnProcessingFinished += finished.Set;
                // MainController.CommunicationEngine_LinearDataReceivedEvent for a 16x4 pair.
                engine.LinearDataReceivedEvent += (speed, raw, size, time) => controller.SetData(speed, raw);

                pair.Start();
                new Thread(engine.Start) { IsBackground = true }.Start();
                // The engine gives each port 1 s to connect; a loaded machine may need another try.
                bool connected = false;
                var reported = new AutoResetEvent(false);
                engine.NetworkConnectedEvent += ok => { connected = ok; reported.Set(); };
                for (int attempt = 0; attempt < 3 && !connected; attempt++)
                {
                    engine.PushMessage(StartPairCommunicationMessage.New16x4("127.0.6.12", "127.0.6.13"));
                    reported.WaitOne(TimeSpan.FromSeconds(10));
                }
                Assert.True(connected, "pair not connected");
                engine.PushMessage(new SetMeasuringStateMessage(5));   // linear B-scan
                engine.PushMessage(new SetButtonMessage(true, true));

                bool done = finished.Wait(TimeSpan.FromSeconds(30));
                engine.Dispose();
                Assert.True(done, "no reconstruction");
                Assert.True(controller.Data.HasSaftData);
                Assert.Equal(new[] { "True " + GuiResource.InfoProcessing, "False " }, busy);
                Assert.Equal(processing.Velocity, config.ProcessingVelocity.Velocity);
                // The linear shot is one slice deep: slices in the middle, gates over the whole image.
                Assert.Equal((463, 0, 207), (config.BscanSliceX.Index, config.BscanSliceY.Index, config.BscanSliceZ.Index));
                Assert.Equal((0, 927), (config.BscanGateXBegin.Index, config.BscanGateXEnd.Index));
                Assert.Equal((0, 415), (config.BscanGateZBegin.Index, config.BscanGateZEnd.Index));
            }
        }
    }
}
