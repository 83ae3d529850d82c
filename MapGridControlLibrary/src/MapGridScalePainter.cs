/*
 * Turns pixel tick positions from a ruler into drawable tick lines and text labels, with the
 * shared style properties held in the abstract base. The vertical painter draws ticks out from the
 * left edge with labels to their right. The horizontal painter draws ticks down from the top edge
 * with labels below them. Both keep the last tick on the last pixel and pull the first and last
 * labels back inside the ruler by a 3-pixel border.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using VisualControlElements;

namespace MapGridControlLibrary
{
    // computes graphic elements for a given scale
    public abstract class MapGridScalePainter
    {
        // length of ticks
        public int TickLength { get; set; } = 5;
        // thickness of ticks
        public int TickThickness { get; set; } = 1;
        // color of lines and numbers
        public Brush RuleBrush { get; set; } = Brushes.Black;
        // font used to draw numbers
        public FontFamily LabelFont { get; set; } = new FontFamily("Tahoma");
        // text size
        public double LabelFontSize { get; set; } = 10d;

        /// <summary>
        /// Ticks are pixel offsets along the ruler; length_pix is the ruler length, used to clamp
        /// the last tick.
        /// </summary>
        public abstract ObservableCollection<LineDO> ComputeScaleTicks(int[] ticks, double length_pix);
        /// <summary>
        /// labels must hold at least as many entries as ticks, since each tick index looks up its
        /// text there.
        /// </summary>
        public abstract ObservableCollection<LabelDO> ComputeScaleLabels(int[] ticks, string[] labels, double width_pix, double length_pix);
        protected LineDO CreateLine(Point from, Point to)
        {
            LineDO newline = new LineDO();
            newline.Thickness = TickThickness;
            newline.Color = RuleBrush;
            newline.From = from;
            newline.To = to;
            return newline;
        }
        protected LabelDO CreateLabel(string txt)
        {
            LabelDO newlabel = new LabelDO();
            newlabel.FontWeight = FontWeights.Normal;
            newlabel.FontSize = LabelFontSize;
            newlabel.FontFamily = LabelFont;
            newlabel.Color = RuleBrush;            
            newlabel.Label = txt;

            return newlabel;
        }
    }
    public class MapGridVerticalScalePainter : MapGridScalePainter
    {
        public override ObservableCollection<LineDO> ComputeScaleTicks(int[] ticks, double length_pix)
        {
            ObservableCollection<LineDO> arr = new ObservableCollection<LineDO>();

            for (int i = 0; i < ticks.Length; ++i)
            {
                double ticky = ticks[i];
                // Same clamp as for the grid lines: on a 400-pixel ruler, a last tick at 400 is
                // drawn at 399.
                if (i == ticks.Length - 1 && ticky >= length_pix - 1)
                    ticky = length_pix - 1;

                arr.Add(CreateLine(new Point(0, ticky), new Point(TickLength, ticky)));
            }

            return arr;
        }

        public override ObservableCollection<LabelDO> ComputeScaleLabels(int[] ticks, string[] labels, double width_pix, double length_pix)
        {
            ObservableCollection<LabelDO> arr = new ObservableCollection<LabelDO>();
            double borderSize = 3;

            for (int i = 0; i < ticks.Length; ++i)
            {
                string text = labels[i];
                LabelDO drawLabel = CreateLabel(text);

                // get some estimation of a font size
                Size labelSize = Labels.MeasureString(drawLabel.Label, drawLabel.Typeface, drawLabel.FontSize, drawLabel.Color);
                // Each label is centered on its tick using the measured text height. For the first
                // label, a 12-pixel label at tick 2 would start at -4, so it is moved to 3. For
                // the last label, a tick at 398 on a 400-pixel ruler starts the label at 392; 392
                // + 6 + 3 is more than 400, so it moves to 400 - 12 - 3 = 385. With a single tick,
                // the end rule is tried only when the start rule did not apply.
                double ypos = ticks[i] - labelSize.Height / 2;
                if (i == 0 && ypos < borderSize)
                    ypos = borderSize;
                else if (i == ticks.Length - 1 && ypos + labelSize.Height / 2 + borderSize > length_pix)
                    ypos = length_pix - labelSize.Height - borderSize;

                // Labels sit at x = TickLength, just past the end of the tick lines.
                drawLabel.Pos = new Point(TickLength, ypos);
                arr.Add(drawLabel);
            }

            return arr;
        }
    }
    public class MapGridHorizontalScalePainter : MapGridScalePainter
    {
        public override ObservableCollection<LineDO> ComputeScaleTicks(int[] ticks, double length_pix)
        {
            ObservableCollection<LineDO> arr = new ObservableCollection<LineDO>();

            for (int i = 0; i < ticks.Length; ++i)
            {
                double ticky = ticks[i];
                if (i == ticks.Length - 1 && ticky >= length_pix - 1)
                    ticky = length_pix - 1;

                arr.Add(CreateLine(new Point(ticky, 0), new Point(ticky, TickLength)));
            }

            return arr;
        }

        public override ObservableCollection<LabelDO> ComputeScaleLabels(int[] ticks, string[] labels, double width_pix, double length_pix)
        {
            ObservableCollection<LabelDO> arr = new ObservableCollection<LabelDO>();
            double borderSize = 3;

            for (int i = 0; i < ticks.Length; ++i)
            {
                string text = labels[i];
                LabelDO drawLabel = CreateLabel(text);

                // get some estimation of a font size
                Size labelSize = Labels.MeasureString(drawLabel.Label, drawLabel.Typeface, drawLabel.FontSize, drawLabel.Color);
                // Same centering across the label width, but the end test here uses the full
                // width. A 20-pixel label at tick 295 on a 300-pixel ruler starts at 285; 285 + 20
                // + 3 is more than 300, so it moves to 277.
                double xpos = ticks[i] - labelSize.Width / 2; ;
                if (i == 0 && xpos < borderSize)
                    xpos = borderSize;
                else if (i == ticks.Length - 1 && xpos + labelSize.Width + borderSize > length_pix)
                    xpos = length_pix - labelSize.Width - borderSize;

                drawLabel.Pos = new Point(xpos, TickLength);
                arr.Add(drawLabel);
            }

            return arr;
        }
    }
}
