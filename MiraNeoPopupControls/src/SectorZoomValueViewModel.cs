/*
 * Represents one zoom index of a sector-zoom parameter as an entry that shows its height range,
 * reports whether it is the current zoom and applies itself when selected. It listens to the
 * parameter so that its selection state refreshes whenever the parameter changes.
 */
using MiraNeoParameters;
using System;
using WPFShared;

namespace MiraNeoPopupControls
{
    public class SectorZoomValueViewModel : ViewModelBase
    {
        protected SectorZoomItem _parameter;

        protected int _zoomInd;
        public event Action ActionEvent;

        public SectorZoomValueViewModel(SectorZoomItem parameter, int zoomInd)
        {
            _parameter = parameter;
            _parameter.ParameterChangedEvent += Parameter_ParameterChangedEvent;

            _zoomInd = zoomInd;
        }

        private void Parameter_ParameterChangedEvent()
        {
            OnPropertyChanged("IsSelected");
        }

        public string LabelValue
        {
            get
            {
                // The range for this index is formatted with no decimal places; the index must lie
                // within the array.
                return _parameter.SECTOR_HEIGHT_RANGES_MM[_zoomInd].ToString("F0");
            }
        }

        public bool IsSelected
        {
            get
            {
                // Selected exactly when the parameter's ZoomFactor equals this entry's index.
                return _parameter.ZoomFactor == _zoomInd;
            }
            set
            {
                // Clearing the selection is ignored; only selecting applies the index and then
                // raises ActionEvent.
                if (value == true)
                {
                    _parameter.SetNewValue(_zoomInd);
                    ActionEvent?.Invoke();

                }
            }
        }

    }

}
