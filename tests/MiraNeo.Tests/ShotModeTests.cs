using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using DataManagement;
using GuiTranslation.Languages;
using LicensingEngine;
using MiraNeoParameters;
using MiraNeoSectorProcessing;
using MiraNeoShotMode;
using Xunit;

namespace MiraNeo.Tests
{
    /// <summary>
    /// The B-scan shot and the crack analysis through MiraNeoShotMode's controllers, joined as MainController
    /// joins them (ControllersCreator, SwitchSectorProcessingToController, the engine's data events).
    /// Under Mono the views' view models cannot be built: ShotMainViewController.CreateViewModels
    /// stops at MiraNeoGuiBasic's SliderController (a System.Windows.Media.Color field, PresentationCore), so
    /// Initialize throws there and the job runs up to the hand-over of the image to the volume view.
    /// </summary>
    public class ShotModeTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "miraneo-shot-" + Guid.NewGuid().ToString("N"));

        public ShotModeTests()
        {
            Directory.CreateDirectory(_root);
        }

        public void Dispose()
        {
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
        private T CreateController<T>(ParameterConfig config, SectorProcessing processing, List<string> busy)
            where T : ShotController, new()
        {
            var controller = new T();
            controller.InvokeActionInMainThread += action => action();
            controller.ActivateBusy = (on, text) => { lock (busy) busy.Add(on + " " + text); };
            try { controller.Initialize(config); }
            catch (TypeLoadException) { }   // the views' view models: PresentationCore, which Mono lacks
            controller.SetDataPath(Path.Combine(_root, "data"));
            processing.InitializeSaft().Wait();
            controller.SetSectorProcessing(processing);
            return controller;
        }

        /// <summary>
        /// A 16x4 linear shot as the engine's LinearDataReceivedEvent hands it on (the engine's own
        /// sorting is CommunicationTests'), given to the controller as
        /// MainController.CommunicationEngine_LinearDataReceivedEvent does.
        /// </summary>
        [Fact]
        public void BscanShotIsReconstructedWithItsMeasuredVelocityAndSizesTheShotSlicesAndGates()
        {
            var config = CreateConfig(ConfigurationTypeEnum.TYPE_16x4);
            config.ArrayMode.SetNewValue(ArrayModeEnum.LINEAR);
            config.UseComputedVelocity.SetNewValue(true);
            var busy = new List<string>();
            using (var processing = new CpuSectorProcessing(config, 232, 104))
            using (var finished = new ManualResetEventSlim())
            {
                var controller = CreateController<Bscan>(config, processing, busy);
                processing.OnProcessingFinished += finished.Set;

                controller.SetData(SurfaceWave(16, 2500, 20), new short[4096 * 120]);

                Assert.True(finished.Wait(TimeSpan.FromSeconds(30)), "no reconstruction");
                Assert.True(controller.Data.HasSaftData);
                Assert.Equal(new[] { "True " + GuiResource.InfoProcessing, "False " }, busy);
                Assert.Equal(2500, config.ProcessingVelocity.Velocity);
                // The linear shot is one slice deep: slices in the middle, gates over the whole image.
                Assert.Equal((463, 0, 207), (config.BscanSliceX.Index, config.BscanSliceY.Index, config.BscanSliceZ.Index));
                Assert.Equal((0, 927), (config.BscanGateXBegin.Index, config.BscanGateXEnd.Index));
                Assert.Equal((0, 415), (config.BscanGateZBegin.Index, config.BscanGateZEnd.Index));
            }
        }

        // Surface wave along a sensor row: the pair k < l hears it after (l - k) steps of 25 mm.
        private static short[] SurfaceWave(int sensors, double speed_m_s, double delay_us)
        {
            const int length = 4096;
            var data = new short[length * sensors * (sensors - 1) / 2];
            int v = 0;
            for (int k = 0; k < sensors - 1; k++)
                for (int l = k + 1; l < sensors; l++, v++)
                {
                    double t0 = 25.0 * (l - k) / (speed_m_s / 1000.0) + delay_us;
                    for (int j = Math.Max(0, (int)t0 - 80); j < (int)t0 + 80; j++)
                    {
                        double t = j - t0;
                        data[v * length + j] = (short)(800 * Math.Exp(-t * t / 288) * Math.Cos(2 * Math.PI * 0.05 * t));
                    }
                }
            return data;
        }

        [Fact]
        public void CrackAnalysisTakesTheMatrixWithoutSpeedPassWhateverTheArrayModeAndSizesTheCrackSlices()
        {
            var config = CreateConfig(ConfigurationTypeEnum.TYPE_8x4);
            config.ArrayMode.SetNewValue(ArrayModeEnum.LINEAR);
            config.MatrixStep.SetNewValue(MatrixSliceStepEnum.ZERO);      // one slice keeps the CPU run short
            config.UseComputedVelocity.SetNewValue(true);
            var busy = new List<string>();
            using (var processing = new CpuSectorProcessing(config, 58, 26))
            using (var finished = new ManualResetEventSlim())
            {
                var controller = CreateController<Crack>(config, processing, busy);
                processing.OnProcessingFinished += finished.Set;
                int kept = processing.Velocity;

                // A surface wave at 2500 m/s that the linear B-scan would measure: the crack takes the
                // matrix without the speed pass and keeps the velocity it had.
                controller.SetData(SurfaceWave(8, 2500, 20), new short[4096 * 32 * 32]);

                Assert.True(finished.Wait(TimeSpan.FromSeconds(30)), "no reconstruction");
                Assert.True(controller.Data.HasSaftData);
                Assert.NotEqual(2500, kept);
                Assert.Equal(kept, config.ProcessingVelocity.Velocity);
                Assert.Equal((463, 0, 207), (config.CrackSliceX.Index, config.CrackSliceY.Index, config.CrackSliceZ.Index));
                Assert.Equal((0, 415), (config.CrackGateZBegin.Index, config.CrackGateZEnd.Index));
                Assert.NotEqual(463, config.BscanSliceX.Index);
            }
        }

        private class Panel : BscanPanelViewController
        {
            public Panel(ParameterSet config) : base(config) { }
            public bool Visible(string item)
            {
                var field = typeof(ShotPanelViewController).GetField(item, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                            ?? typeof(BscanPanelViewController).GetField(item, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                return ((MiraNeoGuiBasic.ParameterItemViewModel)field.GetValue(this)).ValueHeight > 0;
            }
        }

        [Fact]
        public void MenuSwitchesTheShotPanelAndUncheckingClosesIt()
        {
            var panel = new Panel(CreateConfig(ConfigurationTypeEnum.TYPE_8x4));
            panel.CreateViewModel();
            var container = (MiraNeoGuiBasic.ContainerViewModel)panel.ViewModel;
            var menu = new ShotMenuViewModel(ShotPanelEnum.OFF);
            menu.ShotPanelChangedEvent += panel.ChangePanelState;   // ShotController.MenuViewModel_ShotPanelChangedEvent

            menu.IsCheckedData = true;
            Assert.IsType<MiraNeoGuiBasic.PanelDataViewModel>(container.ContentVM);
            var data = container.ContentVM;
            menu.IsCheckedSettings = true;
            Assert.False(menu.IsCheckedData);
            Assert.NotNull(container.ContentVM);
            Assert.NotSame(data, container.ContentVM);
            menu.IsCheckedSettings = false;
            Assert.Null(container.ContentVM);
        }

        [Fact]
        public void PanelShowsTheSettingsThatTheArrayModeViewAndRenderingTypeUse()
        {
            var config = CreateConfig(ConfigurationTypeEnum.TYPE_8x4);
            config.ArrayMode.SetNewValue(ArrayModeEnum.LINEAR);
            config.BscanVolumeView.SetNewValue(VolumeViewEnum.B);
            var panel = new Panel(config);
            panel.CreateViewModel();
            panel.RegisterEvents();

            // Linear: one slice, drawn as planes; smoothing and averaging belong to linear SAFT.
            Assert.Equal(RenderingTypeEnum.SLICE, config.BscanRenderingType.Type);
            Assert.True(panel.Visible("_sliceXItemVM") && panel.Visible("_imageSmoothingItemVM"));
            Assert.False(panel.Visible("_gateXBeginItemVM") || panel.Visible("_imageQualityItemVM") || panel.Visible("_thresholdItemVM"));

            // Matrix, the volume drawn as texture: threshold and opacity, gates, the volume's box.
            config.ArrayMode.SetNewValue(ArrayModeEnum.MATRIX);
            config.BscanRenderingType.SetNewValue(RenderingTypeEnum.TEXTURE);
            config.BscanVolumeView.SetNewValue(VolumeViewEnum.V);
            Assert.True(panel.Visible("_imageQualityItemVM") && panel.Visible("_thresholdItemVM") && panel.Visible("_opacityItemVM"));
            Assert.True(panel.Visible("_gateXBeginItemVM") && panel.Visible("_boundingBoxVisibilityItemVM"));
            Assert.False(panel.Visible("_imageSmoothingItemVM") || panel.Visible("_isoLevelItemVM") || panel.Visible("_sliceXItemVM"));
            Assert.False(panel.Visible("_volumeHelpedViewItemVM") || panel.Visible("_projectionScalingItemVM"));

            // A single B view may add the volume beside it; the B, C, D and volume layout scales its projections.
            config.BscanVolumeView.SetNewValue(VolumeViewEnum.B);
            Assert.True(panel.Visible("_volumeHelpedViewItemVM") && !panel.Visible("_boundingBoxVisibilityItemVM"));
            config.BscanVolumeView.SetNewValue(VolumeViewEnum.BCDV);
            Assert.True(panel.Visible("_projectionScalingItemVM") && panel.Visible("_navigatorVisibilityItemVM"));
            Assert.False(panel.Visible("_volumeHelpedViewItemVM"));
        }

        [Fact]
        public void PanSelectionRebuiltOnAChangeLeavesNoOldEntryListening()
        {
            var config = CreateConfig(ConfigurationTypeEnum.TYPE_8x4);
            var pan = new MiraNeoPopupControls.SectorPanSelectionViewModel(config.SectorPan);
            var old = pan.ListValues[0];
            int calls = 0;
            old.PropertyChanged += (sender, e) => calls++;

            // Each selection rebuilds the list; the entry it replaced hears no later change.
            pan.ListValues[4].IsSelected = true;
            int heard = calls;
            pan.ListValues[1].IsSelected = true;
            Assert.Equal(-1, config.SectorPan.PanIndex);
            Assert.Equal(heard, calls);
        }

        private class Main : BscanMainViewController
        {
            public Main(ParameterSetExt config) : base(config) { }
            public int Scale(ushort[] volume) { CalculateVolumeGain(volume); return _dataScalePower; }
        }

        [Fact]
        public void VolumeIsScaledByPowersOfTwoToJustUnder32767()
        {
            var main = new Main(CreateConfig(ConfigurationTypeEnum.TYPE_8x4));
            var weak = new ushort[] { 1000, 3 };
            Assert.Equal(5, main.Scale(weak));
            Assert.Equal(new ushort[] { 32000, 96 }, weak);
            var strong = new ushort[] { 20000 };
            Assert.Equal(1, main.Scale(strong));       // no step back below one doubling
            Assert.Equal(40000, strong[0]);
            Assert.Equal(0, main.Scale(new ushort[] { 0, 0 }));
            Assert.Equal(0, main.Scale(new ushort[] { 40000 }));
        }
    }
}
