/*
 * Builds and drives the side panel of a map mode from one shared parameter set. It creates item
 * view models for a config list and a settings list, a data panel, a navigator controller and a
 * reporting panel, and places one of them in a container view model according to the panel state.
 * Item visibility has two inputs: license features and the expert switch set VisibleByRights,
 * while the array mode, volume view and rendering type set VisibleByLogic through parameter change
 * events. A one-second timer moves the map cursor one step in the scan direction after a shot. Set
 * ReportingController first, then call CreateViewModel, and only then RegisterEvents and the
 * command and adorner setters, because these use objects that CreateViewModel makes.
 */
using System;
using System.Windows.Input;
using MiraNeoInterfaces;
using MiraNeoParameters;

namespace MiraNeoMapMode
{
    public class MapPanelViewController
    {
        #region Properties

        /// <summary>
        /// Shared parameter set; every item view model, the navigator and the data panel are built
        /// over its parameters, so they all see the same values.
        /// </summary>
        protected MiraNeoParameters.ParameterSetExt _config;
        /// <summary>
        /// Kept so the reporting factory's lambdas can reach the adorner layer set after creation;
        /// stays null until SetAdornerLayer runs.
        /// </summary>
        protected ControlAdornerLayer.AdornerLayerController _adornerLayerController;
        /// <summary>
        /// License flags, read once in the constructor; a later change to the license features does
        /// not reach these fields or the item rights set from them.
        /// </summary>
        protected bool _bEBoosting, _bDeveloper;

        /// <summary>
        /// Starts at the enum's default value, and CreateViewModel shows whatever state is held
        /// here when it finishes.
        /// </summary>
        protected MapPanelEnum _panelState;
        /// <summary>
        /// Both parameter panels have the same type and differ only in the items each list holds.
        /// </summary>
        protected MiraNeoGuiBasic.PanelParametersViewModel _panelConfigViewModel;
        protected MiraNeoGuiBasic.PanelParametersViewModel _panelSettingsViewModel;
        protected MiraNeoGuiBasic.PanelDataViewModel _panelDataViewModel;
        protected ReportingGUI.PanelReportingViewModel _panelReportingViewModel;
        protected ReportingGUI.PanelReportingViewModelFactory _reportingViewModelFactory;
        protected MiraNeoGuiBasic.ContainerViewModel _panelViewModel;

        /// <summary>
        /// These fields keep item view models that are created once and reused, because visibility
        /// rules and ShowExpert must reach the same instances that sit in the panel lists.
        /// </summary>
        protected MiraNeoGuiBasic.ParameterItemViewModel _dpyDelayItemVM;
        protected MiraNeoGuiBasic.ParameterItemViewModel _imageQualityItemVM;
        protected MiraNeoGuiBasic.ParameterItemViewModel _imageSmoothingItemVM;
        protected MiraNeoGuiBasic.ParameterItemViewModel _linearAveragingItemVM;
        protected MiraNeoGuiBasic.ParameterItemViewModel _energyBoostingItemVM;
        protected MiraNeoGuiBasic.ParameterItemViewModel _softwareTGCItemVM;
        protected MiraNeoGuiBasic.ParameterItemViewModel _softwareTGCDelayItemVM;

        /// <summary>
        /// Settings items whose visibility follows the rendering type, the volume view or the
        /// expert switch.
        /// </summary>
        protected MiraNeoGuiBasic.ParameterItemViewModel _thresholdItemVM;
        protected MiraNeoGuiBasic.ParameterItemViewModel _opacityItemVM;
        protected MiraNeoGuiBasic.ParameterItemViewModel _isoLevelItemVM;
        protected MiraNeoGuiBasic.ParameterItemViewModel _volumeHelpedViewItemVM;
        protected MiraNeoGuiBasic.ParameterItemViewModel _projectionScalingItemVM;
        protected MiraNeoGuiBasic.ParameterItemViewModel _truncateProjectionItemVM;
        protected MiraNeoGuiBasic.ParameterItemViewModel _boundingBoxVisibilityItemVM;
        protected MiraNeoGuiBasic.ParameterItemViewModel _navigatorVisibilityItemVM;
        protected MiraNeoGuiBasic.ParameterItemViewModel _sliceYItemVM;
        protected MiraNeoGuiBasic.ParameterItemViewModel _sliceXItemVM;
        protected MiraNeoGuiBasic.ParameterItemViewModel _sliceZItemVM;
        protected MiraNeoGuiBasic.ParameterItemViewModel _gateYBeginItemVM;
        protected MiraNeoGuiBasic.ParameterItemViewModel _gateYEndItemVM;
        protected MiraNeoGuiBasic.ParameterItemViewModel _gateXBeginItemVM;
        protected MiraNeoGuiBasic.ParameterItemViewModel _gateXEndItemVM;
        protected MiraNeoGuiBasic.ParameterItemViewModel _gateZBeginItemVM;
        protected MiraNeoGuiBasic.ParameterItemViewModel _gateZEndItemVM;

        protected MapNavigatorController _navigatorController;
        /// <summary>
        /// Interval timer that moves the cursor once per shot; it is created in
        /// InitializeNavigatorController and is null until then.
        /// </summary>
        protected System.Timers.Timer _timer;

        /// <summary>
        /// Read only when CreateViewModel builds the reporting factory, so a value assigned after
        /// that is not passed on.
        /// </summary>
        public IReportingControllerScreenshot ReportingController { get; set; }

        #endregion

        /// <summary>
        /// Stores the parameter set and reads the EBoosting and Developer features once; no view
        /// models exist until CreateViewModel runs.
        /// </summary>
        public MapPanelViewController(MiraNeoParameters.ParameterSetExt config)
        {
            _config = config;
            _bEBoosting = _config.FeaturesContainer.HasFeature(LicensingEngine.FeatureType.EBoosting);
            _bDeveloper = _config.FeaturesContainer.HasFeature(LicensingEngine.FeatureType.Developer);
        }

        public void Dispose()
        {
        }
        /// <summary>
        /// Each step is guarded by a null check, so this is safe to call before CreateViewModel and
        /// then does nothing.
        /// </summary>
        public void UpdateGuiLanguage()
        {
            if (_navigatorController!=null)
                _navigatorController.UpdateGuiLanguage();

            // Both parameter panels re-read their bindings so labels take the new language.
            if (_panelConfigViewModel != null)
                _panelConfigViewModel.RefreshDataBindings();

            if (_panelSettingsViewModel != null)
                _panelSettingsViewModel.RefreshDataBindings();
        }

        #region AdornerLayer

        /// <summary>
        /// Requires CreateViewModel first, since it calls both parameter panels directly; the
        /// reporting lambdas read the stored field at call time, so they pick up this controller
        /// even though they were made earlier.
        /// </summary>
        public virtual void SetAdornerLayer(ControlAdornerLayer.AdornerLayerController controller)
        {
            _adornerLayerController = controller;
            _panelConfigViewModel.SetAdornerLayer(controller);
            _panelSettingsViewModel.SetAdornerLayer(controller);
        }

        /// <summary>
        /// Write-only switch that sets VisibleByRights on the combined delay item, the three slice
        /// items and the six gate items. It leaves linear averaging and energy boosting alone,
        /// because their rights come from the license flags. It must run after CreateViewModel.
        /// </summary>
        public bool ShowExpert
        {
            set
            {
                _dpyDelayItemVM.VisibleByRights = value;
                _sliceYItemVM.VisibleByRights = value;
                _sliceXItemVM.VisibleByRights = value;
                _sliceZItemVM.VisibleByRights = value;
                _gateYBeginItemVM.VisibleByRights = value;
                _gateYEndItemVM.VisibleByRights = value;
                _gateXBeginItemVM.VisibleByRights = value;
                _gateXEndItemVM.VisibleByRights = value;
                _gateZBeginItemVM.VisibleByRights = value;
                _gateZEndItemVM.VisibleByRights = value;
            }
        }

        #endregion

        #region Class controller of map panel

        /// <summary>
        /// Exposes the container whose ContentVM holds the active panel; it is null before
        /// CreateViewModel.
        /// </summary>
        public WPFShared.ViewModelBase ViewModel { get { return _panelViewModel; } }
        /// <summary>
        /// Returns early when the state has not changed, so the content view model is only swapped
        /// on a real change.
        /// </summary>
        public void ChangePanelState(MapPanelEnum obj)
        {
            if (_panelState == obj)
                return;
            _panelState = obj;
            UpdatePanelControl();
        }

        /// <summary>
        /// Maps the state to one panel view model; any state not listed sets ContentVM to null and
        /// leaves the panel empty. For example GRID shows the navigator controller's view model.
        /// </summary>
        private void UpdatePanelControl()
        {
            switch (_panelState)
            {
                default:
                    _panelViewModel.ContentVM = null;
                    break;
                case MapPanelEnum.DATA:
                    _panelViewModel.ContentVM = _panelDataViewModel;
                    break;
                case MapPanelEnum.GRID:
                    _panelViewModel.ContentVM = _navigatorController.ViewModel;
                    break;
                case MapPanelEnum.CONFIG:
                    _panelViewModel.ContentVM = _panelConfigViewModel;
                    break;
                case MapPanelEnum.SETTINGS:
                    _panelViewModel.ContentVM = _panelSettingsViewModel;
                    break;
                case MapPanelEnum.REPORTING:
                    _panelViewModel.ContentVM = _panelReportingViewModel;
                    break;
            }
        }

        #region Create ViewModel

        /// <summary>
        /// The order of steps matters. The reused items must exist before the list initializers
        /// that reference them, and each list's visibility update runs right after that list. The
        /// navigator must exist before UpdatePanelControl can show GRID. The container is created
        /// last and then filled for the current state.
        /// </summary>
        public void CreateViewModel()
        {
            CreateConfigParameterItems();
            CreateSettingsParameterItems();

            // Config list in display order: reused fields are placed at their positions between
            // items built inline, and inline items have no field, so no visibility rule reaches
            // them.
            _panelConfigViewModel = new MiraNeoGuiBasic.PanelParametersViewModel
            {
                ListParameters = new System.Collections.ObjectModel.ObservableCollection<MiraNeoGuiBasic.ParameterItemViewModel>(
                    new[]
                    {
                        new MiraNeoGuiBasic.ParameterItemViewModel(_config.ArrayMode, new MiraNeoPopupControls.ArrayModeSelectionViewModel(_config.ArrayMode)),
                        new MiraNeoGuiBasic.ParameterItemViewModel(_config.AnalogGain, new MiraNeoPopupControls.ParameterValueEditViewModel(_config.AnalogGain)),

                        new MiraNeoGuiBasic.ParameterItemViewModel(_config.ColorGain, new MiraNeoPopupControls.ParameterValueEditViewModel(_config.ColorGain)),

                        new MiraNeoGuiBasic.ParameterItemViewModel(_config.UseComputedVelocity),
                        new MiraNeoGuiBasic.ParameterItemViewModel(_config.MaterialVelocity, new MiraNeoPopupControls.ParameterValueEditViewModel(_config.MaterialVelocity)),
                        _dpyDelayItemVM,

                        new MiraNeoGuiBasic.ParameterItemViewModel(_config.OperatingFrequency, new MiraNeoPopupControls.ParameterValueEditViewModel(_config.OperatingFrequency)),
                        new MiraNeoGuiBasic.ParameterItemViewModel(_config.FilterBandwidth, new MiraNeoPopupControls.ParameterValueEditViewModel(_config.FilterBandwidth)),
                        new MiraNeoGuiBasic.ParameterItemViewModel(_config.SWfiltering),


                        new MiraNeoGuiBasic.ParameterItemViewModel(_config.AscanTGCVisibility),
                        new MiraNeoGuiBasic.ParameterItemViewModel(_config.HardwareTGC, new MiraNeoPopupControls.ParameterValueEditViewModel(_config.HardwareTGC)),
                        new MiraNeoGuiBasic.ParameterItemViewModel(_config.HardwareTGCDelay, new MiraNeoPopupControls.ParameterValueEditViewModel(_config.HardwareTGCDelay)),
                        _softwareTGCItemVM,
                        _softwareTGCDelayItemVM,

                        new MiraNeoGuiBasic.ParameterItemViewModel(_config.PeriodCount),

                        _imageQualityItemVM,
                        _imageSmoothingItemVM,

                        _linearAveragingItemVM,
                        _energyBoostingItemVM,

                        new MiraNeoGuiBasic.ParameterItemViewModel(_config.MapOriginX, new MiraNeoPopupControls.ParameterValueEditViewModel(_config.MapOriginX)),
                        new MiraNeoGuiBasic.ParameterItemViewModel(_config.MapOriginY, new MiraNeoPopupControls.ParameterValueEditViewModel(_config.MapOriginY)),

                        new MiraNeoGuiBasic.ParameterItemViewModel(_config.MapStepX, new MiraNeoPopupControls.ParameterValueEditViewModel(_config.MapStepX)),
                        new MiraNeoGuiBasic.ParameterItemViewModel(_config.MapStepY, new MiraNeoPopupControls.ParameterValueEditViewModel(_config.MapStepY)),

                        new MiraNeoGuiBasic.ParameterItemViewModel(_config.MapDirection, new MiraNeoPopupControls.MapScanDirectionSelectionViewModel(_config.MapDirection)),
                        new MiraNeoGuiBasic.ParameterItemViewModel(_config.MapCompound, new MiraNeoPopupControls.MapCompoundSelectionViewModel(_config.MapCompound)),

                        new MiraNeoGuiBasic.ParameterItemViewModel(_config.MapSizeX, new MiraNeoPopupControls.ParameterValueEditViewModel(_config.MapSizeX)),
                        new MiraNeoGuiBasic.ParameterItemViewModel(_config.MapSizeY, new MiraNeoPopupControls.ParameterValueEditViewModel(_config.MapSizeY)),
                    })
            };

            // Sets the array-mode visibility once at creation; RegisterEvents later keeps it in
            // step with changes.
            UpdatePanelConfigList();

            // ColorGain is also in the config list; each list gets its own item view model over
            // the same parameter, so an edit made in either list changes the one value.
            _panelSettingsViewModel = new MiraNeoGuiBasic.PanelParametersViewModel
            {
                ListParameters = new System.Collections.ObjectModel.ObservableCollection<MiraNeoGuiBasic.ParameterItemViewModel>(
                    new[]
                    {
                        new MiraNeoGuiBasic.ParameterItemViewModel(_config.SectorZoom, new MiraNeoPopupControls.SectorZoomSelectionViewModel(_config.SectorZoom)),
                        new MiraNeoGuiBasic.ParameterItemViewModel(_config.SectorPan, new MiraNeoPopupControls.SectorPanSelectionViewModel(_config.SectorPan)),
                        new MiraNeoGuiBasic.ParameterItemViewModel(_config.AxisPosition, new MiraNeoPopupControls.AxisPositionSelectionViewModel(_config.AxisPosition)),

                        new MiraNeoGuiBasic.ParameterItemViewModel(_config.ColorGain, new MiraNeoPopupControls.ParameterValueEditViewModel(_config.ColorGain)),

                        new MiraNeoGuiBasic.ParameterItemViewModel(_config.CursorType, new MiraNeoPopupControls.CursorTypeSelectionViewModel(_config.CursorType)),

                        new MiraNeoGuiBasic.ParameterItemViewModel(_config.MapVolumeView, new MiraNeoPopupControls.VolumeViewSelectionViewModel(_config.MapVolumeView)),
                        new MiraNeoGuiBasic.ParameterItemViewModel(_config.MapRenderingType, new MiraNeoPopupControls.RenderingTypeSelectionViewModel(_config.MapRenderingType)),

                        _thresholdItemVM,
                        _opacityItemVM,
                        _isoLevelItemVM,

                        _volumeHelpedViewItemVM,
                        _boundingBoxVisibilityItemVM,
                        _navigatorVisibilityItemVM,
                        _projectionScalingItemVM,
                        _truncateProjectionItemVM,

                        _sliceYItemVM,
                        _sliceXItemVM,
                        _sliceZItemVM,

                        _gateYBeginItemVM,
                        _gateYEndItemVM,
                        _gateXBeginItemVM,
                        _gateXEndItemVM,
                        _gateZBeginItemVM,
                        _gateZEndItemVM,
                    })
            };

            // Sets rendering-type and volume-view visibility once at creation.
            UpdatePanelSettingsList();

            InitializeNavigatorController();

            // The data panel is built here, so RegisterDataEvents, the data commands and the data
            // list methods only work after this line.
            _panelDataViewModel = new MiraNeoGuiBasic.PanelDataViewModel(_config);

            // Passes ReportingController as it stands at this moment.
            InitializeReportingPanel();

            _panelViewModel = new MiraNeoGuiBasic.ContainerViewModel();
            // Shows the panel for the state held now, which may already have been set by an
            // earlier ChangePanelState.
            UpdatePanelControl();
        }

        /// <summary>
        /// Virtual so a derived mode can build these items differently; UpdatePanelConfigList and
        /// ShowExpert expect every field set here to be non-null.
        /// </summary>
        protected virtual void CreateConfigParameterItems()
        {
            // The item shows CombinedDelay but its edit popup changes DPYDelay.
            _dpyDelayItemVM = new MiraNeoGuiBasic.ParameterItemViewModel(_config.CombinedDelay, new MiraNeoPopupControls.ParameterValueEditViewModel(_config.DPYDelay));
            _imageQualityItemVM = new MiraNeoGuiBasic.ParameterItemViewModel(_config.ImageQuality, new MiraNeoPopupControls.ImageQualitySelectionViewModel(_config.ImageQuality));
            _imageSmoothingItemVM = new MiraNeoGuiBasic.ParameterItemViewModel(_config.ImageSmoothing, new MiraNeoPopupControls.ImageSmothingSelectionViewModel(_config.ImageSmoothing));
            _linearAveragingItemVM = new MiraNeoGuiBasic.ParameterItemViewModel(_config.LinearAveraging, new MiraNeoPopupControls.ParameterValueEditViewModel(_config.LinearAveraging));
            _energyBoostingItemVM = new MiraNeoGuiBasic.ParameterItemViewModel(_config.EnergyBoosting, new MiraNeoPopupControls.EnergyBoostingSelectionViewModel(_config.EnergyBoosting));
            _softwareTGCItemVM = new MiraNeoGuiBasic.ParameterItemViewModel(_config.SoftwareTGC, new MiraNeoPopupControls.ParameterValueEditViewModel(_config.SoftwareTGC));
            _softwareTGCDelayItemVM = new MiraNeoGuiBasic.ParameterItemViewModel(_config.SoftwareTGCDelay, new MiraNeoPopupControls.ParameterValueEditViewModel(_config.SoftwareTGCDelay));

            // Rights come from the license: linear averaging needs the Developer feature and
            // energy boosting needs EBoosting. This flag is separate from the VisibleByLogic flag
            // set from the array mode.
            _linearAveragingItemVM.VisibleByRights = _bDeveloper;
            _energyBoostingItemVM.VisibleByRights = _bEBoosting;
        }

        /// <summary>
        /// Items bound to one array mode are hidden in the others: image quality appears only in
        /// MATRIX mode; smoothing, linear averaging and energy boosting only in LINEAR mode.
        /// </summary>
        protected virtual void UpdatePanelConfigList()
        {
            _imageQualityItemVM.VisibleByLogic = _config.ArrayMode.Mode == ArrayModeEnum.MATRIX;
            _imageSmoothingItemVM.VisibleByLogic = _config.ArrayMode.Mode == ArrayModeEnum.LINEAR;
            _linearAveragingItemVM.VisibleByLogic = _config.ArrayMode.Mode == ArrayModeEnum.LINEAR;
            _energyBoostingItemVM.VisibleByLogic = _config.ArrayMode.Mode == ArrayModeEnum.LINEAR;
        }

        /// <summary>
        /// Not virtual, unlike the config counterpart; it builds every settings item that
        /// UpdatePanelSettingsList, ShowExpert and the settings list reference.
        /// </summary>
        protected void CreateSettingsParameterItems()
        {
            _thresholdItemVM = new MiraNeoGuiBasic.ParameterItemViewModel(_config.MapThreshold, new MiraNeoPopupControls.ParameterValueEditViewModel(_config.MapThreshold));
            _opacityItemVM = new MiraNeoGuiBasic.ParameterItemViewModel(_config.MapOpacity, new MiraNeoPopupControls.ParameterValueEditViewModel(_config.MapOpacity));
            _isoLevelItemVM = new MiraNeoGuiBasic.ParameterItemViewModel(_config.MapIsoLevel, new MiraNeoPopupControls.ParameterValueEditViewModel(_config.MapIsoLevel));
            // Boolean-style items such as this one get no edit popup, unlike items built with a
            // second argument.
            _volumeHelpedViewItemVM = new MiraNeoGuiBasic.ParameterItemViewModel(_config.MapVolumeHelpedView);
            _projectionScalingItemVM = new MiraNeoGuiBasic.ParameterItemViewModel(_config.MapProjectionScaling, new MiraNeoPopupControls.ProjectionScalingSelectionViewModel(_config.MapProjectionScaling));
            _truncateProjectionItemVM = new MiraNeoGuiBasic.ParameterItemViewModel(_config.MapTruncateProjection);
            _boundingBoxVisibilityItemVM = new MiraNeoGuiBasic.ParameterItemViewModel(_config.MapBoundingBoxVisibility);
            _navigatorVisibilityItemVM = new MiraNeoGuiBasic.ParameterItemViewModel(_config.MapNavigatorVisibility);
            _sliceYItemVM = new MiraNeoGuiBasic.ParameterItemViewModel(_config.MapSliceY, new MiraNeoPopupControls.ParameterValueEditViewModel(_config.MapSliceY));
            _sliceXItemVM = new MiraNeoGuiBasic.ParameterItemViewModel(_config.MapSliceX, new MiraNeoPopupControls.ParameterValueEditViewModel(_config.MapSliceX));
            _sliceZItemVM = new MiraNeoGuiBasic.ParameterItemViewModel(_config.MapSliceZ, new MiraNeoPopupControls.ParameterValueEditViewModel(_config.MapSliceZ));
            _gateYBeginItemVM = new MiraNeoGuiBasic.ParameterItemViewModel(_config.MapGateYBegin, new MiraNeoPopupControls.ParameterValueEditViewModel(_config.MapGateYBegin));
            _gateYEndItemVM = new MiraNeoGuiBasic.ParameterItemViewModel(_config.MapGateYEnd, new MiraNeoPopupControls.ParameterValueEditViewModel(_config.MapGateYEnd));
            _gateXBeginItemVM = new MiraNeoGuiBasic.ParameterItemViewModel(_config.MapGateXBegin, new MiraNeoPopupControls.ParameterValueEditViewModel(_config.MapGateXBegin));
            _gateXEndItemVM = new MiraNeoGuiBasic.ParameterItemViewModel(_config.MapGateXEnd, new MiraNeoPopupControls.ParameterValueEditViewModel(_config.MapGateXEnd));
            _gateZBeginItemVM = new MiraNeoGuiBasic.ParameterItemViewModel(_config.MapGateZBegin, new MiraNeoPopupControls.ParameterValueEditViewModel(_config.MapGateZBegin));
            _gateZEndItemVM = new MiraNeoGuiBasic.ParameterItemViewModel(_config.MapGateZEnd, new MiraNeoPopupControls.ParameterValueEditViewModel(_config.MapGateZEnd));
        }

        /// <summary>
        /// Threshold appears for MIP and TEXTURE, opacity only for
        /// TEXTURE, and iso level only for ISO. Slices and gates exclude
        /// each other: the three slice items appear only with SLICE, and the six gate items
        /// with every other rendering type.
        /// </summary>
        private void UpdatePanelSettingsList()
        {
            // The rendering type is read again on each line here; if it changed in between, items
            // could be judged against different values.
            _thresholdItemVM.VisibleByLogic = _config.MapRenderingType.Type == RenderingTypeEnum.MIP || _config.MapRenderingType.Type == RenderingTypeEnum.TEXTURE;
            _opacityItemVM.VisibleByLogic = _config.MapRenderingType.Type == RenderingTypeEnum.TEXTURE;
            _isoLevelItemVM.VisibleByLogic = _config.MapRenderingType.Type == RenderingTypeEnum.ISO;

            // The volume view is read once, so all five items below are judged against the same
            // value. Bounding box and navigator appear only for the V and BCDV views. Projection scaling
            // and truncation appear for every view that gets the helped-view item, and also for
            // BCDV.
            var view = _config.MapVolumeView.VolumeView;
            _volumeHelpedViewItemVM.VisibleByLogic = view == VolumeViewEnum.C  || view == VolumeViewEnum.B  || view == VolumeViewEnum.D;
            _boundingBoxVisibilityItemVM.VisibleByLogic = view == VolumeViewEnum.V || view == VolumeViewEnum.BCDV;
            _navigatorVisibilityItemVM.VisibleByLogic = view == VolumeViewEnum.V || view == VolumeViewEnum.BCDV;
            _projectionScalingItemVM.VisibleByLogic = view == VolumeViewEnum.C  || view == VolumeViewEnum.B || view == VolumeViewEnum.D || view == VolumeViewEnum.BCDV;
            _truncateProjectionItemVM.VisibleByLogic = view == VolumeViewEnum.C || view == VolumeViewEnum.B || view == VolumeViewEnum.D || view == VolumeViewEnum.BCDV;

            // The three slice items share one test, so they always appear together.
            _sliceYItemVM.VisibleByLogic = _config.MapRenderingType.Type == RenderingTypeEnum.SLICE;
            _sliceXItemVM.VisibleByLogic = _config.MapRenderingType.Type == RenderingTypeEnum.SLICE;
            _sliceZItemVM.VisibleByLogic = _config.MapRenderingType.Type == RenderingTypeEnum.SLICE;

            // The gate tests are the exact negation of the slice test, so for any rendering type
            // either the slices or the gates show, never both and never neither.
            _gateYBeginItemVM.VisibleByLogic = _config.MapRenderingType.Type != RenderingTypeEnum.SLICE;
            _gateYEndItemVM.VisibleByLogic = _config.MapRenderingType.Type != RenderingTypeEnum.SLICE;
            _gateXBeginItemVM.VisibleByLogic = _config.MapRenderingType.Type != RenderingTypeEnum.SLICE;
            _gateXEndItemVM.VisibleByLogic = _config.MapRenderingType.Type != RenderingTypeEnum.SLICE;
            _gateZBeginItemVM.VisibleByLogic = _config.MapRenderingType.Type != RenderingTypeEnum.SLICE;
            _gateZEndItemVM.VisibleByLogic = _config.MapRenderingType.Type != RenderingTypeEnum.SLICE;
        }

        /// <summary>
        /// Builds the reporting view model through a factory and hands it callbacks for closing and
        /// showing popups.
        /// </summary>
        private void InitializeReportingPanel()
        {
            _reportingViewModelFactory = new ReportingGUI.PanelReportingViewModelFactory
            {
                ReportingController = this.ReportingController,
                CloseMessageBox = () => _adornerLayerController?.Close(),
                ShowMessagePopup = (vm) => _adornerLayerController?.ShowMessagePopup(vm)
            };

            _panelReportingViewModel = _reportingViewModelFactory.GetPanelReportingViewModel();
        }

        #endregion

        #endregion

        #region Class controller of map data

        /// <summary>
        /// Requires CreateViewModel first, because the handlers update the item view models. Each
        /// call adds the handlers again, so calls should pair with UnregisterEvents.
        /// </summary>
        public void RegisterEvents()
        {
            _config.ArrayMode.ParameterChangedEvent += ArrayMode_ParameterChangedEvent;
            // Volume view and rendering type share one handler, because both feed
            // UpdatePanelSettingsList.
            _config.MapVolumeView.ParameterChangedEvent += VolumeViewAndRenderingType_ParameterChangedEvent;
            _config.MapRenderingType.ParameterChangedEvent += VolumeViewAndRenderingType_ParameterChangedEvent;

            // Adds the data panel subscription, which is skipped if the data panel has not been
            // created.
            RegisterDataEvents();

            // Runs both handlers once so visibility matches the current values without waiting for
            // a change.
            ArrayMode_ParameterChangedEvent();
            VolumeViewAndRenderingType_ParameterChangedEvent();
        }

        /// <summary>
        /// Removes the same handlers; in C#, removing a handler that was never added has no effect,
        /// so this is harmless before RegisterEvents.
        /// </summary>
        public void UnregisterEvents()
        {
            _config.ArrayMode.ParameterChangedEvent -= ArrayMode_ParameterChangedEvent;
            _config.MapVolumeView.ParameterChangedEvent -= VolumeViewAndRenderingType_ParameterChangedEvent;
            _config.MapRenderingType.ParameterChangedEvent -= VolumeViewAndRenderingType_ParameterChangedEvent;

            UnregisterDataEvents();
        }

        /// <summary>
        /// Any array mode change re-applies the config list visibility rules.
        /// </summary>
        private void ArrayMode_ParameterChangedEvent()
        {
            UpdatePanelConfigList();
        }

        /// <summary>
        /// Any volume view or rendering type change re-applies the whole settings rule set.
        /// </summary>
        private void VolumeViewAndRenderingType_ParameterChangedEvent()
        {
            UpdatePanelSettingsList();
        }

        /// <summary>
        /// Write-only forwarders that set commands on the data panel; they need CreateViewModel
        /// first, since the data panel is dereferenced directly.
        /// </summary>
        public ICommand CommandSortName { set { _panelDataViewModel.CommandSortName = value; } }
        public ICommand CommandSortDate { set { _panelDataViewModel.CommandSortDate = value; } }
        public ICommand CommandDataSave { set { _panelDataViewModel.CommandSave = value; } }
        public ICommand CommandDataRename { set { _panelDataViewModel.CommandRename = value; } }
        public ICommand CommandDataShare { set { _panelDataViewModel.CommandShare = value; } }
        public ICommand CommandDataDelete { set { _panelDataViewModel.CommandDelete = value; } }
        public ICommand CommandDataNew { set { _panelDataViewModel.CommandNew = value; } }
        public ICommand CommandDataDefault { set { _panelDataViewModel.CommandDefault = value; } }

        /// <summary>
        /// The null check lets RegisterEvents run before the data panel exists, but then no
        /// subscription is made and a later call is needed.
        /// </summary>
        private void RegisterDataEvents()
        {
            if (_panelDataViewModel != null)
            {
                _panelDataViewModel.SelectMeasurementEvent += PanelDataViewModel_SelectMeasurementEvent;
            }
        }

        private void UnregisterDataEvents()
        {
            if (_panelDataViewModel != null)
            {
                _panelDataViewModel.SelectMeasurementEvent -= PanelDataViewModel_SelectMeasurementEvent;
            }
        }

        /// <summary>
        /// Passes the selected measurement's integer up to this controller's own subscribers; with
        /// no subscribers the null-conditional call does nothing.
        /// </summary>
        private void PanelDataViewModel_SelectMeasurementEvent(int obj)
        {
            SelectMeasurementEvent?.Invoke(obj);
        }

        /// <summary>
        /// Raised only through the data panel's SelectMeasurementEvent, and only while
        /// RegisterEvents is in effect.
        /// </summary>
        public event Action<int> SelectMeasurementEvent;

        /// <summary>
        /// Forwards the sort type and both item lists to the data panel.
        /// </summary>
        public void SetDataLists(DataSortTypeEnum sortType, System.Collections.Generic.IEnumerable<MiraNeoGuiBasic.DataItemViewModel> listA, System.Collections.Generic.IEnumerable<MiraNeoGuiBasic.DataItemViewModel> listP)
        {
            _panelDataViewModel.SetDataLists(sortType, listA, listP);
        }

        public void UpdateDataList(DataManagement.DataOperationResult obj)
        {
            _panelDataViewModel.UpdateDataList(obj);
        }

        /// <summary>
        /// Enables or disables the data panel's Save action.
        /// </summary>
        public void SetSaveEnabled(bool bEnabled)
        {
            _panelDataViewModel.IsEnabledSave = bEnabled;
        }

        public void SetNewEnabled(bool bEnabled)
        {
            _panelDataViewModel.IsEnabledNew = bEnabled;
        }

        /// <summary>
        /// Forwards the delete command to the navigator, so it needs CreateViewModel first.
        /// </summary>
        public ICommand CommandShotDelete { set { _navigatorController.CommandDelete = value; } }

        /// <summary>
        /// Creates the navigator over the shared parameters and a 1000 ms timer that is wired but
        /// not started; StartTimerForCurrentShot starts it.
        /// </summary>
        protected void InitializeNavigatorController()
        {
            _navigatorController = new MapNavigatorController(_config);

            // The interval is 1000 ms, so the cursor step happens about one second after each
            // start.
            _timer = new System.Timers.Timer(1000);
            _timer.Elapsed += Timer_Elapsed;
        }

        /// <summary>
        /// Stops the timer before moving, so each StartTimerForCurrentShot gives at most one cursor
        /// step even though the timer would otherwise repeat every second.
        /// </summary>
        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            _timer.Stop();
            switch (_config.MapDirection.ScanDirection)
            {
                // Scan directions other than the four listed leave the cursor where it is.
                default:
                    break;
                case ScanDirectionEnum.LEFT:
                    // Left steps back along X, limited by the X size of the map.
                    _config.MapCursorPosition.DecrementPositionX(_config.MapSizeX.Size);
                    break;
                case ScanDirectionEnum.RIGHT:
                    // Right steps forward along X, limited by the X size of the map.
                    _config.MapCursorPosition.IncrementPositionX(_config.MapSizeX.Size);
                    break;
                case ScanDirectionEnum.UP:
                    // Up steps back along Y, limited by the Y size of the map.
                    _config.MapCursorPosition.DecrementPositionY(_config.MapSizeY.Size);
                    break;
                case ScanDirectionEnum.DOWN:
                    // Down steps forward along Y, limited by the Y size of the map.
                    _config.MapCursorPosition.IncrementPositionY(_config.MapSizeY.Size);
                    break;
            }
        }

        /// <summary>
        /// Restarts the one-second countdown; a second call before it elapses still yields a single
        /// step.
        /// </summary>
        public void StartTimerForCurrentShot()
        {
            _timer.Start();
        }

        /// <summary>
        /// Write-only forwarder telling the navigator whether data exists; requires the navigator
        /// created in CreateViewModel.
        /// </summary>
        public bool IsDataExists { set { _navigatorController.IsDataExists = value; } }

        #endregion
    }
}
