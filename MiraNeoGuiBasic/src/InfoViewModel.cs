/*
 * Abstract base for panels of six readouts, each with a background brush, a name, a unit, value
 * text and a width. Subclasses supply the 30 getters and decide which parameter changes call the
 * protected notifiers, and this class turns those calls into property change signals. Names and
 * units are refreshed together by RefreshDataBindings, values one slot at a time, and backgrounds
 * all six at once.
 */
using System.Windows.Media;
using WPFShared;

namespace MiraNeoGuiBasic
{
    public abstract class InfoViewModel : ViewModelBase
    {
        public abstract Brush Background1 { get; }
        public abstract Brush Background2 { get; }
        public abstract Brush Background3 { get; }
        public abstract Brush Background4 { get; }
        public abstract Brush Background5 { get; }
        public abstract Brush Background6 { get; }
        public abstract string LabelName1 { get; }
        public abstract string LabelName2 { get; }
        public abstract string LabelName3 { get; }
        public abstract string LabelName4 { get; }
        public abstract string LabelName5 { get; }
        public abstract string LabelName6 { get; }
        public abstract string LabelUnit1 { get; }
        public abstract string LabelUnit2 { get; }
        public abstract string LabelUnit3 { get; }
        public abstract string LabelUnit4 { get; }
        public abstract string LabelUnit5 { get; }
        public abstract string LabelUnit6 { get; }
        public abstract string LabelValue1 { get; }
        public abstract string LabelValue2 { get; }
        public abstract string LabelValue3 { get; }
        public abstract string LabelValue4 { get; }
        public abstract string LabelValue5 { get; }
        public abstract string LabelValue6 { get; }

        public abstract int Width1 { get;  }
        public abstract int Width2 { get;  }
        public abstract int Width3 { get;  }
        public abstract int Width4 { get;  }
        public abstract int Width5 { get;  }
        public abstract int Width6 { get;  }
        
        /// <summary>
        /// Subclasses attach and detach their parameter handlers here; the two methods must add and
        /// remove the same delegates.
        /// </summary>
        public abstract void RegisterEvents();
        public abstract void UnregisterEvents();

        /// <summary>
        /// True means overflow and gives red; false gives black.
        /// </summary>
        protected Brush SelectBackground(bool ovf)
        {
            if (ovf)
            {
                return Brushes.Red;
            }
            else
            {
                return Brushes.Black;
            }
        }

        /// <summary>
        /// Maps a digit count from 1 to 5 onto 30 + 15 × (count − 1): 1 gives 30, 4 gives 75 and 5
        /// gives 90. Any other count, including 0, 6 or a negative value, returns 0.
        /// </summary>
        protected int Width(int digitCount)
        {
            if (digitCount == 1)
            {
                return 30;
            }

            if (digitCount == 2)
            {
                return 45;
            }

            if (digitCount == 3)
            {
                return 60;
            }

            if (digitCount == 4)
            {
                return 75;
            }

            if (digitCount == 5)
            {
                return 90;
            }

            return 0;
        }

        /// <summary>
        /// Re-signals only names and units; values, backgrounds and widths are not included, so a
        /// caller that needs a full refresh must also trigger those.
        /// </summary>
        public override void RefreshDataBindings()
        {
            OnPropertyChanged(nameof(LabelName1));
            OnPropertyChanged(nameof(LabelName2));
            OnPropertyChanged(nameof(LabelName3));
            OnPropertyChanged(nameof(LabelName4));
            OnPropertyChanged(nameof(LabelName5));
            OnPropertyChanged(nameof(LabelName6));

            OnPropertyChanged(nameof(LabelUnit1));
            OnPropertyChanged(nameof(LabelUnit2));
            OnPropertyChanged(nameof(LabelUnit3));
            OnPropertyChanged(nameof(LabelUnit4));
            OnPropertyChanged(nameof(LabelUnit5));
            OnPropertyChanged(nameof(LabelUnit6));
        }

        /// <summary>
        /// Per-slot value notifiers let a single result change refresh one label instead of all
        /// six.
        /// </summary>
        protected void OnValue1Change()
        {
            OnPropertyChanged(nameof(LabelValue1));
        }
        
        
        protected void OnValue2Change()
        {
            OnPropertyChanged(nameof(LabelValue2));
        }
        
        protected void OnValue3Change()
        {
            OnPropertyChanged(nameof(LabelValue3));
        }
        
        protected void OnValue4Change()
        {
            OnPropertyChanged(nameof(LabelValue4));
        }
        
        protected void OnValue5Change()
        {
            OnPropertyChanged(nameof(LabelValue5));
        }
        
        protected void OnValue6Change()
        {
            OnPropertyChanged(nameof(LabelValue6));
        }

        /// <summary>
        /// Signals all six backgrounds even when a subclass ties only some of them to the overflow
        /// state, so one call covers every slot.
        /// </summary>
        protected void OnBackgroundChanged()
        {
            OnPropertyChanged(nameof(Background1));
            OnPropertyChanged(nameof(Background2));
            OnPropertyChanged(nameof(Background3));
            OnPropertyChanged(nameof(Background4));
            OnPropertyChanged(nameof(Background5));
            OnPropertyChanged(nameof(Background6));
        }
    }
}
