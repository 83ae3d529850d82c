/*
 * Three Info2DSingleViewModel variants each hand one pair of crack cross-cursor and found-position
 * items from the shared ParameterSet to the base class, using two of the three axes X, Y and Z.
 * The B view pairs X with Z, the C view pairs X with Y, and the D view pairs Y with Z. In each
 * class the found-position axes match the cursor axes.
 */
using MiraNeoParameters;

namespace MiraNeoGuiBasic
{
    public class CrackInfo2DBViewModel : Info2DSingleViewModel
    {
        public CrackInfo2DBViewModel(ParameterSet config) : base(config)
        {
        }

        /// <summary>
        /// These four overrides are the only difference between the three classes; each supplies
        /// one horizontal and one vertical item, and the getters read the set on every access.
        /// </summary>
        protected override CrossCursorItem _HorizontalCrossCursor { get => _config.CrackCrossCursorX; }
        protected override CrossCursorItem _VerticalCrossCursor { get => _config.CrackCrossCursorZ; }
        protected override PositionResultItem _HorizontalFoundPosition { get => _config.CrackFoundPositionX; }
        protected override PositionResultItem _VerticalFoundPosition { get => _config.CrackFoundPositionZ; }
    }

    public class CrackInfo2DCViewModel : Info2DSingleViewModel
    {
        public CrackInfo2DCViewModel(ParameterSet config) : base(config)
        {
        }

        protected override CrossCursorItem _HorizontalCrossCursor { get => _config.CrackCrossCursorX; }
        protected override CrossCursorItem _VerticalCrossCursor { get => _config.CrackCrossCursorY; }
        protected override PositionResultItem _HorizontalFoundPosition { get => _config.CrackFoundPositionX; }
        protected override PositionResultItem _VerticalFoundPosition { get => _config.CrackFoundPositionY; }
    }

    public class CrackInfo2DDViewModel : Info2DSingleViewModel
    {
        public CrackInfo2DDViewModel(ParameterSet config) : base(config)
        {
        }

        protected override CrossCursorItem _HorizontalCrossCursor { get => _config.CrackCrossCursorY; }
        protected override CrossCursorItem _VerticalCrossCursor { get => _config.CrackCrossCursorZ; }
        protected override PositionResultItem _HorizontalFoundPosition { get => _config.CrackFoundPositionY; }
        protected override PositionResultItem _VerticalFoundPosition { get => _config.CrackFoundPositionZ; }
    }
}
