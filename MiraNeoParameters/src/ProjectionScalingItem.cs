/*
 * A projection scaling setting, defaulting to SCROLLING, that maps each mode to an image resource
 * path in a normal or an inverted variant. The inverted flag is kept here and read by the
 * single-argument ToImage, and by the parameterless one through it, so the image follows
 * IsInvertedImage without the scaling value changing.
 */
using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    public class ProjectionScalingItem : EnumImageParameterItem<ProjectionScalingEnum>
    {
        protected bool _isInvertedImage;

        protected override ProjectionScalingEnum VALUE_DEFAULT => ProjectionScalingEnum.SCROLLING;

        public ProjectionScalingEnum Scaling => _value;

        public override string Name => GuiResource.Scaling;

        public override string ToImage(ProjectionScalingEnum v)
        {
            return ToImage(v, _isInvertedImage);
        }

        /// <summary>
        /// Unknown modes yield an empty path in both variants.
        /// </summary>
        public override string ToImage(ProjectionScalingEnum v, bool isInverted)
        {
            if (isInverted)
            {
                switch (v)
                {
                    case ProjectionScalingEnum.SCROLLING: return @"/MiraNeoParameters;component/Images/Scaling_Scrolling_Inverted.png";
                    case ProjectionScalingEnum.PROPORTIONAL: return @"/MiraNeoParameters;component/Images/Scaling_Proportional_Inverted.png";
                    case ProjectionScalingEnum.STRETCHING: return @"/MiraNeoParameters;component/Images/Scaling_Stretching_Inverted.png";
                    default: return "";
                }
            }

            switch (v)
            {
                case ProjectionScalingEnum.SCROLLING: return @"/MiraNeoParameters;component/Images/Scaling_Scrolling.png";
                case ProjectionScalingEnum.PROPORTIONAL: return @"/MiraNeoParameters;component/Images/Scaling_Proportional.png";
                case ProjectionScalingEnum.STRETCHING: return @"/MiraNeoParameters;component/Images/Scaling_Stretching.png";
                default: return "";
            }
        }

        public override string ToImage()
        {
            return ToImage(_value);
        }

        /// <summary>
        /// Setting the flag to its current value does nothing. Otherwise the flag changes first,
        /// the unchanged value is then passed back through SetNewValue, and OnParameterChanged is
        /// called, so image consumers see the new variant.
        /// </summary>
        public bool IsInvertedImage
        {
            get { return _isInvertedImage; }
            set
            {
                if (_isInvertedImage == value)
                    return;

                _isInvertedImage = value;

                SetNewValue(_value);
                OnParameterChanged();
            }
        }
    }
}
