/*
 * A percentage opacity, ranging 0 to 100 through PercentItem and starting at 100.
 */
using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    public class TextureOpacityItem : PercentItem
    {
        protected override int VALUE_DEFAULT => 100;

        public int Opacity => _value;

        public override string Name => GuiResource.Opacity;
    }
}
