/*
 * Draws a set of horizontal level gates as WPF line, label and triangle marker objects and lets
 * the mouse select, resize, move and reposition them. Gates are cloned in from the caller, and
 * Recompute turns each one into pixel lines, a stacked range label, an optional marker and hit
 * rectangles. UpdateViewModel then pushes those lists into the gates view model. Mouse handlers
 * test the hit rectangles saved by the last Recompute and edit the gate list in place.
 * GateChangedEvent reports the result either on left-button release or after a right double-click.
 */
namespace SignalViewControlLibrary
{
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Globalization;

using DataViewControlLayering;
using DataViewControlsDrawingLayers;
using VisualControlElements;

using WPFShared;

/// <summary>
/// gates, lines and labels
/// </summary>
public class SignalAnalysisGatesLayer: InteractiveObjectLayer
{
	/// <summary>
	/// Raised with the gate index and its gate; on left-button release the gate is a clone, after a
	/// right double-click it is the layer's own instance.
	/// </summary>
	public event Action<int, LevelGateExt> GateChangedEvent;
	public event Action<int> SelectedGateChangedEvent;
	public event Action DoubleClickOutsideEvent;

	/// <summary>
	/// Pixel rectangles for one active gate: the two end ticks (resize) and the horizontal bar
	/// (move).
	/// </summary>
	protected class HitArea
	{
		public Rect Left;
		public Rect Right;
		public Rect Center;
	};

	protected enum SelectedPart
	{
		Left,
		Right,
		Center
	};

	/// <summary>
	/// Holds the line, label and polygon sets that UpdateViewModel fills; it is created here and
	/// handed to the host view model by InitViewModel.
	/// </summary>
	protected GatesSetVM _ViewModel;
	protected List<LevelGateExt> _Gates;
	protected List<LineDO> _GateLines;
	protected List<LabelDO> _Labels;
	protected List<PolygoneDO> _Markers;

	public FontFamily LabelFont { get; set; } = new FontFamily("Tahoma");
	public double LabelFontSize { get; set; } = 12;
	protected Brush _markerColor = new SolidColorBrush(Colors.Yellow);

	/// <summary>
	/// Indexed like _Gates and rebuilt by Recompute; an entry is null for an inactive gate, so only
	/// active gates can be dragged.
	/// </summary>
	protected HitArea[] _HitAreaPan;
	/// <summary>
	/// One rectangle per gate around the whole gate, used by a left double-click to pick a gate.
	/// </summary>
	protected Rect[] _HitAreaActive;
	/// <summary>
	/// Index of the gate being dragged, or -1 when no drag is in progress; it is set on left-button
	/// down and cleared on release.
	/// </summary>
	protected int _SelectedId = -1;
	protected SelectedPart _SelectedPart;

	// constructor
	public SignalAnalysisGatesLayer() : base()
	{
		_ViewModel = new GatesSetVM();
		InitMouseReactionHandlers();
	}

	// ViewModel
	public override void InitViewModel(ViewModelBase vm)
	{
		// Fails with an exception unless the host view model implements IGated1ViewControl.
		if (vm is IGated1ViewControl)
		{
			(vm as IGated1ViewControl).Gates1ViewModel = _ViewModel;
		}
		else
		{
			throw new Exception("ViewModel does not contain a subviewmodel for the gates layer");
		}
	}

	// mouse reactions
	protected void InitMouseReactionHandlers()
	{
		_MouseMoveCommand = new RelayCommand<Tuple<Point, Point>>(MouseMoveCommandHandler);
		_MouseDownLeftCommand = new RelayCommand<Tuple<Point, Point>>(MouseLeftDownCommandHandler);
		_MouseUpLeftCommand = new RelayCommand<Tuple<Point, Point>>(MouseLeftUpCommandHandler);
		_MouseMovePressedLeftCommand = new RelayCommand<Tuple<Point, Point>>(MouseMoveLeftPressedHanler);
		_MouseDoubleClickLeftCommand = new RelayCommand<Tuple<Point, Point>>(MouseDoubleClickLeftHandler);
		_MouseDoubleClickRightCommand = new RelayCommand<Tuple<Point, Point>>(MouseDoubleClickRightHandler);
	}

	// Markers Color
	public Color MarkerColor { set { _markerColor = new SolidColorBrush(value); } }

	// Gates
	public List<LevelGateExt> Gates
	{
		set
		{
			_SelectedId = -1;
			// Each incoming gate is cloned, so later drags do not change the caller's objects. The
			// drag state is cleared just above.
			_Gates = value.Select(g => (LevelGateExt)g.Clone()).ToList();
			Update(false);
		}
	}

	/// <summary>
	/// Marks only gate ind as active; an index of -1 or one out of range leaves every gate
	/// inactive. It also ends any drag in progress.
	/// </summary>
	public void SelectGate(int ind)
	{
		_SelectedId = -1;
		for (int i = 0; i < _Gates.Count; ++i)
		{
			_Gates[i].IsActive = (ind == i);
		}
		Update(false);
	}

	public bool IsAnySelected()
	{
		if (_Gates == null)
		{
			return false;
		}
		for (int i = 0; i < _Gates.Count; ++i)
		{
			if (_Gates[i].IsActive == true)
			{
				return true;
			}
		}
		return false;
	}

	public void UpdateGateMarker(int ind, Point? marker)
	{
		if (_Gates == null)
		{
			return;
		}
		_Gates[ind].Marker = marker;
		Update(false);
	}

	/// <summary>
	/// Re-centres the gate horizontally on pos.X while keeping its length, and sets its level to
	/// pos.Y. For example, From 10 and To 30 give a centre of 20; pos.X 50 gives dx 30, so the gate
	/// becomes 40 to 60.
	/// </summary>
	protected void MoveGate(int ind, Point pos)
	{
		LevelGateExt g = _Gates[ind];

		double length = g.From;
		double lenght = g.To;
		double center = (length + lenght) / 2;

		double dx = pos.X - center;

		g.From += dx;
		g.To += dx;
		g.Level = pos.Y;
	}

	// Presentation

	protected LineDO CreateNewLine(bool isActive, Color color, Point from, Point to)
	{
		LineDO line = new LineDO();
		line.Visibility = Visibility.Visible;
		// An active gate is drawn with thicker lines than an inactive one.
		line.Thickness = isActive? 1.5: 0.8;
		line.Color = new SolidColorBrush(color);

		line.From = from;
		line.To = to;

		return line;
	}

	protected LabelDO CreateNewLabel(bool isActive, Color color, Point position, string label)
	{
		LabelDO lbl = new LabelDO();
		lbl.Visibility = Visibility.Visible;
		lbl.FontFamily = LabelFont;
		lbl.FontWeight = isActive? FontWeights.Bold: FontWeights.Light;
		lbl.FontSize = LabelFontSize;
		lbl.Color = new SolidColorBrush(color);

		lbl.Pos = position;

		lbl.Label = label;

		return lbl;
	}

	protected PolygoneDO CreateTriangle(List<Point> list)
	{
		PolygoneDO polygon = new PolygoneDO();
		polygon.Color = _markerColor;
		polygon.FillColor = _markerColor;

		polygon.Points = new PointCollection(list);

		return polygon;
	}

	// Recompute
	protected override void Recompute(bool isFull)
	{
		if (_Gates == null)
		{
			return;
		}

		int count = _Gates.Count;
		_GateLines = new List<LineDO>();
		_Labels = new List<LabelDO>();
		_Markers = new List<PolygoneDO>();

		// The arrays are reallocated only when the gate count changes; otherwise every slot is
		// overwritten in the loop below.
		if (_HitAreaPan == null || _HitAreaPan.Length != count)
		{
			_HitAreaPan = new HitArea[count];
		}

		if (_HitAreaActive == null || _HitAreaActive.Length != count)
		{
			_HitAreaActive = new Rect[count];
		}

		for (int i = 0; i < count; ++i)
		{
			LevelGateExt gate = _Gates[i];
			HitArea hitAreaPan;
			Rect hitAreaActive;
			var list = RecomputeGate(gate, out hitAreaPan, out hitAreaActive);
			_GateLines.AddRange(list);
			_HitAreaPan[i] = hitAreaPan;
			_HitAreaActive[i] = hitAreaActive;
			if (gate.Marker != null)
			{
				_Markers.Add(RecomputeMarker(gate));
			}
			_Labels.Add(RecomputeLabel(gate, i));
		}
	}

	protected List<LineDO> RecomputeGate(LevelGateExt gate, out HitArea hitAreaPan, out Rect hitAreaActive)
	{
		Color color = gate.Color;
		bool isActive = gate.IsActive;
		// Half-height in pixels of the vertical end ticks.
		int halfWidth = 5;

		Point p0 = ConvertPositionWorld2Pixel(new Point(gate.From, gate.Level));
		Point p1 = ConvertPositionWorld2Pixel(new Point(gate.To, gate.Level));

		double left = p0.X;
		double right = p1.X;
		// Both ends share the same level, so either converted point gives the pixel row.
		double y = p1.Y;
		Point center = new Point(left, y);
		Point center1 = new Point(right, y);
		Point bottom = new Point(left, y - halfWidth);
		Point top = new Point(left, y + halfWidth);
		Point bottom1 = new Point(right, y - halfWidth);
		Point top1 = new Point(right, y + halfWidth);

		// Resize and move areas exist only for the active gate; a null entry makes the mouse
		// handlers skip it.
		if (isActive)
		{
			hitAreaPan = new HitArea
			{
				Left = ReactionArea(bottom, top,    _t_px, 0),
				Right = ReactionArea(bottom1, top1,    _t_px, 0),
				Center = ReactionArea(center, center1, 0, _t_px)
			};
		}
		else
		{
			hitAreaPan = null;
		}

		// Spans from the left tick's lower corner to the right tick's upper corner, which covers
		// the whole gate.
		hitAreaActive = ReactionArea(bottom, top1, _t_px, _t_px);

		List<LineDO> list = new List<LineDO>();

		list.Add(CreateNewLine(isActive, color, center, center1));
		list.Add(CreateNewLine(isActive, color, bottom, top));
		list.Add(CreateNewLine(isActive, color, bottom1, top1));

		// A double-sided gate gets a second tick 4 pixels outside each end.
		if (gate.DoubleSide)
		{
			double WidthHalf = 4;
			Point new_bottom = new Point(bottom.X - WidthHalf, bottom.Y);
			Point new_top = new Point(top.X - WidthHalf, top.Y);
			list.Add(CreateNewLine(isActive, color, new_bottom, new_top));
			new_bottom = new Point(bottom1.X + WidthHalf, bottom1.Y);
			new_top = new Point(top1.X + WidthHalf, top1.Y);
			list.Add(CreateNewLine(isActive, color, new_bottom, new_top));
		}

		return list;
	}

	protected PolygoneDO RecomputeMarker(LevelGateExt gate)
	{
		int halfWidth = gate.IsActive ? 5 : 3;
		Point p0 = ConvertPositionWorld2Pixel(gate.Marker.Value);
		
		List<Point> points = new List<Point>();

		points.Add(p0);

		// The triangle's apex sits at the marker. Near the top edge, with a pixel Y below 20, the
		// base is placed below the apex so the shape stays inside the bitmap. An active gate with
		// halfWidth 5 and apex (100,10) gives a base at (95,20) and (105,20).
		if (p0.Y < 20)
		{
			points.Add(new Point(p0.X - halfWidth, p0.Y + 2 * halfWidth));
			points.Add(new Point(p0.X + halfWidth, p0.Y + 2 * halfWidth));
		}
		else
		{
			points.Add(new Point(p0.X - halfWidth, p0.Y - 2 * halfWidth));
			points.Add(new Point(p0.X + halfWidth, p0.Y - 2 * halfWidth));
		}

		return CreateTriangle(points);
	}


	protected LabelDO RecomputeLabel(LevelGateExt gate, int ind)
	{
		FontWeight weight = gate.IsActive ? FontWeights.Bold : FontWeights.Light;
		Typeface typeface = new Typeface(LabelFont, FontStyles.Normal, weight, FontStretches.Normal);
		
		// Invariant culture keeps the decimal point fixed; From 12.34 and To 56.7 produce the
		// label "[12.3 - 56.7]".
		string from = gate.From.ToString("F1", CultureInfo.InvariantCulture);
		string to = gate.To.ToString("F1", CultureInfo.InvariantCulture);
		string label = string.Format("[{0} - {1}]", from, to);

		Size lsize = Labels.MeasureString(label, typeface, LabelFontSize, new SolidColorBrush(gate.Color));
		int bitmap_width = (int)_View.BitmapSize.Width;

		// The measured label width right-aligns the text against the bitmap width.
		double x = bitmap_width - 50 - _offset_px - lsize.Width;
		// Labels are stacked top to bottom by gate index, one label height plus offset apart.
		double y = (_offset_px + ind * (lsize.Height + _offset_px));

		return CreateNewLabel(gate.IsActive, gate.Color, new Point(x, y), label);
	}

	// Update
	protected override void UpdateViewModel(bool isFull)
	{
		// Skipped until Recompute has built the lists at least once.
		if (_GateLines == null)
		{
			return;
		}

		_ViewModel.LinesSet.SetLinesList(_GateLines);
		_ViewModel.LabelsSet.SetLabelsList(_Labels);
		_ViewModel.PolygonsSet.SetPolygonesList(_Markers);
	}

	// mouse handlers
	protected void MouseMoveCommandHandler(Tuple<Point, Point> pos)
	{
		if (_HitAreaPan == null)
		{
			return;
		}
		// Item1 is tested against the pixel hit rectangles. The first gate that matches sets the
		// cursor, and its end ticks are checked before the bar.
		Point p = pos.Item1;
		for (int i = 0; i < _HitAreaPan.Length; i++)
		{
			HitArea hitArea = _HitAreaPan[i];
			if (hitArea != null)
			{
				if (hitArea.Left.Contains(p) || hitArea.Right.Contains(p))
				{
					RiseCursorChanged(Cursors.SizeWE);
					return;
				}
				if (hitArea.Center.Contains(p))
				{
					RiseCursorChanged(Cursors.SizeAll);
					return;
				}
			}
		}
		RiseCursorChanged(Cursors.Arrow);
	}

	protected void MouseLeftDownCommandHandler(Tuple<Point, Point> pos)
	{
		if (_HitAreaPan == null)
		{
			return;
		}

		// A press outside every active gate leaves _SelectedId at -1, so the following drag and
		// release do nothing.
		_SelectedId = -1;
		Point p = pos.Item1;

		for (int i = 0; i < _HitAreaPan.Length; i++)
		{
			HitArea hitArea = _HitAreaPan[i];
			if (hitArea != null)
			{
				if (hitArea.Left.Contains(p))
				{
					_SelectedId = i;
					_SelectedPart = SelectedPart.Left;
					return;
				}

				if (hitArea.Right.Contains(p))
				{
					_SelectedId = i;
					_SelectedPart = SelectedPart.Right;
					return;
				}

				if (hitArea.Center.Contains(p))
				{
					_SelectedId = i;
					_SelectedPart = SelectedPart.Center;
					return;
				}
			}
		}
	}

	protected void MouseLeftUpCommandHandler(Tuple<Point, Point> pos)
	{
		if (_SelectedId == -1)
		{
			return;
		}

		// The edited gate is reported once per drag, on release, as a clone, so receivers do not
		// share the layer's instance.
		GateChangedEvent?.Invoke(_SelectedId, (LevelGateExt)_Gates[_SelectedId].Clone());

		_SelectedId = -1;
	}

	protected void MouseMoveLeftPressedHanler(Tuple<Point, Point> deltas)
	{
		if (_SelectedId == -1)
		{
			return;
		}

		LevelGateExt gate = _Gates[_SelectedId];
		Viewport viewport = _View.CurrentViewport;

		// Item2 is the move delta in world units and is subtracted from the gate coordinates.
		var delta = deltas.Item2;

		double xInc = delta.X;
		double yInc = delta.Y;
		// Minimum gate length in world units. For a left-end drag with From 10, To 12 and xInc
		// -1.5, the new length would be 0.5, so From becomes 11. The result is then clamped to
		// viewport.Left.
		double interval = 1;
		
		switch (_SelectedPart)
		{
			case SelectedPart.Left:
				if (gate.To - gate.From + xInc < interval)
				{
					gate.From = gate.To - interval;
				}
				else
				{
					gate.From -= xInc;
				}
				gate.From = Math.Max(gate.From, viewport.Left);
				break;

			case SelectedPart.Right:
				if (gate.To - gate.From - xInc < interval)
				{
					gate.To = gate.From + interval;
				}
				else
				{
					gate.To -= xInc;
				}
				gate.To = Math.Min(gate.To, viewport.Right);
				break;

			case SelectedPart.Center:
				// The move keeps the length and stops at the viewport's left or right edge.
				double len = gate.Length;

				if (gate.From - xInc < viewport.Left)
				{
					gate.From = viewport.Left;
					gate.To = gate.From + len;
				}
				else
					if (gate.To - xInc > viewport.Right)
					{
						gate.To = viewport.Right;
						gate.From = gate.To - len;
					}
					else
					{
						gate.From -= delta.X;
						gate.To -= delta.X;
					}

				// The level is clamped between viewport.Bottom and viewport.Top.
				if (gate.Level - yInc > viewport.Top)
				{
					gate.Level = viewport.Top;
				}
				else
				if (gate.Level - yInc < viewport.Bottom)
				{
					gate.Level = viewport.Bottom;
				}
				else
				{
					gate.Level -= yInc;
				}
				break;

			default:
				break;
		}

		_Gates[_SelectedId] = gate;
		Update(false);
	}

	protected void MouseDoubleClickLeftHandler(Tuple<Point, Point> pos)
	{
		var p = pos.Item1;

		int ind = -1;
		for (int i = 0; _HitAreaActive != null && i < _HitAreaActive.Length; ++i)
		{
			if (_HitAreaActive[i].Contains(p))
			{
				ind = i;
				break;
			}
		}

		// A double-click on empty space with no gate selected is passed up as
		// DoubleClickOutsideEvent. If a gate is selected, the same click falls through to
		// SelectGate(-1) and clears the selection.
		if (IsAnySelected() == false && ind == -1)
		{
			DoubleClickOutsideEvent?.Invoke();
			return;
		}

		SelectGate(ind);
		Update(false);
		SelectedGateChangedEvent?.Invoke(ind);
	}

	protected void MouseDoubleClickRightHandler(Tuple<Point, Point> pos)
	{
		// Item2 is used as the world position where the active gate is moved.
		var p = pos.Item2;

		int ind = -1;
		for (int i = 0; _Gates != null && i < _Gates.Count; ++i)
		{
			if (_Gates[i].IsActive)
			{
				ind = i;
				break;
			}
		}

		if (ind == -1)
		{
			return;
		}

		MoveGate(ind, p);
		Update(false);
		GateChangedEvent?.Invoke(ind, _Gates[ind]);
	}
	// end of file
}
}
