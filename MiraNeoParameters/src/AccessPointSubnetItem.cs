/*
 * A free-text parameter holding the subnet prefix; it is shown as a string, cannot be stepped and
 * has no default to restore.
 */
using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    /// <summary>
    /// Subnet prefix of the access point the devices are searched in, e.g. "192.168.1.".
    /// </summary>
    public class AccessPointSubnetItem : ParameterItem
    {
        protected string _subnet = "";

        public string Subnet { get { return _subnet; } }

        public override string Name { get { return GuiResource.Subnet; } }
        public override string Unit { get { return ""; } }
        public override bool IsImageRepresentation { get { return false; } }
        public override bool IsStringRepresentation { get { return true; } }

        public override string ToString() { return _subnet; }

        public void SetNewValue(string subnet)
        {
            // Null is ignored and an unchanged value raises no change event, so listeners fire
            // only on real edits.
            if (subnet == null || subnet == _subnet) return;
            _subnet = subnet;
            OnParameterChanged();
        }

        public override void TryToDecrement() { }
        public override void TryToIncrement() { }
        /// <summary>
        /// Text input takes the same path, with no further format check.
        /// </summary>
        public override void TryToSetNewValue(string strValue) { SetNewValue(strValue); }
        public override void SetDefaultValue() { }
    }
}
