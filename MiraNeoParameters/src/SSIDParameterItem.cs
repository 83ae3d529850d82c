/*
 * Holds the access point name, password and on/off state; each setter raises the change event only
 * on a real change, and only the name is shown or typed as text.
 */
using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    /// <summary>
    /// Name, password and state of the Wi-Fi access point the program opens for the devices.
    /// </summary>
    public class SSIDParameterItem : ParameterItem
    {
        protected string _ssid = "";
        protected string _password = "";
        protected bool _isAccessPointTurnedOn;

        public string SSID
        {
            get { return _ssid; }
            // Setters compare first, so assigning the same value raises no event; null is accepted
            // here, unlike through TryToSetNewValue.
            set { if (_ssid != value) { _ssid = value; OnParameterChanged(); } }
        }

        public string Password
        {
            get { return _password; }
            set { if (_password != value) { _password = value; OnParameterChanged(); } }
        }

        public bool IsAccessPointTurnedOn
        {
            get { return _isAccessPointTurnedOn; }
            set { if (_isAccessPointTurnedOn != value) { _isAccessPointTurnedOn = value; OnParameterChanged(); } }
        }

        public override string Name { get { return GuiResource.SSIDParameters; } }
        public override string Unit { get { return ""; } }
        public override bool IsImageRepresentation { get { return false; } }
        public override bool IsStringRepresentation { get { return true; } }

        /// <summary>
        /// Only the name is shown, not the password.
        /// </summary>
        public override string ToString() { return _ssid; }

        /// <summary>
        /// The name cannot be stepped, and SetDefaultValue keeps the current values.
        /// </summary>
        public override void TryToDecrement() { }
        public override void TryToIncrement() { }

        /// <summary>
        /// An empty name is refused.
        /// </summary>
        public override void TryToSetNewValue(string strValue)
        {
            if (string.IsNullOrEmpty(strValue)) return;
            SSID = strValue;
        }

        public override void SetDefaultValue() { }
    }
}
