/*
 * Drives a two-view A-scan metrology screen for one sensor pair, and builds a pass/fail protocol
 * over 32 channels. Initialize stores the parameter config and sets up the examination and
 * analysis objects. It then asks the host, through InvokeActionInMainThread, to build the view
 * models. SetData takes the full device buffer and per-channel gains, runs the examination,
 * rebuilds the protocol, copies the two selected channels into display buffers and runs the
 * analysis to place gate markers. Each signal view finishes its setup only when its renderer
 * starts; after that, its zoom changes are mirrored onto the other view and its gate edits are
 * written back into the config.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using ControlAdornerLayer;
using DataManagement;
using GuiTranslation.Languages;
using MiraNeoGuiBasic;
using MiraNeoInterfaces;
using MiraNeoParameters;
using ReportingGUI;
using SignalViewControlLibrary;
using WPFShared;

namespace MiraNeoAscanMode
{
    public class MetrologyController : IMiraDesktopController
    {
        /// <summary>
        /// Host-supplied dispatcher; the controller hands it work that must run on the UI thread
        /// (view model creation, view colours), and with no subscriber that work is not done.
        /// </summary>
        public event Action<Action> InvokeActionInMainThread;
        /// <summary>
        /// Raised as the last step of Dispose, passing this controller.
        /// </summary>
        public event Action<IMiraDesktopController> Disposing;

        public Action<bool, string> ActivateBusy { get; set; }

        public IReportingControllerScreenshot ReportingController { get; set; }

        /// <summary>
        /// Set by Initialize; every gate, window, gain, tolerance and sensor-pair value read below
        /// comes from it, and its parameter events drive the refreshes.
        /// </summary>
        protected DataManagement.ParameterConfig _config;

        /// <summary>
        /// Shows _viz1Data, the channel picked by Pair8x4Sensor.Sensor1, with the forward gate; the
        /// backward view below shows Sensor2 with the backward gate.
        /// </summary>
        protected SignalMetrologyViewController _ascanForwardViewController;
        protected SignalMetrologyViewController _ascanBackwardViewController;
        protected MetrologyViewViewModel _mainViewModel;
        public MetrologyMenuViewModel _menuViewModel;
        protected MetrologyPanelViewController _panelViewController;
        protected MetrologyInfoViewModel _infoViewModel;

        protected bool _isForwardViewInitialized;
        protected bool _isBackwardViewInitialized;

        /// <summary>
        /// Full buffer from SetData: channel n starts at short index n*4096. Null means no
        /// measurement, which blanks the views and empties the protocol.
        /// </summary>
        protected short[] _deviceData;
        /// <summary>
        /// All-zero 1024-sample signal shown while there is no measurement.
        /// </summary>
        protected short[] _emptyData;

        /// <summary>
        /// Reused display buffers that SelectData overwrites with the first 1024 samples of each
        /// selected channel; they also feed the analysis and the marker lookup.
        /// </summary>
        protected short[] _viz1Data;
        protected short[] _viz2Data;

        /// <summary>
        /// Hardware gain per channel, indexed by channel number; CreateProtocol reads indices 0 to
        /// 31.
        /// </summary>
        protected short[] _hwGains;

        protected ushort _gain1 = 0;
        protected ushort _gain2 = 0;
        /// <summary>
        /// Examination result per channel, indexed like _hwGains; read by SelectData and
        /// CreateProtocol.
        /// </summary>
        protected bool[] _windowResult;
        protected bool _validity1 = false;
        protected bool _validity2 = false;

        protected AscanExamination _examination = new AscanExamination();
        protected AscanAnalysis _analysis = new AscanAnalysis();

        /// <summary>
        /// Must run before the other calls. The config's result items are passed to the analysis
        /// here, and DoAnalysis later reads them back to place the markers.
        /// </summary>
        public void Initialize(ParameterConfig config)
        {
            _config = config;
            _examination.Initialize(_config);
            _analysis.Initialize(new AscanAnalysisConfiguration()
            {
                ADCFrequency_Hz = _config.VectorLength.ADCFrequency_Hz_Default,
                Algorithm = _config.MetrologyAlgorithm,
                GateFirst = _config.MetrologyForwardGate,
                GateSecond = _config.MetrologyBackwardGate,
                AmplitudeFirstResult = _config.MetrologyForwardAmplitudeResult,
                TimeFirstResult = _config.MetrologyForwardTimeResult,
                AmplitudeSecondResult = _config.MetrologyBackwardAmplitudeResult,
                TimeSecondResult = _config.MetrologyBackwardTimeResult,
                AmplitudeDeltaResult = _config.MetrologyAmplitudeDeltaResult,
                TimeDeltaResult = _config.MetrologyTimeDeltaResult,
            });
            // CreateViewModel reads _config, so it has to follow the assignment above.
            InvokeActionInMainThread?.Invoke(() => CreateViewModel());
            //Создание массивов для сигнала
            _emptyData = new short[1024];
            // 1024 samples matches SignalLength_smp on the views and the 2048-byte copies in
            // SelectData.
            _viz1Data = new short[1024];
            _viz2Data = new short[1024];
        }

        public void SetDataPath(string dataPath)
        {
            
        }

        /// <summary>
        /// Ends with SetData(null, null), so every activation starts with blank views, an empty
        /// protocol and an analysis with no data; the view controllers must already exist.
        /// </summary>
        public void SetAsActive()
        {
            RegisterEvents();
            _config.SetInternalParameters();
            //Стираем содержимое экрана
            ClearViewData();
        }

        /// <summary>
        /// Drops only the config, info and panel subscriptions; the zoom and gate handlers on the
        /// views stay attached until Dispose.
        /// </summary>
        public void SetAsPassive()
        {
            UnregisterEvents();
        }

        /// <summary>
        /// Unsubscribes from the config, detaches and disposes both views, and raises Disposing
        /// last, once everything is released.
        /// </summary>
        public void Dispose()
        {
            UnregisterEvents();
            //Форвард - отписка от событий
            if (_ascanForwardViewController != null)
            {
                _ascanForwardViewController.ResetZoomEvent -= AscanForwardViewController_ResetZoomEvent;
                _ascanForwardViewController.ZoomChangedEvent -= AscanForwardViewController_ZoomChangedEvent;
                _ascanForwardViewController.ZoomMovedEvent -= AscanForwardViewController_ZoomMovedEvent;
                _ascanForwardViewController.NewZoomEvent -= AscanForwardViewController_NewZoomEvent;
                _ascanForwardViewController.SelectedGateChangedEvent -= AscanForwardViewController_SelectedGateChangedEvent;
                _ascanForwardViewController.GateChangedEvent -= AscanForwardViewController_GateChangedEvent;
                _ascanForwardViewController.Dispose();
            }
            //Бэквард - отписка от событий
            if (_ascanBackwardViewController != null)
            {
                _ascanBackwardViewController.ResetZoomEvent -= AscanBackwardViewController_ResetZoomEvent;
                _ascanBackwardViewController.ZoomChangedEvent -= AscanBackwardViewController_ZoomChangedEvent;
                _ascanBackwardViewController.ZoomMovedEvent -= AscanBackwardViewController_ZoomMovedEvent;
                _ascanBackwardViewController.NewZoomEvent -= AscanBackwardViewController_NewZoomEvent;
                _ascanBackwardViewController.SelectedGateChangedEvent -= AscanBackwardViewController_SelectedGateChangedEvent;
                _ascanBackwardViewController.GateChangedEvent -= AscanBackwardViewController_GateChangedEvent;
                _ascanBackwardViewController.Dispose();
            }
            Disposing?.Invoke(this);
        }

        public void UpdateGuiLanguage()
        {
            _panelViewController?.UpdateGuiLanguage();
        }

        public void SetAdornerLayer(AdornerLayerController adorner)
        {
            // Needs CreateViewModel to have run; unlike UpdateGuiLanguage there is no null check
            // here.
            _panelViewController.SetAdornerLayer(adorner);
        }

        public void SetExpert(bool isExpert)
        {
            _panelViewController.ShowExpert = isExpert;
        }

        #region =Создание интерфейса=

        public WPFShared.ViewModelBase MainViewModel => _mainViewModel;

        public WPFShared.ViewModelBase SubMenuViewModel => _menuViewModel;

        /// <summary>
        /// Null until CreateViewModel has built the panel controller.
        /// </summary>
        public WPFShared.ViewModelBase PanelViewModel => _panelViewController?.ViewModel;

        public WPFShared.ViewModelBase InfoViewModel => _infoViewModel;

        /// <summary>
        /// The panel is built first. Each view's renderer-started handler is attached before its
        /// Initialize, and the main view model wraps the two view controllers' view models, so they
        /// must be initialized before it.
        /// </summary>
        protected void CreateViewModel()
        {
            _panelViewController = new MetrologyPanelViewController(_config) { ReportingController = this.ReportingController };
            _panelViewController.CreateViewModel();
            // Создаем контроллер для вьюхи
            _ascanForwardViewController = new SignalMetrologyViewController() { ControllerName = "Ascan FORWARD" };
            _ascanForwardViewController.OnRendererStarted += AscanForwardViewController_OnRendererStarted;
            _ascanForwardViewController.Initialize();

            _ascanBackwardViewController = new SignalMetrologyViewController() { ControllerName = "Ascan BACKWARD" };
            _ascanBackwardViewController.OnRendererStarted += AscanBackwardViewController_OnRendererStarted;
            _ascanBackwardViewController.Initialize();
            //Создаем основную модель отображения - из моделей контроллеров
            _mainViewModel = new MetrologyViewViewModel()
            {
                ForwardImageVM = _ascanForwardViewController.ViewModel,
                BackwardImageVM = _ascanBackwardViewController.ViewModel,
            };
            _infoViewModel = new MetrologyInfoViewModel(_config);
            // The menu starts with the metrology panel in the OFF state; each later change is
            // passed to the panel controller.
            _menuViewModel = new MetrologyMenuViewModel(MetrologyPanelEnum.OFF);
            _menuViewModel.MetrologyPanelChangedEvent += MenuViewModel_MetrologyPanelChangedEvent;
            _menuViewModel.CommandAddToReport = new RelayCommand(() => AddCurrentViewToScreenshot(), null);
        }
        private void AddCurrentViewToScreenshot()
        {
            this.ReportingController?.AddCurrentViewToReport();
        }

        private void MenuViewModel_MetrologyPanelChangedEvent(MetrologyPanelEnum obj)
        {
            _panelViewController.ChangePanelState(obj);
        }

        /// <summary>
        /// Detaches itself first, so this setup runs once for the forward view.
        /// </summary>
        private void AscanForwardViewController_OnRendererStarted()
        {
            _ascanForwardViewController.OnRendererStarted -= AscanForwardViewController_OnRendererStarted;

            _ascanForwardViewController.MaxZoomFactor = 4;
            //вкладка ассан, цвета
            InvokeActionInMainThread?.Invoke(() =>
            {
                _ascanForwardViewController.BackgroundColor = System.Windows.Media.Colors.Black;
                _ascanForwardViewController.SignalColor = System.Windows.Media.Colors.Lime;
                _ascanForwardViewController.RuleColor = System.Windows.Media.Colors.White;
            });
            //Вкладка ассан, линейки и сигнал
            _ascanForwardViewController.RightRuleVisible = false;
            _ascanForwardViewController.TopRuleVisible = false;
            _ascanForwardViewController.IsPositive = false;
            _ascanForwardViewController.MaxAmplitude = 2048;
            _ascanForwardViewController.SignalLength_smp = 1024;
            // Length of the time axis in microseconds, converted from the 1024-sample buffer
            // length by the analysis, which was given the default ADC frequency.
            _ascanForwardViewController.SignalLength_unit = _analysis.ConvertSampleToTimeMcs(1024);
            _ascanForwardViewController.Update();
            _ascanForwardViewController.SignalData = _emptyData;
            // One gate, at index 0, which is the only index GateChangedEvent writes back to the
            // config; it is active only when gate interaction is on.
            _ascanForwardViewController.AGates = new List<LevelGateExt> { CreateAGate(System.Windows.Media.Colors.Red, _config.MetrologyGateInteraction.IsGate, false, _config.MetrologyForwardGate) };
            _ascanForwardViewController.MGate = CreateMGate();
          
            //Инициализировали
            _isForwardViewInitialized = true;
            //События для алгоритма зума
            _ascanForwardViewController.ResetZoomEvent += AscanForwardViewController_ResetZoomEvent;
            _ascanForwardViewController.ZoomChangedEvent += AscanForwardViewController_ZoomChangedEvent;
            _ascanForwardViewController.ZoomMovedEvent += AscanForwardViewController_ZoomMovedEvent;
            _ascanForwardViewController.NewZoomEvent += AscanForwardViewController_NewZoomEvent;
            _ascanForwardViewController.SelectedGateChangedEvent += AscanForwardViewController_SelectedGateChangedEvent;
            _ascanForwardViewController.GateChangedEvent += AscanForwardViewController_GateChangedEvent;
        }

        private void AscanBackwardViewController_OnRendererStarted()
        {
            // Same one-shot setup as the forward view, but with the backward gate, and mirroring
            // onto the forward view.
            _ascanBackwardViewController.OnRendererStarted -= AscanBackwardViewController_OnRendererStarted;

            _ascanBackwardViewController.MaxZoomFactor = 4;
            //вкладка ассан, цвета
            InvokeActionInMainThread?.Invoke(() =>
            {
                _ascanBackwardViewController.BackgroundColor = System.Windows.Media.Colors.Black;
                _ascanBackwardViewController.SignalColor = System.Windows.Media.Colors.Lime;
                _ascanBackwardViewController.RuleColor = System.Windows.Media.Colors.White;
            });
            //Вкладка ассан, линейки и сигнал
            _ascanBackwardViewController.RightRuleVisible = false;
            _ascanBackwardViewController.TopRuleVisible = false;
            _ascanBackwardViewController.IsPositive = false;
            _ascanBackwardViewController.MaxAmplitude = 2048;
            _ascanBackwardViewController.SignalLength_smp = 1024;
            _ascanBackwardViewController.SignalLength_unit = _analysis.ConvertSampleToTimeMcs(1024);
            _ascanBackwardViewController.Update();
            _ascanBackwardViewController.SignalData = _emptyData;
            _ascanBackwardViewController.AGates = new List<LevelGateExt> { CreateAGate(System.Windows.Media.Colors.Red, _config.MetrologyGateInteraction.IsGate, false, _config.MetrologyBackwardGate) };
            _ascanBackwardViewController.MGate = CreateMGate();
            //Инициализировали
            _isBackwardViewInitialized = true;
            //События для алгоритма зума
            _ascanBackwardViewController.ResetZoomEvent += AscanBackwardViewController_ResetZoomEvent;
            _ascanBackwardViewController.ZoomChangedEvent += AscanBackwardViewController_ZoomChangedEvent;
            _ascanBackwardViewController.ZoomMovedEvent += AscanBackwardViewController_ZoomMovedEvent;
            _ascanBackwardViewController.NewZoomEvent += AscanBackwardViewController_NewZoomEvent;
            _ascanBackwardViewController.SelectedGateChangedEvent += AscanBackwardViewController_SelectedGateChangedEvent;
            _ascanBackwardViewController.GateChangedEvent += AscanBackwardViewController_GateChangedEvent;
        }

        /// <summary>
        /// Создание нормального строба А-развертки
        /// </summary>
        private SignalViewControlLibrary.LevelGateExt CreateAGate(System.Windows.Media.Color color, bool isActive, bool doublleSide, GateDescriptionItem gate)
        {
            // Copies the gate's start and end in microseconds and its level in percent. The marker
            // starts empty until DoAnalysis supplies one.
            var ag = new SignalViewControlLibrary.LevelGateExt();
            ag.Color = color;
            ag.IsActive = isActive;
            ag.From = gate.From_mcs;
            ag.To = gate.To_mcs;
            ag.Level = gate.Level_pc;
            ag.DoubleSide = doublleSide;
            ag.Marker = new Point?();
            return ag;
        }
        /// <summary>
        /// Создание электронного строба А-развертки
        /// </summary>
        private MetrologyGate CreateMGate()
        {
            // Time1 is the window start and Time2 is the start plus the length. For example, begin
            // 10 and length 5 give 10 to 15. The four levels are fixed here, not read from the
            // config.
            var t1 = _config.MetrologyWindowBegin.Time;
            var dt = _config.MetrologyWindowLength.Time;
            return new MetrologyGate() { Time1 = t1, Time2 = t1 + dt, LevelT0T1 = 5, LevelT1T2Low = 75, LevelT1T2High = 85, LevelT2TN = 5 };
        }
        #endregion

        #region =Регистрация обработки событий=
        /// <summary>
        /// Safe to call before Initialize because of the null check. Begin and length share one
        /// handler. Every call adds the handlers again, so it has to be paired with
        /// UnregisterEvents.
        /// </summary>
        public void RegisterEvents()
        {
            if (_config != null)
            {
                _config.MetrologyGateInteraction.ParameterChangedEvent += MetrologyGateInteraction_ParameterChangedEvent;
                _config.MetrologyAlgorithm.ParameterChangedEvent += MetrologyAlgorithm_ParameterChangedEvent;
                _config.Pair8x4Sensor.ParameterChangedEvent += Pair8x4Sensor_ParameterChangedEvent;
                _config.MetrologyWindowBegin.ParameterChangedEvent += MetrologyWindow_ParameterChangedEvent;
                _config.MetrologyWindowLength.ParameterChangedEvent += MetrologyWindow_ParameterChangedEvent;
                _config.MetrologyBaseGain.ParameterChangedEvent += MetrologyBaseGain_ParameterChangedEvent;
                _config.MetrologyTolerance.ParameterChangedEvent += MetrologyTolerance_ParameterChangedEvent;
            }
            _infoViewModel?.RegisterEvents();
            _panelViewController?.RegisterEvents();
        }



        /// <summary>
        /// Removes exactly the handlers that RegisterEvents added, then lets the info and panel
        /// parts do the same.
        /// </summary>
        public void UnregisterEvents()
        {
            if (_config != null)
            {
                _config.MetrologyGateInteraction.ParameterChangedEvent -= MetrologyGateInteraction_ParameterChangedEvent;
                _config.MetrologyAlgorithm.ParameterChangedEvent -= MetrologyAlgorithm_ParameterChangedEvent;
                _config.Pair8x4Sensor.ParameterChangedEvent -= Pair8x4Sensor_ParameterChangedEvent;
                _config.MetrologyWindowBegin.ParameterChangedEvent -= MetrologyWindow_ParameterChangedEvent;
                _config.MetrologyWindowLength.ParameterChangedEvent -= MetrologyWindow_ParameterChangedEvent;
                _config.MetrologyBaseGain.ParameterChangedEvent -= MetrologyBaseGain_ParameterChangedEvent;
                _config.MetrologyTolerance.ParameterChangedEvent -= MetrologyTolerance_ParameterChangedEvent;
            }
            _infoViewModel?.UnregisterEvents();
            _panelViewController?.UnregisterEvents();
        }
        #endregion

        #region =Настройки конфигурации=

        /// <summary>
        /// Gate interaction on selects gate 0 on both views; off sets -1, so no gate is selected.
        /// </summary>
        private void MetrologyGateInteraction_ParameterChangedEvent()
        {
            if (_config.MetrologyGateInteraction.IsGate)
            {
                _ascanForwardViewController.SelectedAGate = 0;
                _ascanBackwardViewController.SelectedAGate = 0;
            }
            else
            {
                _ascanForwardViewController.SelectedAGate = -1;
                _ascanBackwardViewController.SelectedAGate = -1;
            }
        }

        /// <summary>
        /// Runs the analysis again on the current buffers, without a new examination or protocol.
        /// </summary>
        private void MetrologyAlgorithm_ParameterChangedEvent()
        {
            //Новый алгоритм анализа, он не требует измерения
            DoAnalysis();
        }

        /// <summary>
        /// A new sensor pair only needs the existing buffer sliced again; the examination and
        /// protocol already cover all channels. Without data, nothing happens.
        /// </summary>
        private void Pair8x4Sensor_ParameterChangedEvent()
        {
            if (_deviceData != null)
            {
                SelectData();
                _ascanForwardViewController.SignalData = _viz1Data;
                _ascanBackwardViewController.SignalData = _viz2Data;
                _ascanForwardViewController.GainInfo = _gain1.ToString() + " " + GuiResource.dB;
                _ascanBackwardViewController.GainInfo = _gain2.ToString() + " " + GuiResource.dB;
                _ascanForwardViewController.Validity = _validity1;
                _ascanBackwardViewController.Validity = _validity2;
                DoAnalysis();
            }
        }

        /// <summary>
        /// Both views get a new electronic gate, and ClearViewData drops the current measurement,
        /// so the screen waits for new data after a window change.
        /// </summary>
        private void MetrologyWindow_ParameterChangedEvent()
        {
            _ascanForwardViewController.MGate = CreateMGate();
            _ascanBackwardViewController.MGate = CreateMGate();
            ClearViewData();
        }
        /// <summary>
        /// Tolerance and base gain only affect the gain validity flags in the protocol, so only the
        /// protocol is rebuilt.
        /// </summary>
        private void MetrologyTolerance_ParameterChangedEvent()
        {
            CreateProtocol();
        }

        private void MetrologyBaseGain_ParameterChangedEvent()
        {
            CreateProtocol();
        }

        #endregion

        #region =Обработка событий вьюхи=
        /// <summary>
        /// Вьюха Форвард - сбросили зум - надо установить масштаб и на вьюхе Бэквард
        /// </summary>
        private void AscanForwardViewController_ResetZoomEvent()
        {
            // Each zoom handler below copies the change onto the other view, so both traces stay
            // aligned on the same time range.
            _ascanBackwardViewController.SetInitZoom();
        }
        private void AscanBackwardViewController_ResetZoomEvent()
        {
            _ascanForwardViewController.SetInitZoom();
        }

        private void AscanForwardViewController_ZoomChangedEvent(float zoomFactor, float scroll)
        {
            _ascanBackwardViewController.SetZoom(zoomFactor, scroll);
        }

        private void AscanBackwardViewController_ZoomChangedEvent(float zoomFactor, float scroll)
        {
            _ascanForwardViewController.SetZoom(zoomFactor, scroll);
        }

        private void AscanForwardViewController_ZoomMovedEvent(float scroll)
        {
            _ascanBackwardViewController.SetZoom(scroll);
        }

        private void AscanBackwardViewController_ZoomMovedEvent(float scroll)
        {
           _ascanForwardViewController.SetZoom(scroll);
        }

        private void AscanForwardViewController_NewZoomEvent(DataViewControlLayering.Viewport vp)
        {
            _ascanBackwardViewController.SetZoom(vp);
        }

        private void AscanBackwardViewController_NewZoomEvent(DataViewControlLayering.Viewport vp)
        {
            _ascanForwardViewController.SetZoom(vp);
        }

        private void AscanForwardViewController_SelectedGateChangedEvent(int ind)
        {
            // A gate selection in either view goes into the one shared gate-interaction parameter.
            _config.MetrologyGateInteraction.SetGate(ind);
        }

        private void AscanBackwardViewController_SelectedGateChangedEvent(int ind)
        {
            _config.MetrologyGateInteraction.SetGate(ind);
        }


        private void AscanForwardViewController_GateChangedEvent(int ind, DataViewControlsDrawingLayers.LevelGate gate)
        {
            // Only gate 0 is stored, narrowed to float; the analysis runs again after any gate
            // change.
            if (ind == 0)
            {
                _config.MetrologyForwardGate.SetNewValue((float)gate.From, (float)gate.To, (float)gate.Level);
            }
            DoAnalysis();
        }

        private void AscanBackwardViewController_GateChangedEvent(int ind, DataViewControlsDrawingLayers.LevelGate gate)
        {
            if (ind == 0)
            {
                _config.MetrologyBackwardGate.SetNewValue((float)gate.From, (float)gate.To, (float)gate.Level);
            }
            DoAnalysis();
        }

        #endregion

        #region =Вывод на экран=
        private void ClearViewData()
        {
            // Runs the full SetData path with no data: the examination is run on null, the
            // protocol gets null, the views go blank and the analysis gets null inputs.
            SetData(null, null);
        }

        /// <summary>
        /// The order matters: the examination fills _windowResult before CreateProtocol and
        /// SelectData read it, and DoAnalysis runs last, on the freshly selected buffers. Null data
        /// sets Validity to null rather than false.
        /// </summary>
        public void SetData(short[] data, short[] gain)
        {
            _deviceData = data;
            _hwGains = gain;

            _windowResult = _examination.DoFullExamination(_deviceData);
            //Построение протокола
            CreateProtocol();

            if (_deviceData == null)
            {
                _ascanForwardViewController.SignalData = _emptyData;
                _ascanBackwardViewController.SignalData = _emptyData;
                _ascanForwardViewController.GainInfo = "";
                _ascanBackwardViewController.GainInfo = "";
                _ascanForwardViewController.Validity = null;
                _ascanBackwardViewController.Validity = null;
            }
            else
            {
                SelectData();
                _ascanForwardViewController.SignalData = _viz1Data;
                _ascanBackwardViewController.SignalData = _viz2Data;
                _ascanForwardViewController.GainInfo = _gain1.ToString() + " " + GuiResource.dB;
                _ascanBackwardViewController.GainInfo = _gain2.ToString() + " " + GuiResource.dB;
                _ascanForwardViewController.Validity = _validity1;
                _ascanBackwardViewController.Validity = _validity2;
            }

            DoAnalysis();
        }

       /// <summary>
       /// Needs non-null _deviceData, _hwGains and _windowResult. BlockCopy offsets are in bytes,
       /// so channel n starts at n*4096*2 bytes, and 2048 bytes is 1024 shorts. For example,
       /// Sensor1 = 3 gives byte offset 24576, which copies shorts 12288 to 13311.
       /// </summary>
       protected void SelectData()
        {
            int pairNum1 = _config.Pair8x4Sensor.Sensor1;
            int pairNum2 = _config.Pair8x4Sensor.Sensor2;

            //Берем часть от данных
            Buffer.BlockCopy(_deviceData, pairNum1 * 4096 * 2, _viz1Data, 0, 2048);
            Buffer.BlockCopy(_deviceData, pairNum2 * 4096 * 2, _viz2Data, 0, 2048);

            // Gain and validity are taken at the same channel index as the copied signal.
            _gain1 = (ushort)_hwGains[pairNum1];
            _gain2 = (ushort)_hwGains[pairNum2];
            _validity1 = _windowResult[pairNum1];
            _validity2 = _windowResult[pairNum2];
        }

        protected void DoAnalysis()
        {
             // With no device data the analysis gets null inputs, while the markers below still
             // index the display buffers, which hold the last selection or zeros.
             _analysis.Data1 = _deviceData == null ? null : _viz1Data;
             _analysis.Data2 = _deviceData == null ? null : _viz2Data;
            _analysis.DoAnalysis();
            //Вывод на экран
            _ascanForwardViewController.UpdateAGateMarker(0, CreateGateMarker(_viz1Data, _config.MetrologyForwardTimeResult, _config.MetrologyForwardAmplitudeResult));
            _ascanBackwardViewController.UpdateAGateMarker(0, CreateGateMarker(_viz2Data, _config.MetrologyBackwardTimeResult, _config.MetrologyBackwardAmplitudeResult));

        }

        protected Point? CreateGateMarker(short[] vizData, AscanTimeResultItem time, AmplitudeResultItem amplitude)
        {
            // The time result is used directly as a sample index into the 1024-sample buffer. For
            // example, t = 100 with vizData[100] = 1024 gives Point(100,
            // ConvertAmplitudeToPc(1024)). With no time, an empty marker is passed.
            if (time.Time.HasValue)
            {
                var t = time.Time.Value;
                var a = vizData[t];
                return new Point(t, _analysis.ConvertAmplitudeToPc(a));
            }
            return new Point?();
        }

        protected void CreateProtocol()
        {
            // Stays null when there is no data, so the panel gets no rows.
            MetrologyPairItem[] items = null;
            //Будем делать только если есть данные
            if (_deviceData != null)
            {
                //Посчитани нижний и верхний лимит по амплитуде
                int lowGain = _config.MetrologyBaseGain.Gain - _config.MetrologyTolerance.Tolerance;
                if (lowGain < 0)
                    lowGain = 0;
                int hiGain = _config.MetrologyBaseGain.Gain + _config.MetrologyTolerance.Tolerance;
                if (hiGain > 36)
                    hiGain = 36;
                // Sixteen rows, each covering adjacent channels 2i and 2i+1, for 32 channels in
                // total.
                items = new MetrologyPairItem[16];
                for (int i = 0; i < 16; i++)
                {
                    // Channels are laid out as 8 columns by 4 rows. For example, i = 5 gives ind
                    // 10, column 2, row 1, and the name "3.2 - 4.2".
                    int ind = i * 2;
                    int columnInd = ind % 8;
                    int rowInd = ind / 8;
                    var t = (columnInd + 1).ToString() + "." + (rowInd + 1).ToString() + " - " + (columnInd + 2).ToString() + "." + (rowInd + 1).ToString();
                    int gain1 = _hwGains[i * 2];
                    int gain2 = _hwGains[i * 2 + 1];
                    // Both gain flags use an inclusive band check. The window flags are the
                    // examination results for the same two channels.
                    items[i] = new MetrologyPairItem() { PairName = t, Gain1 = gain1.ToString(), GainValidity1 = lowGain <= gain1 && gain1 <= hiGain, Gain2 = gain2.ToString(), GainValidity2 = lowGain <= gain2 && gain2 <= hiGain, WindowValidity1 = _windowResult[i * 2], WindowValidity2 = _windowResult[i * 2 + 1] };
                }
            }
            // Sends either the 16 rows or null.
            _panelViewController.SetProtocol(items);
        }

        #endregion
    }
}
