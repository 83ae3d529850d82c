/*
 * Abstract integer time parameter for metrology windows, bounded 0 to 1024 in steps of 1 and shown
 * in the GuiResource.mus unit. Subclasses supply only a default and a name.
 */
using System;

namespace MiraNeoParameters
{
    [Serializable]
    public abstract class MetrologyWindowItem : IntegerParameterItem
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
                return 1024;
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

        public override string Unit
        {
            get
            {
                return GuiTranslation.Languages.GuiResource.mus;
            }
        }
    }
}
