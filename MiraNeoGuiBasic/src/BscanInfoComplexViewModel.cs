/*
 * Supplies InfoComplexViewModel with all six B-scan items from the shared ParameterSet: the cross
 * cursor and the found position for each of X, Y and Z. The getters read the set on every access
 * and store nothing themselves.
 */
using MiraNeoParameters;

namespace MiraNeoGuiBasic
{
    public class BscanInfoComplexViewModel : InfoComplexViewModel
    {
        public BscanInfoComplexViewModel(ParameterSet config) : base(config)
        {
        }

        protected override CrossCursorItem _CrossCursorX { get => _config.BscanCrossCursorX; }
        protected override CrossCursorItem _CrossCursorY { get => _config.BscanCrossCursorY; }
        protected override CrossCursorItem _CrossCursorZ { get => _config.BscanCrossCursorZ; }
        protected override PositionResultItem _FoundPositionX { get => _config.BscanFoundPositionX; }
        protected override PositionResultItem _FoundPositionY { get => _config.BscanFoundPositionY; }
        protected override PositionResultItem _FoundPositionZ { get => _config.BscanFoundPositionZ; }
    }
}
