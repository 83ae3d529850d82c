using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    public class AscanViewItem : EnumImageParameterItem<AscanViewEnum>
    {
        protected override AscanViewEnum VALUE_DEFAULT { get { return AscanViewEnum.FILLED; } }

        public AscanViewEnum AscanView { get { return _value; } }

        public override string Name { get { return GuiResource.AscanView; } }

        /// <summary>
        /// Pack URI of the icon of each value: "AscanViewItem_" and the value's name.
        /// </summary>
        public override string ToImage(AscanViewEnum v)
        {
            return "/MiraNeoParameters;component/Images/AscanViewItem_" + v + ".png";
        }

        public override string ToImage()
        {
            return ToImage(_value);
        }
    }
}
