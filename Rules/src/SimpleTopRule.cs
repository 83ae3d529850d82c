/*
 * Top ruler: creates a RuleItemTop, keeps the legend unrotated, and centres it horizontally with
 * its top at Height - 20 - text height.
 */
using System.Windows;
using VisualControlElements;
using VisualizationComponentInterfaces;

namespace Rules
{
    public class SimpleTopRule : SimpleRuleController
    {
        protected override RuleItemBase AssignRuleType()
        {
            return new RuleItemTop();
        }

        protected override double TextAngle { get { return 0; } }

        protected override Point GetLegendPosition(double stringLength, double stringHeight)
        {
            return new Point((_RuleItem.Width - stringLength) / 2, _RuleItem.Height - 20 - stringHeight);
        }
    }
}
