/*
 * Owns the target bitmap size and a FarmInterpolator, and forwards data, size, pan and colour
 * settings to the interpolator. RenderColors allocates a fresh zeroed pixel array on each call and
 * lets the interpolator fill it.
 */
using ColorTables;

namespace SignalViewControlLibrary
{
    public class FarmRenderer
    {
        protected FarmInterpolator _interpolator;
        /// <summary>
        /// Starts at 1x1, so RenderColors returns null until SetBitmapSize gives at least 10x10.
        /// </summary>
        protected int _imageWidth = 1;
        protected int _imageHeight = 1;

        public int ImageWidth
        {
            get
            {
                return _imageWidth;
            }
        }
        public int ImageHeight
        {
            get
            {
                return _imageHeight;
            }
        }
        public int PanOffset
        {
            get
            { return _interpolator.PanOffset; }

            set
            { _interpolator.PanOffset = value; }
        }
        public int PanLength
        {
            get
            { return _interpolator.PanLength; }

            set
            { _interpolator.PanLength = value; }
        }

        public FarmRenderer()
        {
            _interpolator = new FarmInterpolator();
        }

        public void SetColorTable(ColorTable ct)
        {
            _interpolator.SetColorTable(ct);
        }

        public void SetBitmapSize(int width, int height)
        {
            _imageWidth = width;
            _imageHeight = height;
        }

        public void SetDataSize(int sizeLen, int sizeCount)
        {
            _interpolator.SetDataSize(sizeLen,sizeCount);
        }

        public void SetData(ushort[] data)
        {
            _interpolator.SetData(data);
        }

        public byte[] RenderColors()
        {
            // A bitmap under 10 pixels in either direction produces no image, and callers get
            // null.
            if (_imageWidth < 10 || _imageHeight < 10)
            {
                return null;
            }
            // create memory for the raster
            byte[] image = new byte[_imageWidth * _imageHeight*4]; // indispensable ! we need to reset the image
            // Regions the interpolator skips stay zero, such as the whole image when it has fewer
            // rows than the data.
            _interpolator.Interpolate(image, _imageWidth, _imageHeight);
            return image;
        }
    }
}
