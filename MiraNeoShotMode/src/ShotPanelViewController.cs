/*
 * Builds and switches a shot-mode side panel among data, config, settings and reporting view
 * models, shown one at a time through a single container view model. CreateViewModel must run
 * first. It asks the subclass for its parameter items and lists, builds every panel view model and
 * then sets the container's content from the current panel state. Most other members use those
 * objects without null checks. Settings visibility is recomputed from the subclass's rendering
 * type and volume view, and measurement selections from the data panel are passed on through
 * SelectMeasurementEvent once RegisterEvents has run.
 */
using ControlAdornerLayer;
using MiraNeoGuiBasic;
using MiraNeoInterfaces;
using MiraNeoParameters;
using MiraNeoPopupControls;
using ReportingGUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using WPFShared;

namespace MiraNeoShotMode
{
    /// <summary>
    /// Subclasses supply the config and settings lists, the settings items and the current
    /// rendering type and volume view. This base class decides which items are visible and which
    /// panel is shown.
    /// </summary>
    public abstract class ShotPanelViewController
    {
        /// <summary>
        /// This is read only in InitializeReportingPanel during CreateViewModel, so it must be set
        /// before that call. Setting it afterwards does not reach the reporting factory.
        /// </summary>
        public IReportingControllerScreenshot ReportingController { get; set; }
        protected ParameterSet _config;
        protected AdornerLayerController _adornerLayerController;

        /// <summary>
        /// These licence flags are read once in the constructor and are not refreshed.
        /// </summary>
        protected bool _bEBoosting;
        protected bool _bDeveloper;

        /// <summary>
        /// This holds the enum's default value until ChangePanelState assigns another one.
        /// </summary>
        protected ShotPanelEnum _panelState;

        protected PanelParametersViewModel _panelConfigViewModel;
        protected PanelParametersViewModel _panelSettingsViewModel;
        protected PanelDataViewModel _panelDataViewModel;
        protected PanelReportingViewModel _panelReportingViewModel;
        protected PanelReportingViewModelFactory _reportingViewModelFactory;

        protected ContainerViewModel _panelViewModel;
        protected List<ParameterItemViewModel> _parameterList = new List<ParameterItemViewModel>();

        /// <summary>
        /// Only the delay item is assigned in this class. The settings, slice and gate items must
        /// be assigned by the subclass before CreateViewModel runs, because UpdatePanelSettingsList
        /// and ShowExpert dereference them.
        /// </summary>
        protected ParameterItemViewModel _dpyDelayItemVM;
        protected ParameterItemViewModel _thresholdItemVM;
        protected ParameterItemViewModel _opacityItemVM;
        protected ParameterItemViewModel _isoLevelItemVM;
        protected ParameterItemViewModel _volumeHelpedViewItemVM;
        protected ParameterItemViewModel _projectionScalingItemVM;
        protected ParameterItemViewModel _truncateProjectionItemVM;
        protected ParameterItemViewModel _boundingBoxVisibilityItemVM;
        protected ParameterItemViewModel _navigatorVisibilityItemVM;
        protected ParameterItemViewModel _sliceYItemVM;
        protected ParameterItemViewModel _sliceXItemVM;
        protected ParameterItemViewModel _sliceZItemVM;
        protected ParameterItemViewModel _gateYBeginItemVM;
        protected ParameterItemViewModel _gateYEndItemVM;
        protected ParameterItemViewModel _gateXBeginItemVM;
        protected ParameterItemViewModel _gateXEndItemVM;
        protected ParameterItemViewModel _gateZBeginItemVM;
        protected ParameterItemViewModel _gateZEndItemVM;

        protected abstract List<ParameterItemViewModel> CreateConfigParameterList();

        /// <summary>
        /// This runs before both list methods, so the lists can wrap the items it creates.
        /// </summary>
        protected abstract void CreateSettingsParameterItems();

        protected abstract List<ParameterItemViewModel> CreateSettingsParameterList();

        /// <summary>
        /// Both properties are read again on every UpdatePanelSettingsList call, so they must
        /// return current values.
        /// </summary>
        protected abstract RenderingTypeItem RenderingType { get; }
        protected abstract VolumeViewItem VolumeView { get; }

        public event Action<int> SelectMeasurementEvent;

        public ShotPanelViewController(ParameterSet config)
        {
            _config = config;

            _bEBoosting = _config.FeaturesContainer.HasFeature(LicensingEngine.FeatureType.EBoosting);
            _bDeveloper = _config.FeaturesContainer.HasFeature(LicensingEngine.FeatureType.Developer);
        }

        /// <summary>
        /// The null-conditional call makes this a no-op if CreateViewModel never ran.
        /// </summary>
        public void Dispose()
        {
            _reportingViewModelFactory?.Dispose();
        }

        /// <summary>
        /// Each panel is null-checked, so this may be called before CreateViewModel.
        /// </summary>
        public void UpdateGuiLanguage()
        {
            _panelConfigViewModel?.RefreshDataBindings();
            _panelSettingsViewModel?.RefreshDataBindings();
            _panelReportingViewModel?.RefreshDataBindings();
        }

        /// <summary>
        /// There is no null check on the panels, so this must follow CreateViewModel. The stored
        /// controller is also read later by the reporting factory's delegates.
        /// </summary>
        public virtual void SetAdornerLayer(AdornerLayerController controller)
        {
            _adornerLayerController = controller;

            _panelConfigViewModel.SetAdornerLayer(controller);
            _panelSettingsViewModel.SetAdornerLayer(controller);
        }

        /// <summary>
        /// This sets only VisibleByRights on the delay, slice and gate items.
        /// UpdatePanelSettingsList sets the separate VisibleByLogic flag on the same items.
        /// </summary>
        public virtual bool ShowExpert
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

        public ViewModelBase ViewModel
        {
            get { return _panelViewModel; }
        }

        public void ChangePanelState(ShotPanelEnum obj)
        {
            // Re-selecting the current state returns early and leaves the container content
            // untouched.
            if (_panelState == obj) { return; }
            _panelState = obj;
            UpdatePanelControl();
        }

        /// <summary>
        /// This dereferences _panelViewModel, so it works only after CreateViewModel. The default
        /// case clears the content for any value outside the listed states.
        /// </summary>
        protected void UpdatePanelControl()
        {
            switch (_panelState)
            {
                case ShotPanelEnum.OFF:
                    _panelViewModel.ContentVM = null;
                    break;
                case ShotPanelEnum.DATA:
                    _panelViewModel.ContentVM = _panelDataViewModel;
                    break;
                case ShotPanelEnum.CONFIG:
                    _panelViewModel.ContentVM = _panelConfigViewModel;
                    break;
                case ShotPanelEnum.SETTINGS:
                    _panelViewModel.ContentVM = _panelSettingsViewModel;
                    break;
                case ShotPanelEnum.REPORTING:
                    _panelViewModel.ContentVM = _panelReportingViewModel;
                    break;
                default:
                    _panelViewModel.ContentVM = null;
                    break;
            }
        }

        /// <summary>
        /// Items are created before the lists that wrap them. Each parameter panel gets its
        /// visibility pass right after it is built. The container comes last, so UpdatePanelControl
        /// can pick from fully created panels.
        /// </summary>
        public void CreateViewModel()
        {
            CreateConfigParameterItems();
            CreateSettingsParameterItems();

            var panelConfigList = CreateConfigParameterList();
            _panelConfigViewModel = new PanelParametersViewModel()
            {
                ListParameters = new ObservableCollection<ParameterItemViewModel>(panelConfigList)
            };
            UpdatePanelConfigList();

            var panelSettingsList = CreateSettingsParameterList();
            _panelSettingsViewModel = new PanelParametersViewModel()
            {
                ListParameters = new ObservableCollection<ParameterItemViewModel>(panelSettingsList)
            };
            UpdatePanelSettingsList();

            _panelDataViewModel = new PanelDataViewModel(_config);

            InitializeReportingPanel();

            _panelViewModel = new ContainerViewModel();
            UpdatePanelControl();
        }

        protected virtual void CreateConfigParameterItems()
        {
            // The item displays _config.CombinedDelay but edits _config.DPYDelay through its edit
            // view model.
            _dpyDelayItemVM = new ParameterItemViewModel(_config.CombinedDelay, new ParameterValueEditViewModel(_config.DPYDelay));
        }

        protected virtual void UpdatePanelConfigList()
        {
        }

        protected virtual void UpdatePanelSettingsList()
        {
            // B, C and D count as primary views; V and BCDV count as volume views. BCDV is in
            // both groups for projection scaling and truncation, so those two items show for it,
            // while the helped-view item does not.
            bool IsPrimary(VolumeViewEnum volView) => volView == VolumeViewEnum.B || volView == VolumeViewEnum.C || volView == VolumeViewEnum.D;
            bool IsVolume(VolumeViewEnum volView) => volView == VolumeViewEnum.V || volView == VolumeViewEnum.BCDV;

            // Worked example for ISO rendering with the BCDV view: threshold and opacity are
            // hidden and iso level is shown. Helped view is hidden, while bounding box, navigator,
            // projection scaling and truncation are shown. Because the type is not SLICE, the
            // slices are hidden and the six gates are shown.
            _thresholdItemVM.VisibleByLogic = RenderingType.Type == RenderingTypeEnum.MIP
                                           || RenderingType.Type == RenderingTypeEnum.TEXTURE;
            _opacityItemVM.VisibleByLogic = RenderingType.Type == RenderingTypeEnum.TEXTURE;
            _isoLevelItemVM.VisibleByLogic = RenderingType.Type == RenderingTypeEnum.ISO;
            
            _volumeHelpedViewItemVM.VisibleByLogic = IsPrimary(VolumeView.VolumeView);
            _boundingBoxVisibilityItemVM.VisibleByLogic = IsVolume(VolumeView.VolumeView);
            _navigatorVisibilityItemVM.VisibleByLogic = IsVolume(VolumeView.VolumeView);
            _projectionScalingItemVM.VisibleByLogic = IsPrimary(VolumeView.VolumeView)
                                                   || VolumeView.VolumeView == VolumeViewEnum.BCDV;
            _truncateProjectionItemVM.VisibleByLogic = IsPrimary(VolumeView.VolumeView)
                                                    || VolumeView.VolumeView == VolumeViewEnum.BCDV;

            // Slice and gate items are mutually exclusive. SLICE shows the three slices and hides
            // all six gates, and every other type does the reverse.
            _sliceYItemVM.VisibleByLogic = RenderingType.Type == RenderingTypeEnum.SLICE;
            _sliceXItemVM.VisibleByLogic = RenderingType.Type == RenderingTypeEnum.SLICE;
            _sliceZItemVM.VisibleByLogic = RenderingType.Type == RenderingTypeEnum.SLICE;
            _gateYBeginItemVM.VisibleByLogic = RenderingType.Type != RenderingTypeEnum.SLICE;
            _gateYEndItemVM.VisibleByLogic = RenderingType.Type != RenderingTypeEnum.SLICE;
            _gateXBeginItemVM.VisibleByLogic = RenderingType.Type != RenderingTypeEnum.SLICE;
            _gateXEndItemVM.VisibleByLogic = RenderingType.Type != RenderingTypeEnum.SLICE;
            _gateZBeginItemVM.VisibleByLogic = RenderingType.Type != RenderingTypeEnum.SLICE;
            _gateZEndItemVM.VisibleByLogic = RenderingType.Type != RenderingTypeEnum.SLICE;
        }

        private void InitializeReportingPanel()
        {
            // The delegates read _adornerLayerController when they are invoked, not when they are
            // created. They therefore pick up a controller set later by SetAdornerLayer, and they
            // do nothing while it is null.
            _reportingViewModelFactory = new PanelReportingViewModelFactory()
            {
                ReportingController = ReportingController,
                CloseMessageBox = () => _adornerLayerController?.Close(),
                ShowMessagePopup = (ViewModelBase vm) => _adornerLayerController?.ShowMessagePopup(vm)
            };
            _panelReportingViewModel = _reportingViewModelFactory.GetPanelReportingViewModel();
        }

        /// <summary>
        /// The base class registers only the data panel events. Overrides can add more, and each
        /// registration should be paired with one UnregisterEvents call, since a second += would
        /// invoke the handler twice.
        /// </summary>
        public virtual void RegisterEvents()
        {
            RegisterDataEvents();
        }
        public virtual void UnregisterEvents()
        {
            UnregisterDataEvents();
        }

        /// <summary>
        /// This must run after RenderingType or VolumeView changes so that the settings visibility
        /// matches them.
        /// </summary>
        protected void VolumeViewAndRenderingType_ParameterChangedEvent()
        {
            UpdatePanelSettingsList();
        }

        #region Callbacks
        /// <summary>
        /// These write-only setters pass commands straight to the data panel and throw if
        /// CreateViewModel has not created it.
        /// </summary>
        public ICommand CommandSortName
        {
            set { _panelDataViewModel.CommandSortName = value; }
        }
        public ICommand CommandSortDate
        {
            set { _panelDataViewModel.CommandSortDate = value; }
        }
        public ICommand CommandDataSave
        {
            set { _panelDataViewModel.CommandSave = value; }
        }
        public ICommand CommandDataRename
        {
            set { _panelDataViewModel.CommandRename = value; }
        }
        public ICommand CommandDataShare
        {
            set { _panelDataViewModel.CommandShare = value; }
        }
        public ICommand CommandDataDelete
        {
            set { _panelDataViewModel.CommandDelete = value; }
        }
        public ICommand CommandDataNew
        {
            set { _panelDataViewModel.CommandNew = value; }
        }
        public ICommand CommandDataDefault
        {
            set { _panelDataViewModel.CommandDefault = value; }
        }
        #endregion

        #region Data Panel
        protected void RegisterDataEvents()
        {
            // When this is called before CreateViewModel, nothing is subscribed, and a later
            // CreateViewModel does not add the subscription.
            if (_panelDataViewModel != null)
            {
                _panelDataViewModel.SelectMeasurementEvent += PanelDataViewModel_SelectMeasurementEvent;
            }
        }

        protected void UnregisterDataEvents()
        {
            if (_panelDataViewModel != null)
            {
                _panelDataViewModel.SelectMeasurementEvent -= PanelDataViewModel_SelectMeasurementEvent;
            }
        }

        /// <summary>
        /// This relays the measurement id unchanged to this controller's subscribers, if any.
        /// </summary>
        private void PanelDataViewModel_SelectMeasurementEvent(int id)
        {
            SelectMeasurementEvent?.Invoke(id);
        }

        /// <summary>
        /// The sort type and both lists are handed to the data panel as given.
        /// </summary>
        public void SetDataLists(DataSortTypeEnum sortType, IEnumerable<DataItemViewModel> listA, IEnumerable<DataItemViewModel> listP)
        {
            _panelDataViewModel.SetDataLists(sortType, listA, listP);
        }

        public void UpdateDataList(IDataOperationResult obj)
        {
            _panelDataViewModel.UpdateDataList(obj);
        }

        /// <summary>
        /// This only sets the enabled flag on the data panel's save control. Whatever the save
        /// command does is handled elsewhere.
        /// </summary>
        public void SetSaveEnabled(bool bEnabled)
        {
            _panelDataViewModel.IsEnabledSave = bEnabled;
        }

        public void SetNewEnabled(bool bEnabled)
        {
            _panelDataViewModel.IsEnabledNew = bEnabled;
        }
        #endregion
    }
}
