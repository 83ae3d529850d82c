/*
 * Owns the diagnostics window and the components that feed it. Init needs InvokeActionInMainThread
 * set first; it creates the console controller, subscribes to hub events, and creates the log-only
 * watchers enabled in user settings. A show-window event creates new acquisition time and
 * performance estimation controllers, then builds the window on the UI thread with their view
 * models and the console's. Closing the window disposes those two controllers and clears the
 * window reference, so the next show event can open a new one. Dispose unsubscribes and tears
 * everything down.
 */
using MiraNeoDiagnostics.AcquisitionTime;
using MiraNeoDiagnostics.PerformanceEstimation;
using PubSub;
using System;
using System.ComponentModel;
using System.Diagnostics;

namespace MiraNeoDiagnostics
{
    public class DiagnosticsController : IDisposable
    {
        /// <summary>
        /// Runs the given action on the UI thread; it must be assigned before Init.
        /// </summary>
        public Action<Action> InvokeActionInMainThread;

        private MiraNeoDiagWindow _diagWindow;

        private ConsoleController _consoleController;

        private AcquisitionTimeController acquisitionTimeController;

        private PerformanceEstimationController performanceEstimationController;

        private readonly Hub _eventsHub;

        private DataPacketsWatcher _dataPacketsWatcher;

        private CommandExecutionWatcher _commandExecutionWatcher;

        private MeasurementDurationWatcher _measurementDurationWatcher;

        public DiagnosticsController(Hub eventsHub)
        {
            _eventsHub = eventsHub;
        }

        public void Init()
        {
            if (InvokeActionInMainThread == null)
            {
                throw new System.NullReferenceException($"{nameof(InvokeActionInMainThread)} is not assigned prior to {nameof(Init)}()");
            }

            _consoleController = new ConsoleController();

            // The handlers write to _consoleController, so the controller is created before
            // subscribing.
            SubscribeToEvents();

            if (Properties.Settings.Default.WatchIncomingDataPackets)
            {
                _dataPacketsWatcher = new DataPacketsWatcher(_eventsHub);
            }
            if (Properties.Settings.Default.WatchDeviceCommandsExecutionTime)
            {
                _commandExecutionWatcher = new CommandExecutionWatcher(_eventsHub);
            }
            if (Properties.Settings.Default.WatchMeasurementDurationTime)
            {
                _measurementDurationWatcher = new MeasurementDurationWatcher(_eventsHub);
            }
        }

        private void InitAcquisitionTimeController()
        {
            acquisitionTimeController = new AcquisitionTimeController(_eventsHub);
            acquisitionTimeController.Init();
        }

        private void InitPerformanceEstimationController()
        {
            performanceEstimationController = new PerformanceEstimationController(_eventsHub);
            performanceEstimationController.Init();
        }

        public void ShowDiagWindow()
        {
            // Only one window exists at a time, and a repeated show request returns here.
            if (_diagWindow != null)
            {
                return;
            }

            Trace.TraceInformation("Show diagnostics window");

            // The window is created and shown on the UI thread.
            InvokeActionInMainThread?.Invoke(() =>
            {
                _diagWindow = new MiraNeoDiagWindow();
                _diagWindow.Closing += Window_Closing;

                DiagWindowViewModel vm = new DiagWindowViewModel();
                // Any view model whose controller was never created is left null.
                vm.ConsoleVM = _consoleController?.GetViewModel();
                vm.AcquisitionTimeVM = acquisitionTimeController?.GetViewModel();
                vm.PerformanceEstimationVM = performanceEstimationController?.GetViewModel();
                _diagWindow.DataContext = vm;

                _diagWindow.Show();
            });
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (_diagWindow != null)
            {
                // The handler is detached before the reference is dropped, so it does not run for
                // this window again.
                _diagWindow.Closing -= Window_Closing;
            }

            acquisitionTimeController?.Dispose();
            performanceEstimationController?.Dispose();

            // Clearing the reference lets ShowDiagWindow open a new window later.
            _diagWindow = null;

            Trace.TraceInformation("Diagnostics window closed");
        }

        private void SubscribeToEvents()
        {
            _eventsHub.Subscribe<EventShowDiagnosticsWindow>(this, OnEventShowDiagnosticsWindow);
            _eventsHub.Subscribe<EventAccessPointStatus>(this, OnEventAccessPointStatus);
            // Every CommunicationShared.Message is echoed to the console as its type, in category
            // 1 (light green).
            _eventsHub.Subscribe<CommunicationShared.Message>(this, OnCommonMessage);
        }

        private void OnEventAccessPointStatus(EventAccessPointStatus eventAccessPointStatus)
        {
            _consoleController.AddToConsole(
                $"Access point: ip={eventAccessPointStatus.IP}," +
                $"mac={eventAccessPointStatus.MAC}," +
                $"sn={eventAccessPointStatus.SN}," +
                $"version={eventAccessPointStatus.Version}, " +
                $"is AP valid={eventAccessPointStatus.IsValid}", 2);
        }

        private void OnEventShowDiagnosticsWindow(EventShowDiagnosticsWindow eventShow)
        {
            // The controllers are created before the window so their view models exist when
            // ShowDiagWindow wires them in.
            InitAcquisitionTimeController();
            InitPerformanceEstimationController();
            ShowDiagWindow();
        }

        private void OnCommonMessage(CommunicationShared.Message message)
        {
            _consoleController.AddToConsole($"{message.MessageType}", 1);
        }

        public void Dispose()
        {
            // Unsubscribing first means no hub handler runs during teardown.
            _eventsHub.Unsubscribe(this);
            acquisitionTimeController?.Dispose();
            performanceEstimationController?.Dispose();
            _dataPacketsWatcher?.Dispose();
            _commandExecutionWatcher?.Dispose();
            _measurementDurationWatcher?.Dispose();
            InvokeActionInMainThread?.Invoke(() =>
            {
                // Closing the window raises Window_Closing, which disposes the two controllers
                // again; their Dispose only unsubscribes.
                _diagWindow?.Close();
            });
            Trace.TraceInformation("Diagnostics controller disposed");
        }
    }
}
