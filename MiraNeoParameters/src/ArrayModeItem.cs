/*
 * Enum parameter for the array mode, default linear; stepping cycles through the enum members with
 * wrap-around, and each value is shown as localized text.
 */
using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    public class ArrayModeItem : EnumStringParameterItem<ArrayModeEnum>
    {
        protected override ArrayModeEnum VALUE_DEFAULT { get { return ArrayModeEnum.LINEAR; } }

        public ArrayModeEnum Mode { get { return _value; } }

        public override string Name { get { return GuiResource.ArrayMode; } }

        #region interfaces
        public override string ToString()
        {
            return ToString(_value);
        }
        #endregion

        public override string ToString(ArrayModeEnum v)
        {
            switch (v)
            {
                case ArrayModeEnum.LINEAR:
                    return GuiResource.Linear;
                case ArrayModeEnum.MATRIX:
                    return GuiResource.Matrix;
            }
            // Any value not matched above, such as a number cast to the enum, displays as an empty
            // string.
            return "";
        }
    }
}
