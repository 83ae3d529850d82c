/*
 * On/off switch named from the SoundDaq resource, on by default.
 */
using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    public class SoundDaqItem : SwitcherItem
    {
        protected override bool VALUE_DEFAULT { get => true; }

        public override string Name { get { return GuiResource.SoundDaq; } }
    }
}
