/*
 * Places the axis at the top or bottom or hides it, top by default, with translated labels for the
 * selector.
 */
using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    public class AxisPositionItem : EnumStringParameterItem<AxisPositionEnum>
    {
        protected override AxisPositionEnum VALUE_DEFAULT { get { return AxisPositionEnum.TOP; } }

        public AxisPositionEnum Position { get { return _value; } }

        public override string Name { get { return GuiResource.AxisPosition; } }

        /// <summary>
        /// ToString without an argument labels the current value through the same switch.
        /// </summary>
        public override string ToString() { return ToString(_value); }

        public override string ToString(AxisPositionEnum v)
        {
            switch (v)
            {
                case AxisPositionEnum.HIDDEN: return GuiResource.Hidden;
                case AxisPositionEnum.TOP: return GuiResource.Top;
                case AxisPositionEnum.BOTTOM: return GuiResource.Bottom;
                // Unknown values get an empty label instead of an exception.
                default: return "";
            }
        }
    }
}
