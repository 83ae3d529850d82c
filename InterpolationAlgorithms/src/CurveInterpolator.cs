/*
 * Draws a one-dimensional series of 16-bit samples as an anti-aliased curve onto an image with 4
 * bytes per pixel. SetDataSize must run first. It fixes the sample count and value range, resets
 * the pan and visible windows to the whole series, and allocates the buffer that SetData copies
 * into. Interpolate passes the samples to Interpolation1D, which writes coverage values into a
 * temporary ushort grid. For unsigned samples the area beyond the curve can then be filled, and
 * DrawOnArray alpha-blends the grid onto the image in the curve colour.
 */
using System;

namespace InterpolationAlgorithms
{
    public class CurveInterpolator<T>
    {
        /// <summary>
        /// Sample buffer allocated by SetDataSize. While it is null, SetData copies nothing and
        /// Interpolate returns without drawing.
        /// </summary>
        protected T[] _imageData = null;
        /// <summary>
        /// _dataLen is the sample count. _dataVal is the magnitude passed to Interpolation1D as the
        /// value range that samples are clamped to and scaled from.
        /// </summary>
        protected int _dataLen = 0;
        protected int _dataVal = 0;
        protected bool _isVertical = false;
        protected bool _isFilled = false;
        /// <summary>
        /// Percentage turned into the fill level in FillData: the default 50 gives 50 * 255 / 100 =
        /// 127.
        /// </summary>
        protected int _fillOpacity = 50;
        /// <summary>
        /// The pan window (offset and length in samples) spans the drawing's sample axis, and the
        /// visible window selects which of its segments are drawn. SetDataSize resets both to the
        /// whole series.
        /// </summary>
        protected int _panOffset = 0;
        protected int _panLength = 0;
        protected int _visOffset = 0;
        protected int _visLength = 0;
        /// <summary>
        /// Curve colour components blended in by DrawOnArray.
        /// </summary>
        protected byte _curveR = 0;
        protected byte _curveG = 0;
        protected byte _curveB = 0;

        #region Properties
        public bool IsDataEmpty
        {
            get { return (this._imageData == null); }
        }

        public bool IsVertical
        {
            get { return this._isVertical; }
            set { this._isVertical = value; }
        }

        public bool IsFilled
        {
            get { return this._isFilled; }
            set { this._isFilled = value; }
        }

        public int FillOpacity
        {
            get { return this._fillOpacity; }
            set { this._fillOpacity = value; }
        }

        public int PanOffset
        {
            get { return this._panOffset; }
            set { this._panOffset = value; }
        }

        public int PanLength
        {
            get { return this._panLength; }
            set { this._panLength = value; }
        }

        public int VisOffset
        {
            get { return this._visOffset; }
            set { this._visOffset = value; }
        }

        public int VisLength
        {
            get { return this._visLength; }
            set { this._visLength = value; }
        }
        #endregion
        
        public CurveInterpolator()
        {
        }

        /// <summary>
        /// Must precede SetData and Interpolate. Calling it again discards copied samples by
        /// allocating a new, zeroed buffer.
        /// </summary>
        public void SetDataSize(int sizeLen, int sizeVal)
        {
            this._dataLen = sizeLen;
            this._dataVal = sizeVal;
            this._panOffset = 0;
            this._panLength = sizeLen;
            this._visOffset = 0;
            this._visLength = sizeLen;
            this._imageData = new T[this._dataLen];
        }

        /// <summary>
        /// Copies at most _dataLen samples, or fewer if data is shorter. Buffer.BlockCopy counts
        /// bytes, so mincopy * 2 copies two bytes per sample, matching the 16-bit types Interpolate
        /// handles.
        /// </summary>
        public void SetData(T[] data)
        {
            int mincopy = this._dataLen;
            if (mincopy > data.Length)
                mincopy = data.Length;
            if (this._imageData != null)
                Buffer.BlockCopy(data, 0, this._imageData, 0, mincopy * 2);
        }

        public void SetCurveColor(byte r, byte g, byte b)
        {
            this._curveR = r;
            this._curveG = g;
            this._curveB = b;
        }

        /// <summary>
        /// Allocates a new all-zero image of imageWidth * imageHeight pixels at 4 bytes each, so
        /// every pixel starts with alpha 0, then draws onto it.
        /// </summary>
        public byte[] Interpolate(int imageWidth, int imageHeight, float gain)
        {
            byte[] returnValue = new byte[imageWidth * imageHeight * 4];
            this.Interpolate(returnValue, imageWidth, imageHeight, gain);
            return returnValue;
        }

        /// <summary>
        /// Returns without touching image when there is no data or when image is not exactly 4
        /// bytes per pixel for the given size.
        /// </summary>
        public void Interpolate(byte[] image, int imageWidth, int imageHeight, float gain)
        {
            if (this._imageData == null
                || this._imageData.Length == 0
                || image == null
                || image.Length != imageWidth * imageHeight * 4)
                return;
            // Coverage grid with one ushort per pixel, laid out as sizeX runs of sizeY values. The
            // run index follows the sample axis and the position within a run follows the value
            // axis.
            ushort[] interpData = new ushort[imageWidth * imageHeight];
            // In vertical mode samples run down the image height and values spread across the
            // width. Otherwise samples run across the width and values along the height.
            int sizeX = (this._isVertical) ? imageHeight : imageWidth;
            int sizeY = (this._isVertical) ? imageWidth : imageHeight;
            // T is checked at runtime, so any element type other than Int16 or UInt16 leaves the
            // grid zero and nothing is drawn. The cast through Object is what allows the generic
            // array to be converted to the concrete array type.
            if (typeof(T) == typeof(Int16))
                Interpolation1D.Interpolate(
                    (Int16[])(Object)this._imageData,
                    this._dataLen,
                    this._dataVal,
                    this._panOffset,
                    this._panLength,
                    this._visOffset,
                    this._visLength,
                    interpData,
                    sizeX,
                    sizeY,
                    gain);
            if (typeof(T) == typeof(UInt16))
            {
                Interpolation1D.Interpolate(
                    (UInt16[])(Object)this._imageData,
                    this._dataLen,
                    this._dataVal,
                    this._panOffset,
                    this._panLength,
                    this._visOffset,
                    this._visLength,
                    interpData,
                    sizeX,
                    sizeY,
                    gain);
                // Filling runs only in the unsigned branch, after the line has been rasterised,
                // because it scans the curve's coverage values.
                if (this._isFilled)
                    FillData(interpData, imageWidth, imageHeight);
            }
            // sizeY is the run length of the grid, which DrawOnArray needs to turn a pixel
            // position back into a grid index.
            DrawOnArray(image, imageWidth, imageHeight, interpData, sizeY);
        }
        
        /// <summary>
        /// For each sample-axis position, walks the run from its far end toward the curve and stops
        /// at the first value above the fill level. It then overwrites with fillVal every cell up
        /// to the last one whose value was not below any value before it. Example with fillVal 127
        /// and run values 0, 0, 90, 255 from the far end: the scan stops at 255, the count is 3,
        /// and those three cells become 127.
        /// </summary>
        private void FillData(ushort[] interpData, int imageWidth, int imageHeight)
        {
            ushort fillVal = (ushort)((this._fillOpacity * 255) / 100);
            if (this._isVertical)
            {
                for (int y = 0; y < imageHeight; y++)
                {
                    int fillColumns = 0;
                    int lastval = 0;
                    for (int x = 0; x < imageWidth; x++)
                    {
                        // imageWidth - x - 1 starts at the last value of run y, which DrawOnArray
                        // draws at x = 0 in vertical mode.
                        int val = interpData[y * imageWidth + imageWidth - x - 1];
                        if (val > fillVal)
                            break;
                        if (lastval <= val)
                        {
                            lastval = val;
                            fillColumns = x + 1;
                        }
                    }
                    for (int x = 0; x < fillColumns; x++)
                    {
                        interpData[y * imageWidth + imageWidth - x - 1] = fillVal;
                    }
                }
            }
            else
            {
                for (int x = 0; x < imageWidth; x++)
                {
                    int fillRows = 0;
                    int lastval = 0;
                    for (int y = 0; y < imageHeight; y++)
                    {
                        // imageHeight - y - 1 starts at the last value of run x, which DrawOnArray
                        // draws in the bottom row.
                        int val = interpData[x * imageHeight + imageHeight - y - 1];
                        if (val > fillVal)
                            break;
                        if (lastval <= val)
                        {
                            lastval = val;
                            fillRows = y + 1;
                        }
                    }
                    for (int y = 0; y < fillRows; y++)
                    {
                        interpData[x * imageHeight + imageHeight - y - 1] = fillVal;
                    }
                }
            }
        }

        /// <summary>
        /// Treats each grid value, capped at 255, as the curve's alpha and composites the curve
        /// colour over the pixel's existing colour and alpha.
        /// </summary>
        private void DrawOnArray(byte[] image, int imageWidth, int imageHeight, ushort[] interpData, int imageVal)
        {
            for (int y = 0; y < imageHeight; y++)
            {
                for (int x = 0; x < imageWidth; x++)
                {
                    // Vertical mode reads run y from its end, so the value axis is mirrored across
                    // the image width.
                    ushort val = (this._isVertical) ? interpData[y * imageVal + imageVal - x - 1] : interpData[x * imageVal + y];
                    // Zero coverage leaves the pixel untouched. This also keeps alphaJoint above
                    // zero for the divisions below.
                    if (val == 0)
                        continue;
                    if (val > 255)
                        val = 255;
                    int index = y * imageWidth * 4 + x * 4;
                    byte alpha = image[index + 3];
                    int b = image[index + 2];
                    int g = image[index + 1];
                    int r = image[index];
                    // Example: val 128 over an opaque pixel gives alphaCurve ≈ 0.502,
                    // alphaBackground ≈ 0.498 and alphaJoint 1.0. Alpha therefore stays 255 and
                    // each channel becomes a roughly even mix.
                    float alphaCurve = (float)val / 255.0f;
                    float alphaBackground = (((float)alpha / 255.0f) * (1 - alphaCurve));
                    float alphaJoint = alphaCurve + alphaBackground;
                    image[index + 3] = (byte)(alphaJoint * 255);
                    // The curve's red is written at byte offset 2 and its blue at offset 0, with
                    // alpha at offset 3. Each is blended with the existing byte at that same
                    // offset.
                    image[index + 2] = (byte)(((this._curveR * alphaCurve) + (b * alphaBackground)) / alphaJoint);
                    image[index + 1] = (byte)(((this._curveG * alphaCurve) + (g * alphaBackground)) / alphaJoint);
                    image[index] = (byte)(((this._curveB * alphaCurve) + (r * alphaBackground)) / alphaJoint);
                }
            }
        }
    }
}
