/*
 * Builds a map grid control from six layers and forwards colour, limit, data, cursor and area
 * settings to them through setters and methods. InitZoom and RegisterLayersEvents use _MouseLayer
 * and _CursorsLayer, which are assigned only in InitLayers, so the layers must exist before the
 * constructor reaches them. InitDescriptor must also run before InitZoom, because the zoom
 * controller takes _Descriptor. Right-button mouse input from the mouse layer drives panning
 * through the ZoomController, and left-button and move input goes straight to the cursors layer's
 * commands. Cursor moves reported by the cursors layer are re-raised as
 * CursorPositionChangedEvent, and each stepping method pans the view afterwards to keep the cursor
 * visible.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using DataViewControlLayering;
using VisualControlElements;
using VisualisationControlBase;
using DataViewControlLayering.Zoom;
using WPFShared;

namespace MapGridControlLibrary
{
    public class MapGridController : Layered2DControlController
    {
        protected MapGridViewModel _ViewModel;
        protected MapGridGridLayer _GridLayer;
        protected MapGridCursorsLayer _CursorsLayer;
        protected MapGridRulesLayer _RulesLayer;
        protected MapGridLimitLayer _LimitLayer;
        protected MapDataPositionsLayer _DataLayer;
        protected MouseCatchingLayer _MouseLayer;

        /// <summary>
        /// Width of the viewport in world units; the height is derived from the bitmap's aspect
        /// ratio whenever the bitmap size changes.
        /// </summary>
        protected int _viewportWidth;
        protected ViewDescriptor _Descriptor;
        protected ZoomController _ZoomController;

        // To be Raised
        public event Action<int, int> CursorPositionChangedEvent;

        public MapGridController(int viewportWidth) : base()
        {
            ControllerName = "MapGrid";
            Initialize();
            InitDescriptor(viewportWidth);
            InitZoom();
            RegisterLayersEvents();
        }

        protected override VisualisationControlBaseVM InitViewModel()
        {
            _ViewModel = new MapGridViewModel();
            _ViewModel.SizeChangedCommand = SizeChangedCommand;
            _ViewModel.SetSizeOnLoadedCommand = SetSizeOnLoadedCommand;
            return _ViewModel;
        }

        protected override List<ViewControlLayer> InitLayers()
        {
            _GridLayer = new MapGridGridLayer();
            _CursorsLayer = new MapGridCursorsLayer();
            _RulesLayer = new MapGridRulesLayer();
            _RulesLayer.RulesColor = Colors.Black;
            _LimitLayer = new MapGridLimitLayer();
            _DataLayer = new MapDataPositionsLayer();
            _MouseLayer = new MouseCatchingLayer();
            return new List<ViewControlLayer>
            {
                _GridLayer,
                _CursorsLayer,
                _RulesLayer,
                _LimitLayer,
                _DataLayer,
                _MouseLayer
            };
        }

        protected override void InitializeRenderers(string controllerName="")
        {
        }

        protected void InitDescriptor(int viewportWidth)
        {
            _viewportWidth = viewportWidth;
            // The same descriptor is stored both in the base ViewDescriptor property and in the
            // local field used for zoom and size handling.
            ViewDescriptor = _Descriptor = new ViewDescriptor();
            _Descriptor.BitmapSizeChanged += Descriptor_BitmapSizeChanged;
        }

        void Descriptor_BitmapSizeChanged()
        {
            // Example: an 800 by 600 bitmap with a viewport width of 40 gives hV = 600 * 40 / 800
            // = 30.
            int wBmp = (int)_Descriptor.BitmapSize.Width;
            int hBmp = (int)_Descriptor.BitmapSize.Height;
            // The cast to double comes before the multiply, so the ratio is not truncated by
            // integer division.
            double hV = (double)hBmp * _viewportWidth / wBmp;
            // A zero initial width marks the first size event, which creates a viewport at the
            // origin. Later events keep the current top-left corner and reset the size to
            // _viewportWidth by hV.
            if (_Descriptor.InitViewport.Width == 0)
            {
                _Descriptor.InitViewport = new Viewport(new Point(0.0, 0.0), new Size(_viewportWidth, hV));
            }
            else
            {
                var v = _Descriptor.CurrentViewport;
                v.BottomRight = v.TopLeft + new Vector(_viewportWidth, hV);
                _Descriptor.CurrentViewport = v;
            }
        }

        protected void InitZoom()
        {
            // The zoom controller needs the descriptor before any mouse command can move the zoom
            // window.
            _ZoomController = new ZoomController(new MapGridZoomHelper());
            _ZoomController.SetViewDescriptor(_Descriptor);
            _MouseLayer.MouseDownRightCommand = new RelayCommand<Tuple<Point, Point>>(ZoomMouseDownRight);
            _MouseLayer.MouseUpRightCommand = new RelayCommand<Tuple<Point, Point>>(ZoomMouseUpCommand);
            _MouseLayer.MouseMovePressedRightButtonCommand =
                new RelayCommand<Tuple<Point, Point>>(ZoomMouseMovePressedRightButton);
        }

        /// <summary>
        /// Built once from embedded resource bytes and reused for each right-button press.
        /// </summary>
        private readonly Cursor _grabbinghand = new Cursor(new System.IO.MemoryStream(DataViewControlLayering.Resources.grabbing));
        protected void ZoomMouseDownRight(Tuple<Point, Point> p)
        {
            // The grabbing cursor appears only when panning is possible, while mouse-up always
            // restores the arrow.
            if (_ZoomController.PanAvailable())
            {
                _ViewModel.CurrentCursor = _grabbinghand;
            }
        }
        protected void ZoomMouseUpCommand(Tuple<Point, Point> point)
        {
            _ViewModel.CurrentCursor = Cursors.Arrow;
        }
        protected void ZoomMouseMovePressedRightButton(Tuple<Point, Point> p)
        {
            // Passes the tuple's second point unchanged to the zoom controller to move the visible
            // window.
            _ZoomController.MoveZoomWindow(p.Item2);
        }

        protected void RegisterLayersEvents()
        {
            _CursorsLayer.CursorChanged += Layer_CursorChanged;
            _CursorsLayer.CursorMovedEvent += _CursorsLayer_CursorMovedEvent;
            // The mouse layer receives the cursors layer's own command objects, so left-button and
            // move events reach the cursors layer's handlers directly.
            _MouseLayer.MouseMoveCommand = _CursorsLayer.MouseMoveCommand;
            _MouseLayer.MouseDownLeftCommand = _CursorsLayer.MouseDownLeftCommand;
            _MouseLayer.MouseUpLeftCommand = _CursorsLayer.MouseUpLeftCommand;
            _MouseLayer.MouseMovePressedLeftButtonCommand = _CursorsLayer.MouseMovePressedLeftCommand;
        }

        void Layer_CursorChanged(Cursor obj)
        {
            // Forwards the pointer shape chosen by the cursors layer's hit tests to the view
            // model.
            _ViewModel.CurrentCursor = obj;
        }

        void _CursorsLayer_CursorMovedEvent(int x, int y)
        {
            // The null-conditional call means nothing happens when no one subscribes.
            CursorPositionChangedEvent?.Invoke(x, y);
        }

        public override void Dispose()
        {
            _MouseLayer?.Dispose();
            // Unsubscribes the controller's handlers before disposing the cursors layer.
            if (_CursorsLayer != null)
            {
                _CursorsLayer.CursorChanged -= Layer_CursorChanged;
                _CursorsLayer.CursorMovedEvent -= _CursorsLayer_CursorMovedEvent;
                _CursorsLayer.Dispose();
            }
        }

        public Color BackgroundColor
        {
            set
            {
                // Each assignment wraps the colour in a new SolidColorBrush.
                _ViewModel.BackColor = new SolidColorBrush(value);
            }
        }

        public Color RuleColor
        {
            set
            {
                _RulesLayer.RulesColor = value;
            }
        }

        public int LimitX
        {
            set
            {
                _LimitLayer.LimitX = value;
            }
        }

        public int LimitY
        {
            set
            {
                _LimitLayer.LimitY = value;
            }
        }

        public void SetDataPositions(List<MapDataPositionItem> list)
        {
            // Passing the list to the data layer triggers its update and redraw of the squares.
            _DataLayer.Positions = list;
        }

        public CursorModeEnum CursorMode
        {
            set
            {
                _CursorsLayer.CursorMode = value;
            }
        }

        /// <summary>
        /// Every cursor move here is followed by SetZoomToCursor, so the view pans when the cursor
        /// leaves the visible bitmap.
        /// </summary>
        public void SetCursorPosition(int x, int y)
        {
            _CursorsLayer.SetPosition(x, y);
            SetZoomToCursor();
        }

        public void IncrementCursorPositionX()
        {
            _CursorsLayer.IncrementPositionX();
            SetZoomToCursor();
        }

        public void DecrementCursorPositionX()
        {
            _CursorsLayer.DecrementPositionX();
            SetZoomToCursor();
        }

        public void IncrementCursorPositionY()
        {
            _CursorsLayer.IncrementPositionY();
            SetZoomToCursor();
        }

        public void DecrementCursorPositionY()
        {
            _CursorsLayer.DecrementPositionY();
            SetZoomToCursor();
        }

        protected void SetZoomToCursor()
        {
            // The delta is zero while the cursor lies inside the bitmap, and the zoom controller
            // is then given a zero move.
            var delta = _CursorsLayer.ComputeNeededPanDelta();
            _ZoomController.MoveZoomWindow(delta);
        }

        /// <summary>
        /// Area changes, unlike cursor moves, do not call SetZoomToCursor, so the view is not
        /// panned to follow the area.
        /// </summary>
        public void SetCursorArea(int left, int right, int top, int bottom)
        {
            _CursorsLayer.Area = new AreaShape() { Left = left, Right = right, Top = top, Bottom = bottom };
        }

        public void MoveCursorAreaLeft()
        {
            _CursorsLayer.MoveAreaLeft();
        }

        public void MoveCursorAreaRight()
        {
            _CursorsLayer.MoveAreaRight();
        }

        public void MoveCursorAreaTop()
        {
            _CursorsLayer.MoveAreaTop();
        }

        public void MoveCursorAreaBottom()
        {
            _CursorsLayer.MoveAreaBottom();
        }

    }
}
