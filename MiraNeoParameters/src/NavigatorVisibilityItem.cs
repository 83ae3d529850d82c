/*
 * A switcher item for the navigator, on by default and labelled GuiResource.Navigator.
 */
using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    public class NavigatorVisibilityItem : SwitcherItem
    {
        protected override bool VALUE_DEFAULT => true;

        public override string Name => GuiResource.Navigator;
    }
}
