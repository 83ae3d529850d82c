/*
 * Feeds a six-slot info bar for a 2D view: amplitude, a horizontal and a vertical cursor position,
 * analog gain, digital gain and processing velocity, all read live from a shared ParameterSet.
 * Each slot's name, unit, value, width and background is an expression-bodied property, so it is
 * recomputed on every read. RegisterEvents ties each parameter's change event to the handler
 * numbered like the slot it feeds. The three concrete classes differ only in which pair of map
 * axes fills the horizontal and vertical slots.
 */
using System.Windows.Media;
using GuiTranslation.Languages;
using MiraNeoParameters;
// ReSharper disable RedundantStringFormatCall

namespace MiraNeoGuiBasic
{
    /// <summary>
    /// Subclasses choose the two axes through the four abstract properties below; slot logic, event
    /// wiring and the choice between found position and cross cursor all live here.
    /// </summary>
    public abstract class Info2DSingleViewModel : InfoViewModel
    {
        /// <summary>
        /// Set once by the constructor, and read by every slot property and by both event methods,
        /// so it must be non-null before any binding or RegisterEvents call.
        /// </summary>
        protected ParameterSet _config;
        /// <summary>
        /// Subclasses return a member of _config, which is read again on every access rather than
        /// cached.
        /// </summary>
        protected abstract CrossCursorItem _HorizontalCrossCursor { get; }
        protected abstract CrossCursorItem _VerticalCrossCursor { get; }
        /// <summary>
        /// Found positions are the other source for the same two slots. They are shown instead of
        /// the cross cursor only in AREA mode, and only when they hold a value.
        /// </summary>
        protected abstract PositionResultItem _HorizontalFoundPosition { get; }
        protected abstract PositionResultItem _VerticalFoundPosition { get; }
        #region Parameter data binding 

        /// <summary>
        /// Only slot 1 has a state-driven background, taken from the processing overflow flag; the
        /// other five slots always pass false.
        /// </summary>
        public override Brush Background1 => SelectBackground(_config.ProcessingOverflow.Overflow);
        public override string LabelName1 => GuiResource.AmplitudeShort;
        public override string LabelUnit1 => _config.CursorAmplitude.Unit;
        public override string LabelValue1 => $"{_config.CursorAmplitude}";
        public override int Width1 => Width(4);
        
        public override Brush Background2 => SelectBackground(false);
        /// <summary>
        /// The name and unit always come from the cross cursor, even when the value shown comes
        /// from the found position.
        /// </summary>
        public override string LabelName2 => $"{_HorizontalCrossCursor.Name}";
        public override string LabelUnit2 => $"{_HorizontalCrossCursor.Unit}";
        /// <summary>
        /// The source can change between reads; see GetHorizontalPosition.
        /// </summary>
        public override string LabelValue2 => GetHorizontalPosition();
        public override int Width2 => Width(4);
        
        public override Brush Background3 => SelectBackground(false);
        public override string LabelName3 => $"{_VerticalCrossCursor.Name}";
        public override string LabelUnit3 => $"{_VerticalCrossCursor.Unit}";
        public override string LabelValue3 => GetVerticalPosition();
        public override int Width3 => Width(4);
        
        public override Brush Background4 => SelectBackground(false);
        public override string LabelName4 => GuiResource.AnalogGainShort;
        public override string LabelUnit4 => _config.AnalogGain.Unit;
        public override string LabelValue4 => $"{_config.AnalogGain}";
        public override int Width4 => Width(2);
        
        public override Brush Background5 => SelectBackground(false);
        public override string LabelName5 => GuiResource.DigitalGainShort;
        public override string LabelUnit5 => _config.ColorGain.Unit;
        public override string LabelValue5 => $"{_config.ColorGain}";
        public override int Width5 => Width(2);

        public override Brush Background6 => SelectBackground(false);
        /// <summary>
        /// Slots 1, 4 and 5 take their names from GuiResource, but slot 6 takes its name from the
        /// velocity parameter itself.
        /// </summary>
        public override string LabelName6 => $"{_config.ProcessingVelocity.Name}";
        public override string LabelUnit6 => $"{_config.ProcessingVelocity.Unit}";
        public override string LabelValue6 => $"{_config.ProcessingVelocity}";
        public override int Width6 => Width(4);



        #endregion //Parameter data binding 

        /// <summary>
        /// The constructor subscribes nothing, so the slots follow parameter changes only after
        /// this call; pair it with UnregisterEvents.
        /// </summary>
        public override void RegisterEvents()
        {
            _config.ProcessingOverflow.ParameterChangedEvent         += OnBackgroundChanged;
            _config.CursorAmplitude.ParameterChangedEvent            += OnValue1Change;
            // Both the cross cursor and the found position feed slot 2, since either one can be
            // the value GetHorizontalPosition returns.
            _HorizontalCrossCursor.ParameterChangedEvent             += OnValue2Change;
            _HorizontalFoundPosition.ParameterChangedEvent           += OnValue2Change;
            _VerticalCrossCursor.ParameterChangedEvent               += OnValue3Change;
            _VerticalFoundPosition.ParameterChangedEvent             += OnValue3Change;
            _config.AnalogGain.ParameterChangedEvent                 += OnValue4Change;
            _config.ColorGain.ParameterChangedEvent                  += OnValue5Change;
            _config.ProcessingVelocity.ParameterChangedEvent         += OnValue6Change;
            // CursorType is wired to both position slots. Switching into or out of AREA changes
            // which source each slot shows even when neither position object changes.
            _config.CursorType.ParameterChangedEvent                 += OnValue2Change;
            _config.CursorType.ParameterChangedEvent                 += OnValue3Change;
        }

        /// <summary>
        /// Must detach exactly the pairs RegisterEvents attached. The axis objects are read from
        /// _config again here, so if _config now holds a different object, the earlier one keeps
        /// its handler.
        /// </summary>
        public override void UnregisterEvents()
        {
            _config.ProcessingOverflow.ParameterChangedEvent         -= OnBackgroundChanged;
            _config.CursorAmplitude.ParameterChangedEvent            -= OnValue1Change;
            _HorizontalCrossCursor.ParameterChangedEvent             -= OnValue2Change;
            _HorizontalFoundPosition.ParameterChangedEvent           -= OnValue2Change;
            _VerticalCrossCursor.ParameterChangedEvent               -= OnValue3Change;
            _VerticalFoundPosition.ParameterChangedEvent             -= OnValue3Change;
            _config.AnalogGain.ParameterChangedEvent                 -= OnValue4Change;
            _config.ColorGain.ParameterChangedEvent                  -= OnValue5Change;
            _config.ProcessingVelocity.ParameterChangedEvent         -= OnValue6Change;
            _config.CursorType.ParameterChangedEvent                 -= OnValue2Change;
            _config.CursorType.ParameterChangedEvent                 -= OnValue3Change;
        }

        /// <summary>
        /// Only stores the set; nothing is subscribed until RegisterEvents runs.
        /// </summary>
        public Info2DSingleViewModel(ParameterSet config)
        {
            _config = config;
        }
        
        /// <summary>
        /// Returns the found position's text only when CursorType is AREA and the found position
        /// HasValue. For example, AREA with no found value, or any other cursor type, falls back to
        /// the horizontal cross cursor's text.
        /// </summary>
        protected string GetHorizontalPosition()
        {
            if (_config.CursorType.CursorType == CursorTypeEnum.AREA && _HorizontalFoundPosition.HasValue)
            {
                return _HorizontalFoundPosition.ToString();
            }
            else
            {
                return _HorizontalCrossCursor.ToString();
            }
        }
        
        /// <summary>
        /// Same rule as GetHorizontalPosition, applied to the vertical pair.
        /// </summary>
        protected string GetVerticalPosition()
        {
            if (_config.CursorType.CursorType == CursorTypeEnum.AREA && _VerticalFoundPosition.HasValue)
            {
                return _VerticalFoundPosition.ToString();
            }
            else
            {
                return _VerticalCrossCursor.ToString();
            }
        }
    }

    /// <summary>
    /// Horizontal slot uses map X, vertical slot uses map Z.
    /// </summary>
    public class MapInfo2DBViewModel : Info2DSingleViewModel
    {
        public MapInfo2DBViewModel(ParameterSet config) : base(config)
        {
        }

        protected override CrossCursorItem  _HorizontalCrossCursor => _config.MapCrossCursorX;
        protected override CrossCursorItem _VerticalCrossCursor => _config.MapCrossCursorZ;
        protected override PositionResultItem  _HorizontalFoundPosition => _config.MapFoundPositionX;
        protected override PositionResultItem _VerticalFoundPosition => _config.MapFoundPositionZ;
    }
    
    /// <summary>
    /// Horizontal slot uses map X, vertical slot uses map Y.
    /// </summary>
    public class MapInfo2DCViewModel : Info2DSingleViewModel
    {
        public MapInfo2DCViewModel(ParameterSet config) : base(config)
        {
        }

        protected override CrossCursorItem  _HorizontalCrossCursor => _config.MapCrossCursorX;
        protected override CrossCursorItem _VerticalCrossCursor => _config.MapCrossCursorY;
        protected override PositionResultItem  _HorizontalFoundPosition => _config.MapFoundPositionX;
        protected override PositionResultItem _VerticalFoundPosition => _config.MapFoundPositionY;
    }
    
    /// <summary>
    /// Horizontal slot uses map Y, vertical slot uses map Z.
    /// </summary>
    public class MapInfo2DDViewModel : Info2DSingleViewModel
    {
        public MapInfo2DDViewModel(ParameterSet config) : base(config)
        {
        }

        protected override CrossCursorItem  _HorizontalCrossCursor => _config.MapCrossCursorY;
        protected override CrossCursorItem _VerticalCrossCursor => _config.MapCrossCursorZ;
        protected override PositionResultItem  _HorizontalFoundPosition => _config.MapFoundPositionY;
        protected override PositionResultItem _VerticalFoundPosition => _config.MapFoundPositionZ;
    }
}
