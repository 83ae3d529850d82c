/*
 * Renders one curve of sample type T through a single CurveInterpolator, either to a Bitmap or to
 * a B,G,R,A byte array, with an optional background and dashed grid. Most curve properties pass
 * straight through to the interpolator. For the byte-array path, a background-filled buffer is
 * cached and reused as a template. A lock-guarded flag marks that buffer stale when the background
 * switch, the background color or the image size changes. Each RenderColors copies the template
 * and draws the grid, then the curve, onto the copy.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;

namespace BitmapRenderer
{
    public abstract class SingleChartBase<T>
    {
        protected InterpolationAlgorithms.CurveInterpolator<T> _interpolator;
        protected bool _isVisible = true;
        protected GridCreator _grid;
        protected bool _isGridOn;
        /// <summary>
        /// Guards only reads and writes of the stale flag; the cached arrays themselves are
        /// replaced outside the lock.
        /// </summary>
        object _colorsDefaultArrayInvalidLocker = new object();
        /// <summary>
        /// Starts true, so the first RenderColors builds the template.
        /// </summary>
        protected bool _colorsDefaultArrayInvalid = true;
        protected bool _isBackgroundOn = true;
        protected Color _backgroundColor = Color.White;
        protected int _imageWidth = 1;
        protected int _imageHeight = 1;
        protected float _gain = 1;
        
        public bool IsVertical { set { _interpolator.IsVertical = value; } get { return _interpolator.IsVertical; } }
        public bool IsFilled { set { _interpolator.IsFilled = value; } get { return _interpolator.IsFilled; } }
        public int FillOpacity { set { _interpolator.FillOpacity = value; } get { return _interpolator.FillOpacity; } }
        public int PanOffset { set { _interpolator.PanOffset = value; } get { return _interpolator.PanOffset; } }
        public int PanLength { set { _interpolator.PanLength = value; } get { return _interpolator.PanLength; } }
        public int VisOffset { set { _interpolator.VisOffset = value; } get { return _interpolator.VisOffset; } }
        public int VisLength { set { _interpolator.VisLength = value; } get { return _interpolator.VisLength; } }
        /// <summary>
        /// Alpha is dropped when the color reaches the interpolator.
        /// </summary>
        public Color CurveColor { set { _interpolator.SetCurveColor(value.R, value.G, value.B); } }
        /// <summary>
        /// False skips only the curve; background and grid are still rendered.
        /// </summary>
        public bool CurveVisible { set { _isVisible = value; } }
        public bool IsGridOn { get { return _isGridOn; } set { _isGridOn = value; } }
        public Color GridColor { set { _grid.SetGridColor(value.R, value.G, value.B); } }
        public int[] VerticalGrid { set { _grid.VerticalGrid = value; } }
        public int[] HorizontalGrid { set { _grid.HorizontalGrid = value; } }
        public bool IsBackgroundOn { get { return _isBackgroundOn; } set {
            // The template is marked stale only when the value actually changes.
            if(_isBackgroundOn != value)
            {
                lock (_colorsDefaultArrayInvalidLocker)
                {
                    _colorsDefaultArrayInvalid = true;
                }
            }
            _isBackgroundOn = value; } }
        public Color BackgroundColor { get { return _backgroundColor; } set
            {
                if (_backgroundColor != value)
                {
                    lock (_colorsDefaultArrayInvalidLocker)
                    {
                        _colorsDefaultArrayInvalid = true;
                    }
                }
                _backgroundColor = value;
            } }
        public int ImageWidth { get { return _imageWidth; } }
        public int ImageHeight { get { return _imageHeight; } }
        public SingleChartBase()
        {
            _interpolator = new InterpolationAlgorithms.CurveInterpolator<T>();
            _grid = new GridCreator();
        }

        public void Dispose()
        {

        }

        public void SetDataSize(int sizeLen, int sizeVal)
        {
            _interpolator.SetDataSize(sizeLen, sizeVal);
        }

        public void SetBitmapSize(int width, int height)
        {
            _imageWidth = width;
            _imageHeight = height;
            // Any size call marks the template stale, even if the size is unchanged.
            lock (_colorsDefaultArrayInvalidLocker)
            {
                _colorsDefaultArrayInvalid = true;
            }
        }

        public void SetGain(float gainDB)
        {
            // 6 dB gives a factor of about 1.995, and -20 dB gives 0.1.
            _gain = (float)Math.Pow(10, gainDB/20.0); // db=20log10(a)
        }

        public void SetData(T[] data)
        {
            _interpolator.SetData(data);
        }
        public event Action<Bitmap> NewBitmapEvent;

        public void Render()
        {
            if(NewBitmapEvent != null)
            {
                var bmp = RenderBitmap();
                if (bmp != null) NewBitmapEvent(bmp);
            }
        }

        public Bitmap RenderBitmap()
        {
            // Images under 10 pixels in either dimension give null.
            if (_imageWidth < 10 || _imageHeight < 10) return null;
            Bitmap bmp = new Bitmap(_imageWidth, _imageHeight, PixelFormat.Format32bppArgb);
            Graphics g = Graphics.FromImage(bmp);
            if (_isBackgroundOn)
            {
                g.Clear(BackgroundColor);
            }
            else
            {
                g.Clear(Color.Transparent);
            }
            g.Dispose();
            BitmapHelper.UpdateColorDataInBitmap(bmp, (image) =>
                {
                    if (_isGridOn)
                    {
                        // _imageWidth and _imageHeight match bmp here, since bmp was created from
                        // them.
                        _grid.CreateGrid(image, _imageWidth, _imageHeight);
                    }
                    if(_isVisible)
                        _interpolator.Interpolate(image, _imageWidth, _imageHeight, _gain);
                });
            return bmp;
        }

        /// <summary>
        /// Cached background template and the Color array it was built from; both are replaced
        /// together.
        /// </summary>
        byte[] _defaultColorByteArray;
        Color[] _defaultColors;
        private byte[] GetDefaultColorsArray()
        {
            bool invalid;
            lock (_colorsDefaultArrayInvalidLocker)
            {
                invalid = _colorsDefaultArrayInvalid;
            }
            // Rebuilt when missing or stale; after SetBitmapSize(200, 100) the new template holds
            // 200*100*4 = 80000 bytes.
            if ((_defaultColors == null || _defaultColorByteArray == null) || invalid)
            {
                _defaultColors = Enumerable.Repeat(_isBackgroundOn ? BackgroundColor : Color.Transparent, _imageWidth * _imageHeight).ToArray();
                _defaultColorByteArray = ColorHelper.ConvertColorsToByte(_defaultColors);
                lock (_colorsDefaultArrayInvalidLocker)
                {
                    _colorsDefaultArrayInvalid = false;
                }
            }
            return _defaultColorByteArray;
        }
        public byte[] RenderColors()
        {
            if(_imageWidth < 10 || _imageHeight < 10) return null;
            
            var defArray = GetDefaultColorsArray();
            // Drawing happens on a copy; drawing on the cached template itself would leave this
            // frame's curve in the background of the next one.
            var image = new byte[defArray.Length];
            Array.Copy(defArray, image, image.Length);
            DrawOnColorArray(image);
                    
            return image;
        }

        /// <summary>
        /// Grid first, then the curve if it is visible.
        /// </summary>
        private void DrawOnColorArray(byte[] image)
        {
            if (_isGridOn)
            {
                _grid.CreateGrid(image, _imageWidth, _imageHeight);
            }
            if (_isVisible)
                _interpolator.Interpolate(image, _imageWidth, _imageHeight, _gain);
        }
    }
}
