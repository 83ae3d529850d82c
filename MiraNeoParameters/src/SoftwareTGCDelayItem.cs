/*
 * An integer delay setting with confirmation, ranging 0 to 500 in steps of 1, starting at 0, with
 * the GuiResource.mus unit.
 */
using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    public class SoftwareTGCDelayItem : ConfirmIntegerParameterItem
    {
        protected override int VALUE_DEFAULT => 0;
        protected override int VALUE_MIN => 0;
        protected override int VALUE_MAX => 500;
        protected override int VALUE_STEP => 1;

        public int Delay => _value;
        public override string Name => GuiResource.TGCDelaySoft;
        public override string Unit =>  GuiResource.mus;
    }
}
