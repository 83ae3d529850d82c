/*
 * Holds the single panel state behind the map menu's toggles; each toggle write goes through
 * SetPanel, which stores the new state, refreshes the bindings and tells listeners which panel is
 * now open.
 */
using MiraNeoParameters;
using System;
using System.Windows.Input;
using WPFShared;

namespace MiraNeoMapMode
{
    /// <summary>
    /// Backs the map side menu's toggle buttons; all flags read one state, so at most one panel is
    /// checked, and clearing a toggle closes the panel.
    /// </summary>
    public class MapMenuViewModel : ViewModelBase
    {
        protected MapPanelEnum _mapPanelState;

        /// <summary>
        /// Receives the state after each toggle write, OFF included.
        /// </summary>
        public event Action<MapPanelEnum> MapPanelChangedEvent;

        public MapMenuViewModel(MapPanelEnum panelState)
        {
            _mapPanelState = panelState;
        }

        public bool IsCheckedData { get => _mapPanelState == MapPanelEnum.DATA; set => SetPanel(value, MapPanelEnum.DATA); }
        public bool IsCheckedGrid { get => _mapPanelState == MapPanelEnum.GRID; set => SetPanel(value, MapPanelEnum.GRID); }
        public bool IsCheckedConfig { get => _mapPanelState == MapPanelEnum.CONFIG; set => SetPanel(value, MapPanelEnum.CONFIG); }
        public bool IsCheckedSettings { get => _mapPanelState == MapPanelEnum.SETTINGS; set => SetPanel(value, MapPanelEnum.SETTINGS); }
        public bool IsCheckedReporting { get => _mapPanelState == MapPanelEnum.REPORTING; set => SetPanel(value, MapPanelEnum.REPORTING); }

        public ICommand CommandAddToReport { get; set; }

        protected void SetPanel(bool value, MapPanelEnum panel)
        {
            // A false write sets OFF whichever flag it came from, e.g. clearing Grid while Data is
            // open also closes Data.
            _mapPanelState = value ? panel : MapPanelEnum.OFF;
            // The empty name asks for every flag to be re-read, so the previously checked toggle
            // shows as unchecked.
            OnPropertyChanged(string.Empty);
            MapPanelChangedEvent?.Invoke(_mapPanelState);
        }
    }
}
