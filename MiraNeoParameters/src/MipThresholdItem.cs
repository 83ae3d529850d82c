/*
 * A percentage threshold, ranging 0 to 100 through PercentItem, starting at 0 and read through
 * Threshold.
 */
using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    public class MipThresholdItem : PercentItem
    {
        protected override int VALUE_DEFAULT => 0;

        public int Threshold => _value;

        public override string Name => GuiResource.Threshold;
    }
}
