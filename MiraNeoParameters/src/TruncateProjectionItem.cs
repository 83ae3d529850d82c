/*
 * A switcher item for truncating projections, off by default and labelled
 * GuiResource.TruncateProjections.
 */
using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    public class TruncateProjectionItem : SwitcherItem
    {
        protected override bool VALUE_DEFAULT => false;

        public override string Name => GuiResource.TruncateProjections;
    }
}
