/*
 * Bottom ruler: creates a RuleItemBottom, keeps the legend unrotated, and centres it horizontally
 * at y = 20, e.g. width 200 and text 60 give x = 70.
 */
using System.Windows;
using VisualControlElements;
using VisualizationComponentInterfaces;

namespace Rules
{
    public class SimpleBottomRule : SimpleRuleController
    {
        protected override RuleItemBase AssignRuleType()
        {
            return new RuleItemBottom();
        }

        protected override double TextAngle { get { return 0; } }

        protected override Point GetLegendPosition(double stringLength, double stringHeight)
        {
            return new Point((_RuleItem.Width - stringLength) / 2, 20);
        }
    }
}
