/*
 * Holds the text and Yes/No labels of a confirmation popup and records the choice in Result.
 * Result defaults to false. The Yes and No commands set Result first and then run the
 * caller-supplied CommandClose, so a caller waiting on the popup reads the final answer after it
 * closes.
 */
using System.Windows.Input;
using WPFShared;

namespace MiraNeoPopupControls
{
    // Окно подтверждения
    public class ConfirmationViewModel : ViewModelBase
    {
        // Сообщение
        protected string _TextMessage;

        // Кнопка "ДА"
        protected string _LabelYes;

        // Кнопка "НЕТ"
        protected string _LabelNo;

        // Закрытие окна
        public ICommand CommandClose { get; set; }

        // Команда ДА
        public ICommand CommandYes
        {
            // A new RelayCommand is created on every read of this property. It sets Result before
            // closing so the answer is in place when the popup's caller resumes.
            get
            {
                return new RelayCommand(() =>
                {
                    Result = true;
                    // When CommandClose is null, Result is still set but the popup stays open.
                    CommandClose?.Execute(null);
                });
            }
        }

        // Команда НЕТ
        public ICommand CommandNo
        {
            get
            {
                return new RelayCommand(() =>
                {
                    Result = false;
                    // The No command follows the same order as Yes: record false, then close.
                    CommandClose?.Execute(null);
                });
            }
        }

        // Результат
        public bool Result { get; set; }

        // Текст сообщения
        public string TextMessage
        {
            get { return _TextMessage; }
            set { Set(ref _TextMessage, value); }
        }

        // Текст кнопки ДА
        public string LabelYes
        {
            get { return _LabelYes; }
            set { Set(ref _LabelYes, value); }
        }

        // Текст кнопки НЕТ
        public string LabelNo
        {
            get { return _LabelNo; }
            set { Set(ref _LabelNo, value); }
        }
    }
}
