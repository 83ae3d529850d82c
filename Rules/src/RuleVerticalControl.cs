/*
 * Vertical rulers share one model setup: vertical, starting 30 wide by 100 high, a size that
 * OnRenderSizeChanged replaces with the actual one. The two concrete classes differ only in
 * choosing the left or right painter.
 */
using System.Windows;
using System.Windows.Controls;

namespace Rules
{
      public abstract class RuleVerticalControl : RuleControl
      {
            protected override void InitModel()
            {
                  _model = new RuleControlViewModel();
                  _model.IsVertical = true;
                  _model.Height = 100;
                  _model.Width = 30;
            }
      }

      public class RuleVerticalRight : RuleVerticalControl
      {
            protected override void InitScalePainter()
            {
                  _ScalePainter = new CodeBehindRule.ScalePainterRight();
            }
      }

      public class RuleVerticalLeft : RuleVerticalControl
      {
            protected override void InitScalePainter()
            {
                  _ScalePainter = new CodeBehindRule.ScalePainterLeft();
            }
      }
}
