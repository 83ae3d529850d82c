/*
 * Drives the application's lifetime. On startup it shows a splash image, retries sending stored
 * feedback reports and checks the license. Only if the license check passes does it build the main
 * controller and window, initialize the controller, show the window and start the controller. The
 * controller and the license checker reach the UI thread through InvokeActionInMainThread. Closing
 * takes two passes: the first close is cancelled while the controller is disposed off the UI
 * thread, then the window is closed again. An unhandled exception launches the feedback reporter
 * and shuts the app down.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using FeedbackReporter;
using FeedbackReporter.Jira;

namespace MiraNeoDesktop
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        protected static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(App));

        private MainWindow _MainWindow;
        private MainController _MainController;
        private SplashScreen _splash;

        private async void Application_Startup(object sender, StartupEventArgs e)
        {
            LogApplicationStart();

            // Splash screen
            _splash = new SplashScreen("GUI/Images/Splash.png");
            // Show(false) stops the splash from closing itself, so CloseSplash must close it,
            // either from the window's Loaded event or after a failed license check.
            _splash.Show(false);

            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            // try to send undelivered jsd reports on start
            try
            {
                // Failures here are only traced, so a delivery problem never stops startup.
                await TryToSendUndeliveredFeedbackReports();
            }
            catch (Exception exc)
            {
                Trace.TraceWarning($"Exception on sending undelivered feedbacks: {exc.Message}");
            }

            // Check license
            var licenseStatus = await CheckLicense();
            Trace.WriteLine($"License status : {licenseStatus}");
            // A false result ends the application before any controller or window exists. This
            // includes a check that threw.
            if (!licenseStatus)
            {
                CloseSplash();

                LogApplicationFinish();

                Current.Shutdown();
                return;
            }
 
            _MainController = new MainController();
            // The handler is wired before Init and Start, so UI work the controller requests
            // during them is marshaled to the dispatcher.
            _MainController.InvokeActionInMainThread += InvokeActionInMainThread;

            _MainWindow = new MainWindow();

            await _MainController.Init();
            
            // Handlers are attached before Show, so the Loaded event that closes the splash is not
            // missed.
            _MainWindow.Loaded += _MainWindow_Loaded;
            _MainWindow.Closing += MainWindow_Closing;

            _MainWindow.DataContext = _MainController.CreateViewModel();

            // show main window
            _MainWindow.Show();

            await _MainController.Start();
        }

        private static void LogApplicationStart()
        {
            var currentDatetime = DateTime.Now;
            Trace.WriteLine("\n\n\nStarting application, current date and time: " + currentDatetime.ToLongDateString() + " " + currentDatetime.ToLongTimeString() + "\n\n\n");
        }

        private static void LogApplicationFinish()
        {
            var currentDatetime = DateTime.Now;
            Trace.WriteLine("\n\n\nApplication finished, current date and time: " + currentDatetime.ToLongDateString() + " " + currentDatetime.ToLongTimeString() + "\n\n\n");
        }

        /// <summary>
        /// Builds a Jira sender from the stored parameters and lets a FeedbackController deliver
        /// reports kept in the trace log folder. Null parameters skip the attempt.
        /// </summary>
        private static async Task TryToSendUndeliveredFeedbackReports()
        {
            Trace.TraceInformation("Sending undelivered feedbacks");
            var fbMailProvider = new JSDParametersProvider();
            var fbParameters = fbMailProvider.GetJSDParameters();

            if (fbParameters == null)
            {
                Trace.TraceWarning("Parameters for sending feedbacks are empty, ignore sending undelivered logs");
                return;
            }

            var fbMailer = new JSDReportsSender()
            {
                UserToken = fbParameters.UserToken,
                JIRAProjectKey = fbParameters.JIRAProjectKey,
                URL = fbParameters.URL,
                UserName = fbParameters.UserName
            };
            // Runs after the four properties are set and before any sending.
            fbMailer.InitRestApiHelper();
            using (var fbc = new FeedbackController())
            {
                fbc.EmailInformer = fbMailer;
                fbc.LogsFolderPath = CircularTraceListener_AppDataPath.GetPath();
                await fbc.SendStoredMessages(null);
            }
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Unsubscribing first means an exception raised while handling this one does not
            // re-enter the handler.
            AppDomain.CurrentDomain.UnhandledException -= CurrentDomain_UnhandledException;

            if (e.ExceptionObject is Exception exc)
            {
                Trace.TraceError($"Unhandled exception occurred. Sending feedback. Exception:\n{exc}");
            }
            else
            {
                Trace.TraceError("Unhandled exception occurred. Sending feedback. Exception us unknown.");
            }

            try
            {
                // The reporter runs as a separate process, which keeps running after the shutdown
                // in the finally block.
                Process.Start("FeedbackReporter.exe", "1");
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Error on launching feedback reporter: {ex}");
            }
            finally
            {
                LogApplicationFinish();
                Current.Shutdown();
            }
        }

        /// <summary>
        /// Returns the checker's verdict, or false if it throws. The marshaling handler is attached
        /// only for the check and is removed in finally on every path.
        /// </summary>
        private async Task<bool> CheckLicense()
        {
            var checker = new LicenseChecker();
            
            try
            {
                checker.InvokeActionInMainThread += InvokeActionInMainThread;

                return await checker.CheckLicense();
            }
            catch (Exception e)
            {
                Trace.TraceWarning("Exception in CheckLicense: " + e.Message);
                return false;
            }
            finally
            {
                checker.InvokeActionInMainThread -= InvokeActionInMainThread;
            }
        }

        private void _MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (_MainWindow != null)
            {
                _MainWindow.Loaded -= _MainWindow_Loaded;
            }
            CloseSplash();
        }

        private void CloseSplash()
        {
            _splash?.Close(TimeSpan.FromMilliseconds(300));
        }

        /// <summary>
        /// Dispatcher.Invoke is synchronous, so the calling thread waits until the action has run
        /// on the UI thread. If Current or its Dispatcher is null, the action is dropped.
        /// </summary>
        private void InvokeActionInMainThread(Action actionToExecute)
        {
            Current?.Dispatcher?.Invoke(actionToExecute);
        }

        private async void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // With the handler removed, the Close call at the end of this method is not
            // intercepted again, so the second close goes through.
            _MainWindow.Closing -= MainWindow_Closing;

            if (_MainController == null)
            {
                return;
            }

            // notify client and give him time to change GUI
            _MainController.ActivateBusy(true, GuiTranslation.Languages.GuiResource.InfoProcessing);
            // Cancels this first close so the window stays open, showing the busy message, while
            // the controller is disposed.
            e.Cancel = true;

            await Task.Run(() =>
            {
                // Disposal runs on a pool thread so the UI thread stays responsive. Marshaled
                // calls from the controller still reach the dispatcher, because the handler is
                // removed only afterwards.
                _MainController.Dispose();
            });

            _MainController.InvokeActionInMainThread -= InvokeActionInMainThread;
            _MainController = null;

            Trace.TraceInformation("Closing main window");
            // Closed is hooked only now, for the real close, to write the finish log line.
            _MainWindow.Closed += _MainWindow_Closed;
            _MainWindow.Close();
        }

        private void _MainWindow_Closed(object sender, EventArgs e)
        {
            _MainWindow.Closed -= _MainWindow_Closed;
            Trace.TraceInformation("Main window closed. Bye.");

            LogApplicationFinish();
        }
    }
}
