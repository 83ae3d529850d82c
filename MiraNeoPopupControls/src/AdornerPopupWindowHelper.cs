/*
 * Shows modal popups on an adorner layer and, for confirmations, reports the user's answer. Each
 * popup method builds a view model and hands it to the AdornerLayerController. A click outside the
 * popup is handled through the controller's MouseOutsideCallback. The confirmation path sets that
 * callback, and every other show path clears it first, so a callback left from a confirmation
 * cannot act on a later popup.
 */
using System.Threading.Tasks;
using WPFShared;
using ControlAdornerLayer;
using GuiTranslation.Languages;

namespace MiraNeoPopupControls
{
    public class AdornerPopupWindowHelper
    {
        // Декоратор
        public AdornerLayerController Adorner { get; set; }

        /// <summary>
        /// The adorner defaults to null, but every other member uses Adorner without a check, so it
        /// must be assigned before any show or close call.
        /// </summary>
        public AdornerPopupWindowHelper(AdornerLayerController adorner = null)
        {
            // Декоратор
            Adorner = adorner;
        }

        protected void DoClose()
        {
            // Used as the confirmation's CommandClose, so pressing Yes or No hides the popup and
            // lets the awaited ShowMessagePopupAsync call continue.
            Adorner.Close();
        }

        // Окно подтвержения
        public async Task<bool> ShowConfirmationWindow(string messageToShow)
        {
            var vm = new ConfirmationViewModel()
            {
                TextMessage = messageToShow,
                LabelYes = GuiResource.Yes,
                LabelNo = GuiResource.No,
                CommandClose = new RelayCommand(() => DoClose()),
            };

            // Обработчик, если окно потеряет фокус - ответ НЕТ
            Adorner.MouseOutsideCallback = () =>
            {
                // The callback removes itself before recording the answer, so it runs at most once
                // per confirmation. It only sets Result to false and does not close the popup.
                Adorner.MouseOutsideCallback = null;
                vm.Result = false;
            };

            // Отображение окна
            await Adorner.ShowMessagePopupAsync(vm);

            // Возвращаем результат
            return vm.Result;
        }
        // Окно сообщения
        public void ShowMessageWindow(string messageToShow)
        {
            var vm = new MessageViewModel()
            {
                TextMessage = messageToShow,
            };

            ShowWindow(vm);
        }

        // Окно с предупреждением
        public void ShowWarningMessageWindow(string messageToShow)
        {
            var vm = new WarningMessageViewModel()
            {
                TextMessage = messageToShow,
            };

            ShowWindow(vm);
        }

        // Окно с предупреждением о конфигурации
        public void ShowWarningConfigurationMessageWindow(string messagePart1, string messagePart2, string image)
        {
            var vm = new WarningConfigurationMessageViewModel()
            {
                TextMessage1 = messagePart1,
                TextMessage2 = messagePart2,
                ImageConfiguration = image,
            };

            ShowWindow(vm);
        }

        // Отобразить окно
        public void ShowWindow(ViewModelBase vm)
        {
            // Clears any callback left by ShowConfirmationWindow, so a click outside a plain
            // message cannot reset Result on an earlier confirmation's view model.
            Adorner.MouseOutsideCallback = null;
            Adorner.ShowMessagePopup(vm);
        }

        // Отобразить окно..
        public async Task ShowWindowAsync(ViewModelBase vm)
        {
            // Clears the callback for the same reason as ShowWindow, then waits for the popup to
            // finish.
            Adorner.MouseOutsideCallback = null;
            await Adorner.ShowMessagePopupAsync(vm);
        }

    }
}
