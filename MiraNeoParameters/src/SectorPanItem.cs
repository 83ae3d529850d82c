/*
 * Holds the pan offset of the sector window as an integer step count whose size and limits depend
 * on a SectorZoomItem. The constructor subscribes to the zoom's ParameterChangedEvent, so each
 * zoom change clamps the pan into the new range and calls OnParameterChanged.
 */
using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    public class SectorPanItem : ParameterItem
    {
        public SectorPanItem(SectorZoomItem zoom)
        {
            _panNumber = 0;
            _zoom = zoom;
            _zoom.ParameterChangedEvent += Zoom_ParameterChangedEvent;
        }

        protected int _panNumber;
        protected SectorZoomItem _zoom;

        public int PanIndex => _panNumber;

        /// <summary>
        /// The step limit for the current zoom index, read from ApplicationConstants.PAN_MAX_STEPS;
        /// stepping keeps the pan between -PanMaxSteps and +PanMaxSteps.
        /// </summary>
        public int PanMaxSteps => ApplicationConstants.PAN_MAX_STEPS[_zoom.ZoomFactor];

        /// <summary>
        /// Each step is a quarter of the window height; for example, a 40 mm window at pan -2
        /// shifts by -20 mm.
        /// </summary>
        public float WindowShift_mm => _zoom.WindowHeight_mm * _panNumber / 4f;

        /// <summary>
        /// The left edge of the window sits half its width left of centre, moved by the shift.
        /// </summary>
        public float WindowLeft_mm => -_zoom.WindowWidth_mm / 2 + WindowShift_mm;

        public override string Name => GuiResource.Offset;
        public override string Unit => GuiResource.mm;
        public override bool IsImageRepresentation => false;
        public override bool IsStringRepresentation => true;

        public string PanIndexToString(int panIndex)
        {
            return (_zoom.WindowHeight_mm * panIndex / 4f).ToString("F0");
        }

        public override string ToString()
        {
            return WindowShift_mm.ToString("F0");
        }

        public override void TryToDecrement()
        {
            if (_panNumber == -PanMaxSteps)
                return;

            _panNumber--;
            OnParameterChanged();
        }

        public override void TryToIncrement()
        {
            if (_panNumber == PanMaxSteps)
                return;

            _panNumber++;
            OnParameterChanged();
        }

        public override void TryToSetNewValue(string strValue)
        {
        }

        /// <summary>
        /// Takes the index as given, without clamping it to the pan range, and calls
        /// OnParameterChanged only when the index changes.
        /// </summary>
        public void SetNewValue(int panIndex)
        {
            if (_panNumber == panIndex)
                return;

            _panNumber = panIndex;
            OnParameterChanged();
        }

        private void Zoom_ParameterChangedEvent()
        {
            // Sync Pan

            int maxSteps = PanMaxSteps;

            if (_panNumber < -maxSteps)
                _panNumber = -maxSteps;

            if (_panNumber > maxSteps)
                _panNumber = maxSteps;

            OnParameterChanged();
        }

        public override void SetDefaultValue()
        {
            SetNewValue(0);
        }
    }
}
