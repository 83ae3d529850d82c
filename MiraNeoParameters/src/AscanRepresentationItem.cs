/*
 * Picks how the A-scan is drawn, starting at RF, and gives each choice an icon from this
 * assembly's Images folder for the selector.
 */
using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    public class AscanRepresentationItem : EnumImageParameterItem<AscanRepresentationEnum>
    {
        protected override AscanRepresentationEnum VALUE_DEFAULT { get { return AscanRepresentationEnum.RF; } }

        public AscanRepresentationEnum Representation { get { return _value; } }

        public override string Name { get { return GuiResource.View; } }

        /// <summary>
        /// Pack URI of the icon of each value: "AscanRepresentationItem_" and the value's name.
        /// </summary>
        public override string ToImage(AscanRepresentationEnum v)
        {
            return "/MiraNeoParameters;component/Images/AscanRepresentationItem_" + v + ".png";
        }

        public override string ToImage()
        {
            // The current value's icon uses the same naming, e.g. RF maps to
            // AscanRepresentationItem_RF.png.
            return ToImage(_value);
        }
    }
}
