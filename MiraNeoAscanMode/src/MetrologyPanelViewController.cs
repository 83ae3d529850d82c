/*
 * Holds the metrology side panel, whose container shows one of three panels: the parameter list,
 * the protocol rows and the reporting panel. CreateViewModel must run before any other member that
 * reaches these view models. SetAdornerLayer, ChangePanelState and SetProtocol use fields that
 * CreateViewModel fills, and the container is the last of them to be made. ChangePanelState is the
 * only path that changes what the container shows. The reporting panel is the only view model that
 * Dispose releases.
 */
using System;
using System.Collections.Generic;
using ControlAdornerLayer;
using MiraNeoGuiBasic;
using MiraNeoInterfaces;
using MiraNeoParameters;
using MiraNeoPopupControls;
using ReportingGUI;
using WPFShared;

namespace MiraNeoAscanMode
{
    /// <summary>
    /// Owns the metrology side panel: the parameter list, the protocol, the reporting panel, and
    /// the container that shows one of them.
    /// </summary>
    public class MetrologyPanelViewController : IDisposable
    {
        public IReportingControllerScreenshot ReportingController { get; set; }
        protected ParameterSet _config;
        protected AdornerLayerController _adornerLayerController;
        protected MetrologyPanelEnum _panelState;
        protected PanelParametersViewModel _panelConfigViewModel;
        protected MetrologyProtocolViewModel _panelProtocolViewModel;
        protected PanelReportingViewModel _panelReportingViewModel;
        /// <summary>
        /// Kept so that the reporting view model and its callbacks come from one factory that
        /// CreateViewModel sets up.
        /// </summary>
        private PanelReportingViewModelFactory _reportingViewModelFactory;
        protected ContainerViewModel _panelViewModel;

        public MetrologyPanelViewController(ParameterSet config)
        {
            _config = config;
        }

        public void Dispose()
        {
            _panelReportingViewModel?.Dispose();
        }

        public void UpdateGuiLanguage()
        {
            _panelConfigViewModel?.RefreshDataBindings();
            _panelReportingViewModel?.RefreshDataBindings();
        }

        /// <summary>
        /// The layer is handed straight to the parameter rows. The reporting panel reaches it only
        /// through the factory callbacks, which read _adornerLayerController each time they run.
        /// </summary>
        public void SetAdornerLayer(AdornerLayerController controller)
        {
            _adornerLayerController = controller;
            _panelConfigViewModel.SetAdornerLayer(controller);
        }

        /// <summary>
        /// No metrology row is expert-only, so every user sees the whole list.
        /// </summary>
        public bool ShowExpert
        {
            set { }
        }

        public ViewModelBase ViewModel => _panelViewModel;

        public void ChangePanelState(MetrologyPanelEnum obj)
        {
            // Asking for the state already stored does nothing, so the container's content is not
            // reassigned.
            if (_panelState == obj) return;
            _panelState = obj;
            UpdatePanelControl();
        }

        protected void UpdatePanelControl()
        {
            switch (_panelState)
            {
                case MetrologyPanelEnum.CONFIG: { _panelViewModel.ContentVM = _panelConfigViewModel; break; }
                case MetrologyPanelEnum.PROTOCOL: { _panelViewModel.ContentVM = _panelProtocolViewModel; break; }
                case MetrologyPanelEnum.REPORTING: { _panelViewModel.ContentVM = _panelReportingViewModel; break; }
                // Any state other than the three panels leaves the container empty.
                default: { _panelViewModel.ContentVM = null; break; }
            }
        }

        public void CreateViewModel()
        {
            // The order of this list is the order of the rows in the parameter panel.
            var list = new List<ParameterItemViewModel>()
            {
                new ParameterItemViewModel(_config.Pair8x4Sensor, new PairSensor8x4SelectionViewModel(_config.Pair8x4Sensor)),
                new ParameterItemViewModel(_config.MetrologyBaseGain, new ParameterValueEditViewModel(_config.MetrologyBaseGain)),
                new ParameterItemViewModel(_config.MetrologyTolerance, new ParameterValueEditViewModel(_config.MetrologyTolerance)),
                new ParameterItemViewModel(_config.MetrologyWindowBegin, new ParameterValueEditViewModel(_config.MetrologyWindowBegin)),
                new ParameterItemViewModel(_config.MetrologyWindowLength, new ParameterValueEditViewModel(_config.MetrologyWindowLength)),
                new ParameterItemViewModel(_config.MetrologyGateInteraction, new MetrologyGateInteractionSelectionViewModel(_config.MetrologyGateInteraction)),
                new ParameterItemViewModel(_config.MetrologyAlgorithm, new AscanAlgorithmSelectionViewModel(_config.MetrologyAlgorithm)),
            };

            _panelConfigViewModel = new PanelParametersViewModel()
            {
                ListParameters = new System.Collections.ObjectModel.ObservableCollection<ParameterItemViewModel>(list)
            };
            _panelProtocolViewModel = new MetrologyProtocolViewModel();

            // ReportingController is copied into the factory at this point, so it must be set
            // before CreateViewModel. The callbacks use the adorner layer's null-conditional call,
            // so before SetAdornerLayer they do nothing.
            _reportingViewModelFactory = new PanelReportingViewModelFactory()
            {
                ReportingController = ReportingController,
                CloseMessageBox = () => _adornerLayerController?.Close(),
                ShowMessagePopup = (vm) => _adornerLayerController?.ShowMessagePopup(vm)
            };
            _panelReportingViewModel = _reportingViewModelFactory.GetPanelReportingViewModel();

            // Created with no content; ChangePanelState fills it later.
            _panelViewModel = new ContainerViewModel();
        }

        /// <summary>
        /// Shows the protocol rows; null clears the protocol.
        /// </summary>
        public void SetProtocol(MetrologyPairItem[] items)
        {
            // Set raises the change for Items, so the protocol view reloads its rows.
            _panelProtocolViewModel.Items = items;
        }

        public void RegisterEvents()
        {
        }

        public void UnregisterEvents()
        {
        }
    }
}
