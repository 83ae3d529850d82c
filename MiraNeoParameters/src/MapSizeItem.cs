/*
 * Integer map size from 0 to 100 in steps of 1, default 0 and shown without a unit; the X and Y
 * subclasses only supply their names.
 */
using GuiTranslation.Languages;

namespace MiraNeoParameters {
    public abstract class MapSizeItem : IntegerParameterItem {
        protected override int VALUE_DEFAULT { get { return 0; } }
        protected override int VALUE_MIN { get { return 0; } }
        protected override int VALUE_MAX { get { return 100; } }
        protected override int VALUE_STEP { get { return 1; } }
        public int Size {
            get { return _value; }
        }
        public override string Unit {
            get { return ""; }
        }
        /// <summary>
        /// Shows the minimum, 0, as the translated Off text; e.g. 0 displays Off and 12 displays
        /// 12.
        /// </summary>
        public override string ToString() {
            if (_value == VALUE_MIN) {
                return GuiResource.Off;
            }
            return _value.ToString();
        }
        /// <summary>
        /// The edit text always shows the number, so editing 0 starts from 0 and not from Off.
        /// </summary>
        public override string ToEditString() {
            return _value.ToString();
        }
    }

    public class MapSizeXItem : MapSizeItem {
        public override string Name { get { return GuiResource.HorizMapSize; } }
    }

    public class MapSizeYItem : MapSizeItem {
        public override string Name { get { return GuiResource.VertMapSize; } }
    }
}
