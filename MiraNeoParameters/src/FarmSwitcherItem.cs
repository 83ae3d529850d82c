/*
 * On/off switch named from the EnableFarm resource, off by default.
 */
using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    public class FarmSwitcherItem : SwitcherItem
    {
        protected override bool VALUE_DEFAULT { get => false; }

        public override string Name { get { return GuiResource.EnableFarm; } }
    }
}
