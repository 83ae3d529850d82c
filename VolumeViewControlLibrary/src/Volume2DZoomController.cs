/*
 * Connects a Volume2DViewDescriptor to a Volume2DZoomHelper. Attaching the descriptor copies its
 * viewports and sizes into the helper, and descriptor events keep the helper's render width and
 * bitmap size current. Zoom commands such as reset, centring and zooming to a rectangle are
 * forwarded to the helper. ZoomToArea reports the resulting factors and scroll offsets through the
 * zoom-changed event.
 */
using System.Windows;
using DataViewControlLayering;
using DataViewControlLayering.Zoom;

namespace VolumeViewControlLibrary
{
    /// <summary>
    /// Zoom controller for the two-dimensional volume views that keeps the zoom helper in sync with the view descriptor.
    /// </summary>
    public class Volume2DZoomController : ZoomWithHelperController
    {
        protected Volume2DZoomHelper _zoomHelperVolume;
        protected Volume2DViewDescriptor _descriptor;

        public Volume2DZoomController()
        {
            // One instance sits in both the base field and the typed field, so the base zoom logic
            // and the volume-specific calls share one state.
            _zoomHelper = _zoomHelperVolume = new Volume2DZoomHelper();
        }

        public void SetBscanDescriptor(Volume2DViewDescriptor descriptor)
        {
            // Base registration comes first, then all helper inputs are copied. The helper
            // recomputes its viewport only once the init viewport, render width and bitmap size
            // are all nonzero, so BitmapSize is the last of these inputs to arrive and can trigger
            // it.
            SetViewDescriptor((IViewDescriptorMainControl)descriptor);
            _descriptor = descriptor;
            _zoomHelperVolume.DataViewport = _descriptor.DataViewport;
            _zoomHelperVolume.InitViewport = _descriptor.InitViewport;
            _zoomHelperVolume.CurrentViewport = _descriptor.CurrentViewport;
            _zoomHelperVolume.RenderBitmapWidth = _descriptor.RenderBitmapWidth;
            _zoomHelperVolume.BitmapSize = _descriptor.BitmapSize;
            _zoomHelperVolume.CurrentViewportChanged += ZoomHelper_CurrentViewportChanged;
            _descriptor.RenderSizeChanged += Descriptor_RenderSizeChanged;
            _descriptor.BitmapSizeChanged += Descriptor_BitmapSizeChanged;
        }

        /// <summary>
        /// Re-reads both viewports, since the descriptor's InitViewport changes with its data
        /// viewport, bitmap width and fit mode.
        /// </summary>
        protected override void ViewDescriptor_InitViewportSet()
        {
            _zoomHelperVolume.DataViewport = _descriptor.DataViewport;
            _zoomHelperVolume.InitViewport = _descriptor.InitViewport;
        }

        private void Descriptor_RenderSizeChanged()
        {
            _zoomHelperVolume.RenderBitmapWidth = _descriptor.RenderBitmapWidth;
        }

        private void Descriptor_BitmapSizeChanged()
        {
            _zoomHelperVolume.BitmapSize = _descriptor.BitmapSize;
        }

        public void SetViewportCenter(float center)
        {
            _zoomHelperVolume.SetViewportCenterX(center);
        }

        public override void Dispose()
        {
            base.Dispose();
            // Null when no descriptor was attached, in which case there is nothing to unsubscribe.
            if (_descriptor != null)
            {
                _descriptor.RenderSizeChanged -= Descriptor_RenderSizeChanged;
                _descriptor.BitmapSizeChanged -= Descriptor_BitmapSizeChanged;
            }
        }

        /// <summary>
        /// Requires SetBscanDescriptor to have been called first, since _descriptor is read here.
        /// </summary>
        public void ResetZoom()
        {
            _zoomHelperVolume.SetToFullSize();
            _zoomHelperVolume.SetViewportCenterX(_descriptor.DataViewport.CenterX);
        }

        public void ZoomToArea(Rect area)
        {
            // The rectangle is turned into a size and a centre: (10, 20, 40, 30) gives a 40x30
            // area centred at (30, 35).
            _zoomHelperVolume.SetViewSizeAndCenter(area.Width, area.Height, area.Left + area.Width / 2d, area.Top + area.Height / 2d);
            OnZoomChangedEvent(_zoomHelperVolume.CurrentZoomFactorX, _zoomHelperVolume.CurrentZoomFactorY,
                               _zoomHelperVolume.CurrentScrollX, _zoomHelperVolume.CurrentScrollY);
        }
    }
}
