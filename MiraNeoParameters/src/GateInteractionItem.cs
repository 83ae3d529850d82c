/*
 * Tracks which gate touch input acts on, None, Gate1 or Gate2, starting at None; SetGate maps a
 * zero-based gate index to it, and each value has its own icon for the selector.
 */
using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    /// <summary>
    /// Switches the touch interaction between none, the first gate and the second gate.
    /// </summary>
    public class GateInteractionItem : EnumImageParameterItem<GateInteractionEnum>
    {
        protected override GateInteractionEnum VALUE_DEFAULT { get { return GateInteractionEnum.None; } }

        public GateInteractionEnum Gate { get { return _value; } }

        /// <summary>
        /// IsGate1 and IsGate2 let bindings test the state without comparing enums.
        /// </summary>
        public bool IsGate1 { get { return _value == GateInteractionEnum.Gate1; } }

        public bool IsGate2 { get { return _value == GateInteractionEnum.Gate2; } }

        /// <summary>
        /// Gate index 0 or 1 selects that gate; any other index clears the selection.
        /// </summary>
        public void SetGate(int ind)
        {
            switch (ind)
            {
                case 0: SetNewValue(GateInteractionEnum.Gate1); break;
                case 1: SetNewValue(GateInteractionEnum.Gate2); break;
                // E.g. SetGate(2) and SetGate(-1) both clear the selection to None.
                default: SetNewValue(GateInteractionEnum.None); break;
            }
        }

        public override string Name { get { return GuiResource.ActiveControl; } }

        public override string ToImage(GateInteractionEnum v)
        {
            // The icon names do not follow the value names, so each case is spelled out rather
            // than built from the enum.
            switch (v)
            {
                case GateInteractionEnum.None:
                    return "/MiraNeoParameters;component/Images/Ascan_Touch.png";
                case GateInteractionEnum.Gate1:
                    return "/MiraNeoParameters;component/Images/Ascan_Gate1.png";
                case GateInteractionEnum.Gate2:
                    return "/MiraNeoParameters;component/Images/Ascan_Gate2.png";
                default:
                    // Values outside the three get an empty path.
                    return "";
            }
        }

        public override string ToImage()
        {
            return ToImage(_value);
        }
    }
}
