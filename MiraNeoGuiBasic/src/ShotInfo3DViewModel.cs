/*
 * Shows a shot's size in millimetres in the first three info slots, in the order X, Z, Y, and
 * leaves slots 4 to 6 empty with zero width. X and Z come from the calculator on a
 * ParameterSetExt; Y comes from an abstract property that a subclass supplies. RegisterEvents maps
 * three parameters onto the values they refresh: sector zoom refreshes X and Z, while array mode
 * and matrix step refresh Y.
 */
using System.Windows.Media;
using GuiTranslation.Languages;
using MiraNeoParameters;
// ReSharper disable RedundantStringFormatCall

namespace MiraNeoGuiBasic
{
    /// <summary>
    /// Only the Y size is left to subclasses; the X and Z sizes, the slot layout and the refresh
    /// wiring are fixed here.
    /// </summary>
    public abstract class ShotInfo3DViewModel : InfoViewModel
    {
        /// <summary>
        /// Read each time slot 3's value is bound; it is refreshed only on array mode or matrix
        /// step changes.
        /// </summary>
        protected abstract string SizeY_mm_str { get; }
        /// <summary>
        /// Set once by the constructor; the Calculator it exposes supplies the X and Z strings.
        /// </summary>
        protected ParameterSetExt _config;
        
        #region Parameter data binding 

        /// <summary>
        /// No slot here has a state-driven background; all six pass false.
        /// </summary>
        public override Brush Background1 => SelectBackground(false);
        /// <summary>
        /// Names and units are constant, so no event refreshes them.
        /// </summary>
        public override string LabelName1 => $"X";
        public override string LabelUnit1 => GuiResource.mm;
        public override string LabelValue1 => $"{_config.Calculator.ShotSizeX_mm_str}";
        public override int Width1 => Width(4);
        
        public override Brush Background2 => SelectBackground(false);
        public override string LabelName2 => $"Z";
        public override string LabelUnit2 => $"{GuiResource.mm}";
        public override string LabelValue2 => $"{_config.Calculator.ShotSizeZ_mm_str}";
        public override int Width2 => Width(4);
        
        public override Brush Background3 => SelectBackground(false);
        public override string LabelName3 => $"Y";
        public override string LabelUnit3 => $"{GuiResource.mm}";
        public override string LabelValue3 => SizeY_mm_str;
        public override int Width3 => Width(4);
        
        public override Brush Background4 => SelectBackground(false);
        /// <summary>
        /// Slots 4 to 6 are left blank with empty strings.
        /// </summary>
        public override string LabelName4 => $"";
        public override string LabelUnit4 => $"";
        public override string LabelValue4 => $"";
        /// <summary>
        /// Width 0, not Width(n), for the three unused slots.
        /// </summary>
        public override int Width4 => 0;
        
        public override Brush Background5 => SelectBackground(false);
        public override string LabelName5 => $"";
        public override string LabelUnit5 => $"";
        public override string LabelValue5 => $"";
        public override int Width5 => 0;

        public override Brush Background6 => SelectBackground(false);
        public override string LabelName6 => $"";
        public override string LabelUnit6 => $"";
        public override string LabelValue6 => $"";
        public override int Width6 => 0;



        #endregion //Parameter data binding 

        /// <summary>
        /// Only value properties are refreshed. X and Z update only when SectorZoom changes, so a
        /// calculator change from any other parameter is not pushed to them.
        /// </summary>
        public override void RegisterEvents()
        {
            _config.SectorZoom.ParameterChangedEvent        += OnSectorZoomOnParameterChangedEvent;
            _config.ArrayMode.ParameterChangedEvent         += OnArrayModeOnParameterChangedEvent;
            _config.MatrixStep.ParameterChangedEvent        += OnMatrixStepOnParameterChangedEvent;
        }

        public override void UnregisterEvents()
        {
            _config.SectorZoom.ParameterChangedEvent        -= OnSectorZoomOnParameterChangedEvent;
            _config.ArrayMode.ParameterChangedEvent         -= OnArrayModeOnParameterChangedEvent;
            _config.MatrixStep.ParameterChangedEvent        -= OnMatrixStepOnParameterChangedEvent;
        }

        /// <summary>
        /// Only stores the set; nothing is subscribed until RegisterEvents runs.
        /// </summary>
        public ShotInfo3DViewModel(ParameterSetExt config)
        {
            _config = config;
        }

        /// <summary>
        /// A matrix step change notifies bindings of LabelValue3, the Y slot.
        /// </summary>
        private void OnMatrixStepOnParameterChangedEvent()
        {
            OnPropertyChanged(nameof(LabelValue3));
        }

        /// <summary>
        /// An array mode change notifies bindings of LabelValue3 as well.
        /// </summary>
        private void OnArrayModeOnParameterChangedEvent()
        {
            OnPropertyChanged(nameof(LabelValue3));
        }

        /// <summary>
        /// A sector zoom change notifies bindings of both LabelValue1 (X) and LabelValue2 (Z), but
        /// not of Y.
        /// </summary>
        private void OnSectorZoomOnParameterChangedEvent()
        {
            OnPropertyChanged(nameof(LabelValue1));
            OnPropertyChanged(nameof(LabelValue2));
        }
    }
}
