/*
 * Checks the saved license and, when it is not valid, runs activation in a window. The window is
 * created on the UI thread through InvokeActionInMainThread while a background task blocks until
 * the window's Closing handler signals. The controller's Continue event closes the window, and
 * Closing unsubscribes the handlers and releases the wait. The result then comes from the
 * controller. InvokeActionInMainThread needs a subscriber, or the window never appears and the
 * wait never ends.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MiraNeoParameters;
using DataManagement;
using System.Windows;
using LicensingEngine;
using LicensingGUI;

namespace MiraNeoDesktop
{
    class LicenseChecker
    {
        #region Fields and properties
        LicensingWindow window;
        LicensingGUIController licensingController;
        /// <summary>
        /// Set once by the Closing handler, releasing the single task that waits in
        /// ActivateLicense.
        /// </summary>
        private AutoResetEvent _windowClosedWaitHandler = new AutoResetEvent(false);

        private LicenseActivationViewModel _viewModel;

        public event Action<Action> InvokeActionInMainThread;
        #endregion
        #region Functions and Methods

        public async Task<bool> CheckLicense()
        {
            System.Diagnostics.Trace.TraceInformation($"Initialize licensing controller");
            licensingController = new LicensingGUIController()
            {
                LicensingEngineBootStrapper = new LicensingEngineBootStrapperMiraNeoDesktop()
            };
            licensingController.Init();      
                       
            System.Diagnostics.Trace.TraceInformation($"Check license status");
            var licStatus = await licensingController.CheckLicense();

            // check license
            if (licStatus == ELicenseStatus.LicenseOk)
            {
                System.Diagnostics.Trace.TraceInformation($"Saved license is valid.");
                return true;
            }

            // Explicit shutdown mode keeps WPF from ending the application when the activation
            // window, possibly the only window, closes. finally restores the mode even if
            // activation throws.
            var prevShutDownMode = Application.Current.ShutdownMode;
            try
            {
                Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                System.Diagnostics.Trace.TraceInformation($"Saved license is not valid ({licStatus}). Proceed to activation");
                return await ActivateLicense(licStatus);
            }
            finally
            {
                Application.Current.ShutdownMode = prevShutDownMode;
            }
        }

        /// <summary>
        /// A missing configuration or an unknown language falls back to en-GB. The thread cultures
        /// are set only on the calling thread, which is the background task here.
        /// </summary>
        private void LoadLanguage()
        {
            ParametersManager<AppParametersConfiguration> manager = new ApplicationParametersManager();
            AppParametersConfiguration configuration = manager.LoadParameters();

            string culture = "en-GB";
            if (configuration != null)
            {
                switch ((LanguageEnum)configuration.language)
                {
                    case LanguageEnum.ENGLISH:
                        culture = "en-GB"; break;
                    case LanguageEnum.RUSSIAN:
                        culture = "ru-RU"; break;
                    default:
                        culture = "en-GB";  break;
                }
            }

            System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(culture);
            System.Threading.Thread.CurrentThread.CurrentCulture = ci;
            System.Threading.Thread.CurrentThread.CurrentUICulture = ci;
            GuiTranslation.Languages.GuiResource.Culture = ci;
        }

        private async Task<bool> ActivateLicense(ELicenseStatus initialStatus)
        {
            // Adds the delegate this event holds now, not the event itself, so handlers added
            // later to this class are not forwarded.
            licensingController.InvokeActionInMainThread += InvokeActionInMainThread;
            licensingController.Continue += LicensingController_Continue;

            _viewModel = licensingController.GetActivationViewmodel();
            _viewModel.Status = initialStatus;
            await Task.Run(() =>
            {
                // try to load language because we run in another thread and window shows before applying language by main window
                try
                {
                    LoadLanguage();
                }
                catch( Exception ex)
                {
                    System.Diagnostics.Trace.TraceWarning("Exception on loading application language for activation window: " + ex.Message);
                }

                // Only window creation runs on the UI thread; WaitOne then blocks the background
                // thread, not the UI.
                InvokeActionInMainThread?.Invoke(()=>
                {
                    window = new LicensingWindow()
                    {
                        DataContext = _viewModel
                    };
                    window.Closing += Window_Closing;
                    window.Show();
                });

                _windowClosedWaitHandler.WaitOne();
            });

            // Also reached when the user closes the window directly, since any close releases the
            // wait.
            var res = licensingController.IsActivationSuccess;
            System.Diagnostics.Trace.TraceInformation($"License activation finished. The license is valid={res}");
            return res;
        }            

        /// <summary>
        /// Runs for every close path and never cancels. It unsubscribes first so a later activation
        /// does not get duplicate handlers, then releases the waiting task.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (window != null)
            {
                window.Closing -= Window_Closing;
            }
            if (licensingController != null)
            {
                licensingController.InvokeActionInMainThread -= InvokeActionInMainThread;
                licensingController.Continue -= LicensingController_Continue;
            }
            e.Cancel = false;
            _windowClosedWaitHandler?.Set();
        }

        /// <summary>
        /// Closing the window raises Window_Closing, which ends the activation wait.
        /// </summary>
        private void LicensingController_Continue()
        {
            System.Diagnostics.Trace.TraceInformation($"Activation continued");
            window.Close();
        }
        #endregion
    }
}
