/*
 * A percentage ISO level, ranging 0 to 100 through PercentItem and starting at 50.
 */
using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    public class IsoLevelItem : PercentItem
    {
        protected override int VALUE_DEFAULT => 50;

        public int Level => _value;

        public override string Name => GuiResource.ISOLevel;
    }
}
