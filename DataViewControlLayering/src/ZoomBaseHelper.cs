/*
 * Holds the zoom state for one view: the initial viewport, the current window and a zoom factor
 * per axis, where factor 1 means the whole initial viewport. Subclasses decide which factors a
 * step changes and how the window may move. The base class turns the factors into a window size
 * and positions that window around an anchor or by a scroll offset. It clamps the window into the
 * initial viewport and raises CurrentViewportChanged only when the window really changes.
 * InitViewport and CurrentViewport must be set before any zoom, pan or scroll call, since every
 * computation reads them.
 */
using System;
using System.Windows;
using GraphicTypes;

namespace DataViewControlLayering
{
    public abstract class ZoomBaseHelper
    {
        protected Viewport _initViewport;
        protected Viewport _currentViewport;
        /// <summary>
        /// Factors grow and shrink additively by _zoomStep, so with the defaults zooming in goes
        /// from 1 to 5 in 16 steps.
        /// </summary>
        protected float _MaxZoomFactor = 5;
        protected float _zoomStep = 0.25f;
        protected float _currentZoomFactorX = 1;
        protected float _currentZoomFactorY = 1;
        protected bool _isZoomOn = false;
        /// <summary>
        /// Taken around the position computation and bounds update of the anchor and scroll paths;
        /// panning and factor changes do not take it.
        /// </summary>
        protected object WindowLocker = new object();

        public abstract bool ZoomInAvaiable { get; }
        public abstract bool ZoomOutAvaiable { get; }
        public abstract bool PanAvailable { get; }

        protected abstract Point ComputeZoomWindowPosition(Point anchor, SizeS size);
        protected abstract void ApplyZoomIn();
        protected abstract void ApplyZoomOut();
        protected abstract Point ComputeMoveWindowPosition(Point delta); 

        public event Action<Viewport> CurrentViewportChanged;
        protected void OnCurrentViewportChanged()
        {
            CurrentViewportChanged?.Invoke(_currentViewport);
        }

        /// <summary>
        /// Raises no event when Equals reports the new window as equal, so repeated clamped moves
        /// at an edge stay silent.
        /// </summary>
        protected void SetNewWindowBounds(Viewport newBounds)
        {
            if (_currentViewport.Equals(newBounds)) return;
            _currentViewport = newBounds;
            OnCurrentViewportChanged();
        }
        #region Accessors
        public virtual Viewport InitViewport { set => _initViewport = value; }
        public virtual Viewport CurrentViewport { set => _currentViewport = value; }

        public Viewport CurrentWindow => _currentViewport;
        public float MaxZoomFactor { set => _MaxZoomFactor = value; }
        public float CurrentZoomFactorX 
        { 
            get => _currentZoomFactorX; 
            set => _currentZoomFactorX = value; 
        }
        public float CurrentZoomFactorY 
        { 
            get => _currentZoomFactorY; 
            set => _currentZoomFactorY = value; 
        }
        public string ZoomFactor_pc => $"{_currentZoomFactorX:P2}, {_currentZoomFactorY:P2}";
      
        /// <summary>
        /// Offset of the window centre from the initial centre, measured in initial widths. An
        /// initial range of 0 to 100 and a current range of 50 to 100 give (75 - 50) / 100 = 0.25,
        /// the same measure ZoomX accepts.
        /// </summary>
        public float CurrentScrollX => (float)((_currentViewport.CenterX - _initViewport.CenterX) / _initViewport.Width);
        public float CurrentScrollY => (float)((_currentViewport.CenterY - _initViewport.CenterY) / _initViewport.Height);
        /// <summary>
        /// Every availability flag requires this, so turning zoom off blocks zooming, panning and
        /// SetToFullSize. The factor reset does not move the current window.
        /// </summary>
        public bool IsZoomOn
        {
            get => _isZoomOn;
            set
            {
                _isZoomOn = value;
                if (!value)
                {
                    _currentZoomFactorX = 1;
                    _currentZoomFactorY = 1;
                }
            }
        }
        protected bool ZoomInXAvailable => _isZoomOn && _currentZoomFactorX < _MaxZoomFactor;
        protected bool ZoomInYAvailable => _isZoomOn && _currentZoomFactorY < _MaxZoomFactor;
        protected bool ZoomOutXAvailable => _isZoomOn && _currentZoomFactorX > 1;
        protected bool ZoomOutYAvailable => _isZoomOn && _currentZoomFactorY > 1;

        /// <summary>
        /// Initial size divided by each factor; a width of 100 at factor 1.25 gives 80.
        /// </summary>
        protected virtual SizeS CurrentZoomWindowSize =>
            new SizeS(_initViewport.Width / _currentZoomFactorX, _initViewport.Height / _currentZoomFactorY);

        #endregion

        protected static class ZoomMath
        {
            /// <summary>
            /// Clamps a window start so the window stays between min and max: the lower bound
            /// applies first, then the upper bound overrides it. With min 0, max 100 and size 40, a
            /// start of 80 becomes 60 and a start of -10 becomes 0. A window larger than the range
            /// ends at max - size, which is below min. A negative size uses mirrored comparisons.
            /// </summary>
            public static double AdaptWindowPos(double start, double newSize, double min, double max)
            {
                if (newSize > 0)
                {
                    var pos = Math.Max(min, start);
                    if (pos + newSize > max)
                        pos = max - newSize;
                    return pos;
                }
                else // newSize <= 0
                {
                    var pos = Math.Min(min, start);
                    if (pos + newSize < max)
                        pos = max - newSize;
                    return pos;
                }
            }

            /// <summary>
            /// Places the new window so the anchor keeps its relative position within it. For an
            /// old window of 0 to 100, anchor 25 and new size 50, dp is 12.5 and the start is 12.5,
            /// so 25 stays a quarter of the way in before clamping.
            /// </summary>
            public static double PositionOfZoomWindow1D(double point, double min, double max, double oldOffset, double oldSize, double newSize)
            {
                var dp = (point - oldOffset) * newSize / oldSize;
                return AdaptWindowPos(point - dp, newSize, min, max);
            }

            public static Point ComputeZoomWindowPosition(Point anchor, SizeS size, Viewport initView, Viewport currentView)
            {
                var x = PositionOfZoomWindow1D(anchor.X, initView.Left, initView.Right, currentView.Left, currentView.Width, size.Width);
                var y = PositionOfZoomWindow1D(anchor.Y, initView.Top, initView.Bottom, currentView.Top, currentView.Height, size.Height);
                return new Point(x, y);
            }


            public static Point ComputeMoveWindowPosition(Point delta, Viewport initView, Viewport currentView, SizeS newSize)
            {
                var x = AdaptWindowPos(currentView.Left + delta.X, newSize.Width, initView.Left, initView.Right);
                var y = AdaptWindowPos(currentView.Top + delta.Y, newSize.Height, initView.Top, initView.Bottom);
                return new Point(x, y);
            }
        }
        protected void ZoomAroundPoint(Point anchorPoint)
        {
            var newSize = CurrentZoomWindowSize;

            lock (WindowLocker)
            {
                var newPoint = ComputeZoomWindowPosition(anchorPoint, newSize);
                SetNewWindowBounds(new Viewport(newPoint, newSize));
            }
        }

        public void Zoom(Point p)
        {
            ZoomAroundPoint(p);
        }
        public void ZoomIn()
        {
            ZoomIn(_currentViewport.CenterPoint);
        }
        /// <summary>
        /// Returns false and changes nothing when the step is not available. The factor is raised
        /// before positioning because the new size is derived from it.
        /// </summary>
        public bool ZoomIn(Point p)
        {
            if (!ZoomInAvaiable) 
                return false;
            ApplyZoomIn();
            ZoomAroundPoint(p);
            return true;
        }
        public void ZoomOut()
        {
            ZoomOut(_currentViewport.CenterPoint);
        }
        public bool ZoomOut(Point p)
        {
            if (!ZoomOutAvaiable) 
                return false;
            ApplyZoomOut();
            ZoomAroundPoint(p);
            return true;
        }

        /// <summary>
        /// Keeps the current size; the subclass decides the new position and which axes may move.
        /// </summary>
        public bool MoveZoomedWindow(Point delta)
        {
            if (!PanAvailable) return false;

            var newPosition = ComputeMoveWindowPosition(delta);
            SetNewWindowBounds(new Viewport(newPosition, _currentViewport.Size));
            return true;
        }

        /// <summary>
        /// Does nothing when zooming out is unavailable. Resetting both factors gives the window
        /// the initial size, and with positive sizes the clamp then forces its start to the initial
        /// start.
        /// </summary>
        public void SetToFullSize()
        {
            if(!ZoomOutAvaiable) return;
            _currentZoomFactorX = 1;
            _currentZoomFactorY = 1;
            ZoomAroundPoint(_currentViewport.CenterPoint);
        }
        /// <summary>
        /// The size uses both factors, so the height follows the Y factor too, while the top edge
        /// is kept from the current window.
        /// </summary>
        public void ZoomX(float scrollX)
        {
            var newSize = CurrentZoomWindowSize;
            lock (WindowLocker)
            {
                var left = ZoomMath.AdaptWindowPos(_initViewport.CenterX + scrollX * _initViewport.Width - newSize.Width / 2, newSize.Width, _initViewport.Left, _initViewport.Right);
                var top = _currentViewport.Top;
                SetNewWindowBounds(new Viewport(new Point(left, top), newSize));
            }
        }
        public void ZoomY(float scrollY)
        {
            var newSize = CurrentZoomWindowSize;
            lock (WindowLocker)
            {
                var top = ZoomMath.AdaptWindowPos(_initViewport.CenterY + scrollY * _initViewport.Height - newSize.Height/2, newSize.Height, _initViewport.Top, _initViewport.Bottom);
                var left = _currentViewport.Left;
                SetNewWindowBounds(new Viewport(new Point(left, top), newSize ));
            }
        }
    }
}
