/*
 * Integer gain parameter in dB with a default of 18, bounded 6 to 30 in steps of 1. Gain exposes
 * the current value.
 */
using System;


using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    [Serializable]
    public class MetrologyBaseGainItem : IntegerParameterItem
    {
        /// <summary>
        /// The default of 18 lies midway in the range, 12 steps from either bound.
        /// </summary>
        protected override int VALUE_DEFAULT
        {
            get
            {
                return 18;
            }
        }

        protected override int VALUE_MIN
        {
            get
            {
                return 6;
            }
        }

        protected override int VALUE_MAX
        {
            get
            {
                return 30;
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
        /// Returns the stored value unchanged, so callers get whole dB, and within 6 to 30 as long
        /// as the base keeps values inside these bounds.
        /// </summary>
        public int Gain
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
                return GuiResource.BaseGain;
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
