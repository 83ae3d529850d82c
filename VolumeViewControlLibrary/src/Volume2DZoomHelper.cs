/*
 * Computes the zoom window of a two-dimensional volume view, with one zoom factor per axis kept
 * between 1 and the max factor. The window size is the init viewport divided by the factors.
 * Changes to the init viewport, bitmap size or render width recentre that window on the init
 * viewport. Centring, panning and area zoom are instead bounded by the full data viewport, and
 * every result is applied through SetNewWindowBounds.
 */
using System;
using System.Linq;
using DataViewControlLayering;
using System.Windows;
using GraphicTypes;
using ZoomBaseHelper = DataViewControlLayering.ZoomBaseHelper;

namespace VolumeViewControlLibrary
{
    public class Volume2DZoomHelper : ZoomBaseHelper
    {
        /// <summary>
        /// Bitmap and render sizes are used only to hold off recomputation while any of them is
        /// zero and to decide PanAvailable.
        /// </summary>
        protected double _bitmapWidth;
        protected double _bitmapHeight;
        protected double _renderBitmapWidth;

        protected Viewport _dataViewport;

        public Volume2DZoomHelper()
        {
            _isZoomOn = true;
        }

        public Size BitmapSize
        {
            set
            {
                _bitmapWidth = value.Width;
                _bitmapHeight = value.Height;
                RecomputeCurrentViewport();

            }
        }

        public double RenderBitmapWidth
        {
            set
            {
                _renderBitmapWidth = value;
                RecomputeCurrentViewport();
            }
        }
        
        public Viewport DataViewport
        {
            set
            {
                // Stored without recomputation; it only bounds later centring, panning and area
                // zoom.
                _dataViewport = value;
             }
        }

        public override Viewport InitViewport
        {
            set
            {
                _initViewport = value;
                RecomputeCurrentViewport();
            }
        }

        /// <summary>
        /// Init width divided by the factor: width 100 at factor 2 gives a window 50 wide.
        /// </summary>
        protected double _currentZoomWidth { get { return _initViewport.Width / _currentZoomFactorX; } }
        protected double _currentZoomHeight { get { return _initViewport.Height / _currentZoomFactorY; } }

        protected override SizeS CurrentZoomWindowSize { get { 
            return new SizeS(_currentZoomWidth, _currentZoomHeight); } }

        private void RecomputeCurrentViewport()
        {
            // Skipped until every input is set, so no window is built from zero sizes.
            if (_initViewport.Width == 0 || _initViewport.Height == 0 ||
                _renderBitmapWidth == 0 || _bitmapWidth == 0 || _bitmapHeight == 0)
                return;

            double currentZoomWidth = _currentZoomWidth;
            double currentZoomHeight = _currentZoomHeight;
            // The window is recentred on the init viewport each time, not kept at its last
            // position. An init viewport spanning 50..150 by 0..100, at factors 2, gives a 50x50
            // window at (75, 25), which is then adapted to the init viewport's edges.
            double x = _initViewport.CenterX - currentZoomWidth / 2;
            double y = _initViewport.CenterY - currentZoomHeight / 2;
            x = ZoomMath.AdaptWindowPos(x, currentZoomWidth, _initViewport.Left, _initViewport.Right);
            y = ZoomMath.AdaptWindowPos(y, currentZoomHeight, _initViewport.Top, _initViewport.Bottom);


            SetNewWindowBounds(new Viewport(new Point(x, y), new SizeS(currentZoomWidth, currentZoomHeight)));
        }

        public override bool ZoomInAvaiable { get { return ZoomInXAvailable && ZoomInYAvailable; } }
        public override bool ZoomOutAvaiable { get { return ZoomOutXAvailable && ZoomOutYAvailable; } }

        /// <summary>
        /// Panning is offered when zoomed in, or when the render width exceeds the bitmap width so
        /// that only part of the data fits across.
        /// </summary>
        public override bool PanAvailable { get { return ZoomOutAvaiable || _renderBitmapWidth > _bitmapWidth; } }

        protected override void ApplyZoomIn()
        {
            // Both axes step together and are capped; with a step of 0.5 and a max of 4, factor
            // 3.8 becomes 4.
            _currentZoomFactorX += _zoomStep;
            if (_currentZoomFactorX > _MaxZoomFactor)
                _currentZoomFactorX = _MaxZoomFactor;


            _currentZoomFactorY += _zoomStep;
            if (_currentZoomFactorY > _MaxZoomFactor)
                _currentZoomFactorY = _MaxZoomFactor;
        }

        protected override void ApplyZoomOut()
        {
            _currentZoomFactorX -= _zoomStep;
            // Floored at 1 so the window never grows beyond the init viewport.
            if (_currentZoomFactorX < 1)
                _currentZoomFactorX = 1;


            _currentZoomFactorY -= _zoomStep;
            if (_currentZoomFactorY < 1)
                _currentZoomFactorY = 1;
        }

        /// <summary>
        /// The full data viewport, which can be wider than the init viewport when not fitting to
        /// screen, so panning can reach data outside the initial view.
        /// </summary>
        protected Viewport MaxViewport { get { return _dataViewport; } }

        protected override Point ComputeZoomWindowPosition(Point anchor, SizeS size)
        {
            return ZoomMath.ComputeZoomWindowPosition(anchor, size, MaxViewport, _currentViewport);
        }
        protected override Point ComputeMoveWindowPosition(Point delta)
        {
            return ZoomMath.ComputeMoveWindowPosition(delta, MaxViewport, _currentViewport, _currentViewport.Size);
        }

        public void SetViewportCenterX(double center)
        {
            var wsize = CurrentZoomWindowSize;
            var x = ZoomMath.AdaptWindowPos(center - wsize.Width / 2d, wsize.Width, MaxViewport.Left, MaxViewport.Right);
            // Keeps the current top; only the horizontal position moves.
            SetNewWindowBounds(new Viewport(new Point(x, _currentViewport.Top), wsize));
        }

        public void SetViewportCenter(double centerX, double centerY)
        {
            var wsize = CurrentZoomWindowSize;
            var x = ZoomMath.AdaptWindowPos(centerX - wsize.Width / 2d, wsize.Width, MaxViewport.Left, MaxViewport.Right);
            var y = ZoomMath.AdaptWindowPos(centerY - wsize.Height / 2d, wsize.Height, MaxViewport.Top, MaxViewport.Bottom);
            SetNewWindowBounds(new Viewport(new Point(x, y), wsize));
        }

        public void SetViewSizeAndCenter(double width, double height, double centerX, double centerY)
        {
            float scaleX = (float)(_initViewport.Width / width);
            float scaleY = (float)(_initViewport.Height / height);
            // The smaller ratio keeps the whole area visible: an init viewport of 200x100 and an
            // area of 50x40 give ratios 4 and 2.5, so factor 2.5 and an 80x40 window. A zero size
            // on one axis leaves the other ratio in charge. The result is then clamped to 1..max
            // and used for both axes.
            float scale = Math.Min(scaleX, scaleY);
            scale = (float)Math.Max(1d, Math.Min((double)scale, (double)_MaxZoomFactor));

            _currentZoomFactorX = scale;
            _currentZoomFactorY = scale;

            SizeS size = CurrentZoomWindowSize;
            double x = ZoomMath.AdaptWindowPos(centerX - size.Width / 2d, size.Width, MaxViewport.Left, MaxViewport.Right);
            double y = ZoomMath.AdaptWindowPos(centerY - size.Height / 2d, size.Height, MaxViewport.Top, MaxViewport.Bottom);
            SetNewWindowBounds(new Viewport(new Point(x, y), size));
        }
    }    
}
