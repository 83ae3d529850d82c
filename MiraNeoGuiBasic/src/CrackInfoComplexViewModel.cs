/*
 * Supplies InfoComplexViewModel with all six crack items from the shared ParameterSet: the cross
 * cursor and the found position for each of X, Y and Z. The getters read the set on every access
 * and store nothing themselves.
 */
using MiraNeoParameters;

namespace MiraNeoGuiBasic
{
    public class CrackInfoComplexViewModel : InfoComplexViewModel
    {
        public CrackInfoComplexViewModel(ParameterSet config) : base(config)
        {
        }

        protected override CrossCursorItem _CrossCursorX { get => _config.CrackCrossCursorX; }
        protected override CrossCursorItem _CrossCursorY { get => _config.CrackCrossCursorY; }
        protected override CrossCursorItem _CrossCursorZ { get => _config.CrackCrossCursorZ; }
        protected override PositionResultItem _FoundPositionX { get => _config.CrackFoundPositionX; }
        protected override PositionResultItem _FoundPositionY { get => _config.CrackFoundPositionY; }
        protected override PositionResultItem _FoundPositionZ { get => _config.CrackFoundPositionZ; }
    }
}
