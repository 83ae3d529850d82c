/*
 * Draws a movable cross cursor over the data view: one vertical line, one horizontal line, and a
 * coordinate label for each. The user moves it by clicking or by dragging with the left mouse
 * button. The position is kept in world coordinates. Recompute turns it into pixel lines, hit
 * strips and labels through the drawing helper, and UpdateViewModel hands the lines and labels to
 * the cross cursor view model. Mouse commands choose the grabbed part on press, shift the position
 * on drag, clamp it to the initial viewport, raise the move events and redraw.
 */
using System;
using VisualControlElements;
using VisualControlElements.Cursors;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using VisualizationComponentInterfaces;

namespace DataViewControlsDrawingLayers
{
  public class CrossCursorLayer : InteractiveObjectLayer
  {
    /// <summary>
    /// Occurs when mouse click changes the cursor position (inside the masked area)  void Func(Point );
    /// </summary>
    public event Action<Point> OnCursorMovedW;

    /// <summary>
    /// Occurs when mouse click changes the cursor position (inside the masked area)  void Func(p_world, p_sample);
    /// </summary>
    public event Action<Tuple<Point, Point>> OnCursorMovedWS;

    /// <summary>
    /// The sample position is computed once for the second event. Both events are started with
    /// BeginInvoke, so this method returns without waiting for the handlers.
    /// </summary>
    protected void RiseCursorMoved()
    {
      Point p_sample = _View.SampleConvertor.ConvertPositionWorld2Samples(_Position_w);

      if (OnCursorMovedW != null) OnCursorMovedW.BeginInvoke(_Position_w, null, null);
      if (OnCursorMovedWS != null) OnCursorMovedWS.BeginInvoke(new Tuple<Point, Point>(_Position_w, p_sample), null, null);
    }

    #region ConfigurationProperties
    /// <summary>
    /// Is vertical line visibile?
    /// </summary>
    public bool IsVerticalLineVisible { get; set; } = true;

    /// <summary>
    /// Is horizontal line visible?
    /// </summary>
    public bool IsHorizontalLineVisible { get; set; } = true;

    /// <summary>
    /// are Horizontal and verical labels visible?
    /// </summary>
    public bool IsLabelsVisible { get; set; } = true;

    /// <summary>
    /// Actual position of the cursor [x,y] in world coordinates
    /// </summary>
    public Point Position
    {
      get { return _Position_w; }

      set
      {
        // Setting Position only redraws. It neither clamps the value nor raises the move events,
        // which happen only after mouse actions.
        _Position_w = value; Update();
      }
    }

    /// <summary>
    /// Actual position of the cursor [x,y] in image data
    /// </summary>
    public Point PositionInSamples
    {
      // Derived from the world position on every read; nothing is cached.
      get { return _View.SampleConvertor.ConvertPositionWorld2Samples(_Position_w); }
    }

    /// <summary>
    /// Actual position of the cursor [x,y] in control data pixels
    /// </summary>
    public Point PositionInPixels
    {
      get { return _View.PixelConvertor.ConvertPositionWorld2Pixel(_Position_w); }
    }

    /// <summary>
    /// Switch visibility of the cross cursor
    /// </summary>
    public bool IsCrossCursorVisible
    {
      get { return _IsVisible; }
      set
      {
        _IsVisible = value;

        // Only the view model's visibility changes here, but the mouse handlers also check
        // _IsVisible, so a hidden cursor ignores clicks and drags.
        _ViewModel.Visibility = _IsVisible ? Visibility.Visible : Visibility.Hidden;
      }
    }

    /// <summary>
    /// Color of the cursor
    /// </summary>
    public Color CursorColor 
    { 
      // The brush is replaced without calling Update, so the new color appears only at the next
      // recompute.
      set { _Color = new SolidColorBrush(value); } 
    }

    /// <summary>
    /// Unlike CursorColor, this setter redraws at once.
    /// </summary>
    public double LineThickness { set { _lineThinkness = value; Update(); } }

    public ICoordinateFormatter2D CoordinateConverter
    {
      // The formatter supplies the label text on the next recompute, which this setter triggers at
      // once.
      set { _LabelConverter = value; Update(); }
    }

    #endregion

    #region Attributes
    protected bool _IsVisible = true;

    /// <summary>
    /// Postition of the cursor [x,y] in world coordinates
    /// -- redundant information (also contained in lines)
    /// </summary>
    protected Point _Position_w;

    protected ICoordinateFormatter2D _LabelConverter;

    protected CrossCursorVM _ViewModel;

    protected Brush _Color = Brushes.LimeGreen;

    protected double _lineThinkness = 1;

    #endregion

    #region LabelAttributes
    // label formatting
    protected Typeface _labelTypeface;
    protected double _labelFontSize;

    /// <summary>
    /// Pixel-space lines, rebuilt on every Recompute and pushed to the view model in
    /// UpdateViewModel.
    /// </summary>
    protected LineDO _lineVI;
    protected LineDO _lineHI;

    /// <summary>
    /// Strips of width _2t_px around each line, spanning the bitmap. With tolerance 4 and the
    /// vertical line at pixel x 100, the strip covers x 96 to 104.
    /// </summary>
    protected Rect _hitAreaV;
    protected Rect _hitAreaH;

    protected LabelDO _labelV;
    protected LabelDO _labelH;
    #endregion


    public CrossCursorLayer()
    {
      _ViewModel = new CrossCursorVM();
      InitLabelSettings();
      InitMouseReactionHandlers();
    }

    public override void InitViewModel(WPFShared.ViewModelBase vm)
    {
      ICrossCursorViewModel target = vm as ICrossCursorViewModel;
      if (target != null)
        target.CrossCursorViewModel = _ViewModel;
      else
      {
        string message = "ViewModel does not contain a subviewmodel for the cross cursor layer";
        throw new Exception(message);
      }
    }

    /// <summary>
    /// Initialize label properties
    /// </summary>
    protected void InitLabelSettings()
    {
      DefaultLabelDO d = new DefaultLabelDO();
      _labelTypeface = new Typeface(d.FontFamily, FontStyles.Normal, d.FontWeight, FontStretches.Normal);
      _labelFontSize = d.FontSize;
      // Default label formatter, used until CoordinateConverter is set.
      _LabelConverter = new TrivialConverter2D();
    }

    #region MouseReactions
    /// <summary>
    /// Records which part a drag moves. All means the press landed where both hit strips cross.
    /// </summary>
    protected enum SelectedPart { None, All, Vertical, Horizontal };
    protected SelectedPart _Selected;

    protected virtual void InitMouseReactionHandlers()
    {
      _MouseMoveCommand = new WPFShared.RelayCommand<Tuple<Point, Point>>(MouseMoveCommandHandler);
      _MouseUpLeftCommand = new WPFShared.RelayCommand<Tuple<Point, Point>>(MouseLeftUpCommandHandler);
      _MouseDownLeftCommand = new WPFShared.RelayCommand<Tuple<Point, Point>>(MouseLeftDownCommandHandler);
      _MouseMovePressedLeftCommand = new WPFShared.RelayCommand<Tuple<Point, Point>>(MouseMoveLeftPressedHanler);
    }
    #endregion

    #region DrawingOperations

    /// <summary>
    /// Update lines and labels
    /// </summary>
    protected override void Recompute(bool isFull)
    {
      // _DrawingHelper is created only when the view descriptor is assigned; before that, nothing
      // is computed and the lines and labels stay null.
      if (_DrawingHelper == null)
        return; // not initialized

      _lineVI = _DrawingHelper.VerticalLine(_Position_w.X, _Color, _lineThinkness);
      _lineHI = _DrawingHelper.HorizontalLine(_Position_w.Y, _Color, _lineThinkness, null);

      _lineVI.Visibility = (IsVerticalLineVisible) ? Visibility.Visible : Visibility.Hidden;
      _lineHI.Visibility = (IsHorizontalLineVisible) ? Visibility.Visible : Visibility.Hidden;

      Size bitmapSize = _View.BitmapSize;
      // The vertical line has a constant pixel X, so its From point is enough to place the strip.
      _hitAreaV = new Rect(_lineVI.From.X - _t_px, 0, _2t_px, bitmapSize.Height);
      _hitAreaH = new Rect(0, _lineHI.From.Y - _t_px, bitmapSize.Width, _2t_px);

      // Each label is placed relative to its line's start point: the top end of the vertical line
      // and the left end of the horizontal one.
      _labelV = GetVerticalLabel(_lineVI.From);
      _labelH = GetHorizontalLabel(_lineHI.From);
    }

    protected LabelDO GetVerticalLabel(Point p)
    {
      string res = _LabelConverter.GetLabelX((float)_Position_w.X);
      Size s = MeasureString(res);

      double x = p.X + _offset_px;
      // The label sits to the right of the line unless it would reach the right edge, in which
      // case it flips to the left. With width 500, line x 480, offset 5 and label width 40: 485+40
      // ≥ 500, so x = 480−5−40 = 435.
      if (_View.BitmapSize.Width <= x + s.Width)
        x = p.X - _offset_px - s.Width;

      DefaultLabelDO l = new DefaultLabelDO { Color = _Color };
      l.Label = res;
      l.Pos = new Point(x, _offset_px);
      l.Visibility = IsVerticalLineVisible && IsLabelsVisible ?
        Visibility.Visible : Visibility.Hidden; ;

      return l;
    }

    protected LabelDO GetHorizontalLabel(Point p)
    {
      string res = _LabelConverter.GetLabelY((float)_Position_w.Y);
      Size s = MeasureString(res);

      double y = p.Y;
      // The label normally starts at the line's Y. When the space left below the line is no more
      // than the text height, the label moves up by the font size plus the offset.
      if (s.Height >= _View.BitmapSize.Height - p.Y)
        y = p.Y - _labelFontSize - _offset_px;

      DefaultLabelDO l = new DefaultLabelDO { Color = _Color };
      l.Label = res;
      l.Pos = new Point(_offset_px, y);
      l.Visibility = IsHorizontalLineVisible && IsLabelsVisible ?
        Visibility.Visible : Visibility.Hidden;

      return l;
    }

    protected Size MeasureString(string label)
    {
      return Labels.MeasureString(label, _labelTypeface, _labelFontSize, _Color);
    }

    protected override void UpdateViewModel(bool isFull)
    {
      // Both lists are rebuilt in full on every update, with the vertical item first.
      _ViewModel.LinesSet.SetLinesList(new System.Collections.Generic.List<LineDO> { _lineVI, _lineHI });

      _ViewModel.LabelsSet.SetLabelsList(new System.Collections.Generic.List<LabelDO> { _labelV, _labelH });
    }
    #endregion

    #region MouseReactionHandling

    protected virtual void MouseMoveCommandHandler(Tuple<Point, Point> pos)
    {
      if (!_IsVisible)
        return;

      Point p = pos.Item1;

      // The crossing is tested first because it also lies inside each single strip, so the else-if
      // order decides the cursor shape.
      if (_hitAreaV.Contains(p) && _hitAreaH.Contains(p))
        RiseCursorChanged(Cursors.SizeAll);
      else if (_hitAreaV.Contains(p))
        RiseCursorChanged(Cursors.SizeWE);
      else if (_hitAreaH.Contains(p))
        RiseCursorChanged(Cursors.SizeNS);
      else
        RiseCursorChanged(Cursors.Arrow);
    }

    protected virtual void MouseLeftDownCommandHandler(Tuple<Point, Point> pos)
    {
      if (!_IsVisible)
        return;

      // Cleared on every press, so a press outside both strips leaves nothing selected for
      // dragging.
      _Selected = SelectedPart.None;
      Point p = pos.Item1;
      if (_hitAreaV.Contains(p) && _hitAreaH.Contains(p))
        _Selected = SelectedPart.All;
      else if (_hitAreaV.Contains(p))
        _Selected = SelectedPart.Vertical;
      else if (_hitAreaH.Contains(p))
        _Selected = SelectedPart.Horizontal;
      else // behave as click on Cursor click
      {
        // Item1 is tested against the pixel hit strips, while Item2 is written straight into the
        // world position.
        Point p_c = pos.Item2;
        _Position_w.X = p_c.X;
        _Position_w.Y = p_c.Y;
        KeepInRange();
        RiseCursorMoved();
        Update();
      }
    }

    protected virtual void MouseLeftUpCommandHandler(Tuple<Point, Point> pos)
    {
      // Releasing the button only ends the drag; the position was already updated while moving.
      if (_Selected != SelectedPart.None)
        _Selected = SelectedPart.None;
    }

    protected virtual void MouseMoveLeftPressedHanler(Tuple<Point, Point> deltas)
    {
      if (!_IsVisible)
        return;

      if (_Selected == SelectedPart.None)
        return;

      // Only Item2 is used, and it is subtracted from the world position: X 10 with delta 2
      // becomes 8.
      var delta = deltas.Item2;
      double delta_x = delta.X;
      double delta_y = delta.Y;
      if (_Selected == SelectedPart.All)
      {   // both coordinates
        _Position_w.X = _Position_w.X - delta_x;
        _Position_w.Y = _Position_w.Y - delta_y;
      }
      else if (_Selected == SelectedPart.Vertical)
      {
        _Position_w.X = _Position_w.X - delta_x;

      }
      else if (_Selected == SelectedPart.Horizontal)
      {
        _Position_w.Y = _Position_w.Y - delta_y;
      }

      // The position is clamped before the events are raised, so listeners and the redraw see the
      // bounded value.
      KeepInRange();
      RiseCursorMoved();
      Update();
    }
    #endregion

    /// <summary>
    /// Clamps the world position to the initial viewport and allows reversed axes. With Left 100
    /// and Right 0, an X of 120 becomes 100 and an X of −5 becomes 0.
    /// </summary>
    protected virtual void KeepInRange()
    {
      var initViewport = _View.InitViewport;
      // keep them in the ranges
      if (initViewport.Left < initViewport.Right)
      {
        if (_Position_w.X < initViewport.Left)
          _Position_w.X = initViewport.Left;
        if (_Position_w.X > initViewport.Right)
          _Position_w.X = initViewport.Right;
      }
      else
      {
        if (_Position_w.X > initViewport.Left)
          _Position_w.X = initViewport.Left;
        if (_Position_w.X < initViewport.Right)
          _Position_w.X = initViewport.Right;
      }

      if (initViewport.Top < initViewport.Bottom)
      {
        if (_Position_w.Y < initViewport.Top)
          _Position_w.Y = initViewport.Top;
        if (_Position_w.Y > initViewport.Bottom)
          _Position_w.Y = initViewport.Bottom;
      }
      else
      {
        if (_Position_w.Y > initViewport.Top)
          _Position_w.Y = initViewport.Top;
        if (_Position_w.Y < initViewport.Bottom)
          _Position_w.Y = initViewport.Bottom;
      }
    }
  }
}
