/*
 * Draws a set of world-space marker rectangles as pixel frames with labels, and lets the user
 * move, resize or pick them with the mouse. Setting Frames triggers Refresh. Recompute turns each
 * visible frame into pixel drawing objects, labels and hit zones, and UpdateViewModel hands those
 * lists to the FrameSetVM that InitViewModel exposes. The mouse commands use the hit zones: a move
 * sets the cursor, a left press picks a frame and a handle, moves with the button held rewrite
 * that frame's world Rect and recompute, and release raises OnMarkerFrameChanged. A separate
 * adding mode, started by AskForAddingIndication, lets one click inside a given area report a new
 * position.
 */
#define TRACE

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using VisualControlElements;
using WPFShared;
using DataViewControlLayering;

namespace DataViewControlsDrawingLayers
{
    /// <summary>
    /// The four mouse handlers are virtual, and the commands bind to them by method group, so an
    /// override in a subclass is what the commands call.
    /// </summary>
    public class IndicationFramesLayer : InteractiveObjectLayer
    {
        /// <summary>
        /// Sub view model owned by this layer, created once in the constructor, handed to the outer
        /// view model in InitViewModel and refilled by UpdateViewModel.
        /// </summary>
        private FrameSetVM _ViewModel;
        /// <summary>
        /// Raised through BeginInvoke on left release whenever a modifiable frame was pressed, even
        /// if it was never dragged.
        /// </summary>
        public event Action<MarkerFrame> OnMarkerFrameChanged;
        /// <summary>
        /// Raised synchronously on left press for any frame under the pointer, modifiable or not.
        /// </summary>
        public event Action<MarkerFrame> OnMarkerFramePicked;
        /// <summary>
        /// Raised through BeginInvoke with the second point of the mouse tuple when a press in
        /// adding mode lands inside the allowed area.
        /// </summary>
        public event Action<Point> OnNewMarkerPositionSelected;

        /// <summary>
        /// Frame being dragged, as a reference into _Frames, so drags edit that list's objects
        /// directly; set on left press over a modifiable frame, cleared on release or on a press
        /// over a read-only frame.
        /// </summary>
        private MarkerFrame _lastModifiedFrame;
        private bool _DoSupportWrapping;
        /// <summary>
        /// Result of the last mouse move in adding mode; the press handler reads it instead of
        /// testing the area again.
        /// </summary>
        protected bool _addAllowed;
        protected bool _askedForAdding;
        private Viewport _AreaForAdding;

        public double MinSideLength { set { _MinIndicationSize = value; } }
        /// <summary>
        /// Smallest width and height, in world units, that a resize may leave; the drag handler
        /// clamps to it.
        /// </summary>
        private double _MinIndicationSize = 0.05;

        /// <summary>
        /// Replacing the list keeps an ongoing drag alive by finding the frame with the same
        /// MarkerFrameId in the new list; First needs such a frame to exist or it throws. The layer
        /// then refreshes at once.
        /// </summary>
        public List<MarkerFrame> Frames { set { _Frames = value;
                if (_lastModifiedFrame != null) {
                    _lastModifiedFrame = _Frames.First(x => x.MarkerFrameId == _lastModifiedFrame.MarkerFrameId);
                }
                Refresh();
            }
        }
        private List<MarkerFrame> _Frames = new List<MarkerFrame>();

        // zone used to detect if we hit something
        private class HitZone
        {
            /// <summary>
            /// Frame widened by _t_px on every side; the pointer must fall in it to count as a hit,
            /// so an edge can be grabbed from just outside.
            /// </summary>
            public Rect ExtZone;
            /// <summary>
            /// The drawn pixel rectangle; distances to its four edge lines decide the nearest side.
            /// </summary>
            public Rect Frame;
        };

        // hit detection position 
        private class HitPosition
        {
            /// <summary>
            /// Index into _Frames, the same key used in _HitZones.
            /// </summary>
            public int Idx;
            public Side Side;
            public float d_top, d_bottom, d_left, d_right;
            /// <summary>
            /// Distance to the side chosen as nearest; 0 for Side.None.
            /// </summary>
            public float Min {
                get {
                    switch (Side) {
                        case Side.Top: return d_top;
                        case Side.Bottom: return d_bottom;
                        case Side.Left: return d_left;
                        case Side.Right: return d_right;
                        default: return 0;
                    }
                }
            }
        }

        /// <summary>
        /// Keyed by frame index; invisible frames get no entry, and a wrapping frame holds a second
        /// zone for its copy.
        /// </summary>
        private Dictionary<int, List<HitZone>> _HitZones = new Dictionary<int, List<HitZone>>();

        private ObservableCollection<FrameDO> _frameList = new ObservableCollection<FrameDO>();
        private ObservableCollection<LabelDO> _labelList = new ObservableCollection<LabelDO>();

        /// <summary>
        /// Outset and stroke thickness, in pixels, of the highlight drawn around active frames.
        /// </summary>
        private int _th_hl = 3;
        enum Side { None, Top, Bottom, Left, Right };

        /// <summary>
        /// Handle under the pointer: Inside moves, edge centres and corners resize, Over marks a
        /// frame that can't be modified.
        /// </summary>
        enum HitPoint { None, TopCenter, BottomCenter, LeftCenter, RightCenter, Inside, TopLeft, TopRight, BottomLeft, BottomRight, Over };
        private HitPoint _hitPoint;

        public bool DoSupportWrapping {set { _DoSupportWrapping = value; } }

        public IndicationFramesLayer() : base()
        {
            // The view model and the mouse commands are built here, so both exist before
            // InitViewModel or any mouse input.
            _ViewModel = new FrameSetVM();
            InitMouseReactionHandlers();
        }

        public override void InitViewModel(ViewModelBase vm)
        {
            // Exposes this layer's own FrameSetVM through the outer view model; a view model that
            // doesn't implement IIndicationFramesViewModel is rejected with ArgumentException.
            IIndicationFramesViewModel ivm = vm as IIndicationFramesViewModel;

            if (ivm is IIndicationFramesViewModel)
                ivm.IndicationFramesViewModel = _ViewModel;
            else
                throw new ArgumentException("ViewModel does not contain a subviewmodel for the indication frames layer");
        }

        public void Refresh()
        {
            Update(false);
        }

       
        private void InitMouseReactionHandlers()
        {
            _MouseMoveCommand = new RelayCommand<Tuple<Point, Point>>(MouseMoveCommandHandler);
            _MouseUpLeftCommand = new RelayCommand<Tuple<Point, Point>>(MouseLeftUpCommandHandler);
            _MouseDownLeftCommand = new RelayCommand<Tuple<Point, Point>>(MouseLeftDownCommandHandler);
            _MouseMovePressedLeftCommand = new RelayCommand<Tuple<Point, Point>>(MouseMoveLeftDownCommandHandler);
        }

        public void ResetAddingIndication()
        {
            _askedForAdding = false;
        }
        /// <summary>
        /// Enters adding mode: until the next left press, mouse moves only check whether the
        /// pointer's second point lies in area and show a cross or an arrow.
        /// </summary>
        public void AskForAddingIndication(Viewport area)
        {
            _askedForAdding = true;
            _AreaForAdding = area;
        }

        /// <summary>
        /// Rebuilds all pixel output from scratch; the three collections are cleared first so zones
        /// and labels of moved or hidden frames disappear. A null frame list leaves the previous
        /// output untouched.
        /// </summary>
        protected override void Recompute(bool isFull)
        {
            if (_Frames == null)
                return;
            _HitZones.Clear();
            _frameList.Clear();
            _labelList.Clear();
            for (int i = 0; i < _Frames.Count; i++)
            {
                if (_Frames[i].IsVisible)
                {
                    var frame = _Frames[i].Frame;
                    
                    // Rectangle corners points 
                    var pos = ConvertPositionWorld2Pixel(frame.TopLeft);
                    var size = ConvertDistanceWorld2Pixel(new Point(frame.Width, frame.Height));

                    // Set recommended brush color
                    var brush = new SolidColorBrush(_Frames[i].Color);

                    // alter rectangle if size is negative 
                    if (size.X < 0)
                    {
                        // The converted size is negative on a flipped axis; shifting the origin
                        // and negating keeps a positive size, which Rect needs. E.g. pos.X 200
                        // with size.X -50 becomes pos.X 150, size.X 50.
                        pos.X += size.X;
                        size.X = -size.X;
                    }
                    if (size.Y < 0)
                    {
                        pos.Y += size.Y;
                        size.Y = -size.Y;
                    }

                    var hzs = new List<HitZone>();
                    // Registered under i before the zones are filled, so HitTest can map a hit
                    // back to _Frames[i].
                    _HitZones.Add(i, hzs);
                    
                    hzs.Add(GetHitZone(pos, size));
                    _labelList.Add(GetLabel(_Frames[i], brush, pos, size));

                    AddFrameToList(_frameList, _Frames[i], pos, size, brush);
                    
                    // If wrap around is allowed
                    if (_DoSupportWrapping)
                    {
                        // A frame wraps at the top when it reaches past the initial viewport's top
                        // edge, with the comparison reversed when that viewport's height is
                        // negative; the bottom test mirrors it.
                        var topWrap = (_View.InitViewport.Height > 0 && frame.Top < _View.InitViewport.Top) ||
                            (_View.InitViewport.Height < 0 && frame.Bottom > _View.InitViewport.Top);

                        var bottomWrap = (_View.InitViewport.Height > 0 && frame.Bottom > _View.InitViewport.Bottom) ||
                            (_View.InitViewport.Height < 0 && frame.Top < _View.InitViewport.Bottom);

                        // A frame that overflows both ends gets no copy.
                        if (topWrap && bottomWrap) { topWrap = false; bottomWrap = false; }
                        // Copy positions shift the frame's top by the absolute initial viewport
                        // height: minus for a top wrap, plus for a bottom wrap. The copy keeps the
                        // pixel size computed above.
                        var wrapMaxTop = ConvertPositionWorld2Pixel(new Point(frame.X, frame.Top - Math.Abs(_View.InitViewport.Height)));
                        var wrapMaxBottom = ConvertPositionWorld2Pixel(new Point(frame.X, frame.Top + Math.Abs(_View.InitViewport.Height)));

                        bool withHitZone = topWrap | bottomWrap;

                        var positions = new Point();
                        if (bottomWrap) positions = wrapMaxBottom;
                        if (topWrap) positions = wrapMaxTop;

                        // The copy gets its own hit zone under the same index, so grabbing it
                        // edits the same MarkerFrame.
                        if (withHitZone) hzs.Add(GetHitZone(positions, size));
                            
                        // Add Label / Add imposter frame
                        if (bottomWrap) _labelList.Add(GetLabel(_Frames[i], brush, wrapMaxBottom, size));
                        // Both kinds of copy are drawn with the frame's own style, while only a
                        // bottom-wrap copy gets a label.
                        if (withHitZone) AddFrameToList(_frameList, _Frames[i], positions, size, brush);
                    }
                }
            }
        }

        private HitZone GetHitZone(Point pos, Point size)
        {
            // E.g. with _t_px of 4, pos (100,100) and size (50,30) give ExtZone (96,96,58,38) and
            // Frame (100,100,50,30).
            return new HitZone { ExtZone = new Rect(pos.X - _t_px, pos.Y - _t_px, size.X + 2 * _t_px, size.Y + 2 * _t_px), 
                Frame = new Rect(pos.X, pos.Y, size.X, size.Y) };
        }

        private DefaultLabelDO GetLabel(MarkerFrame frame, SolidColorBrush color, Point pos, Point size)
        {
            // Vertical gap in pixels between the frame top and the label position.
            int f = 14;

            // When the frame starts left of the initial viewport's left edge, with the test
            // reversed for negative width, the label is right-aligned to the frame's right edge
            // instead.
            var reverse = (_View.InitViewport.Width > 0 && frame.Frame.Left < _View.InitViewport.Left)
                || (_View.InitViewport.Width < 0 && frame.Frame.Right > _View.InitViewport.Left);
            
            var l = new DefaultLabelDO();
            var s = frame.Label;
            // Appending to a null label yields "*", so the null check below only catches inactive
            // frames without a label.
            if (frame.IsActive) s += "*";
            if (s == null) s = "";

            Size text_size = Labels.MeasureString(s, l.Typeface, l.FontSize, color);

            // E.g. pos.X 100, size.X 50 and text width 30 give 120 when reversed, 100 otherwise.
            var lpos = reverse ? pos.X + size.X - text_size.Width : pos.X;

            // pos is a copy of the caller's Point, so this only lifts the label: pos.Y 100 gives
            // label Y 84 for an active frame, 86 otherwise.
            if (frame.IsActive) pos.Y -= 2;

            l.Label = s;
            l.Pos = new Point(lpos, pos.Y - f);
            l.Color = color;

            return l;
        }

        private void AddFrameToList(ObservableCollection<FrameDO> frameList, MarkerFrame frame, Point pos, Point size, SolidColorBrush color)
        {
            // List order: highlight for active frames, the frame itself, then the inner line for
            // DoubleLine frames.
            if (frame.IsActive) frameList.Add(AddHighlight(pos, size, color));

            frameList.Add(AddFrame(frame, pos, size, color));

            if (frame.LineType == LinePattern.DoubleLine) frameList.Add(AddDoubleLine(pos, size, color));
        }

        private FrameDO AddFrame(MarkerFrame frame, Point pos, Point size, SolidColorBrush color)
        {
            // DottedBold is the only style drawn 3 thick; all others use 2.
            return new FrameDO { Pos = pos, Width = size.X, Height = size.Y, Color = color, 
                Thickness = frame.LineType == LinePattern.DottedBold ? 3 : 2,
                LinePattern = ConvertLinePattern(frame.LineType)
            };
        }

        private DoubleCollection ConvertLinePattern(LinePattern type)
        {
            // Dashed gives 4 on, 4 off; both dotted styles give 1 on, 1 off and differ only by
            // thickness in AddFrame; any other pattern returns null, so no dash array is set.
            switch(type) {
                case LinePattern.Dashed :
                    return new DoubleCollection() { 4.0, 4.0 };
                case LinePattern.DottedBold:
                    return new DoubleCollection() { 1.0, 1.0 };
                case LinePattern.Dotted:
                    return new DoubleCollection() { 1.0, 1.0 };
            }
            return null;
        }

        private static FrameDO AddDoubleLine(Point pos, Point size, SolidColorBrush color)
        {
            int t_double = 3;
            // Inner rectangle inset 3 pixels on every side, with no pattern and thickness 2: a
            // 50x30 frame at (100,100) gets 44x24 at (103,103).
            return new FrameDO
            {
                Pos = new Point(pos.X + t_double, pos.Y + t_double),
                Width = size.X - 2 * t_double,
                Height = size.Y - 2 * t_double,
                Color = color,
                Thickness = 2
            };
        }

        private FrameDO AddHighlight(Point pos, Point size, Brush color)
        {
            // Grown by _th_hl on every side: 50x30 at (100,100) gives 56x36 at (97,97).
            return new FrameDO { Pos = new Point(pos.X - _th_hl, pos.Y - _th_hl),
                Width = size.X + _th_hl * 2, Height = size.Y + _th_hl * 2, Color = color, Thickness = _th_hl };
        }

        protected override void UpdateViewModel(bool isFull)
        {
            // Passes the collections filled by Recompute to the view model.
            _ViewModel.Frames = _frameList;
            _ViewModel.LabelsList.SetLabelsList(_labelList);
        }

        private void UpdateFrameList(ObservableCollection<FrameDO> frameList, MarkerFrame frame, Point pos, Point size, SolidColorBrush color, bool copy, Point copy_pos)
        {
            AddFrameToList(frameList, frame, pos, size, color);
            if (copy)
                AddFrameToList(frameList, frame, copy_pos, size, color);
        }

        private Cursor HitPoint2Cursor(HitPoint p)
        {
            // Maps handles to resize cursors; None falls through to the arrow.
            switch (p)
            {
                case HitPoint.Inside :
                    return Cursors.SizeAll;
                case HitPoint.BottomCenter :
                case HitPoint.TopCenter :
                    return Cursors.SizeNS;
                case HitPoint.LeftCenter :
                case HitPoint.RightCenter :
                    return Cursors.SizeWE;
                case HitPoint.TopLeft:
                case HitPoint.BottomRight:
                    return Cursors.SizeNWSE;
                case HitPoint.TopRight:
                case HitPoint.BottomLeft:
                    return Cursors.SizeNESW;
                case HitPoint.Over :
                    return Cursors.Hand;
            }
            return Cursors.Arrow;
        }

        // Finds frames which contain this point - returns indexes of the closes ones (many with equal distance)
        private List<HitPosition> FindMinDistanceMarkerFrame(Point p_pix)
        {
            // dist is shared across all frames and zones and only falls, so a zone is accepted
            // only if one of its edges is at least as close as the best so far.
            var index = new List<HitPosition>();
            float dist = Single.MaxValue;
            for (int i = 0; i < _Frames.Count; i++)
            {
                List<HitZone> hzs;
                if (!_HitZones.TryGetValue(i, out hzs) || hzs == null) continue;
                foreach (var hz in hzs)
                {
                    if (hz.ExtZone.Contains(p_pix))
                    {
                        var f = hz.Frame;
                        // accept if distance smaller than others
                        float d_top = (float)Math.Abs(p_pix.Y - f.Top);
                        float d_bottom = (float)Math.Abs(p_pix.Y - f.Bottom);
                        float d_left = (float)Math.Abs(f.Left - p_pix.X);
                        float d_right = (float)Math.Abs(f.Right - p_pix.X);
                        bool acc = false;
                        Side side = Side.None;
                        // Sides are tried top, bottom, right, left with <=, so on a tie the later
                        // one wins. E.g. (105,150) in a frame at (100,100) sized 200x100: d_top
                        // 50, d_bottom 50, d_right 195, d_left 5; the side ends as Left with dist
                        // 5.
                        if (d_top <= dist)
                        {
                            dist = d_top;
                            side = Side.Top;
                            acc = true;
                        }
                        if (d_bottom <= dist)
                        {
                            dist = d_bottom;
                            side = Side.Bottom;
                            acc = true;
                        }
                        if (d_right <= dist)
                        {
                            dist = d_right;
                            side = Side.Right;
                            acc = true;
                        }
                        if (d_left <= dist)
                        {
                            dist = d_left;
                            side = Side.Left;
                            acc = true;
                        }
                        if (acc)
                        {
                            var hp = new HitPosition { Idx = i, Side = side, d_top = d_top, d_bottom = d_bottom, d_left = d_left, d_right = d_right };
                            bool addit = true;
                            if (index.Count > 0)
                            {
                                /// if we find closer frame, clear list 
                                /// if other frame is found with the same distance add it to list 
                                /// but try to distinguish top-left or top-right cases
                                var prev_v = index.First().Min;
                                if (prev_v > dist)
                                    index.Clear();
                                else if (prev_v < dist)
                                    addit = false;
                            }
                            if (addit) index.Add(hp);
                        }
                    }
                }
            }
            return index;
        }

        private Tuple<int, HitPoint> HitTest(Point p_pix)
        {
            // Returns index -1 and None when nothing is hit; otherwise the first nearest entry
            // decides.
            var hitp_tmp = HitPoint.None;
            int idx = -1;
            var ph = FindMinDistanceMarkerFrame(p_pix);
            if (ph.Count > 0)
            {
                if (ph.Count > 1)
                    Trace.WriteLine("More than one picked indication");
                var p = ph.First();
                if (p != null) idx = p.Idx;
                // Read-only frames always give Over, whatever part of them is under the pointer.
                if (_Frames[p.Idx].IsModifiable == false)
                    hitp_tmp = HitPoint.Over;
                else
                {
                    // ugly hardcode but works...
                    hitp_tmp = HitPoint.Inside;
                    // Corners win over edge centres when the other axis is also within _2t_px,
                    // e.g. side Top with d_left below _2t_px gives TopLeft; if the nearest side's
                    // own distance is at least _2t_px, no branch matches and the result stays
                    // Inside.
                    switch (p.Side)
                    {
                        case Side.Top:
                            if (p.d_left < _2t_px)
                                hitp_tmp = HitPoint.TopLeft;
                            else if (p.d_right < _2t_px)
                                hitp_tmp = HitPoint.TopRight;
                            else if (p.d_top < _2t_px)
                                hitp_tmp = HitPoint.TopCenter;
                            break;
                        case Side.Bottom:
                            if (p.d_left < _2t_px)
                                hitp_tmp = HitPoint.BottomLeft;
                            else if (p.d_right < _2t_px)
                                hitp_tmp = HitPoint.BottomRight;
                            else if (p.d_bottom < _2t_px)
                                hitp_tmp = HitPoint.BottomCenter;
                            break;
                        case Side.Left:
                            if (p.d_top < _2t_px)
                            {
                                hitp_tmp = HitPoint.TopLeft;
                            }
                            else if (p.d_bottom < _2t_px)
                                hitp_tmp = HitPoint.BottomLeft;
                            else if (p.d_left < _2t_px)
                            {
                                hitp_tmp = HitPoint.LeftCenter;
                            }
                            break;
                        case Side.Right:
                            if (p.d_top < _2t_px)
                            {
                                hitp_tmp = HitPoint.TopRight;
                            }
                            else if (p.d_bottom < _2t_px)
                                hitp_tmp = HitPoint.BottomRight;
                            else if (p.d_right < _2t_px)
                            {
                                hitp_tmp = HitPoint.RightCenter;
                            }
                            break;
                    }
                }
            }

            return new Tuple<int, HitPoint>(idx, hitp_tmp);
        }

        private HitPoint FixHitPoint(HitPoint hp)
        {
            // Turns the handle found on screen into the edge of the world rectangle, mirroring
            // left/right when the initial viewport width is negative and top/bottom when its
            // height is negative; corners mirror on both axes as needed.
            switch(hp)
            {
                case HitPoint.LeftCenter:
                    if (_View.InitViewport.Width < 0) hp = HitPoint.RightCenter; break;
                case HitPoint.RightCenter:
                    if (_View.InitViewport.Width < 0) hp = HitPoint.LeftCenter; break;
                case HitPoint.TopCenter:
                    if (_View.InitViewport.Height < 0) hp = HitPoint.BottomCenter; break;
                case HitPoint.BottomCenter:
                    if (_View.InitViewport.Height < 0) hp = HitPoint.TopCenter; break;
                case HitPoint.TopLeft:
                    if (_View.InitViewport.Width < 0 && _View.InitViewport.Height < 0) hp = HitPoint.BottomRight;
                    else if (_View.InitViewport.Width < 0) hp = HitPoint.TopRight;
                    else if (_View.InitViewport.Height < 0) hp = HitPoint.BottomLeft;
                    break;
                case HitPoint.TopRight:
                    if (_View.InitViewport.Width < 0 && _View.InitViewport.Height < 0) hp = HitPoint.BottomLeft;
                    else if (_View.InitViewport.Width < 0) hp = HitPoint.TopLeft;
                    else if (_View.InitViewport.Height < 0) hp = HitPoint.BottomRight;
                    break;
                case HitPoint.BottomLeft:
                    if (_View.InitViewport.Width < 0 && _View.InitViewport.Height < 0) hp = HitPoint.TopRight;
                    else if (_View.InitViewport.Width < 0) hp = HitPoint.BottomRight;
                    else if (_View.InitViewport.Height < 0) hp = HitPoint.TopLeft;
                    break;
                case HitPoint.BottomRight:
                    if (_View.InitViewport.Width < 0 && _View.InitViewport.Height < 0) hp = HitPoint.TopLeft;
                    else if (_View.InitViewport.Width < 0) hp = HitPoint.BottomLeft;
                    else if (_View.InitViewport.Height < 0) hp = HitPoint.TopRight;
                    break;
            }
            return hp;
        }

        #region Mouse_Hitting_Actions

        /// <summary>
        /// Mouse move handler
        /// </summary>
        protected virtual void MouseMoveCommandHandler(Tuple<Point, Point> pos)
        {
            // In adding mode no hit testing happens; only pos.Item2 is tested against the area.
            if (_askedForAdding) {
                var p = pos.Item2;
                var possible = _AreaForAdding.Contains(p);
                _addAllowed = possible;
                RiseCursorChanged(possible ? Cursors.Cross : Cursors.Arrow);
                return;
            }

            if (_HitZones == null)
                return;
            // pos.Item1 is compared with the pixel hit zones.
            var hp = HitTest(pos.Item1);
            RiseCursorChanged(HitPoint2Cursor(hp.Item2));
        }

        /// <summary>
        /// Left mouse down handlers - select side of the rectangle to be dragged
        /// </summary>
        /// <param name="pos"></param>
        protected virtual void MouseLeftDownCommandHandler(Tuple<Point, Point> pos)
        {
            if (_askedForAdding) {
                // One press ends adding mode whether or not it landed in the allowed area.
                if (_addAllowed)
                    OnNewMarkerPositionSelected?.BeginInvoke(pos.Item2, null, null);
                _askedForAdding = false;
                return;
            }

            if (_HitZones == null)
                return;
            var hp = HitTest(pos.Item1);
            // A press where nothing is hit changes no state.
            var mf = hp.Item1 == -1 ? null : _Frames[hp.Item1];
            if (mf != null)
            {
                // Only modifiable frames become drag targets; the handle is mirrored once here, so
                // the drag handler works in world orientation.
                if (mf.IsModifiable)
                {
                    _lastModifiedFrame = mf;
                    _hitPoint = FixHitPoint(hp.Item2);
                }
                else
                {
                    _lastModifiedFrame = null;
                    _hitPoint = HitPoint.None;
                }
                // Raised for read-only frames too.
                OnMarkerFramePicked?.Invoke(mf);
            }
        }

        /// <summary>
        /// Left mouse move handler - moves selected side
        /// </summary>
        /// <param name="pos"></param>
        protected virtual void MouseMoveLeftDownCommandHandler(Tuple<Point, Point> pos)
        {
            // The second point is treated as a world offset: a move subtracts it from top and
            // left, a resize changes only the edges the handle owns.
            var scaled_pos = pos.Item2;
            if (_lastModifiedFrame != null && _hitPoint != HitPoint.None)
            {
                // World position                
                var top = _lastModifiedFrame.Frame.Top;
                var left = _lastModifiedFrame.Frame.Left;
                var width = _lastModifiedFrame.Frame.Width;
                var height = _lastModifiedFrame.Frame.Height;

                switch (_hitPoint)
                {
                    case HitPoint.Inside:
                        top -= scaled_pos.Y;
                        left -= scaled_pos.X;
                        break;
                    case HitPoint.BottomCenter:
                        // The top stays and the bottom follows, never leaving less than the
                        // minimum height.
                        height = Math.Max(_MinIndicationSize, height - scaled_pos.Y);
                        break;
                    case HitPoint.TopCenter:
                        // E.g. top 0, height 1, minimum 0.05: an offset Y of -0.2 gives height 0.8
                        // and top 0.2, bottom still at 1; Y of -0.98 would give 0.02, so height
                        // becomes 0.05 and top stays 0.
                        height += scaled_pos.Y;
                        if (height > _MinIndicationSize)
                            top -= scaled_pos.Y;
                        else
                            height = _MinIndicationSize;
                        break;
                    case HitPoint.LeftCenter:
                        // Same rule on the x axis, except that reaching exactly the minimum still
                        // moves the left edge.
                        width += scaled_pos.X;
                        if (width >= _MinIndicationSize)
                            left -= scaled_pos.X;
                        else
                            width = _MinIndicationSize;
                        break;
                    case HitPoint.RightCenter:
                        width -= scaled_pos.X;
                        if (width < _MinIndicationSize) width = _MinIndicationSize;
                        break;
                    case HitPoint.TopLeft:
                        // Corners apply the two edge rules independently, each with its own clamp.
                        width += scaled_pos.X;
                        height += scaled_pos.Y;
                        if (width >= _MinIndicationSize) left -= scaled_pos.X;
                        else width = _MinIndicationSize;
                        if (height >= _MinIndicationSize) top -= scaled_pos.Y;
                        else height = _MinIndicationSize;
                        break;
                    case HitPoint.TopRight:
                        width -= scaled_pos.X;
                        height += scaled_pos.Y;

                        if (width < _MinIndicationSize) width = _MinIndicationSize;
                        if (height >= _MinIndicationSize) top -= scaled_pos.Y;
                        else height = _MinIndicationSize;
                        break;
                    case HitPoint.BottomLeft:
                        width += scaled_pos.X;
                        height -= scaled_pos.Y;
                        if (width >= _MinIndicationSize) left -= scaled_pos.X;
                        else width = _MinIndicationSize;
                        if (height < _MinIndicationSize) height = _MinIndicationSize;
                        break;
                    case HitPoint.BottomRight:
                        width -= scaled_pos.X;
                        height -= scaled_pos.Y;
                        if (width < _MinIndicationSize) width = _MinIndicationSize;
                        if (height < _MinIndicationSize) height = _MinIndicationSize;
                        break;
                }

                // Every resize handle clamps width and height to at least _MinIndicationSize;
                // Recompute(true) then rebuilds the pixel frames and hit zones from the new world
                // Rect.
                _lastModifiedFrame.Frame = new Rect(left, top, width, height);
                Recompute(true);
            }
        }

        /// <summary>
        /// Left mouse up handler - notification of changed size
        /// </summary>
        /// <param name="pos"></param>
        protected virtual void MouseLeftUpCommandHandler(Tuple<Point, Point> pos)
        {
            // clear last modified indication 
            _hitPoint = HitPoint.None;
            // Release ends the drag, so later moves with the button held do nothing until the next
            // press.
            if (_lastModifiedFrame != null)
            {
                // The reference is cleared right after, but the handler still receives the frame
                // object itself.
                OnMarkerFrameChanged?.BeginInvoke(_lastModifiedFrame, null, null);
                _lastModifiedFrame = null;
            }
        }
        #endregion
    }
}
