/*
 * Edits a copy of the Wi-Fi Direct SSID and either applies it through the Ok command or discards
 * it through Cancel. Both commands record the outcome in Result and then raise ActionEvent.
 */
using MiraNeoParameters;
using System.Windows.Input;
using WPFShared;

namespace MiraNeoPopupControls
{
    public class WiFiDirectParametersViewModel : PopupViewModelBase
    {
        private readonly SSIDParameterItem _parameterItem;

        public ICommand CommandOk { get; set; }
        public ICommand CommandCancel { get; set; }

        public bool Result { get; set; }

        private string _ssid;
        public string SSID
        {
            get { return _ssid; }
            set
            {
                this.Set(ref _ssid, value,"SSID");
            }
        }



        public WiFiDirectParametersViewModel(SSIDParameterItem parameterItem)
        {
            _parameterItem = parameterItem;
            // Works on a copy, so edits reach the parameter only through Ok.
            SSID = _parameterItem.SSID;

            CommandOk = new RelayCommand(() =>
            {
                _parameterItem.TryToSetNewValue(SSID);
                Result = true;
                // Result is set before the event fires, so a handler can read the outcome.
                OnAction();
            }, null);

            CommandCancel = new RelayCommand(() =>
            {
                // Leaves the parameter untouched; the edited SSID is dropped.
                Result = false;
                OnAction();

            }, null);

        }
    }

}
