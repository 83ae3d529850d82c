/*
 * Collects a name and reports the outcome through two callbacks that the owner sets. Apply with a
 * null or empty name takes the cancel path. A callback that was never set is skipped silently. The
 * view model never closes itself, so what happens after each choice is decided by the callbacks.
 */
using GuiTranslation.Languages;
using System;
using System.Windows.Input;
using WPFShared;

namespace MiraNeoPopupControls
{
    // Подмена окна клавиатуры (заглушка)
    public class KeyboardReplacementViewModel : ViewModelBase
    {
        /// <summary>
        /// Public fields assigned by the owner. Each may be left null, and both commands use
        /// null-conditional calls.
        /// </summary>
        public Action ApplyCallback;
        public Action CancelCallback;

        // Имя
        protected string _TextName;

        // Команда 'применить'
        public ICommand CommandApply { get; protected set; }

        // Команда 'отмена'
        public ICommand CommandCancel { get; protected set; }

        // Строка подпись 'применить'
        public string LabelApply { get { return GuiResource.Apply; } }

        // Строка подпись 'отменить'
        public string LabelCancel { get { return GuiResource.Cancel; } }

        // Введенное имя
        public string TextName
        {
            get { return _TextName; }
            set { Set(ref _TextName, value); }
        }

        public KeyboardReplacementViewModel()
        {
            CommandApply = new RelayCommand(() => DoApply());
            CommandCancel = new RelayCommand(() => DoCancel());
        }

        protected void DoApply()
        {
            // An empty or null name is treated as a cancel. A name made only of spaces is not
            // empty, so it goes to ApplyCallback.
            if (String.IsNullOrEmpty(_TextName))
            {
                CancelCallback?.Invoke();
            }
            else
            {
                ApplyCallback?.Invoke();
            }
        }

        protected void DoCancel()
        {
            // Cancel always runs CancelCallback, whatever text has been entered.
            CancelCallback?.Invoke();
        }
    }
}
