using WPFShared;

namespace MiraNeoInterfaces
{
    /// <summary>
    /// A mode's view models, which the main window shows in its menu, info, main and panel areas.
    /// </summary>
    public interface IViewModelsController
    {
        ViewModelBase SubMenuViewModel { get; }
        ViewModelBase InfoViewModel { get; }
        ViewModelBase MainViewModel { get; }
        ViewModelBase PanelViewModel { get; }
    }
}
