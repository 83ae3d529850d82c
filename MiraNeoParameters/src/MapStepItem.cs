/*
 * Integer map step shown with the mm unit, from 5 to 500 in steps of 5 with a default of 100; the
 * X and Y subclasses append their letter to the shared name.
 */
using GuiTranslation.Languages;

namespace MiraNeoParameters {
    public abstract class MapStepItem : IntegerParameterItem {
        protected override int VALUE_DEFAULT { get { return 100; } }
        protected override int VALUE_MIN { get { return 5; } }
        protected override int VALUE_MAX { get { return 500; } }
        protected override int VALUE_STEP { get { return 5; } }
        public int Step {
            get { return _value; }
        }
        /// <summary>
        /// The trailing space sits between the base name and the appended axis letter.
        /// </summary>
        public override string Name { get { return GuiResource.Step + " "; } }
        public override string Unit { get { return GuiResource.mm; } }
    }

    public class MapStepXItem : MapStepItem {
        public override string Name { get { return base.Name + "X"; } }
    }

    public class MapStepYItem : MapStepItem {
        public override string Name { get { return base.Name + "Y"; } }
    }
}
