/*
 * A parameter that chooses the scan direction among five values, defaulting to INPLACE, and pairs
 * each value with an image path inside the MiraNeoParameters assembly's resources. The base
 * EnumImageParameterItem handles the selection; this class supplies the default, the name and the
 * image lookup.
 */
using GuiTranslation.Languages;

namespace MiraNeoParameters {
    public class MapScanDirectionItem : EnumImageParameterItem<ScanDirectionEnum> {
        protected override ScanDirectionEnum VALUE_DEFAULT { get { return ScanDirectionEnum.INPLACE; } }
        public ScanDirectionEnum ScanDirection {
            get { return _value; }
        }

        public override string Name { get { return GuiResource.ScanDirection; } }

        public override string ToImage(ScanDirectionEnum v) {
            switch (v) {
                case ScanDirectionEnum.INPLACE:
                    return "/MiraNeoParameters;component/Images/Direction_Inplace.png";
                case ScanDirectionEnum.LEFT:
                    return "/MiraNeoParameters;component/Images/Direction_Left.png";
                case ScanDirectionEnum.RIGHT:
                    return "/MiraNeoParameters;component/Images/Direction_Right.png";
                case ScanDirectionEnum.UP:
                    return "/MiraNeoParameters;component/Images/Direction_Up.png";
                case ScanDirectionEnum.DOWN:
                    return "/MiraNeoParameters;component/Images/Direction_Down.png";
            }
            // Values with no case, such as integers cast to the enum, get an empty path.
            return "";
        }

        /// <summary>
        /// Returns the image for the current value.
        /// </summary>
        public override string ToImage() { return ToImage(_value); }
    }
}
