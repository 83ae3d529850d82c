/*
 * AscanPanelViewController builds and holds the view models of a side panel. In that panel one
 * container shows nothing, the parameter list or the reporting view, depending on the state passed
 * to ChangePanelState. CreateViewModel fills the parameter list, builds the reporting view model
 * through a factory and creates the container. SetAdornerLayer, ShowExpert, ChangePanelState and
 * RegisterEvents all dereference objects built there, so CreateViewModel must run first, and
 * ReportingController must be set before it. Once registered, changes to the connection
 * configuration or the array mode show only the sensor items matching the 8x4 or 16x4 type and the
 * linear or matrix mode.
 */
using System.Collections.Generic;
using ControlAdornerLayer;
using MiraNeoGuiBasic;
using MiraNeoParameters;
using WPFShared;
using MiraNeoPopupControls;
using System;
using ReportingGUI;
using MiraNeoInterfaces;

namespace MiraNeoAscanMode
{
    class AscanPanelViewController : IDisposable
    {
        /// <summary>
        /// Read only while CreateViewModel builds the reporting factory; assigning a different
        /// controller afterwards does not reach the factory.
        /// </summary>
        public IReportingControllerScreenshot ReportingController { get; set; }
        protected ParameterSet _config;
        protected AdornerLayerController _adornerLayerController;
        /// <summary>
        /// Starts at the enum's default value; because ChangePanelState returns early on an
        /// unchanged state, a first request for that value leaves ContentVM untouched.
        /// </summary>
        protected AscanPanelEnum _panelState;
        protected PanelParametersViewModel _panelConfigViewModel;
        protected PanelReportingViewModel _panelReportingViewModel;
        private PanelReportingViewModelFactory _reportingViewModelFactory;
        protected ContainerViewModel _panelViewModel;

        /// <summary>
        /// These eight sensor items are kept in fields as well as in the list, so that
        /// UpdateSensorParametersInList can toggle their visibility later.
        /// </summary>
        protected ParameterItemViewModel _linear8x4TransmitterItem;
        protected ParameterItemViewModel _linear8x4ReceiverItem;
        protected ParameterItemViewModel _matrix8x4TransmitterItem;
        protected ParameterItemViewModel _matrix8x4ReceiverItem;
        protected ParameterItemViewModel _linear16x4TransmitterItem;
        protected ParameterItemViewModel _linear16x4ReceiverItem;
        protected ParameterItemViewModel _matrix16x4TransmitterItem;
        protected ParameterItemViewModel _matrix16x4ReceiverItem;
        protected ParameterItemViewModel _ascanInitRangeItem;

        public AscanPanelViewController(ParameterSet config)
        {
            _config = config;
        }

        /// <summary>
        /// Disposes only the reporting view model; handlers added by RegisterEvents stay attached
        /// until UnregisterEvents runs.
        /// </summary>
        public void Dispose()
        {
            _panelReportingViewModel?.Dispose();
        }
        /// <summary>
        /// The null-conditional calls make this a no-op for any view model not yet created.
        /// </summary>
        public void UpdateGuiLanguage()
        {
            _panelConfigViewModel?.RefreshDataBindings();
            _panelReportingViewModel?.RefreshDataBindings();
        }
        public void SetAdornerLayer(AdornerLayerController controller)
        {
            // The field is stored first; the reporting callbacks read it only when they run, so
            // they use this controller too.
            _adornerLayerController = controller;
            _panelConfigViewModel.SetAdornerLayer(controller);
        }
        /// <summary>
        /// Write-only; it flips VisibleByRights of the init-range item and throws
        /// NullReferenceException if CreateViewModel has not run.
        /// </summary>
        public bool ShowExpert { set => _ascanInitRangeItem.VisibleByRights = value; }
        public ViewModelBase ViewModel => _panelViewModel;

        public void ChangePanelState(AscanPanelEnum obj)
        {
            // Skipping an unchanged state avoids reassigning ContentVM.
            if (_panelState == obj) return;
            _panelState = obj;
            UpdatePanelControl();
        }

        protected void UpdatePanelControl()
        {
            switch (_panelState)
            {
                // OFF and any value outside the three cases both clear the content.
                case AscanPanelEnum.OFF: { _panelViewModel.ContentVM = null; break; }
                case AscanPanelEnum.CONFIG: { _panelViewModel.ContentVM = _panelConfigViewModel; break; }
                case AscanPanelEnum.REPORTING: { _panelViewModel.ContentVM = _panelReportingViewModel; break; }
                default: { _panelViewModel.ContentVM = null; break; }
            }
        }

        public void CreateViewModel()
        {
            // The sensor and init-range fields must exist before the list below takes them in;
            // otherwise the list would hold nulls.
            CreateConfigParameterItems();

            var list = new List<ParameterItemViewModel>()
            {
                new ParameterItemViewModel(_config.AnalogGain, new ParameterValueEditViewModel(_config.AnalogGain)),
                new ParameterItemViewModel(_config.AscanTGCVisibility),
                new ParameterItemViewModel(_config.HardwareTGC, new ParameterValueEditViewModel(_config.HardwareTGC)),
                new ParameterItemViewModel(_config.HardwareTGCDelay, new ParameterValueEditViewModel(_config.HardwareTGCDelay)),
                new ParameterItemViewModel(_config.PeriodCount),
                new ParameterItemViewModel(_config.FarmSwitcher),
                new ParameterItemViewModel(_config.ColorGain, new ParameterValueEditViewModel(_config.ColorGain)),
                new ParameterItemViewModel(_config.AscanAveraging, new ParameterValueEditViewModel(_config.AscanAveraging)),

                new ParameterItemViewModel(_config.ArrayMode, new ArrayModeSelectionViewModel(_config.ArrayMode)),
                _linear8x4TransmitterItem,
                _linear8x4ReceiverItem,
                _matrix8x4TransmitterItem,
                _matrix8x4ReceiverItem,
                _linear16x4TransmitterItem,
                _linear16x4ReceiverItem,
                _matrix16x4TransmitterItem,
                _matrix16x4ReceiverItem,
                new ParameterItemViewModel(_config.AscanGateInteraction, new  GateInteractionSelectionViewModel(_config.AscanGateInteraction)),
                new ParameterItemViewModel(_config.AscanAlgorithm, new AscanAlgorithmSelectionViewModel(_config.AscanAlgorithm)),
                new ParameterItemViewModel(_config.AscanRepresentation, new AscanRepresentationSelectionViewModel(_config.AscanRepresentation)),
                _ascanInitRangeItem
            };

            // The ObservableCollection copies the list's items, so later changes to the local list
            // would not show.
            _panelConfigViewModel = new PanelParametersViewModel()
            {
                ListParameters = new System.Collections.ObjectModel.ObservableCollection<ParameterItemViewModel>(list)
            };

            // Sets the initial sensor visibility before any event handler is attached.
            UpdateSensorParametersInList();

            InitializeReportingPanel();
            // Created last, so ViewModel returns null until CreateViewModel finishes.
            _panelViewModel = new ContainerViewModel();
        }
        protected void CreateConfigParameterItems()
        {
            // Each item wraps one parameter and passes its counterpart as the second argument. The
            // linear and matrix receiver items of one size wrap the same receiver parameter, and
            // only the visibility rule below decides which of them is shown.
            _linear8x4TransmitterItem = new ParameterItemViewModel(_config.Quadro8x4Transmitter, new QuadroActiveSinglePassiveSensor8x4SelectionViewModel(_config.Quadro8x4Transmitter, _config.Single8x4Receiver));
            _linear8x4ReceiverItem = new ParameterItemViewModel(_config.Single8x4Receiver, new SingleActiveQuadroPassiveSensor8x4SelectionViewModel(_config.Single8x4Receiver, _config.Quadro8x4Transmitter));
            _matrix8x4TransmitterItem = new ParameterItemViewModel(_config.Single8x4Transmitter, new SingleActiveSinglePassiveSensor8x4SelectionViewModel(_config.Single8x4Transmitter, _config.Single8x4Receiver));
            _matrix8x4ReceiverItem = new ParameterItemViewModel(_config.Single8x4Receiver, new SingleActiveSinglePassiveSensor8x4SelectionViewModel(_config.Single8x4Receiver, _config.Single8x4Transmitter));
            _linear16x4TransmitterItem = new ParameterItemViewModel(_config.Quadro16x4Transmitter, new QuadroActiveSinglePassiveSensor16x4SelectionViewModel(_config.Quadro16x4Transmitter, _config.Single16x4Receiver));
            _linear16x4ReceiverItem = new ParameterItemViewModel(_config.Single16x4Receiver, new SingleActiveQuadroPassiveSensor16x4SelectionViewModel(_config.Single16x4Receiver, _config.Quadro16x4Transmitter));
            _matrix16x4TransmitterItem = new ParameterItemViewModel(_config.Single16x4Transmitter, new SingleActiveSinglePassiveSensor16x4SelectionViewModel(_config.Single16x4Transmitter, _config.Single16x4Receiver));
            _matrix16x4ReceiverItem = new ParameterItemViewModel(_config.Single16x4Receiver, new SingleActiveSinglePassiveSensor16x4SelectionViewModel(_config.Single16x4Receiver, _config.Single16x4Transmitter));
            _ascanInitRangeItem = new ParameterItemViewModel(_config.AscanInitRange, new ParameterValueEditViewModel(_config.AscanInitRange));
        }
        
        public void UpdateSensorParametersInList()
        {
            // Each item is visible only when both the connection type and the mode match. For
            // example, with IsType8x4 and LINEAR only the two linear 8x4 items stay visible, and
            // with neither type flag set all eight are hidden.
            _linear8x4TransmitterItem.VisibleByLogic = _config.ConnectionConfiguration.IsType8x4 && _config.ArrayMode.Mode == ArrayModeEnum.LINEAR;
            _linear8x4ReceiverItem.VisibleByLogic = _config.ConnectionConfiguration.IsType8x4 && _config.ArrayMode.Mode == ArrayModeEnum.LINEAR;
            _matrix8x4TransmitterItem.VisibleByLogic = _config.ConnectionConfiguration.IsType8x4 && _config.ArrayMode.Mode == ArrayModeEnum.MATRIX;
            _matrix8x4ReceiverItem.VisibleByLogic = _config.ConnectionConfiguration.IsType8x4 && _config.ArrayMode.Mode == ArrayModeEnum.MATRIX;
            _linear16x4TransmitterItem.VisibleByLogic = _config.ConnectionConfiguration.IsType16x4 && _config.ArrayMode.Mode == ArrayModeEnum.LINEAR;
            _linear16x4ReceiverItem.VisibleByLogic = _config.ConnectionConfiguration.IsType16x4 && _config.ArrayMode.Mode == ArrayModeEnum.LINEAR;
            _matrix16x4TransmitterItem.VisibleByLogic = _config.ConnectionConfiguration.IsType16x4 && _config.ArrayMode.Mode == ArrayModeEnum.MATRIX;
            _matrix16x4ReceiverItem.VisibleByLogic = _config.ConnectionConfiguration.IsType16x4 && _config.ArrayMode.Mode == ArrayModeEnum.MATRIX;
        }

        private void InitializeReportingPanel()
        {
            // The lambdas capture this and read _adornerLayerController on each call, so they do
            // nothing before SetAdornerLayer and use whatever layer is set later.
            _reportingViewModelFactory = new PanelReportingViewModelFactory()
            {
                ReportingController = ReportingController,
                CloseMessageBox = () => _adornerLayerController?.Close(),
                ShowMessagePopup = (vm) => _adornerLayerController?.ShowMessagePopup(vm)
            };
            _panelReportingViewModel = _reportingViewModelFactory.GetPanelReportingViewModel();
        }

        public void RegisterEvents()
        {
            _config.ConnectionConfiguration.ConfigurationTypeChangedEvent += ConnectionConfigurationAndArrayMode_ParameterChangedEvent;
            _config.ArrayMode.ParameterChangedEvent += ConnectionConfigurationAndArrayMode_ParameterChangedEvent;
            // Running the handler once right away brings visibility in line with changes made
            // before subscribing.
            ConnectionConfigurationAndArrayMode_ParameterChangedEvent();
        }
        public void UnregisterEvents()
        {
            // Removes one subscription per event, matching a single earlier RegisterEvents call.
            _config.ConnectionConfiguration.ConfigurationTypeChangedEvent -= ConnectionConfigurationAndArrayMode_ParameterChangedEvent;
            _config.ArrayMode.ParameterChangedEvent -= ConnectionConfigurationAndArrayMode_ParameterChangedEvent;
        }
        private void ConnectionConfigurationAndArrayMode_ParameterChangedEvent()
        {
            UpdateSensorParametersInList();
        }
 }
}
