/*
 * Horizontal rulers share one model setup: horizontal, starting 100 wide by 30 high, a size that
 * OnRenderSizeChanged replaces with the actual one. The two concrete classes differ only in
 * choosing the top or bottom painter.
 */
using System.Windows;
using System.Windows.Controls;

namespace Rules
{
      public abstract class RuleHorizontal : RuleControl
      {
            protected override void InitModel()
            {
                  _model = new RuleControlViewModel();
                  _model.IsVertical = false;
                  _model.Height = 30;
                  _model.Width = 100;
            }
      }

      public class RuleHorizontalTop : RuleHorizontal
      {
            protected override void InitScalePainter()
            {
                  _ScalePainter = new CodeBehindRule.ScalePainterTop();
            }
      }

      public class RuleHorizontalBottom : RuleHorizontal
      {
            protected override void InitScalePainter()
            {
                  _ScalePainter = new CodeBehindRule.ScalePainterBottom();
            }
      }
}
