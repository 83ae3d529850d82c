/*
 * Drives an A-scan display mode: it configures an analysis engine from the parameter config and
 * builds a "farm" view of every receiver's trace next to a single-trace A-scan view. Initialize
 * must run first; it creates the view models through InvokeActionInMainThread, and each view
 * controller finishes its own setup and event wiring only when its renderer reports that it has
 * started. SetAsActive and SetAsPassive attach and detach the config parameter handlers, and each
 * handler pushes the changed value into the views or reprocesses the stored frame. Frames enter
 * through SetAscanData, which keeps the raw frame and copies one receiver's 4096-sample trace into
 * a shared buffer. It reshapes that buffer per representation, and DoAnalysis turns the gate
 * results into markers. Zoom, cursor and gate events from each view are forwarded to the other
 * view or written back into the config.
 */
using DataManagement;
using MiraNeoGuiBasic;
using MiraNeoInterfaces;
using MiraNeoParameters;
using MiraNeoProcessing;
using SignalViewControlLibrary;
using System;
using System.Windows.Media;
using VisualisationControlBase;
using WPFShared;

using _AscanVM = MiraNeoAscanMode.AscanViewViewModel;

namespace MiraNeoAscanMode
{
    public class AscanController : IMiraDesktopController
    {
        /// <summary>
        /// Initialize and both renderer-start handlers send work through this event; with no
        /// handler attached, CreateViewModels never runs and every view model and view controller
        /// stays null.
        /// </summary>
        public event Action<Action> InvokeActionInMainThread;

        protected ParameterConfig _config;

        protected FarmViewController _farmViewController;
        protected SignalAnalysisViewController _ascanViewController;

        protected _AscanVM _mainViewModel;
        public AscanMenuViewModel _menuViewModel;
        private AscanPanelViewController _panelViewController;
        protected AscanInfoViewModel _infoViewModel;

        /// <summary>
        /// Built with the controller, configured in Initialize and later given new ADC frequencies;
        /// it also converts sample counts to microseconds and amplitudes to percent for the views.
        /// </summary>
        protected AscanAnalysis _analysis = new AscanAnalysis();

        public Action<bool, string> ActivateBusy { get; set; }
        public IReportingControllerScreenshot ReportingController { get; set; }

        /// <summary>
        /// Mirrors FarmSwitcher.State through UpdateFrameSwitcher; SetAscanData passes frames to
        /// the farm view only while this is true.
        /// </summary>
        private bool _isFarmActive;

        /// <summary>
        /// Each flag is set once, by the matching renderer-start handler.
        /// ConnectionConfiguration_ConfigurationTypeChangedEvent returns early until the farm flag
        /// is set, and the representation handler redraws the empty trace only once the A-scan flag
        /// is set.
        /// </summary>
        protected bool _isFarmViewInitialized = false;
        protected bool _isAscanViewInitialized = false;

        /// <summary>
        /// _rawData holds the last accepted frame or null. _emptyData is an all-zero trace shown
        /// when there is no frame. _processedData is the one-receiver trace that is rewritten in
        /// place and handed both to the A-scan view and to the analysis.
        /// </summary>
        protected short[] _rawData;
        protected short[] _emptyData;
        protected short[] _processedData;


        /// <summary>
        /// Copies the gate and result items from the config into the analysis setup, then asks for
        /// the view models to be built on the main thread, then allocates the two 4096-sample trace
        /// buffers.
        /// </summary>
        public void Initialize(ParameterConfig config)
        {
            _config = config;

            _analysis.Initialize(new AscanAnalysisConfiguration()
            {
                ADCFrequency_Hz = _config.VectorLength.ADCFrequency_Hz,
                Algorithm = _config.AscanAlgorithm,
                GateFirst = _config.AscanGateFirst,
                GateSecond = _config.AscanGateSecond,
                AmplitudeFirstResult = _config.AscanAmplitudeFirstResult,
                TimeFirstResult = _config.AscanTimeFirstResult,
                AmplitudeSecondResult = _config.AscanAmplitudeSecondResult,
                TimeSecondResult = _config.AscanTimeSecondResult,
                AmplitudeDeltaResult = _config.AscanAmplitudeDeltaResult,
                TimeDeltaResult = _config.AscanTimeDeltaResult,
            });

            InvokeActionInMainThread?.Invoke(CreateViewModels);

            // 4096 is the per-receiver trace length used throughout: view signal length, zoom
            // factors, ProcessData offsets and the expected frame sizes.
            _emptyData = new short[4096];
            _processedData = new short[4096];
        }

        /// <summary>
        /// Handlers are attached before the current values are replayed, so the views match
        /// parameters that changed while the mode was passive. The connection replay runs once the
        /// farm view has started, and it also drops the stored frame and zeroes the trace.
        /// </summary>
        public void SetAsActive()
        {
            RegisterEvents();

            _config.SetInternalParameters();

            _panelViewController?.UpdateSensorParametersInList();
            UpdateFrameSwitcher();
            UpdateTGC();
            ConnectionConfiguration_ConfigurationTypeChangedEvent();
            VectorLength_ParameterChangedEvent();
        }

        public void SetAsPassive()
        {
            UnregisterEvents();
        }

        /// <summary>
        /// Detaches config handlers and the view-controller handlers wired in the renderer-start
        /// methods, disposes both views, and raises Disposing last, once the views are released.
        /// </summary>
        public void Dispose()
        {
            UnregisterEvents();

            if (_config?.FarmSwitcher != null)
                _config.FarmSwitcher.ParameterChangedEvent -= UpdateFrameSwitcher;

            if (_farmViewController != null)
            {

                _farmViewController.ResetZoomEvent -= FarmViewController_ResetZoomEvent;
                _farmViewController.ZoomChangedEvent -= FarmViewController_ZoomChangedEvent;
                _farmViewController.ZoomMovedEvent -= FarmViewController_ZoomMovedEvent;
                _farmViewController.NewZoomEvent -= FarmViewController_NewZoomEvent;

                _farmViewController.SelectionChangedEvent -= FarmViewController_SelectionChangedEvent;
                _farmViewController.CursorMovedEvent -= FarmViewController_CursorMovedEvent;

                _farmViewController.Dispose();
            }

            if (_ascanViewController != null)
            {
                _ascanViewController.ResetZoomEvent -= AscanViewController_ResetZoomEvent;
                _ascanViewController.ZoomChangedEvent -= AscanViewController_ZoomChangedEvent;
                _ascanViewController.ZoomMovedEvent -= AscanViewController_ZoomMovedEvent;
                _ascanViewController.NewZoomEvent -= AscanViewController_NewZoomEvent;

                _ascanViewController.SelectedGateChangedEvent -= AscanViewController_SelectedGateChangedEvent;
                _ascanViewController.GateChangedEvent -= AscanViewController_GateChangedEvent;

                _ascanViewController.Dispose();
            }

            Disposing?.Invoke(this);
        }

        public event Action<IMiraDesktopController> Disposing;

        /// <summary>
        /// Only the info view model and the panel hold translated text; the two signal views are
        /// left unchanged.
        /// </summary>
        public void UpdateGuiLanguage()
        {
            _infoViewModel?.RefreshDataBindings();
            _panelViewController?.UpdateGuiLanguage();
        }

        public void SetAdornerLayer(ControlAdornerLayer.AdornerLayerController adorner)
        {
            _panelViewController.SetAdornerLayer(adorner);
        }

        public void SetExpert(bool isExpert)
        {
            _panelViewController.ShowExpert = isExpert;
        }

        #region ViewModels

        /// <summary>
        /// This and the other view-model properties return null until CreateViewModels has run on
        /// the main thread.
        /// </summary>
        public ViewModelBase MainViewModel
        {
            get
            {
                return _mainViewModel;
            }
        }

        public ViewModelBase SubMenuViewModel
        {
            get
            {
                return _menuViewModel;
            }
        }

        public ViewModelBase PanelViewModel
        {
            get
            {
                return _panelViewController?.ViewModel;
            }
        }

        public ViewModelBase InfoViewModel
        {
            get
            {
                return _infoViewModel;
            }
        }

        /// <summary>
        /// The view controllers are created before the main view model because it takes both of
        /// their ViewModels. Each renderer-start handler is attached before Initialize, so a start
        /// raised during Initialize is still caught.
        /// </summary>
        protected void CreateViewModels()
        {

            _panelViewController = new AscanPanelViewController(_config) { ReportingController = this.ReportingController };
            _panelViewController.CreateViewModel();

            _farmViewController = new FarmViewController() { ControllerName = "Farm" };
            _farmViewController.OnRendererStarted += FarmViewController_OnRendererStarted;
            _farmViewController.Initialize();

            _ascanViewController = new SignalAnalysisViewController() { ControllerName = "Ascan" };
            _ascanViewController.OnRendererStarted += AscanViewController_OnRendererStarted;
            _ascanViewController.Initialize();

            _mainViewModel = new _AscanVM(_config.FarmSwitcher)
            {
                FarmImageVM = _farmViewController.ViewModel,
                AscanImageVM = _ascanViewController.ViewModel,
            };

            _infoViewModel = new AscanInfoViewModel(_config);


            // The menu opens with the panel OFF, and every later panel choice is forwarded to the
            // panel controller.
            _menuViewModel = new AscanMenuViewModel(AscanPanelEnum.OFF);
            _menuViewModel.AscanPanelChangedEvent += MenuViewModel_AscanPanelChangedEvent;
            _menuViewModel.CommandAddToReport = new RelayCommand(AddCurrentViewToScreenshot);
        }

        private void AddCurrentViewToScreenshot()
        {
            ReportingController?.AddCurrentViewToReport();
        }

        private void MenuViewModel_AscanPanelChangedEvent(AscanPanelEnum obj)
        {
            _panelViewController.ChangePanelState(obj);
        }

        private void UpdateFrameSwitcher()
        {
            if (_config?.FarmSwitcher != null)
            {
                _isFarmActive = _config.FarmSwitcher.State;
            }
        }

        /// <summary>
        /// Pushes all four TGC-related values into the A-scan view in one go; it runs on activation
        /// and once the A-scan renderer has started.
        /// </summary>
        private void UpdateTGC()
        {
            AscanTGCVisibility_ParameterChangedEvent();
            HardwareTGCDelay_ParameterChangedEvent();
            AnalogGain_ParameterChangedEvent();
            HardwareTGC_ParameterChangedEvent();
        }
        #endregion

        #region ViewControllers

        /// <summary>
        /// One-shot handler: it detaches itself, sets colours on the main thread and sets the
        /// remaining properties directly. The zoom, selection and cursor handlers are attached
        /// last, so nothing is forwarded to the A-scan view or the config while this view is still
        /// being set up.
        /// </summary>
        private void FarmViewController_OnRendererStarted()
        {
            _farmViewController.OnRendererStarted -= FarmViewController_OnRendererStarted;

            InvokeActionInMainThread?.Invoke(() =>
            {
                _farmViewController.CursorColor = Colors.Red;
            });

            _farmViewController.MaxZoomFactor = 16f;
            // The initial zoom shows Range samples of the 4096; for example, a range of 1024 gives
            // a factor of 4.
            _farmViewController.InitZoomFactor = 4096f / _config.AscanInitRange.Range;
            // One row per receiver: 32 for the 8x4 connection type and 64 otherwise, matching the
            // frame sizes checked in SetAscanData.
            _farmViewController.SignalCount = 32 * (_config.ConnectionConfiguration.IsType8x4 ? 1 : 2);
            _farmViewController.MaxAmplitude = 0x800;
            _farmViewController.SignalLength_smp = 4096;
            SetAscanRangeOnFarm();
            _farmViewController.SignalData = null;
            _farmViewController.CursorPositionX = 0;

            _isFarmViewInitialized = true;

            // Runs after the flag is set, so the farm's Y cursor lands on the current receiver and
            // any stored frame is reprocessed for it.
            SingleReceiver_ParameterChangedEvent();

            _farmViewController.ResetZoomEvent += FarmViewController_ResetZoomEvent;
            _farmViewController.ZoomChangedEvent += FarmViewController_ZoomChangedEvent;
            _farmViewController.ZoomMovedEvent += FarmViewController_ZoomMovedEvent;
            _farmViewController.NewZoomEvent += FarmViewController_NewZoomEvent;

            _farmViewController.SelectionChangedEvent += FarmViewController_SelectionChangedEvent;
            _farmViewController.CursorMovedEvent += FarmViewController_CursorMovedEvent;
        }

        /// <summary>
        /// One-shot setup of the A-scan view, mirroring the farm handler. The gate list and the TGC
        /// values are applied here, and its zoom and gate handlers are attached only after that.
        /// </summary>
        private void AscanViewController_OnRendererStarted()
        {
            _ascanViewController.OnRendererStarted -= AscanViewController_OnRendererStarted;

            _ascanViewController.MaxZoomFactor = 16f;
            _ascanViewController.InitZoomFactor = 4096f / _config.AscanInitRange.Range;

            InvokeActionInMainThread?.Invoke(() =>
            {
                _ascanViewController.BackgroundColor = Colors.Black;
                _ascanViewController.SignalColor = Colors.Lime;
                _ascanViewController.RuleColor = Colors.White;

                _ascanViewController.TgcRuleColor = Colors.Yellow;
                _ascanViewController.TgcSlopeColor = Colors.Yellow;

                _ascanViewController.CursorColor = Colors.Red;
            });

            _ascanViewController.RightRuleVisible = false;
            _ascanViewController.TopRuleVisible = false;
            // Only the RF representation keeps signed samples. HF takes absolute values and the
            // envelope is treated as non-negative, so those two use the positive-only axis.
            _ascanViewController.IsPositive = _config.AscanRepresentation.Representation != AscanRepresentationEnum.RF;
            _ascanViewController.TgcRuleMinValue = 0;
            _ascanViewController.TgcRuleMaxValue = 36;
            _ascanViewController.MaxAmplitude = 0x800;
            _ascanViewController.SignalLength_smp = 4096;
            SetAscanRangeOnAscan();
            _ascanViewController.Update();
            _ascanViewController.SignalData = _emptyData;

            _ascanViewController.Gates = CreateGates();

            _ascanViewController.CursorPosition = 0;

            _isAscanViewInitialized = true;

            UpdateTGC();

            _ascanViewController.ResetZoomEvent += AscanViewController_ResetZoomEvent;
            _ascanViewController.ZoomChangedEvent += AscanViewController_ZoomChangedEvent;
            _ascanViewController.ZoomMovedEvent += AscanViewController_ZoomMovedEvent;
            _ascanViewController.NewZoomEvent += AscanViewController_NewZoomEvent;

            _ascanViewController.SelectedGateChangedEvent += AscanViewController_SelectedGateChangedEvent;
            _ascanViewController.GateChangedEvent += AscanViewController_GateChangedEvent;
        }

        /// <summary>
        /// The time span is recomputed from 4096 samples at the analysis's current ADC frequency.
        /// The null check matters because the vector-length replay in SetAsActive can run before
        /// the views exist.
        /// </summary>
        protected void SetAscanRangeOnFarm()
        {
            if (_farmViewController != null)
            {
                _farmViewController.SignalLength_unit = _analysis.ConvertSampleToTimeMcs(4096);
                _farmViewController.Update();
            }
        }

        protected void SetAscanRangeOnAscan()
        {
            if (_ascanViewController != null)
            {
                _ascanViewController.SignalLength_unit = _analysis.ConvertSampleToTimeMcs(4096);
                _ascanViewController.Update();
            }
        }


        /// <summary>
        /// Index 0 is the first gate, drawn one-sided, and index 1 is the second gate, drawn
        /// double-sided. These indexes match SelectedGate, GateChangedEvent and UpdateGateMarker.
        /// </summary>
        protected System.Collections.Generic.List<LevelGateExt> CreateGates()
        {
            return new System.Collections.Generic.List<LevelGateExt>
            {
                CreateGate(Colors.Red, _config.AscanGateInteraction.IsGate1, false, _config.AscanGateFirst),
                CreateGate(Colors.Red, _config.AscanGateInteraction.IsGate2, true, _config.AscanGateSecond),
            };
        }

        /// <summary>
        /// The gate's range and level are copied from the config item, and Marker stays null until
        /// DoAnalysis sets it through UpdateGateMarker.
        /// </summary>
        private LevelGateExt CreateGate(Color color, bool isActive, bool doublleSide, GateDescriptionItem gate)
        {
            LevelGateExt ret = new LevelGateExt() { Color = color, IsActive = isActive,
                From = gate.From_mcs, To = gate.To_mcs, Level = gate.Level_pc, DoubleSide = doublleSide, Marker = null };
            return ret;
        }

        #endregion

        /// <summary>
        /// The same receiver handler is attached to both the 8x4 and the 16x4 receiver parameters,
        /// so a receiver change reprocesses the trace whichever connection type is in use.
        /// </summary>
        public void RegisterEvents()
        {
            if (_config != null)
            {
                _config.AscanGateInteraction.ParameterChangedEvent += AscanGateInteraction_ParameterChangedEvent;
                _config.AscanAlgorithm.ParameterChangedEvent += AscanAlgorithm_ParameterChangedEvent;
                _config.AscanRepresentation.ParameterChangedEvent += AscanRepresentation_ParameterChangedEvent;
                _config.AscanTGCVisibility.ParameterChangedEvent += AscanTGCVisibility_ParameterChangedEvent;
                _config.AnalogGain.ParameterChangedEvent += AnalogGain_ParameterChangedEvent;
                _config.HardwareTGC.ParameterChangedEvent += HardwareTGC_ParameterChangedEvent;
                _config.HardwareTGCDelay.ParameterChangedEvent += HardwareTGCDelay_ParameterChangedEvent;
                _config.VectorLength.ParameterChangedEvent += VectorLength_ParameterChangedEvent;
                _config.ConnectionConfiguration.ConfigurationTypeChangedEvent += ConnectionConfiguration_ConfigurationTypeChangedEvent;
                _config.Single8x4Receiver.ParameterChangedEvent += SingleReceiver_ParameterChangedEvent;
                _config.Single16x4Receiver.ParameterChangedEvent += SingleReceiver_ParameterChangedEvent;
                _config.AscanInitRange.ParameterChangedEvent += AscanInitRange_ParameterChangedEvent;
                _config.FarmSwitcher.ParameterChangedEvent += UpdateFrameSwitcher;
            }

            _infoViewModel?.RegisterEvents();
            _panelViewController?.RegisterEvents();
        }

        public void UnregisterEvents()
        {
            if (_config != null)
            {
                _config.AscanGateInteraction.ParameterChangedEvent -= AscanGateInteraction_ParameterChangedEvent;
                _config.AscanAlgorithm.ParameterChangedEvent -= AscanAlgorithm_ParameterChangedEvent;
                _config.AscanRepresentation.ParameterChangedEvent -= AscanRepresentation_ParameterChangedEvent;
                _config.AscanTGCVisibility.ParameterChangedEvent -= AscanTGCVisibility_ParameterChangedEvent;
                _config.AnalogGain.ParameterChangedEvent -= AnalogGain_ParameterChangedEvent;
                _config.HardwareTGC.ParameterChangedEvent -= HardwareTGC_ParameterChangedEvent;
                _config.HardwareTGCDelay.ParameterChangedEvent -= HardwareTGCDelay_ParameterChangedEvent;
                _config.VectorLength.ParameterChangedEvent -= VectorLength_ParameterChangedEvent;
                _config.ConnectionConfiguration.ConfigurationTypeChangedEvent -= ConnectionConfiguration_ConfigurationTypeChangedEvent;
                _config.Single8x4Receiver.ParameterChangedEvent -= SingleReceiver_ParameterChangedEvent;
                _config.Single16x4Receiver.ParameterChangedEvent -= SingleReceiver_ParameterChangedEvent;
                _config.AscanInitRange.ParameterChangedEvent -= AscanInitRange_ParameterChangedEvent;
                _config.FarmSwitcher.ParameterChangedEvent -= UpdateFrameSwitcher;
            }

            _infoViewModel?.UnregisterEvents();
            _panelViewController?.UnregisterEvents();
        }

        /// <summary>
        /// Gate 1 takes precedence if both flags are set. With no gate selected, the farm cursor
        /// cannot be dragged and the A-scan view gets -1 as "no gate".
        /// </summary>
        private void AscanGateInteraction_ParameterChangedEvent()
        {
            if (_config.AscanGateInteraction.IsGate1)
            {
                _farmViewController.CursorInteractable = true;
                _ascanViewController.SelectedGate = 0;
            }
            else if (_config.AscanGateInteraction.IsGate2)
            {
                _farmViewController.CursorInteractable = true;
                _ascanViewController.SelectedGate = 1;
            }
            else
            {
                _farmViewController.CursorInteractable = false;
                _ascanViewController.SelectedGate = -1;
            }
        }

        /// <summary>
        /// Only the analysis is rerun, on the current _processedData; the trace itself is not
        /// rebuilt.
        /// </summary>
        private void AscanAlgorithm_ParameterChangedEvent()
        {
            DoAnalysis();
        }

        private void AscanRepresentation_ParameterChangedEvent()
        {
            // The axis polarity follows the representation at once, with or without a stored
            // frame, so frames that arrive later are drawn on the matching axis.
            _ascanViewController.IsPositive = _config.AscanRepresentation.Representation != AscanRepresentationEnum.RF;

            // ProcessData recopies the receiver trace from the raw frame first, so switching back
            // to RF restores the signed samples instead of working on the already rectified
            // buffer.
            if (_rawData != null)
            {
                ProcessData(_rawData);

                _ascanViewController.Update();
                _ascanViewController.SignalData = _processedData;

                DoAnalysis();
            }
            else if (_isAscanViewInitialized)
            {
                // Without a frame there is nothing to reprocess; the empty trace is redrawn on the
                // new axis. Before the view has started, its start applies the polarity itself.
                _ascanViewController.Update();
                _ascanViewController.SignalData = _emptyData;
            }
        }

        private void AscanTGCVisibility_ParameterChangedEvent()
        {
            _ascanViewController.IsTgcSlopeVisible = _config.AscanTGCVisibility.State;
        }

        protected void AnalogGain_ParameterChangedEvent()
        {
            // The gain is shown as a percentage of 36; for example, a gain of 18 gives 50.
            _ascanViewController.TgcStartValue = (100 * _config.AnalogGain.Gain) / 36; // MAX_GAIN
        }

        protected void HardwareTGC_ParameterChangedEvent()
        {
            // The TGC value is scaled the same way against 36; for example, 9 gives 25.
            _ascanViewController.TgcSpeed = 100.0f * _config.HardwareTGC.TGC / 36.0f; // TGC_TIME_MCS
        }

        protected void HardwareTGCDelay_ParameterChangedEvent()
        {
            _ascanViewController.TgcStartDelay = _config.HardwareTGCDelay.Delay;
        }

        /// <summary>
        /// A new ADC frequency changes the time per sample, so both views recompute the microsecond
        /// span of their 4096 samples.
        /// </summary>
        private void VectorLength_ParameterChangedEvent()
        {
            _analysis.SetADCFrequency(_config.VectorLength.ADCFrequency_Hz);

            SetAscanRangeOnAscan();
            SetAscanRangeOnFarm();
        }

        /// <summary>
        /// A new connection type changes the trace count and the frame layout, so the stored frame
        /// is dropped, both traces are cleared, and the analysis is rerun on zeros so the gate
        /// markers follow. Before the farm renderer starts, this returns at once and the start
        /// handler sets the count itself.
        /// </summary>
        private void ConnectionConfiguration_ConfigurationTypeChangedEvent()
        {
            if (!_isFarmViewInitialized)
                return;

            if (_farmViewController != null)
            {
                _farmViewController.SignalCount = 32 * (_config.ConnectionConfiguration.IsType8x4 ? 1 : 2);
                _farmViewController.Update();

                _rawData = null;
                _farmViewController.SignalData = null;
                Array.Clear(_processedData, 0, _processedData.Length);
                _ascanViewController.SignalData = _emptyData;

                DoAnalysis();
            }
        }

        /// <summary>
        /// Moves the farm's horizontal cursor to the selected receiver and, when a frame is stored,
        /// rebuilds the A-scan trace from that receiver's slice of it.
        /// </summary>
        private void SingleReceiver_ParameterChangedEvent()
        {
            _farmViewController.CursorPositionY = GetCurrentReceiver();

            if (_rawData != null)
            {
                ProcessData(_rawData);

                _ascanViewController.SignalData = _processedData;

                DoAnalysis();
            }
        }

        private void AscanInitRange_ParameterChangedEvent()
        {
            // The same factor is given to both views; for example, a range of 512 gives 8.
            float val = 4096f / _config.AscanInitRange.Range;
            _farmViewController.InitZoomFactor = val;
            _ascanViewController.InitZoomFactor = val;
        }

        /// <summary>
        /// The zoom handlers come in pairs, and each replays a reset, change, scroll or new
        /// viewport from one view on the other, so both show the same time window.
        /// </summary>
        private void FarmViewController_ResetZoomEvent()
        {
            _ascanViewController.SetInitZoom();
        }

        private void AscanViewController_ResetZoomEvent()
        {
            _farmViewController.SetInitZoom();
        }

        private void FarmViewController_ZoomChangedEvent(float zoomFactor, float scroll)
        {
            _ascanViewController.SetZoom(zoomFactor, scroll);
        }

        private void AscanViewController_ZoomChangedEvent(float zoomFactor, float scroll)
        {
            _farmViewController.SetZoom(zoomFactor, scroll);
        }

        private void FarmViewController_ZoomMovedEvent(float scroll)
        {
            _ascanViewController.SetZoom(scroll);
        }

        private void AscanViewController_ZoomMovedEvent(float scroll)
        {
            _farmViewController.SetZoom(scroll);
        }

        private void FarmViewController_NewZoomEvent(DataViewControlLayering.Viewport vp)
        {
            _ascanViewController.SetZoom(vp);
        }

        private void AscanViewController_NewZoomEvent(DataViewControlLayering.Viewport vp)
        {
            _farmViewController.SetZoom(vp);
        }

        /// <summary>
        /// X is a time position shown on the A-scan cursor. Y is truncated to a receiver index and
        /// written to the receiver parameter of the current connection type; while the mode is
        /// active, that parameter's change event reprocesses the trace.
        /// </summary>
        private void FarmViewController_CursorMovedEvent(System.Windows.Point obj)
        {
            _ascanViewController.CursorPosition = obj.X;

            int sensor = (int)obj.Y;
            if (_config.ConnectionConfiguration.IsType8x4)
                _config.Single8x4Receiver.SetNewValue(sensor);
            else
                _config.Single16x4Receiver.SetNewValue(sensor);
        }

        /// <summary>
        /// Selecting on the farm view picks the first gate and deselecting clears the choice; the
        /// resulting AscanGateInteraction change then updates both views through its handler.
        /// </summary>
        private void FarmViewController_SelectionChangedEvent(bool obj)
        {
            if (obj)
                _config.AscanGateInteraction.SetGate(0);
            else
                _config.AscanGateInteraction.SetGate(-1);
        }

        private void AscanViewController_SelectedGateChangedEvent(int ind)
        {
            _config.AscanGateInteraction.SetGate(ind);
        }

        /// <summary>
        /// An edited gate is written back to its config item, and indexes other than 0 and 1 change
        /// nothing. The analysis is then rerun so the markers follow the gate.
        /// </summary>
        private void AscanViewController_GateChangedEvent(int ind, DataViewControlsDrawingLayers.LevelGate gate)
        {
            if (ind == 0)
                _config.AscanGateFirst.SetNewValue((float)gate.From, (float)gate.To, (float)gate.Level);

            if (ind == 1)
                _config.AscanGateSecond.SetNewValue((float)gate.From, (float)gate.To, (float)gate.Level);

            DoAnalysis();
        }


        /// <summary>
        /// A frame must hold receivers × 4 × 4096 samples: 131072 for 8x4 and 262144 otherwise. Any
        /// other length is treated as no frame.
        /// </summary>
        public void SetAscanData(short[] data)
        {
            if (_config.ConnectionConfiguration.IsType8x4)
            {
                if (data.Length != 8 * 4 * 4096)
                    data = null;
            }
            else
            {
                if (data.Length != 16 * 4 * 4096)
                    data = null;
            }

            _rawData = data;

            if (_isFarmActive)
            {
                // While the farm is switched off, its view is not given the frame and keeps
                // whatever it showed before.
                _farmViewController.SignalData = _rawData;
            }

            if (_rawData == null)
            {
                _config.AnalysisOverflowResult.SetNewValue(null);

                // The trace is cleared, so the analysis below finds no echo of the last frame.
                Array.Clear(_processedData, 0, _processedData.Length);
                _ascanViewController.SignalData = _emptyData;
            }
            else
            {
                // Overflow is checked on the whole raw frame for the transmitters of the current
                // array mode.
                _config.AnalysisOverflowResult.SetNewValue(AscanOverflow.Do(_rawData, GetCurrentTransmitters()));

                ProcessData(_rawData);

                _ascanViewController.SignalData = _processedData;
            }

            // Analysis runs even without data, so the gate results are refreshed against
            // _processedData: the new trace, or zeros.
            DoAnalysis();
        }

        /// <summary>
        /// In LINEAR mode the four transmitters are the chosen sensor in each group of 8 or 16. For
        /// example, sensor 3 on 8x4 gives 3, 11, 19, 27, and on 16x4 gives 3, 19, 35, 51. MATRIX
        /// mode uses one transmitter, and any other mode throws.
        /// </summary>
        protected System.Collections.Generic.List<int> GetCurrentTransmitters()
        {
            switch (_config.ArrayMode.Mode)
            {
                case ArrayModeEnum.LINEAR:
                    {
                        int sensor = _config.ConnectionConfiguration.IsType8x4 ? _config.Quadro8x4Transmitter.Sensor : _config.Quadro16x4Transmitter.Sensor;
                        int step = _config.ConnectionConfiguration.IsType8x4 ? 8 : 16;
                        System.Collections.Generic.List<int> ret = new System.Collections.Generic.List<int>();
                        for (int ii = 0; ii < 4; ii++)
                            ret.Add(ii * step + sensor);
                        return ret;
                    }
                case ArrayModeEnum.MATRIX:
                    {
                        return new System.Collections.Generic.List<int> { _config.ConnectionConfiguration.IsType8x4 ? _config.Single8x4Transmitter.Sensor : _config.Single16x4Transmitter.Sensor };
                    }
                default:
                    throw new Exception();
            }
        }

        protected int GetCurrentReceiver()
        {
            return _config.ConnectionConfiguration.IsType8x4 ? _config.Single8x4Receiver.Sensor : _config.Single16x4Receiver.Sensor;
        }

        /// <summary>
        /// BlockCopy counts bytes, so offsets and length are doubled for 2-byte shorts. For
        /// example, receiver 5 starts at byte 40960, which is sample 20480. A receiver whose trace
        /// would run past the frame makes BlockCopy throw.
        /// </summary>
        protected void ProcessData(short[] rawData)
        {
            int sensor = GetCurrentReceiver();

            Buffer.BlockCopy(rawData, sensor * 4096 * 2, _processedData, 0, 4096 * 2);
            switch (_config.AscanRepresentation.Representation)
            {
                case AscanRepresentationEnum.RF:
                    {

                    }
                    break;

                case AscanRepresentationEnum.HF:
                    {
                        for (int ii = 0; ii < 4096; ii++)
                        {
                            _processedData[ii] = Math.Abs(_processedData[ii]);
                        }
                    }
                    break;

                case AscanRepresentationEnum.ENVELOPE:
                    {
                        // The envelope is computed in place on the copied trace.
                        AscanEnvelope.Do(_processedData);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The one trace is given as both analysis inputs. The time and amplitude results are then
        /// read back from the config items the analysis was set up with, and turned into markers
        /// for gates 0 and 1.
        /// </summary>
        protected void DoAnalysis()
        {
            _analysis.Data1 = _processedData;
            _analysis.Data2 = _processedData;
            _analysis.DoAnalysis();

            _ascanViewController.UpdateGateMarker(0, CreateGateMarker(_config.AscanTimeFirstResult, _config.AscanAmplitudeFirstResult));
            _ascanViewController.UpdateGateMarker(1, CreateGateMarker(_config.AscanTimeSecondResult, _config.AscanAmplitudeSecondResult));
        }

        /// <summary>
        /// The time result is a sample index into _processedData. For example, a time of 1000 gives
        /// the point (1000, percent of the sample at 1000). With no time, null is returned and the
        /// view drops that gate's marker.
        /// </summary>
        protected System.Windows.Point? CreateGateMarker(AscanTimeResultItem time, AmplitudeResultItem amplitude)
        {
            if (time.Time.HasValue)
            {
                int t = time.Time.Value;
                short a = _processedData[t];
                return new System.Windows.Point(t, _analysis.ConvertAmplitudeToPc(a));
            }
            return null;
        }


        public void SetDataPath(string dataPath)
        {

        }
    }
}
