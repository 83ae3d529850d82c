/*
 * Drives a row of panel toggles from one ShotPanelEnum value, so at most one of Config, Data,
 * Settings or Reporting reads as checked. Any setter updates that value, notifies all four
 * bindings, and raises ShotPanelChangedEvent with the new state. The constructor sets the starting
 * state without raising anything.
 */
using MiraNeoParameters;
using System;
using System.Windows.Input;
using WPFShared;

namespace MiraNeoShotMode
{
    public class ShotMenuViewModel : ViewModelBase
    {
        protected ShotPanelEnum _shotPanelState;

        #region event

        public event Action<ShotPanelEnum> ShotPanelChangedEvent;
        #endregion

        #region constructor
        /// <summary>
        /// Initializes a new instance of the ShotMenuViewModel class
        /// </summary>
        /// <param name="panelState">the current state of the panel</param>
        public ShotMenuViewModel(ShotPanelEnum panelState)
        {
            _shotPanelState = panelState;
        }
        #endregion

        #region public properties
        public bool IsCheckedConfig { 
            get 
            { 
                return _shotPanelState == ShotPanelEnum.CONFIG;
            } 
            set 
            {
                // Setting true selects this panel. Setting false always sets OFF, whatever panel
                // was selected: with state DATA, setting IsCheckedConfig to false still gives OFF.
                // The other three setters follow the same rule.
                _shotPanelState = (value) ? ShotPanelEnum.CONFIG : ShotPanelEnum.OFF;
                OnPanelChanged();
            }        
        }
        public bool IsCheckedData
        {
            get
            {
                return _shotPanelState == ShotPanelEnum.DATA;
            }
            set
            {
                _shotPanelState = (value) ? ShotPanelEnum.DATA : ShotPanelEnum.OFF;
                OnPanelChanged();
            }
        }
        public bool IsCheckedSettings
        {
            get
            {
                return _shotPanelState == ShotPanelEnum.SETTINGS;
            }
            set
            {
                _shotPanelState = (value) ? ShotPanelEnum.SETTINGS : ShotPanelEnum.OFF;
                OnPanelChanged();
            }
        }
        public bool IsCheckedReporting
        {
            get
            {
                return _shotPanelState == ShotPanelEnum.REPORTING;
            }
            set
            {
                _shotPanelState = (value) ? ShotPanelEnum.REPORTING : ShotPanelEnum.OFF;
                OnPanelChanged();
            }
        }
       #endregion

        #region protected method
        protected void OnPanelChanged()
        {
            // All four are raised because one state change can flip several toggles at once, for
            // example from CONFIG to DATA.
            OnPropertyChanged("IsCheckedConfig");
            OnPropertyChanged("IsCheckedData");
            OnPropertyChanged("IsCheckedSettings");
            OnPropertyChanged("IsCheckedReporting");
            // The event is raised after the property notifications, and on every set, even when
            // the state stays the same.
            if(ShotPanelChangedEvent != null)
            {
                ShotPanelChangedEvent(_shotPanelState);
            }
        }
        /// <summary>
        /// Never assigned in this class, so it stays null until outside code sets it.
        /// </summary>
        public ICommand CommandAddToReport { get; set; }
        #endregion
    }
}
