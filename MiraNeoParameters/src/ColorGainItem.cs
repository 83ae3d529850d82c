/*
 * Gain parameter labelled as digital gain, limited to 0 to 60 dB in 1 dB steps; SetDefaultValue
 * restores 15.
 */
using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    public class ColorGainItem : GainItem
    {
        protected override int VALUE_DEFAULT { get { return 15; } }

        protected override int VALUE_MIN { get { return 0; } }
        protected override int VALUE_MAX { get { return 60; } }

        public override string Name { get { return GuiResource.DigitalGain; } }
    }
}
