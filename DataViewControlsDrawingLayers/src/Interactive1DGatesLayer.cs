/*
 * Shows horizontal gates, each a level with a From–To range in world units, and lets the user drag
 * them with the left mouse button. Recompute converts each gate to pixels and builds three lines,
 * a label and, for active gates only, hit rectangles; UpdateViewModel pushes lines and labels to
 * the GatesSetVM. Mouse-down picks a gate part, pressed moves edit _Gates within the viewport and
 * the minimum length, and mouse-up raises GateChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using DataViewControlLayering;
using VisualControlElements;
using WPFShared;

namespace DataViewControlsDrawingLayers
{
	public class Interactive1DGatesLayer : InteractiveObjectLayer
	{
		/// <summary>
		/// Raised on left mouse release after a selection, with the gate index and a Clone() of the
		/// edited gate.
		/// </summary>
		public event Action<int, LevelGate> GateChanged = null;

		/// <summary>
		/// Pixel lines for one gate: Center is the range line, and Left and Right are the vertical
		/// end ticks.
		/// </summary>
		private class Representation
		{
			public LineDO Left;
			public LineDO Right;
			public LineDO Center;
		}

		/// <summary>
		/// Mouse-sensitive rectangles that match the Representation parts of one active gate.
		/// </summary>
		private class HitArea
		{
			public Rect Left;
			public Rect Right;
			public Rect Center;
		}
		
		private GatesSetVM _ViewModel;
		private List<LevelGate> _Gates;
		private List<LineDO> _GateLines;
		private List<Line> _Lines_px;
		/// <summary>
		/// These arrays are indexed like _Gates. _HitArea entries are null for inactive gates, and
		/// the mouse handlers skip them.
		/// </summary>
		private Representation[] _Representation;
		private HitArea[] _HitArea;
		private LabelDO[] _Labels;
		private Typeface _labelTypeface;
		private double _labelFontSize;
		private Brush _labelBrush;
		private int _BorderLength = 5;
		/// <summary>
		/// Index of the gate being dragged, or -1. The Gates setter and the mouse handlers use it
		/// as the drag flag.
		/// </summary>
		private int _SelectedId = -1;
		private SelectedPart _SelectedPart;
		private Object _Locker = new Object();
		private double _GateMin_mm = 1.0;// minimum gate length = 1 mm

		public Interactive1DGatesLayer() : base()
		{
			_ViewModel = new GatesSetVM();
			InitMouseReactionHandlers();

			var defLabelDO = new DefaultLabelDO();
			_labelTypeface = new Typeface(defLabelDO.FontFamily, FontStyles.Normal, defLabelDO.FontWeight, FontStretches.Normal);
			_labelFontSize = defLabelDO.FontSize;
			_labelBrush = Brushes.Black;
		}

		private void InitMouseReactionHandlers()
		{
			// Only move, left down, left up and left-pressed move get handlers; the other
			// inherited commands stay null.
			_MouseMoveCommand = new RelayCommand<Tuple<Point, Point>>(MouseMoveCommandHandler);
			_MouseUpLeftCommand = new RelayCommand<Tuple<Point, Point>>(MouseLeftUpCommandHandler);
			_MouseDownLeftCommand = new RelayCommand<Tuple<Point, Point>>(MouseLeftDownCommandHandler);
			_MouseMovePressedLeftCommand = new RelayCommand<Tuple<Point, Point>>(MouseMoveLeftPressedHanler);
		}

		public override void InitViewModel(ViewModelBase vm)
		{
			if (vm is IGatedViewControl gatedVm)
				gatedVm.GatesViewModel = _ViewModel;
			else
				throw new Exception("ViewModel does not contain a subviewmodel for the gates layer");
		}

		public List<LevelGate> Gates
		{
			set
			{
				// if a gate is selected, do not allow external changes
				if (_SelectedId != -1)
					return;

				_Gates = value.Select(g => (LevelGate)g.Clone()).ToList();
				Update(false);
			}
		}

		protected override void Recompute(bool isFull)
		{
			if (_Gates == null)
				return;

            _GateLines = new List<LineDO>();
			var N = _Gates.Count();
			_Lines_px = new List<Line>();
			// The arrays are reallocated only when the gate count changes; otherwise the loop
			// below overwrites every slot.
			if ((_Representation == null) || (N != _Representation.Length))
			{
				_Representation = new Representation[N];
				_HitArea = new HitArea[N];
				_Labels = new LabelDO[N];
			}

			for (int i = 0; i < _Gates.Count; i++)
			{
				var gate = _Gates[i];
				var p1 = ConvertPositionWorld2Pixel(new Point(gate.From, gate.Level));
				var p2 = ConvertPositionWorld2Pixel(new Point(gate.To, gate.Level));
				var line_px = new Line()
				{
					From = p1.X,
					To = p2.X,
					Level = p2.Y
				};
				_Lines_px.Add(line_px);
				UpdateRepresentation(i, gate, line_px);
			}

			FillGateLines();
		}

		private void UpdateRepresentation(int i, LevelGate gate, Line line)
		{
			_Representation[i] = ComputeGateRepresentation(gate, line);
			_Labels[i] = ComputeLabelRepresentation(gate, line);
			_HitArea[i] = gate.IsActive ? ComputeHitArea(_Representation[i]) : null;
		}
		
		private void FillGateLines()
		{
			_GateLines.Clear();
			foreach (var repr in _Representation)
			{
				if (repr == null)
					continue;
				_GateLines.Add(repr.Left);
				_GateLines.Add(repr.Right);
				_GateLines.Add(repr.Center);
			}
		}

		/// <summary>
		/// Example: with From 20 px, To 80 px and Level 50 px, Center runs from (20,50) to (80,50),
		/// and the ticks run from (20,45) to (20,55) and from (80,45) to (80,55).
		/// </summary>
		private Representation ComputeGateRepresentation(LevelGate gate, Line line)
		{
			var repr = new Representation();
			var color = gate.Color;

			var leftLine = GetNewLine(color);
			leftLine.From = new Point(line.From, line.Level);
			leftLine.To = new Point(line.To, line.Level);
			leftLine.Visibility = BoolToVisibility(gate.IsVisible);

			var topLine1 = GetNewLine(color);
			topLine1.From = new Point(line.From, line.Level - _BorderLength);
			topLine1.To = new Point(line.From, line.Level + _BorderLength);
			topLine1.Visibility = BoolToVisibility(gate.IsVisible);

			var topLine2 = GetNewLine(color);
			topLine2.From = new Point(line.To, line.Level - _BorderLength);
			topLine2.To = new Point(line.To, line.Level + _BorderLength);
			topLine2.Visibility = BoolToVisibility(gate.IsVisible);

			repr.Center = leftLine;
			repr.Left = topLine1;
			repr.Right = topLine2;

			return repr;
		}

		private HitArea ComputeHitArea(Representation rep)
		{
			// The ticks are widened by _t_px sideways and the range line by _t_px vertically. This
			// gives grab zones around lines that would otherwise have zero width or height.
			return new HitArea()
			{
				Left = ReactionArea(rep.Left.From, rep.Left.To, _t_px, 0.0),
				Right = ReactionArea(rep.Right.From, rep.Right.To, _t_px, 0.0),
				Center = ReactionArea(rep.Center.From, rep.Center.To, 0.0, _t_px)
			};
		}

		private LabelDO ComputeLabelRepresentation(LevelGate gate, Line line)
		{
			var label = new DefaultLabelDO()
			{
				Color = _labelBrush
			};
			label.Label = gate.Label;
			// Example: the label sits 2 px right of the left end, above the line. With level 100,
			// font size 12 and _offset_px 3, its y is 85.
			label.Pos = new Point(line.From + 2, line.Level - _labelFontSize - _offset_px);
			label.Visibility = BoolToVisibility(gate.IsVisible);
			return label;
		}

		private LineDO GetNewLine(Color color)
		{
			return new LineDO()
			{
				Color = new SolidColorBrush(color),
				Thickness = 1.0
			};
		}
				
		protected override void UpdateViewModel(bool isFull)
		{
			if (_GateLines == null)
				return;
			_ViewModel.LinesSet.SetLinesList(_GateLines);
			_ViewModel.LabelsSet.SetLabelsList(_Labels);
		}

		private void MouseMoveCommandHandler(Tuple<Point, Point> pos)
		{
			if (_HitArea == null)
				return;

			var p = pos.Item1;
			// The first gate hit decides the cursor. End ticks give a horizontal resize cursor,
			// the range line gives a move cursor, and anything else gives the arrow.
			foreach (var ha in _HitArea)
			{
				if (ha != null)
				{
					if (ha.Left.Contains(p) || ha.Right.Contains(p))
					{
						RiseCursorChanged(Cursors.SizeWE);
						return;
					}
					if (ha.Center.Contains(p))
					{
						RiseCursorChanged(Cursors.SizeAll);
						return;
					}
				}
			}

			RiseCursorChanged(Cursors.Arrow);
		}

		private void MouseLeftDownCommandHandler(Tuple<Point, Point> pos)
		{
			if (_HitArea == null)
				return;

			var p = pos.Item1;
			// A tick hit returns at once, but a range-line hit keeps scanning, so a later gate's
			// hit replaces it.
			_SelectedId = -1;
			for (int i = 0; i < _HitArea.Length; i++)
			{
				if (_HitArea[i] != null)
				{
					if (_HitArea[i].Left.Contains(p))
					{
						_SelectedId = i;
						_SelectedPart = SelectedPart.Left;
						return;
					}
					if (_HitArea[i].Right.Contains(p))
					{
						_SelectedId = i;
						_SelectedPart = SelectedPart.Right;
						return;
					}
					if (_HitArea[i].Center.Contains(p))
					{
						_SelectedId = i;
						_SelectedPart = SelectedPart.Center;
					}
				}
			}
		}

		private void MouseLeftUpCommandHandler(Tuple<Point, Point> pos)
		{
			if (_SelectedId != -1)
			{
				// Clears the selection after reporting, so the Gates setter accepts input again.
				GateChanged?.Invoke(_SelectedId, (LevelGate)(_Gates[_SelectedId].Clone()));
				_SelectedId = -1;
			}
		}

		private enum SelectedPart
		{
			Left,
			Right,
			Center
		}

		public double MinGateLength
		{
			set
			{
				_GateMin_mm = value;
			}
		}

		public Color GatesLabelColor
		{
			set
			{
				_labelBrush = new SolidColorBrush(value);
			}
		}

		private void MouseMoveLeftPressedHanler(Tuple<Point, Point> deltas)
		{
			if (_SelectedId == -1)
				return;

			// Item2 is used as a movement delta in the same units as the gate and the viewport,
			// and it is subtracted from the gate coordinates.
			var p = deltas.Item2;
			var line = _Gates[_SelectedId];
			var viewport = _View.CurrentViewport;
			double dX = p.X;
			double dY = p.Y;
			switch (_SelectedPart)
			{
				case SelectedPart.Center:
					{
						var l = line.Length;
						// If a move would cross a viewport side, that end is pinned to the side
						// and the length l is kept.
						if (line.From - dX < viewport.Left)
						{
							line.From = viewport.Left;
							line.To = line.From + l;
						}
						else if (line.To - dX > viewport.Right)
						{
							line.To = viewport.Right;
							line.From = line.To - l;
						}
						else
						{
							line.From -= p.X;
							line.To -= p.X;
						}

						if (line.Level - dY > viewport.Top)
							line.Level = viewport.Top;
						else if (line.Level - dY < viewport.Bottom)
							line.Level = viewport.Bottom;
						else
							line.Level -= p.Y;
						break;
					}
				case SelectedPart.Left:
					// Keeps the length at least _GateMin_mm. Example: with From 10, To 12, a
					// minimum of 1 and dX 1.5, the new length would be 0.5, so From becomes 11.
					// From is then clamped to the viewport left.
					if (line.To - line.From + dX < _GateMin_mm)
						line.From = line.To - _GateMin_mm;
					else
						line.From -= dX;
					line.From = Math.Max(line.From, viewport.Left);
					break;
				case SelectedPart.Right:
					// Mirrors the left edge: To moves by -dX but stays at least _GateMin_mm past
					// From, then is capped at the viewport right.
					if (line.To - line.From - dX < _GateMin_mm)
						line.To = line.From + _GateMin_mm;
					else
						line.To -= dX;
					line.To = Math.Min(line.To, viewport.Right);
					break;
			}
			
			_Gates[_SelectedId] = line;
			Update(false);
		}
		
		private void RestrictGate(LevelGate line)
		{
			var vp = _View.CurrentViewport;

			line.From = Math.Max(line.From, vp.Left);
			line.To = Math.Min(line.To, vp.Right);
			line.Level = Math.Min(Math.Max(line.Level, vp.Bottom), vp.Top);
		}

		/// <summary>
		/// Pixel form of a gate: From and To are x coordinates, and Level is the shared y.
		/// </summary>
		private struct Line
		{
			public double From;
			public double To;
			public double Level;
		}
	}
}
