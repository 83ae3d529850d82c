/*
 * Coordinates a map view mode by wiring together a parameter configuration, three view controllers
 * plus a menu view model, a data manager for stored or runtime measurements, and an external
 * sector-processing engine. Parameter changes and data-manager events lead to Refresh. Refresh
 * runs full processing for offline data, runs current-shot processing when raw data exists, or
 * otherwise clears the views. Completion events from the processing engine push sizes and screen
 * data into the views, then start a one-shot timer that grabs a screenshot and flushes the
 * measurement. Initialize must come before SetDataPath, because CreateDataManager throws without a
 * config. SetSectorProcessing must come after SetDataPath, because it reads the data manager's
 * containers.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using DataManagement;
using GuiTranslation.Languages;
using MiraNeoInterfaces;
using MiraNeoParameters;
using MiraNeoPopupControls;
using MiraNeoSectorProcessing;
using ControlAdornerLayer;
using WPFShared;
using System.Timers;
using ReportingGUI;

namespace MiraNeoMapMode
{
	public class MapController : ISectorScanOperations, IMiraDesktopController
	{
		protected ParameterConfig _config;
		protected AdornerLayerController _adorner;
		protected MapMainViewController _mainViewController;
		protected MapInfoViewController _infoViewController;
		protected MapPanelViewController _panelViewController;
		protected MapMenuViewModel _menuViewModel;
		/// <summary>
		/// Set by SetData so that the next SAFT completion shows benchmark info once, then cleared
		/// there.
		/// </summary>
		protected bool _deviceData;

		protected SectorProcessing _processing;
		/// <summary>
		/// One-shot screenshot timer; creation and release are guarded by _timerLocker because
		/// Elapsed runs off the main thread.
		/// </summary>
		protected Timer _screenshotTimer;
		protected MapDataManager _dataManager;

		private readonly object _timerLocker = new object();
		/// <summary>
		/// Callback handed in at the end of a data load and run once processing reports it has
		/// finished, or at once when Refresh has nothing to process.
		/// </summary>
		private Action _onProcessingFinished;

		/// <summary>
		/// Called on the main thread from the screenshot timer; if it is unset, a null stream is
		/// passed to FlushCurrentMeasurement.
		/// </summary>
		public Func<Stream> GetScreenshotMethod;

		public event Action<Action> InvokeActionInMainThread;
		public event Action<IMiraDesktopController> Disposing;

		public Action<bool, string> ActivateBusy { get; set; }
		public IReportingControllerScreenshot ReportingController { get; set; }

		public void Initialize(ParameterConfig config)
		{
			_config = config;
			SetConfirmationMethod();
			// View creation goes through the host's dispatcher delegate; with no subscriber
			// nothing is created, and RegisterPanelEventsAndCommands then returns early because
			// the panel controller is still null.
			InvokeActionInMainThread?.Invoke(() => { CreateViewModels(); });
			RegisterPanelEventsAndCommands();
		}

		public void SetDataPath(string dataPath)
		{
			// DisposeDataManager accepts null, so the first call works; the old manager's events
			// are unhooked before the new manager replaces it, so the stale manager no longer
			// drives the views.
			DisposeDataManager(_dataManager);
			_dataManager = CreateDataManager(dataPath);
		}

		private MapDataManager CreateDataManager(string dataPath)
		{
			if (_config == null)
			{
				// Guards against SetDataPath being called before Initialize.
				throw new Exception("ParameterConfig is null");
			}
			var manager = new MapDataManager(_config, dataPath);
			manager.Initialize();
			// The delegate value is copied here, so a later assignment to this controller's
			// ActivateBusy does not reach an existing manager.
			manager.ActivateBusy = ActivateBusy;
			RegisterDataManagerEvents(manager);
			return manager;
		}

		private void DisposeDataManager(MapDataManager dataManager)
		{
			UnregisterDataManagerEvents(dataManager);
			dataManager?.Dispose();
		}

		public void CheckData()
		{
			InvokeActionInMainThread.Invoke(() => { _dataManager?.CheckLastAutoSavedData(); });
		}

		public void Dispose()
		{
			// Config and processing handlers are detached before the view controllers and the data
			// manager are disposed, so no event lands in a disposed object; Disposing is raised
			// last.
			UnregisterEvents();
			UnsubscribeProcessingFromEvents();
			UnregisterPanelEventsAndCommands();
			_mainViewController?.Dispose();
			_infoViewController?.Dispose();
			_panelViewController?.Dispose();
			DisposeDataManager(_dataManager);
			Disposing?.Invoke(this);
		}
		public void SetAsActive()
		{
			// Each call adds handlers again, so repeated activations without SetAsPassive in
			// between make every handler run more than once per event.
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
			_infoViewController?.UpdateGuiLanguage();
			_panelViewController?.UpdateGuiLanguage();
		}

		public void SetAdornerLayer(AdornerLayerController controller)
		{
			_adorner = controller;
			// Requires both SetDataPath and Initialize to have run, since neither the manager nor
			// the panel controller is null-checked here.
			_dataManager.SetAdornerLayer(controller);
			_panelViewController.SetAdornerLayer(controller);
		}

		public void SetExpert(bool isExpert)
		{
			_panelViewController.ShowExpert = isExpert;
		}

		/// <summary>
		/// These view model properties dereference the view controllers and so are only valid after
		/// CreateViewModels has run on the main thread.
		/// </summary>
		public ViewModelBase MainViewModel => _mainViewController.MainViewModel;
		public ViewModelBase InfoViewModel => _infoViewController.ViewModel;
		public ViewModelBase PanelViewModel => _panelViewController.ViewModel;
		public ViewModelBase SubMenuViewModel => _menuViewModel;

		protected virtual void CreateViewModels()
		{
			_mainViewController = new MapMainViewController(_config);
			// Adds the current invocation list of this controller's event to the child's event;
			// subscribers added here later are not passed on, and a null list adds nothing.
			_mainViewController.InvokeActionInMainThread += InvokeActionInMainThread;
			_mainViewController.CreateViewModels();

			_infoViewController = new MapInfoViewController(_config);
			_infoViewController.CreateViewModels();

			// ReportingController is copied at creation, so it must be assigned before Initialize
			// to reach the panel.
			_panelViewController = new MapPanelViewController(_config)
			{
				ReportingController = this.ReportingController
			};
			_panelViewController.CreateViewModel();

			// The menu starts with the panel OFF; each panel switch it raises is forwarded to the
			// panel controller.
			_menuViewModel = new MapMenuViewModel(MapPanelEnum.OFF);
			_menuViewModel.MapPanelChangedEvent += MenuViewModel_MapPanelChangedEvent;
			_menuViewModel.CommandAddToReport = new RelayCommand(() => AddCurrentViewToScreenshot());
		}

		private void AddCurrentViewToScreenshot()
		{
			ReportingController?.AddCurrentViewToReport();
		}

		private void MenuViewModel_MapPanelChangedEvent(MapPanelEnum obj)
		{
			_panelViewController.ChangePanelState(obj);
		}

		public void RegisterEvents()
		{
			if (_config == null)
				return;

			// Any change to these acquisition settings discards the current measurement through
			// the data manager.
			_config.Amplification.ParameterChangedEvent += Hardware_ParameterChangedEvent;
			_config.AnalogGain.ParameterChangedEvent += Hardware_ParameterChangedEvent;
			_config.HardwareTGC.ParameterChangedEvent += Hardware_ParameterChangedEvent;
			_config.HardwareTGCDelay.ParameterChangedEvent += Hardware_ParameterChangedEvent;
			_config.PeriodCount.ParameterChangedEvent += Hardware_ParameterChangedEvent;
			_config.OperatingFrequency.ParameterChangedEvent += Hardware_ParameterChangedEvent;
			_config.ArrayMode.ParameterChangedEvent += Hardware_ParameterChangedEvent;

			_config.MapCompound.ParameterChangedEvent += MapCompound_ParameterChangedEvent;
			_config.MapCursorPosition.PositionXChangedEvent += MapCursorPosition_PositionXChangedEvent;
			_config.MapCursorPosition.PositionYChangedEvent += MapCursorPosition_PositionYChangedEvent;
			// The cursor position and the shot set both decide whether data exists under the
			// cursor, so both feed the same handler; MapShots also has a second handler for sizes.
			_config.MapCursorPosition.ParameterChangedEvent += MapCurrentShot_ParameterChangedEvent;
			_config.MapShots.ParameterChangedEvent += MapCurrentShot_ParameterChangedEvent;
			_config.MapShots.ParameterChangedEvent += MapShots_ParameterChangedEvent;


			_mainViewController?.RegisterEvents();
			_infoViewController?.RegisterEvents();
			_panelViewController?.RegisterEvents();
		}

		public void UnregisterEvents()
		{
			if (_config == null)
				return;

			_config.Amplification.ParameterChangedEvent -= Hardware_ParameterChangedEvent;
			_config.AnalogGain.ParameterChangedEvent -= Hardware_ParameterChangedEvent;
			_config.HardwareTGC.ParameterChangedEvent -= Hardware_ParameterChangedEvent;
			_config.HardwareTGCDelay.ParameterChangedEvent -= Hardware_ParameterChangedEvent;
			_config.PeriodCount.ParameterChangedEvent -= Hardware_ParameterChangedEvent;
			_config.OperatingFrequency.ParameterChangedEvent -= Hardware_ParameterChangedEvent;
			_config.ArrayMode.ParameterChangedEvent -= Hardware_ParameterChangedEvent;

			_config.SectorZoom.ParameterChangedEvent -= VolumeSize_ParameterChangedEvent;
			_config.SectorPan.ParameterChangedEvent -= VolumeSize_ParameterChangedEvent;
			_config.ArrayMode.ParameterChangedEvent -= VolumeSize_ParameterChangedEvent;
			_config.MatrixStep.ParameterChangedEvent -= VolumeSize_ParameterChangedEvent;

			_config.MapCompound.ParameterChangedEvent -= MapCompound_ParameterChangedEvent;
			_config.MapCursorPosition.PositionXChangedEvent -= MapCursorPosition_PositionXChangedEvent;
			_config.MapCursorPosition.PositionYChangedEvent -= MapCursorPosition_PositionYChangedEvent;
			_config.MapCursorPosition.ParameterChangedEvent -= MapCurrentShot_ParameterChangedEvent;
			_config.MapShots.ParameterChangedEvent -= MapCurrentShot_ParameterChangedEvent;
			_config.MapShots.ParameterChangedEvent -= MapShots_ParameterChangedEvent;

			_mainViewController?.UnregisterEvents();
			_infoViewController?.UnregisterEvents();
			_panelViewController?.UnregisterEvents();
		}

		private void Hardware_ParameterChangedEvent()
		{
			// Requires a data manager, because _dataManager is not null-checked here.
			_dataManager.ThrowAwayCurrentMeasurement();
		}

		private void VolumeSize_ParameterChangedEvent()
		{
			Refresh();
		}

		private void MapCompound_ParameterChangedEvent()
		{
			_mainViewController.SetVolumeSizes();
			UpdateControllersData();
		}

		private void MapCursorPosition_PositionXChangedEvent()
		{
			// The X cursor only affects the volume in SINGLE and DEEP compound modes; in WIDE or
			// ALL an X move changes nothing here.
			if (_config.MapCompound.Compound == MapCompoundEnum.SINGLE || _config.MapCompound.Compound == MapCompoundEnum.DEEP)
			{
				_mainViewController.SetVolumeSizes();
				UpdateControllersData();
			}
		}

		private void MapCursorPosition_PositionYChangedEvent()
		{
			// The Y cursor only affects the volume in SINGLE and WIDE modes, which mirrors the X
			// handler above.
			if (_config.MapCompound.Compound == MapCompoundEnum.SINGLE || _config.MapCompound.Compound == MapCompoundEnum.WIDE)
			{
				_mainViewController.SetVolumeSizes();
				UpdateControllersData();
			}
		}

		private void MapShots_ParameterChangedEvent()
		{
			// Only the ALL compound depends on the whole shot set for its size; the screen data is
			// refreshed in every mode.
			if (_config.MapCompound.Compound == MapCompoundEnum.ALL)
			{
				_mainViewController.SetVolumeSizes();
			}
			UpdateControllersData();
		}

		private void MapCurrentShot_ParameterChangedEvent()
		{
			var exists = _config.MapShots.Exists(_config.MapCursorPosition.PositionX,
				_config.MapCursorPosition.PositionY);
			// Offline data holding a single shot always reports no data; for example, IsOffline
			// true and HasOnlySingle true gives false, and any other combination gives the shot
			// lookup result.
			_panelViewController.IsDataExists = _dataManager.IsOffline && _dataManager.HasOnlySingle ? false : exists;
		}

		protected void ResetSliceGate()
		{
			// Collapses every axis to a zero count and a 0..0 mm range with zero minimum and
			// maximum indices, which matches a cleared view.
			SetYRange(0, 0f, 0f);
			SetYCountMinimum(0);
			SetYCountMaximum(0);

			SetXRange(0, 0f, 0f);
			SetXCountMinimum(0);
			SetXCountMaximum(0);

			SetZRange(0, 0f, 0f);
			SetZCountMinimum(0);
			SetZCountMaximum(0);
		}

		protected void SetYRange(int range_count, float rangeMin, float rangeMax)
		{
			// Each axis helper applies the same count and mm range to the slice and to both gate
			// ends, keeping the three parameters in step; the count is set before the mm range.
			_config.MapSliceY.SetRange_count(range_count);
			_config.MapGateYBegin.SetRange_count(range_count);
			_config.MapGateYEnd.SetRange_count(range_count);

			_config.MapSliceY.SetRange_mm(rangeMin, rangeMax);
			_config.MapGateYBegin.SetRange_mm(rangeMin, rangeMax);
			_config.MapGateYEnd.SetRange_mm(rangeMin, rangeMax);
		}

		protected void SetYCountMinimum(int minimum)
		{
			// Minimum and maximum are index bounds and are changed separately from the range, so
			// callers set the range first.
			_config.MapSliceY.ChangeMinimum(minimum);
			_config.MapGateYBegin.ChangeMinimum(minimum);
			_config.MapGateYEnd.ChangeMinimum(minimum);
		}

		protected void SetYCountMaximum(int maximum)
		{
			_config.MapSliceY.ChangeMaximum(maximum);
			_config.MapGateYBegin.ChangeMaximum(maximum);
			_config.MapGateYEnd.ChangeMaximum(maximum);
		}

		protected void SetXRange(int rangeCount, float rangeMin, float rangeMax)
		{
			_config.MapSliceX.SetRange_count(rangeCount);
			_config.MapGateXBegin.SetRange_count(rangeCount);
			_config.MapGateXEnd.SetRange_count(rangeCount);

			_config.MapSliceX.SetRange_mm(rangeMin, rangeMax);
			_config.MapGateXBegin.SetRange_mm(rangeMin, rangeMax);
			_config.MapGateXEnd.SetRange_mm(rangeMin, rangeMax);
		}

		protected void SetXCountMinimum(int minimum)
		{
			_config.MapSliceX.ChangeMinimum(minimum);
			_config.MapGateXBegin.ChangeMinimum(minimum);
			_config.MapGateXEnd.ChangeMinimum(minimum);
		}

		protected void SetXCountMaximum(int maximum)
		{
			_config.MapSliceX.ChangeMaximum(maximum);
			_config.MapGateXBegin.ChangeMaximum(maximum);
			_config.MapGateXEnd.ChangeMaximum(maximum);
		}

		protected void SetZRange(int rangeCount, float rangeMin, float rangeMax)
		{
			_config.MapSliceZ.SetRange_count(rangeCount);
			_config.MapGateZBegin.SetRange_count(rangeCount);
			_config.MapGateZEnd.SetRange_count(rangeCount);

			_config.MapSliceZ.SetRange_mm(rangeMin, rangeMax);
			_config.MapGateZBegin.SetRange_mm(rangeMin, rangeMax);
			_config.MapGateZEnd.SetRange_mm(rangeMin, rangeMax);
		}

		protected void SetZCountMinimum(int minimum)
		{
			_config.MapSliceZ.ChangeMinimum(minimum);
			_config.MapGateZBegin.ChangeMinimum(minimum);
			_config.MapGateZEnd.ChangeMinimum(minimum);
		}

		protected void SetZCountMaximum(int maximum)
		{
			_config.MapSliceZ.ChangeMaximum(maximum);
			_config.MapGateZBegin.ChangeMaximum(maximum);
			_config.MapGateZEnd.ChangeMaximum(maximum);
		}

		protected void PropogateSizesToSliceGate()
		{
			var dimension = _config.Calculator.MapDimY_pt;
			var dimensionX = _config.Calculator.MapDimX_pt_GL;
			var dimensionZ = _config.Calculator.MapDimZ_pt_GL;

			// Y spans from back to front origin, X from left to right origin, and Z from 0 to the
			// map depth in millimetres.
			SetYRange(dimension, _config.Calculator.MapOriginYBack_mm, _config.Calculator.MapOriginYFront_mm);
			SetXRange(dimensionX, _config.Calculator.MapOriginXLeft_mm, _config.Calculator.MapOriginXRight_mm);
			SetZRange(dimensionZ, 0, _config.Calculator.MapSizeZ_mm);

			SetYCountMinimum(0);
			// Index bounds run from 0 to dimension - 1; a dimension of 0 yields a maximum of -1.
			SetYCountMaximum(dimension - 1);
			SetXCountMinimum(0);
			SetXCountMaximum(dimensionX - 1);
			SetZCountMinimum(0);
			SetZCountMaximum(dimensionZ - 1);

			// Slices are centred by integer division: a dimension of 101 puts the slice at 50, and
			// 100 puts it at 49. Gates are opened to the full range.
			_config.MapSliceY.SetNewValue(((dimension - 1) / 2));
			_config.MapSliceX.SetNewValue(((dimensionX - 1) / 2));
			_config.MapSliceZ.SetNewValue(((dimensionZ - 1) / 2));
			_config.MapGateYEnd.SetNewValue(dimension - 1);
			_config.MapGateYBegin.SetNewValue(0);
			_config.MapGateXEnd.SetNewValue(dimensionX - 1);
			_config.MapGateXBegin.SetNewValue(0);
			_config.MapGateZEnd.SetNewValue(dimensionZ - 1);
			_config.MapGateZBegin.SetNewValue(0);
		}

		protected async Task<bool> ConfirmationRequestMethod()
		{
			// The popup helper is built without an adorner and given one afterwards; the awaited
			// result is the user's answer to the recompute prompt.
			AdornerPopupWindowHelper helper = new AdornerPopupWindowHelper(null);
			helper.Adorner = _adorner;
			return await helper.ShowConfirmationWindow(GuiResource.ConfirmationRecompute);
		}

		protected void SetConfirmationMethod()
		{
			if (_config == null)
				return;
			// Each of these processing parameters asks the user through the popup before a change
			// that would force recomputation is applied.
			_config.SoftwareTGC.ConfirmationRquest = ConfirmationRequestMethod;
			_config.SoftwareTGCDelay.ConfirmationRquest = ConfirmationRequestMethod;
			_config.FilterBandwidth.ConfirmationRquest = ConfirmationRequestMethod;
			_config.SWfiltering.ConfirmationRquest = ConfirmationRequestMethod;
			_config.MaterialVelocity.ConfirmationRquest = ConfirmationRequestMethod;
			_config.DPYDelay.ConfirmationRquest = ConfirmationRequestMethod;
			_config.UseComputedVelocity.ConfirmationRquest = ConfirmationRequestMethod;
			_config.ImageQuality.ConfirmationRquest = ConfirmationRequestMethod;
			_config.ImageSmoothing.ConfirmationRquest = ConfirmationRequestMethod;
		}

		protected void ClearData()
		{
			// Clears the main view, collapses slice and gate ranges, and blanks the displayed
			// reconstruction values.
			_mainViewController.ResetData();
			ResetSliceGate();
			ResetReconstructionResult();
		}

		public void SetData(short[] speedData, short[] rawData)
		{
			// Marks this batch as coming from the device so the next SAFT completion shows
			// benchmark info once.
			_deviceData = true;
			_dataManager.SetRuntimeRawData(speedData, rawData);
			Refresh();
		}

		public void SetSectorProcessing(SectorProcessing sectorProcessing)
		{
			_processing = sectorProcessing;
			// The engine reads from and writes into the data manager's containers, which are only
			// read once here, so this call must follow SetDataPath.
			_processing.DataContainer = _dataManager.SectorDataContainer;
			_processing.MapContainer = _dataManager.MapDataContainer;
			SubscribeProcessingToEvents();
		}

		public void ReleaseSectorProcessing()
		{
			UnsubscribeProcessingFromEvents();
		}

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
				_processing.LinearSaftComputedEvent += Processing_LinearSaftComputedEvent;
				_processing.MatrixSaftComputedEvent += Processing_MatrixSaftComputedEvent;
				_processing.AllSaftComputedEvent += Processing_AllSaftComputedEvent;
			}
		}

		private void UnsubscribeProcessingFromEvents()
		{
			if (_processing != null)
			{
				UnsubscribeEventProcessingRefresh();
				_processing.LinearSaftComputedEvent -= Processing_LinearSaftComputedEvent;
				_processing.MatrixSaftComputedEvent -= Processing_MatrixSaftComputedEvent;
				_processing.AllSaftComputedEvent -= Processing_AllSaftComputedEvent;
			}
		}

		private void Processing_RefreshRequestEvent()
		{
			Refresh();
		}

		private void Refresh()
		{
			// Offline data reprocesses every shot; live data with raw samples reprocesses only the
			// current shot; otherwise the views are cleared.
			if (_dataManager.IsOffline)
			{
				_processing.DoProcessingAll();
			}
			else if (_dataManager.HasRawDataInCurrentShot)
			{
				// Busy is turned on here and turned off in Processing_SaftComputedEvent when the
				// current shot finishes.
				ActivateBusy?.Invoke(true, GuiResource.InfoProcessing);
				_processing.DoProcessingCurrent(_config.ArrayMode.Mode,
					_config.ConnectionConfiguration.ConfigurationType, false);
			}
			else
			{
				ClearData();
				// No processing runs in this branch, so the finish handler is called directly to
				// detach itself and run any pending load callback.
				_processing_OnProcessingFinished();
			}
		}

		private void Processing_LinearSaftComputedEvent()
		{
			Processing_SaftComputedEvent();
		}

		private void Processing_MatrixSaftComputedEvent()
		{
			Processing_SaftComputedEvent();
		}

		protected void Processing_SaftComputedEvent()
		{
			// Ends the busy state set in Refresh for current-shot processing.
			ActivateBusy?.Invoke(false, "");
			if (_deviceData)
			{
				_deviceData = false;
				ShowBenchmarkInfo();
			}

			// Sizes are set before the centre and the screen data, so slice and gate ranges match
			// the new volume; the screenshot timer starts last, after the view has been updated.
			_panelViewController.StartTimerForCurrentShot();
			_mainViewController.SetVolumeSizes();
			_mainViewController.SetVolumeCenter();
			UpdateControllersData();
			_panelViewController.SetSaveEnabled(_dataManager.HasAnySaftData);
			_panelViewController.SetNewEnabled(!_dataManager.IsRuntime);
			StartScreenshotTimer();
		}

		private void Processing_AllSaftComputedEvent()
		{
			_mainViewController.SetVolumeSizes();
			_mainViewController.SetVolumeCenter();
			UpdateControllersData();
			// Once every shot is computed, Save and New are enabled unconditionally, unlike the
			// per-shot path, which asks the data manager.
			_panelViewController.SetSaveEnabled(true);
			_panelViewController.SetNewEnabled(true);
			_mainViewController?.EndDataLoading();
		}

		protected void UpdateControllersData()
		{
			// Ranges are pushed before the screen data, and then the map's overflow, velocity and
			// delay results are copied into the processing display parameters.
			PropogateSizesToSliceGate();
			_mainViewController.SetSourceData(_dataManager.CreateScreenData());

			_config.ProcessingOverflow.SetNewValue(_config.MapOverflow);
			_config.ProcessingVelocity.SetNewValue(_config.MapComputedVelocity);
			_config.ProcessingDelay.SetNewValue(_config.MapComputedDelay);
		}

		protected void ShowBenchmarkInfo()
		{
			// The benchmark popup only appears when the benchmark parameter is on.
			if (!_config.Benchmark.State)
				return;

			BenchmarkMessageViewModel viewmodel = new BenchmarkMessageViewModel(_config.TimeContainer);
			AdornerPopupWindowHelper helper = new AdornerPopupWindowHelper(_adorner);
			helper.ShowWindow(viewmodel);
		}

		protected void ResetReconstructionResult()
		{
			// Setting null clears each displayed value.
			_config.CursorAmplitude.SetNewValue(null);
			_config.ProcessingOverflow.SetNewValue(null);
			_config.ProcessingVelocity.SetNewValue(null);
			_config.ProcessingDelay.SetNewValue(null);
		}

		protected void StartScreenshotTimer()
		{
			lock (_timerLocker)
			{
				// Fires once after 700 ms; each call replaces the field, and an earlier timer
				// still fires and disposes itself.
				_screenshotTimer = new Timer(700) { AutoReset = false };
				_screenshotTimer.Elapsed += ScreenshotTimer_Elapsed;
				_screenshotTimer.Start();
			}
		}

		private void ScreenshotTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			// Elapsed runs on a thread-pool thread, so the screenshot is taken through the
			// main-thread delegate; the stream stays null if there is no subscriber or no
			// screenshot method.
			Stream stream = null;
			InvokeActionInMainThread?.Invoke(() =>
			{
				stream = GetScreenshotMethod?.Invoke();
			});
			_dataManager?.FlushCurrentMeasurement(stream);
			_panelViewController.SetSaveEnabled(_dataManager.HasAnySaftData);
			_panelViewController.SetNewEnabled(!_dataManager.IsRuntime);
			lock (_timerLocker)
			{
				var timer = sender as Timer;
				if (timer != null)
				{
					timer.Stop();
					timer.Elapsed -= ScreenshotTimer_Elapsed;
					timer.Dispose();
					// The field is only cleared when it still holds this timer, so a newer timer
					// started meanwhile is kept.
					if (_screenshotTimer == timer)
						_screenshotTimer = null;
				}
			}
		}


		private void RegisterPanelEventsAndCommands()
		{
			if (_panelViewController == null)
				return;

			_panelViewController.SelectMeasurementEvent += PanelViewController_SelectMeasurementEvent;
			// Each lambda reads _dataManager when it runs, so the commands follow a manager
			// replaced by SetDataPath and do nothing while none exists.
			_panelViewController.CommandSortName = new RelayCommand(() => { _dataManager?.DoSortName(); });
			_panelViewController.CommandSortDate = new RelayCommand(() => { _dataManager?.DoSortDate(); });
			_panelViewController.CommandDataSave = new RelayCommand(() => { _dataManager?.DoDatasetSave(); });
			_panelViewController.CommandDataRename = new RelayCommand(() => { _dataManager?.DoDatasetRename(); });
			_panelViewController.CommandDataShare = new RelayCommand(() => { _dataManager?.DoDatasetShare(); });
			_panelViewController.CommandDataDelete = new RelayCommand(() => { _dataManager?.DoDatasetDelete(); });
			_panelViewController.CommandShotDelete = new RelayCommand(() => { _dataManager?.DoShotDelete(); });
			_panelViewController.CommandDataNew = new RelayCommand(() => { _dataManager?.DoDatasetNew(); });
			_panelViewController.CommandDataDefault = new RelayCommand(() => { _dataManager?.DoDatasetDefault(); });
		}

		private void UnregisterPanelEventsAndCommands()
		{
			if (_panelViewController == null)
				return;

			_panelViewController.SelectMeasurementEvent -= PanelViewController_SelectMeasurementEvent;
			// Nulling the commands drops the lambdas that capture this controller.
			_panelViewController.CommandSortName = null;
			_panelViewController.CommandSortDate = null;
			_panelViewController.CommandDataSave = null;
			_panelViewController.CommandDataRename = null;
			_panelViewController.CommandDataShare = null;
			_panelViewController.CommandDataDelete = null;
			_panelViewController.CommandShotDelete = null;
			_panelViewController.CommandDataNew = null;
			_panelViewController.CommandDataDefault = null;
		}

		protected void RegisterDataManagerEvents(MapDataManager dataManager)
		{
			if (dataManager == null)
				return;

			dataManager.EmptyDataEvent += DataManager_EmptyDataEvent;
			dataManager.EmptyPositionEvent += DataManager_EmptyPositionEvent;
			dataManager.OfflineDataEvent += DataManager_OfflineDataEvent;
			dataManager.DataListRefreshEvent += DataManager_DataListRefreshEvent;
			dataManager.DataPoolChangedEvent += DataManager_DataPoolChangedEvent;
			dataManager.DataDescriptionChanged += DataManager_DataDescriptionChanged;
			dataManager.DataBeginLoading += DataManager_BeginDataLoadEvent;
			dataManager.DataEndLoading += DataManager_EndDataLoadEvent;
		}

		private void UnregisterDataManagerEvents(MapDataManager dataManager)
		{
			if (dataManager == null)
				return;

			dataManager.EmptyDataEvent -= DataManager_EmptyDataEvent;
			dataManager.EmptyPositionEvent -= DataManager_EmptyPositionEvent;
			dataManager.OfflineDataEvent -= DataManager_OfflineDataEvent;
			dataManager.DataListRefreshEvent -= DataManager_DataListRefreshEvent;
			dataManager.DataPoolChangedEvent -= DataManager_DataPoolChangedEvent;
			dataManager.DataDescriptionChanged -= DataManager_DataDescriptionChanged;
			dataManager.DataBeginLoading -= DataManager_BeginDataLoadEvent;
			dataManager.DataEndLoading -= DataManager_EndDataLoadEvent;
		}

		private void ActivateDataManager()
		{
			// Activation refreshes the panel's measurement lists from the current data manager.
			DataManager_DataListRefreshEvent();
		}

		private void DeactivateDataManager()
		{
			_dataManager?.Deactivate();
		}

		private void PanelViewController_SelectMeasurementEvent(int id)
		{
			_dataManager.SelectData(id);
		}

		protected void DataManager_BeginDataLoadEvent()
		{
			// Refresh requests from the engine are ignored during a load, so intermediate changes
			// do not start processing.
			UnsubscribeEventProcessingRefresh();
			_mainViewController?.BeginDataLoading();
		}

		protected void DataManager_EndDataLoadEvent(Action onFinished = null)
		{
			// The finish handler is attached before the single refresh below, so that processing's
			// completion is caught; refresh requests are re-enabled afterwards.
			_onProcessingFinished = onFinished;
			if (_processing != null)
			{
				_processing.OnProcessingFinished += _processing_OnProcessingFinished;
			}
			Processing_RefreshRequestEvent();
			SubscribeEventProcessingRefresh();
		}

		private void _processing_OnProcessingFinished()
		{
			if (_processing != null)
			{
				// Detaches itself so a finish is handled once per load; the stored callback is not
				// cleared.
				_processing.OnProcessingFinished -= _processing_OnProcessingFinished;
			}
			_onProcessingFinished?.Invoke();
		}

		protected void DataManager_EmptyDataEvent()
		{
			ClearData();
			_panelViewController.SetSaveEnabled(_dataManager.HasAnySaftData);
			_panelViewController.SetNewEnabled(!_dataManager.IsRuntime);
		}

		private void DataManager_EmptyPositionEvent()
		{
			UpdateControllersData();
			_panelViewController.SetSaveEnabled(_dataManager.HasAnySaftData);
			_panelViewController.SetNewEnabled(!_dataManager.IsRuntime);
		}

		protected void DataManager_OfflineDataEvent()
		{
			// Tells the main view that it is showing stored data rather than live data.
			_mainViewController.IsOffline = true;
			UpdateControllersData();
			_panelViewController.SetSaveEnabled(_dataManager.HasAnySaftData);
			_panelViewController.SetNewEnabled(!_dataManager.IsRuntime);
		}

		private void DataManager_DataListRefreshEvent()
		{
			// Replaces the panel lists with the manager's sort type and its active and passive
			// measurements.
			_panelViewController.SetDataLists(_dataManager.SortType, _dataManager.MeasurementsActive,
				_dataManager.MeasurementsPassive);
		}

		private void DataManager_DataPoolChangedEvent(DataOperationResult obj)
		{
			// The report sub-path follows the dataset name only when the result carries an item;
			// the panel list is updated in either case.
			if (obj?.DataItem != null)
			{
				ReportingController?.SetSubPath(obj.DataItem.DataName);
			}
			_panelViewController.UpdateDataList(obj);
		}

		protected void DataManager_DataDescriptionChanged(DataItemModel obj)
		{
			// A null item passes a null sub-path to the reporting controller.
			ReportingController?.SetSubPath(obj?.DataName);
		}
	}
}
