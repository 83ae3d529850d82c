/*
 * Zooms both axes together: each step changes both factors by the same amount. Zooming in needs
 * both factors below the maximum, zooming out needs both above 1, and panning in either direction
 * is allowed whenever zooming out is.
 */
using System;
using System.Windows;

namespace DataViewControlLayering
{
    public class ZoomProportionalHelper : ZoomBaseHelper
    {
        public override bool ZoomInAvaiable => ZoomInXAvailable && ZoomInYAvailable;
        public override bool ZoomOutAvaiable => ZoomOutXAvailable && ZoomOutYAvailable;
        public override bool PanAvailable => ZoomOutAvaiable;

        protected override void ApplyZoomIn()
        {
            _currentZoomFactorX += _zoomStep;
            _currentZoomFactorY += _zoomStep;
        }
        protected override void ApplyZoomOut()
        {
            _currentZoomFactorX -= _zoomStep;
            _currentZoomFactorY -= _zoomStep;
        }
        protected override Point ComputeZoomWindowPosition(Point anchor, GraphicTypes.SizeS size)
        {
            return ZoomMath.ComputeZoomWindowPosition(anchor, size, _initViewport, _currentViewport);
        }
        protected override Point ComputeMoveWindowPosition(Point delta)
        {
            return ZoomMath.ComputeMoveWindowPosition(delta, _initViewport, _currentViewport, _currentViewport.Size);
        }

        /// <summary>
        /// Clamps a coordinate into the initial viewport, ordering the two edges first so an
        /// inverted axis also works; with edges 100 and 0, the value 120 becomes 100.
        /// </summary>
        protected double BoundX(double value)
        {
            if (_initViewport.Left < _initViewport.Right)
                return Bound(value, _initViewport.Left, _initViewport.Right);
            return Bound(value, _initViewport.Right, _initViewport.Left);
        }
        protected double BoundY(double value)
        {
            if (_initViewport.Top < _initViewport.Bottom)
                return Bound(value, _initViewport.Top, _initViewport.Bottom);
            return Bound(value, _initViewport.Bottom, _initViewport.Top);
        }
        /// <summary>
        /// Applies the lower bound first, then the upper bound.
        /// </summary>
        protected double Bound(double value, double min, double max)
        {
            return Math.Min(Math.Max(value, min), max);
        }
    }
}
