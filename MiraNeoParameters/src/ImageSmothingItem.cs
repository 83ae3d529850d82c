/*
 * An image smoothing setting on a confirmation base, defaulting to MEDIUM. It turns the level into
 * a localized label and into an integer filter size.
 */
using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    public class ImageSmothingItem : ConfirmEnumStringParameterItem<ImageSmoothingEnum>
    {
        protected override ImageSmoothingEnum VALUE_DEFAULT => ImageSmoothingEnum.MEDIUM;

        public ImageSmoothingEnum Filter => _value;

        /// <summary>
        /// The filter size per level is OFF 0, WEAK 5, MEDIUM 9 and STRONG 19; any other value also
        /// yields 0, the same as OFF.
        /// </summary>
        public int FilterSize
        {
            get
            {
                switch (_value)
                {
                    case ImageSmoothingEnum.OFF: return 0;
                    case ImageSmoothingEnum.WEAK: return 5;
                    case ImageSmoothingEnum.MEDIUM: return 9;
                    case ImageSmoothingEnum.STRONG: return 19;
                    default: return 0;
                }
            }
        }

        public override string Name => GuiResource.ImageSmoothing;

        public override string ToString(ImageSmoothingEnum v)
        {
            switch (v)
            {
                case ImageSmoothingEnum.OFF: return GuiResource.Off;
                case ImageSmoothingEnum.WEAK: return GuiResource.Weak;
                case ImageSmoothingEnum.MEDIUM: return GuiResource.Medium;
                case ImageSmoothingEnum.STRONG: return GuiResource.Strong;
                // Unknown levels get an empty label rather than a fallback text.
                default: return "";
            }
        }

        public override string ToString()
        {
            return ToString(_value);
        }
    }
}
