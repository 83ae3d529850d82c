/*
 * Zooms only horizontally: each step changes the X factor by the zoom step, the Y factor stays as
 * it was set, and zoom and pan availability follow the X limits alone.
 */
using System.Windows;

namespace DataViewControlLayering
{
    public class ZoomActiveXPassiveYHelper : ZoomBaseHelper
    {
        public override bool ZoomInAvaiable => ZoomInXAvailable;
        public override bool ZoomOutAvaiable => ZoomOutXAvailable;
        public override bool PanAvailable => ZoomOutAvaiable;

        protected override void ApplyZoomIn()
        {
            _currentZoomFactorX += _zoomStep;
        }
        protected override void ApplyZoomOut()
        {
            _currentZoomFactorX -= _zoomStep;
        }
        protected override Point ComputeZoomWindowPosition(Point anchor, GraphicTypes.SizeS size)
        {
            return ZoomMath.ComputeZoomWindowPosition(anchor, size, _initViewport, _currentViewport);
        }
        protected override Point ComputeMoveWindowPosition(Point delta)
        {
            var newPosition = ZoomMath.ComputeMoveWindowPosition(delta, _initViewport, _currentViewport, _currentViewport.Size);
            // Panning keeps the vertical position, so the window slides only along X while still
            // clamped to the initial viewport.
            newPosition.Y = _currentViewport.Top;
            return newPosition;
        }
    }
}
