/*
 * Exposes the farm image row height to the view and re-announces it whenever the farm switcher
 * reports a parameter change.
 */
using System.Windows;
using MiraNeoParameters;
using WPFShared;

namespace MiraNeoAscanMode
{
    public class AscanViewViewModel : ViewModelBase
    {
        protected FarmSwitcherItem _farmSwitcher;

        public AscanViewViewModel(FarmSwitcherItem farmSwitcher)
        {
            _farmSwitcher = farmSwitcher;
            _farmSwitcher.ParameterChangedEvent += FarmSwitcher_ParameterChangedEvent;
        }

        private void FarmSwitcher_ParameterChangedEvent()
        {
            OnPropertyChanged("HeightFarm");
        }

        /// <summary>
        /// Switcher on gives the farm row two star shares of the height; off collapses it to zero.
        /// </summary>
        public GridLength HeightFarm => _farmSwitcher.State ? new GridLength(2, GridUnitType.Star) : new GridLength(0);
        public ViewModelBase FarmImageVM { get; set; }
        public ViewModelBase AscanImageVM { get; set; }
    }
}
