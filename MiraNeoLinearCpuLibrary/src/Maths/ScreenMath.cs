/*
 * Clamps each image value to OUTPUT_DATA_LEVEL and multiplies it by VIEWER_SCALE for display. With
 * 256 and 128, a value of 300 becomes 32768 and a value of 10 becomes 1280.
 */
using MiraNeoLinearCpuLibrary;

namespace MiraNeoLinearCpuLibrary.Maths
{
    public class ScreenMath
    {
        protected MiraNeoLinearCpuConstants _pConstants;

        protected int _iImageWidth;
        protected int _iImageHeight;

        public ScreenMath(MiraNeoLinearCpuConstants constants, ILinearCpuImageParameters settings)
        {
            this._pConstants = constants;

            this._iImageWidth = settings.ImageWidth;
            this._iImageHeight = settings.ImageHeight;
        }

        public void Process(float[] data)
        {
            for (int i = 0; i < _iImageWidth * _iImageHeight; i++)
            {
                float s = data[i];
                if (s > _pConstants.OUTPUT_DATA_LEVEL) s = _pConstants.OUTPUT_DATA_LEVEL;
                data[i] = s * _pConstants.VIEWER_SCALE;
            }
        }
    }
}
