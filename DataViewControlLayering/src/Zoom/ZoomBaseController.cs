/*
 * Connects zoom logic to a view descriptor. Once SetViewDescriptor is called, the base controller
 * listens to the descriptor's InitViewportSet and pushes each new window into the descriptor's
 * CurrentViewport. The helper-based controller passes zoom and pan commands to a ZoomBaseHelper,
 * which computes the window. It raises ZoomChangedEvent or ZoomMovedEvent only when the helper
 * reports that the step was allowed. SetViewDescriptor has to run before the initial viewport is
 * set, or the reset handler never fires.
 */
using System;
using System.Windows;

namespace DataViewControlLayering.Zoom
{
    public abstract class ZoomBaseController : IDisposable, IMouseZoomController
    {
        #region Variables
        protected IViewDescriptorMainControl _ViewDescriptor;
        #endregion

        protected abstract void ViewDescriptor_InitViewportSet();
        public abstract bool PanAvailable();
        public abstract void MouseWheelReaction(Tuple<Point, double> args);
        public abstract void MoveZoomWindow(Point p);

        #region Accessors
        /// <summary>
        /// Dispose later removes this same subscription from the stored descriptor.
        /// </summary>
        public void SetViewDescriptor(IViewDescriptorMainControl vd)
        {
            _ViewDescriptor = vd;
            _ViewDescriptor.InitViewportSet += ViewDescriptor_InitViewportSet;
        }

        /// <summary>
        /// Matches the helper's CurrentViewportChanged signature, so each window the helper accepts
        /// becomes the descriptor's current viewport.
        /// </summary>
        protected void ZoomHelper_CurrentViewportChanged(Viewport vp)
        {
            SetCurrentWindow(vp);
        }

        public event Action<float, float, float, float> ZoomChangedEvent;
        protected void OnZoomChangedEvent(float zoomFactorX, float zoomFactorY, float scrollX, float scrollY)
        {
            ZoomChangedEvent?.Invoke(zoomFactorX, zoomFactorY, scrollX, scrollY);
        }

        public event Action<float, float> ZoomMovedEvent;
        protected void OnZoomMovedEvent(float scrollX, float scrollY)
        {
            ZoomMovedEvent?.Invoke(scrollX, scrollY);
        }

        protected void SetCurrentWindow(Viewport window)
        {
            _ViewDescriptor.CurrentViewport = window;
        }
        #endregion

        #region IDisposable Members
        public virtual void Dispose()
        {
            if (_ViewDescriptor != null)
            {
                _ViewDescriptor.InitViewportSet -= ViewDescriptor_InitViewportSet;
            }
        }
        #endregion

    }

    public abstract class ZoomWithHelperController : ZoomBaseController
    {
        protected ZoomBaseHelper _zoomHelper;

        /// <summary>
        /// Write-only. Switching zoom off makes the helper reset both factors to 1 but leaves its
        /// current window where it is. If no helper exists yet, the value is ignored.
        /// </summary>
        public bool IsZoomOn
        {
            set 
            { 
                if (_zoomHelper != null)
                {
                    _zoomHelper.IsZoomOn = value;
                }
            } 
        }
        public float MaxZoomFactor { set => _zoomHelper.MaxZoomFactor = value; }

        public bool ZoomInAvailable() => _zoomHelper != null && _zoomHelper.ZoomInAvaiable;
        public bool ZoomOutAvailable() => _zoomHelper != null && _zoomHelper.ZoomOutAvaiable;
        public override bool PanAvailable() => _zoomHelper != null && _zoomHelper.PanAvailable;

        public void ZoomIn()
        {
            _zoomHelper?.ZoomIn();
        }

        public void ZoomOut()
        {
            _zoomHelper.ZoomOut();
        }

        public void ZoomToFullSize()
        {
            _zoomHelper.SetToFullSize();
        }
        /// <summary>
        /// Sets the factor, then places the window so its centre sits scroll initial widths away
        /// from the initial centre. For an initial range of 0 to 100, factor 2 and scroll 0.25 give
        /// a width of 50 and a left edge of 50.
        /// </summary>
        public void SetZoomX(float zoomFactor, float scroll)
        {
            _zoomHelper.CurrentZoomFactorX = zoomFactor;
            _zoomHelper.ZoomX(scroll);
        }
        public void SetZoomY(float zoomFactor, float scroll)
        {
            _zoomHelper.CurrentZoomFactorY = zoomFactor;
            _zoomHelper.ZoomY(scroll);
        }

        public void MoveZoomX(float scroll)
        {
            _zoomHelper.ZoomX(scroll);
        }
        public void MoveZoomY(float scroll)
        {
            _zoomHelper.ZoomY(scroll);
        }

        /// <summary>
        /// A positive delta zooms in and a zero or negative delta zooms out, around the anchor. The
        /// event fires only when the helper allowed the step, and it carries the new factors and
        /// scroll offsets.
        /// </summary>
        public override void MouseWheelReaction(Tuple<Point, double> arg)
        {
            var zoomFactor = arg.Item2;
            Point anchorPoint = arg.Item1;
            var doZoom = false;
            if (zoomFactor > 0)
            {
                doZoom = _zoomHelper.ZoomIn(anchorPoint);
            }
            else
            {
                doZoom = _zoomHelper.ZoomOut(anchorPoint);
            }

            if(doZoom)
                OnZoomChangedEvent(_zoomHelper.CurrentZoomFactorX, _zoomHelper.CurrentZoomFactorY,  _zoomHelper.CurrentScrollX, _zoomHelper.CurrentScrollY);
        }

        /// <summary>
        /// Fires ZoomMovedEvent only if panning was available; the helper keeps the moved window
        /// inside the initial viewport.
        /// </summary>
        public override void MoveZoomWindow(Point v)
        {
            if(_zoomHelper.MoveZoomedWindow(v))
                OnZoomMovedEvent(_zoomHelper.CurrentScrollX, _zoomHelper.CurrentScrollY);
        }
    }
}
