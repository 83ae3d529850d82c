/*
 * Enum image parameter that switches between None and Gate, starting at None. Both SetGate
 * overloads reduce their argument to one of these two values and pass it to the inherited
 * SetNewValue. ToImage maps each value to an image resource path inside the MiraNeoParameters
 * assembly for display.
 */
using System;

using GuiTranslation.Languages;


namespace MiraNeoParameters
{
    [Serializable]
    public class MetrologyGateInteractionItem : EnumImageParameterItem<MetrologyGateInteractionEnum>
    {
        protected override MetrologyGateInteractionEnum VALUE_DEFAULT
        {
            get
            {
                return MetrologyGateInteractionEnum.None;
            }
        }

        public MetrologyGateInteractionEnum Gate
        {
            get
            {
                return _value;
            }
        }

        /// <summary>
        /// True only for Gate, so it is false for None and for any other enum value.
        /// </summary>
        public bool IsGate
        {
            get
            {
                return _value == MetrologyGateInteractionEnum.Gate;
            }
        }

        public void SetGate(bool isActive)
        {
            SetNewValue(isActive ? MetrologyGateInteractionEnum.Gate : MetrologyGateInteractionEnum.None);
        }

        /// <summary>
        /// Any index of 0 or more selects Gate, and any negative index selects None: -1 gives None,
        /// while 0 gives Gate.
        /// </summary>
        public void SetGate(int ind)
        {
            if (ind >= 0)
                SetNewValue(MetrologyGateInteractionEnum.Gate);
            else
                SetNewValue(MetrologyGateInteractionEnum.None);
        }

        public override string Name
        {
            get
            {
                return GuiResource.ActiveControl;
            }
        }

        public override string ToImage(MetrologyGateInteractionEnum v)
        {
            switch (v)
            {
                case MetrologyGateInteractionEnum.None:
                    return "/MiraNeoParameters;component/Images/Ascan_Touch.png";

                case MetrologyGateInteractionEnum.Gate:
                    return "/MiraNeoParameters;component/Images/Ascan_Gate1.png";

                // Any other enum value yields an empty path rather than throwing.
                default:
                    return "";
            }
        }

        public override string ToImage()
        {
            return ToImage(_value);
        }
    }
}
