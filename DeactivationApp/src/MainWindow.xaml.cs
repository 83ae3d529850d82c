/*
 * Runs the deactivation window. On load it asks the user to confirm, runs LicensingDeactivator,
 * and turns the returned status into a message on WindowViewModel, whose Status and Progress the
 * XAML binds to. The button only closes the window.
 */
using System;
using System.Windows;
using log4net;
using WPFShared;

namespace DeactivationApp
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        protected static readonly ILog Log = LogManager.GetLogger(typeof(MainWindow));

        private WindowViewModel _viewModel;

        public MainWindow()
        {
            Log.Debug("MainWindow() ctor");
            InitializeComponent();
            _viewModel = new WindowViewModel();
            Log.Debug("WindowViewModel created");
            // Bindings in the XAML resolve against this view model once it is the DataContext.
            DataContext = _viewModel;
        }

        /// <summary>
        /// This is an async void event handler, and an escaping exception would surface on the
        /// dispatcher, so the deactivation work is wrapped in try/catch.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Log.Debug("Window_Loaded");
            _viewModel.Status = "Deactivation of license";
            Log.Debug("Show message box");
            // Any answer other than Yes returns before Progress is set, so the progress indicator
            // never turns on.
            if (MessageBox.Show("Deactivate license?", "Question", MessageBoxButton.YesNo,
                    MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                _viewModel.Status = "License deactivation has been cancelled";
                Log.Debug("Show message box: used cancelled");
                return;
            }

            _viewModel.Status = "Deactivation is in progress";
            var deactivator = new LicensingDeactivator();
            Log.Debug("LicensingDeactivator created");
            try
            {
                _viewModel.Progress = true;
                var status = await deactivator.Deactivate();
                Log.Debug($"deactivator.Deactivate() returned status {status}");
                switch (status)
                {
                    case LicensingEngine.ELicenseStatus.LicenseNotFound:
                        _viewModel.Status = "Deactivation failed: no license found on computer";
                        break;

                    case LicensingEngine.ELicenseStatus.LicenseOk:
                        _viewModel.Status = "License is deactivated";
                        break;

                    case LicensingEngine.ELicenseStatus.NoInternet:
                        _viewModel.Status = "Deactivation failed: no connection to licensing server";
                        break;

                    case LicensingEngine.ELicenseStatus.GeneralError:
                        _viewModel.Status = $"Deactivation failed: error on deactivation: {status}";
                        break;

                    // An unlisted enum value throws inside the try, so it ends up in the catch and
                    // is shown as an error message.
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception.Message);
                _viewModel.Status = $"Deactivation failed: error {exception.Message}";
            }
            finally
            {
                // This runs after success, a returned failure or a caught exception, so the
                // indicator is cleared whenever deactivation started.
                _viewModel.Progress = false;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
