/*
 * Right ruler: creates a RuleItemRight with a legend angle of 90, at x = Width - 5 and y = (Height
 * - length) / 2, e.g. 70 for height 200, text 60.
 */
using System.Windows;
using VisualControlElements;
using VisualizationComponentInterfaces;

namespace Rules
{
    public class SimpleRightRule : SimpleRuleController
    {
        protected override RuleItemBase AssignRuleType()
        {
            return new RuleItemRight();
        }

        protected override double TextAngle { get { return 90; } }

        protected override Point GetLegendPosition(double stringLength, double stringHeight)
        {
            return new Point(_RuleItem.Width - 5, (_RuleItem.Height - stringLength) / 2);
        }
    }
}
