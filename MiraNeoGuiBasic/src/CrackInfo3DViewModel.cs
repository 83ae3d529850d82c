/*
 * Specializes ShotInfo3DViewModel for cracks: only the Y size text differs, read from the
 * calculator's crack value.
 */
using MiraNeoParameters;

namespace MiraNeoGuiBasic
{
    public class CrackInfo3DViewModel : ShotInfo3DViewModel
    {
        public CrackInfo3DViewModel(ParameterSetExt config) : base(config)
        {
        }

        protected override string SizeY_mm_str
        {
            get { return _config.Calculator.CrackSizeY_mm_str; }
        }
    }
}
