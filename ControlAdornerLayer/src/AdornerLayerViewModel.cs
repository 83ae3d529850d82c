using System.Windows.Input;
using WPFShared;

namespace ControlAdornerLayer
{
    /// <summary>
    /// What the adorner layer shows over the main window: at most one popup, either a message popup
    /// or the keyboard. A click on the layer outside the popup runs <see cref="CommandMouseOutside"/>.
    /// </summary>
    public class AdornerLayerViewModel : ViewModelBase
    {
        private ViewModelBase _MessagePopupVM;
        public ViewModelBase MessagePopupVM
        {
            get => _MessagePopupVM;
            set
            {
                Set(ref _MessagePopupVM, value);
                OnPropertyChanged(nameof(IsVisible));
            }
        }

        private ViewModelBase _KeyboardPopupVM;
        public ViewModelBase KeyboardPopupVM
        {
            get => _KeyboardPopupVM;
            set
            {
                Set(ref _KeyboardPopupVM, value);
                OnPropertyChanged(nameof(IsVisible));
            }
        }

        public bool IsVisible => _MessagePopupVM != null || _KeyboardPopupVM != null;

        public ICommand CommandMouseOutside { get; set; }
    }
}
