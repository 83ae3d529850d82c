/*
 * Abstract integer parameter for a percentage amplitude, bounded 0 to 100 in steps of 1. Each
 * concrete gate item supplies only its default and a name suffix.
 */
using System;

using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    [Serializable]
    public abstract class DiagnosticAmplitudeItem : IntegerParameterItem
    {
        protected override int VALUE_MIN
        {
            get
            {
                return 0;
            }
        }

        protected override int VALUE_MAX
        {
            get
            {
                return 100;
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
        /// Returns the inherited _value as is. Text entry is ignored below, so typed input never
        /// changes it.
        /// </summary>
        public int Amplitude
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
                return GuiResource.Amplitude;
            }
        }

        public override string Unit
        {
            get
            {
                return "%";
            }
        }

        public override void TryToSetNewValue(string strValue)
        {
            // Method intentionally left empty.
        }
    }
}
