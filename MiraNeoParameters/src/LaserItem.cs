/*
 * An on/off switch parameter for the laser LED, off by default, named from the translated
 * resources.
 */
using GuiTranslation.Languages;

namespace MiraNeoParameters {
    public class LaserItem : SwitcherItem {
        protected override bool VALUE_DEFAULT { get => false; }

        public override string Name { get { return GuiResource.LaserLed; } }

        public LaserItem() {
        }
    }
}
