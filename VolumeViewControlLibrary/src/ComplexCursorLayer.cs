/*
 * Draws an interactive cursor on a 2D view in one of three shapes: a full crosshair, a crosshair
 * drawn only as short ticks at its centre and at the ends of its lines, or a dashed rectangle
 * around a small centre marker. The user moves or resizes it with the mouse. Recompute turns the
 * world-space position and area size into pixel lines and pixel hit rectangles, and
 * UpdateViewModel hands those lines to the CrossCursorVM that InitViewModel attached to the parent
 * view model. The mouse commands read the hit rectangles and share state through _Selected:
 * mouse-down records the grabbed part, a drag with the left button pressed applies a world delta
 * to that part and clamps it against the viewport, and mouse-up clears it. The hit rectangles are
 * only as current as the last Recompute. Moves are announced through CursorMovedEvent, and a
 * double-click inside the area raises ZoomRequestEvent.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using DataViewControlLayering;
using DataViewControlsDrawingLayers;
using VisualControlElements;
using VisualControlElements.Cursors;
using WPFShared;

namespace VolumeViewControlLibrary
{
    /// <summary>
    /// A full crosshair or lopsided cursor that can also show an area around the cursor.
    /// Relatively complex class for handling multiple hit-test areas.
    /// </summary>
    public class ComplexCursorLayer : InteractiveObjectLayer
    {
        #region properties

        /// <summary>
        /// Chooses which branch Recompute, the mouse handlers and CheckPositionAndArea follow; each
        /// of them switches on the current value.
        /// </summary>
        public enum CursorTypeEnum
        {
            /// <summary>
            /// Two lines crossing the whole bitmap; only this type honours IsVerticalLineVisible
            /// and IsHorizontalLineVisible.
            /// </summary>
            CrossFull,
            /// <summary>
            /// Only short segments are drawn: a 20-pixel tick through the centre in each direction,
            /// plus 10-pixel stubs at both ends of each full-length line.
            /// </summary>
            CrossLopped,
            /// <summary>
            /// A dashed rectangle of AreaSize centred on Position, with a 20-pixel solid cross
            /// marking Position, or FoundPosition when one is set.
            /// </summary>
            Area
        }

        /// <summary>
        /// Write-only through CursorType, whose setter also re-validates position and area for the
        /// new type.
        /// </summary>
        protected CursorTypeEnum _cursorType = CursorTypeEnum.CrossFull;
        public CursorTypeEnum CursorType
        {
            set
            {
                _cursorType = value;

                // Runs before Update so that switching types first re-centres a position or
                // rectangle that lies outside the viewport under the new type's rules.
                CheckPositionAndArea();

                Update(false);
            }
        }

        /// <summary>
        /// Cursor centre in world coordinates, the same space as the viewport bounds used by the
        /// Keep methods; Recompute converts it to pixels.
        /// </summary>
        protected Point _Position_w = new Point(0, 100);
        public Point Position
        {
            get
            {
                return _Position_w;
            }
            set
            {
                // Assigning here neither clamps to the viewport nor raises CursorMovedEvent; only
                // the mouse handlers and CheckPositionAndArea do that.
                _Position_w = value;
                Update(false);
            }
        }

        public Point PositionInSamples
        {
            get
            {
                // Returns (0,0) instead of throwing while no view or sample converter is
                // available.
                if (_View?.SampleConvertor == null)
                {
                    return new Point();
                }

                Point p_s = _View.SampleConvertor.ConvertPositionWorld2Samples(this._Position_w);
                return p_s;
            }
        }

        public Point PositionInPixels
        {
            get
            {
                
                // Requires _View and its PixelConvertor to be set.
                Point p_px = this._View.PixelConvertor.ConvertPositionWorld2Pixel(this._Position_w);
                return p_px;
            }
        }

        /// <summary>
        /// Read only when CrossFull lines are built in Recompute, so a change shows at the next
        /// recompute; the line's hit band is still built, so hiding affects drawing only.
        /// </summary>
        public bool IsVerticalLineVisible { get; set; } = true;
        public bool IsHorizontalLineVisible { get; set; } = true;

        protected bool _IsVisible = true;
        public bool IsCursorVisible
        {
            get
            {
                return _IsVisible;
            }
            set
            {
                this._IsVisible = value;
                // The flag also makes every mouse handler except mouse-up ignore input while the
                // cursor is hidden.
                this._ViewModel.Visibility = _IsVisible ? Visibility.Visible : Visibility.Hidden;
            }
        }

        protected Brush _Color = Brushes.LimeGreen;
        public Color CursorColor
        {
            set
            {
                // Does not call Update, so the new brush appears only when the lines are next
                // rebuilt.
                _Color = new SolidColorBrush(value);
            }
        }

        /// <summary>
        /// Thickness for solid lines only; the dashed area edges always use thickness 1.
        /// </summary>
        protected double _lineThinkness = 1.5;
        public double LineThickness
        {
            set
            {
                _lineThinkness = value;
                Update(false);
            }
        }

        /// <summary>
        /// Full width and height of the area rectangle in world units, centred on Position; 150 x
        /// 75 is also what CheckPositionAndArea resets each dimension to.
        /// </summary>
        protected Size _AreaSize_w = new Size(150, 75);
        public Size AreaSize
        {
            get
            {
                return _AreaSize_w;
            }
            set
            {
                // Not clamped here; the 50-unit minimum and the viewport fit are enforced only by
                // KeepAreaSizeInRange during drags.
                _AreaSize_w = value;
                Update(false);
            }
        }

        public Size AreaSizeInSamples
        {
            get
            {
                if (_View?.SampleConvertor == null)
                {
                    return new Size();
                }

                Size size_s = this._View.SampleConvertor.ConvertSizeWorld2Samples(this._AreaSize_w);
                return size_s;
            }
        }

        /// <summary>
        /// When set, the Area branch of Recompute draws its centre marker here instead of at
        /// Position; any drag in Area mode resets it to null.
        /// </summary>
        protected Point? _foundPosition_w = null;
        /// <summary>
        /// Coordinates of the found position.
        /// If we are in this state, the crosshair will be drawn at this position.
        /// </summary>
        public Point? FoundPosition
        {
            get
            {
                return _foundPosition_w;
            }

        }


        public Point? FoundPositionInSamples
        {
            set
            {
                // A non-null sample position is converted to world coordinates, which needs
                // _View.SampleConvertor to be set; null clears the found position.
                if (value != null)
                {
                    Point p_s = value.Value;
                    _foundPosition_w = _View.SampleConvertor.ConvertPositionSamples2World(p_s);
                }
                else
                {
                    _foundPosition_w = null;
                }

                Update(false);
            }
        }

        /// <summary>
        /// Rebuilt from scratch on each Recompute and then handed whole to the view model in
        /// UpdateViewModel.
        /// </summary>
        protected List<LineDO> _lines = new List<LineDO>();

        public event Action CursorMovedEvent;

        protected void RiseCursorMoved()
        {
            // Invoked through the delegate's BeginInvoke, so handlers run asynchronously and may
            // run after the calling mouse handler has returned.
            CursorMovedEvent?.BeginInvoke(null, null);
        }
        /// <summary>
        /// Raised synchronously by MouseDoubleClickLeftHandler for a double-click inside the area
        /// interior.
        /// </summary>
        public event Action ZoomRequestEvent;
        /// <summary>
        /// Part grabbed at mouse-down. Vertical and Horizontal are used by the cross types, Left,
        /// Right, Top and Bottom by the area edges, and All by both.
        /// </summary>
        protected enum SelectedPart
        {
            None,
            All,
            Vertical,
            Horizontal,
            Left,
            Right,
            Top,
            Bottom
        }

        /// <summary>
        /// Receives the built lines; InitViewModel attaches it to the parent view model, and
        /// IsCursorVisible sets its Visibility.
        /// </summary>
        protected CrossCursorVM _ViewModel;

        // Hit-test areas.
        protected Rect _hitAreaV;
        /// <summary>
        /// Pixel rectangles rebuilt by Recompute: V and H for the cross types, L, R, T and B for
        /// the area edges and A for the area interior. Those of the inactive type keep old values,
        /// but the handlers only test the ones that belong to the current type.
        /// </summary>
        protected Rect _hitAreaH;
        protected Rect _hitAreaL;
        protected Rect _hitAreaR;
        protected Rect _hitAreaT;
        protected Rect _hitAreaB;
        protected Rect _hitAreaA;

        /// <summary>
        /// Set on mouse-down and cleared on mouse-up; while it is None a drag changes nothing.
        /// </summary>
        protected SelectedPart _Selected = SelectedPart.None;
        #endregion

        #region constructor

        public ComplexCursorLayer()
        {
            _ViewModel = new CrossCursorVM();
            // Creates the commands in the constructor, so they exist before any view input is
            // routed to this layer.
            InitMouseReactionHandlers();
        }

        #endregion

        #region public methods

        public override void InitViewModel(ViewModelBase vm)
        {
            // The parent view model must implement ICrossCursorViewModel; otherwise this throws
            // and the cursor's view model is never attached.
            ICrossCursorViewModel crossModel = vm as ICrossCursorViewModel;
            if (crossModel == null)
            {
                throw new Exception("ViewModel does not contain a subviewmodel for the cursor layer");
            }

            crossModel.CrossCursorViewModel = _ViewModel;
        }

        #endregion

        #region private methods

        //-----------------------------------------------

        protected void InitMouseReactionHandlers()
        {
            // Each command receives a Tuple<Point, Point>. Item1 is the pixel position used for
            // hit tests; Item2 is the world position on mouse-down and the world delta on a drag.
            _MouseMoveCommand = new RelayCommand<Tuple<Point, Point>>(MouseMoveCommandHandler);
            _MouseUpLeftCommand = new RelayCommand<Tuple<Point, Point>>(MouseLeftUpCommandHandler);
            _MouseDownLeftCommand = new RelayCommand<Tuple<Point, Point>>(MouseLeftDownCommandHandler);
            _MouseMovePressedLeftCommand = new RelayCommand<Tuple<Point, Point>>(MouseMoveLeftPressedHanler);
            _MouseDoubleClickLeftCommand = new RelayCommand<Tuple<Point, Point>>(MouseDoubleClickLeftHandler);
        }

        /// <summary>
        /// Calculate data from drawing helper.
        /// </summary>
        protected override void Recompute(bool isFull)
        {
            // Returns before clearing, so the previous lines and hit rectangles remain in place.
            if (_DrawingHelper == null)
            {
                return;
            }

            _lines.Clear();
            // The full-cross hit bands span the whole bitmap, so its size is needed.
            Size bitmapSz = this._View.BitmapSize;

            switch (_cursorType)
            {
                case CursorTypeEnum.CrossFull:
                    {
                        // Main lines.
                        LineDO line = this.CreateVerticalLine(_Position_w.X);
                        _lines.Add(line);
                        // Band extending _t_px on each side of the line's pixel X, over the full
                        // bitmap height; the horizontal band below mirrors it over the full width.
                        _hitAreaV = new Rect(line.From.X - _t_px, 0, _2t_px, bitmapSz.Height);

                        line = this.CreateHorizontalLine(_Position_w.Y);
                        _lines.Add(line);
                        _hitAreaH = new Rect(0, line.From.Y - _t_px, bitmapSz.Width, _2t_px);
                    }
                    break;
                case CursorTypeEnum.CrossLopped:
                    {
                        // Main lines.
                        LineDO vLine = this._DrawingHelper.VerticalLine(_Position_w.X, _Color, _lineThinkness);
                        // Both full-length lines are built only for their pixel endpoints and are
                        // never added to _lines.
                        LineDO hLine = this._DrawingHelper.HorizontalLine(_Position_w.Y, _Color, _lineThinkness, null);

                        // Vertical line parts.
                        LineDO line = this.CreateEmptySolidLine();
                        // A tick 10 pixels above and below the crossing point. For a crossing at
                        // pixel (200,120) it runs from (200,110) to (200,130). It becomes the
                        // vertical hit band, so the line can be grabbed only near the centre.
                        line.From = new Point(vLine.From.X, hLine.From.Y - 10);
                        line.To = new Point(vLine.From.X, hLine.From.Y + 10);
                        _lines.Add(line);
                        _hitAreaV = this.CreateHitArea(line);

                        // The end stubs start 10 pixels in from each end of the full line; they
                        // are drawn but get no hit rectangle.
                        line = this.CreateEmptySolidLine();
                        line.From = vLine.From;
                        line.To = new Point(vLine.From.X, vLine.From.Y + 10);
                        _lines.Add(line);

                        line = this.CreateEmptySolidLine();
                        line.From = new Point(vLine.To.X, vLine.To.Y - 10);
                        line.To = vLine.To;
                        _lines.Add(line);

                        // Horizontal line parts.
                        line = this.CreateEmptySolidLine();
                        // The horizontal tick crosses the vertical one, so the two hit bands
                        // overlap around the centre, and that overlap is what selects All.
                        line.From = new Point(vLine.From.X - 10, hLine.From.Y);
                        line.To = new Point(vLine.From.X + 10, hLine.From.Y);
                        _lines.Add(line);
                        _hitAreaH = this.CreateHitArea(line);

                        line = this.CreateEmptySolidLine();
                        line.From = hLine.From;
                        line.To = new Point(hLine.From.X + 10, hLine.From.Y);
                        _lines.Add(line);

                        line = this.CreateEmptySolidLine();
                        line.From = new Point(hLine.To.X - 10, hLine.To.Y);
                        line.To = hLine.To;
                        _lines.Add(line);
                    }
                    break;
                case CursorTypeEnum.Area:
                    {
                        // Convert the 4 corners back to pixel coordinates.
                        Point p1 = new Point(this._Position_w.X - (this._AreaSize_w.Width / 2), this._Position_w.Y - (this._AreaSize_w.Height / 2));
                        // Corners in world space with p1 at (X - W/2, Y - H/2) and p4 at (X + W/2,
                        // Y + H/2). For Position (100,50) and size 150 x 75, p1 is (25,12.5) and
                        // p4 is (175,87.5).
                        Point p2 = new Point(this._Position_w.X + (this._AreaSize_w.Width / 2), this._Position_w.Y - (this._AreaSize_w.Height / 2));
                        Point p3 = new Point(this._Position_w.X - (this._AreaSize_w.Width / 2), this._Position_w.Y + (this._AreaSize_w.Height / 2));
                        Point p4 = new Point(this._Position_w.X + (this._AreaSize_w.Width / 2), this._Position_w.Y + (this._AreaSize_w.Height / 2));
                        Point p1_px = this._View.PixelConvertor.ConvertPositionWorld2Pixel(p1);
                        Point p2_px = this._View.PixelConvertor.ConvertPositionWorld2Pixel(p2);
                        Point p3_px = this._View.PixelConvertor.ConvertPositionWorld2Pixel(p3);
                        Point p4_px = this._View.PixelConvertor.ConvertPositionWorld2Pixel(p4);

                        // Edges are drawn p1-p2, p2-p4, p1-p3 and p3-p4, and each gets a padded
                        // hit band from CreateHitArea.
                        LineDO line = this.CreateEmptyDashLine();
                        line.From = p1_px;
                        line.To = p2_px;
                        _lines.Add(line);
                        _hitAreaT = this.CreateHitArea(line);

                        line = this.CreateEmptyDashLine();
                        line.From = p2_px;
                        line.To = p4_px;
                        _lines.Add(line);
                        _hitAreaR = this.CreateHitArea(line);

                        line = this.CreateEmptyDashLine();
                        line.From = p1_px;
                        line.To = p3_px;
                        _lines.Add(line);
                        _hitAreaL = this.CreateHitArea(line);

                        line = this.CreateEmptyDashLine();
                        line.From = p3_px;
                        line.To = p4_px;
                        _lines.Add(line);
                        _hitAreaB = this.CreateHitArea(line);

                        // Inside hit area.
                        double w = p4_px.X - p1_px.X - _2t_px;
                        // The interior is the pixel rectangle shrunk by _t_px on every side, so it
                        // begins where the edge bands end. When the rectangle is narrower or
                        // shorter than _2t_px, the size is floored at 0 and the interior becomes
                        // empty.
                        if (w < 0)
                        {
                            w = 0;
                        }

                        double h = p4_px.Y - p1_px.Y - _2t_px;
                        if (h < 0)
                        {
                            h = 0;
                        }

                        _hitAreaA = new Rect(p1_px.X + _t_px, p1_px.Y + _t_px, w, h);

                        // Position marker, inside the area.
                        Point pm = this._Position_w;
                        // A found position overrides Position for the marker only; the rectangle
                        // stays centred on Position.
                        if (this._foundPosition_w != null)
                        {
                            pm = this._foundPosition_w.Value;
                        }

                        Point pm_px = this._View.PixelConvertor.ConvertPositionWorld2Pixel(pm);

                        line = this.CreateEmptySolidLine();
                        // The marker gets no hit band of its own, so grabbing it falls under the
                        // interior test.
                        line.From = new Point(pm_px.X, pm_px.Y - 10);
                        line.To = new Point(pm_px.X, pm_px.Y + 10);
                        _lines.Add(line);

                        line = this.CreateEmptySolidLine();
                        line.From = new Point(pm_px.X - 10, pm_px.Y);
                        line.To = new Point(pm_px.X + 10, pm_px.Y);
                        _lines.Add(line);
                    }   
                    break;
            }
        }

        protected LineDO CreateVerticalLine(double pos)
        {
            // The line always gets a hit band in Recompute, so hiding it does not stop it being
            // grabbed.
            LineDO line = this._DrawingHelper.VerticalLine(pos, _Color, _lineThinkness);
            line.Visibility = this.IsVerticalLineVisible ? Visibility.Visible : Visibility.Hidden;
            return line;
        }

        protected LineDO CreateHorizontalLine(double pos)
        {
            LineDO line = this._DrawingHelper.HorizontalLine(pos, _Color, _lineThinkness, null);
            line.Visibility = this.IsHorizontalLineVisible ? Visibility.Visible : Visibility.Hidden;
            return line;
        }
        /// <summary>
        /// Endpoints are left at their defaults for the caller to set; colour and thickness are
        /// taken from the current settings.
        /// </summary>
        protected LineDO CreateEmptySolidLine()
        {
            LineDO line = new LineDO();

            line.Visibility = Visibility.Visible;
            line.Thickness = this._lineThinkness;
            line.Color = this._Color;

            return line;
        }

        protected LineDO CreateEmptyDashLine()
        {
            LineDO line = new LineDO();

            line.Visibility = Visibility.Visible;
            line.Thickness = 1;
            line.Color = this._Color;

            // Dash pattern of 4 on and 4 off; thickness is fixed at 1 whatever LineThickness
            // holds.
            line.LinePattern = new DoubleCollection() { 4, 4 };

            return line;
        }

        protected Rect CreateHitArea(LineDO line)
        {
            // Width and height come from To minus From, so a line is expected not to run far left
            // or upward; a sum with _2t_px below zero would make the Rect constructor throw.
            double w = line.To.X - line.From.X;
            double h = line.To.Y - line.From.Y;

            // Pads the line's bounding box by _t_px on every side. A horizontal tick from
            // (190,120) to (210,120) yields a rectangle at (190 - _t_px, 120 - _t_px) of size 20 +
            // _2t_px by _2t_px.
            Rect r = new Rect(line.From.X - this._t_px, line.From.Y - this._t_px, w + this._2t_px, h + this._2t_px);
            return r;
        }

        //-----------------------------------------------

        protected override void UpdateViewModel(bool isFull)
        {
            _ViewModel.LinesSet.SetLinesList(_lines);
            // This layer draws no labels, so the label list is always set to null.
            _ViewModel.LabelsSet.SetLabelsList(null);
        }

        private void MouseMoveCommandHandler(Tuple<Point, Point> pos)
        {
            // Only changes the mouse cursor shape; nothing moves here.
            if (!_IsVisible) return;

            Point posPix = pos.Item1;

            switch (_cursorType)
            {
                case CursorTypeEnum.CrossFull:
                {
                    // For CrossFull the bands cross only at the crosshair centre, so SizeAll
                    // appears there and single-axis arrows appear along each line.
                    if (this._hitAreaV.Contains(posPix) && _hitAreaH.Contains(posPix))
                    {
                        RiseCursorChanged(Cursors.SizeAll);
                    }
                    else if (this._hitAreaV.Contains(posPix))
                    {
                        RiseCursorChanged(Cursors.SizeWE);
                    }
                    else if (this._hitAreaH.Contains(posPix))
                    {
                        RiseCursorChanged(Cursors.SizeNS);
                    }
                    else
                    {
                        RiseCursorChanged(Cursors.Arrow);
                    }
                    break;
                }
                case CursorTypeEnum.CrossLopped:
                {
                    // Same tests as CrossFull, but the bands cover only the centre ticks, so away
                    // from the centre the arrow cursor is shown.
                    if (this._hitAreaV.Contains(posPix) && _hitAreaH.Contains(posPix))
                    {
                        RiseCursorChanged(Cursors.SizeAll);
                    }
                    else if (this._hitAreaV.Contains(posPix))
                    {
                        RiseCursorChanged(Cursors.SizeWE);
                    }
                    else if (this._hitAreaH.Contains(posPix))
                    {
                        RiseCursorChanged(Cursors.SizeNS);
                    }
                    else
                    {
                        RiseCursorChanged(Cursors.Arrow);
                    }
                    break;
                }
                case CursorTypeEnum.Area:
                {
                    // The interior is tested first, and the left and right bands before the top
                    // and bottom ones, so a corner where two edge bands overlap shows SizeWE.
                    if (this._hitAreaA.Contains(posPix))
                    {
                        RiseCursorChanged(Cursors.SizeAll);
                    }
                    else if (this._hitAreaL.Contains(posPix) || this._hitAreaR.Contains(posPix))
                    {
                        RiseCursorChanged(Cursors.SizeWE);
                    }
                    else if (this._hitAreaT.Contains(posPix) || this._hitAreaB.Contains(posPix))
                    {
                        RiseCursorChanged(Cursors.SizeNS);
                    }
                    else
                    {
                        RiseCursorChanged(Cursors.Arrow);
                    }
                    break;
                }
            }
        }

        private void MouseLeftDownCommandHandler(Tuple<Point, Point> pos)
        {
            if (!_IsVisible) return;

            // Cleared first, so a press that hits nothing leaves no earlier selection active.
            this._Selected = SelectedPart.None;
            Point posPix = pos.Item1;

            switch (_cursorType)
            {
                case CursorTypeEnum.CrossFull:
                {
                    if (this._hitAreaV.Contains(posPix) && _hitAreaH.Contains(posPix))
                    {
                        _Selected = SelectedPart.All;
                    }
                    else if (this._hitAreaV.Contains(posPix))
                    {
                        _Selected = SelectedPart.Vertical;
                    }
                    else if (this._hitAreaH.Contains(posPix))
                    {
                        _Selected = SelectedPart.Horizontal;
                    }
                    else
                    {
                        // A click outside both bands moves the crosshair straight to the clicked
                        // world point. It is clamped, announced and redrawn, and _Selected stays
                        // None, so a drag after this press does nothing.
                        Point wp = pos.Item2;

                        _Position_w.X = wp.X;
                        _Position_w.Y = wp.Y;

                        this.KeepPositionInRange();
                        RiseCursorMoved();

                        Update(false);
                    }
                    break;
                }
                case CursorTypeEnum.CrossLopped:
                {
                    if (this._hitAreaV.Contains(posPix) && _hitAreaH.Contains(posPix))
                    {
                        _Selected = SelectedPart.All;
                    }
                    else if (this._hitAreaV.Contains(posPix))
                    {
                        _Selected = SelectedPart.Vertical;
                    }
                    else if (this._hitAreaH.Contains(posPix))
                    {
                        _Selected = SelectedPart.Horizontal;
                    }
                    else
                    {
                        Point wp = pos.Item2;
                        
                        _Position_w.X = wp.X;
                        _Position_w.Y = wp.Y;

                        this.KeepPositionInRange();
                        RiseCursorMoved();

                        Update(false);
                    }
                    break;
                }
                // In Area mode a click outside every hit rectangle changes nothing. A corner goes
                // to Left or Right because of the test order.
                case CursorTypeEnum.Area:
                {
                    if (this._hitAreaA.Contains(posPix))
                    {
                        _Selected = SelectedPart.All;
                    }
                    else if (this._hitAreaL.Contains(posPix))
                    {
                        _Selected = SelectedPart.Left;
                    }
                    else if (this._hitAreaR.Contains(posPix))
                    {
                        _Selected = SelectedPart.Right;
                    }
                    else if (this._hitAreaT.Contains(posPix))
                    {
                        _Selected = SelectedPart.Top;
                    }
                    else if (this._hitAreaB.Contains(posPix))
                    {
                        _Selected = SelectedPart.Bottom;
                    }
                    break;
                }
            }
        }

        private void MouseLeftUpCommandHandler(Tuple<Point, Point> pos)
        {
            // Runs even while hidden, so a selection cannot outlive the button release.
            this._Selected = SelectedPart.None;
        }

        private void MouseMoveLeftPressedHanler(Tuple<Point, Point> deltas)
        {
            if (!_IsVisible) return;
            // Only a drag that began on a hit part has any effect.
            if (this._Selected == SelectedPart.None) return;

            switch (_cursorType)
            {
                case CursorTypeEnum.CrossFull:
                {
                    Viewport vp = this._View.CurrentViewport;
                    // Item2 is taken as a world-space delta and is subtracted from the position or
                    // added to the size below.
                    Point delta = deltas.Item2;
                    double deltaX = delta.X;
                    double deltaY = delta.Y;

                    switch (this._Selected)
                    {
                        case SelectedPart.All:
                        {
                            // Position (100,50) with delta (-5,2) becomes (105,48) before
                            // clamping.
                            this._Position_w.X -= deltaX;
                            this._Position_w.Y -= deltaY;
                            break;
                        }
                        case SelectedPart.Vertical:
                        {
                            this._Position_w.X -= deltaX;
                            break;
                        }
                        case SelectedPart.Horizontal:
                        {
                            this._Position_w.Y -= deltaY;
                            break;
                        }
                    }

                    // The centre is clamped after every drag, then the move is announced and
                    // redrawn.
                    this.KeepPositionInRange();
                    RiseCursorMoved();
                    Update(false);
                    break;
                }
                case CursorTypeEnum.CrossLopped:
                {
                    Viewport vp = this._View.CurrentViewport;
                    Point delta = deltas.Item2;
                    double deltaX = delta.X;
                    double deltaY = delta.Y;

                    switch (this._Selected)
                    {
                        case SelectedPart.All:
                        {
                            this._Position_w.X -= deltaX;
                            this._Position_w.Y -= deltaY;
                            break;
                        }
                        case SelectedPart.Vertical:
                        {
                            this._Position_w.X -= deltaX;
                            break;
                        }
                        case SelectedPart.Horizontal:
                        {
                            this._Position_w.Y -= deltaY;
                            break;
                        }
                    }

                    this.KeepPositionInRange();
                    RiseCursorMoved();
                    Update(false);
                    break;
                }
                case CursorTypeEnum.Area:
                {
                    // Any area drag drops the found position, so the marker returns to the area
                    // centre.
                    this._foundPosition_w = null;
                    Viewport vp = this._View.CurrentViewport;
                    Point delta = deltas.Item2;
                    double deltaX = delta.X;
                    double deltaY = delta.Y;

                    switch (this._Selected)
                    {
                        case SelectedPart.All:
                        {
                            this._Position_w.X -= deltaX;
                            this._Position_w.Y -= deltaY;
                            // Moving the whole area keeps its size and pushes the centre back
                            // until the rectangle fits in the viewport.
                            this.KeepAreaCenterInRange();
                            break;
                        }
                        case SelectedPart.Left:
                        {
                            // The rectangle stays centred on Position, so an edge drag changes the
                            // width by twice the delta. Width 150 with deltaX 10 becomes 170.
                            this._AreaSize_w.Width += (2 * deltaX);
                            this.KeepAreaSizeInRange();
                            break;
                        }
                        case SelectedPart.Right:
                        {
                            double w = this._AreaSize_w.Width - (2 * deltaX);
                            // The opposite sign of the left-edge case; the 50 floor is applied
                            // here and again in KeepAreaSizeInRange.
                            if (w < 50)
                            {
                                w = 50;
                            }

                            this._AreaSize_w.Width = w;
                            this.KeepAreaSizeInRange();
                            break;
                        }
                        case SelectedPart.Top:
                        {
                            // Same doubling as the left edge, applied to the height.
                            this._AreaSize_w.Height += (2 * deltaY);
                            this.KeepAreaSizeInRange();
                            break;
                        }
                        case SelectedPart.Bottom:
                        {
                            double h = this._AreaSize_w.Height - (2 * deltaY);
                            if (h < 50)
                            {
                                h = 50;
                            }

                            this._AreaSize_w.Height = h;
                            this.KeepAreaSizeInRange();
                            break;
                        }
                    }

                    // Raised after every area drag, including drags that only change the size.
                    RiseCursorMoved();
                    Update(false);
                }
                break;
            }


        }

        private void MouseDoubleClickLeftHandler(Tuple<Point, Point> pos)
        {
            if (!_IsVisible) return;
            // Zoom is offered only in Area mode, and only when the double-click lands inside the
            // interior band.
            if (this._cursorType != CursorTypeEnum.Area) return;
            if (!_hitAreaA.Contains(pos.Item1)) return;

            if (ZoomRequestEvent != null)
            {
                ZoomRequestEvent();
            }
        }
        #endregion

        /// <summary>
        /// Clamps the cursor centre into the data viewport of a Volume2DViewDescriptor, falling
        /// back to the view's initial viewport. The isL2R and isT2B tests handle inverted axes. For
        /// example, with Left 0, Right -500 and X 20, the allowed range is [-500, 0], so X becomes
        /// 0.
        /// </summary>
        protected void KeepPositionInRange()
        {
            // Performs the constraint that the cursor center must always be within the viewport.
            Viewport vp = this._View.InitViewport;
            Volume2DViewDescriptor vDescriptor = this._View as Volume2DViewDescriptor;
            if(vDescriptor != null)
            {
                vp = vDescriptor.DataViewport;
            }
            
            bool isL2R = vp.Left < vp.Right;
            bool isT2B = vp.Top < vp.Bottom;

            if (isL2R)
            {
                if (this._Position_w.X < vp.Left)
                {
                    this._Position_w.X = vp.Left;
                }

                if (this._Position_w.X > vp.Right)
                {
                    this._Position_w.X = vp.Right;
                }
            }
            else
            {
                if (this._Position_w.X > vp.Left)
                {
                    this._Position_w.X = vp.Left;
                }

                if (this._Position_w.X < vp.Right)
                {
                    this._Position_w.X = vp.Right;
                }
            }

            if (isT2B)
            {
                if (this._Position_w.Y < vp.Top)
                {
                    this._Position_w.Y = vp.Top;
                }

                if (this._Position_w.Y > vp.Bottom)
                {
                    this._Position_w.Y = vp.Bottom;
                }
            }
            else
            {
                if (this._Position_w.Y > vp.Top)
                {
                    this._Position_w.Y = vp.Top;
                }

                if (this._Position_w.Y < vp.Bottom)
                {
                    this._Position_w.Y = vp.Bottom;
                }
            }
        }

        /// <summary>
        /// The size of the rectangle must remain the same
        /// but the rectangle must be kept inside the viewport.
        /// We don't want the rectangle to be cropped.
        /// </summary>
        protected void KeepAreaCenterInRange()
        {
            // With a normal axis the centre is limited to [Left + W/2, Right - W/2]. Left 0 and
            // width 150 move X from 50 to 75. When the rectangle is wider than the viewport, the
            // right-edge check runs last and wins.
            Viewport vp = this._View.InitViewport;
            Volume2DViewDescriptor vDescriptor = this._View as Volume2DViewDescriptor;
            if (vDescriptor != null)
            {
                vp = vDescriptor.DataViewport;
            }

            // When Left is greater than Right the roles swap, and the centre is limited to [Right
            // + W/2, Left - W/2].
            bool isL2R = vp.Left < vp.Right;
            bool isT2B = vp.Top < vp.Bottom;

            if (isL2R)
            {
                if (this._Position_w.X - (this._AreaSize_w.Width / 2) < vp.Left)
                {
                    this._Position_w.X = vp.Left + (this._AreaSize_w.Width / 2);
                }

                if (this._Position_w.X + (this._AreaSize_w.Width / 2) > vp.Right)
                {
                    this._Position_w.X = vp.Right - (this._AreaSize_w.Width / 2);
                }
            }
            else
            {
                if (this._Position_w.X - (this._AreaSize_w.Width / 2) < vp.Right)
                {
                    this._Position_w.X = vp.Right + (this._AreaSize_w.Width / 2);
                }

                if (this._Position_w.X + (this._AreaSize_w.Width / 2) > vp.Left)
                {
                    this._Position_w.X = vp.Left - (this._AreaSize_w.Width / 2);
                }
            }

            if (isT2B)
            {
                if (this._Position_w.Y - (this._AreaSize_w.Height / 2) < vp.Top)
                {
                    this._Position_w.Y = vp.Top + (this._AreaSize_w.Height / 2);
                }

                if (this._Position_w.Y + (this._AreaSize_w.Height / 2) > vp.Bottom)
                {
                    this._Position_w.Y = vp.Bottom - (this._AreaSize_w.Height / 2);
                }
            }
            else
            {
                if (this._Position_w.Y - (this._AreaSize_w.Height / 2) < vp.Bottom)
                {
                    this._Position_w.Y = vp.Bottom + (this._AreaSize_w.Height / 2);
                }

                if (this._Position_w.Y + (this._AreaSize_w.Height / 2) > vp.Top)
                {
                    this._Position_w.Y = vp.Top - (this._AreaSize_w.Height / 2);
                }
            }
        }

        /// <summary>
        /// Checks the size only, the center is not impacted.
        /// The size must be at least 50x50.
        /// The rectangle is also kept inside the viewport bounds, 
        /// we don't want the rect to be cropped.
        /// </summary>
        protected void KeepAreaSizeInRange()
        {
            // First floors both dimensions at 50, then shrinks each one so that half of it fits
            // between the fixed centre and the nearer bound. This can bring a dimension below 50
            // again when the centre lies within 25 units of a bound.
            if (this._AreaSize_w.Width < 50)
            {
                this._AreaSize_w.Width = 50;
            }

            if (this._AreaSize_w.Height < 50)
            {
                this._AreaSize_w.Height = 50;
            }

            Viewport vp = this._View.InitViewport;
            Volume2DViewDescriptor vDescriptor = this._View as Volume2DViewDescriptor;
            if (vDescriptor != null)
            {
                vp = vDescriptor.DataViewport;
            }

            bool isL2R = vp.Left < vp.Right;
            bool isT2B = vp.Top < vp.Bottom;

            if (isL2R)
            {
                if (this._Position_w.X - (this._AreaSize_w.Width / 2) < vp.Left)
                {
                    // Left 0, X 40 and width 150 give 40 - 75 < 0, so the width becomes 80; the
                    // right-edge check then uses this new width.
                    this._AreaSize_w.Width = 2 * (this._Position_w.X - vp.Left);
                }

                if (this._Position_w.X + (this._AreaSize_w.Width / 2) > vp.Right)
                {
                    this._AreaSize_w.Width = 2 * (vp.Right - this._Position_w.X);
                }
            }
            else
            {
                if (this._Position_w.X - (this._AreaSize_w.Width / 2) < vp.Right)
                {
                    this._AreaSize_w.Width = 2 * (this._Position_w.X - vp.Right);
                }

                if (this._Position_w.X + (this._AreaSize_w.Width / 2) > vp.Left)
                {
                    this._AreaSize_w.Width = 2 * (vp.Left - this._Position_w.X);
                }
            }

            if (isT2B)
            {
                if (this._Position_w.Y - (this._AreaSize_w.Height / 2) < vp.Top)
                {
                    this._AreaSize_w.Height = 2 * (this._Position_w.Y - vp.Top);
                }

                if (this._Position_w.Y + (this._AreaSize_w.Height / 2) > vp.Bottom)
                {
                    this._AreaSize_w.Height = 2 * (vp.Bottom - this._Position_w.Y);
                }
            }
            else
            {
                if (this._Position_w.Y - (this._AreaSize_w.Height / 2) < vp.Bottom)
                {
                    this._AreaSize_w.Height = 2 * (this._Position_w.Y - vp.Bottom);
                }

                if (this._Position_w.Y + (this._AreaSize_w.Height / 2) > vp.Top)
                {
                    this._AreaSize_w.Height = 2 * (vp.Top - this._Position_w.Y);
                }
            }
        }

        /// <summary>
        /// Public check, also run by the CursorType setter. It does not redraw, so other callers
        /// need Update afterwards.
        /// </summary>
        public void CheckPositionAndArea()
        {
            Viewport vp = this._View.InitViewport;
            Volume2DViewDescriptor vDescriptor = this._View as Volume2DViewDescriptor;
            if(vDescriptor != null)
            {
                vp = vDescriptor.DataViewport;
            }

            bool isL2R = vp.Left < vp.Right;
            bool isT2B = vp.Top < vp.Bottom;

            bool changeHappenned = false;

            // Area mode: on each axis where the rectangle sticks out, the centre moves to the
            // viewport middle and that dimension resets to its default. With Left 0, width 1000, X
            // 980 and W 150, X becomes 500 and W becomes 150.
            if (this._cursorType == CursorTypeEnum.Area)
            {
                
                if (isL2R)
                {
                    if (this._Position_w.X - (this._AreaSize_w.Width / 2) < vp.Left || this._Position_w.X + (this._AreaSize_w.Width / 2) > vp.Right)
                    {
                        this._Position_w.X = vp.Left + (vp.Width / 2);
                        this._AreaSize_w.Width = 150;
                        changeHappenned = true;
                    }
                }
                else
                {
                    if (this._Position_w.X - (this._AreaSize_w.Width / 2) < vp.Right || this._Position_w.X + (this._AreaSize_w.Width / 2) > vp.Left)
                    {
                        this._Position_w.X = vp.Right + (vp.Width / 2);
                        this._AreaSize_w.Width = 150;
                        changeHappenned = true;
                    }
                }

                if (isT2B)
                {
                    if (this._Position_w.Y - (this._AreaSize_w.Height / 2) < vp.Top || this._Position_w.Y + (this._AreaSize_w.Height / 2) > vp.Bottom)
                    {
                        this._Position_w.Y = vp.Top + (vp.Height / 2);
                        this._AreaSize_w.Height = 75;
                        changeHappenned = true;
                    }
                }
                else
                {
                    if (this._Position_w.Y - (this._AreaSize_w.Height / 2) < vp.Bottom || this._Position_w.Y + (this._AreaSize_w.Height / 2) > vp.Top)
                    {
                        this._Position_w.Y = vp.Bottom + (vp.Height / 2);
                        this._AreaSize_w.Height = 75;
                        changeHappenned = true;
                    }
                }
            }
            else
            {
                // Cross types only re-centre an axis whose position lies outside the viewport, but
                // the flag is set whether or not anything moved.
                if (isL2R)
                {
                    if (this._Position_w.X < vp.Left || this._Position_w.X > vp.Right)
                    {
                        this._Position_w.X = vp.Left + (vp.Width / 2);
                    }
                    changeHappenned = true;
                }
                else
                {
                    if (this._Position_w.X > vp.Left || this._Position_w.X < vp.Right)
                    {
                        this._Position_w.X = vp.Right + (vp.Width / 2);
                    }
                    changeHappenned = true;
                }

                if (isT2B)
                {
                    if (this._Position_w.Y < vp.Top || this._Position_w.Y > vp.Bottom)
                    {
                        this._Position_w.Y = vp.Top + (vp.Height / 2);
                    }
                    changeHappenned = true;
                }
                else
                {
                    if (this._Position_w.Y > vp.Top || this._Position_w.Y < vp.Bottom)
                    {
                        this._Position_w.Y = vp.Bottom + (vp.Height / 2);
                    }
                    changeHappenned = true;
                }
            }

            // For cross types this raises CursorMovedEvent on every call; for Area it is raised
            // only when a reset happened.
            if (changeHappenned)
            {
                RiseCursorMoved();
            }
        }
    }
}
