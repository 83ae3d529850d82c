/*
 * Coordinates the desktop application around one ParameterConfig, a set of mode controllers and a
 * communication engine that talks to the paired devices. Init builds licensing features and
 * parameters, brings up the access point on a background task, creates the mode controllers and
 * then starts the engine on a worker task; Start then applies the saved window layout, starts the
 * connection and battery timers, selects the active mode controller and makes the first connection
 * attempt. Parameter-change events on the config become messages pushed to the engine, and engine
 * events flow back into the config, the mode controllers, the debug saver and the pub/sub channel
 * helper. Code that touches _model does nothing until CreateViewModel has run. Dispose saves
 * settings, stops the engine and waits for its worker, then disposes controllers, timers and the
 * access point.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Media;
using System.Windows;
using System.Windows.Media;
using DataManagement;
using DebugDataController;
using MiraNeoDesktop.Helpers;
using MiraNeoDesktop.Properties;
using MiraNeoDiagnostics;
using MiraNeoInterfaces;
using MiraNeoParameters;
using MiraNeoPopupControls;
using ReportingEngine;
using LicensingEngine;
using PubSub;
using WPFShared;
using ControlAdornerLayer;
using MiraNeoAscanMode;
using MiraNeoEnergyBoostongProcessing;
using CommunicationShared;
using MiraNeoGuiBasic;
using MiraNeoSectorProcessing;
using MiraNeoSetupMode;
using MiraNeoShotMode;
using MiraNeoMapMode;
using MiraNeoExperimentalMode;
using DataCaseEnum = DebugDataController.EmulatorDataLoader.DataCaseEnum;

namespace MiraNeoDesktop
{
  /// <summary>
  /// Most state is protected and CreateControllers, PairDeviceThreadStart and
  /// GetCurrentMeasuringState are virtual, so a derived class can replace controller creation,
  /// engine start-up or the measuring-state mapping while reusing the rest of the wiring.
  /// </summary>
  public class MainController
  {
    /// <summary>
    /// The host must subscribe a UI-thread dispatcher here before any controller tries to marshal
    /// work, because every controller built by ControllersCreator and the diagnostics controller
    /// receive RiseInvokeActionInMainThread as their marshaller.
    /// </summary>
    public event Action<Action> InvokeActionInMainThread;
    /// <summary>
    /// Forwards an action to the subscribed dispatcher; with no subscriber it throws
    /// NullReferenceException, so a missing dispatcher surfaces as an exception at the first
    /// marshalled call rather than as a silently dropped action.
    /// </summary>
    protected void RiseInvokeActionInMainThread(Action actionToExecuteInMainThread)
    {
      if (InvokeActionInMainThread == null)
      {
        throw new NullReferenceException("No UI thread action invoker assigned");
      }
      InvokeActionInMainThread(actionToExecuteInMainThread);
    }

    /// <summary>
    /// The process-wide default hub; the access-point status subscription, the diagnostics
    /// controller, the channel helper, the connector helpers and the linear/matrix save
    /// publications all go through this same instance.
    /// </summary>
    protected Hub _pubSubHub = Hub.Default;

    /// <summary>
    /// Assigned inside the background task started by InitAccessPointAsync, so it is null until
    /// that task has run; most callers guard with a null check or the null-conditional operator.
    /// </summary>
    protected AccessPoint _accessPoint;

    /// <summary>
    /// Created in InitDebugDataSaver after the mode controllers exist, and disposed early in
    /// Dispose before the engine is stopped.
    /// </summary>
    protected DebugDataController.DebugDataController _debugDataController;

    protected WindowSettingsManager _windowSettingsManager;

    /// <summary>
    /// Rebuilt from the config's data folder whenever that folder changes; mode controllers are
    /// then given fresh paths from the new instance.
    /// </summary>
    protected DataFileSystemHelper _dataPathHelper;

    /// <summary>
    /// Created with the object so it can be handed to every controller in CreateControllers before
    /// the view exists; the screenshot helper is attached to it only when the view reports its
    /// control as loaded.
    /// </summary>
    protected ReportingControllerViewHelper _reportingHelper = new ReportingControllerViewHelper();

    private LicensingEngine.LicensingEngine _licensingEngine;
    /// <summary>
    /// Receives engine events as channel data; it is created at the end of CreateControllers, which
    /// in Init runs before the engine is started, so engine handlers that call it directly find it
    /// in place.
    /// </summary>
    protected ChannelsPubSubHelper _channelsPubSubHelper;
    protected DiagnosticsController _diagnosticsController;
    /// <summary>
    /// Raises BatteryLevelWarning from the config's battery info; started in CreateControllers and
    /// detached in Dispose.
    /// </summary>
    protected BatteryUnderloadWatcher _batteryUnderloadWatcher;
    protected SetupController _setupController;
    protected MiraNeoAscanMode.AscanController _ascanCntroller;
    protected BscanController _bscanController;
    protected CrackController _crackController;
    protected MapController _mapController;
    protected MetrologyController _metrologyController;
    protected ExperimentalController _expController;
    protected ArraySelfcheckController _arraySelfcheckController;

    /// <summary>
    /// Whichever sector-scan controller (B-scan, map or crack) currently holds _processing; linear
    /// and matrix data from the engine and debug measurements are delivered to it.
    /// </summary>
    protected ISectorScanOperations _sectorScanProcessingOperations;
    /// <summary>
    /// Set together with _currentMeasuringModeController for every known mode; this view supplies
    /// the panels shown by SetMainViewControls, while the other receives SetAsActive and
    /// SetAsPassive.
    /// </summary>
    protected IViewModelsController _currentViewModelsController;
    private IMiraDesktopController _currentMeasuringModeController;
    /// <summary>
    /// One processing instance shared by the sector-scan controllers;
    /// SwitchSectorProcessingToController releases it from the previous holder before giving it to
    /// the next, so only one controller holds it at a time.
    /// </summary>
    protected SectorProcessing _processing;

    /// <summary>
    /// Created only when the view raises LoadedCommand; GetScreenshotMethod dereferences it, so
    /// screenshots require that the view has loaded.
    /// </summary>
    protected ScreenshotHelper _screenshotSaver;

    /// <summary>
    /// Created in CreateViewModel and shared with every mode controller; all popup windows opened
    /// here (battery, warnings, expert state) are shown on it.
    /// </summary>
    protected AdornerLayerController _adorner;
    protected MainViewModel _model;
    protected ModeTabsViewModel _modeTabsVM;
    protected BatteryViewModel _batteryVM;

    /// <summary>
    /// Starts from the Developer licence feature and is flipped each time the setup controller
    /// raises SwitchExpertEvent; it also selects the battery popup flavour.
    /// </summary>
    protected bool IsExpert;

    /// <summary>
    /// Signalled by PairDeviceThreadStart once the engine worker has been queued;
    /// StartCommunicationPair blocks on it.
    /// </summary>
    protected AutoResetEvent _communicationPairWaitHandle;  ///> Жидание 
    /// <summary>
    /// Static, so one engine is shared by all instances of this class; it is created on the worker
    /// thread, which is why handlers and parameter pushers use the null-conditional operator and
    /// simply skip while it is absent.
    /// </summary>
    protected static MiraNeoCommunicationEngine _CommunicationPairEngine;  ///> Двигатель
    /// <summary>
    /// Set by the continuation in PairDeviceThreadStart when the engine worker ends, whether
    /// normally or by exception; FinishCommunicationPair waits on it after disposing the engine,
    /// and because it is auto-reset a single set releases a single wait.
    /// </summary>
    protected AutoResetEvent _communicationEngineFinishedWaitHandler = new AutoResetEvent(false);  ///> Жидание

    /// <summary>
    /// Polls battery info every 2000 ms while a device connection is up; it is started on connect
    /// and stopped on disconnect.
    /// </summary>
    private TimerHelper _batteryTimer;
    /// <summary>
    /// Re-armed after each failed connection attempt or network loss; its tick calls
    /// AttemptConnectToDevices after 5000 ms.
    /// </summary>
    private TimerHelper _connectionTimer;

    /// <summary>
    /// Central parameter store created in CreateParameters; nearly every handler in this class
    /// reads from it and most parameter changes are subscribed to there.
    /// </summary>
    protected ParameterConfig _config;

    /// <summary>
    /// Nullable so the first call to SwitchMeasuringModeController always performs a switch;
    /// afterwards it holds the last applied mode so repeated requests for the same mode are
    /// skipped.
    /// </summary>
    private MainViewModeEnum? _currentMainViewMode;
    #region Main initialization and exit

    /// <summary>
    /// The order of steps carries dependencies: licensing precedes parameters because
    /// CreateParameters copies the features container, parameters precede the access point because
    /// its pinger depends on the configured access-point type, and the engine starts last so
    /// controllers and the channel helper exist before its events arrive.
    /// </summary>
    public async Task Init()
    {
      _licensingEngine = new LicensingEngineBootStrapperMiraNeoDesktop().GetLicensingEngine();

      InitWindowSettingsManager();

      CreateParameters();
      SetInitialExpertState();

      // Access point creation and initialization run on the thread pool while the data path helper
      // is built on the calling thread.
      Task tAccessPoint = InitAccessPointAsync();

      InitDataPathHelper();
      // Blocks the calling thread until _accessPoint is assigned and initialized, because
      // StartAccessPoint dereferences it; a fault in the background task is rethrown here wrapped
      // in AggregateException.
      tAccessPoint.Wait();
      // Reuses the variable for the access-point start task, which is waited on again before the
      // engine starts.
      tAccessPoint = StartAccessPoint();

      // Needs _accessPoint already assigned, because controller creation pushes the current
      // access-point status into the setup controller.
      await CreateControllers();
      // Runs after the controllers so the debug saver is configured from the finished parameter
      // set, including the current device configuration type.
      InitDebugDataSaver();
      // Makes sure the hotspot start, and any reset of the turned-on flag after an error, has
      // completed before the engine is started.
      tAccessPoint.Wait();
      // Returns once the engine worker has been queued, not when the engine has finished starting.
      StartCommunicationPair();
    }

    /// <summary>
    /// The inner lambda stores the created access point in the field and returns it; the
    /// continuation always runs and reads the Result, so an exception from creation is rethrown
    /// there and ends up in the task that Init waits on.
    /// </summary>
    private Task InitAccessPointAsync()
    {
      return Task.Run(async () =>
      {
        var accessPoint = await CreateAccessPointController();
        return _accessPoint = accessPoint;
      })
          .ContinueWith(tt =>
          {
            AccessPoint accessPoint = tt.Result;
            if (accessPoint != null)
            {
              Trace.TraceInformation("Access point created. Initializing it.");
              // Handlers are attached before Init so that any device list or status change raised
              // during initialization already reaches this class.
              accessPoint.DevicesDescriptionsChanged += AccessPointController_DevicesDescriptionsChanged;
              accessPoint.APStatusChanged += OnAccessPointStatusChanged;
              accessPoint.Init();
              Trace.TraceInformation("Access point init finished.");
            }
            else
        Trace.TraceWarning("Access point is NULL!");
          });
    }

    /// <summary>
    /// First raises WiFiParametersChanged with the current SSID and password, then starts the
    /// hotspot only when the config says it should be on; any non-empty error string from the start
    /// clears that flag, so the flag reflects whether a start succeeded.
    /// </summary>
    private async Task StartAccessPoint()
    {
      SetupController_WiFiParametersChanged();
      if (_config.SSIDParameters.IsAccessPointTurnedOn)
      {
        var error = await _accessPoint.StartAccessPoint();
        if (!string.IsNullOrEmpty(error))
        {
          _config.SSIDParameters.IsAccessPointTurnedOn = false;
        }
      }
    }

    /// <summary>
    /// Performs teardown in dependency order: saves window settings while _model exists, saves
    /// parameters, stops the engine and waits for its worker before disposing the mode controllers
    /// that its events feed, and releases the timers and access point after that.
    /// </summary>
    public void Dispose()
    {
      if (_channelsPubSubHelper != null)
      {
        _channelsPubSubHelper.Dispose();
      }

      Trace.WriteLine("Disposing debug data saving");
      if (_debugDataController != null)
      {
        _debugDataController.Dispose();
      }

      Trace.WriteLine("Save window settings");
      SaveWindowSettings();

      if (_config != null)
      {
        // Detached before the save so the config no longer routes device-description refreshes to
        // the access point, which is disposed later in this method.
        _config.RefreshDeviceDescriptions -= _config_RefreshDeviceDescriptions;

        _config.SaveAppParameters();
        _config.SaveMeasurementParameters();
      }

      if (_batteryUnderloadWatcher != null)
      {
        _batteryUnderloadWatcher.BatteryLevelWarning -= BatteryUnderloadWatcher_BatteryLevelWarning;
      }

      if (_batteryVM != null)
      {
        _batteryVM.Dispose();
      }

      // Blocks until the engine worker has ended; most engine handlers are detached inside, so
      // data events stop reaching the controllers disposed below.
      FinishCommunicationPair();

      if (_bscanController != null)
      {
        // Clearing the screenshot delegates drops the controllers' references to this object's
        // screenshot method before they are disposed.
        _bscanController.GetScreenshotMethod = null;
      }
      if (_crackController != null)
      {
        _crackController.GetScreenshotMethod = null;
      }
      if (_mapController != null)
      {
        _mapController.GetScreenshotMethod = null;
      }

      if (_setupController != null)
      {
        // If SetupController raises its Disposing event here, SetupController_Disposing detaches
        // all setup handlers of this class.
        _setupController.Dispose();
      }
      if (_ascanCntroller != null)
      {
        _ascanCntroller.Dispose();
      }
      if (_metrologyController != null)
      {
        _metrologyController.Dispose();
      }
      if (_bscanController != null)
      {
        _bscanController.Dispose();
      }
      if (_crackController != null)
      {
        _crackController.Dispose();
      }
      if (_mapController != null)
      {
        _mapController.Dispose();
      }
      if (_expController != null)
      {
        _expController.Dispose();
      }
      if (_arraySelfcheckController != null)
      {
        _arraySelfcheckController.Dispose();
      }
      if (_processing != null)
      {
        _processing.Dispose();
      }

      if (_connectionTimer != null)
      {
        // Each timer handler is detached before disposal so no late tick calls back into this
        // object.
        _connectionTimer.TimerEvent -= AttemptConnectToDevices;
        _connectionTimer.Dispose();
      }

      if (_batteryTimer != null)
      {
        _batteryTimer.TimerEvent -= BatteryTimer_TimerEvent;
        _batteryTimer.Dispose();
      }

      if (_accessPoint != null)
      {
        // Handlers are removed before Dispose so no device list or status change raised during
        // shutdown reaches the controllers, which have already been disposed.
        _accessPoint.DevicesDescriptionsChanged -= AccessPointController_DevicesDescriptionsChanged;
        _accessPoint.APStatusChanged -= OnAccessPointStatusChanged;
        _accessPoint.Dispose();
      }

      if (_diagnosticsController != null)
      {
        _diagnosticsController.Dispose();
      }

      Trace.WriteLine("MainController.Dispose finished");
    }
    /// <summary>
    /// Handler for the setup controller's Disposing event; logs the type and removes every setup
    /// handler of this class, including this one.
    /// </summary>
    private void SetupController_Disposing(IMiraDesktopController controller)
    {
      Trace.TraceInformation($"Disposing controller {controller?.GetType()}");
      UnsubscribeSetupControllerFromEvents();
    }

    /// <summary>
    /// Switches for logging and saving are read from the user settings; after Init the debug saver
    /// is told which device configuration type is active so saved data can be labelled by
    /// configuration.
    /// </summary>
    protected void InitDebugDataSaver()
    {
      _debugDataController = new DebugDataController.DebugDataController
      {
        DebugFolder = Settings.Default.DebugPath,
        DoLogAscan = Settings.Default.DoLogAscan,
        DoSaveApplicationData = Settings.Default.DoSaveApplicationData,
        DoSaveRawData = Settings.Default.DoSaveRawData,
        DoSaveSortedData = Settings.Default.DoSaveSortedData
      };

      _debugDataController.Init();

      SetDebugControllerConnectionConfiguration();
    }
    #endregion

    #region Start application

    /// <summary>
    /// The first part runs on the thread pool: it pushes debug-button visibility and expert state,
    /// lets the three scan controllers check their data, loads the window layout, creates the
    /// timers and selects the mode controller. View models are then assigned after the await, and
    /// the first connection attempt runs on the pool again.
    /// </summary>
    public async Task Start()
    {
      await Task.Run(() =>
            {
              DebugMeasurement_ParameterChangedEvent();
              SetExpertState();

              // Only the B-scan, crack and map controllers are asked to check their data at start.
              _bscanController?.CheckData();
              _crackController?.CheckData();
              _mapController?.CheckData();

              LoadWindowSettings();

              InitializeConnectionTimer();
              InitializeBatteryTimer();

              SwitchMeasuringModeController();
            });

      // Runs after the mode controller has been selected, so the panels shown belong to the
      // current mode; it runs on the context that awaited Start.
      SetMainViewControls();
      await Task.Run(() =>
                     {
                       // A failed first attempt re-arms the connection timer, which then retries
                       // every 5000 ms until a connection succeeds.
                       AttemptConnectToDevices();
                     });
    }

    #endregion

    #region Save/Load window settings

    protected void InitWindowSettingsManager()
    {
      _windowSettingsManager = new WindowSettingsManager();
    }

    /// <summary>
    /// Does nothing before the view model exists. Size values are cast to int and so truncated,
    /// e.g. a width of 1280.6 is saved as 1280; the window state enum is stored as its integer
    /// value.
    /// </summary>
    protected void SaveWindowSettings()
    {

      if (_model == null)
      {
        return;
      }

      var windowSettings = new WindowSettings
      {
        window_state = (int)_model.WinState,
        window_width = (int)_model.WinWidth,
        window_height = (int)_model.WinHeight
      };

      _windowSettingsManager.SaveParameters(windowSettings);
    }

    /// <summary>
    /// Reverses SaveWindowSettings: the stored integer state is cast back to WindowState and the
    /// integer sizes become the view model's width and height.
    /// </summary>
    protected void LoadWindowSettings()
    {
      if (_model == null)
      {
        return;
      }

      var settings = _windowSettingsManager.LoadParameters();
      _model.WinState = (WindowState)settings.window_state;
      _model.WinWidth = settings.window_width;
      _model.WinHeight = settings.window_height;
    }

    #endregion

    #region Create controllers

    /// <summary>
    /// Built from the config's current data folder path; every path later handed to the controllers
    /// is derived from this instance.
    /// </summary>
    protected void InitDataPathHelper()
    {
      _dataPathHelper = new DataFileSystemHelper(_config.DataFolder.Path);
    }

    /// <summary>
    /// Initializes sector processing first, then creates each controller on the thread pool in
    /// sequence; the selfcheck controller must precede the setup controller because the setup
    /// controller receives the selfcheck view model. Pub/sub subscription, diagnostics, the battery
    /// watcher and the channel helper are set up after all controllers exist.
    /// </summary>
    protected virtual async Task CreateControllers()
    {
      var controllersCreator = new ControllersCreator
      {
        InvokeActionInMainThread = RiseInvokeActionInMainThread,
        ReportingController = _reportingHelper,
        ActivateBusy = ActivateBusy,
      };

      _processing = new SectorProcessing(_config);
      // Maps the processing busy signal onto the main busy overlay: true shows the loading text,
      // false hides the overlay and clears the message.
      _processing.ShowBusy += (b) =>
      {
        if (b)
        {
          ActivateBusy(true, GuiTranslation.Languages.GuiResource.InfoLoading);
        }
        else
        {
          ActivateBusy(false, string.Empty);
        }
      };

      // Awaited before any controller is created, so the processing instance is ready before a
      // sector-scan controller can be handed it.
      await controllersCreator.InitSectorProcessing(_processing);

      
      // Each await finishes one controller's Initialize and SetDataPath before the next is
      // started, so initializations never overlap; a failure in any of them propagates out of
      // CreateControllers.
      _ascanCntroller = await controllersCreator.CreateController<AscanController>(_config, _dataPathHelper.GetAscanPath());
      _metrologyController = await controllersCreator.CreateController<MetrologyController>(_config, _dataPathHelper.GetMetrologyPath());
      _bscanController = await controllersCreator.CreateController<BscanController>(_config, _dataPathHelper.BaseDataPath);
      _crackController = await controllersCreator.CreateController<CrackController>(_config, _dataPathHelper.BaseDataPath);
      _mapController = await controllersCreator.CreateController<MapController>(_config, _dataPathHelper.BaseDataPath);
      _arraySelfcheckController = await controllersCreator.CreateArraySelfcheckController(_dataPathHelper.GetSelfcheckPath());
      // The setup controller is created on the calling thread, not on the thread pool, and needs
      // the selfcheck view model that exists only after the previous await.
      _setupController = controllersCreator.CreateSetupController(_config, _arraySelfcheckController.MainViewModel);
      if (_accessPoint != null)
      {
        // Status changes raised before the setup controller existed were dropped by the
        // null-conditional call in OnAccessPointStatusChanged, so the current status is pushed
        // once here to sync the Wi-Fi direct indicator.
        OnAccessPointStatusChanged(_accessPoint.GetAccessPointStatus());
      }
      // Starts a device scan right away; the handler is async void, so it returns at its first
      // await and the scan completes in the background.
      SetupController_ScanRequestEvent();
      SubscribeSetupControllerToEvents();

      // The three experimental data paths are joined into one string with '#' separators, e.g.
      // paths A, B and C become "A#B#C", which the experimental controller receives as its single
      // data path.
      string dataPath = _dataPathHelper.GetFlatwavePath() + "#" + _dataPathHelper.GetChirpPath() + "#" + _dataPathHelper.GetLausPath();
      _expController = await controllersCreator.CreateController<ExperimentalController>(_config, dataPath);
      SubscribeExperimentalControllerToEvents();

      // Only the B-scan, crack and map controllers are given the screenshot source.
      _bscanController.GetScreenshotMethod = GetScreenshotMethod;
      _crackController.GetScreenshotMethod = GetScreenshotMethod;
      _mapController.GetScreenshotMethod = GetScreenshotMethod;

      SubscribeToPubSubEvents();

      _diagnosticsController = new DiagnosticsController(_pubSubHub);
      _diagnosticsController.InvokeActionInMainThread = RiseInvokeActionInMainThread;
      _diagnosticsController.Init();

      // The watcher reads the config's battery info and connection configuration; its warning
      // handler ignores which device is low and shows one generic message.
      _batteryUnderloadWatcher = new BatteryUnderloadWatcher(_config.BatteryInfo, _config.ConnectionConfiguration);
      _batteryUnderloadWatcher.BatteryLevelWarning += BatteryUnderloadWatcher_BatteryLevelWarning;
      _batteryUnderloadWatcher.Start();

      // Created last; once StartChannel has run, engine handlers forward their events through this
      // helper.
      _channelsPubSubHelper = new ChannelsPubSubHelper(_pubSubHub);
      _channelsPubSubHelper.StartChannel();
    }

    /// <summary>
    /// Version of the assembly containing MainController, rendered by Version.ToString.
    /// </summary>
    protected static string GetAssemblyVersion()
    {
      return typeof(MainController).Assembly.GetName().Version.ToString();
    }

    protected static string GetAppVersion()
    {
      return GetAssemblyVersion();
    }

    /// <summary>
    /// Returns a fixed version string; it is passed to the setup controller as the development
    /// version and used as the minimum supported firmware version.
    /// </summary>
    protected static string GetDevVersion()
    {
	    return "3.25.3";
    }

    protected static string GetShortAppVersion()
    {
      var versions = GetAssemblyVersion().Split('.');
      return versions[0] + "." + versions[1] + "." + versions[2];
    }

    /// <summary>
    /// Registers this object as the subscriber; the only message handled is the access-point status
    /// event.
    /// </summary>
    protected void SubscribeToPubSubEvents()
    {
      _pubSubHub.Subscribe<EventAccessPointStatus>(this, OnEventAccessPointStatus);
    }

    /// <summary>
    /// A null event compares unequal to FirmwareExpired through the null-conditional access and is
    /// ignored; only the expired status produces a warning, formatted with the minimum supported
    /// firmware version.
    /// </summary>
    private void OnEventAccessPointStatus(EventAccessPointStatus eventAccessPointStatus)
    {
      if (eventAccessPointStatus?.IsValid == EDeviceValidStatus.FirmwareExpired)
      {
        ShowWarningMessage(
                           string.Format(GuiTranslation.Languages.GuiResource.MessageFirmwareExpired,
                                         GetSupportedFirmwareVersion()));
      }
    }

    /// <summary>
    /// Both flags are ignored, so a low battery on master, slave or both produces the same message.
    /// </summary>
    protected void BatteryUnderloadWatcher_BatteryLevelWarning(bool warningMaster, bool warningSlave)
    {
      ShowWarningMessage(GuiTranslation.Languages.GuiResource.MessageDeviceBatteryIsLow);
    }

    /// <summary>
    /// A change of the Laus function re-pushes the measuring state, because the experimental state
    /// code depends on the experimental controller's IsTFM and IsPlain flags.
    /// </summary>
    protected void SubscribeExperimentalControllerToEvents()
    {
      _expController.LausFunctionChangedEvent += () => MeasuringState_ParameterChangedEvent();
    }

    /// <summary>
    /// Must stay in step with UnsubscribeSetupControllerFromEvents, which removes exactly these
    /// handlers; a handler added here but not there would keep this class attached to a disposed
    /// setup controller.
    /// </summary>
    protected void SubscribeSetupControllerToEvents()
    {
      if (_setupController != null)
      {
        _setupController.SwitchExpertEvent += SetupController_SwitchExpertEvent;
        _setupController.ReconnectRequestEvent += SetupController_ReconnectRequestEvent;
        _setupController.ScanRequestEvent += SetupController_ScanRequestEvent;
        _setupController.SwitchWiFiDirectConnection += SetupController_SwitchWiFiDirectConnection;
        _setupController.ShowIdentEvent += SetupController_ShowIdentEvent;
        _setupController.StartSelfcheckEvent += SetupController_StartSelfcheckEvent;
        _setupController.ExitSelfcheckEvent += SetupController_ExitSelfcheckEvent;

        _setupController.StartLedTestEvent += SetupController_StartLedTestEvent;
        _setupController.ExitLedTestEvent += SetupController_ExitLedTestEvent;
        _setupController.ApplyLedMaskEvent += SetupController_ApplyLedMaskEvent;
        _setupController.DiagnosticInfoEvent += SetupController_DiagnosticInfoEvent;
        _setupController.Disposing += SetupController_Disposing;
      }
    }

    private void UnsubscribeSetupControllerFromEvents()
    {
      if (_setupController != null)
      {
        _setupController.SwitchExpertEvent -= SetupController_SwitchExpertEvent;
        _setupController.ReconnectRequestEvent -= SetupController_ReconnectRequestEvent;
        _setupController.ScanRequestEvent -= SetupController_ScanRequestEvent;
        _setupController.SwitchWiFiDirectConnection -= SetupController_SwitchWiFiDirectConnection;
        _setupController.ShowIdentEvent -= SetupController_ShowIdentEvent;
        _setupController.StartSelfcheckEvent -= SetupController_StartSelfcheckEvent;
        _setupController.ExitSelfcheckEvent -= SetupController_ExitSelfcheckEvent;

        _setupController.StartLedTestEvent -= SetupController_StartLedTestEvent;
        _setupController.ExitLedTestEvent -= SetupController_ExitLedTestEvent;
        _setupController.ApplyLedMaskEvent -= SetupController_ApplyLedMaskEvent;
        _setupController.DiagnosticInfoEvent -= SetupController_DiagnosticInfoEvent;
        _setupController.Disposing -= SetupController_Disposing;
      }
    }


    /// <summary>
    /// A WIFI access-point type gets a pinger with its default setup; any other type gets one built
    /// from the configured subnet. The pinger is wrapped in a new AccessPoint whose initialization
    /// happens later in InitAccessPointAsync.
    /// </summary>
    private async Task<AccessPoint> CreateAccessPointController()
    {
      IDevicesPinger devicesPinger;
      if (_config.AccessPointType.APType == AccessPointTypeEnum.WIFI)
      {
        devicesPinger = new DevicesPingerHotspot();
      }
      else
      {
        devicesPinger = new DevicesPingerHotspot(_config.AccessPointSubnet.Subnet);
      }

      AccessPoint accessPoint = null;

      if (devicesPinger != null)
      {
        accessPoint = new AccessPoint
        {
          DevicesPinger = devicesPinger
        };
      }

      return accessPoint;
    }

    
    /// <summary>
    /// Reduces the status to on or off for the setup view; before the setup controller exists the
    /// call is skipped.
    /// </summary>
    protected void OnAccessPointStatusChanged(AccessPointStatus obj)
    {
      _setupController?.SetWiFiDirectStatus(obj == AccessPointStatus.On);
    }

    /// <summary>
    /// A new device list updates both the setup view's list and the config's master/slave selection
    /// from the same descriptions.
    /// </summary>
    private void AccessPointController_DevicesDescriptionsChanged(List<DeviceDescription> list)
    {
      _setupController?.SetDeviceList(list);
      _config?.RefreshMasterSlaveFromDescriptions(list);
    }
    #endregion

    #region Create view model

    /// <summary>
    /// Requires _config, because the tab and battery view models are built from it. The shared
    /// adorner layer is given to every mode controller that exists, and the main view model's
    /// commands route back into this class for screenshots, sizing and debug measurements.
    /// </summary>
    public ViewModelBase CreateViewModel()
    {
      _modeTabsVM = new ModeTabsViewModel(_config.MainViewMode, _config.ConnectionConfiguration, _config.FeaturesContainer);
      _batteryVM =
             new BatteryViewModel(_config)
             {
               CommandShowBattery = new RelayCommand(DoShowBattery)
             };


      _adorner = new AdornerLayerController();
      _setupController?.SetAdornerLayer(_adorner);
      _ascanCntroller?.SetAdornerLayer(_adorner);
      _metrologyController?.SetAdornerLayer(_adorner);
      _bscanController?.SetAdornerLayer(_adorner);
      _crackController?.SetAdornerLayer(_adorner);
      _mapController?.SetAdornerLayer(_adorner);
      _expController?.SetAdornerLayer(_adorner);
      _model = new MainViewModel
      {
        AppVersion = GetShortAppVersion(),
        LoadedCommand = new RelayCommand<Visual>(OnControlForScreenshotLoaded),
        CommandSizeLoadedView = new RelayCommand<Size>(DoSizeChangedView),
        CommandSizeChangedView = new RelayCommand<SizeChangedEventArgs>(DoSizeChangedView),
        CommandDoMeasurement = new RelayCommand(DoDebugMeasurement),
        AdornerLayerVM = _adorner.ViewModel,
        BatteryVM = _batteryVM,
        ModeTabsVM = _modeTabsVM
      };
      return _model;
    }

    /// <summary>
    /// Invoked by the view once its target control is loaded; from then on GetScreenshotMethod and
    /// the reporting helper can capture that control.
    /// </summary>
    protected void OnControlForScreenshotLoaded(Visual controlForScreenshot)
    {
      _screenshotSaver = new ScreenshotHelper(controlForScreenshot);
      _reportingHelper.SetScreenshotSaver(_screenshotSaver);
    }

    /// <summary>
    /// Reduces a size-change event to its new size so loaded and changed sizes share one handler.
    /// </summary>
    protected void DoSizeChangedView(SizeChangedEventArgs args)
    {
      DoSizeChangedView(args.NewSize);
    }

    protected void DoSizeChangedView(Size size)
    {
      var width = size.Width;
      var height = size.Height;
    }

    /// <summary>
    /// With no current mode controller all four panels are cleared; otherwise each panel is taken
    /// from the controller's matching view model.
    /// </summary>
    protected void SetMainViewControls()
    {
      if (_model == null)
      {
        return;
      }

      if (_currentViewModelsController == null)
      {
        _model.InfoVM = null;
        _model.MiddleViewControlVM = null;
        _model.RightPanelControlVM = null;
        _model.MenuVM = null;

        return;
      }

      _model.InfoVM = _currentViewModelsController.InfoViewModel;
      _model.MiddleViewControlVM = _currentViewModelsController.MainViewModel;
      _model.RightPanelControlVM = _currentViewModelsController.PanelViewModel;
      _model.MenuVM = _currentViewModelsController.SubMenuViewModel;
    }
    #endregion

    #region Busy

    /// <summary>
    /// Ignored until CreateViewModel has created the main view model; passing false with an empty
    /// message is how every handler here hides the overlay.
    /// </summary>
    public void ActivateBusy(bool bActivate, string message)
    {
      if (_model == null)
      {
        return;
      }
      _model.MessageBusy = message;
      _model.IsGuiBusy = bActivate;
    }
    #endregion

    #region Battery

    /// <summary>
    /// Expert mode selects the expert battery view model, otherwise the user one; the using block
    /// spans the await, so the view model is disposed only after the popup has closed.
    /// </summary>
    protected async void DoShowBattery()
    {
      BatteryInfoViewModel vm;
      if (!IsExpert)
      {
        vm = new BatteryInfoViewModel_UserMode(_config.ConnectionConfiguration, _config.BatteryInfo);
      }
      else
      {
        vm = new BatteryInfoViewModel_ExpertMode(_config.ConnectionConfiguration, _config.BatteryInfo);
      }
      using (vm)
      {
        var popupWindowHelper = new AdornerPopupWindowHelper { Adorner = _adorner };

        await popupWindowHelper.ShowWindowAsync(vm);
      }
    }    

    #endregion

    #region Expert mode

    /// <summary>
    /// Expert mode at start-up depends solely on whether the licence grants the Developer feature.
    /// </summary>
    protected void SetInitialExpertState()
    {
      IsExpert = _config.FeaturesContainer.HasFeature(FeatureType.Developer);
    }

    /// <summary>
    /// Flips the flag, pushes it to the controllers and then announces the new state in a popup.
    /// </summary>
    private void SetupController_SwitchExpertEvent()
    {
      IsExpert = !IsExpert;
      SetExpertState();
      ShowExpertState();
    }

    /// <summary>
    /// Only the setup, A-scan, metrology, B-scan, crack and map controllers are told the expert
    /// state; the experimental and selfcheck controllers are not.
    /// </summary>
    protected void SetExpertState()
    {
      _setupController?.SetExpert(IsExpert);
      _ascanCntroller?.SetExpert(IsExpert);
      _metrologyController?.SetExpert(IsExpert);
      _bscanController?.SetExpert(IsExpert);
      _crackController?.SetExpert(IsExpert);
      _mapController?.SetExpert(IsExpert);
    }

    /// <summary>
    /// Chooses the activated or deactivated message from the already flipped flag and shows it on
    /// the adorner layer.
    /// </summary>
    protected void ShowExpertState()
    {
      var mes =
        IsExpert ? GuiTranslation.Languages.GuiResource.MessageExpertActivated : GuiTranslation.Languages.GuiResource.MessageExpertDeactivated;
      var popupWindowHelper = new AdornerPopupWindowHelper {Adorner = _adorner};
      popupWindowHelper.ShowMessageWindow(mes);
    }

    protected void ShowWarningMessage(string warningMessage)
    {
      var popupWindowHelper = new AdornerPopupWindowHelper { Adorner = _adorner };

      popupWindowHelper.ShowWarningMessageWindow(warningMessage);
    }
    #endregion

    /// <summary>
    /// Returns null when screenshot saving is off; otherwise writes a JPEG of the loaded control
    /// into a new MemoryStream, which the caller owns and must dispose.
    /// </summary>
    protected Stream GetScreenshotMethod()
    {
      if (_config.SaveScreenshot.State)
      {
        var memoryStream = new MemoryStream();
        _screenshotSaver.SaveScreenshotAsJPG(memoryStream);

        return memoryStream;
      }

      return null;
    }

    
    /// <summary>
    /// Raised with the SSID and password whenever the SSID parameters change and once during
    /// StartAccessPoint.
    /// </summary>
    public event Action<string, string> WiFiParametersChanged;
    private void SetupController_WiFiParametersChanged()
    {
      WiFiParametersChanged?.Invoke(_config.SSIDParameters.SSID, _config.SSIDParameters.Password);
    }

    private void AccessPoint_ParameterChangedEvent()
    {
    }

    /// <summary>
    /// Toggles the hotspot based on its current status and shows the scanning indicator meanwhile.
    /// The continuation runs on a thread-pool thread, hides the indicator, shows any error text as
    /// a warning and updates the turned-on flag only when the operation returned no error.
    /// </summary>
    private void SetupController_SwitchWiFiDirectConnection()
    {
      if (_accessPoint == null)
      {
        ShowWarningMessage("Access point is not active");
        return;
      }

      var status = _accessPoint.GetAccessPointStatus();

      _setupController.ShowScanningState(true);

      if (status == AccessPointStatus.On)
      {
        _accessPoint.StopAccessPoint()
                    .ContinueWith(t =>
                                  {
                                    Trace.WriteLine("Stop done");
                                    _setupController.ShowScanningState(false);
                                    if (!string.IsNullOrEmpty(t.Result))
                                    {
                                      ShowWarningMessage(t.Result);
                                    }
                                    else
                                    {
                                      _config.SSIDParameters.IsAccessPointTurnedOn = false;
                                    }
                                  });
      }
      else
      {
        _accessPoint.StartAccessPoint()
                    .ContinueWith(t =>
                                  {
                                    Trace.WriteLine("Start done");
                                    _setupController.ShowScanningState(false);
                                    if (!string.IsNullOrEmpty(t.Result))
                                    {
                                      ShowWarningMessage(t.Result);
                                    }
                                    else
                                    {
                                      _config.SSIDParameters.IsAccessPointTurnedOn = true;
                                    }
                                  });
      }
    }

    /// <summary>
    /// The setup screen's reconnect request queues a disconnect message and then tries to connect
    /// with the current configuration.
    /// </summary>
    private void SetupController_ReconnectRequestEvent()
    {
      Reconnect();
    }

    /// <summary>
    /// Clears the displayed list and shows the scanning indicator, runs the scan on the thread pool
    /// and shows its result; an exception is only logged, and the indicator is hidden in every case
    /// by the finally block. Without an access point the scan yields null.
    /// </summary>
    protected async void SetupController_ScanRequestEvent()
    {
      _setupController.SetDeviceList(null);

      _setupController.ShowScanningState(true);
      try
      {
        var list = await Task.Run(() => ScanDeviceDescriptionsList());

        _setupController.SetDeviceList(list);
      }
      catch (Exception exc)
      {
        Trace.TraceError("Exception in ScanDeviceDescriptionsList(): " + exc.Message);
      }
      finally
      {
        _setupController.ShowScanningState(false);
      }
    }

    private List<DeviceDescription> ScanDeviceDescriptionsList()
    {
      return _accessPoint?.Scan();
    }
    /// <summary>
    /// Forwards the IP address to the access point's Show; nothing happens without an access point.
    /// </summary>
    private void SetupController_ShowIdentEvent(string ipAddress)
    {
      _accessPoint?.Show(ipAddress);
    }

    #region Selfcheck

    /// <summary>
    /// Selects one of two measuring-state codes depending on whether the master or the slave device
    /// is to run the selfcheck.
    /// </summary>
    private void SetupController_StartSelfcheckEvent(bool isMaster)
    {
      _CommunicationPairEngine?.PushMessage(new SetMeasuringStateMessage(isMaster ? 9 : 10));
    }

    /// <summary>
    /// Leaving selfcheck returns the devices to the state derived from the current view mode.
    /// </summary>
    private void SetupController_ExitSelfcheckEvent()
    {
      _CommunicationPairEngine?.PushMessage(new SetMeasuringStateMessage(GetCurrentMeasuringState()));
    }
    #endregion

    #region Led test

    /// <summary>
    /// Selects one of two measuring-state codes depending on whether the master or the slave device
    /// runs the LED test.
    /// </summary>
    private void SetupController_StartLedTestEvent(bool isMaster)
    {
      _CommunicationPairEngine?.PushMessage(new SetMeasuringStateMessage(isMaster ? 11 : 12));
    }

    private void SetupController_ExitLedTestEvent()
    {
      _CommunicationPairEngine?.PushMessage(new SetMeasuringStateMessage(GetCurrentMeasuringState()));
    }

    /// <summary>
    /// The mask array is passed to the engine as given.
    /// </summary>
    private void SetupController_ApplyLedMaskEvent(bool[] mask)
    {
      _CommunicationPairEngine?.PushMessage(new SetLedMaskMessage(mask));
    }
    #endregion

    #region Communication engine
    /// <summary>
    /// Detaches handlers, disposes the engine and then blocks until the worker that ran the engine
    /// has ended, signalled by the continuation in PairDeviceThreadStart; if that worker had
    /// already ended, the auto-reset event is still set and the wait returns at once. The static
    /// field is cleared only after the wait.
    /// </summary>
    protected void FinishCommunicationPair()
    {
      if (_CommunicationPairEngine != null)
      {
        _CommunicationPairEngine.CommunicationStatusEvent -= CommunicationPairEngine_CommunicationStatusEvent;
        _CommunicationPairEngine.NetworkConnectedEvent -= CommunicationPairEngine_NetworkConnectedEvent;
        _CommunicationPairEngine.NetworkDisconnectedEvent -= CommunicationPairEngine_NetworkDisconnectedEvent;

        _CommunicationPairEngine.AscanAnalysisFullDataReceivedEvent -= CommunicationPairEngine_AscanAnalysisFullDataReceivedEvent;
        _CommunicationPairEngine.LinearDataReceivedEvent -= CommunicationEngine_LinearDataReceivedEvent;
        _CommunicationPairEngine.MatrixDataReceivedEvent -= CommunicationEngine_MatrixDataReceivedEvent;
        _CommunicationPairEngine.SensorCheckDataReadyEvent -= CommunicationPairEngine_SensorCheckDataReadyEvent;
        _CommunicationPairEngine.MetrologyDataReadyEvent -= CommunicationPairEngine_MetrologyDataReadyEvent;
        _CommunicationPairEngine.CollectingDataEvent -= CommunicationEngine_CollectingDataEvent;
        _CommunicationPairEngine.MasterBatteryInfoEvent -= CommunicationPairEngine_MasterBatteryInfoEvent;
        _CommunicationPairEngine.SlaveBatteryInfoEvent -= CommunicationPairEngine_SlaveBatteryInfoEvent;
        _CommunicationPairEngine.DiagnosticInfoEvent -= CommunicationPairEngine_DiagnosticInfoEvent;
        _CommunicationPairEngine.ButtonTestPressEvent -= CommunicationPairEngine_ButtonTestPressEvent;

        
        _CommunicationPairEngine.SaveMasterRawDataEvent -= CommunicationPairEngine_SaveMasterRawDataEvent;
        _CommunicationPairEngine.SaveMasterSortedDataEvent -=
          CommunicationPairEngine_SaveMasterSortedDataEvent;
        _CommunicationPairEngine.SaveSlaveSortedDataEvent -=
          CommunicationPairEngine_SaveSlaveSortedDataEvent;


        _CommunicationPairEngine.NewDataBlockReceivedMaster -=
          _CommunicationPairEngine_NewDataBlockReceivedMaster;
        _CommunicationPairEngine.NewDataFromNetworkMaster -=
          _CommunicationPairEngine_NewDataFromNetworkMaster;

        _CommunicationPairEngine.NewDataFromNetworkSlave -=
          _CommunicationPairEngine_NewDataFromNetworkSlave;
        _CommunicationPairEngine.NewDataBlockReceivedSlave -=
          _CommunicationPairEngine_NewDataBlockReceivedSlave;

        _CommunicationPairEngine.CommandExecutionStartedMaster -= _CommunicationPairEngine_CommandExecutionStartedMaster;
        _CommunicationPairEngine.CommandExecutionDoneMaster -= _CommunicationPairEngine_CommandExecutionDoneMaster;
        _CommunicationPairEngine.CommandExecutionTimedOutMaster -= _CommunicationPairEngine_CommandExecutionTimedOutMaster;

        _CommunicationPairEngine.CommandExecutionStartedSlave -= _CommunicationPairEngine_CommandExecutionStartedSlave;
        _CommunicationPairEngine.CommandExecutionDoneSlave -= _CommunicationPairEngine_CommandExecutionDoneSlave;
        _CommunicationPairEngine.CommandExecutionTimedOutSlave -= _CommunicationPairEngine_CommandExecutionTimedOutSlave;

        _CommunicationPairEngine.Dispose();
        _communicationEngineFinishedWaitHandler.WaitOne();
        _CommunicationPairEngine = null;
      }
    }

    /// <summary>
    /// Overrides of PairDeviceThreadStart must set _communicationPairWaitHandle, otherwise the wait
    /// here never returns and Init blocks.
    /// </summary>
    protected void StartCommunicationPair()
    {
      _communicationPairWaitHandle = new AutoResetEvent(false);

      PairDeviceThreadStart();

      _communicationPairWaitHandle.WaitOne();
    }

    /// <summary>
    /// Does nothing if the engine does not exist yet; PairDeviceThreadStartInternal calls it after
    /// creating the engine and before starting it.
    /// </summary>
    protected void SubscribeCommunicationEngineToEvents()
    {
      if (_CommunicationPairEngine == null)
      {
        return;
      }

      _CommunicationPairEngine.CommunicationStatusEvent += CommunicationPairEngine_CommunicationStatusEvent;
      _CommunicationPairEngine.NetworkConnectedEvent += CommunicationPairEngine_NetworkConnectedEvent;
      _CommunicationPairEngine.NetworkDisconnectedEvent += CommunicationPairEngine_NetworkDisconnectedEvent;

      _CommunicationPairEngine.AscanAnalysisFullDataReceivedEvent +=
        CommunicationPairEngine_AscanAnalysisFullDataReceivedEvent;
      _CommunicationPairEngine.LinearDataReceivedEvent += CommunicationEngine_LinearDataReceivedEvent;
      _CommunicationPairEngine.MatrixDataReceivedEvent += CommunicationEngine_MatrixDataReceivedEvent;
      _CommunicationPairEngine.SensorCheckDataReadyEvent += CommunicationPairEngine_SensorCheckDataReadyEvent;
      _CommunicationPairEngine.MetrologyDataReadyEvent += CommunicationPairEngine_MetrologyDataReadyEvent;
      _CommunicationPairEngine.LausDataReadyEvent += CommunicationPairEngine_LausDataReadyEvent;
      _CommunicationPairEngine.CollectingDataEvent += CommunicationEngine_CollectingDataEvent;
      _CommunicationPairEngine.MasterBatteryInfoEvent += CommunicationPairEngine_MasterBatteryInfoEvent;
      _CommunicationPairEngine.SlaveBatteryInfoEvent += CommunicationPairEngine_SlaveBatteryInfoEvent;
      _CommunicationPairEngine.DiagnosticInfoEvent += CommunicationPairEngine_DiagnosticInfoEvent;
      _CommunicationPairEngine.ButtonTestPressEvent += CommunicationPairEngine_ButtonTestPressEvent;

      _CommunicationPairEngine.SaveMasterRawDataEvent += CommunicationPairEngine_SaveMasterRawDataEvent;
      _CommunicationPairEngine.SaveSlaveRawDataEvent += CommunicationPairEngine_SaveSlaveRawDataEvent;
      _CommunicationPairEngine.SaveMasterSortedDataEvent +=
        CommunicationPairEngine_SaveMasterSortedDataEvent;
      _CommunicationPairEngine.SaveSlaveSortedDataEvent +=
        CommunicationPairEngine_SaveSlaveSortedDataEvent;

      _CommunicationPairEngine.NewDataBlockReceivedMaster +=
        _CommunicationPairEngine_NewDataBlockReceivedMaster;
      _CommunicationPairEngine.NewDataFromNetworkMaster += _CommunicationPairEngine_NewDataFromNetworkMaster;

      _CommunicationPairEngine.NewDataFromNetworkSlave +=
        _CommunicationPairEngine_NewDataFromNetworkSlave;
      _CommunicationPairEngine.NewDataBlockReceivedSlave +=
        _CommunicationPairEngine_NewDataBlockReceivedSlave;

      _CommunicationPairEngine.CommandExecutionStartedMaster += _CommunicationPairEngine_CommandExecutionStartedMaster;
      _CommunicationPairEngine.CommandExecutionDoneMaster += _CommunicationPairEngine_CommandExecutionDoneMaster;
      _CommunicationPairEngine.CommandExecutionTimedOutMaster += _CommunicationPairEngine_CommandExecutionTimedOutMaster;

      _CommunicationPairEngine.CommandExecutionStartedSlave += _CommunicationPairEngine_CommandExecutionStartedSlave;
      _CommunicationPairEngine.CommandExecutionDoneSlave += _CommunicationPairEngine_CommandExecutionDoneSlave;
      _CommunicationPairEngine.CommandExecutionTimedOutSlave += _CommunicationPairEngine_CommandExecutionTimedOutSlave;
    }

    /// <summary>
    /// Each command-execution handler forwards the command text as an execution event labelled
    /// "master" or "slave", stamped with the local time of arrival and, for finished commands,
    /// marked Done or TimeOut.
    /// </summary>
    private void _CommunicationPairEngine_CommandExecutionTimedOutSlave(string obj)
    {
      _channelsPubSubHelper.SetData(new EventCommandExecutionFinished("slave", obj, DateTime.Now, EventCommandExecutionFinished.EExecutionStatus.TimeOut));
    }

    private void _CommunicationPairEngine_CommandExecutionDoneSlave(string obj)
    {
      _channelsPubSubHelper.SetData(new EventCommandExecutionFinished("slave", obj, DateTime.Now, EventCommandExecutionFinished.EExecutionStatus.Done));
    }

    private void _CommunicationPairEngine_CommandExecutionStartedSlave(string obj)
    {
      _channelsPubSubHelper.SetData(new EventCommandExecutionStarted("slave", obj, DateTime.Now));
    }

    private void _CommunicationPairEngine_CommandExecutionTimedOutMaster(string obj)
    {
      _channelsPubSubHelper.SetData(new EventCommandExecutionFinished("master", obj, DateTime.Now, EventCommandExecutionFinished.EExecutionStatus.TimeOut));
    }

    private void _CommunicationPairEngine_CommandExecutionDoneMaster(string obj)
    {
      _channelsPubSubHelper.SetData(new EventCommandExecutionFinished("master", obj, DateTime.Now, EventCommandExecutionFinished.EExecutionStatus.Done));
    }

    private void _CommunicationPairEngine_CommandExecutionStartedMaster(string obj)
    {
      _channelsPubSubHelper.SetData(new EventCommandExecutionStarted("master", obj, DateTime.Now));
    }

    /// <summary>
    /// Raw network bytes and device data blocks are forwarded to the channel helper unchanged,
    /// wrapped in a master or slave event type.
    /// </summary>
    private void _CommunicationPairEngine_NewDataFromNetworkMaster(byte[] obj)
    {
      _channelsPubSubHelper.SetData(new EventNewDataFromNetworkMaster(obj));
    }

    private void _CommunicationPairEngine_NewDataBlockReceivedMaster(byte[] header, byte[] buffer)
    {
      _channelsPubSubHelper.SetData(new EventNewDataBlockFromDeviceCameMaster(header, buffer));
    }

    private void _CommunicationPairEngine_NewDataFromNetworkSlave(byte[] obj)
    {
      _channelsPubSubHelper.SetData(new EventNewDataFromNetworkSlave(obj));
    }

    private void _CommunicationPairEngine_NewDataBlockReceivedSlave(byte[] header, byte[] buffer)
    {
      _channelsPubSubHelper.SetData(new EventNewDataBlockFromDeviceCameSlave(header, buffer));
    }

    /// <summary>
    /// Communication status messages are forwarded to the channel helper as they are.
    /// </summary>
    private void CommunicationPairEngine_CommunicationStatusEvent(Message message)
    {
      _channelsPubSubHelper.SetData(message);
    }

    /// <summary>
    /// Runs on a thread-pool thread: creates the engine, initializes energy-boosting processing
    /// (traced before and after because it may take noticeable time), attaches it, subscribes all
    /// handlers and only then calls Start, so no event raised during start-up is missed.
    /// </summary>
    protected void PairDeviceThreadStartInternal()
    {
      Trace.TraceInformation("PairDeviceThreadStartInternal()");
      _CommunicationPairEngine = new MiraNeoCommunicationEngine();
      var energyBoostingProcessing = new EnergyBoostingProcessing();
      Trace.TraceInformation("PairDeviceThreadStartInternal() - energyBoostingProcessing.Initialize() -->> start");
      energyBoostingProcessing.Initialize();
      Trace.TraceInformation("PairDeviceThreadStartInternal() - energyBoostingProcessing.Initialize() -->> finished");
      _CommunicationPairEngine.EBoostingProcessing = energyBoostingProcessing;
      SubscribeCommunicationEngineToEvents();
      _CommunicationPairEngine.Start();
    }

    /// <summary>
    /// Queues the engine worker and signals the start handle at once. The continuation runs after
    /// the worker ends whether it succeeded or threw: it disposes the energy-boosting processing,
    /// logs any exception and then sets the handle that FinishCommunicationPair waits on.
    /// </summary>
    protected virtual void PairDeviceThreadStart()
    {
      Task.Run(() => PairDeviceThreadStartInternal()).
        ContinueWith(t =>
                     {
                       _CommunicationPairEngine?.EBoostingProcessing?.
                         Dispose();

                       if (t.Exception != null)
                       {
                         Trace.TraceError("Exception in PairDeviceThreadStartInternal(): " + t.Exception.Message);
                       }

                       _communicationEngineFinishedWaitHandler.Set();
                     });

      _communicationPairWaitHandle.Set();
    }

    /// <summary>
    /// The connector type follows the configured device layout: 8x4 uses the master device only,
    /// while 16x4 and 8x8 use master and slave; any other value throws ArgumentOutOfRangeException.
    /// The helper gets the engine, the hub and the minimum firmware version, and Connect's result
    /// says whether the attempt succeeded.
    /// </summary>
    protected bool ConnectToPairDevice()
    {
      ConnectorHelper connectorHelper;
      switch (_config.ConnectionConfiguration.ConfigurationType)
      {
        case ConfigurationTypeEnum.TYPE_8x4:
          connectorHelper =
            new ConnectorHelper8x4
            {
              Devices = { _config.ConnectionConfiguration.DeviceMaster }
            };
          break;
        case ConfigurationTypeEnum.TYPE_16x4:
          connectorHelper =
            new ConnectorHelper16x4
            {
              Devices =
                              {
                                _config.ConnectionConfiguration.DeviceMaster,
                                _config.ConnectionConfiguration.DeviceSlave
                              }
            };
          break;
        case ConfigurationTypeEnum.TYPE_8x8:
          connectorHelper =
            new ConnectorHelper8x8
            {
              Devices =
                              {
                                _config.ConnectionConfiguration.DeviceMaster,
                                _config.ConnectionConfiguration.DeviceSlave
                              }
            };
          break;
        default:
          throw new ArgumentOutOfRangeException();
      }

      connectorHelper.MiraNeoCommunicationEngine = _CommunicationPairEngine;
      connectorHelper.PubSubHub = _pubSubHub;
      connectorHelper.MinimalSupportedFirmwareVersion = GetSupportedFirmwareVersion();

      return connectorHelper.Connect();
    }

    protected static string GetSupportedFirmwareVersion()
    {
      return GetDevVersion();
    }

    /// <summary>
    /// Queues a finish message for the engine; with no engine it does nothing.
    /// </summary>
    protected void DisconnectFromPairDevice()
    {
      _CommunicationPairEngine?.PushMessage(new FinishCommunicationMessage());
    }

    /// <summary>
    /// A change of device layout updates the debug saver's configuration flags and reconnects on
    /// the thread pool so the caller is not blocked.
    /// </summary>
    private void ConnectionConfiguration_ConfigurationTypeChangedEvent()
    {
      SetDebugControllerConnectionConfiguration();
      Task.Run(() => Reconnect());
    }

    /// <summary>
    /// Exactly one of the three flags is expected to be true, mirroring the configuration type in
    /// the config.
    /// </summary>
    private void SetDebugControllerConnectionConfiguration()
    {
      _debugDataController?.SetConnectionConfiguration(new DebugDataController.DebugDataController.ConnectionConfiguration
      {
        Is16x4 = _config.ConnectionConfiguration.IsType16x4,
        Is8x4 = _config.ConnectionConfiguration.IsType8x4,
        Is8x8 = _config.ConnectionConfiguration.IsType8x8
      });
    }




    /// <summary>
    /// Checks device serials against the licence, including the slave serial unless the layout is
    /// 8x4. Three failure results map to specific messages shown after a common prefix; any result
    /// other than Valid returns false, even one with no message.
    /// </summary>
    [Obsolete("Device serials check removed from desktop application")]
    private bool ConnectionConfiguration_CheckDevicesLicensing(ConfigurationTypeEnum configurationType, string master, string slave)
    {
      var serialsCheckResult = new LicensingEngineBootStrapperMiraNeoDesktop().
        GetLicensingEngine().CheckDevicesSerials(master, slave, configurationType != ConfigurationTypeEnum.TYPE_8x4);

      string message = null;

      switch (serialsCheckResult)
      {
        case LicensingEngine.LicensingEngine.SerialsCheckResult.LicenseLoadingError:
          message = GuiTranslation.Languages.GuiResource.MessageDevicesSerialsLicenseError;
          break;
        case LicensingEngine.LicensingEngine.SerialsCheckResult.LicenseSerialsEmpty:
          message = GuiTranslation.Languages.GuiResource.MessageDevicesSerialsLicenseEmpty;
          break;
        case LicensingEngine.LicensingEngine.SerialsCheckResult.PairDeviceSerialsNotMatch:
          message = GuiTranslation.Languages.GuiResource.MessageLicenseDevicesSerialsNotMatch;
          break;
      }

      if (!string.IsNullOrWhiteSpace(message))
      {
        ShowWarningMessage(GuiTranslation.Languages.GuiResource.MessageLicenseDevicesConfigurationNotAllowed + Environment.NewLine + message);
      }

      return serialsCheckResult == LicensingEngine.LicensingEngine.SerialsCheckResult.Valid;
    }

    /// <summary>
    /// Any change of master or slave device triggers a reconnect with the new devices.
    /// </summary>
    private void ConnectionConfiguration_DevicesChangedEvent()
    {
      Reconnect();
    }

    /// <summary>
    /// The disconnect is only queued on the engine, so the connect attempt may start before it has
    /// been processed; the connect result is ignored here.
    /// </summary>
    protected void Reconnect()
    {
      DisconnectFromPairDevice();
      ConnectToPairDevice();
    }

    /// <summary>
    /// On connect the A-scan log is reset for the master's serial, every parameter is pushed to the
    /// devices and battery polling starts; on loss polling stops and the connection timer is
    /// re-armed for another attempt.
    /// </summary>
    private void CommunicationPairEngine_NetworkConnectedEvent(bool bConnected)
    {
      _config.ConnectionConfiguration.SetConnection(bConnected);

      if (bConnected)
      {
        _debugDataController.ResetAscanLog(_config.ConnectionConfiguration.DeviceMaster?.SN);

        SetAllParameters();
        _batteryTimer?.Start();
      }
      else
      {
        _batteryTimer?.Stop();
        RestartConnectionTimer();
      }
    }

    /// <summary>
    /// Besides stopping polling and marking the connection down, it clears the stored master and
    /// slave battery readings so stale levels are not shown while disconnected.
    /// </summary>
    private void CommunicationPairEngine_NetworkDisconnectedEvent()
    {
      _batteryTimer?.Stop();
      _config.ConnectionConfiguration.SetConnection(false);
      _config.BatteryInfo.ResetMaster();
      _config.BatteryInfo.ResetSlave();

      RestartConnectionTimer();
    }

    /// <summary>
    /// Created without starting; RestartConnectionTimer arms it, and each tick tries to connect
    /// again.
    /// </summary>
    protected void InitializeConnectionTimer()
    {
      _connectionTimer = new TimerHelper(5000, false, false);
      _connectionTimer.TimerEvent += AttemptConnectToDevices;
    }

    /// <summary>
    /// A failed attempt re-arms the timer, so attempts repeat every 5000 ms until one succeeds.
    /// </summary>
    private void AttemptConnectToDevices()
    {
      if (!ConnectToPairDevice())
      {
        RestartConnectionTimer();
      }
    }

    protected void RestartConnectionTimer()
    {
      _connectionTimer?.Restart();
    }

    /// <summary>
    /// The battery timer ticks every 2000 ms, but only while connected, because it is started and
    /// stopped by the network events.
    /// </summary>
    private void InitializeBatteryTimer()
    {
      _batteryTimer = new TimerHelper(2000, true, true);
      _batteryTimer.TimerEvent += BatteryTimer_TimerEvent;
    }

    /// <summary>
    /// Each tick queues one battery request; the replies arrive through the master and slave
    /// battery events.
    /// </summary>
    private void BatteryTimer_TimerEvent()
    {
      _CommunicationPairEngine?.PushMessage(new GetBatteryInfoMessage());
    }

    /// <summary>
    /// Battery replies go straight into the config's battery info, which the battery view model and
    /// the underload watcher read.
    /// </summary>
    private void CommunicationPairEngine_MasterBatteryInfoEvent(CommunicationShared.BatteryInfo info)
    {
      _config.BatteryInfo.SetNewMasterInfo(info);
    }

    private void CommunicationPairEngine_SlaveBatteryInfoEvent(CommunicationShared.BatteryInfo info)
    {
      _config.BatteryInfo.SetNewSlaveInfo(info);
    }

    private void CommunicationPairEngine_DiagnosticInfoEvent(DiagnosticInfo obj)
    {
      _setupController.SetDiagnosticInfo(obj);
    }

    #endregion

    #region Device diagnostic info
    private void SetupController_DiagnosticInfoEvent(bool isMaster)
    {
      _CommunicationPairEngine?.PushMessage(new GetDiagnosticInfoMessage(isMaster));
    }


    #endregion

    #region Button test

    private void CommunicationPairEngine_ButtonTestPressEvent()
    {
      _setupController.ButtonTestPress();
    }
    #endregion
    #region Parameters

    /// <summary>
    /// The licence features must be on the config before CreateParameters and Init, and the culture
    /// is applied before any handler is attached. Almost every parameter gets a handler that pushes
    /// its value to the devices; mode-related parameters also re-push the measuring state.
    /// </summary>
    protected void CreateParameters()
    {
      _config = new ParameterConfig();
      _config.FeaturesContainer = _licensingEngine.GetFeaturesContainer();
      _config.CreateParameters();

      // First, we need to initialize system-dependent paramters.
      _config.Init();


      // A data folder change rebuilds the path helper and updates the controllers' paths.
      _config.DataFolder.ParameterChangedEvent += DataFolder_ParameterChangedEvent;

      SetCurrentLanguageToCulture();
      _config.RefreshDeviceDescriptions += _config_RefreshDeviceDescriptions;


      // Gui Basic
      _config.Language.ParameterChangedEvent += Language_ParameterChangedEvent;

      // Debug
      _config.DebugMeasurement.ParameterChangedEvent += DebugMeasurement_ParameterChangedEvent;

      // AccessPoint Config
      _config.AccessPointType.ParameterChangedEvent += AccessPoint_ParameterChangedEvent;

      // AccessPoint Config
      _config.AccessPointSubnet.ParameterChangedEvent += AccessPoint_ParameterChangedEvent;

      // Device config
      _config.ConnectionConfiguration.ConfigurationTypeChangedEvent += ConnectionConfiguration_ConfigurationTypeChangedEvent;

      _config.ConnectionConfiguration.DevicesChangedEvent += ConnectionConfiguration_DevicesChangedEvent;

      // WiFi config
      _config.SSIDParameters.ParameterChangedEvent += SetupController_WiFiParametersChanged;

      // View Mode
      _config.MainViewMode.ParameterChangedEvent += MainViewMode_ParameterChangedEvent;

      // Array Mode
      _config.ContinuousMeasurement.ParameterChangedEvent += ContinuousMeasurement_ParameterChangedEvent;

      // Laser
      _config.Laser.ParameterChangedEvent += Laser_ParameterChangedEvent;

      // Ascan Collecting Block
      _config.VectorLength.ParameterChangedEvent += VectorLength_ParameterChangedEvent;
      _config.Amplification.ParameterChangedEvent += Amplification_ParameterChangedEvent;
      _config.AnalogGain.ParameterChangedEvent += AnalogGain_ParameterChangedEvent;
      _config.HardwareTGC.ParameterChangedEvent += HardwareTGC_ParameterChangedEvent;
      _config.HardwareTGCDelay.ParameterChangedEvent += HardwareTGCDelay_ParameterChangedEvent;
      _config.PeriodCount.ParameterChangedEvent += PeriodCount_ParameterChangedEvent;
      _config.OperatingFrequency.ParameterChangedEvent += OperatingFrequency_ParameterChangedEvent;
      // Array mode has no message of its own; a change re-pushes the measuring state, which
      // depends on linear or matrix mode.
      _config.ArrayMode.ParameterChangedEvent += MeasuringState_ParameterChangedEvent;
      _config.PulseRepetitionRate.ParameterChangedEvent += PulseRepetitionRate_ParameterChangedEvent;
      _config.AscanAveraging.ParameterChangedEvent += AscanAveraging_ParameterChangedEvent;
      _config.Single8x4Transmitter.ParameterChangedEvent += Single8x4Transmitter_ParameterChangedEvent;
      _config.Quadro8x4Transmitter.ParameterChangedEvent += Quadro8x4Transmitter_ParameterChangedEvent;
      _config.Single16x4Transmitter.ParameterChangedEvent += Single16x4Transmitter_ParameterChangedEvent;
      _config.Quadro16x4Transmitter.ParameterChangedEvent += Quadro16x4Transmitter_ParameterChangedEvent;

      // Metrology Block
      _config.MetrologyWindowBegin.ParameterChangedEvent += MetrologyWindow_ParameterChangedEvent;
      // Begin and length share one handler because the device receives the window as a begin time
      // and an end time computed from both.
      _config.MetrologyWindowLength.ParameterChangedEvent += MetrologyWindow_ParameterChangedEvent;

      // Phased Array Block
      _config.LinearAveraging.ParameterChangedEvent += LinearAveraging_ParameterChangedEvent;

      // Energy Boosting Block
      _config.EnergyBoosting.ParameterChangedEvent += EnergyBoosting_ParameterChangedEvent;
      // Energy boosting has two handlers: one sends the Golay length, the other re-pushes the
      // measuring state because the state code depends on the boosting level.
      _config.EnergyBoosting.ParameterChangedEvent += MeasuringState_ParameterChangedEvent;
    }

    /// <summary>
    /// Shows the loading overlay, then rebuilds the path helper and updates the A-scan, metrology,
    /// B-scan, crack and map controllers on the thread pool. An exception there is only logged, and
    /// the overlay is hidden by the finally block in every case.
    /// </summary>
    private async void DataFolder_ParameterChangedEvent()
    {
      ActivateBusy(true, GuiTranslation.Languages.GuiResource.InfoLoading);

      try
      {
        await Task.Run(() =>
                       {
                         try
                         {
                           InitDataPathHelper();

                           _ascanCntroller?.SetDataPath(_dataPathHelper.GetAscanPath());
                           _metrologyController?.SetDataPath(_dataPathHelper.GetMetrologyPath());
                           _bscanController?.SetDataPath(_dataPathHelper.BaseDataPath);
                           _crackController?.SetDataPath(_dataPathHelper.BaseDataPath);
                           _mapController?.SetDataPath(_dataPathHelper.BaseDataPath);
                         }
                         catch (Exception exc)
                         {
                           Trace.TraceError("Exception in DataFolder_ParameterChangedEvent(): " + exc.Message);
                         }
                       });
      }
      finally
      {
        ActivateBusy(false, "");
      }
    }

    /// <summary>
    /// Answers the config's refresh request by asking the access point to refresh the devices' IP
    /// addresses; without an access point it returns null.
    /// </summary>
    private List<DeviceDescription> _config_RefreshDeviceDescriptions(List<DeviceDescription> deviceDescriptions)
    {
      return _accessPoint?.RefreshDevicesIPs(deviceDescriptions);
    }

    

    /// <summary>
    /// English maps to "en-GB" and Russian to "ru-RU"; any other value keeps the "en-GB" default.
    /// Only the calling thread's culture changes, along with the GUI resource culture used for
    /// translated strings.
    /// </summary>
    protected void SetCurrentLanguageToCulture()
    {
      string strCulture = "en-GB";
      switch (_config.Language.Language)
      {
        case LanguageEnum.ENGLISH:
          strCulture = "en-GB";
          break;
        case LanguageEnum.RUSSIAN:
          strCulture = "ru-RU";
          break;
      }

      CultureInfo culture =
        new CultureInfo(strCulture);

      System.Threading.Thread.CurrentThread.CurrentCulture = culture;
      System.Threading.Thread.CurrentThread.CurrentUICulture = culture;
      GuiTranslation.Languages.GuiResource.Culture = culture;
    }

    /// <summary>
    /// After the culture changes, the tab view model and every mode controller refresh their texts
    /// so the visible GUI switches language.
    /// </summary>
    private void Language_ParameterChangedEvent()
    {
      SetCurrentLanguageToCulture();
      _modeTabsVM?.RefreshDataBindings();
      _setupController?.UpdateGuiLanguage();
      _ascanCntroller?.UpdateGuiLanguage();
      _metrologyController?.UpdateGuiLanguage();
      _bscanController?.UpdateGuiLanguage();
      _crackController?.UpdateGuiLanguage();
      _mapController?.UpdateGuiLanguage();
      _expController?.UpdateGuiLanguage();
    }

    /// <summary>
    /// The debug measurement button's visibility follows the debug parameter; before the view model
    /// exists nothing happens.
    /// </summary>
    private void DebugMeasurement_ParameterChangedEvent()
    {
      if (_model == null) { return; }
      _model.IsDebugMeasurementVisible = _config.DebugMeasurement.State;
    }

    /// <summary>
    /// Called on every successful connection so the devices receive the full parameter set; the
    /// main view mode is applied last, so the measuring state is pushed after every hardware
    /// setting.
    /// </summary>
    protected void SetAllParameters()
    {
      Laser_ParameterChangedEvent();
      VectorLength_ParameterChangedEvent();
      Amplification_ParameterChangedEvent();
      AnalogGain_ParameterChangedEvent();
      HardwareTGC_ParameterChangedEvent();
      HardwareTGCDelay_ParameterChangedEvent();
      PeriodCount_ParameterChangedEvent();
      OperatingFrequency_ParameterChangedEvent();
      PulseRepetitionRate_ParameterChangedEvent();
      AscanAveraging_ParameterChangedEvent();
      Single8x4Transmitter_ParameterChangedEvent();
      Quadro8x4Transmitter_ParameterChangedEvent();
      Single16x4Transmitter_ParameterChangedEvent();
      Quadro16x4Transmitter_ParameterChangedEvent();

      MetrologyWindow_ParameterChangedEvent();
      LinearAveraging_ParameterChangedEvent();
      EnergyBoosting_ParameterChangedEvent();
      ContinuousMeasurement_ParameterChangedEvent();
      MainViewMode_ParameterChangedEvent();
    }

    /// <summary>
    /// Returns early when the mode has not changed. Otherwise the old controller is made passive,
    /// internal parameters are recalculated for the new mode and the new controller is activated.
    /// B-scan, map and crack also reinitialize the reporting helper and take over sector
    /// processing; A-scan and metrology only reinitialize reporting, while setup and experimental
    /// do neither.
    /// </summary>
    private void SwitchMeasuringModeController()
    {
      if (_currentMainViewMode != null && _currentMainViewMode == _config.MainViewMode.Mode)
      {
        return;
      }

      _currentMeasuringModeController?.SetAsPassive();
      _currentMainViewMode = _config.MainViewMode.Mode;
      _config.SetInternalParameters();
      switch (_config.MainViewMode.Mode)
      {
        case MainViewModeEnum.SETUP:
          _currentViewModelsController =
            _currentMeasuringModeController = _setupController;
          break;
        case MainViewModeEnum.BSCAN:
          _currentViewModelsController =
            _currentMeasuringModeController = _bscanController;
          _reportingHelper?.Init(_dataPathHelper.GetBscanPath());
          SwitchSectorProcessingToController(_bscanController);
          break;
        case MainViewModeEnum.MAP:
          _currentViewModelsController =
            _currentMeasuringModeController = _mapController;
          _reportingHelper?.Init(_dataPathHelper.GetMapPath());
          SwitchSectorProcessingToController(_mapController);
          break;
        case MainViewModeEnum.CRACK:
          _currentViewModelsController =
           _currentMeasuringModeController = _crackController;
          _reportingHelper?.Init(_dataPathHelper.GetCrackPath());
          SwitchSectorProcessingToController(_crackController);
          break;
        case MainViewModeEnum.ASCAN:
          _reportingHelper?.Init(_dataPathHelper.GetAscanPath());
          _currentViewModelsController =
            _currentMeasuringModeController = _ascanCntroller;
          break;
        case MainViewModeEnum.METROLOGY:
          _reportingHelper?.Init(_dataPathHelper.GetMetrologyPath());
          _currentViewModelsController =
            _currentMeasuringModeController = _metrologyController;
          break;
        case MainViewModeEnum.EXPERIMENTAL:
          _currentViewModelsController =
            _currentMeasuringModeController = _expController;
          break;
        default:
          // An unknown mode clears the view-model source so SetMainViewControls empties the
          // panels.
          _currentViewModelsController = null;
          break;
      }
      _currentMeasuringModeController?.SetAsActive();
    }

    /// <summary>
    /// Releases the processing from the previous holder before assigning it, so two controllers
    /// never hold it at once; a null controller throws after the release has already happened.
    /// </summary>
    private void SwitchSectorProcessingToController(ISectorScanOperations controllerToAssign)
    {
      _sectorScanProcessingOperations?.ReleaseSectorProcessing();

      _sectorScanProcessingOperations = controllerToAssign ?? throw new NullReferenceException("SwitchSectorProcessingToController(): controllerToAssign == null");
      _sectorScanProcessingOperations.SetSectorProcessing(_processing);
    }

    /// <summary>
    /// The controller is switched before the panels are taken from it, and the measuring state is
    /// pushed last so the devices follow the new mode.
    /// </summary>
    private void MainViewMode_ParameterChangedEvent()
    {
      SwitchMeasuringModeController();
      SetMainViewControls();
      MeasuringState_ParameterChangedEvent();
    }

    /// <summary>
    /// Maps view mode, array mode and energy boosting to a measuring-state code. For example B-scan
    /// or map with linear array and boosting off gives 5, linear with weak, medium or strong
    /// boosting gives 6, and matrix gives 7; setup, unmatched cases and unknown modes give 0.
    /// </summary>
    protected virtual int GetCurrentMeasuringState()
    {
      var nMes = 0;

      switch (_config.MainViewMode.Mode)
      {
        case MainViewModeEnum.SETUP:
          nMes = 0;
          break;
        case MainViewModeEnum.EXPERIMENTAL:
          nMes = GetExperimentalMeasuringState();
          break;
        case MainViewModeEnum.ASCAN:
          switch (_config.ArrayMode.Mode)
          {
            case ArrayModeEnum.LINEAR:
              nMes = 2;
              break;
            case ArrayModeEnum.MATRIX:
              nMes = 1;
              break;
          }
          break;
        case MainViewModeEnum.METROLOGY:
          nMes = 13;
          break;
        case MainViewModeEnum.BSCAN:
        case MainViewModeEnum.MAP:
          switch (_config.ArrayMode.Mode)
          {
            case ArrayModeEnum.LINEAR:
              switch (_config.EnergyBoosting.EBoosting)
              {
                case EnergyBoostingEnum.OFF:
                  nMes = 5;
                  break;
                case EnergyBoostingEnum.WEAK:
                case EnergyBoostingEnum.MEDIUM:
                case EnergyBoostingEnum.STRONG:
                  nMes = 6;
                  break;
              }
              break;
            case ArrayModeEnum.MATRIX:
              nMes = 7;
              break;
          }
          break;
        case MainViewModeEnum.CRACK:
          nMes = 7;
          break;
      }

      return nMes;
    }

    /// <summary>
    /// IsPlain is checked after IsTFM, so when both are true the plain code wins, e.g. boosting off
    /// with both flags set gives 23; with neither flag set the result is 0.
    /// </summary>
    protected int GetExperimentalMeasuringState()
    {
      var nMes = 0;

      switch (_config.EnergyBoosting.EBoosting)
      {
        case EnergyBoostingEnum.OFF:
          if (_expController.IsTFM)
          {
            nMes = 21;
          }

          if (_expController.IsPlain)
          {
            nMes = 23;
          }
          break;
        case EnergyBoostingEnum.WEAK:
        case EnergyBoostingEnum.MEDIUM:
        case EnergyBoostingEnum.STRONG:
          if (_expController.IsTFM)
          {
            nMes = 22;
          }

          if (_expController.IsPlain)
          {
            nMes = 24;
          }
          break;
      }

      return nMes;
    }

    /// <summary>
    /// Shared handler for every change that affects the measuring state; it recomputes the code and
    /// queues it to the engine.
    /// </summary>
    private void MeasuringState_ParameterChangedEvent()
    {
      _CommunicationPairEngine?.PushMessage(new SetMeasuringStateMessage(GetCurrentMeasuringState()));
    }

    private void ContinuousMeasurement_ParameterChangedEvent()
    {
      _CommunicationPairEngine?.PushMessage(new SetContiniousMessage(_config.ContinuousMeasurement.State));
    }

    private void Laser_ParameterChangedEvent()
    {
      _CommunicationPairEngine?.PushMessage(new SetLaserMessage(_config.Laser.State));
    }

    private void VectorLength_ParameterChangedEvent()
    {
      _CommunicationPairEngine?.PushMessage(new SetVectorLengthMessage(_config.VectorLength.VectorLength));
    }

    private void Amplification_ParameterChangedEvent()
    {
      _CommunicationPairEngine?.PushMessage(new SetAmplificationMessage(_config.Amplification.State));
    }

    private void AnalogGain_ParameterChangedEvent()
    {
      _CommunicationPairEngine?.PushMessage(new SetGainMessage(_config.AnalogGain.Gain));
    }

    private void HardwareTGC_ParameterChangedEvent()
    {
      _CommunicationPairEngine?.PushMessage(new SetTGCMessage(_config.HardwareTGC.TGC));
    }

    private void HardwareTGCDelay_ParameterChangedEvent()
    {
      _CommunicationPairEngine?.PushMessage(new SetTGCDelayMessage(_config.HardwareTGCDelay.Delay));
    }

    private void PeriodCount_ParameterChangedEvent()
    {
      _CommunicationPairEngine?.PushMessage(new SetPeriodsMessage(_config.PeriodCount.PeriodCount));
    }

    private void OperatingFrequency_ParameterChangedEvent()
    {
      _CommunicationPairEngine?.PushMessage(new SetOperatingFreqencyMessage(_config.OperatingFrequency.Frequency));
    }

    private void PulseRepetitionRate_ParameterChangedEvent()
    {
      _CommunicationPairEngine?.PushMessage(new SetPulseRepetitionRateMessage(_config.PulseRepetitionRate.Rate));
    }

    private void LinearAveraging_ParameterChangedEvent()
    {
      _CommunicationPairEngine?.PushMessage(new SetLinearAveragingMessage(_config.LinearAveraging.Averaging));
    }

    private void EnergyBoosting_ParameterChangedEvent()
    {
      _CommunicationPairEngine?.PushMessage(new SetEnergyBoostingMessage(_config.EnergyBoosting.GolayLength));
    }

    private void AscanAveraging_ParameterChangedEvent()
    {
      _CommunicationPairEngine?.PushMessage(new SetAscanAveragingMessage(_config.AscanAveraging.Averaging));
    }

    private void Single8x4Transmitter_ParameterChangedEvent()
    {
      _CommunicationPairEngine?.PushMessage(new SetSingle8x4TransmitterMessage(_config.Single8x4Transmitter.Sensor));
    }

    private void Quadro8x4Transmitter_ParameterChangedEvent()
    {
      _CommunicationPairEngine?.PushMessage(new SetQuadro8x4TransmitterMessage(_config.Quadro8x4Transmitter.Sensor));
    }

    private void Single16x4Transmitter_ParameterChangedEvent()
    {
      _CommunicationPairEngine?.PushMessage(new SetSingle16x4TransmitterMessage(_config.Single16x4Transmitter.Sensor));
    }

    private void Quadro16x4Transmitter_ParameterChangedEvent()
    {
      _CommunicationPairEngine?.PushMessage(new SetQuadro16x4TransmitterMessage(_config.Quadro16x4Transmitter.Sensor));
    }

    /// <summary>
    /// The device receives begin and end times; begin 10 with length 5 is sent as 10 and 15.
    /// </summary>
    private void MetrologyWindow_ParameterChangedEvent()
    {
      _CommunicationPairEngine?.PushMessage(new SetPairGateTimesMessage(_config.MetrologyWindowBegin.Time,
                                                                        _config.MetrologyWindowBegin.Time +
                                                                        _config.MetrologyWindowLength.Time));
    }
    #endregion

    /// <summary>
    /// Skipped when data-acquisition sound is off. The embedded resource is found by name suffix,
    /// and Single throws if no resource or more than one resource matches; Play starts the sound
    /// and returns without waiting for it to finish.
    /// </summary>
    protected void PlaySound()
    {
      if (!_config.SoundDaq.State) return;

      var assembly = Assembly.GetExecutingAssembly();
      var resourceName = assembly.GetManifestResourceNames().Single(str => str.EndsWith("ClickOn.wav"));

      var soundPlayer = new SoundPlayer(assembly.GetManifestResourceStream(resourceName));
      soundPlayer.Play();
    }

    /// <summary>
    /// Posts a data-received event before handing the A-scan samples to the A-scan controller; the
    /// size and time arguments are not used here.
    /// </summary>
    private void CommunicationPairEngine_AscanAnalysisFullDataReceivedEvent(short[] data, int dataSizeBytes, TimeSpan time)
    {
      _channelsPubSubHelper.SetData(new EventFullDataReceived(DateTime.Now));

      _ascanCntroller.SetAscanData(data);
    }

    /// <summary>
    /// The busy overlay with the receiving text stays up until one of the data handlers hides it.
    /// </summary>
    private void CommunicationEngine_CollectingDataEvent()
    {
      PlaySound();
      ActivateBusy(true, GuiTranslation.Languages.GuiResource.InfoReceiving);
    }

    /// <summary>
    /// Hides the overlay, records data size and collection time and saves the measurement
    /// parameters. The data is published for saving on the thread pool, and the active sector-scan
    /// controller receives it only for 8x4 and 16x4 layouts; for 8x8 it is not processed here.
    /// </summary>
    private void CommunicationEngine_LinearDataReceivedEvent(short[] speedData, short[] rawData, int dataSizeBytes,
      TimeSpan time)
    {
      ActivateBusy(false, "");
      _channelsPubSubHelper.SetData(new EventFullDataReceived(DateTime.Now));

      _config.TimeContainer.DataSizeBytes = dataSizeBytes;
      _config.TimeContainer.DataCollectingTime = time;

      _config.SaveMeasurementParameters();

      Task.Run(() =>
      {
        var pubSub = _pubSubHub;
        pubSub?.Publish(new DataToSaveLinear
        {
          RawData = rawData,
          SpeedData = speedData
        });
      });

      if (_config.ConnectionConfiguration.IsType8x4)
      {
        _sectorScanProcessingOperations?.SetData(speedData, rawData);
      }

      if (_config.ConnectionConfiguration.IsType16x4)
      {
        _sectorScanProcessingOperations?.SetData(speedData, rawData);
      }
    }

    /// <summary>
    /// Same flow as the linear handler, except the data is published for saving as matrix data.
    /// </summary>
    private void CommunicationEngine_MatrixDataReceivedEvent(short[] speedData, short[] rawData, int dataSizeBytes,
      TimeSpan time)
    {
      ActivateBusy(false, "");
      _channelsPubSubHelper.SetData(new EventFullDataReceived(DateTime.Now));

      _config.TimeContainer.DataSizeBytes = dataSizeBytes;
      _config.TimeContainer.DataCollectingTime = time;

      _config.SaveMeasurementParameters();

      Task.Run(() =>
      {
        _pubSubHub?.Publish(new DataToSaveMatrix
        {
          RawData = rawData,
          SpeedData = speedData
        });
      });

      if (_config.ConnectionConfiguration.IsType8x4)
      {
        _sectorScanProcessingOperations?.SetData(speedData, rawData);
      }

      if (_config.ConnectionConfiguration.IsType16x4)
      {
        _sectorScanProcessingOperations?.SetData(speedData, rawData);
      }
    }

    /// <summary>
    /// The selfcheck data is written to the debug saver before it reaches the selfcheck controller.
    /// </summary>
    private void CommunicationPairEngine_SensorCheckDataReadyEvent(short[] data)
    {
      ActivateBusy(false, "");
      _channelsPubSubHelper.SetData(new EventFullDataReceived(DateTime.Now));

      _debugDataController?.SaveSensorCheckData(data);
      _arraySelfcheckController.SetData(data);
    }

    private void CommunicationPairEngine_MetrologyDataReadyEvent(short[] data, short[] gain)
    {
      ActivateBusy(false, "");
      _channelsPubSubHelper.SetData(new EventFullDataReceived(DateTime.Now));

      _metrologyController.SetData(data, gain);
    }

    /// <summary>
    /// Unlike the other data handlers it posts no data-received event; it only hides the overlay
    /// and forwards the four data sets.
    /// </summary>
    private void CommunicationPairEngine_LausDataReadyEvent(short[] data1, short[] data2, short[] data3, short[] data4)
    {
      ActivateBusy(false, "");
      _expController.SetLausData(data1, data2, data3, data4);
    }

    /// <summary>
    /// The raw and sorted save handlers pass the engine's debug data straight to the debug saver;
    /// they do nothing before the debug saver exists.
    /// </summary>
    private void CommunicationPairEngine_SaveMasterRawDataEvent(string dataType, int dataIndex, byte[] header, byte[] data)
    {
      _debugDataController?.SaveMasterRawData(dataType, dataIndex, header, data);
    }

    private void CommunicationPairEngine_SaveSlaveRawDataEvent(string dataType, int dataIndex, byte[] header, byte[] data)
    {
      _debugDataController?.SaveSlaveRawData(dataType, dataIndex, header, data);
    }

    private void CommunicationPairEngine_SaveMasterSortedDataEvent(int dataType, int dataIndex, short[] data)
    {
      _debugDataController?.SaveMasterSortedData(dataType, dataIndex, data);
    }

    private void CommunicationPairEngine_SaveSlaveSortedDataEvent(int dataType, int dataIndex, short[] data)
    {
      _debugDataController?.SaveSlaveSortedData(dataType, dataIndex, data);
    }

    /// <summary>
    /// Replays stored data instead of measuring. An active selfcheck takes priority over the view
    /// mode; B-scan, crack and map load sector data for the current layout and array mode, with
    /// crack always using matrix data and map also using the cursor position, and metrology loads
    /// A-scan and gain data. Data is applied only when every needed buffer loaded, and other modes
    /// do nothing.
    /// </summary>
    protected void DoDebugMeasurement()
    {
      if (_arraySelfcheckController.IsActive)
      {
        PlaySound();
        short[] buffer = _debugDataController.LoadSelfcheckData();
        if (buffer != null)
          _arraySelfcheckController.SetData(buffer);
      }
      else if (_config.MainViewMode.Mode == MainViewModeEnum.BSCAN)
      {
        PlaySound();
        var deviceCase = default(DataCaseEnum);
        // An 8x8 layout matches neither check and keeps the enum's default value.
        if (_config.ConnectionConfiguration.IsType8x4) deviceCase = DataCaseEnum.S8x4;
        if (_config.ConnectionConfiguration.IsType16x4) deviceCase = DataCaseEnum.D16x4;

        var arrayMode = default(DataCaseEnum);
        if (_config.ArrayMode.Mode == ArrayModeEnum.LINEAR) arrayMode = DataCaseEnum.Linear;
        if (_config.ArrayMode.Mode == ArrayModeEnum.MATRIX) arrayMode = DataCaseEnum.Matrix;

        var speedBuffer = _debugDataController.GetBscanSpeedData(deviceCase, arrayMode);
        if (speedBuffer != null)
        {
          var rawBuffer = _debugDataController.GetBscanRawData(deviceCase, arrayMode);
          if (rawBuffer != null)
          {
            _sectorScanProcessingOperations?.SetData(speedBuffer, rawBuffer);
          }
        }
      }
      else if (_config.MainViewMode.Mode == MainViewModeEnum.CRACK)
      {
        PlaySound();
        var deviceCase = default(DataCaseEnum);
        if (_config.ConnectionConfiguration.IsType8x4) deviceCase = DataCaseEnum.S8x4;
        if (_config.ConnectionConfiguration.IsType16x4) deviceCase = DataCaseEnum.D16x4;

        var arrayMode = DataCaseEnum.Matrix;

        var speedBuffer = _debugDataController.GetBscanSpeedData(deviceCase, arrayMode);
        if (speedBuffer != null)
        {
          var rawBuffer = _debugDataController.GetBscanRawData(deviceCase, arrayMode);
          if (rawBuffer != null)
          {
            _sectorScanProcessingOperations?.SetData(speedBuffer, rawBuffer);
          }
        }
      }
      else if (_config.MainViewMode.Mode == MainViewModeEnum.MAP)
      {
        PlaySound();
        var deviceCase = default(DataCaseEnum);
        if (_config.ConnectionConfiguration.IsType8x4) deviceCase = DataCaseEnum.S8x4;
        if (_config.ConnectionConfiguration.IsType16x4) deviceCase = DataCaseEnum.D16x4;

        var arrayMode = default(DataCaseEnum);
        if (_config.ArrayMode.Mode == ArrayModeEnum.LINEAR) arrayMode = DataCaseEnum.Linear;
        if (_config.ArrayMode.Mode == ArrayModeEnum.MATRIX) arrayMode = DataCaseEnum.Matrix;

        var positionX = _config.MapCursorPosition.PositionX;
        var positionY = _config.MapCursorPosition.PositionY;

        var speedBuffer = _debugDataController.GetMapSpeedData(deviceCase, arrayMode, positionX, positionY);
        if (speedBuffer != null)
        {
          var rawBuffer = _debugDataController.GetMapRawData(deviceCase, arrayMode, positionX, positionY);
          if (rawBuffer != null)
          {
            _sectorScanProcessingOperations?.SetData(speedBuffer, rawBuffer);
          }
        }
      }
      else if (_config.MainViewMode.Mode == MainViewModeEnum.METROLOGY)
      {
        var speedBuffer = _debugDataController.GetMetrologyAscanData();
        var gainBuffer = _debugDataController.GetMetrologyGainData();

        if (speedBuffer != null && gainBuffer != null)
        {
          _metrologyController.SetData(speedBuffer, gainBuffer);
        }
      }
    }

    /// <summary>
    /// Holds the marshaller, busy callback and reporting controller that every created controller
    /// receives, and detaches the marshaller again when a controller announces its disposal.
    /// </summary>
    protected class ControllersCreator
    {
      public Action<Action> InvokeActionInMainThread;
      public Action<bool, string> ActivateBusy;

      public IReportingControllerScreenshot ReportingController { get; set; }

      /// <summary>
      /// Builds the controller on the thread pool, wires the marshaller, disposal handler,
      /// reporting controller and busy callback, then calls Initialize before SetDataPath. A
      /// failure is logged and rethrown, so the returned task faults and the awaiting
      /// CreateControllers fails.
      /// </summary>
      public Task<TController> CreateController<TController>(ParameterConfig parameterConfig, string dataPath)
        where TController : IMiraDesktopController, new()
      {
        return Task.Run(() =>
        {
          var controller = new TController();
          controller.InvokeActionInMainThread += InvokeActionInMainThread;
          controller.Disposing += Controller_Disposing;
          controller.ReportingController = ReportingController;
          controller.ActivateBusy = ActivateBusy;
          Trace.TraceInformation($"Initializing controller {typeof(TController)}");
          try
          {
            controller.Initialize(parameterConfig);
            controller.SetDataPath(dataPath);
            Trace.TraceInformation($"Initializing controller {typeof(TController)} finished");
          }
          catch (Exception exc)
          {
            Trace.TraceError($"Initializing of controller {typeof(TController)} failed. Exception: {exc.Message}");
            throw;
          }
          return controller;
        });
      }

      /// <summary>
      /// Called when a controller is being disposed; it detaches this handler and the marshaller so
      /// the creator and the controller no longer reference each other through these events.
      /// </summary>
      private void Controller_Disposing(IMiraDesktopController controller)
      {
        if (controller != null)
        {
          Trace.TraceInformation($"Disposing controller {controller.GetType()}");
          controller.Disposing -= Controller_Disposing;
          controller.InvokeActionInMainThread -= InvokeActionInMainThread;
        }
      }

      /// <summary>
      /// Failures are logged and rethrown to the awaiting caller; the finished message is logged in
      /// every case, including after a failure.
      /// </summary>
      public async Task InitSectorProcessing(SectorProcessing processing)
      {
        await Task.Run(async () =>
        {
          try
          {
            Trace.TraceInformation("Start initializing SectorProcessing");
            await processing?.InitializeSaft();
          }
          catch (Exception exc)
          {
            Trace.TraceError("Initializing of SectorProcessing failed. Exception: " + exc.Message);
            throw;
          }
          finally
          {
            Trace.TraceInformation("Initializing SectorProcessing finished");
          }
        });
      }

      /// <summary>
      /// Same pattern as CreateController, except the selfcheck controller has its own Init taking
      /// only a data path and receives no reporting controller or busy callback.
      /// </summary>
      public Task<ArraySelfcheckController> CreateArraySelfcheckController(string dataPath)
      {
        return Task.Run(() =>
        {
          try
          {
            Trace.TraceInformation("Start initializing ArraySelfcheckController");
            var controller = new ArraySelfcheckController();
            controller.InvokeActionInMainThread += InvokeActionInMainThread;
            controller.Disposing += ArraySelfcheckController_Disposing;
            controller.Init(dataPath);
            return controller;
          }
          catch (Exception exc)
          {
            Trace.TraceError("Initializing of ArraySelfcheckController failed. Exception: " + exc.Message);
            throw;
          }
          finally
          {
            Trace.TraceInformation("Initializing ArraySelfcheckController finished");
          }
        });
      }

      private void ArraySelfcheckController_Disposing(ArraySelfcheckController controller)
      {
        if (controller != null)
        {
          Trace.TraceInformation($"Disposing controller {controller.GetType()}");
          controller.Disposing -= ArraySelfcheckController_Disposing;
          controller.InvokeActionInMainThread -= InvokeActionInMainThread;
        }
      }

      /// <summary>
      /// Built synchronously on the caller's thread with the app and development version strings
      /// and a method for listing subnets; no disposal handler from this creator is attached to it.
      /// </summary>
      public SetupController CreateSetupController(ParameterConfig parameterConfig, SelfcheckViewModel vm)
      {
        var setupController = new SetupController();
        setupController.InvokeActionInMainThread += InvokeActionInMainThread;
        setupController.GetSubnetsMethod = DevicesPingerHotspot.GetSubnets;
        setupController.Initialize(GetAppVersion(), GetDevVersion(), parameterConfig, vm);
        return setupController;
      }
    }

  }
}
