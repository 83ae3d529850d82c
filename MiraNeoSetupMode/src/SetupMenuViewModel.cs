using WPFShared;

namespace MiraNeoSetupMode
{
    /// <summary>
    /// Sub-menu of the setup screen; the setup mode has no menu entries of its own.
    /// </summary>
    public class SetupMenuViewModel : ViewModelBase
    {
    }
}
