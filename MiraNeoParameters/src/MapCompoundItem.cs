/*
 * A parameter that chooses among four map compound values, defaulting to SINGLE, and pairs each
 * value with an image path inside the MiraNeoParameters assembly's resources. Selection handling
 * comes from EnumImageParameterItem; this class supplies the default, the name and the image
 * lookup.
 */
using GuiTranslation.Languages;

namespace MiraNeoParameters {
    public class MapCompoundItem : EnumImageParameterItem<MapCompoundEnum> {
        protected override MapCompoundEnum VALUE_DEFAULT { get { return MapCompoundEnum.SINGLE; } }
        public MapCompoundEnum Compound {
            get { return _value; }
        }

        public override string Name { get { return GuiResource.GridType; } }

        public override string ToImage(MapCompoundEnum v) {
            switch (v) {
                case MapCompoundEnum.SINGLE:
                    return "/MiraNeoParameters;component/Images/Compound_Single.png";
                case MapCompoundEnum.WIDE:
                    return "/MiraNeoParameters;component/Images/Compound_Wide.png";
                case MapCompoundEnum.DEEP:
                    return "/MiraNeoParameters;component/Images/Compound_Deep.png";
                case MapCompoundEnum.ALL:
                    return "/MiraNeoParameters;component/Images/Compound_All.png";           
            }
            // Any value outside the four cases yields an empty path.
            return "";
        }
        
        /// <summary>
        /// Returns the image for the current value.
        /// </summary>
        public override string ToImage() { return ToImage(_value); }
    }
}
