/*
 * Keeps the sizing state of a two-dimensional volume view: the bitmap size, the data viewport, the
 * current viewport and the fit-to-screen flag. From these it derives the render width and the
 * initial viewport. Setters push new values into the pixel and sample coordinate convertors before
 * raising change events, so handlers read up-to-date convertors. Changes to the bitmap size or the
 * data viewport also raise InitViewportSet, because the initial viewport is computed from both.
 * Volume2DZoomController listens to RenderSizeChanged and BitmapSizeChanged to keep its zoom
 * helper in step.
 */
using System;
using System.Windows;
using DataViewControlLayering;

namespace VolumeViewControlLibrary
{
    public class Volume2DViewDescriptor : IViewDescriptorMainControl
    {
        protected ViewCoordinateConvertor _PixelConvertor = new ViewCoordinateConvertor();
        public IViewCoordinateConvertor PixelConvertor { get { return _PixelConvertor; } }

        protected WorldSampleConvertor _SampleConvertor = new WorldSampleConvertor();
        public ISampleCoordinateConvertor SampleConvertor { get { return _SampleConvertor; } }

        protected bool _fitToScreen = false;
        /// <summary>
        /// Width over height of the data viewport, recomputed whenever DataViewport changes; it
        /// stays 1.0 until then.
        /// </summary>
        protected double _ratioX2Y = 1.0; // X::Y
        protected double _BitmapWidth = 0.0;
        protected double _BitmapHeight = 0.0;
        protected Size _DataSize = new Size(10, 10);

        protected DataViewControlLayering.Viewport _DataViewport;
        protected DataViewControlLayering.Viewport _CurrentViewport;

        public event Action RenderSizeChanged;
        public event Action BitmapSizeChanged;
        public event Action InitViewportSet;
        public event Action ViewportChanged; 

        public event Action DataSizeChanged;

        /// <summary>
        /// Raises RenderSizeChanged before BitmapSizeChanged; both are needed because
        /// RenderBitmapWidth depends on the bitmap height.
        /// </summary>
        public void RiseBitmapSizeEvents()
        {
            if (RenderSizeChanged != null)
                RenderSizeChanged();
            if (BitmapSizeChanged != null)
                BitmapSizeChanged();
        }
        
        #region IViewDescriptor

        /// <summary>
        /// Scrolling and keep-proportion both clear FitToScreen; only SetFitToScreen sets it.
        /// </summary>
        public void SetScrolling() { FitToScreen = false;}
        public void SetKeepProportion() { FitToScreen = false;}
        public void SetFitToScreen() { FitToScreen = true; }

        public bool FitToScreen
        {
            get { return _fitToScreen; }
            // Raises InitViewportSet and ViewportChanged on every assignment, even when the value
            // is unchanged, since InitViewport and CurrentViewport both read the flag.
            set
            {
                _fitToScreen = value;
                if (InitViewportSet != null)
                    InitViewportSet();
                if (ViewportChanged != null)
                    ViewportChanged();
            }
        }

        public Size BitmapSize
        {
            get { return new Size(_BitmapWidth, _BitmapHeight); }
            set
            {
                Double newBitmapWidth = value.Width;
                Double newBitmapHeight = value.Height;
                // Only an actual change updates the convertor and raises events, so repeated
                // assignments of the same size stay quiet.
                if (!(_BitmapWidth == newBitmapWidth && _BitmapHeight == newBitmapHeight))
                {
                    _BitmapWidth = newBitmapWidth;
                    _BitmapHeight = newBitmapHeight;
                    _PixelConvertor.BitmapSize = BitmapSize;
                    RiseBitmapSizeEvents();
      
                    // InitViewport is derived from the bitmap width, so it is announced as changed
                    // after the size events.
                    if (InitViewportSet != null)
                        InitViewportSet();                    
                }
            }
        }
        
        public void UpdateBitmapSize(Size size)
        {
            BitmapSize = size;
        }

        /// <summary>
        /// Width the bitmap would need to show the whole data viewport at its height without
        /// distortion; for example, a ratio of 2 and a bitmap height of 300 give 600.
        /// </summary>
        public double RenderBitmapWidth { get { return _BitmapHeight * _ratioX2Y; } }
        public double RenderBitmapHeight { get { return _BitmapHeight; } }

  
  
        public DataViewControlLayering.Viewport DataViewport
        {
            get { return _DataViewport; }
            set
            {
                if (!_DataViewport.Equals(value))
                {

                    _DataViewport = value;
                    // Recomputed here so RenderBitmapWidth follows the new aspect;
                    // RenderSizeChanged below announces that.
                    _ratioX2Y = (_DataViewport.Right - _DataViewport.Left) / (_DataViewport.Bottom - _DataViewport.Top);
                    _SampleConvertor.InitViewport = _DataViewport;
                    _SampleConvertor.Refresh();
                    if (RenderSizeChanged != null)
                        RenderSizeChanged();
                    if (InitViewportSet != null)
                        InitViewportSet();
                }
            }
        }

        public DataViewControlLayering.Viewport InitViewport
        {
            get {
                // In fit-to-screen mode the whole data viewport is the initial view.
                if (_fitToScreen) 
                   return _DataViewport;

                // Otherwise the visible data width scales with the share of RenderBitmapWidth the
                // bitmap really has, centred horizontally at full height. Data 200 wide from 0 and
                // 100 high, with a 300x300 bitmap, give render width 600, visible width 100 and a
                // viewport from 50 to 150. A bitmap wider than the render width gives a viewport
                // wider than the data, with a negative offset.
                double dataWidth = _DataViewport.Width;
                double dataVisibleWidth = dataWidth * _BitmapWidth / RenderBitmapWidth;

                return new Viewport(new Point(_DataViewport.Left + (dataWidth - dataVisibleWidth) / 2.0, _DataViewport.Top),
                                  new Size(dataVisibleWidth, _DataViewport.Height));
            }
        }
        
        public DataViewControlLayering.Viewport CurrentViewport
        {
            // While fitting, the stored viewport is ignored and the whole data viewport is
            // reported.
            get { if (_fitToScreen) 
                    return _DataViewport;
              
                    return _CurrentViewport; }
            set
            {
                // Compared with the stored value, not the getter. While fitting, the stored value
                // is kept, yet the convertor still receives the data viewport and ViewportChanged
                // still fires.
                if (!_CurrentViewport.Equals(value))
                {
                    if (_fitToScreen == false)
                        _CurrentViewport = value;
                    _PixelConvertor.CurrentViewport = CurrentViewport;
                    if (ViewportChanged != null)
                        ViewportChanged();
                }
            }
        }


        public Size DataSize
        {
            get { return _DataSize; }
            // No equality check: every assignment refreshes the sample convertor and raises
            // DataSizeChanged.
            set
            {
                _DataSize = value;
                _SampleConvertor.DataSize = _DataSize;
                _SampleConvertor.Refresh();
                if (DataSizeChanged != null)
                    DataSizeChanged();
            }
        }

        public Size RenderDataSize { get { return this._DataSize; } } 

        public void Refresh()
        {
        }

        #endregion IViewDescriptor
    }
}
