using System;
using System.Windows.Input;
using CommunicationShared;
using ControlAdornerLayer;
using MiraNeoParameters;
using MiraNeoPopupControls;
using WPFShared;

namespace MiraNeoSetupMode
{
    /// <summary>
    /// View of the connected pair on the setup screen: the master and slave devices and, per
    /// device, the array self-check, the LED test and the diagnostic info. Each test is shown as a
    /// popup that closes only through its own exit command.
    /// </summary>
    public class SetupViewConnectionViewModel : ViewModelBase
    {
        public event Action<bool> StartSelfcheckEvent;
        public event Action ExitSelfcheckEvent;
        public event Action<bool> StartLedTestEvent;
        public event Action ExitLedTestEvent;
        public event Action<bool[]> ApplyLedMaskEvent;
        public event Action<bool> DiagnosticInfoEvent;

        protected ConnectionConfigurationItem _connection;
        protected SelfcheckViewModel _selfcheckVM;
        protected LedTestViewModel _ledTestVM;
        protected AdornerLayerController _adorner;

        public SetupViewConnectionViewModel(ConnectionConfigurationItem connection, SelfcheckViewModel selfcheckVM)
        {
            _connection = connection;
            _selfcheckVM = selfcheckVM;
            _connection.DevicesChangedEvent += RefreshDataBindings;
            _connection.ConnectionChangedEvent += RefreshDataBindings;
            _connection.ConfigurationTypeChangedEvent += RefreshDataBindings;

            CommandSelfcheckMaster = new RelayCommand(() => DoSelfcheck(true));
            CommandSelfcheckSlave = new RelayCommand(() => DoSelfcheck(false));
            CommandLedTestMaster = new RelayCommand(() => DoLedTest(true));
            CommandLedTestSlave = new RelayCommand(() => DoLedTest(false));
            CommandDiagnosticMaster = new RelayCommand(() => DiagnosticInfoEvent?.Invoke(true));
            CommandDiagnosticSlave = new RelayCommand(() => DiagnosticInfoEvent?.Invoke(false));
        }

        public void SetAdornerLayer(AdornerLayerController controller)
        {
            _adorner = controller;
        }

        public DeviceDescription DeviceMaster => _connection.DeviceMaster;
        public DeviceDescription DeviceSlave => _connection.DeviceSlave;
        public bool IsConnectedMaster => _connection.IsConnectedMaster;
        public bool IsConnectedSlave => _connection.IsConnectedSlave;
        public bool IsSlaveAvailable => !_connection.IsType8x4;

        protected bool _ShowExpert;
        /// <summary>
        /// The LED test and the diagnostic info are offered in expert mode only.
        /// </summary>
        public bool ShowExpert
        {
            get => _ShowExpert;
            set => Set(ref _ShowExpert, value, nameof(ShowExpert));
        }

        public ICommand CommandSelfcheckMaster { get; }
        public ICommand CommandSelfcheckSlave { get; }
        public ICommand CommandLedTestMaster { get; }
        public ICommand CommandLedTestSlave { get; }
        public ICommand CommandDiagnosticMaster { get; }
        public ICommand CommandDiagnosticSlave { get; }

        #region Selfcheck
        /// <summary>
        /// The self-check view model is marked active while its popup is shown, so that the
        /// self-check data is taken for it.
        /// </summary>
        protected void DoSelfcheck(bool isMaster)
        {
            _selfcheckVM.Clear();
            _selfcheckVM.IsActve = true;
            _selfcheckVM.CommandExit = new RelayCommand(DoExitSelfcheck);
            StartSelfcheckEvent?.Invoke(isMaster);
            ShowTestPopup(_selfcheckVM);
        }

        protected void DoExitSelfcheck()
        {
            _selfcheckVM.IsActve = false;
            CloseTestPopup();
            ExitSelfcheckEvent?.Invoke();
        }
        #endregion

        #region Led test
        protected void DoLedTest(bool isMaster)
        {
            _ledTestVM = new LedTestViewModel
            {
                CommandExit = new RelayCommand(DoExitLedTest),
                CommandApplyMask = new RelayCommand<bool[]>(mask => ApplyLedMaskEvent?.Invoke(mask))
            };
            StartLedTestEvent?.Invoke(isMaster);
            ShowTestPopup(_ledTestVM);
        }

        protected void DoExitLedTest()
        {
            _ledTestVM = null;
            CloseTestPopup();
            ExitLedTestEvent?.Invoke();
        }

        /// <summary>
        /// The test button of the device is counted while the LED test is shown.
        /// </summary>
        public void ButtonTestPress()
        {
            _ledTestVM?.ShowButtonAction();
        }
        #endregion

        public void ShowDiagnosticInfo(DiagnosticInfo info)
        {
            new AdornerPopupWindowHelper(_adorner).ShowWindow(new DiagnosticInfoViewModel(info));
        }

        protected void ShowTestPopup(ViewModelBase vm)
        {
            _adorner.MouseOutsideCallback = null;
            _adorner.CloseOnOutsideClick = false;
            _adorner.ShowMessagePopup(vm);
        }

        protected void CloseTestPopup()
        {
            _adorner.CloseOnOutsideClick = true;
            _adorner.Close();
        }
    }
}
