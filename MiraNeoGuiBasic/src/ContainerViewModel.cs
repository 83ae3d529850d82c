/*
 * Holds one replaceable child view model, ContentVM. It is set through Set so a bound view can
 * swap content.
 */
using WPFShared;

namespace MiraNeoGuiBasic
{
    public class ContainerViewModel : ViewModelBase
    {
        protected ViewModelBase _ContentVM;

        public ViewModelBase ContentVM
        {
            get
            {
                return _ContentVM;
            }
            set
            {
                Set(ref _ContentVM, value);
            }
        }
    }
}
