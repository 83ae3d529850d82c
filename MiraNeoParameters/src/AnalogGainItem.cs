/*
 * Gain parameter labelled as analog gain, limited to 0 to 36 dB in 1 dB steps; SetDefaultValue
 * restores 20.
 */
using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    public class AnalogGainItem : GainItem
    {
        protected override int VALUE_DEFAULT { get { return 20; } }

        protected override int VALUE_MIN { get { return 0; } }
        protected override int VALUE_MAX { get { return 36; } }

        public override string Name { get { return GuiResource.AnalogGain; } }
    }
}
