/*
 * Integer parameter for the ADC sampling rate, displayed in kHz and limited to 500 or 1000 with
 * default 1000; typed text is ignored, so it changes only by stepping or by resetting to the
 * default.
 */
using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    public class ADCFrequencyItem : IntegerParameterItem
    {
        protected override int VALUE_DEFAULT { get { return 1000; } }
        protected override int VALUE_MIN { get { return 500; } }
        protected override int VALUE_MAX { get { return 1000; } }
        protected override int VALUE_STEP { get { return 500; } }

        public int Frequency_Hz { get { return _value * 1000; } }

        public override string Name { get { return GuiResource.ADCFrequency; } }
        public override string Unit { get { return GuiResource.kHz; } }

        public override void TryToSetNewValue(string strValue)
        {
            // do not varry
        }
    }
}
