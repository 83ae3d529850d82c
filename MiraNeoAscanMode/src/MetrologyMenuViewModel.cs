/*
 * Keeps one shared metrology panel state and exposes it as three mutually exclusive toggle
 * properties. Setting any toggle rewrites that state, refreshes all three bindings, then passes
 * the new state to event subscribers.
 */
using MiraNeoParameters;
using System;
using System.Windows.Input;
using WPFShared;

namespace MiraNeoAscanMode
{
    public class MetrologyMenuViewModel : ViewModelBase
    {
        protected MetrologyPanelEnum _metrologyPanelState;

        public event Action<MetrologyPanelEnum> MetrologyPanelChangedEvent;

        public MetrologyMenuViewModel(MetrologyPanelEnum panelState)
        {
            _metrologyPanelState = panelState;
        }

        public bool IsCheckedConfig
        {
            get => _metrologyPanelState == MetrologyPanelEnum.CONFIG;
            set
            {

                // Unchecking gives OFF whatever panel is open; e.g. with PROTOCOL open, setting
                // this false still closes it.
                _metrologyPanelState = value ? MetrologyPanelEnum.CONFIG : MetrologyPanelEnum.OFF;
                OnPanelChanged();
            }
        }

        public bool IsCheckedProtocol
        {
            get => _metrologyPanelState == MetrologyPanelEnum.PROTOCOL;
            set
            {

                _metrologyPanelState = value ? MetrologyPanelEnum.PROTOCOL : MetrologyPanelEnum.OFF;
                OnPanelChanged();
            }
        }

        public bool IsCheckedReporting
        {
            get => _metrologyPanelState == MetrologyPanelEnum.REPORTING;
            set
            {

                _metrologyPanelState = value ? MetrologyPanelEnum.REPORTING : MetrologyPanelEnum.OFF;
                OnPanelChanged();
            }
        }

        public ICommand CommandAddToReport { get; set; }

        protected void OnPanelChanged()
        {
            // All three are raised because one change to the shared state can flip any toggle.
            OnPropertyChanged("IsCheckedConfig");
            OnPropertyChanged("IsCheckedProtocol");
            OnPropertyChanged("IsCheckedReporting");

            // Fires after the binding refreshes with the state just set, and does nothing when no
            // handler is attached.
            MetrologyPanelChangedEvent?.Invoke(_metrologyPanelState);
        }
    }
}
