using System;
using System.Threading.Tasks;
using LicensingEngine;

namespace LicensingGUI
{
    /// <summary>
    /// Checks the stored licence with the engine that <see cref="LicensingEngineBootStrapper"/> builds
    /// and runs the activation that <see cref="LicensingWindow"/> offers.
    /// </summary>
    public class LicensingGUIController
    {
        private LicensingEngine.LicensingEngine _licensingEngine;

        public LicensingEngineBootStrapper LicensingEngineBootStrapper { get; set; }

        /// <summary>
        /// True once a check or an activation has given <see cref="ELicenseStatus.LicenseOk"/>.
        /// </summary>
        public bool IsActivationSuccess { get; private set; }

        /// <summary>
        /// Runs the given action on the thread of the window.
        /// </summary>
        public event Action<Action> InvokeActionInMainThread;

        /// <summary>
        /// Raised when the user goes on with an activated licence.
        /// </summary>
        public event Action Continue;

        public void Init()
        {
            _licensingEngine = LicensingEngineBootStrapper.GetLicensingEngine();
        }

        public async Task<ELicenseStatus> CheckLicense()
        {
            var status = await _licensingEngine.CheckLicense();
            IsActivationSuccess = status == ELicenseStatus.LicenseOk;
            return status;
        }

        public async Task<ELicenseStatus> ActivateLicense(string licenseKey)
        {
            var status = await Task.Run(() => _licensingEngine.ActivateLicense(licenseKey));
            IsActivationSuccess = status == ELicenseStatus.LicenseOk;
            return status;
        }

        public LicenseActivationViewModel GetActivationViewmodel()
        {
            return new LicenseActivationViewModel(this);
        }

        internal void OnContinue()
        {
            Action action = () => Continue?.Invoke();
            if (InvokeActionInMainThread != null)
            {
                InvokeActionInMainThread(action);
            }
            else
            {
                action();
            }
        }
    }
}
