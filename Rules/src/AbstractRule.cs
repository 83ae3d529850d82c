/*
 * Holds a ruler's value range, pixel size and orientation, and turns them into tick pixel
 * positions and tick labels through a ScaleTickGenerator. The range setters raise PropertyChanged,
 * which the owning control uses to redraw. The size and orientation setters only call Recompute,
 * which does nothing. TicksPosition recalculates the spacing on every read, while Labels copies
 * the generator's labels, so callers read TicksPosition first.
 */
using WPFShared;

namespace Rules
{
      public abstract class AbstractRuleViewModel : ViewModelBase
      {
            /// <summary>
            /// The default range is 0 to 10, used until MinValue or MaxValue is set.
            /// </summary>
            float _MinValue = 0, _MaxValue = 10;
            int _width, _height;
            ScaleTickGenerator _generator;

            bool _IsVertical = false;

            protected ScaleTickGenerator Generator
            {
                  set { _generator = value; }
            }

            public float MaxValue
            {
                  set
                  {
                        _MaxValue = value;
                        OnPropertyChanged("MaxValue");
                  }
            }

            public float MinValue
            {
                  set
                  {
                        _MinValue = value;
                        OnPropertyChanged("MinValue");
                  }
            }

            public bool IsVertical
            {
                  set
                  {
                        _IsVertical = value;
                        Recompute();
                  }
            }

            public int Height
            {
                  set
                  {
                        _height = value;
                        Recompute();
                  }
            }

            public int Width
            {
                  set
                  {
                        _width = value;
                        Recompute();
                  }
            }

            public int[] TicksPosition
            {
                  get
                  {
                        // The axis length is the height when vertical and the width otherwise;
                        // e.g. a vertical ruler 100 pixels high spaces its ticks over 100 pixels.
                        _generator.CalculateTickSpacing(_IsVertical ? _height : _width, _MinValue, _MaxValue, false);
                        return _generator.GetTickSpacingInPixels(_IsVertical ? _height : _width, _MinValue, _MaxValue).ToArray();
                  }
            }

            public string[] Labels
            {
                  get
                  {
                        // Nothing is recalculated here; it copies the generator's current labels.
                        return _generator.TickLabels.ToArray();
                  }
            }

            private void Recompute()
            {
            }
      }

      public class RuleControlViewModel :AbstractRuleViewModel
      {
          

            public RuleControlViewModel() : base()
            {
                  // Without this generator, TicksPosition and Labels would throw on a null
                  // reference.
                  Generator = new ScaleTickGenerator();
            }
      }
}
