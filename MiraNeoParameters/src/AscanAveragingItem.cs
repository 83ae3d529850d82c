/*
 * Number of A-scans averaged, an integer from 1 to 64 in steps of 1, starting at 1; the display
 * has no unit.
 */
using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    public class AscanAveragingItem : IntegerParameterItem
    {
        protected override int VALUE_DEFAULT { get { return 1; } }
        protected override int VALUE_MIN { get { return 1; } }
        protected override int VALUE_MAX { get { return 64; } }
        protected override int VALUE_STEP { get { return 1; } }

        public int Averaging { get { return _value; } }

        public override string Name { get { return GuiResource.Averaging; } }
        public override string Unit { get { return ""; } }
    }
}
