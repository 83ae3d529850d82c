using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    public class AscanAlgorithmItem : EnumImageParameterItem<AscanAlgorithmEnum>
    {
        protected override AscanAlgorithmEnum VALUE_DEFAULT { get { return AscanAlgorithmEnum.PEAK; } }

        public AscanAlgorithmEnum Algorithm { get { return _value; } }

        public override string Name { get { return GuiResource.Algorithm; } }

        /// <summary>
        /// Pack URI of the icon of each value: "AscanAlgorithmItem_" and the value's name.
        /// </summary>
        public override string ToImage(AscanAlgorithmEnum v)
        {
            return "/MiraNeoParameters;component/Images/AscanAlgorithmItem_" + v + ".png";
        }

        public override string ToImage()
        {
            return ToImage(_value);
        }
    }
}
