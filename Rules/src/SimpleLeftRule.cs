/*
 * Left ruler: creates a RuleItemLeft with a legend angle of -90, at x = 5 and y = (Height -
 * length) / 2 + length, e.g. 130 for 200 and 60.
 */
using System.Windows;
using VisualControlElements;
using VisualizationComponentInterfaces;

namespace Rules
{
    public class SimpleLeftRule : SimpleRuleController
    {
        protected override RuleItemBase AssignRuleType()
        {
            return new RuleItemLeft();
        }

        protected override double TextAngle { get { return -90; } }

        protected override Point GetLegendPosition(double stringLength, double stringHeight)
        {
            return new Point(5, (_RuleItem.Height - stringLength) / 2 + stringLength);
        }
    }
}
