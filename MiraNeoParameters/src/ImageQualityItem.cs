/*
 * An image quality setting on a confirmation base, defaulting to AVERAGE. It maps the level to a
 * localized label and to an integer step.
 */
using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    public class ImageQualityItem : ConfirmEnumStringParameterItem<ImageQualityEnum>
    {
        protected override ImageQualityEnum VALUE_DEFAULT => ImageQualityEnum.AVERAGE;

        public ImageQualityEnum Quality => _value;

        /// <summary>
        /// Higher quality gives a smaller step: LOW is 4, AVERAGE is 2 and HIGH is 1, and any value
        /// outside these three gives 0.
        /// </summary>
        public int QualityStep
        {
            get
            {
                switch (_value)
                {
                    case ImageQualityEnum.LOW: return 4;
                    case ImageQualityEnum.AVERAGE: return 2;
                    case ImageQualityEnum.HIGH: return 1;
                    default: return 0;
                }
            }
        }

        public override string Name => GuiResource.ImageQuality;

        public override string ToString(ImageQualityEnum v)
        {
            switch (v)
            {
                case ImageQualityEnum.LOW: return GuiResource.Low;
                case ImageQualityEnum.AVERAGE: return GuiResource.Average;
                case ImageQualityEnum.HIGH: return GuiResource.High;
                // Values outside the three levels show as an empty label.
                default: return "";
            }
        }

        public override string ToString()
        {
            return ToString(_value);
        }
    }
}
