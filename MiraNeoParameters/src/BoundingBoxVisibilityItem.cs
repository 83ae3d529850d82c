/*
 * A switcher item for the bounding box, on by default and labelled by GuiResource.BoundingBox.
 */
using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    public class BoundingBoxVisibilityItem : SwitcherItem
    {
        protected override bool VALUE_DEFAULT => true;

        public override string Name => GuiResource.BoundingBox;
    }
}
