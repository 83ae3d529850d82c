/*
 * Three Info2DSingleViewModel variants each hand one pair of B-scan cross-cursor and
 * found-position items from the shared ParameterSet to the base class, using two of the three axes
 * X, Y and Z. The B view pairs X with Z, the C view pairs X with Y, and the D view pairs Y with Z.
 * In each class the found-position axes match the cursor axes.
 */
using MiraNeoParameters;

namespace MiraNeoGuiBasic
{
    public class BscanInfo2DBViewModel : Info2DSingleViewModel
    {
        public BscanInfo2DBViewModel(ParameterSet config) : base(config)
        {
        }

        /// <summary>
        /// These four overrides are the only difference between the three classes; each supplies
        /// one horizontal and one vertical item, and the getters read the set on every access.
        /// </summary>
        protected override CrossCursorItem _HorizontalCrossCursor { get => _config.BscanCrossCursorX; }
        protected override CrossCursorItem _VerticalCrossCursor { get => _config.BscanCrossCursorZ; }
        protected override PositionResultItem _HorizontalFoundPosition { get => _config.BscanFoundPositionX; }
        protected override PositionResultItem _VerticalFoundPosition { get => _config.BscanFoundPositionZ; }
    }

    public class BscanInfo2DCViewModel : Info2DSingleViewModel
    {
        public BscanInfo2DCViewModel(ParameterSet config) : base(config)
        {
        }

        protected override CrossCursorItem _HorizontalCrossCursor { get => _config.BscanCrossCursorX; }
        protected override CrossCursorItem _VerticalCrossCursor { get => _config.BscanCrossCursorY; }
        protected override PositionResultItem _HorizontalFoundPosition { get => _config.BscanFoundPositionX; }
        protected override PositionResultItem _VerticalFoundPosition { get => _config.BscanFoundPositionY; }
    }

    public class BscanInfo2DDViewModel : Info2DSingleViewModel
    {
        public BscanInfo2DDViewModel(ParameterSet config) : base(config)
        {
        }

        protected override CrossCursorItem _HorizontalCrossCursor { get => _config.BscanCrossCursorY; }
        protected override CrossCursorItem _VerticalCrossCursor { get => _config.BscanCrossCursorZ; }
        protected override PositionResultItem _HorizontalFoundPosition { get => _config.BscanFoundPositionY; }
        protected override PositionResultItem _VerticalFoundPosition { get => _config.BscanFoundPositionZ; }
    }
}
