/*
 * An on/off switch parameter that starts switched off; its display name is a fixed literal, not a
 * translated resource.
 */
using GuiTranslation.Languages;

namespace MiraNeoParameters {
    public class ContinuousMeasurementItem : SwitcherItem {
        protected override bool VALUE_DEFAULT { get => false; }

        public override string Name { get { return "### continious ###"; } }

        public ContinuousMeasurementItem() {
        }
    }
}
