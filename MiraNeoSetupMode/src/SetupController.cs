/*
 * Builds the setup screen's view models from a parameter configuration and relays the user's
 * actions in them out as controller events. Initialize stores the configuration, hands
 * CreateViewModels to the host through InvokeActionInMainThread, and subscribes to connection-type
 * changes; Dispose removes that subscription. The view-model handlers re-raise each action through
 * the matching public event, except master and slave choices, which are written straight into the
 * connection configuration. Several public methods use the view models without a null check, so
 * they need CreateViewModels to have run first. The IMiraDesktopController members other than the
 * events have empty bodies.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using CommunicationShared;
using ControlAdornerLayer;
using MiraNeoGuiBasic;
using MiraNeoInterfaces;
using MiraNeoParameters;
using MiraNeoPopupControls;
using WPFShared;
using DataManagement;
using PubSub;
using MiraNeoDiagnostics;

namespace MiraNeoSetupMode
{
    public class SetupController : IMiraDesktopController, IViewModelsController, IApplicationEventsController, IDisposableWithInform, IDisposable
    {
        #region IMiraDesktopController
        /// <summary>
        /// The host subscribes to this and runs the given action on the UI thread; Initialize uses
        /// it to create every view model.
        /// </summary>
        public event Action<Action> InvokeActionInMainThread;
        /// <summary>
        /// Raised at the end of Dispose, passing this controller.
        /// </summary>
        public event Action<IMiraDesktopController> Disposing;
        public Action<bool, string> ActivateBusy { get; set; }
        public event Action SwitchExpertEvent;
        public event Action ScanRequestEvent;
        public event Action ReconnectRequestEvent;
        public event Action SwitchWiFiDirectConnection;
        public event Action<string> ShowIdentEvent;
        public event Action<bool> StartSelfcheckEvent;
        public event Action ExitSelfcheckEvent;
        public event Action<bool> StartLedTestEvent;
        public event Action ExitLedTestEvent;
        public event Action<bool[]> ApplyLedMaskEvent;
        public event Action<bool> DiagnosticInfoEvent;

        /// <summary>
        /// These IMiraDesktopController methods have empty bodies, so calling them changes no
        /// state; the four-argument Initialize does the real setup.
        /// </summary>
        public void SetAsActive()
        {
        }

        public void SetAsPassive()
        {
        }

        public IReportingControllerScreenshot ReportingController { get; set; }

        public void RegisterEvents()
        {
        }

        public void UnregisterEvents()
        {
        }

        public void Initialize(ParameterConfig config)
        {
        }

        public void SetDataPath(string dataPath)
        {
        }
        #endregion
        #region IViewModelsController
        /// <summary>
        /// Read when CreateViewModels runs: if it is null then, the subnet item gets no refresh
        /// action, even if a method is assigned later.
        /// </summary>
        public Func<List<string>> GetSubnetsMethod = null;
        protected ParameterSet _config = null;
        protected AdornerLayerController _adorner = null;
        protected SetupMenuViewModel _menuViewModel = null;
        protected PanelParametersViewModel _panelViewModel = null;
        protected SetupPanelConnectionViewModel _panelConnectionViewModel = null;
        protected SetupViewConnectionViewModel _viewConnectionViewModel = null;
        protected SetupConnectionViewModel _mainViewModel = null;
        /// <summary>
        /// Holds the expert-only items so SetExpert can toggle them; it is appended to on each
        /// CreateViewModels call, so a second call would add the items again.
        /// </summary>
        protected List<ParameterItemViewModel> _expertParameters = new List<ParameterItemViewModel>();

        public void Initialize(string appVersion, string devVersion, ParameterConfig config,
                               SelfcheckViewModel vm)
        {
            // Must be stored before the view models are built, because CreateViewModels reads
            // every parameter from _config.
            _config = config;

            // The view models exist only once the host's handler runs this action; with no
            // subscriber they are never created and the getters below return null.
            InvokeActionInMainThread?.Invoke(() => CreateViewModels(appVersion, devVersion, vm));

            // Each Initialize call adds one subscription, while Dispose removes only one.
            _config.ConnectionConfiguration.ConfigurationTypeChangedEvent +=
                ConnectionConfiguration_ConfigurationTypeChangedEvent;
        }

        public void Dispose()
        {
            // The check lets Dispose run safely when Initialize was never called.
            if (_config != null)
                _config.ConnectionConfiguration.ConfigurationTypeChangedEvent -=
                    ConnectionConfiguration_ConfigurationTypeChangedEvent;

            Disposing?.Invoke(this);
        }

        public void UpdateGuiLanguage()
        {
            // Null-conditional calls let a language change arrive before the view models exist.
            _panelViewModel?.RefreshDataBindings();
            _panelConnectionViewModel?.RefreshDataBindings();
            _viewConnectionViewModel?.RefreshDataBindings();
        }

        public void SetAdornerLayer(AdornerLayerController controller)
        {
            _adorner = controller;
            // No null checks here, so this throws NullReferenceException if called before
            // CreateViewModels has run.
            _panelViewModel.SetAdornerLayer(controller);
            _panelConnectionViewModel.SetAdornerLayer(controller);
            _viewConnectionViewModel.SetAdornerLayer(controller);
        }

        public void SetExpert(bool isExpert)
        {
            // With isExpert false, all nine expert items (access point type through pulse
            // repetition rate) get VisibleByRights false while staying in the panel list.
            foreach (var pm in _expertParameters)
                pm.VisibleByRights = isExpert;

            // Also shows or hides the expert section of the connection view.
            _viewConnectionViewModel.ShowExpert = isExpert;
        }

        public ViewModelBase SubMenuViewModel => _menuViewModel;
        public ViewModelBase PanelViewModel => _panelViewModel;
        public ViewModelBase MainViewModel => _mainViewModel;
        /// <summary>
        /// The setup mode has no info panel.
        /// </summary>
        public ViewModelBase InfoViewModel => null;

        protected void CreateViewModels(string appVersion, string devVersion, SelfcheckViewModel vm)
        {
            _menuViewModel = new SetupMenuViewModel();

            // The app version entry is the place where the user asks to switch expert mode; its
            // event is forwarded through SwitchExpertEvent.
            AppVersionItemViewModel appVersionVM = new AppVersionItemViewModel()
            {
                LabelVersionValue = appVersion
            };
            appVersionVM.SwitchExpertEvent += PanelViewModel_SwitchExpertEvent;

            SubnetSelectionViewModel subnetSelection = new SubnetSelectionViewModel(_config.AccessPointSubnet);
            Action subnetAction = null;
            // The closure captures subnetSelection and calls GetSubnetsMethod each time the subnet
            // item runs the action, so the list reflects the moment of the call.
            if (GetSubnetsMethod != null)
                subnetAction = () =>
                {
                    subnetSelection.SetAvailableSubnets(GetSubnetsMethod());
                };

            // The popup is chosen by the item's runtime type; if it is neither type, the popup
            // stays null, like the items that have no selection dialog.
            PopupViewModelBase vectorLengthPopupVM = null;
            IVectorLengthItem vli = _config.VectorLength.VectorLengthItem;
            var veli = vli as VectorLengthEBoostingItem;
            if (veli != null)
            {
                vectorLengthPopupVM = new VectorLengthEBoostingSelectionViewModel(veli);
            }
            var vgli = vli as VectorLengthGenericItem;
            if (vgli != null)
            {
                vectorLengthPopupVM = new VectorLengthGenericSelectionViewModel(vgli);
            }

            // The order of this list is the order of the entries in the parameter panel.
            List<ParameterItemViewModel> mainItems = new List<ParameterItemViewModel>
            {
                new ParameterItemViewModel(_config.MeasureUnit,
                    new MeasureUnitSelectionViewModel(_config.MeasureUnit)),

                new ParameterItemViewModel(_config.Language,
                    new LanguageSelectionViewModel(_config.Language)),

                new ParameterItemViewModel(_config.Layout, null),

                new ParameterItemViewModel(_config.AscanView,
                    new AscanViewSeletionViewModel(_config.AscanView)),

                new ParameterItemViewModel(_config.Laser, null),

                new ParameterItemViewModel(_config.SoundDaq, null),

                new ParameterItemViewModel(_config.SoundToolbar, null),

                new ParameterItemViewModel(_config.SaveScreenshot, null),

                new ParameterItemViewModel(_config.VectorLength, vectorLengthPopupVM),

                new DataFolderItemVeiwModel(_config.DataFolder),

                new FreeSpaceItemViewModel(),

                appVersionVM
            };

            // The device version entry follows the app version as the last main item.
            mainItems.Add(new DeviceVersionItemViewModel()
            {
                LabelVersionValue = devVersion
            });

            // Diagnostics goes through the default PubSub hub as an EventShowDiagnosticsWindow
            // message instead of a controller event.
            List<ParameterItemViewModel> expertItems = new List<ParameterItemViewModel>
            {
                new ParameterItemViewModel(_config.AccessPointType, null),

                new SubnetItemViewModel(_config.AccessPointSubnet, subnetSelection, subnetAction),

                new DiagnosticItemViewModel(new RelayCommand(()=>Hub.Default.Publish(new EventShowDiagnosticsWindow()))),

                new ParameterItemViewModel(_config.DebugMeasurement, null),
                new ParameterItemViewModel(_config.Benchmark, null),
                new ParameterItemViewModel(_config.Amplification, null),
                new ParameterItemViewModel(_config.SaveReconstructedData, null),

                new ParameterItemViewModel(_config.MatrixStep,
                                           new MatrixSliceStepSelectionViewModel(_config.MatrixStep)),

                new ParameterItemViewModel(_config.PulseRepetitionRate,
                    new ParameterValueEditViewModel(_config.PulseRepetitionRate)),
            };

            _expertParameters.AddRange(expertItems);

            // This is the same list object as mainItems, not a copy, so AddRange extends
            // mainItems: 13 main items plus 9 expert items gives 22 entries.
            List<ParameterItemViewModel> expertAndMainItems = mainItems;
            expertAndMainItems.AddRange(expertItems);

            _panelViewModel = new PanelParametersViewModel()
            {
                ListParameters = new ObservableCollection<ParameterItemViewModel>(expertAndMainItems)
            };

            _panelConnectionViewModel = new SetupPanelConnectionViewModel()
            {
                CommandReconnect = new RelayCommand(DoReconnect),
                CommandScan = new RelayCommand(DoScan),
                CommandSwitchWiFiDirectConnection = new RelayCommand(
                    delegate { SwitchWiFiDirectConnection?.Invoke(); }),
                IsSlaveAvailable = !_config.ConnectionConfiguration.IsType8x4
            };
            _panelConnectionViewModel.ShowIdentEvent += PanelConnectionViewModel_ShowIdentEvent;
            _panelConnectionViewModel.SetMasterEvent += PanelConnectionViewModel_SetMasterEvent;
            _panelConnectionViewModel.SetSlaveEvent += PanelConnectionViewModel_SetSlaveEvent;

            // The connection view works on the shared connection configuration and the selfcheck
            // view model passed to Initialize.
            _viewConnectionViewModel = new SetupViewConnectionViewModel(_config.ConnectionConfiguration, vm);
            _viewConnectionViewModel.StartSelfcheckEvent += ViewConnectionViewModel_StartSelfcheckEvent;
            _viewConnectionViewModel.ExitSelfcheckEvent += ViewConnectionViewModel_ExitSelfcheckEvent;
            _viewConnectionViewModel.StartLedTestEvent += ViewConnectionViewModel_StartLedTestEvent;
            _viewConnectionViewModel.ExitLedTestEvent += ViewConnectionViewModel_ExitLedTestEvent;
            _viewConnectionViewModel.ApplyLedMaskEvent += ViewConnectionViewModel_ApplyLedMaskEvent;
            _viewConnectionViewModel.DiagnosticInfoEvent += ViewConnectionViewModel_DiagnosticInfoEvent;

            // The main view composes the connection panel and the connection view that were
            // created just above.
            _mainViewModel = new SetupConnectionViewModel()
            {
                ConnectionPanelVM = _panelConnectionViewModel,
                ConnectionViewVM = _viewConnectionViewModel
            };
        }

        public void SetWiFiDirectStatus(bool status)
        {
            // Guarded, so the status may be set before the view models exist; the value is then
            // dropped.
            if (_panelConnectionViewModel != null)
                _panelConnectionViewModel.WiFiDirectStatus = status;
        }

        private void PanelViewModel_SwitchExpertEvent()
        {
            SwitchExpertEvent?.Invoke();
        }

        protected void DoReconnect()
        {
            ReconnectRequestEvent?.Invoke();
        }

        protected void DoScan()
        {
            ScanRequestEvent?.Invoke();
        }

        public void ShowScanningState(bool b)
        {
            // Hidden, not Collapsed, keeps the progress bar's layout space when it is not shown.
            _panelConnectionViewModel.VisibilityProgressBar =
                b ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
        }

        public void SetDeviceList(List<DeviceDescription> list)
        {
            _panelConnectionViewModel.SetDeviceList(list);
        }

        private void ConnectionConfiguration_ConfigurationTypeChangedEvent()
        {
            // Recomputes the same rule used when the panel was created.
            _panelConnectionViewModel.IsSlaveAvailable = !_config.ConnectionConfiguration.IsType8x4;
        }

        private void PanelConnectionViewModel_ShowIdentEvent(DeviceDescription device)
        {
            // Only the device's IP address is passed on to ShowIdentEvent subscribers.
            ShowIdentEvent?.Invoke(device.IP);
        }

        private void PanelConnectionViewModel_SetMasterEvent(DeviceDescription device)
        {
            // Master and slave choices change the configuration directly instead of being raised
            // to the host.
            _config.ConnectionConfiguration.SetNewMaster(device);
        }

        private void PanelConnectionViewModel_SetSlaveEvent(DeviceDescription device)
        {
            _config.ConnectionConfiguration.SetNewSlave(device);
        }

        /// <summary>
        /// These handlers re-raise the connection view's selfcheck, LED test, LED mask and
        /// diagnostic requests unchanged through the controller's events.
        /// </summary>
        private void ViewConnectionViewModel_StartSelfcheckEvent(bool obj)
        {
            StartSelfcheckEvent?.Invoke(obj);
        }

        private void ViewConnectionViewModel_ExitSelfcheckEvent()
        {
            ExitSelfcheckEvent?.Invoke();
        }

        private void ViewConnectionViewModel_StartLedTestEvent(bool obj)
        {
            StartLedTestEvent?.Invoke(obj);
        }

        private void ViewConnectionViewModel_ExitLedTestEvent()
        {
            ExitLedTestEvent?.Invoke();
        }

        private void ViewConnectionViewModel_ApplyLedMaskEvent(bool[] obj)
        {
            ApplyLedMaskEvent?.Invoke(obj);
        }

        public void ButtonTestPress()
        {
            // Passes a test-button press through to the connection view; this requires the view
            // models to exist.
            _viewConnectionViewModel.ButtonTestPress();
        }

        private void ViewConnectionViewModel_DiagnosticInfoEvent(bool obj)
        {
            DiagnosticInfoEvent?.Invoke(obj);
        }
        public void SetDiagnosticInfo(DiagnosticInfo info)
        {
            // Pushes diagnostic data from the host into the connection view for display; this
            // requires the view models to exist.
            _viewConnectionViewModel.ShowDiagnosticInfo(info);
        }
        #endregion
    }
}
