/*
 * On/off switch named from the SoundToolbar resource, on by default.
 */
using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    public class SoundToolbarItem : SwitcherItem
    {
        protected override bool VALUE_DEFAULT { get => true; }

        public override string Name { get { return GuiResource.SoundToolbar; } }
    }
}
