/*
 * Bottom variant of the horizontal painter. Ticks run from y = width_pix back to width_pix -
 * TickLength, at the far side of the strip. Labels go just above the tick tops, at width_pix -
 * TickLength - text height.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using VisualControlElements;
using VisualizationComponentInterfaces;

namespace Rules
{
    public class SimpleRuleScalePainterBottom : SimpleRuleScalePainterHorizontal
    {
        public override ObservableCollection<LineDO> ComputeScaleTicks(int[] ticks, string[] labels, double width_pix, double length_pix, double offset_pix)
        {
            return ComputeScaleTicks(ticks, labels, width_pix, length_pix, offset_pix, width_pix, width_pix - TickLength);
        }

        public override ObservableCollection<LabelDO> ComputeScaleLabels(int[] ticks, string[] labels, double width_pix, double length_pix, double offset_pix)
        {
            return ComputeScaleLabels(ticks, labels, width_pix, length_pix, offset_pix, false);
        }
    }
}
