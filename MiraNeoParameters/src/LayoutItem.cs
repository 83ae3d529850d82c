/*
 * On/off switch named from the Layout resource, off by default.
 */
using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    public class LayoutItem : SwitcherItem
    {
        protected override bool VALUE_DEFAULT { get => false; }

        public override string Name { get { return GuiResource.Layout; } }
    }
}
