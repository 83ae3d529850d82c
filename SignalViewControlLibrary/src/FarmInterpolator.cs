/*
 * Resamples a grid of unsigned samples, _dataCount rows of _dataLen each, into an image of 4 bytes
 * per pixel. SetDataSize allocates the grid and resets the pan to the full row, and SetData copies
 * samples into it. Interpolate takes the panned window of each row and averages or repeats samples
 * to fit the image width. It maps each value through the colour function and repeats each row over
 * a band of image rows. Pixels the resampling does not reach keep whatever the caller's array
 * held.
 */
using System;
using ColorTables;

namespace SignalViewControlLibrary
{
    public class FarmInterpolator
    {
        protected ushort[] _imageData;
        protected int _dataLen; // width
        protected int _dataCount; // height
        protected int _panOffset;
        protected int _panLength;
        protected ColorFunction _colorFunction;

        public FarmInterpolator()
        {
            ColorTable ct = ColorTable.GrayScale;
            // Default scale top is 2 * 2^8 = 512, the same span FarmViewController's default
            // amplitude of 256 produces after shifting signed samples.
            ct.maxValue = (ushort)(2 * Math.Pow(2, 8));
            _colorFunction = new ColorFunction();
            _colorFunction.SetUserColorTable(ct);
        }

        public void SetColorTable(ColorTable ct)
        {
            _colorFunction.SetUserColorTable(ct);
        }

        public int PanOffset
        {
            get { return _panOffset; }
            set { _panOffset = value; }
        }
        public int PanLength
        {
            get { return _panLength; }
            set { _panLength = value; }
        }

        public void SetDataSize(int sizeLen, int sizeCount)
        {
            _dataLen = sizeLen;
            _dataCount = sizeCount;
            _panOffset = 0;
            _panLength = sizeLen;
            _imageData = new ushort[_dataCount*_dataLen];
        }

        public void SetData(ushort[] data)
        {
            // Copies at most one grid's worth, so a shorter input fills only the leading samples
            // and the rest keep their earlier values. The byte count is len*2 because each ushort
            // is two bytes.
            int len = _dataCount*_dataLen;
            if (len > data.Length)
            {
                len = data.Length;
            }
            // Nothing is copied until SetDataSize has allocated the grid.
            if (_imageData != null)
            {
                Buffer.BlockCopy(data, 0, _imageData, 0, len*2);
            }
        }
        public void Interpolate(byte[] image, int imageWidth, int imageHeight)
        {
            if (_imageData != null && _imageData.Length != 0)
            {
                // The image must hold exactly imageWidth*imageHeight pixels of 4 bytes; any other
                // length is ignored.
                if (image != null && image.Length == imageWidth * imageHeight * 4)
                {
                    DrawOnArray(image, imageWidth, imageHeight);
                }
            }
        }

        protected void DrawOnArray(byte[] image, int imageWidth, int imageHeight)
        {
            float verticalRatio = (float)imageHeight / (float)_dataCount;
            // With fewer image rows than data rows nothing is drawn, and the image is left as
            // passed in.
            if (verticalRatio < 1.0f)
                return;

            int startPoint = _panOffset;
            int length = _panLength;
            // Clamps the window to the row end: offset 900 and length 200 on 1000 samples gives
            // length 100.
            if (startPoint+length > _dataLen)
            {
                length = _dataLen - startPoint;
            }
            int prevY = 0;
            for( int y = 0; y < _dataCount; y++)
            {
                // Row y ends at image row round(ratio*(y+1))-1 and starts just after the previous
                // band, so bands tile the image without gaps. With 300 image rows and 100 data
                // rows the ratio is 3, so row 0 covers image rows 0-2 and row 1 covers 3-5.
                int currY = (int)Math.Round(verticalRatio * (y + 1)) - 1;
                ushort[] dataLine = CreateDataLine(imageWidth, y * _dataLen + startPoint , length);

                byte[] colors = CreateColorLine(dataLine);

                for( int yy = prevY; yy<= currY; yy++)
                {
                    for( int x=0; x<imageWidth; x++)
                    {
                        int offsetImage = yy*imageWidth*4 + 4*x;
                        int offsetColor = 4 * x;
                        // Every image row in the band gets the same colour line.
                        Buffer.BlockCopy(colors, offsetColor, image, offsetImage, 4);
                    }
                }
                prevY = currY + 1;
            }
        }

        protected ushort[] CreateDataLine( int imageWidth, int offset, int length)
        {
            ushort[] line = new ushort[imageWidth];
            // Three cases, chosen by comparing the window length with the image width: shrink by
            // averaging, stretch by repeating, or copy as is.
            if (imageWidth < length)
            {
                float horiRatio = (float)length / (float)imageWidth;
                int prevX = 0;
                for (int x = 0; x < imageWidth; x++)
                {
                    // Each pixel averages samples prevX to currX. With 800 samples on 400 pixels
                    // the ratio is 2, so pixel 0 averages samples 0-1 and pixel 1 averages samples
                    // 2-3.
                    int currX = (int) Math.Round(horiRatio * (x + 1)) - 1;
                    int val = 0;
                    int amax = int.MinValue;
                    for (int xx = prevX; xx <= currX; xx++)
                    {
                        val += _imageData[offset + xx];
                        amax = Math.Max(amax, _imageData[offset + xx]);
                    }
                    line[x] = (ushort) (val/(currX - prevX + 1));
                    prevX = currX + 1;
                }
            }
            else if (imageWidth > length)
            {
                float horiRatio = (float)imageWidth / (float)length;
                int prevX = 0;
                for (int x = 0; x < length; x++)
                {
                    // Each sample fills pixels prevX to currX. With 100 samples on 400 pixels the
                    // ratio is 4, so sample 0 fills pixels 0-3 and sample 1 fills pixels 4-7.
                    int currX = (int)Math.Round(horiRatio * (x + 1)) - 1;
                    for (int xx = prevX; xx <= currX; xx++)
                    {
                        line[xx] = _imageData[offset + x];
                    }
                    prevX = currX + 1;
                }
            }
            else // imageWidth == length
            {
                // BlockCopy counts bytes, hence offset and length are doubled.
                Buffer.BlockCopy(_imageData, offset*2, line, 0, length * 2);
            }
            return line;
        }

        protected byte[] CreateColorLine( ushort[] dataLine )
        {
            byte[] byteLine = new byte[dataLine.Length * 4];

            for (int px = 0; px < dataLine.Length; px++)
            {
                ushort pval = dataLine[px];
                // Each value becomes the first 4 bytes the colour function returns, placed at
                // px*4.
                byte[] pvalBytes = _colorFunction.GetValueBytes(pval);
                Buffer.BlockCopy(pvalBytes, 0, byteLine, px * 4, 4);
            }
            return byteLine;
        }
    }
}
