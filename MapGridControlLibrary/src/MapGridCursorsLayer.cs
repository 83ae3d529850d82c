/*
 * Draws an interactive grid cursor that, by mode, shows crosshair lines, a one-cell row or column
 * band, or an area rectangle. The cursor is kept as integer world coordinates in _positionX and
 * _positionY. During a left-button drag a pixel position, _positionMoved, is drawn instead and
 * converted back to the nearest cell on release. Each state change calls Update(false); Recompute
 * rebuilds the line and rectangle lists and the pixel hit rectangles, and UpdateViewModel pushes
 * both lists to their sub view models. The hit rectangles from the last Recompute set the pointer
 * shape on mouse move and decide on mouse down whether a line is grabbed or the cursor jumps to
 * the click. Click and drag moves raise CursorMovedEvent, while the public position setters do
 * not.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using DataViewControlLayering;
using DataViewControlsDrawingLayers;
using VisualControlElements;
using WPFShared;

namespace MapGridControlLibrary
{
    /// <summary>
    /// Bounds are in world cell units; the move methods shift both opposite edges together, so the
    /// area keeps its width and height.
    /// </summary>
    public class AreaShape
    {
        public int Left;
        public int Right;
        public int Top;
        public int Bottom;
    }

    public class MapGridCursorsLayer : InteractiveObjectLayer
    {
        protected LinesSetVM _LinesViewModel;
        protected RectangleSetVM _RectanglesViewModel;
        protected List<LineDO> _Lines;
        protected List<RectangleDO> _Rectangles;

        protected Brush _LineColor = Brushes.Black;
        protected Brush _BorderColor = Brushes.Black;
        /// <summary>
        /// Alpha 85 out of 255 gives a light grey fill at about one-third opacity, so the grid
        /// stays visible under bands and areas.
        /// </summary>
        protected Brush _FillColor = new SolidColorBrush(Color.FromArgb(85, 211, 211, 211));

        protected CursorModeEnum _cursorMode;
        protected int _positionX;
        protected int _positionY;

        protected AreaShape _area;
        // hit areas
        Rect _hitAreaV, _hitAreaH;
        // dragging management
        protected enum SelectedPart { None, All, Vertical, Horizontal };

        /// <summary>
        /// Set on mouse down over a line and reset on mouse up; while it is not None, Recompute
        /// centres the cursor on _positionMoved instead of the stored cell.
        /// </summary>
        protected SelectedPart _selected;
        protected Point _positionMoved;
        public event Action<int, int> CursorMovedEvent;

        public MapGridCursorsLayer()
            : base()
        {
            _LinesViewModel = new LinesSetVM();
            _RectanglesViewModel = new RectangleSetVM();
            _Lines = new List<LineDO>();
            _Rectangles = new List<RectangleDO>();
            _positionX = 1;
            _positionY = 1;
            _area = new AreaShape() { Left = 0, Right = 0, Top = 0, Bottom = 0 };
            InitMouseReactionHandlers();
        }

        public override void InitViewModel(ViewModelBase vm)
        {
            // The host view model must implement both interfaces; the first one missing raises an
            // exception.
            IMapLineCursorViewModel lineCursorViewModel = vm as IMapLineCursorViewModel;
            if (lineCursorViewModel != null)
            {
                lineCursorViewModel.LineCursorViewModel = _LinesViewModel;
            }
            else
            {
                throw new Exception("ViewModel does not contain a subviewmodel for the lines layer");
            }
            IMapAreaCursorViewModel areaCursorViewModel = vm as IMapAreaCursorViewModel;
            if (areaCursorViewModel != null)
            {
                areaCursorViewModel.AreaCursorViewModel = _RectanglesViewModel;
            }
            else
            {
                throw new Exception("ViewModel does not contain a subviewmodel for the area layer");
            }
        }

        protected LineDO CreateLine(Point from, Point to)
        {
            LineDO line = new LineDO();
            line.Visibility = Visibility.Visible;
            line.Color = _LineColor;
            line.Thickness = 1.5;
            line.From = from;
            line.To = to;
            return line;
        }

        /// <summary>
        /// from is the top-left corner and to the bottom-right; a to point left of or above from
        /// gives a negative width or height.
        /// </summary>
        protected RectangleDO CreateRectangle(Point from, Point to)
        {
            RectangleDO line = new RectangleDO();
            line.Visibility = Visibility.Visible;
            line.Color = _BorderColor;
            line.Thickness = 1.0;
            line.FillColor = _FillColor;
            line.Pos = from;
            line.Width = to.X - from.X;
            line.Height = to.Y - from.Y;
            return line;
        }

        public CursorModeEnum CursorMode
        {
            set
            {
                // Update runs only on an actual mode change.
                if (_cursorMode != value)
                {
                    _cursorMode = value;
                    Update(false);
                }
            }
        }

        public void SetPosition(int x, int y)
        {
            // Setting the current position again skips the update.
            if (_positionX == x && _positionY == y)
            {
                return;
            }
            _positionX = x;
            _positionY = y;
            Update(false);
        }

        public void IncrementPositionX()
        {
            // No bounds are checked here, and no CursorMovedEvent is raised.
            _positionX++;
            Update(false);
        }

        public void DecrementPositionX()
        {
            _positionX--;
            Update(false);
        }

        public void IncrementPositionY()
        {
            _positionY++;
            Update(false);
        }

        public void DecrementPositionY()
        {
            _positionY--;
            Update(false);
        }

        public AreaShape Area
        {
            set
            {
                // This is a reference comparison, so assigning the same AreaShape instance again
                // after editing its fields does not trigger an update.
                if (_area != value)
                {
                    _area = value;
                    Update(false);
                }
            }
        }

        public void MoveAreaLeft()
        {
            // Only a Left of exactly 1 blocks the move, e.g. Left 3 and Right 6 become 2 and 5,
            // while Left 1 stays put.
            if (_area.Left == 1)
            {
                return;
            }
            _area.Left--;
            _area.Right--;
            Update(false);
        }

        public void MoveAreaRight()
        {
            // No upper limit is checked for moves right or down.
            _area.Left++;
            _area.Right++;
            Update(false);
        }

        public void MoveAreaTop()
        {
            if (_area.Top == 1)
            {
                return;
            }
            _area.Top--;
            _area.Bottom--;
            Update(false);
        }

        public void MoveAreaBottom()
        {
            _area.Top++;
            _area.Bottom++;
            Update(false);
        }

        protected override void Recompute(bool isFull)
        {
            // regenerating the lines
            if (_View == null)
            {
                return;
            }
            // w and h are the bitmap size in pixels, and the cursor lines span the whole width or
            // height.
            var w = (int)_View.BitmapSize.Width;
            var h = (int)_View.BitmapSize.Height;
            // compute line dos of the horiz and vert lines
            Point pc = (_selected != SelectedPart.None) ? _positionMoved : 
                ConvertPositionWorld2Pixel(new Point(_positionX, _positionY));
            // The cursor centre pc, set just above, is the drag pixel while a line is held,
            // otherwise the stored cell converted to pixels.
            var halfCell = ConvertDistanceWorld2Pixel(new Point(0.5, 0.5));
            // Averaging the half-cell lengths gives half a cell, e.g. 8 px per unit gives size 4,
            // so bands reach 4 px either side of the centre and are one cell thick.
            var size = (halfCell.X + halfCell.Y) / 2.0;
            // Area corners are widened by size below, so the integer bounds are inclusive, e.g.
            // Left 2 and Right 4 at 8 px per unit from origin 0 give pixels 12 to 36, three cells.
            Point p1 = ConvertPositionWorld2Pixel(new Point(_area.Left, _area.Top));
            Point p2 = ConvertPositionWorld2Pixel(new Point(_area.Right, _area.Bottom));
            // The lists are cleared before the switch, so an unlisted mode returns with nothing
            // drawn and the hit rectangles kept from the previous call.
            _Lines.Clear();
            _Rectangles.Clear();
            switch (_cursorMode)
            {
                default:
                    return;
                case CursorModeEnum.VLineHLine:
                    _Lines.Add(CreateLine(new Point(0, pc.Y), new Point(w, pc.Y)));
                    _Lines.Add(CreateLine(new Point(pc.X, 0), new Point(pc.X, h)));
                    ComputeVerticalHitArea(pc.X);
                    ComputeHorizontalHitArea(pc.Y);
                    break;
                case CursorModeEnum.VlineHArea:
                    // The band is a one-cell-tall row spanning the bitmap with half a cell extra
                    // at each end; only the vertical line can be grabbed.
                    var p21 = new Point(0 - size, pc.Y - size);
                    var p22 = new Point(w + size, pc.Y + size);
                    _Rectangles.Add(CreateRectangle(p21, p22));
                    _Lines.Add(CreateLine(new Point(pc.X, 0), new Point(pc.X, h)));
                    ComputeVerticalHitArea(pc.X);
                    // Clearing the horizontal hit rectangle stops the row band from being grabbed
                    // or changing the pointer shape.
                    _hitAreaH = EmptyHitArea();
                    break;
                case CursorModeEnum.VAreaHLine:
                    // The column band mirrors the row band, with only the horizontal line
                    // draggable.
                    var p11 = new Point(pc.X - size, 0 - size);
                    var p12 = new Point(pc.X + size, h + size);
                    _Rectangles.Add(CreateRectangle(p11, p12));
                    _Lines.Add(CreateLine(new Point(0, pc.Y), new Point(w, pc.Y)));
                    ComputeHorizontalHitArea(pc.Y);
                    _hitAreaV = EmptyHitArea();
                    break;
                case CursorModeEnum.BLineBArea:
                    // The area rectangle is drawn together with both lines, and both lines stay
                    // grabbable.
                    var prx = new Point(p1.X - size, p1.Y - size);
                    var p2r = new Point(p2.X + size, p2.Y + size);
                    _Rectangles.Add(CreateRectangle(prx, p2r));
                    _Lines.Add(CreateLine(new Point(0, pc.Y), new Point(w, pc.Y)));
                    _Lines.Add(CreateLine(new Point(pc.X, 0), new Point(pc.X, h)));
                    ComputeVerticalHitArea(pc.X);
                    ComputeHorizontalHitArea(pc.Y);
                    break;
            }
        }

        protected override void UpdateViewModel(bool isFull)
        {
            // The same list instances are passed on every update, refilled in place by Recompute.
            _LinesViewModel.SetLinesList(_Lines);
            _RectanglesViewModel.SetRectanglesList(_Rectangles);
        }

        protected void InitMouseReactionHandlers()
        {
            // These commands are the ones the controller assigns to the mouse layer.
            _MouseMoveCommand =
                new RelayCommand<Tuple<Point, Point>>(MouseMoveCommandHandler);
            _MouseDownLeftCommand =
                new RelayCommand<Tuple<Point, Point>>(MouseLeftDownCommandHandler);

            _MouseUpLeftCommand =
                new RelayCommand<Tuple<Point, Point>>(MouseLeftUpCommandHandler);
            _MouseMovePressedLeftCommand =
                new RelayCommand<Tuple<Point, Point>>(MouseMoveLeftPressedHanler);
        }

        protected void ComputeVerticalHitArea(double x)
        {
            double h = _View.BitmapSize.Height;
            // The hit band starts at x - _t_px and is _2t_px wide over the full bitmap height, so
            // it is centred on the line.
            _hitAreaV = new Rect(x - _t_px, 0, _2t_px, h);
        }

        protected void ComputeHorizontalHitArea(double y)
        {
            double w = _View.BitmapSize.Width;
            _hitAreaH = new Rect(0, y - _t_px, w, _2t_px);
        }

        protected Rect EmptyHitArea()
        {
            return new Rect(-1, -1, 0, 0);
        }
        /// <summary>
        /// Item1 is tested against the pixel hit rectangles; the crossing is checked first so it
        /// takes priority over either single line.
        /// </summary>
        protected void MouseMoveCommandHandler(Tuple<Point, Point> pos)
        {
            Point p = pos.Item1;
            if (_hitAreaH.Contains(p) && _hitAreaV.Contains(p))
            {
                RiseCursorChanged(Cursors.SizeAll);
            } else if (_hitAreaH.Contains(p))
            {
                RiseCursorChanged(Cursors.SizeNS);
            } else if (_hitAreaV.Contains(p))
            {
                RiseCursorChanged(Cursors.SizeWE);
            } else
            {
                RiseCursorChanged(Cursors.Arrow);
            }
        }

        protected void MouseLeftDownCommandHandler(Tuple<Point, Point> pos)
        {
            // Item1 is used as a pixel position for hit tests, and Item2 is rounded into cell
            // coordinates for a jump.
            var p = pos.Item1;
            _selected = SelectedPart.None;
            var pc = ConvertPositionWorld2Pixel(new Point(_positionX, _positionY));
            // Grabbing the crossing starts the drag at the click pixel rather than the exact line
            // intersection.
            if (_hitAreaH.Contains(p) && _hitAreaV.Contains(p))
            {
                _selected = SelectedPart.All;
                _positionMoved = pos.Item1;
                return;
            }
            // A grabbed horizontal line keeps X at the cursor's current pixel X, so the drag
            // changes only Y.
            if (_hitAreaH.Contains(p))
            {
                _selected = SelectedPart.Horizontal;
                _positionMoved.X = pc.X;
                _positionMoved.Y = pos.Item1.Y;
                return;
            }
            if (_hitAreaV.Contains(p))
            {
                _selected = SelectedPart.Vertical;
                _positionMoved.X = pos.Item1.X;
                _positionMoved.Y = pc.Y;
                return;
            }
            // here we are not on the cursor lines: we move the cursor
            var newPos = pos.Item2;
            // Off the lines, only the axes drawn as lines jump to the click, e.g. in VlineHArea an
            // X of 12.6 rounds to 13 and Y is unchanged.
            switch (_cursorMode)
            {
                case CursorModeEnum.VLineHLine:
                    _positionX = (int) Math.Round(newPos.X);
                    _positionY = (int) Math.Round(newPos.Y);
                    break;
                case CursorModeEnum.VlineHArea:
                    _positionX = (int) Math.Round(newPos.X);
                    break;
                case CursorModeEnum.VAreaHLine:
                    _positionY = (int) Math.Round(newPos.Y);
                    break;
                case CursorModeEnum.BLineBArea:
                    _positionX = (int) Math.Round(newPos.X);
                    _positionY = (int) Math.Round(newPos.Y);
                    break;
            }
            // The event is raised before Update, carrying the new cell coordinates.
            RiseCursorMoved();
            Update(false);
        }

        protected void MouseLeftUpCommandHandler(Tuple<Point, Point> pos)
        {
            // A release without a grabbed line does nothing. Otherwise the drag pixel is converted
            // to world units and rounded, e.g. pixel 101 at 8 px per unit gives 12.625, which
            // becomes cell 13.
            if (_selected != SelectedPart.None)
            {
                _selected = SelectedPart.None;
                var newPos = ConvertPositionPixel2World(_positionMoved);
                _positionX = (int) Math.Round(newPos.X);
                _positionY = (int) Math.Round(newPos.Y);
                RiseCursorMoved();
                Update(false);
            }
        }

        protected void MouseMoveLeftPressedHanler(Tuple<Point, Point> deltas)
        {
            if (_selected == SelectedPart.None)
            {
                return;
            }
            // Item1 is treated as a pixel delta and subtracted, e.g. dx of 5 moves the drag point
            // 5 px left.
            double dx = deltas.Item1.X;
            double dy = deltas.Item1.Y;
            switch (_selected)
            {
                case SelectedPart.All:
                    _positionMoved.X -= dx;
                    _positionMoved.Y -= dy;
                    break;
                case SelectedPart.Horizontal:
                    _positionMoved.Y -= dy;
                    break;
                case SelectedPart.Vertical:
                    _positionMoved.X -= dx;
                    break;
            }
            double w = _View.BitmapSize.Width, h = _View.BitmapSize.Height;
            // Clamping to the bitmap keeps a dragged line inside the drawn area.
            if (_positionMoved.X < 0) _positionMoved.X = 0;
            if (_positionMoved.X > w) _positionMoved.X = w;
            if (_positionMoved.Y < 0) _positionMoved.Y = 0;
            if (_positionMoved.Y > h) _positionMoved.Y = h;
            Update(false);
        }

        protected void KeepInRange()
        {
            Viewport v = _View.CurrentViewport;
            if (_positionX < v.Left) _positionX = (int)v.Left;
            if (_positionX > v.Right) _positionX = (int)v.Right;
            if (_positionY < v.Top) _positionY = (int)v.Top;
            if (_positionY > v.Bottom) _positionY = (int)v.Bottom;
        }

        protected void RiseCursorMoved()
        {
            // BeginInvoke queues the handlers to run asynchronously instead of on the caller's
            // thread.
            CursorMovedEvent?.BeginInvoke(_positionX, _positionY, null, null);
        }

        /// <summary>
        /// Returns a world-unit pan that brings the cursor back inside the bitmap with one cell of
        /// margin, e.g. width 800 and pixel 812 at 8 px per unit give dpx = 812 - 800 + 8 = 20 px,
        /// which is 2.5 units. Pixel -4 gives -12 px, which is -1.5 units.
        /// </summary>
        public Point ComputeNeededPanDelta()
        {
            // Without a view there is nothing to convert, so no pan is requested.
            if (_View == null) return new Point();
            int w = (int)_View.BitmapSize.Width, h = (int)_View.BitmapSize.Height;

            var pw = ConvertPositionWorld2Pixel(new Point(_positionX, _positionY));
            var dw = ConvertDistanceWorld2Pixel(new Point(1, 1));
            double dpx = 0;
            double dpy = 0;
            if (pw.X >= w) dpx = pw.X - w + dw.X;
            // An edge position of exactly 0 also counts as outside and yields a one-cell pan back.
            if (pw.X <= 0) dpx = pw.X - dw.X;
            if (pw.Y >= h) dpy = pw.Y - h + dw.Y;
            if (pw.Y <= 0) dpy = pw.Y - dw.Y;
            var delta = ConvertDistancePixel2World(new Point(dpx, dpy));
            return delta;
        }
    }
}
