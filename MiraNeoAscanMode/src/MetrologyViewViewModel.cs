using WPFShared;

namespace MiraNeoAscanMode
{
    /// <summary>
    /// Main metrology view: the forward and the backward A-scan of the selected pair.
    /// </summary>
    public class MetrologyViewViewModel : ViewModelBase
    {
        public ViewModelBase ForwardImageVM { get; set; }
        public ViewModelBase BackwardImageVM { get; set; }
    }
}
