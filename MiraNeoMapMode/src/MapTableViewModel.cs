/*
 * Shows the map cursor position as index strings and millimetre values, read from the shared
 * configuration and its calculator on each get.
 */
using MiraNeoParameters;
using WPFShared;

namespace MiraNeoMapMode
{
    /// <summary>
    /// The navigator's table: the cursor shot position as indices and in millimetres.
    /// </summary>
    public class MapTableViewModel : ViewModelBase
    {
        protected ParameterSetExt _config;

        public MapTableViewModel(ParameterSetExt config)
        {
            _config = config;
            // Each cursor change calls RefreshDataBindings, since the four getters have no setters
            // to raise notifications of their own.
            _config.MapCursorPosition.ParameterChangedEvent += RefreshDataBindings;
        }

        public string PositionX => _config.MapCursorPosition.XToString();
        public string PositionY => _config.MapCursorPosition.YToString();
        public int PositionX_mm => _config.Calculator.MapCursorPositionX_mm;
        public int PositionY_mm => _config.Calculator.MapCursorPositionY_mm;
    }
}
