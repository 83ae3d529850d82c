/*
 * Integer map origin shown with the mm unit, from -500 to 500 in steps of 5 with a default of 100;
 * the X and Y subclasses differ only by the letter appended to the shared name.
 */
using GuiTranslation.Languages;

namespace MiraNeoParameters {
    public abstract class MapOriginItem : IntegerParameterItem {
        protected override int VALUE_DEFAULT { get { return 100; } }
        protected override int VALUE_MIN { get { return -500; } }
        protected override int VALUE_MAX { get { return 500; } }
        protected override int VALUE_STEP { get { return 5; } }
        public int Origin {
            get { return _value; }
        }
        /// <summary>
        /// The trailing space separates the base name from the X or Y that subclasses append.
        /// </summary>
        public override string Name { get { return GuiResource.Origin + " "; } }
        public override string Unit { get { return GuiResource.mm; } }
    }

    public class MapOriginXItem : MapOriginItem {
        public override string Name { get { return base.Name + "X"; } }
    }

    public class MapOriginYItem : MapOriginItem {
        public override string Name { get { return base.Name + "Y"; } }
    }
}
