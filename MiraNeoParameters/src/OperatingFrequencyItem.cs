/*
 * Integer operating frequency in kHz, 10 to 100 in steps of 5, default 50; Frequency returns the
 * raw value. Typed values are only clamped, so 52 is kept as 52.
 */
using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    public class OperatingFrequencyItem : IntegerParameterItem
    {
        protected override int VALUE_DEFAULT { get { return 50; } }
        protected override int VALUE_MIN { get { return 10; } }
        protected override int VALUE_MAX { get { return 100; } }
        protected override int VALUE_STEP { get { return 5; } }

        public int Frequency { get { return _value; } }

        public override string Name { get { return GuiResource.OperatingFrequency; } }
        public override string Unit { get { return GuiResource.kHz; } }
    }
}
