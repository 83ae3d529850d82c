using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    /// <summary>
    /// Samples shown when an A-scan opens; the view's start zoom is 4096 / Range.
    /// </summary>
    public class AscanInitRangeItem : IntegerParameterItem
    {
        protected override int VALUE_DEFAULT { get { return 1024; } }
        protected override int VALUE_MIN { get { return 256; } }
        protected override int VALUE_MAX { get { return 4096; } }
        protected override int VALUE_STEP { get { return 256; } }

        public int Range { get { return _value; } }

        public override string Name { get { return GuiResource.Tascan; } }
        public override string Unit { get { return ""; } }
    }
}
