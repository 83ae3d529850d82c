/*
 * Holds which A-scan side panel is open as one enum value, so the config and reporting toggles
 * exclude each other: checking one replaces the other. Every change raises notifications for both
 * toggles, then AscanPanelChangedEvent with the new state.
 */
using System;
using System.Windows.Input;
using WPFShared;
using MiraNeoParameters;

namespace MiraNeoAscanMode
{
    public class AscanMenuViewModel : ViewModelBase
    {
        protected AscanPanelEnum _ascanPanelState;
        public event Action<AscanPanelEnum> AscanPanelChangedEvent;

        public AscanMenuViewModel(AscanPanelEnum panelState)
        {
            _ascanPanelState = panelState;
        }

        public bool IsCheckedConfig
        {
            get { return _ascanPanelState == AscanPanelEnum.CONFIG; }
            set
            {
                // Unchecking sets OFF even when the other panel is the one active.
                _ascanPanelState = value? AscanPanelEnum.CONFIG : AscanPanelEnum.OFF;
                OnPanelChanged();
            }
        }

        public bool IsCheckedReporting
        {
            get { return _ascanPanelState == AscanPanelEnum.REPORTING; }
            set
            {
                _ascanPanelState = value ? AscanPanelEnum.REPORTING : AscanPanelEnum.OFF;
                OnPanelChanged();
            }
        }
        public ICommand CommandAddToReport { get; set; }

        protected void OnPanelChanged()
        {
            OnPropertyChanged("IsCheckedConfig");
            OnPropertyChanged("IsCheckedReporting");
            AscanPanelChangedEvent?.Invoke(_ascanPanelState);
        }
}
}
