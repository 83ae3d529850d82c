/*
 * Holds two message lines and an image reference for a configuration warning popup, each stored
 * through the base Set helper so bound views can show them.
 */
using WPFShared;

namespace MiraNeoPopupControls
{
    public class WarningConfigurationMessageViewModel : ViewModelBase
    {
        protected string _TextMessage1;
        public string TextMessage1
        {
            get => _TextMessage1;
            set => Set(ref _TextMessage1, value);
        }

        protected string _TextMessage2;
        public string TextMessage2
        {
            get => _TextMessage2;
            set => Set(ref _TextMessage2, value);
        }

        public string _ImageConfiguration;
        public string ImageConfiguration
        {
            get => _ImageConfiguration;
            set => Set(ref _ImageConfiguration, value);
        }
    }
}
