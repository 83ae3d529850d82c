/*
 * A base for integer percentages, ranging 0 to 100 in steps of 1 and shown with a % unit;
 * subclasses set the default.
 */
using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    public abstract class PercentItem : IntegerParameterItem
    {
        protected override int VALUE_MIN => 0;

        protected override int VALUE_MAX => 100;

        protected override int VALUE_STEP => 1;

        public override string Unit => "%";
    }
}
