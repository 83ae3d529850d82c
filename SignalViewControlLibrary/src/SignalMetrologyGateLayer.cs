/*
 * Draws a metrology gate as a shape mirrored about level 0, plus a gain text and a validity
 * triangle in the bottom-right corner of a signal view. Setting the gate, the gain text or the
 * validity calls Update(false). Recompute rebuilds the lines, the label and the marker
 * independently, each from its own field, and UpdateViewModel passes them to the GatesSetVM that
 * InitViewModel handed to the parent view model. Each part is cleared when its input is null or,
 * for the gain text, empty.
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
        SignalMetrologyGateLayer : DrawObjectLayer
    {
        protected GatesSetVM _ViewModel;

        protected MetrologyGate _Gate;
        protected ObservableCollection<VisualControlElements.LineDO> _GateLines;

        public FontFamily LabelFont { get; set; } = new FontFamily("Tahoma");
        public double LabelFontSize { get; set; } = 12;
        /// <summary>
        /// Read when lines are built; a new color shows only on lines created after it is set.
        /// </summary>
        protected Brush _gateColor = new SolidColorBrush(Colors.White);

        /// <summary>
        /// Null hides the marker; true and false choose lime or red.
        /// </summary>
        protected bool? _Validity;
        protected string _gainInfo = "";

        protected LabelDO _GainLabel;
        protected PolygoneDO _Marker;

        public SignalMetrologyGateLayer()
        {
            _ViewModel = new GatesSetVM();
        }

        public override void InitViewModel(ViewModelBase vm)
        {
            IGated2ViewControl igrid = vm as IGated2ViewControl;
            if (igrid != null)
            {
                igrid.Gates2ViewModel = _ViewModel;
            }
            else
                throw new Exception("ViewModel does not contain a subviewmodel for the gates layer");
        }

        public Color GateColor
        {
            set { _gateColor = new SolidColorBrush(value); }
        }

        public MetrologyGate Gate
        {
            set
            {
                _Gate = value;
                Update(false);
            }
        }

        public string GainInfo
        {
            set
            {
                _gainInfo = value;
                Update(false);
            }
        }

        public bool? Validity
        {
            set
            {
                _Validity = value;
                Update(false);
            }
        }

        protected VisualControlElements.LineDO CreateSolidLine(Point p1, Point p2)
        {
            VisualControlElements.LineDO line = new VisualControlElements.LineDO();
            line.Visibility = Visibility.Visible;
            (line as IThicknessObjectDO).Thickness = 1;
            (line as IColorizeObjectDO).Color = _gateColor;
            line.From = p1;
            line.To = p2;

            return line;
        }

        protected VisualControlElements.LineDO CreateDashLine(Point p1, Point p2)
        {
            var line = CreateSolidLine(p1, p2);
            line.LinePattern = new DoubleCollection {4, 4};
            return line;
        }

        protected override void Recompute(bool isFull)
        {
            RecomputeGate();
            RecomputeGainLabel();
            RecomputeMarker();
        }

        protected void RecomputeGate()
        {
            // The list is replaced before the null check, so a null gate leaves an empty list and
            // its lines disappear on the next update.
            _GateLines = new ObservableCollection<VisualControlElements.LineDO>();

            if (_Gate == null)
                return;

            // The outer segments run to the viewport edges, so they reach across the visible range
            // at any zoom.
            double left = _View.CurrentViewport.Left;
            double right = _View.CurrentViewport.Right;

            // Upper-left step: a solid line at LevelT0T1 from the left edge to Time1, then a
            // vertical at Time1 up to LevelT1T2High; for LevelT0T1 10 and LevelT1T2High 30 the
            // vertical spans 10 to 30.
            Point point1 = ConvertPositionWorld2Pixel(new Point(left, _Gate.LevelT0T1));
            Point point2 = ConvertPositionWorld2Pixel(new Point(_Gate.Time1, _Gate.LevelT0T1));
            Point point3 = ConvertPositionWorld2Pixel(new Point(_Gate.Time1, _Gate.LevelT1T2High));
            _GateLines.Add(CreateSolidLine(point1, point2));
            _GateLines.Add(CreateSolidLine(point2, point3));

            // Mirror of the step above at the negated levels, so the gate is symmetric about level
            // 0.
            point1 = ConvertPositionWorld2Pixel(new Point(left, -_Gate.LevelT0T1));
            point2 = ConvertPositionWorld2Pixel(new Point(_Gate.Time1, -_Gate.LevelT0T1));
            point3 = ConvertPositionWorld2Pixel(new Point(_Gate.Time1, -_Gate.LevelT1T2High));
            _GateLines.Add(CreateSolidLine(point1, point2));
            _GateLines.Add(CreateSolidLine(point2, point3));

            // Upper-right step: a vertical at Time2 from LevelT1T2High to LevelT2TN, then a solid
            // line at LevelT2TN out to the right edge.
            point1 = ConvertPositionWorld2Pixel(new Point(_Gate.Time2, _Gate.LevelT1T2High));
            point2 = ConvertPositionWorld2Pixel(new Point(_Gate.Time2, _Gate.LevelT2TN));
            point3 = ConvertPositionWorld2Pixel(new Point(right, _Gate.LevelT2TN));
            _GateLines.Add(CreateSolidLine(point1, point2));
            _GateLines.Add(CreateSolidLine(point2, point3));

            point1 = ConvertPositionWorld2Pixel(new Point(_Gate.Time2, -_Gate.LevelT1T2High));
            point2 = ConvertPositionWorld2Pixel(new Point(_Gate.Time2, -_Gate.LevelT2TN));
            point3 = ConvertPositionWorld2Pixel(new Point(right, -_Gate.LevelT2TN));
            _GateLines.Add(CreateSolidLine(point1, point2));
            _GateLines.Add(CreateSolidLine(point2, point3));

            // Between Time1 and Time2 four dashed lines mark plus and minus LevelT1T2Low and
            // LevelT1T2High, bringing the total to eight solid and four dashed lines.
            point1 = ConvertPositionWorld2Pixel(new Point(_Gate.Time1, _Gate.LevelT1T2Low));
            point2 = ConvertPositionWorld2Pixel(new Point(_Gate.Time2, _Gate.LevelT1T2Low));
            _GateLines.Add(CreateDashLine(point1, point2));

            point1 = ConvertPositionWorld2Pixel(new Point(_Gate.Time1, -_Gate.LevelT1T2Low));
            point2 = ConvertPositionWorld2Pixel(new Point(_Gate.Time2, -_Gate.LevelT1T2Low));
            _GateLines.Add(CreateDashLine(point1, point2));


            point1 = ConvertPositionWorld2Pixel(new Point(_Gate.Time1, _Gate.LevelT1T2High));
            point2 = ConvertPositionWorld2Pixel(new Point(_Gate.Time2, _Gate.LevelT1T2High));
            _GateLines.Add(CreateDashLine(point1, point2));

            point1 = ConvertPositionWorld2Pixel(new Point(_Gate.Time1, -_Gate.LevelT1T2High));
            point2 = ConvertPositionWorld2Pixel(new Point(_Gate.Time2, -_Gate.LevelT1T2High));
            _GateLines.Add(CreateDashLine(point1, point2));
        }

        protected void RecomputeGainLabel()
        {
            // Null or empty text clears the label.
            if (!string.IsNullOrEmpty(_gainInfo))
            {
                FontWeight fontWeight = FontWeights.Regular;
                Typeface type = new Typeface(LabelFont,
                    FontStyles.Normal,
                    fontWeight,
                    FontStretches.Normal);

                // A new yellow brush is made on each call and used both for measuring and for the
                // label itself.
                Brush color = new SolidColorBrush(Colors.Yellow);
                Size size = Labels.MeasureString(_gainInfo, type, LabelFontSize, color);

                int width = (int) _View.BitmapSize.Width;
                int height = (int) _View.BitmapSize.Height;

                // Anchors the text's bottom-right corner 50 plus _offset_px pixels in from the
                // right and bottom edges; with width 800 and text 60 wide, x is 690 - _offset_px.
                double x = width - 50 - _offset_px - size.Width;
                double y = height - 50 - _offset_px - size.Height;

                _GainLabel = new LabelDO
                {
                    Visibility = Visibility.Visible,
                    FontFamily = LabelFont,
                    FontWeight = fontWeight,
                    FontSize = LabelFontSize,
                    Color = color,
                    Pos = new Point(x, y),
                    Label = _gainInfo
                };
            }
            else
            {
                _GainLabel = null;
            }
        }

        protected void RecomputeMarker()
        {
            if (_Validity == null)
            {
                _Marker = null;
                return;
            }

            int width = (int) _View.BitmapSize.Width;
            int height = (int) _View.BitmapSize.Height;

            // The triangle's base lies on y = height - 50 - _offset_px, the same line as the gain
            // label's bottom, 25 pixels in from the right; on an 800-wide view the base spans x
            // 768 to 782 with the apex 14 pixels above at x 775.
            double x = width - 25;
            double y = height - 50 - _offset_px;

            var triangle = new List<Point>
            {
                new Point(x, y - 14), new Point(x - 7, y), new Point(x + 7, y)
            };

            Brush color = _Validity.Value ? Brushes.Lime : Brushes.Red;
            _Marker = new PolygoneDO
            {
                Color = color,
                FillColor = color,
                Points = new PointCollection(triangle)
            };
        }

        protected override void UpdateViewModel(bool isFull)
        {
            // Null only before the first Recompute, since RecomputeGate always assigns a list.
            if (_GateLines != null)
                _ViewModel.LinesSet.SetLinesList(_GateLines);

            // Label and marker are wrapped as one-element lists, or null is passed to clear them.
            if (_GainLabel != null)
                _ViewModel.LabelsSet.SetLabelsList(new List<LabelDO>() {_GainLabel});
            else
                _ViewModel.LabelsSet.SetLabelsList(null);

            if (_Marker != null)
            {
                _ViewModel.PolygonsSet.SetPolygonesList(new List<PolygoneDO>() {_Marker});
            }
            else
            {
                _ViewModel.PolygonsSet.SetPolygonesList(null);
            }
        }
    }

    public class MetrologyGate
    {
        /// <summary>
        /// Time1 and Time2 are X positions bounding the middle section; they and the levels are
        /// integers turned into world points when drawn.
        /// </summary>
        public int Time1;
        public int Time2;

        /// <summary>
        /// Level magnitudes; each is drawn both at its value and at its negation.
        /// </summary>
        public int LevelT0T1;
        public int LevelT1T2Low;
        public int LevelT1T2High;
        public int LevelT2TN;
    }
}
