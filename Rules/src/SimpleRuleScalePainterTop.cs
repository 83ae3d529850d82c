/*
 * Top variant of the horizontal painter: ticks run from y = 0 to TickLength, and labels are placed
 * with their top at TickLength, just below the ticks.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using VisualControlElements;
using VisualizationComponentInterfaces;

namespace Rules
{
    public class SimpleRuleScalePainterTop : SimpleRuleScalePainterHorizontal
    {
        public override ObservableCollection<LineDO> ComputeScaleTicks(int[] ticks, string[] labels, double width_pix, double length_pix, double offset_pix)
        {
            return ComputeScaleTicks(ticks, labels, width_pix, length_pix, offset_pix, 0, TickLength);
        }

        public override ObservableCollection<LabelDO> ComputeScaleLabels(int[] ticks, string[] labels, double width_pix, double length_pix, double offset_pix)
        {
            return ComputeScaleLabels(ticks, labels, width_pix, length_pix, offset_pix, true);
        }
    }
}
