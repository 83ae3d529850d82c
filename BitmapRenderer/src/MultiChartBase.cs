/*
 * Renders several curves of sample type T onto one image, either as a Bitmap or as a raw B,G,R,A
 * byte array, with an optional background fill and a dashed grid. Each curve is drawn by its own
 * CurveInterpolator, created when ChartCount is set. Settings made before that (orientation, pan,
 * data size, colors, visibility ranges) are staged in fields and maps and copied onto the new
 * interpolators. Settings made afterwards go straight to the existing interpolators. A render
 * fills the background, draws the grid, then draws each visible curve in index order, passing the
 * linear gain to each one.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;

namespace BitmapRenderer
{
    public abstract class MultiChartBase<T>
    {
        /// <summary>
        /// ChartCount sets the entries for ids 0 to count-1 to true, so SetCurveVisible calls made
        /// before it are overwritten for those ids.
        /// </summary>
        protected Dictionary<int, bool> _isCurveVisible = new Dictionary<int, bool>();
        protected InterpolationAlgorithms.CurveInterpolator<T>[] _interpolators;
        protected int _chartCount;
        /// <summary>
        /// Colors requested before any curves exist, keyed by curve id; the map is kept, so a later
        /// ChartCount applies them again.
        /// </summary>
        private Dictionary<int, Color> _colorMap = new Dictionary<int, Color>();
        /// <summary>
        /// Pending (offset, length) visibility ranges, keyed by curve id, staged the same way as
        /// colors.
        /// </summary>
        private Dictionary<int, Tuple<int, int>> _vizMap = new Dictionary<int, Tuple<int, int>>();
        protected bool _isBackgroundOn = true;
        protected Color _backgroundColor = Color.White;
        protected int _imageWidth = 1;
        protected int _imageHeight = 1;
        /// <summary>
        /// Linear amplitude factor; 1 corresponds to 0 dB.
        /// </summary>
        protected float _gain = 1;

        /// <summary>
        /// Data size staged until curves exist.
        /// </summary>
        int _SizeLen;
        int _SizeVal;
        /// <summary>
        /// Replaces every interpolator, so data already passed to SetData is lost. The new
        /// interpolators take the staged values, which are recorded only while the count is zero.
        /// Changes made through the setters after curves exist are therefore not carried over if
        /// the count is set again.
        /// </summary>
        public int ChartCount { set 
            {
                _chartCount = value; 
                _interpolators = new InterpolationAlgorithms.CurveInterpolator<T>[_chartCount];
                for(int i=0;i<_chartCount;i++)
                {
                    var it = new InterpolationAlgorithms.CurveInterpolator<T>();
                    it.IsVertical = _IsVertical;
                    it.PanOffset = _PanOffset;
                    it.PanLength = _PanLength;
                    it.SetDataSize(_SizeLen, _SizeVal);
                    if(_colorMap.ContainsKey(i))
                    {
                        var color = _colorMap[i];
                        it.SetCurveColor(color.R, color.G, color.B);
                    }
                    if(_vizMap.ContainsKey(i))
                    {
                        var tuple = _vizMap[i];
                        it.VisOffset = tuple.Item1;
                        it.VisLength = tuple.Item2;
                    }
                    _interpolators[i] = it;
                    _isCurveVisible[i] = true;
                }
            } 
        }
        private bool _IsVertical;
        public bool IsVertical { set
        {
            // With no curves yet the value is only staged; afterwards it goes straight to each
            // interpolator.
            if(_chartCount == 0)
            {
                _IsVertical = value;
                return;
            }
            for (int i = 0; i < _chartCount; i++)
            {
                _interpolators[i].IsVertical = value;
            }
        } }
        private void CheckCurveCount()
        {
            if (_chartCount == 0) throw new Exception("MultiChartBase: Curve count is 0.");
        }
        private void CheckCurveId(int id)
        {
            if (_chartCount == 0) throw new Exception("MultiChartBase: Curve count is 0.");
            // Valid ids run from 0 to ChartCount-1; with 3 curves, id 3 throws.
            if (id < 0 || id >= _chartCount) throw new Exception(string.Format("MultiChartBase: Curve Id ({0}) is less than curve count ({1})", id, _chartCount));
        }
        private int _PanOffset;
        public int PanOffset { set 
        {
            if (_chartCount == 0)
            {
                _PanOffset = value;
                return;
            }
            for(int i=0;i<_chartCount;i++)
            {
                _interpolators[i].PanOffset = value;
            }
        } }
        private int _PanLength;
        public int PanLength { set 
        {
            if (_chartCount == 0)
            {
                _PanLength = value;
                return;
            }
            for (int i = 0; i < _chartCount; i++)
            {
                _interpolators[i].PanLength = value;
            }
        } }
        protected GridCreator _grid;

        protected bool _isGridOn;
        public bool IsGridOn { get { return _isGridOn; } set { _isGridOn = value; } }
        /// <summary>
        /// Alpha is dropped; the grid is always drawn opaque.
        /// </summary>
        public Color GridColor { set { _grid.SetGridColor(value.R, value.G, value.B); } }
        public int[] VerticalGrid { set { _grid.VerticalGrid = value; } }
        public int[] HorizontalGrid { set { _grid.HorizontalGrid = value; } }
        public bool IsBackgroundOn { get { return _isBackgroundOn; } set { _isBackgroundOn = value; } }
        public Color BackgroundColor { get { return _backgroundColor; } set { _backgroundColor = value; } }
        public int ImageWidth { get { return _imageWidth; } }
        public int ImageHeight { get { return _imageHeight; } }
        public MultiChartBase()
        {
            _grid = new GridCreator();
        }

        public void Dispose()
        {

        }

        /// <summary>
        /// Staged while there are no curves; otherwise applied to every curve.
        /// </summary>
        public void SetDataSize(int sizeLen, int sizeVal)
        {
            if(_chartCount == 0)
            {
                _SizeLen = sizeLen;
                _SizeVal = sizeVal;
                return;
            }
            for (int i = 0; i < _chartCount; i++)
            {
                _interpolators[i].SetDataSize(sizeLen, sizeVal);
            }
        }

        /// <summary>
        /// Nothing is checked here; a width or height below 10 makes both render methods return
        /// null.
        /// </summary>
        public void SetBitmapSize(int width, int height)
        {
            _imageWidth = width;
            _imageHeight = height;
        }

        public void SetGain(float gainDB)
        {
            // 6 dB gives 10^0.3 ≈ 1.995, -20 dB gives 0.1, and 0 dB gives 1.
            _gain = (float)Math.Pow(10, gainDB/20.0); // db=20log10(a)
        }

        /// <summary>
        /// Throws if no curves exist or the id is out of range.
        /// </summary>
        public void SetData(int id, T[] data)
        {
            CheckCurveId(id);
            _interpolators[id].SetData(data);
        }

        /// <summary>
        /// Before curves exist, any id is accepted and stored, and only ids below the later count
        /// take effect. After that, the id is checked and alpha is dropped.
        /// </summary>
        public void SetCurveColor(int id, Color color)
        {
            if(_chartCount == 0)
            {
                if(_colorMap.ContainsKey(id))
                {
                    _colorMap[id] = color;
                }
                else
                {
                    _colorMap.Add(id, color);
                }
                
                return;
            }
            CheckCurveId(id);
            _interpolators[id].SetCurveColor(color.R, color.G, color.B);
        }

        /// <summary>
        /// The id is not checked, and ids at or above the count are stored but never read by
        /// rendering.
        /// </summary>
        public void SetCurveVisible(int id, bool bVisible)
        {
            if(_isCurveVisible.ContainsKey(id))
            {
                _isCurveVisible[id] = bVisible;
            }
            else
            {
                _isCurveVisible.Add(id, bVisible);
            }
        }

        /// <summary>
        /// Staged per id before curves exist; afterwards the id is checked and the range goes
        /// straight to the interpolator.
        /// </summary>
        public void SetVisibilityRange(int id, int visOffset, int visLength)
        {
            if (_chartCount == 0)
            {
                var t = new Tuple<int, int>(visOffset, visLength);
                if (_vizMap.ContainsKey(id))
                {
                    _vizMap[id] = t;
                }
                else
                {
                    _vizMap.Add(id, t);
                }

                return;
            }
            CheckCurveId(id);
            _interpolators[id].VisOffset = visOffset;
            _interpolators[id].VisLength = visLength;
        }
        public event Action<Bitmap> NewBitmapEvent;

        /// <summary>
        /// Renders only when a handler is attached, and raises nothing when the image is too small
        /// to render.
        /// </summary>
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
            // Images under 10 pixels in either dimension are not rendered.
            if (_imageWidth < 10 || _imageHeight < 10) return null;
            Bitmap bmp = new Bitmap(_imageWidth, _imageHeight, PixelFormat.Format32bppArgb);
            Graphics g = Graphics.FromImage(bmp);
            if (_isBackgroundOn)
            {
                // The whole bitmap is filled first, so the grid and curves drawn in the byte pass
                // sit on this background.
                g.Clear(BackgroundColor);
            }
            else
            {
                g.Clear(Color.Transparent);
            }
            g.Dispose();
            // The grid and curves are drawn on the copied pixel buffer, which is then written back
            // into bmp.
            BitmapHelper.UpdateColorDataInBitmap(bmp, (image) =>
                {
                    if (_isGridOn)
                    {
                        _grid.CreateGrid(image, bmp.Width, bmp.Height);
                    }
                    for (int i = 0; i < _chartCount; i++)
                    {
                        // Every index below _chartCount has an entry, because ChartCount sets them
                        // all.
                        if(_isCurveVisible[i])
                            _interpolators[i].Interpolate(image, bmp.Width, bmp.Height, _gain);
                    }
                });
            return bmp;
        }

        public byte[] RenderColors()
        {
            if (_imageWidth < 10 || _imageHeight < 10) return null;
            // The result is Width*Height*4 bytes in B,G,R,A order, rows packed, so 100x50 gives
            // 20000 bytes; the background array is rebuilt on every call.
            Color defColor = _isBackgroundOn ? BackgroundColor : Color.Transparent;
            
            var image = ColorHelper.ConvertColorsToByte(Enumerable.Repeat(defColor, _imageWidth * _imageHeight).ToArray());
            DrawOnColorArray(image);
                    
            return image;
        }

        /// <summary>
        /// Same drawing order as the RenderBitmap callback: grid first, then visible curves by
        /// index.
        /// </summary>
        private void DrawOnColorArray(byte[] image)
        {
            if (_isGridOn)
            {
                _grid.CreateGrid(image, _imageWidth, _imageHeight);
            }
            for (int i = 0; i < _chartCount; i++)
            {
                if (_isCurveVisible[i])
                    _interpolators[i].Interpolate(image, _imageWidth, _imageHeight, _gain);
            }
        }
    }
}
