/*
 * Turns tick pixel positions and label strings into drawable tick lines and text labels for a
 * ruler. The base class holds the style settings that CreateLine and CreateLabel apply to every
 * item. It also has four-argument overloads that pass an offset of 0 to the abstract five-argument
 * versions. The vertical subclass draws a horizontal tick at each position and centres a label on
 * it, clamping the first and last labels inside the ruler. Its two concrete subclasses only pick
 * the side the ticks and labels sit on.
 */
using System.Collections.ObjectModel;
using System.Windows.Media;
using System.Windows;



namespace Rules
{
      public abstract class SimpleRuleScalePainter
      {
            public abstract ObservableCollection<VisualControlElements.LineDO> ComputeScaleTicks(int[] ticks, string[] labels, double width_pix, double length_pix, double offset);
            public abstract ObservableCollection<VisualControlElements.LabelDO> ComputeScaleLabels(int[] ticks, string[] labels, double width_pix, double length_pix, double offset);

            protected VisualControlElements.LineDO CreateLine(Point from, Point to)
            {
                  VisualControlElements.LineDO drawLine = new VisualControlElements.LineDO();
                  drawLine.Thickness = TickThickness;
                  drawLine.Color = RuleBrush;
                  drawLine.From = from;
                  drawLine.To = to;
                  return drawLine;
            }

            protected VisualControlElements.LabelDO CreateLabel(string txt)
            {
                  VisualControlElements.LabelDO drawLabel = new VisualControlElements.LabelDO()
                  {
                        FontWeight = FontWeights.Normal,
                        FontSize = LabelFontSize,
                        FontFamily = LabelFont
                  };
                  drawLabel.Color = RuleBrush;
                  drawLabel.Label = txt;
                  return drawLabel;
            }

            public ObservableCollection<VisualControlElements.LineDO> ComputeScaleTicks(int[] ticks, string[] labels, double width_pix, double length_pix)
            {
                  return ComputeScaleTicks(ticks, labels, width_pix, length_pix, 0);
            }

            public ObservableCollection<VisualControlElements.LabelDO> ComputeScaleLabels(int[] ticks, string[] labels, double width_pix, double length_pix)
            {
                  return ComputeScaleLabels(ticks, labels, width_pix, length_pix, 0);
            }

            public string Unit { get; set; }
            /// <summary>
            /// Tick length in pixels; it also sets the gap between the ruler edge and the labels.
            /// </summary>
            public int TickLength { get; set; } = 5;
            public int TickThickness { get; set; } = 1;
            public Brush RuleBrush { get; set; } = Brushes.Black;
            public FontFamily LabelFont { get; set; } = new FontFamily("Tahoma");
            public double LabelFontSize { get; set; } = 10;

      }


      public abstract class SimpleRuleScalePainterVertical:SimpleRuleScalePainter
      {
            public ObservableCollection<VisualControlElements.LineDO> ComputeScaleTicks(int[] ticks, string[] labels, double width_pix, double length_pix, double offset_pix, double tickStart, double tickEnd)
            {
                  ObservableCollection<VisualControlElements.LineDO> lines = new ObservableCollection<VisualControlElements.LineDO>();
                  for (int i = 0; i < ticks.Length; i++)
                  {
                        // The offset shifts every tick along the axis. If the last tick is at or
                        // past the final pixel, it is pulled back to length - 1 so it stays drawn;
                        // e.g. length 400 with a last tick at 400 gives y 399.
                        double ypos = offset_pix + ticks[i];
                        if (i == ticks.Length - 1 && ypos >= length_pix - 1)
                              ypos = offset_pix + length_pix - 1;
                        lines.Add(CreateLine(new Point(tickStart, ypos), new Point(tickEnd, ypos)));
                  }
                  return lines;
            }

            public ObservableCollection<VisualControlElements.LabelDO> ComputeScaleLabels(int[] ticks, string[] labels, double width_pix, double length_pix, double offset_pix, bool left)
            {
                  ObservableCollection<VisualControlElements.LabelDO> lines = new ObservableCollection<VisualControlElements.LabelDO>();

                  double offset = 3;
                  for (int i = 0; i < ticks.Length; i++)
                  {
                        // labels must hold at least as many entries as ticks, since it is indexed
                        // by tick.
                        string lab = labels[i];
                        // The unit, when set, is appended to the last label only.
                        if (i == ticks.Length - 1)
                              lab += Unit != null ? Unit : "";
                        VisualControlElements.LabelDO dLabel = CreateLabel(lab);
                        // The measured size drives both the centring and the right-side placement
                        // below.
                        Size labelSize = VisualControlElements.Labels.MeasureString(dLabel.Label, dLabel.Typeface, dLabel.FontSize, dLabel.Color);

                        // Centres the label on its tick. The first label is kept at least 3 pixels
                        // below the start. If the last label's centre plus 3 passes the end, its
                        // bottom is placed 3 pixels above the end. E.g. with length 400, label
                        // height 12 and a last tick at 398: ypos is 392, and 392 + 6 + 3 = 401 >
                        // 400, so ypos becomes 400 - 12 - 3 = 385. With a single tick, the
                        // first-label clamp is tested first.
                        double ypos = offset_pix + ticks[i] - labelSize.Height / 2;
                        if (i == 0 && ypos < offset_pix + offset)
                              ypos = offset_pix + offset;
                        else if (i == ticks.Length - 1 && ypos + labelSize.Height / 2+offset > offset_pix + length_pix)
                              ypos = offset_pix + length_pix - labelSize.Height - offset;

                        // Left labels start just past a tick that runs from 0; right labels end
                        // where a tick that ends at width begins.
                        double xpos = left ? TickLength : width_pix - TickLength - labelSize.Width;
                        dLabel.Pos = new Point(xpos, ypos);
                        lines.Add(dLabel);
                  }

                  return lines;
            }
      }

      public class SimpleRuleScalePainterRight:SimpleRuleScalePainterVertical
      {
            public override ObservableCollection<VisualControlElements.LineDO> ComputeScaleTicks(int[] ticks, string[] labels, double width_pix, double length_pix, double offset_pix)
            {
                  // Ticks run from width - TickLength to the right edge, and labels sit to their
                  // left.
                  return ComputeScaleTicks(ticks, labels, width_pix, length_pix, offset_pix, width_pix - TickLength, width_pix);
            }

            public override ObservableCollection<VisualControlElements.LabelDO> ComputeScaleLabels(int[] ticks, string[] labels, double width_pix, double length_pix, double offset_pix)
            {
                  return ComputeScaleLabels(ticks, labels, width_pix, length_pix, offset_pix, false);
            }
      }

      public class SimpleRuleScalePainterLeft : SimpleRuleScalePainterVertical
      {
            public override ObservableCollection<VisualControlElements.LineDO> ComputeScaleTicks(int[] ticks, string[] labels, double width_pix, double length_pix, double offset_pix)
            {
                  // Ticks run from x 0 to TickLength, and labels sit to their right.
                  return ComputeScaleTicks(ticks, labels, width_pix, length_pix, offset_pix, 0, TickLength);
            }

            public override ObservableCollection<VisualControlElements.LabelDO> ComputeScaleLabels(int[] ticks, string[] labels, double width_pix, double length_pix, double offset_pix)
            {
                  return ComputeScaleLabels(ticks, labels, width_pix, length_pix, offset_pix, true);
            }
      }
}
