using System;
using System.Threading.Tasks;
using WPFShared;

namespace ControlAdornerLayer
{
    /// <summary>
    /// The popup layer over the main window. One popup is shown at a time; showing another replaces
    /// it. A click outside the popup first runs <see cref="MouseOutsideCallback"/>, then closes the
    /// popup unless <see cref="CloseOnOutsideClick"/> is false.
    /// </summary>
    public class AdornerLayerController
    {
        private readonly AdornerLayerViewModel _viewModel;
        private TaskCompletionSource<bool> _popupClosed;
        private readonly object _locker = new object();

        public AdornerLayerController()
        {
            _viewModel = new AdornerLayerViewModel
            {
                CommandMouseOutside = new RelayCommand(DoMouseOutside)
            };
        }

        public AdornerLayerViewModel ViewModel => _viewModel;

        /// <summary>
        /// Run on a click outside the popup, before it is closed.
        /// </summary>
        public Action MouseOutsideCallback { get; set; }

        public bool CloseOnOutsideClick { get; set; } = true;

        public void ShowMessagePopup(ViewModelBase vm)
        {
            Show(vm, null);
        }

        /// <summary>
        /// Completes when the popup is closed or replaced by another.
        /// </summary>
        public Task ShowMessagePopupAsync(ViewModelBase vm)
        {
            return Show(vm, null);
        }

        public void ShowKeyboardPopup(ViewModelBase vm)
        {
            Show(null, vm);
        }

        public void Close()
        {
            Show(null, null);
        }

        private Task Show(ViewModelBase messageVM, ViewModelBase keyboardVM)
        {
            TaskCompletionSource<bool> previous;
            var shown = new TaskCompletionSource<bool>();
            lock (_locker)
            {
                previous = _popupClosed;
                _popupClosed = messageVM == null && keyboardVM == null ? null : shown;
                _viewModel.MessagePopupVM = messageVM;
                _viewModel.KeyboardPopupVM = keyboardVM;
            }

            previous?.TrySetResult(true);
            return shown.Task;
        }

        private void DoMouseOutside()
        {
            MouseOutsideCallback?.Invoke();

            if (CloseOnOutsideClick)
                Close();
        }
    }
}
