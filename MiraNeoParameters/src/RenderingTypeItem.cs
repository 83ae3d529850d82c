/*
 * A rendering type setting, defaulting to MIP, with a slice mode that pins the value to SLICE.
 * While _isSlice is set, stepping is disabled, SetNewValue coerces any other type to SLICE, and
 * IsValid accepts only SLICE; otherwise every value is valid.
 */
using GuiTranslation.Languages;
using System;

namespace MiraNeoParameters
{
    public class RenderingTypeItem : EnumStringParameterItem<RenderingTypeEnum>
    {
        protected bool _isSlice;

        protected override RenderingTypeEnum VALUE_DEFAULT => RenderingTypeEnum.MIP;

        public RenderingTypeEnum Type => _value;

        public override string Name => GuiResource.Rendering;

        public override string ToString(RenderingTypeEnum v)
        {
            switch (v)
            {
                case RenderingTypeEnum.MIP: return GuiResource.MIP;
                case RenderingTypeEnum.TEXTURE: return GuiResource.Texture;
                case RenderingTypeEnum.ISO: return GuiResource.ISO;
                case RenderingTypeEnum.SLICE: return GuiResource.Planes;
                default: return "";
            }
        }

        public override string ToString()
        {
            return ToString(_value);
        }

        /// <summary>
        /// This property is write-only. Switching slice mode on reapplies the current value, so it
        /// becomes SLICE at once; switching it off leaves the value as it is, SLICE included.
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

        public override void TryToDecrement()
        {
            if (_isSlice)
                return;

            base.TryToDecrement();
        }

        public override void TryToIncrement()
        {
            if (_isSlice)
                return;

            base.TryToIncrement();
        }

        public override void SetNewValue(RenderingTypeEnum newValue)
        {
            // For example, with slice mode on, a request for ISO is stored as SLICE.
            if (_isSlice && newValue != RenderingTypeEnum.SLICE)
                newValue = RenderingTypeEnum.SLICE;

            base.SetNewValue(newValue);
        }

        public override bool IsValid(RenderingTypeEnum caseValue)
        {
            return !_isSlice || caseValue == RenderingTypeEnum.SLICE;
        }
    }
}
