/*
 * Declares what the main window's view model exposes to the WPF view: window size and state, three
 * commands, a busy flag with its message, debug measurement visibility, and seven child view
 * models. IsDebugMeasurementVisible has only a setter.
 */
using System.Windows;
using System.Windows.Input;
using WPFShared;

namespace MiraNeoDesktop
{
    public interface IMainViewModel
    {
        WindowState WinState { get; set; }
        double WinWidth { get; set; }
        double WinHeight { get; set; }
        ICommand CommandSizeLoadedView { get; set; }
        ICommand CommandSizeChangedView { get; set; }
        ICommand CommandDoMeasurement { get; set; }
        Visibility VisibilityDebugMeasurement { get; }
        bool IsDebugMeasurementVisible { set; }
        bool IsGuiBusy { get; set; }
        string MessageBusy { get; set; }
        ViewModelBase AdornerLayerVM { get; set; }
        ViewModelBase ModeTabsVM { get; set; }
        ViewModelBase BatteryVM { get; set; }
        ViewModelBase MenuVM { get; set; }
        ViewModelBase InfoVM { get; set; }
        ViewModelBase RightPanelControlVM { get; set; }
        ViewModelBase MiddleViewControlVM { get; set; }
    }
}
