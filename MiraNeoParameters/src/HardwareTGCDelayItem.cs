/*
 * Integer parameter for the TGC delay, 0 to 500 in steps of 4 with default 0, labelled with the
 * mus unit resource.
 */
using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    public class HardwareTGCDelayItem : IntegerParameterItem
    {
        protected override int VALUE_DEFAULT { get { return 0; } }
        protected override int VALUE_MIN { get { return 0; } }
        protected override int VALUE_MAX { get { return 500; } }
        /// <summary>
        /// Typed values are clamped but not snapped to this step, so entering 7 keeps 7, and
        /// stepping then gives 11 or 3.
        /// </summary>
        protected override int VALUE_STEP { get { return 4; } }

        public int Delay { get { return _value; } }

        public override string Name { get { return GuiResource.TGCDelay; } }
        public override string Unit { get { return GuiResource.mus; } }
    }
}
