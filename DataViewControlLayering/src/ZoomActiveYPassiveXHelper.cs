/*
 * Zooms only vertically: each step changes the Y factor by the zoom step, the X factor stays as it
 * was set, and zoom and pan availability follow the Y limits alone.
 */
using System.Windows;

namespace DataViewControlLayering
{
    public class ZoomActiveYPassiveXHelper : ZoomBaseHelper
    {
        public override bool ZoomInAvaiable => ZoomInYAvailable;
        public override bool ZoomOutAvaiable => ZoomOutYAvailable;
        public override bool PanAvailable => ZoomOutAvaiable;

        protected override void ApplyZoomIn()
        {
            _currentZoomFactorY += _zoomStep;
        }
        protected override void ApplyZoomOut()
        {
            _currentZoomFactorY -= _zoomStep;
        }
        protected override Point ComputeZoomWindowPosition(Point anchor, GraphicTypes.SizeS size)
        {
            return ZoomMath.ComputeZoomWindowPosition(anchor, size, _initViewport, _currentViewport);
        }
        protected override Point ComputeMoveWindowPosition(Point delta)
        {
            var newPosition = ZoomMath.ComputeMoveWindowPosition(delta, _initViewport,_currentViewport, _currentViewport.Size);
            // Panning keeps the horizontal position, so the window slides only along Y while still
            // clamped to the initial viewport.
            newPosition.X = _currentViewport.Left;
            return newPosition;
        }
    }
}
