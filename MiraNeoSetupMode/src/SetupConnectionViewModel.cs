using WPFShared;

namespace MiraNeoSetupMode
{
    /// <summary>
    /// Main area of the setup screen: the device list panel beside the view of the connected pair.
    /// </summary>
    public class SetupConnectionViewModel : ViewModelBase
    {
        public SetupPanelConnectionViewModel ConnectionPanelVM { get; set; }
        public SetupViewConnectionViewModel ConnectionViewVM { get; set; }
    }
}
