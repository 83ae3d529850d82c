/*
 * Backs the licence activation window: its labels come from the translated GUI resources, and the
 * user's key goes through CommandActivate to the controller's ActivateLicense, whose returned
 * status is stored in Status and shown as the matching StatusMessage. While that call runs, IsBusy
 * is true, and the activate command's can-execute check reads it. CommandContinue is enabled only
 * when the controller's IsActivationSuccess is set, and running it hands over to the controller's
 * OnContinue, which raises Continue.
 */
using GuiTranslation.Languages;
using LicensingEngine;
using WPFShared;

namespace LicensingGUI
{
    /// <summary>
    /// What <see cref="LicensingWindow"/> shows: the licence status, the key to activate and the
    /// commands to activate and to go on.
    /// </summary>
    public class LicenseActivationViewModel : ViewModelBase
    {
        private readonly LicensingGUIController _controller;

        private ELicenseStatus _status;
        private string _licenseKey;
        private bool _isBusy;

        public LicenseActivationViewModel(LicensingGUIController controller)
        {
            _controller = controller;
            CommandActivate = new RelayCommand(DoActivate, () => !IsBusy);
            // Enabled by the controller's success flag, which ActivateLicense or CheckLicense sets
            // only on LicenseOk.
            CommandContinue = new RelayCommand(DoContinue, () => _controller.IsActivationSuccess);
        }

        public string Title => GuiResource.TitleLicenseActivation;

        public string LabelEnterLicenseKey => GuiResource.MessageEnterLicenseKey;

        public string LabelActivate => GuiResource.LicenseActivate;

        public string LabelContinue => GuiResource.LicenseContinue;

        public ELicenseStatus Status
        {
            get { return _status; }
            set
            {
                Set(ref _status, value);
                // StatusMessage has no field of its own; it is worked out from Status, so its
                // change is announced here too.
                OnPropertyChanged(nameof(StatusMessage));
            }
        }

        public string StatusMessage
        {
            get
            {
                switch (Status)
                {
                    case ELicenseStatus.LicenseOk: return GuiResource.MessageLicenseOk;
                    case ELicenseStatus.LicenseNotFound: return GuiResource.MessageLicenseNotFound;
                    // An invalid activation and a device ID mismatch both show the same
                    // activation-not-valid message.
                    case ELicenseStatus.ActivationNotValid:
                    case ELicenseStatus.DeviceIDNotMatch: return GuiResource.MessageActivationNotValid;
                    case ELicenseStatus.NoInternet: return GuiResource.MessageLicensingNoInternet;
                    case ELicenseStatus.InvalidSerialNumberFormat: return GuiResource.MessageLicenseInvalidSerialNumberFormat;
                    case ELicenseStatus.LicenseExpired: return GuiResource.MessageLicenseExpired;
                    case ELicenseStatus.TooManyActivations: return GuiResource.MessageLicenseTooManyActivations;
                    case ELicenseStatus.ProductNotMatch: return GuiResource.MessageLicenseProductNotMatch;
                    case ELicenseStatus.ProductNotFound: return GuiResource.MessageLicenseProductNotFound;
                    // Any status not listed above gets the general licensing error message.
                    default: return GuiResource.MessageLicensingGeneralError;
                }
            }
        }

        public string LicenseKey
        {
            get { return _licenseKey; }
            set { Set(ref _licenseKey, value); }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set { Set(ref _isBusy, value); }
        }

        public RelayCommand CommandActivate { get; }

        public RelayCommand CommandContinue { get; }

        private async void DoActivate()
        {
            IsBusy = true;
            try
            {
                Status = await _controller.ActivateLicense(LicenseKey);
            }
            finally
            {
                // Cleared in finally, so the activate command can be enabled again even when the
                // activation throws.
                IsBusy = false;
            }
        }

        private void DoContinue()
        {
            _controller.OnContinue();
        }
    }
}
