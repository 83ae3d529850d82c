/*
 * Abstract base controller for a shot-mode screen. It ties one data manager, one sector-processing
 * engine and the main, info, panel and menu view controllers together. Initialize must run before
 * SetDataPath, because creating the data manager throws while the config is null, and SetDataPath
 * must run before SetAdornerLayer or SetSectorProcessing, which read the manager. Raw data from
 * SetData or from a finished load goes through Refresh into processing. The SAFT-computed events
 * then write processing figures into the config, rebuild slice and gate ranges, push screen data
 * to the main view and arm a one-shot timer that captures a screenshot and flushes the
 * measurement.
 */
using System;
using System.IO;
using System.Timers;
using ControlAdornerLayer;
using DataManagement;
using MiraNeoInterfaces;
using MiraNeoParameters;
using MiraNeoPopupControls;
using MiraNeoSectorProcessing;
using GuiTranslation.Languages;

namespace MiraNeoShotMode
{
    public abstract class ShotController: ISectorScanOperations, IMiraDesktopController, IViewModelsController, IApplicationEventsController, IDisposableWithInform, IDisposable
    {
        #region Field

        /// <summary>
        /// Called on the main thread from the screenshot timer handler; if the delegate is null, a
        /// null stream is passed to FlushCurrentMeasurement.
        /// </summary>
        public Func<Stream> GetScreenshotMethod;

        protected ParameterConfig _config;

        protected AdornerLayerController _adorner;

        protected ShotMainViewController _mainViewController;
        protected ShotInfoViewController _infoViewController;
        protected ShotPanelViewController _panelViewController;
        protected ShotMenuViewModel _menuViewModel;

        /// <summary>
        /// Set by SetData and cleared by the next SAFT-computed event, so benchmark info is shown
        /// once per delivery of device data, not for processing of stored data.
        /// </summary>
        protected bool _deviceData;

        protected SectorProcessing _processing;

        /// <summary>
        /// Replaced on every StartScreenshotTimer call; _timerLocker guards this field between the
        /// starting thread and the timer's Elapsed thread.
        /// </summary>
        protected Timer _screenshotTimer;
        private object _timerLocker = new object();

        protected ShotDataManager _dataManager;

        /// <summary>
        /// Holds the callback from DataManager_EndDataLoadEvent until the processing engine reports
        /// it has finished.
        /// </summary>
        private Action _onProcessingFinished;
        #endregion

        /// <summary>
        /// Passed as the last argument to DoProcessingCurrent in Refresh.
        /// </summary>
        protected abstract Boolean IsCrack { get; }

        /// <summary>
        /// Must assign the main, info and panel view controllers, since CreateViewModels
        /// dereferences all three straight after calling it.
        /// </summary>
        protected abstract void CreateControllers();
        /// <summary>
        /// Its change event triggers the hardware handler, and its Mode selects the processing run
        /// in Refresh.
        /// </summary>
        protected abstract ArrayModeItem ArrayMode { get; }

        /// <summary>
        /// Each axis has one slice index and one begin/end gate pair; the SetXRange, SetYRange and
        /// SetZRange helpers keep all three items of an axis on the same scale.
        /// </summary>
        protected abstract SliceIndexItem ShotSliceX { get; }
        protected abstract SliceIndexItem ShotSliceY { get; }
        protected abstract SliceIndexItem ShotSliceZ { get; }

        protected abstract GateBeginIndexItem ShotGateXBegin { get; }
        protected abstract GateEndIndexItem ShotGateXEnd { get; }
        protected abstract GateBeginIndexItem ShotGateYBegin { get; }
        protected abstract GateEndIndexItem ShotGateYEnd { get; }
        protected abstract GateBeginIndexItem ShotGateZBegin { get; }
        protected abstract GateEndIndexItem ShotGateZEnd { get; }

        /// <summary>
        /// Y size and point count come from the subclass, while X and Z are read from the config
        /// calculator in PropogateSizesToSliceGate.
        /// </summary>
        protected abstract Int32 ShotDimY_pt { get; }
        protected abstract Single ShotSizeY_mm { get; }


        #region ViewModel

        public event Action<Action> InvokeActionInMainThread;

        public event Action<IMiraDesktopController> Disposing;

        public Action<Boolean, String> ActivateBusy { get; set; }

        public IReportingControllerScreenshot ReportingController { get; set; }
        
        /// <summary>
        /// Panel commands are wired only if the panel controller exists when the main-thread call
        /// returns; with no subscriber to InvokeActionInMainThread no view models are built and
        /// RegisterPanelEventsAndCommands returns early.
        /// </summary>
        public void Initialize(ParameterConfig config)
        {
            _config = config;

            if (InvokeActionInMainThread != null)
                InvokeActionInMainThread(CreateViewModels);

            RegisterPanelEventsAndCommands();
        }

        /// <summary>
        /// The old manager's events are unhooked and it is disposed before the new one is made; on
        /// the first call the field is null, which DisposeDataManager tolerates.
        /// </summary>
        public void SetDataPath(String dataPath)
        {
            DisposeDataManager(_dataManager);
            _dataManager = CreateDataManager(dataPath);
        }

        public void CheckData()
        {
            // Runs the auto-save check on the main thread.
            InvokeActionInMainThread.Invoke(() =>
            {
                if (_dataManager != null)
                    _dataManager.CheckLastAutoSavedData();
            });
        }
        #region ViewModel-Application/Desktop - Events - Dispose

        /// <summary>
        /// Event handlers are removed first so no config, processing or panel event reaches
        /// controllers that are being disposed; Disposing is raised last, after all teardown.
        /// </summary>
        public void Dispose()
        {

            UnregisterEvents();
            UnsubscribeProcessingFromEvents();

            UnregisterPanelEventsAndCommands();

            if (_mainViewController != null)
                _mainViewController.Dispose();

            if (_infoViewController != null)
                _infoViewController.Dispose();

            if (_panelViewController != null)
                _panelViewController.Dispose();

            DisposeDataManager(_dataManager);

            if (Disposing != null)
                Disposing(this);
        }
        
        #endregion

        /// <summary>
        /// The subclass creates the manager; it is initialized before the busy callback is copied
        /// and events are attached. ActivateBusy is copied as it is now, so assigning ActivateBusy
        /// later does not reach an existing manager.
        /// </summary>
        private ShotDataManager CreateDataManager(String dataPath)
        {
            if (_config == null)
                throw new Exception("ParameterConfig is null");

            var dataManager = GetDataManager(dataPath);
            dataManager.Initialize();
            dataManager.ActivateBusy = ActivateBusy;
            RegisterDataManagerEvents(dataManager);

            return dataManager;
        }

        /// <summary>
        /// Accepts null: both the unregister call and the null check skip a missing manager.
        /// </summary>
        private void DisposeDataManager(ShotDataManager dataManager)
        {
            UnregisterDataManagerEvents(dataManager);

            if (dataManager != null)
                dataManager.Dispose();
        }

        protected abstract ShotDataManager GetDataManager(String dataPath);

        /// <summary>
        /// Each call adds the hardware handlers again, so it should be paired with SetAsPassive;
        /// calling it twice makes one parameter change discard the measurement twice.
        /// </summary>
        public void SetAsActive()
        {
            RegisterEvents();
            ActivateDataManager();
        }

        public void SetAsPassive()
        {
            UnregisterEvents();
            DeactivateDataManager();
        }

        public void UpdateGuiLanguage()
        {
            if (_infoViewController != null)
                _infoViewController.UpdateGuiLanguage();
            
            if (_panelViewController != null)
                _panelViewController.UpdateGuiLanguage();
        }

        #region ViewModel-Application/Desktop - Properties - AdornerLayer

        /// <summary>
        /// Requires that SetDataPath and view model creation have already run, as both the data
        /// manager and the panel controller are dereferenced.
        /// </summary>
        public void SetAdornerLayer(AdornerLayerController controller)
        {
            _adorner = controller;

            _dataManager.SetAdornerLayer(controller);

            _panelViewController.SetAdornerLayer(controller);
        }
        #endregion

        #region ViewModel-Application/Desktop/TriScan - Properties - Expert

        public void SetExpert(Boolean isExpert)
        {
            _panelViewController.ShowExpert = isExpert;
        }

        #endregion
        
        /// <summary>
        /// These getters throw until CreateViewModels has created the controllers.
        /// </summary>
        public WPFShared.ViewModelBase MainViewModel
        {
            get { return _mainViewController.MainViewModel; }
        }

        public WPFShared.ViewModelBase InfoViewModel
        {
            get { return _infoViewController.ViewModel; }
        }

        public WPFShared.ViewModelBase PanelViewModel
        {
            get { return _panelViewController.ViewModel; }
        }

        public WPFShared.ViewModelBase SubMenuViewModel
        {
            get { return _menuViewModel; }
        }

        /// <summary>
        /// Inside the class the event refers to its delegate, so += hands the main view controller
        /// the handlers subscribed at this moment; subscribers added later are not passed on. The
        /// menu starts with the shot panel OFF.
        /// </summary>
        private void CreateViewModels()
        {            
            CreateControllers();

            _mainViewController.InvokeActionInMainThread += InvokeActionInMainThread;
            _mainViewController.CreateViewModels();

            _infoViewController.CreateViewModels();

            _panelViewController.CreateViewModel();

            _menuViewModel = new ShotMenuViewModel(ShotPanelEnum.OFF);
            _menuViewModel.ShotPanelChangedEvent += MenuViewModel_ShotPanelChangedEvent;
            _menuViewModel.CommandAddToReport = new WPFShared.RelayCommand(AddCurrentViewToScreenshot);

        }
        #endregion

        #region ViewModel-Shared - Methods - ReportingController

        private void AddCurrentViewToScreenshot()
        {
            ReportingController?.AddCurrentViewToReport();
        }

        #endregion

        #region ViewModel-Shared - Events - Hardware

        /// <summary>
        /// Forwards the panel state picked in the sub-menu to the panel controller.
        /// </summary>
        private void MenuViewModel_ShotPanelChangedEvent(ShotPanelEnum obj)
        {
            _panelViewController.ChangePanelState(obj);
        }

        /// <summary>
        /// Does nothing before Initialize. All listed hardware settings, including the array mode,
        /// share one handler that discards the current measurement.
        /// </summary>
        public void RegisterEvents()
        {
            if (_config == null)
                return;

            #region Settings

            _config.Amplification.ParameterChangedEvent += Hardware_ParameterChangedEvent;
            _config.AnalogGain.ParameterChangedEvent += Hardware_ParameterChangedEvent;
            _config.HardwareTGC.ParameterChangedEvent += Hardware_ParameterChangedEvent;
            _config.HardwareTGCDelay.ParameterChangedEvent += Hardware_ParameterChangedEvent;
            _config.PeriodCount.ParameterChangedEvent += Hardware_ParameterChangedEvent;
            _config.OperatingFrequency.ParameterChangedEvent += Hardware_ParameterChangedEvent;
            ArrayMode.ParameterChangedEvent += Hardware_ParameterChangedEvent;

            _config.LinearAveraging.ParameterChangedEvent += Hardware_ParameterChangedEvent;
            _config.EnergyBoosting.ParameterChangedEvent += Hardware_ParameterChangedEvent;

            #endregion

            if (_mainViewController != null)
                _mainViewController.RegisterEvents();

            _infoViewController?.RegisterEvents();

            if (_panelViewController != null)
                _panelViewController.RegisterEvents();
        }

        /// <summary>
        /// Besides the hardware handlers, it removes the volume-size handler from zoom, pan, array
        /// mode and matrix step; removing a handler that is not attached leaves an event unchanged.
        /// </summary>
        public void UnregisterEvents()
        {
            if (_config == null)
                return;

            #region Settings

            _config.Amplification.ParameterChangedEvent -= Hardware_ParameterChangedEvent;
            _config.AnalogGain.ParameterChangedEvent -= Hardware_ParameterChangedEvent;
            _config.HardwareTGC.ParameterChangedEvent -= Hardware_ParameterChangedEvent;
            _config.HardwareTGCDelay.ParameterChangedEvent -= Hardware_ParameterChangedEvent;
            _config.PeriodCount.ParameterChangedEvent -= Hardware_ParameterChangedEvent;
            _config.OperatingFrequency.ParameterChangedEvent -= Hardware_ParameterChangedEvent;
            ArrayMode.ParameterChangedEvent -= Hardware_ParameterChangedEvent;

            _config.LinearAveraging.ParameterChangedEvent -= Hardware_ParameterChangedEvent;
            _config.EnergyBoosting.ParameterChangedEvent -= Hardware_ParameterChangedEvent;

            _config.SectorZoom.ParameterChangedEvent -= VolumeSize_ParameterChangedEvent;
            _config.SectorPan.ParameterChangedEvent -= VolumeSize_ParameterChangedEvent;
            ArrayMode.ParameterChangedEvent -= VolumeSize_ParameterChangedEvent;
            _config.MatrixStep.ParameterChangedEvent -= VolumeSize_ParameterChangedEvent;

            #endregion

            if (_mainViewController != null)
                _mainViewController.UnregisterEvents();

            _infoViewController?.UnregisterEvents();

            if (_panelViewController != null)
                _panelViewController.UnregisterEvents();
        }
        #endregion

        #region ViewModel-Shared - Events - Processing modification

        #region Logic - Hardware

        /// <summary>
        /// Any hardware setting change drops the measurement the data manager is currently holding.
        /// </summary>
        private void Hardware_ParameterChangedEvent()
        {
            _dataManager.ThrowAwayCurrentMeasurement();
        }
        #endregion

        #region Logic - VolumeSize


        /// <summary>
        /// A zoom, pan, array-mode or matrix-step change re-runs processing on the current raw data
        /// through Refresh.
        /// </summary>
        private void VolumeSize_ParameterChangedEvent()
        {
            Refresh();
        }

        #endregion

        #endregion

        #region ViewModel-Shared - Methods - Sector params init

        /// <summary>
        /// Zeroes range and bounds on all three axes; ClearData calls it when no raw data is left.
        /// </summary>
        protected void ResetSliceGate()
        {
            // Y
            SetYRange(0, 0, 0);
            SetYCountMinimum(0);
            SetYCountMaximum(0);

            // X
            SetXRange(0, 0, 0);
            SetXCountMinimum(0);
            SetXCountMaximum(0);

            // Z
            SetZRange(0, 0, 0);
            SetZCountMinimum(0);
            SetZCountMaximum(0);
        }

        /// <summary>
        /// The count range is set before the millimetre range, and the slice and both gates get
        /// identical values so gate and slice positions share one scale.
        /// </summary>
        protected void SetYRange(Int32 range_count, Single rangeMin, Single rangeMax)
        {
            // Y
            ShotSliceY.SetRange_count(range_count);
            ShotGateYBegin.SetRange_count(range_count);
            ShotGateYEnd.SetRange_count(range_count);

            ShotSliceY.SetRange_mm(rangeMin, rangeMax);
            ShotGateYBegin.SetRange_mm(rangeMin, rangeMax);
            ShotGateYEnd.SetRange_mm(rangeMin, rangeMax);
        }

        protected void SetYCountMinimum(Int32 minimum)
        {
            ShotSliceY.ChangeMinimum(minimum);
            ShotGateYBegin.ChangeMinimum(minimum);
            ShotGateYEnd.ChangeMinimum(minimum);
        }

        protected void SetYCountMaximum(Int32 maximum)
        {
            ShotSliceY.ChangeMaximum(maximum);
            ShotGateYBegin.ChangeMaximum(maximum);
            ShotGateYEnd.ChangeMaximum(maximum);
        }

        protected void SetXRange(Int32 rangeCount, Single rangeMin, Single rangeMax)
        {
            // X
            ShotSliceX.SetRange_count(rangeCount);
            ShotGateXBegin.SetRange_count(rangeCount);
            ShotGateXEnd.SetRange_count(rangeCount);

            ShotSliceX.SetRange_mm(rangeMin, rangeMax);
            ShotGateXBegin.SetRange_mm(rangeMin, rangeMax);
            ShotGateXEnd.SetRange_mm(rangeMin, rangeMax);
        }

        protected void SetXCountMinimum(Int32 minimum)
        {
            ShotSliceX.ChangeMinimum(minimum);
            ShotGateXBegin.ChangeMinimum(minimum);
            ShotGateXEnd.ChangeMinimum(minimum);
        }

        protected void SetXCountMaximum(Int32 maximum)
        {
            ShotSliceX.ChangeMaximum(maximum);
            ShotGateXBegin.ChangeMaximum(maximum);
            ShotGateXEnd.ChangeMaximum(maximum);
        }

        protected void SetZRange(Int32 rangeCount, Single rangeMin, Single rangeMax)
        {
            // Z
            ShotSliceZ.SetRange_count(rangeCount);
            ShotGateZBegin.SetRange_count(rangeCount);
            ShotGateZEnd.SetRange_count(rangeCount);

            ShotSliceZ.SetRange_mm(rangeMin, rangeMax);
            ShotGateZBegin.SetRange_mm(rangeMin, rangeMax);
            ShotGateZEnd.SetRange_mm(rangeMin, rangeMax);
        }

        protected void SetZCountMinimum(Int32 minimum)
        {
            ShotSliceZ.ChangeMinimum(minimum);
            ShotGateZBegin.ChangeMinimum(minimum);
            ShotGateZEnd.ChangeMinimum(minimum);
        }

        protected void SetZCountMaximum(Int32 maximum)
        {
            ShotSliceZ.ChangeMaximum(maximum);
            ShotGateZBegin.ChangeMaximum(maximum);
            ShotGateZEnd.ChangeMaximum(maximum);
        }

        /// <summary>
        /// Order matters: ranges first, then count bounds, then values, so each value lands inside
        /// its new bounds. Example with dimY_pt 64 and sizeY_mm 20: Y spans -10 to 10 mm, bounds 0
        /// to 63, slice (63)/2 = 31 by integer division, gate 0 to 63. With a dimension of 0 the
        /// maximum becomes -1 and the slice (-1)/2 = 0. This runs on every SAFT result, so slices
        /// return to the centre and gates to full range each time.
        /// </summary>
        protected void PropogateSizesToSliceGate()
        {
            var sizeY_mm = ShotSizeY_mm;
            var dimY_pt = ShotDimY_pt;
            // X and Z sizes come from the config calculator; X runs from the left to the right
            // origin, and Z from 0 to the calculated depth.
            var dimX_pt = _config.Calculator.ShotDimX_pt;
            var dimZ_pt = _config.Calculator.ShotDimZ_pt;

            SetYRange(dimY_pt, -sizeY_mm / 2, sizeY_mm / 2);
            SetXRange(dimX_pt, _config.Calculator.ShotOriginXLeft_mm, _config.Calculator.ShotOriginXRight_mm);
            SetZRange(dimZ_pt, 0, _config.Calculator.ShotSizeZ_mm);

            SetYCountMinimum(0);
            SetYCountMaximum(dimY_pt - 1);
            SetXCountMinimum(0);
            SetXCountMaximum(dimX_pt - 1);
            SetZCountMinimum(0);
            SetZCountMaximum(dimZ_pt - 1);

            ShotSliceY.SetNewValue((dimY_pt - 1) / 2);
            ShotSliceX.SetNewValue((dimX_pt - 1) / 2);
            ShotSliceZ.SetNewValue((dimZ_pt - 1) / 2);
            ShotGateYEnd.SetNewValue(dimY_pt - 1);
            ShotGateYBegin.SetNewValue(0);
            ShotGateXEnd.SetNewValue(dimX_pt - 1);
            ShotGateXBegin.SetNewValue(0);
            ShotGateZEnd.SetNewValue(dimZ_pt - 1);
            ShotGateZBegin.SetNewValue(0);
        }

        /// <summary>
        /// Used when no raw data is present: empties the main view, zeroes slice and gate ranges
        /// and nulls the processing figures.
        /// </summary>
        protected void ClearData()
        {
            _mainViewController.ResetData();
            ResetSliceGate();
            ResetReconstructionResult();
        }

        #endregion
        #region ViewModel-Shared - Methods - Sector data

        /// <summary>
        /// Marks the data as coming from the device so the next result shows benchmark info, hands
        /// both arrays to the data manager as runtime data, then starts processing.
        /// </summary>
        public void SetData(Int16[] speedData, Int16[] rawData)
        {
            _deviceData = true;
            _dataManager.SetRuntimeRawData(speedData, rawData);
            Refresh();
        }

        #region Processing

        /// <summary>
        /// The engine reads the data manager's sector container, so SetDataPath must have run
        /// first; ReleaseSectorProcessing only unhooks events and keeps the reference.
        /// </summary>
        public void SetSectorProcessing(SectorProcessing sectorProcessing)
        {
            _processing = sectorProcessing;
            _processing.DataContainer = _dataManager.SectorDataContainer;
            SubscribeProcessingToEvents();
        }
        public void ReleaseSectorProcessing()
        {
            UnsubscribeProcessingFromEvents();
        }

        /// <summary>
        /// The refresh subscription is kept apart from the result subscriptions so the load
        /// handlers can remove and restore it on its own.
        /// </summary>
        private void SubscribeEventProcessingRefresh()
        {
            _processing.RefreshRequestEvent += Processing_RefreshRequestEvent;
        }

        private void UnsubscribeEventProcessingRefresh()
        {
            _processing.RefreshRequestEvent -= Processing_RefreshRequestEvent;
        }

        private void SubscribeProcessingToEvents()
        {
            if (_processing != null)
            {
                SubscribeEventProcessingRefresh();

                // The call above adds the refresh handler once, so the load handlers can remove
                // and restore that single copy.
                _processing.LinearSaftComputedEvent += Processing_LinearSaftComputedEvent;
                _processing.MatrixSaftComputedEvent += Processing_MatrixSaftComputedEvent;
            }
        }

        private void UnsubscribeProcessingFromEvents()
        {
            if (_processing != null)
            {
                UnsubscribeEventProcessingRefresh();

                _processing.LinearSaftComputedEvent -= Processing_LinearSaftComputedEvent;
                _processing.MatrixSaftComputedEvent -= Processing_MatrixSaftComputedEvent;
            }
        }

        #endregion

        private void Processing_RefreshRequestEvent()
        {
            Refresh();
        }

        #region Render - Default - Reconstruction

        /// <summary>
        /// With raw data, the busy indicator is shown and processing starts; the result comes back
        /// through the SAFT-computed events, which clear the busy state. Without raw data, views
        /// and figures are reset instead. Requires SetSectorProcessing to have run whenever raw
        /// data exists.
        /// </summary>
        protected void Refresh()
        {
            if (_dataManager.HasRawData)
            {
                if (ActivateBusy != null)
                    ActivateBusy(true, GuiResource.InfoProcessing);

                _processing.DoProcessingCurrent(ArrayMode.Mode,
                    _config.ConnectionConfiguration.ConfigurationType,
                    IsCrack);
            }
            else
                ClearData();
        }

        /// <summary>
        /// Linear and matrix results take the same path.
        /// </summary>
        private void Processing_LinearSaftComputedEvent()
        {
            Processing_SaftComputedEvent();
        }

        private void Processing_MatrixSaftComputedEvent()
        {
            Processing_SaftComputedEvent();
        }

        /// <summary>
        /// Steps: clear busy, show benchmark info once for device data, copy overflow, velocity and
        /// delay into the config, rebuild slices and screen data, update the Save and New buttons,
        /// then arm the screenshot timer that flushes the measurement.
        /// </summary>
        protected void Processing_SaftComputedEvent()
        {
            if (ActivateBusy != null)
                ActivateBusy(false, "");

            if (_deviceData)
            {
                _deviceData = false;
                ShowBenchmarkInfo();
            }

            _config.ProcessingOverflow.SetNewValue(_processing.Overflow);
            _config.ProcessingVelocity.SetNewValue(_processing.Velocity);
            _config.ProcessingDelay.SetNewValue(_processing.Delay);

            UpdateControllersData();

            _panelViewController.SetSaveEnabled(_dataManager.HasSaftData);
            _panelViewController.SetNewEnabled(!_dataManager.IsRuntime);

            StartScreenshotTimer();
        }

        /// <summary>
        /// Sizes are applied before the new screen data so slice and gate ranges already match when
        /// the main view receives it.
        /// </summary>
        protected void UpdateControllersData()
        {
            PropogateSizesToSliceGate();
            _mainViewController.SetSourceData(_dataManager.CreateScreenData());
        }

        /// <summary>
        /// Only when the benchmark setting is on: shows the timing container in a popup over the
        /// adorner layer, so SetAdornerLayer must have run.
        /// </summary>
        protected void ShowBenchmarkInfo()
        {
            if (!_config.Benchmark.State)
                return;

            var timeVM = new BenchmarkMessageViewModel(_config.TimeContainer);
            var adornerWindow = new AdornerPopupWindowHelper(_adorner);
            adornerWindow.ShowWindow(timeVM);

        }
        #endregion

        /// <summary>
        /// Null clears the displayed cursor amplitude and processing figures.
        /// </summary>
        protected void ResetReconstructionResult()
        {
            _config.CursorAmplitude.SetNewValue(null);
            _config.ProcessingOverflow.SetNewValue(null);
            _config.ProcessingVelocity.SetNewValue(null);
            _config.ProcessingDelay.SetNewValue(null);
        }

        /// <summary>
        /// Each call creates a new 700 ms timer with AutoReset off, so it fires once; the field
        /// points to the newest timer, and earlier ones still fire and dispose themselves in the
        /// Elapsed handler.
        /// </summary>
        protected void StartScreenshotTimer()
        {
            lock (_timerLocker)
            {
                _screenshotTimer = new Timer(700) { AutoReset = false };
                _screenshotTimer.Elapsed += ScreenshotTimer_Elapsed;
                _screenshotTimer.Start();
            }
        }

        /// <summary>
        /// Runs on a timer thread; the screenshot is taken through the main-thread invoker and
        /// captured into the local, which stays null when no invoker is subscribed. The second
        /// argument to FlushCurrentMeasurement is passed as true.
        /// </summary>
        private void ScreenshotTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Stream stream = null;
            InvokeActionInMainThread?.Invoke(() =>
            {
                stream = GetScreenshotMethod?.Invoke();
            });

            _dataManager?.FlushCurrentMeasurement(stream, true);

            _panelViewController.SetSaveEnabled(_dataManager.HasSaftData);
            _panelViewController.SetNewEnabled(!_dataManager.IsRuntime);

            // The timer is taken from sender so each instance cleans itself up; the field is
            // cleared only if it still refers to this timer, so a newer timer started meanwhile is
            // kept.
            lock (_timerLocker)
            {
                var timer = sender as Timer;
                if (timer != null)
                {
                    timer.Stop();
                    timer.Elapsed -= ScreenshotTimer_Elapsed;
                    timer.Dispose();
                    if (_screenshotTimer == timer)
                        _screenshotTimer = null;
                }
            }
        }


        #endregion

        #region ViewModate-Application/Shot - Events - Panel controller

        /// <summary>
        /// Every command reads _dataManager when it runs, not when it is created, so commands keep
        /// working after SetDataPath replaces the manager and do nothing before one exists.
        /// </summary>
        protected void RegisterPanelEventsAndCommands()
        {
            if (_panelViewController == null)
                return;

            _panelViewController.SelectMeasurementEvent += PanelController_SelectMeasurementEvent;

            _panelViewController.CommandSortName = new WPFShared.RelayCommand(() =>
            {
                if (_dataManager != null)
                    _dataManager.DoSortName();
            });

            _panelViewController.CommandSortDate = new WPFShared.RelayCommand(() =>
            {
                if (_dataManager != null)
                    _dataManager.DoSortDate();
            });

            _panelViewController.CommandDataSave = new WPFShared.RelayCommand(() =>
            {
                if (_dataManager != null)
                    _dataManager.DoDatasetSave();
            });

            _panelViewController.CommandDataRename = new WPFShared.RelayCommand(() =>
            {
                if (_dataManager != null)
                    _dataManager.DoDatasetRename();
            });

            _panelViewController.CommandDataShare = new WPFShared.RelayCommand(() =>
            {
                if (_dataManager != null)
                    _dataManager.DoDatasetShare();
            });

            _panelViewController.CommandDataDelete = new WPFShared.RelayCommand(() =>
            {
                if (_dataManager != null)
                    _dataManager.DoDatasetDelete();
            });

            _panelViewController.CommandDataNew = new WPFShared.RelayCommand(() =>
            {
                if (_dataManager != null)
                    _dataManager.DoDatasetNew();
            });

            _panelViewController.CommandDataDefault = new WPFShared.RelayCommand(() =>
            {
                if (_dataManager != null)
                    _dataManager.DoDatasetDefault();
            });
        }

        /// <summary>
        /// Setting the commands to null detaches the panel's buttons from this controller.
        /// </summary>
        protected void UnregisterPanelEventsAndCommands()
        {
            if (_panelViewController == null)
                return;

            _panelViewController.SelectMeasurementEvent -= PanelController_SelectMeasurementEvent;

            _panelViewController.CommandSortName = null;
            _panelViewController.CommandSortDate = null;
            _panelViewController.CommandDataSave = null;
            _panelViewController.CommandDataRename = null;
            _panelViewController.CommandDataShare = null;
            _panelViewController.CommandDataDelete = null;
            _panelViewController.CommandDataNew = null;
            _panelViewController.CommandDataDefault = null;
        }
        #endregion

        #region ViewModel-Application/Shot - Events - Data manager

        /// <summary>
        /// Shared by CreateDataManager and DisposeDataManager so a replaced manager loses exactly
        /// the handlers it was given.
        /// </summary>
        protected void RegisterDataManagerEvents(ShotDataManager dataManager)
        {
            if (dataManager == null)
                return;

            dataManager.EmptyDataEvent += DataManager_EmptyDataEvent;
            dataManager.OfflineDataEvent += DataManager_OfflineDataEvent;
            dataManager.DataListRefreshEvent += DataManager_DataListRefreshEvent;
            dataManager.DataPoolChangedEvent += DataManager_DataPoolChangedEvent;
            dataManager.DataDescriptionChanged += DataManager_DataDescriptionChanged;
            dataManager.DataBeginLoading += DataManager_BeginDataLoadEvent;
            dataManager.DataEndLoading += DataManager_EndDataLoadEvent;
        }

        protected void UnregisterDataManagerEvents(ShotDataManager dataManager)
        {
            if (dataManager == null)
                return;

            dataManager.EmptyDataEvent -= DataManager_EmptyDataEvent;
            dataManager.OfflineDataEvent -= DataManager_OfflineDataEvent;
            dataManager.DataListRefreshEvent -= DataManager_DataListRefreshEvent;
            dataManager.DataPoolChangedEvent -= DataManager_DataPoolChangedEvent;
            dataManager.DataDescriptionChanged -= DataManager_DataDescriptionChanged;
            dataManager.DataBeginLoading -= DataManager_BeginDataLoadEvent;
            dataManager.DataEndLoading -= DataManager_EndDataLoadEvent;
        }

        /// <summary>
        /// Activation only pushes the manager's sort type and both measurement lists to the panel;
        /// it needs both to exist.
        /// </summary>
        protected void ActivateDataManager()
        {
            DataManager_DataListRefreshEvent();
        }

        protected void DeactivateDataManager()
        {
            if (_dataManager != null)
                _dataManager.Deactivate();
        }

        /// <summary>
        /// The measurement id chosen in the panel goes straight to the data manager for loading.
        /// </summary>
        protected void PanelController_SelectMeasurementEvent(Int32 id)
        {
            _dataManager.SelectData(id);
        }

        /// <summary>
        /// While a load runs, refresh requests from the processing engine start no reprocessing;
        /// DataManager_EndDataLoadEvent performs one refresh and then restores the handler.
        /// </summary>
        protected void DataManager_BeginDataLoadEvent()
        {
            UnsubscribeEventProcessingRefresh();
            _mainViewController?.BeginDataLoading();
        }

        /// <summary>
        /// Stores the optional callback and hooks the finish handler, runs one refresh directly,
        /// then re-subscribes the refresh handler. A null callback still hooks the handler, which
        /// then invokes nothing.
        /// </summary>
        protected void DataManager_EndDataLoadEvent(Action onFinished = null)
        {
            _onProcessingFinished = onFinished;
            if (_processing != null)
                _processing.OnProcessingFinished += _processing_OnProcessingFinished;

            Processing_RefreshRequestEvent();
            SubscribeEventProcessingRefresh();
            _mainViewController?.EndDataLoading();
        }

        /// <summary>
        /// Unhooks itself first so the stored callback runs once per finished load.
        /// </summary>
        private void _processing_OnProcessingFinished()
        {
            if (_processing != null)
                _processing.OnProcessingFinished -= _processing_OnProcessingFinished;

            _onProcessingFinished?.Invoke();
        }

        /// <summary>
        /// Resets all views and figures, then sets the Save and New buttons from the manager's
        /// state.
        /// </summary>
        protected void DataManager_EmptyDataEvent()
        {
            ClearData();
            
            _panelViewController.SetSaveEnabled(_dataManager.HasSaftData);
            _panelViewController.SetNewEnabled(!_dataManager.IsRuntime);
        }

        /// <summary>
        /// Marks the main view offline and rebuilds slices and screen data from the data manager
        /// without running processing.
        /// </summary>
        protected void DataManager_OfflineDataEvent()
        {
            _mainViewController.IsOffline = true;
            UpdateControllersData();

            _panelViewController.SetSaveEnabled(_dataManager.HasSaftData);
            _panelViewController.SetNewEnabled(!_dataManager.IsRuntime);
        }

        /// <summary>
        /// Pushes the sort type and the active and passive measurement lists to the panel.
        /// </summary>
        private void DataManager_DataListRefreshEvent()
        {
            _panelViewController.SetDataLists(_dataManager.SortType, _dataManager.MeasurementsActive, _dataManager.MeasurementsPassive);
        }

        /// <summary>
        /// When the result carries an item, the reporting sub-path follows its name; the panel list
        /// is updated either way, even for a null result.
        /// </summary>
        protected void DataManager_DataPoolChangedEvent(DataOperationResult obj)
        {
            if (obj?.DataItem != null)
                ReportingController?.SetSubPath(obj.DataItem.DataName);

            _panelViewController.UpdateDataList(obj);
        }

        /// <summary>
        /// The reporting sub-path follows the changed item's name, or receives null when no item is
        /// given.
        /// </summary>
        protected void DataManager_DataDescriptionChanged(DataItemModel obj)
        {
            ReportingController?.SetSubPath(obj?.DataName);
        }
        #endregion
    }
}
