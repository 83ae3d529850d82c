/*
 * Holds the main window's bindable state: title, size and state, busy indicator, debug visibility,
 * commands and child view models. Most setters go through ViewModelBase.Set with the name of the
 * property to refresh. That is how AppVersion refreshes AppTitle and IsDebugMeasurementVisible
 * refreshes VisibilityDebugMeasurement. The constructor assigns nothing, so commands and children
 * stay null until set from outside.
 */
using System.Windows;
using System.Windows.Input;
using MiraNeoAscanMode;
using MiraNeoDiagnostics;
using MiraNeoExperimentalMode;
using MiraNeoInterfaces;
using MiraNeoMapMode;
using MiraNeoParameters;
using MiraNeoPopupControls;
using MiraNeoSectorProcessing;
using MiraNeoSetupMode;
using MiraNeoShotMode;
using WPFShared;

namespace MiraNeoDesktop
{
    public class MainViewModel : ViewModelBase, IMainViewModel
    {        
        protected string _AppName = "A1040 MIRA 3D";
        protected string _AppVersion = "";
        /// <summary>
        /// Write-only; the change is announced under AppTitle, which views read. With version 1.2
        /// the title becomes "A1040 MIRA 3D [ 1.2 ]".
        /// </summary>
        public string AppVersion { set => Set(ref _AppVersion, value, nameof(AppTitle)); }
        public string AppTitle { get => _AppName + " [ " + _AppVersion + " ]"; }
        
           
        private WindowState _WinState;
        private double _WinWidth;
        private double _WinHeight;

        public WindowState WinState { get => _WinState; set => Set(ref _WinState, value, (nameof(WinState))); }
        public double WinWidth { get => _WinWidth; set => Set(ref _WinWidth, value, (nameof(WinWidth))); }
        public double WinHeight { get => _WinHeight; set => Set(ref _WinHeight, value, (nameof(WinHeight))); }
        public ICommand CommandSizeLoadedView { get; set; }
        public ICommand CommandSizeChangedView { get; set; }
        public ICommand CommandDoMeasurement { get; set; }

        /// <summary>
        /// Not part of IMainViewModel. MainWindow executes it with its render control once loaded,
        /// and the call does nothing while it is null.
        /// </summary>
        public ICommand LoadedCommand { get; set; }

        protected bool _isDebugMeasurementVisible = false;
        /// <summary>
        /// Hidden rather than Collapsed, so the debug element keeps its layout space while not
        /// shown.
        /// </summary>
        public Visibility VisibilityDebugMeasurement { get => _isDebugMeasurementVisible ? Visibility.Visible : Visibility.Hidden; }
        public bool IsDebugMeasurementVisible { set => Set(ref _isDebugMeasurementVisible, value, (nameof(VisibilityDebugMeasurement))); }

        protected bool _IsGuiBusy = false;
        public bool IsGuiBusy { get => _IsGuiBusy; set => Set(ref _IsGuiBusy, value, nameof(IsGuiBusy)); }

        protected string _MessageBusy = "";
        public string MessageBusy { get => _MessageBusy; set => Set(ref _MessageBusy, value, (nameof(MessageBusy))); }

        /// <summary>
        /// These three are auto-properties that raise no change notification, unlike the four
        /// below, so replacing one after the view binds it is not announced.
        /// </summary>
        public ViewModelBase AdornerLayerVM { get; set; }
        public ViewModelBase ModeTabsVM { get; set; }
        public ViewModelBase BatteryVM { get; set; }

        protected ViewModelBase _MenuVM;
        public ViewModelBase MenuVM { get => _MenuVM; set => Set(ref _MenuVM, value, (nameof(MenuVM))); }

        protected ViewModelBase _InfoVM;
        public ViewModelBase InfoVM { get => _InfoVM; set => Set(ref _InfoVM, value, (nameof(InfoVM))); }

        protected ViewModelBase _RightPanelControlVM;
        public ViewModelBase RightPanelControlVM { get => _RightPanelControlVM; set => Set(ref _RightPanelControlVM, value, (nameof(RightPanelControlVM))); }

        protected ViewModelBase _MiddleViewControlVM;
        public ViewModelBase MiddleViewControlVM { get => _MiddleViewControlVM; set => Set(ref _MiddleViewControlVM, value, (nameof(MiddleViewControlVM))); }
        
        public MainViewModel()
        {
        }               
    }
}
