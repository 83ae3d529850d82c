/*
 * Draws diagnostic gates over a signal view: two simple gates with an error-colored top edge, a
 * third gate shown both as a simple outline and as a dashed tolerance band, right-aligned value
 * labels for gate maxima, and a triangle marker at the band gate's peak. Recompute rebuilds the
 * lines, labels and marker into fields from the current DiagnosticGates, converting world
 * coordinates to bitmap pixels. UpdateViewModel then hands those fields to the GatesSetVM that
 * InitViewModel placed into the owning view model. Brushes and fonts are read only when objects
 * are built, so a changed color shows after the next Recompute.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using DataViewControlsDrawingLayers;
using VisualControlElements;
using WPFShared;

namespace SignalViewControlLibrary
{
    public class
        SignalDiagnosticGatesLayer : InteractiveObjectLayer
    {
        /// <summary>
        /// Created once in the constructor and handed to the parent view model by InitViewModel, so
        /// the same instance receives every later UpdateViewModel.
        /// </summary>
        protected GatesSetVM _ViewModel;

        protected DiagnosticGates _Gates;

        /// <summary>
        /// Rebuilt from scratch by each Recompute that has gates; stays null until gates have been
        /// set, and UpdateViewModel uses that null to skip publishing.
        /// </summary>
        protected ObservableCollection<VisualControlElements.LineDO> _GateLines;
        protected List<VisualControlElements.LabelDO> _Labels;
        protected VisualControlElements.PolygoneDO _Marker;

        public FontFamily LabelFont { get; set; } = new FontFamily("Tahoma");
        public double LabelFontSize { get; set; } = 12;
        protected Brush _gateLabelColor = new SolidColorBrush(Colors.Blue);
        protected Brush _gateColor = new SolidColorBrush(Colors.White);
        protected Brush _gateErrorColor = new SolidColorBrush(Colors.Red);
        protected Brush _markerColor = new SolidColorBrush(Colors.Yellow);

        public SignalDiagnosticGatesLayer()
        {
            _ViewModel = new GatesSetVM();
        }

        /// <summary>
        /// Precondition: the parent view model must implement IGated2ViewControl, otherwise an
        /// exception is thrown and no view model is wired.
        /// </summary>
        public override void InitViewModel(ViewModelBase vm)
        {
            IGated2ViewControl igated = vm as IGated2ViewControl;
            if (igated != null)
            {
                igated.Gates2ViewModel = _ViewModel;
            }
            else
                throw new Exception("ViewModel does not contain a subviewmodel for the gates layer");
        }

        public Color GateLabelColor
        {
            // Only a setter: a new brush replaces the old one, and objects already built keep the
            // previous brush until they are rebuilt.
            set { _gateLabelColor = new SolidColorBrush(value); }
        }

        public Color GateColor
        {
            set { _gateColor = new SolidColorBrush(value); }
        }

        public Color GateErrorColor
        {
            set { _gateErrorColor = new SolidColorBrush(value); }
        }

        public DiagnosticGates Gates
        {
            set
            {
                // The whole gate set is held by reference; Recompute reads its fields each time,
                // so edits to the same object appear on the next recompute.
                _Gates = value;
                Update(false);
            }
        }

        /// <summary>
        /// When error is true the line takes the error brush (red by default) instead of the normal
        /// gate brush (white by default).
        /// </summary>
        protected VisualControlElements.LineDO CreateSolidLine(Point p1, Point p2, bool error = false)
        {
            VisualControlElements.LineDO line = new VisualControlElements.LineDO();
            line.Visibility = Visibility.Visible;
            (line as IThicknessObjectDO).Thickness = 1;
            (line as IColorizeObjectDO).Color = error ? _gateErrorColor : _gateColor;
            line.From = p1;
            line.To = p2;

            return line;
        }

        protected VisualControlElements.LineDO
            CreateDashLine(Point p1, Point p2, bool error = false)
        {
            var line = CreateSolidLine(p1, p2, error);
            // Four units drawn, four skipped; otherwise identical to the solid line, including the
            // error color choice.
            line.LinePattern = new DoubleCollection {4, 4};
            return line;
        }

        protected VisualControlElements.LabelDO CreateNewLabel(Point position,
            string label)
        {
            VisualControlElements.LabelDO labelObj = new VisualControlElements.LabelDO();
            labelObj.Visibility = Visibility.Visible;
            labelObj.FontFamily = LabelFont;
            labelObj.FontWeight = FontWeights.Bold;
            labelObj.FontSize = LabelFontSize;
            (labelObj as IColorizeObjectDO).Color = _gateLabelColor;
            labelObj.Pos = position;
            labelObj.Label = label;
            return labelObj;
        }

        protected VisualControlElements.PolygoneDO CreateTriangle(List<Point> list)
        {
            VisualControlElements.PolygoneDO polygoneObj = new VisualControlElements.PolygoneDO();
            (polygoneObj as IColorizeObjectDO).Color = _markerColor;
            polygoneObj.FillColor = _markerColor;
            polygoneObj.Points = new PointCollection(list);

            return polygoneObj;
        }

        protected override void Recompute(bool isFull)
        {
            // With no gates nothing is rebuilt, and the lists from the previous run stay in place.
            if (_Gates == null)
                return;

            _GateLines = new ObservableCollection<VisualControlElements.LineDO>();
            _Labels = new List<VisualControlElements.LabelDO>();

            // Gate1 and Gate3 get an error-colored top edge when their Error flag is set; Gate2's
            // outline always uses the normal color, and its error state appears only on the dashed
            // band lines drawn next.
            RecomputeSimpleGate(_Gates.Gate1, true);
            RecomputeSimpleGate(_Gates.Gate3, true);

            RecomputeSimpleGate(_Gates.Gate2, false);

            RecomputeComplexGate(_Gates.Gate2);

            // Label slots stack from the top: Gate1's maximum takes slot 0 if present, and Gate3's
            // maximum takes the next free slot, so it lands in slot 0 when Gate1 has none and slot
            // 1 otherwise.
            int ind = 0;
            if (_Gates.Gate1.Maximum != null)
            {
                RecomputeLabel(_Gates.Gate1.Maximum.Value, ind);
                ind++;
            }

            if (_Gates.Gate3.Maximum != null)
            {
                RecomputeLabel(_Gates.Gate3.Maximum.Value, ind);
            }
            // The marker needs both a peak level and a position; missing either clears it.
            if (_Gates.Gate2.Maximum != null && _Gates.Gate2.Position != null)
            {
                RecomputeMarker(_Gates.Gate2.Position.Value, _Gates.Gate2.Maximum.Value);
            }
            else
            {
                _Marker = null;
            }
        }

        /// <summary>
        /// Draws an outline open at the bottom: left edge from level 0 up to Level at Begin, top
        /// edge across to End, right edge back down to level 0. For Begin 10, End 20, Level 5 the
        /// corners are (10,0), (10,5), (20,5) and (20,0) in world units before conversion to
        /// pixels.
        /// </summary>
        protected void RecomputeSimpleGate(SimpleDiagnosticGate gate, bool drawError)
        {
            Point point1 = ConvertPositionWorld2Pixel(new Point(gate.Begin, 0));
            Point point2 = ConvertPositionWorld2Pixel(new Point(gate.End, gate.Level));

            Point p1 = new Point(point1.X, point1.Y);
            Point p2 = new Point(point1.X, point2.Y);
            Point p3 = new Point(point2.X, point2.Y);
            Point p4 = new Point(point2.X, point1.Y);
            _GateLines.Add(CreateSolidLine(p1, p2));
            _GateLines.Add(CreateSolidLine(p2, p3, drawError ? gate.Error : false));
            _GateLines.Add(CreateSolidLine(p3, p4));
        }

        /// <summary>
        /// Two dashed horizontal lines bound a band of half-height LevelDelta around Level between
        /// Begin and End; for Level 50 and LevelDelta 5 they sit at 45 and 55. Both take the error
        /// color when gate.Error is set.
        /// </summary>
        protected void RecomputeComplexGate(ComplexDiagnosticGate gate)
        {
            Point point1 = ConvertPositionWorld2Pixel(new Point(gate.Begin, gate.Level - gate.LevelDelta));
            Point point2 = ConvertPositionWorld2Pixel(new Point(gate.End, gate.Level + gate.LevelDelta));

            Point p1 = new Point(point1.X, point1.Y);
            Point p2 = new Point(point2.X, point1.Y);
            Point p3 = new Point(point1.X, point2.Y);
            Point p4 = new Point(point2.X, point2.Y);
            _GateLines.Add(CreateDashLine(p1, p2, gate.Error));
            _GateLines.Add(CreateDashLine(p3, p4, gate.Error));
        }

        protected void RecomputeLabel(double maximum, int ind)
        {
            Typeface type = new Typeface(LabelFont,
                FontStyles.Normal,
                FontWeights.Bold, FontStretches.Normal);

            // Two decimals with the invariant culture, so 3.14159 shows as "3.14" with a dot
            // whatever the system locale.
            string labelValue = maximum.ToString("F2", System.Globalization.CultureInfo.InvariantCulture);
            Size size = Labels.MeasureString(labelValue, type, LabelFontSize, _gateLabelColor);

            int width = (int) _View.BitmapSize.Width;
            int height = (int) _View.BitmapSize.Height;

            // Right-aligned with an _offset_px margin from the right edge; each slot moves down by
            // one text height plus one margin, so slot 1 starts at 2 * _offset_px + size.Height.
            double x = width - _offset_px - size.Width;
            double y = _offset_px + ind * (size.Height + _offset_px);

            _Labels.Add(CreateNewLabel(new Point(x, y), labelValue));
        }

        protected void RecomputeMarker(double position, double maximum)
        {
            var point = ConvertPositionWorld2Pixel(new Point(position, maximum));

            var triangle = new List<Point> {point};
            // The tip sits on the peak; when the tip's pixel Y is under 20 the 10-pixel-wide base
            // is placed 10 pixels further along Y, otherwise 10 pixels back, so a peak near Y = 0
            // does not push the base to negative Y.
            if (point.Y < 20)
            {
                triangle.Add(new Point(point.X - 5, point.Y + 10));
                triangle.Add(new Point(point.X + 5, point.Y + 10));
            }
            else
            {
                triangle.Add(new Point(point.X - 5, point.Y - 10));
                triangle.Add(new Point(point.X + 5, point.Y - 10));
            }

            _Marker = CreateTriangle(triangle);
        }

        protected override void UpdateViewModel(bool isFull)
        {
            // Null only before the first Recompute that had gates; afterwards lines and labels are
            // published together.
            if (_GateLines == null)
                return;

            _ViewModel.LinesSet.SetLinesList(_GateLines);
            _ViewModel.LabelsSet.SetLabelsList(_Labels);

            if (_Marker != null)
            {
                // The single marker is wrapped in a one-element list; null is passed when there is
                // no marker.
                _ViewModel.PolygonsSet.SetPolygonesList(new List<PolygoneDO>() {_Marker});
            }
            else
            {
                _ViewModel.PolygonsSet.SetPolygonesList(null);
            }
        }
    }

    public class DiagnosticGateOld
    {
        public double Position1;
        public double Position2;
        public double Level1;
        public double Level2;

        public double LevelD;
    }

    public class SimpleDiagnosticGate
    {
        public double Begin;

        public double End;

        public double Level;

        /// <summary>
        /// Null means no value label for this gate; for Gate2 it is also the marker's level.
        /// </summary>
        public double? Maximum;

        /// <summary>
        /// Selects the error brush for the top edge of Gate1 and Gate3 and for both band lines of
        /// Gate2.
        /// </summary>
        public bool Error;
    }

    public class ComplexDiagnosticGate : SimpleDiagnosticGate
    {
        /// <summary>
        /// Half-height of the dashed band drawn around Level.
        /// </summary>
        public double LevelDelta;

        /// <summary>
        /// X position of the marker tip; null hides the marker.
        /// </summary>
        public double? Position;
    }

    public class DiagnosticGates
    {
        public SimpleDiagnosticGate Gate1;
        public ComplexDiagnosticGate Gate2;
        public SimpleDiagnosticGate Gate3;
    }
}
