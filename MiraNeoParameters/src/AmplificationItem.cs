/*
 * On/off switch parameter labelled with the Amplification20dB resource, with default state off.
 */
using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    public class AmplificationItem : SwitcherItem
    {
        protected override bool VALUE_DEFAULT { get { return false; } }

        public override string Name { get { return GuiResource.Amplification20dB; } }
    }
}
