using MiraNeoGuiBasic;
using MiraNeoParameters;

namespace MiraNeoMapMode
{
    /// <summary>
    /// 3D info for the map: the map's X and Y extents, Z as for a shot.
    /// </summary>
    public class MapInfo3DViewModel : ShotInfo3DViewModel
    {
        public MapInfo3DViewModel(ParameterSetExt config) : base(config)
        {
        }

        public override string LabelValue1 => _config.Calculator.MapSizeX_mm_str;

        protected override string SizeY_mm_str => _config.Calculator.MapSizeY_mm_str;
    }
}
