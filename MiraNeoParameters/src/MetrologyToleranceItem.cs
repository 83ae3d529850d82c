/*
 * Integer tolerance parameter in dB with a default of 6, bounded 1 to 20 in steps of 1. Tolerance
 * exposes the current value.
 */
using System;


using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    [Serializable]
    public class MetrologyToleranceItem : IntegerParameterItem
    {
        /// <summary>
        /// The default of 6 sits 5 steps above the minimum and 14 below the maximum.
        /// </summary>
        protected override int VALUE_DEFAULT
        {
            get
            {
                return 6;
            }
        }

        protected override int VALUE_MIN
        {
            get
            {
                return 1;
            }
        }

        protected override int VALUE_MAX
        {
            get
            {
                return 20;
            }
        }

        protected override int VALUE_STEP
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// Returns the stored value unchanged, so callers get whole dB, and within 1 to 20 as long
        /// as the base keeps values inside these bounds.
        /// </summary>
        public int Tolerance
        {
            get
            {
                return _value;
            }
        }

        public override string Name
        {
            get
            {
                return GuiResource.Tolerance;
            }
        }

        public override string Unit
        {
            get
            {
                return GuiResource.dB;
            }
        }
    }
}
