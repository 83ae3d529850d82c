/*
 * Fills the six-slot info bar for a view that shows all three cursor axes at once: amplitude, then
 * X, Y and Z positions, then analog and digital gain, all read live from a shared ParameterSet.
 * Every slot property is computed when read. RegisterEvents connects each parameter's change event
 * to the handler numbered like the slot it feeds. Each position slot shows the found position in
 * AREA mode when one exists, and the cross cursor otherwise. MapInfoComplexViewModel binds all
 * three axes to the map cursors and found positions.
 */
using System.Windows.Media;
using GuiTranslation.Languages;
using MiraNeoParameters;
// ReSharper disable RedundantStringFormatCall


namespace MiraNeoGuiBasic
{
    /// <summary>
    /// Subclasses supply the three axis pairs through the six abstract properties; everything else,
    /// including the per-axis source choice, is shared here.
    /// </summary>
    public abstract class InfoComplexViewModel : InfoViewModel
    {
        /// <summary>
        /// Set once by the constructor and read by every slot property and by both event methods,
        /// so it must be non-null before binding or RegisterEvents.
        /// </summary>
        protected ParameterSet _config;
        /// <summary>
        /// Cross cursors give each position slot its name, its unit and its fallback value;
        /// subclasses return members of _config, read again on each access.
        /// </summary>
        protected abstract CrossCursorItem _CrossCursorX { get; }
        protected abstract CrossCursorItem _CrossCursorY { get; }
        protected abstract CrossCursorItem _CrossCursorZ { get; }
        /// <summary>
        /// These are shown in place of the matching cross cursor only in AREA mode when they hold a
        /// value.
        /// </summary>
        protected abstract PositionResultItem _FoundPositionX { get; }
        protected abstract PositionResultItem _FoundPositionY { get; }
        protected abstract PositionResultItem _FoundPositionZ { get; }
        
        #region Parameter data binding 

        /// <summary>
        /// Only slot 1 reflects state, through the processing overflow flag; slots 2 to 6 always
        /// pass false.
        /// </summary>
        public override Brush Background1 => SelectBackground(_config.ProcessingOverflow.Overflow);
        public override string LabelName1 => GuiResource.AmplitudeShort;
        public override string LabelUnit1 => _config.CursorAmplitude.Unit;
        public override string LabelValue1 => $"{_config.CursorAmplitude}";
        public override int Width1 => Width(4);
        
        public override Brush Background2 => SelectBackground(false);
        /// <summary>
        /// Name and unit stay with the cross cursor even when GetPositionX returns the found
        /// position.
        /// </summary>
        public override string LabelName2 => $"{_CrossCursorX.Name}";
        public override string LabelUnit2 => $"{_CrossCursorX.Unit}";
        public override string LabelValue2 => GetPositionX();
        public override int Width2 => Width(4);
        
        public override Brush Background3 => SelectBackground(false);
        public override string LabelName3 => $"{_CrossCursorY.Name}";
        public override string LabelUnit3 => $"{_CrossCursorY.Unit}";
        public override string LabelValue3 => GetPositionY();
        public override int Width3 => Width(4);

        public override Brush Background4 => SelectBackground(false);
        public override string LabelName4 => $"{_CrossCursorZ.Name}";
        public override string LabelUnit4 => $"{_CrossCursorZ.Unit}";
        public override string LabelValue4 => GetPositionZ();
        public override int Width4 => Width(4);

        public override Brush Background5 => SelectBackground(false);
        /// <summary>
        /// Because three slots go to positions, the gains move to slots 5 and 6, and there is no
        /// velocity slot, unlike the 2D variant.
        /// </summary>
        public override string LabelName5 => GuiResource.AnalogGainShort;
        public override string LabelUnit5 => _config.AnalogGain.Unit;
        public override string LabelValue5 => $"{_config.AnalogGain}";
        public override int Width5 => Width(2);

        public override Brush Background6 => SelectBackground(false);
        public override string LabelName6 => GuiResource.DigitalGainShort;
        public override string LabelUnit6 => _config.ColorGain.Unit;
        public override string LabelValue6 => $"{_config.ColorGain}";
        public override int Width6 => Width(2);



        #endregion //Parameter data binding 

        /// <summary>
        /// The constructor subscribes nothing, so changes reach the slots only after this call;
        /// balance it with UnregisterEvents.
        /// </summary>
        public override void RegisterEvents()
        {
            _config.ProcessingOverflow.ParameterChangedEvent         += OnBackgroundChanged;
            _config.CursorAmplitude.ParameterChangedEvent            += OnValue1Change;
            // Each axis wires both its cross cursor and its found position to one slot handler,
            // because either may be the value that slot shows.
            _CrossCursorX.ParameterChangedEvent                      += OnValue2Change;
            _FoundPositionX.ParameterChangedEvent                    += OnValue2Change;
            _CrossCursorY.ParameterChangedEvent                      += OnValue3Change;
            _FoundPositionY.ParameterChangedEvent                    += OnValue3Change;
            _CrossCursorZ.ParameterChangedEvent                      += OnValue4Change;
            _FoundPositionZ.ParameterChangedEvent                    += OnValue4Change;
            _config.AnalogGain.ParameterChangedEvent                 += OnValue5Change;
            _config.ColorGain.ParameterChangedEvent                  += OnValue6Change;
            // CursorType feeds all three position slots: entering or leaving AREA can change every
            // slot's source at once with no position event firing.
            _config.CursorType.ParameterChangedEvent                 += OnValue2Change;
            _config.CursorType.ParameterChangedEvent                 += OnValue3Change;
            _config.CursorType.ParameterChangedEvent                 += OnValue4Change;
        }

        /// <summary>
        /// Mirrors RegisterEvents pair for pair. Axis objects are read from _config again here, so
        /// an object _config no longer holds would keep its handler.
        /// </summary>
        public override void UnregisterEvents()
        {
            _config.ProcessingOverflow.ParameterChangedEvent         -= OnBackgroundChanged;
            _config.CursorAmplitude.ParameterChangedEvent            -= OnValue1Change;
            _CrossCursorX.ParameterChangedEvent                      -= OnValue2Change;
            _FoundPositionX.ParameterChangedEvent                    -= OnValue2Change;
            _CrossCursorY.ParameterChangedEvent                      -= OnValue3Change;
            _FoundPositionY.ParameterChangedEvent                    -= OnValue3Change;
            _CrossCursorZ.ParameterChangedEvent                      -= OnValue4Change;
            _FoundPositionZ.ParameterChangedEvent                    -= OnValue4Change;
            _config.AnalogGain.ParameterChangedEvent                 -= OnValue5Change;
            _config.ColorGain.ParameterChangedEvent                  -= OnValue6Change;
            _config.CursorType.ParameterChangedEvent                 -= OnValue2Change;
            _config.CursorType.ParameterChangedEvent                 -= OnValue3Change;
            _config.CursorType.ParameterChangedEvent                 -= OnValue4Change;
        }

        /// <summary>
        /// Only stores the set; subscription is left to RegisterEvents.
        /// </summary>
        public InfoComplexViewModel(ParameterSet config)
        {
            _config = config;
        }

        /// <summary>
        /// Picks the source for slot 2. In AREA mode, if the X found position HasValue, its text is
        /// shown; in AREA with no value, or in any other cursor type, the X cross cursor's text is
        /// shown.
        /// </summary>
        protected string GetPositionX()
        {
            if (_config.CursorType.CursorType == CursorTypeEnum.AREA && _FoundPositionX.HasValue)
            {
                return _FoundPositionX.ToString();
            }
            else
            {
                return _CrossCursorX.ToString();
            }
        }
        /// <summary>
        /// Same rule for the Y pair, feeding slot 3.
        /// </summary>
        protected string GetPositionY()
        {
            if (_config.CursorType.CursorType == CursorTypeEnum.AREA && _FoundPositionY.HasValue)
            {
                return _FoundPositionY.ToString();
            }
            else
            {
                return _CrossCursorY.ToString();
            }
        }
        /// <summary>
        /// Same rule for the Z pair, feeding slot 4.
        /// </summary>
        protected string GetPositionZ()
        {
            if (_config.CursorType.CursorType == CursorTypeEnum.AREA && _FoundPositionZ.HasValue)
            {
                return _FoundPositionZ.ToString();
            }
            else
            {
                return _CrossCursorZ.ToString();
            }

        }
    }

    /// <summary>
    /// Binds every axis to the map cross cursors and map found positions of the shared set.
    /// </summary>
    public class MapInfoComplexViewModel : InfoComplexViewModel
    {
        public MapInfoComplexViewModel(ParameterSet config) : base(config)
        {
        }

        protected override CrossCursorItem _CrossCursorX => _config.MapCrossCursorX;
        protected override CrossCursorItem _CrossCursorY => _config.MapCrossCursorY;
        protected override CrossCursorItem _CrossCursorZ => _config.MapCrossCursorZ;
        
        protected override PositionResultItem _FoundPositionX => _config.MapFoundPositionX;
        protected override PositionResultItem _FoundPositionY => _config.MapFoundPositionY;
        protected override PositionResultItem _FoundPositionZ => _config.MapFoundPositionZ;
    }
}
