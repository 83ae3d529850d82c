/*
 * Abstract integer time parameter bounded 0 to 4096 in steps of 1, shown with the localized time
 * label and GuiResource.mus unit. The four gate time items supply only their defaults and name
 * suffixes.
 */
using System;

using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    [Serializable]
    public abstract class DiagnosticTimeItem : IntegerParameterItem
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
                return 4096;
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
        /// Returns the inherited _value with no conversion.
        /// </summary>
        public int Time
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
                return GuiResource.Time;
            }
        }

        public override string Unit
        {
            get
            {
                return GuiResource.mus;
            }
        }

        /// <summary>
        /// Text entry has no effect on this item or on any of its subclasses.
        /// </summary>
        public override void TryToSetNewValue(string strValue)
        {
            // Method intentionally left empty.
        }
    }
}
