/*
 * On/off switch for showing the TGC curve, on by default.
 */
using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    public class AscanTgcVisibilityItem : SwitcherItem
    {
        protected override bool VALUE_DEFAULT { get => true; }

        public override string Name { get { return GuiResource.ShowTGC; } }
    }
}
