/*
 * Holds the two values the deactivation window binds to. Each setter stores its value and raises a
 * change notification so the view refreshes.
 */
using WPFShared;

namespace DeactivationApp
{
    public class WindowViewModel : ViewModelBase
    {
        private string _status;
        public string Status
        {
            get { return _status; }
            set { _status = value; OnPropertyChanged(nameof(Status)); }
        }

        private bool _progress;
        public bool Progress
        {
            get { return _progress; }
            set { _progress = value; OnPropertyChanged("Progress"); }
        }
    }
}
