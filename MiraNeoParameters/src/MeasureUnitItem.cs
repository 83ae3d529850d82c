/*
 * Unit for lengths, millimetres or inches, millimetres by default, each labelled through the
 * translation resources.
 */
using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    public class MeasureUnitItem : EnumStringParameterItem<MeasureUnitEnum>
    {
        protected override MeasureUnitEnum VALUE_DEFAULT { get { return MeasureUnitEnum.MM; } }

        public MeasureUnitEnum MeasureUnit { get { return _value; } }

        public override string Name { get { return GuiResource.Units; } }

        /// <summary>
        /// Labels the current value through the same switch.
        /// </summary>
        public override string ToString() { return ToString(_value); }

        public override string ToString(MeasureUnitEnum v)
        {
            switch (v)
            {
                case MeasureUnitEnum.MM: return GuiResource.mm;
                case MeasureUnitEnum.INCH: return GuiResource.inch;
                // An unlisted value gets an empty label.
                default: return "";
            }
        }
    }
}
