using System.Windows;

namespace DataViewControlLayering.Zoom
{
    public class ZoomController : ZoomWithHelperController
    {
        /// <summary>
        /// Without a helper, zooming is proportional on both axes.
        /// </summary>
        public ZoomController(ZoomBaseHelper zoomHelper = null)
        {
            if(zoomHelper == null)
                _zoomHelper = new ZoomProportionalHelper();
            else
                _zoomHelper = zoomHelper;
        }
        /// <summary>
        /// Each new initial viewport resets the helper to the full view at factor 1 and routes its
        /// window changes to the view descriptor.
        /// </summary>
        protected override void ViewDescriptor_InitViewportSet()
        {
            _zoomHelper.CurrentZoomFactorX = _zoomHelper.CurrentZoomFactorY = 1;
            _zoomHelper.InitViewport = _ViewDescriptor.InitViewport;
            _zoomHelper.CurrentViewport = _ViewDescriptor.InitViewport;
            _zoomHelper.CurrentViewportChanged += ZoomHelper_CurrentViewportChanged;
        }
    }
}
