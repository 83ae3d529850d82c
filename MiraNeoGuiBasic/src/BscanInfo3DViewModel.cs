/*
 * Specializes ShotInfo3DViewModel for B-scans: only the Y size text differs, read from the
 * calculator's B-scan value.
 */
using MiraNeoParameters;

namespace MiraNeoGuiBasic
{
    public class BscanInfo3DViewModel : ShotInfo3DViewModel
    {
        public BscanInfo3DViewModel(ParameterSetExt config) : base(config)
        {
        }

        protected override string SizeY_mm_str
        {
            get { return _config.Calculator.BscanSizeY_mm_str; }
        }
    }
}
