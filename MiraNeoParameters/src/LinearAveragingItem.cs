/*
 * Averaging count from 1 to 64, default 1, where 1 is displayed as "---" in the read-only view but
 * as a number when edited.
 */
using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    public class LinearAveragingItem : IntegerParameterItem
    {
        protected override int VALUE_DEFAULT { get { return 1; } }
        protected override int VALUE_MIN { get { return 1; } }
        protected override int VALUE_MAX { get { return 64; } }
        protected override int VALUE_STEP { get { return 1; } }

        public int Averaging { get { return _value; } }

        public override string Name { get { return GuiResource.Averaging; } }
        public override string Unit { get { return ""; } }

        public override string ToString()
        {
            if (_value == VALUE_MIN)
            {
                return "---";
            }
            return _value.ToString();
        }

        /// <summary>
        /// Getter for textbox's TEXT property
        /// </summary>
        /// <returns></returns>
        public override string ToEditString()
        {
            // Returns the plain number so the text box holds "1" instead of "---", which
            // int.TryParse in TryToSetNewValue would reject.
            return _value.ToString();
        }
    }
}
