/*
 * Limits map navigation to panning: zoom in and zoom out report as unavailable and do nothing,
 * while pan moves the current viewport. Zoom window positions are computed by ZoomMath from the
 * initial and current viewports.
 */
using System;
using System.Windows;
using DataViewControlLayering;
using GraphicTypes;

namespace MapGridControlLibrary
{
    public class MapGridZoomHelper : ZoomBaseHelper
    {
        public MapGridZoomHelper()
        {
            IsZoomOn = true;
        }

        public override bool ZoomInAvaiable { get { return false; } }
        public override bool ZoomOutAvaiable { get { return false; } }
        public override bool PanAvailable { get { return true; } }
        
#region IZoomHelper in MainAxis

        // zoom
        protected override void ApplyZoomIn()
        {

        }
        protected override void ApplyZoomOut()
        {
        }

        protected override Point ComputeZoomWindowPosition(Point anchor, SizeS size)
        {
            return ZoomMath.ComputeZoomWindowPosition(anchor, size, _initViewport, _currentViewport);
        }
        protected override Point ComputeMoveWindowPosition(Point delta)
        {
            // Each axis is shifted by the drag delta and passed to ZoomMath.AdaptWindowPos, with
            // the initial viewport's left or top as one limit and Double.MaxValue as the other.
            // The returned point holds the new left and top.
            double left = ZoomMath.AdaptWindowPos(_currentViewport.Left + delta.X, _currentViewport.Width, _initViewport.Left, Double.MaxValue);
            double bottom = ZoomMath.AdaptWindowPos(_currentViewport.Top + delta.Y, _currentViewport.Height, _initViewport.Top, Double.MaxValue);
            return new Point(left, bottom);
        }
        #endregion
    }
}
