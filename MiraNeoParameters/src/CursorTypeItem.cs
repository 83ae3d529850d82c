/*
 * A cursor type setting that defaults to the full cross and exposes the current value as
 * CursorType. It maps each value to an image resource path for display.
 */
using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    public class CursorTypeItem : EnumImageParameterItem<CursorTypeEnum>
    {
        protected override CursorTypeEnum VALUE_DEFAULT => CursorTypeEnum.CROSS_FULL;

        public CursorTypeEnum CursorType => _value;

        public override string Name => GuiResource.Cursor;

        public override string ToImage(CursorTypeEnum v)
        {
            switch (v)
            {
                case CursorTypeEnum.CROSS_FULL: return @"/MiraNeoParameters;component/Images/Cursor_FullCross.png";
                case CursorTypeEnum.CROSS_LOPPED: return @"/MiraNeoParameters;component/Images/Cursor_LoppedCross.png";
                case CursorTypeEnum.AREA: return @"/MiraNeoParameters;component/Images/Cursor_Area.png";
                // Unlisted values fall back to the base class's parameterless ToImage, not to this
                // override, which would call straight back into this switch.
                default: return base.ToImage();
            }
        }

        public override string ToImage()
        {
            return ToImage(_value);
        }
    }
}
