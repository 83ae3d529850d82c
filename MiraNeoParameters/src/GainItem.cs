/*
 * Base for gain parameters in whole dB steps; Gain returns the raw value.
 */
namespace MiraNeoParameters
{
    public abstract class GainItem : IntegerParameterItem
    {
        public GainItem()
        {
            // Runs after the base constructor has stored VALUE_DEFAULT, so new gain items start at
            // 10 regardless of their VALUE_DEFAULT.
            _value = 10;
        }

        protected override int VALUE_STEP { get { return 1; } }

        public int Gain { get { return _value; } }

        public override string Unit { get { return GuiTranslation.Languages.GuiResource.dB; } }
    }
}
