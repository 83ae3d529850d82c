/*
 * Shared layout for scales laid out along x. One helper turns tick pixel offsets into vertical
 * lines between two given y values. The other turns label strings into positioned LabelDO objects
 * centred on their ticks. Subclasses choose the y span and whether labels go at the top. Labels
 * are indexed by tick, so the labels array needs at least ticks.Length entries.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using VisualControlElements;
using VisualizationComponentInterfaces;

namespace Rules
{
    public abstract class SimpleRuleScalePainterHorizontal : SimpleRuleScalePainter
    {
        protected ObservableCollection<LineDO> ComputeScaleTicks(int[] ticks, string[] labels, double width_pix, double length_pix, double offset_pix, double tickStart, double tickEnd)
        {
            ObservableCollection<LineDO> lines = new ObservableCollection<LineDO>();
            for (int i = 0; i < ticks.Length; i++)
            {
                double pos = offset_pix + ticks[i];
                // A last tick at or past length_pix - 1 is pulled back to offset_pix + length_pix
                // - 1, e.g. 200 becomes 199 with offset 0 and length 200.
                if (i == ticks.Length - 1)
                {
                    if (pos >= length_pix - 1)
                    {
                        pos = offset_pix + length_pix - 1;
                    }
                }
                lines.Add(CreateLine(new Point(pos, tickStart), new Point(pos, tickEnd)));
            }
            return lines;
        }

        protected ObservableCollection<LabelDO> ComputeScaleLabels(int[] ticks, string[] labels, double width_pix, double length_pix, double offset_pix, bool isTop)
        {
            ObservableCollection<LabelDO> labelDO = new ObservableCollection<LabelDO>();
            double scalePadding = 3;
            for (int i = 0; i < ticks.Length; i++)
            {
                // The unit is appended only to the last label, e.g. "100" becomes "100mm"; a null
                // unit adds nothing.
                string t = labels[i] + (i == ticks.Length - 1 ? (Unit != null ? Unit : "") : "");

                LabelDO newLabel = CreateLabel(t);

                // Measures the final text, unit included, so centring and clamping use the real
                // width.
                Size s = Labels.MeasureString(newLabel.Label, newLabel.Typeface, newLabel.FontSize, ((ObjectDO)newLabel).Color);
                double offsetForCentering = s.Width / 2;
                double x = offset_pix + ticks[i] - offsetForCentering;

                // perform border clamping for first and last element
                if (i == 0 && x < (offset_pix + scalePadding))
                {
                    // The first label may not start before offset_pix + 3.
                    x = offset_pix + scalePadding;
                }
                else if (i == ticks.Length - 1 && x + s.Width + scalePadding > offset_pix + length_pix)
                {
                    // The last label ends 3 pixels before the scale end, e.g. length 200 and width
                    // 30 at tick 200 give x = 185, moved to 167.
                    x = offset_pix + length_pix - s.Width - scalePadding;
                }

                // Top labels start at TickLength; otherwise the text bottom is placed TickLength
                // pixels above width_pix.
                double y = isTop == true ? TickLength : width_pix - TickLength - s.Height;
                newLabel.Pos = new Point(x, y);
                labelDO.Add(newLabel);
            }

            return labelDO;
        }
    }
}
