/*
 * Prepares an image stack for display in place: each of the ImageWidth * ImageHeight * ImageCount
 * values is capped at OUTPUT_DATA_LEVEL, then multiplied by VIEWER_SCALE.
 */
namespace MiraNeoMatrixCpuLibrary.Maths
{
    public class ScreenMath
    {
        protected MiraNeoMatrixCpuConstants _pConstants;
        protected int _iImageWidth;
        protected int _iImageHeight;
        protected int _iImageCount;

        public ScreenMath(MiraNeoMatrixCpuConstants constants, IMatrixCpuImageParameters settings)
        {
            _pConstants = constants;

            _iImageWidth = settings.ImageWidth;
            _iImageHeight = settings.ImageHeight;
            _iImageCount = settings.ImageCount;
        }

        public void Process(float[] data)
        {
            var count = _iImageWidth * _iImageHeight * _iImageCount;
            for (int i = 0; i < count; i++)
            {
                var level = data[i];
                // Capping comes before scaling, so the largest output is OUTPUT_DATA_LEVEL *
                // VIEWER_SCALE; values below the cap, negatives included, are only scaled.
                if (level > _pConstants.OUTPUT_DATA_LEVEL) level = _pConstants.OUTPUT_DATA_LEVEL;
                data[i] = level * _pConstants.VIEWER_SCALE;
            }
        }
    }
}
