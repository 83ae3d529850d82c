/*
 * A volume view setting, defaulting to B, that maps each view to a normal or an inverted image
 * path and limits the choices in slice mode. _isSlice is set from construction, and while it is
 * set only B and V are valid. SetNewValue replaces any other view with B, and stepping skips
 * invalid views. Changing either flag reapplies the current value through SetNewValue and then
 * calls OnParameterChanged.
 */
using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    public class VolumeViewItem : EnumImageParameterItem<VolumeViewEnum>
    {
        protected bool _isInvertedImage;

        protected override VolumeViewEnum VALUE_DEFAULT => VolumeViewEnum.B;

        public VolumeViewEnum VolumeView => _value;

        public override string Name => GuiResource.View;

        public override string ToImage(VolumeViewEnum v)
        {
            return ToImage(v, _isInvertedImage);
        }

        public override string ToImage(VolumeViewEnum v, bool isInverted)
        {
            if (isInverted)
            {
                switch (v)
                {
                    case VolumeViewEnum.B: return @"/MiraNeoParameters;component/Images/VolumeView_B_Inverted.png";
                    case VolumeViewEnum.C: return @"/MiraNeoParameters;component/Images/VolumeView_C_Inverted.png";
                    case VolumeViewEnum.D: return @"/MiraNeoParameters;component/Images/VolumeView_D_Inverted.png";
                    case VolumeViewEnum.V: return @"/MiraNeoParameters;component/Images/VolumeView_V_Inverted.png";
                    // BCDV uses the BCD image file in both variants.
                    case VolumeViewEnum.BCDV: return @"/MiraNeoParameters;component/Images/VolumeView_BCD_Inverted.png";
                    default: return "";
                }
            }

            switch (v)
            {
                case VolumeViewEnum.B: return @"/MiraNeoParameters;component/Images/VolumeView_B.png";
                case VolumeViewEnum.C: return @"/MiraNeoParameters;component/Images/VolumeView_C.png";
                case VolumeViewEnum.D: return @"/MiraNeoParameters;component/Images/VolumeView_D.png";
                case VolumeViewEnum.V: return @"/MiraNeoParameters;component/Images/VolumeView_V.png";
                case VolumeViewEnum.BCDV: return @"/MiraNeoParameters;component/Images/VolumeView_BCD.png";
                default: return "";
            }
        }

        /// <summary>
        /// Lets a caller get either image variant for the current view without changing
        /// IsInvertedImage.
        /// </summary>
        public string ToImage(bool isInverted)
        {
            return ToImage(VolumeView, isInverted);
        }

        public override string ToImage()
        {
            return ToImage(_value);
        }

        protected bool _isSlice = true;

        /// <summary>
        /// This property is write-only. For example, turning slice mode on while the view is C
        /// passes C through SetNewValue, which replaces it with B.
        /// </summary>
        public bool IsSlice
        {
            set
            {
                if (_isSlice == value)
                    return;

                _isSlice = value;

                SetNewValue(_value);
                OnParameterChanged();
            }
        }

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

        public override void TryToDecrement()
        {
            VolumeViewEnum newValue = _value;
            // Walks back with EnumHelper.PrevValue until IsValid passes. B and V always pass, so
            // the loop relies on the walk reaching one of them.
            do { newValue = EnumHelper.PrevValue(newValue); } while( !IsValid(newValue) );
            SetNewValue(newValue);
        }

        public override void TryToIncrement()
        {
            VolumeViewEnum newValue = _value;
            // The same walk forward with NextValue; in slice mode it stops only on B or V.
            do { newValue = EnumHelper.NextValue(newValue); } while( !IsValid(newValue) );
            SetNewValue(newValue);
        }

        public override void SetNewValue(VolumeViewEnum newValue)
        {
            // An invalid request falls back to B rather than being rejected, so only a valid view
            // reaches the base setter.
            if (!IsValid(newValue))
                newValue = VolumeViewEnum.B;

            base.SetNewValue(newValue);
        }

        public override bool IsValid(VolumeViewEnum caseValue)
        {
            return !_isSlice || caseValue == VolumeViewEnum.B || caseValue == VolumeViewEnum.V;
        }
    }
}
