/*
 * Shows the devices of the last scan and turns a device picked from the list into one of three
 * requests to the owner: identify it, make it master or make it slave. The owner supplies the
 * scan, reconnect and Wi-Fi direct commands and the adorner layer, and pushes the device list in
 * through SetDeviceList. Picking a device opens the choice popup on that layer. After the popup
 * the result is mapped to one of three events, which carry the picked device.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using CommunicationShared;
using ControlAdornerLayer;
using MiraNeoPopupControls;
using WPFShared;

namespace MiraNeoSetupMode
{
    /// <summary>
    /// Device list of the setup screen: the devices found by the last scan, the scan, reconnect and
    /// Wi-Fi direct commands. A device picked from the list opens the ident/master/slave choice.
    /// </summary>
    public class SetupPanelConnectionViewModel : ViewModelBase
    {
        /// <summary>
        /// Raised only by DoSelectDevice, after the popup has ended, for the choice made in it.
        /// </summary>
        public event Action<DeviceDescription> ShowIdentEvent;
        public event Action<DeviceDescription> SetMasterEvent;
        public event Action<DeviceDescription> SetSlaveEvent;

        /// <summary>
        /// Set through SetAdornerLayer, which must be called before a device is selected: both the
        /// popup and its close command use it.
        /// </summary>
        protected AdornerLayerController _adorner;

        /// <summary>
        /// Assigned by the owner; this class creates only CommandSelectDevice.
        /// </summary>
        public ICommand CommandReconnect { get; set; }
        public ICommand CommandScan { get; set; }
        public ICommand CommandSwitchWiFiDirectConnection { get; set; }
        public ICommand CommandSelectDevice { get; }

        public SetupPanelConnectionViewModel()
        {
            CommandSelectDevice = new RelayCommand<DeviceDescription>(DoSelectDevice);
        }

        public void SetAdornerLayer(AdornerLayerController controller)
        {
            _adorner = controller;
        }

        /// <summary>
        /// Read once per selection and copied into the popup's IsEnabledSlave, so a change reaches
        /// only popups opened afterwards.
        /// </summary>
        protected bool _IsSlaveAvailable;
        public bool IsSlaveAvailable
        {
            get => _IsSlaveAvailable;
            set => Set(ref _IsSlaveAvailable, value, nameof(IsSlaveAvailable));
        }

        protected bool _WiFiDirectStatus;
        public bool WiFiDirectStatus
        {
            get => _WiFiDirectStatus;
            set => Set(ref _WiFiDirectStatus, value, nameof(WiFiDirectStatus));
        }

        /// <summary>
        /// Starts hidden; nothing in this class changes it.
        /// </summary>
        protected Visibility _VisibilityProgressBar = Visibility.Hidden;
        public Visibility VisibilityProgressBar
        {
            get => _VisibilityProgressBar;
            set => Set(ref _VisibilityProgressBar, value, nameof(VisibilityProgressBar));
        }

        public ObservableCollection<DeviceDescription> Devices { get; protected set; } =
            new ObservableCollection<DeviceDescription>();

        /// <summary>
        /// A null list empties the panel. The collection is replaced, not changed, so the list
        /// may come from any thread.
        /// </summary>
        public void SetDeviceList(List<DeviceDescription> list)
        {
            Devices = new ObservableCollection<DeviceDescription>(list ?? new List<DeviceDescription>());
            OnPropertyChanged(nameof(Devices));
        }

        /// <summary>
        /// The command calls this method without awaiting it, so the events are raised later, once
        /// the popup is gone. A null parameter, as from a command fired with no list item, opens
        /// nothing.
        /// </summary>
        protected async void DoSelectDevice(DeviceDescription device)
        {
            if (device == null)
                return;

            // A new popup view model is made for each selection, so no result carries over from an
            // earlier pick.
            var vm = new MasterSlaveSelectionViewModel
            {
                IsEnabledSlave = IsSlaveAvailable,
                CommandClose = new RelayCommand(() => _adorner.Close())
            };
            await new AdornerPopupWindowHelper(_adorner).ShowWindowAsync(vm);

            // The switch has no default, so any Result other than these three raises no event.
            switch (vm.Result)
            {
                case MasterSlaveSelectionViewModel.ResultEnum.Ident:
                    ShowIdentEvent?.Invoke(device);
                    break;
                case MasterSlaveSelectionViewModel.ResultEnum.Master:
                    SetMasterEvent?.Invoke(device);
                    break;
                case MasterSlaveSelectionViewModel.ResultEnum.Slave:
                    SetSlaveEvent?.Invoke(device);
                    break;
            }
        }
    }
}
