/*
 * Holds a message text with change notification. The warning variant adds nothing to it.
 */
using WPFShared;

namespace MiraNeoPopupControls
{
    public class MessageViewModel : ViewModelBase
    {
        protected string _TextMessage;
        public string TextMessage
        {
            get
            {
                return _TextMessage;
            }
            set
            {
                // Set raises a change notification for TextMessage, so a bound view refreshes when
                // the text is replaced.
                Set(ref _TextMessage, value, "TextMessage");
            }
        }

        public MessageViewModel()
        {
        }
    }


    /// <summary>
    /// Adds no members, so it behaves exactly like MessageViewModel.
    /// </summary>
    public class WarningMessageViewModel:MessageViewModel
    {

    }
}
