/*
 * TGC slope parameter held as an integer count of 0.002 units, from 0 to 250, so the real value
 * spans 0 to 0.5. Display and text entry work on the real value, converting by a factor of 500 in
 * each direction.
 */
using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    public class HardwareTGCItem : IntegerParameterItem
    {
        protected override int VALUE_DEFAULT { get { return 0; } }
        protected override int VALUE_MIN { get { return 0; } }
        protected override int VALUE_MAX { get { return 250; } }
        protected override int VALUE_STEP { get { return 1; } }

        public float TGC { get { return _value / 500.0f; } } // 0.002 * _value

        public override string Name { get { return GuiResource.TGC; } }
        public override string Unit { get { return GuiResource.dB + "/" + GuiResource.mus; } }

        #region Interface

        public override string ToString()
        {
            return TGC.ToString("F3", System.Globalization.CultureInfo.InvariantCulture);
        }

        public override void TryToSetNewValue(string strValue)
        {
            float newValue;
            // Parses with the invariant culture, so a decimal point is required whatever the UI
            // language; unparsable text is ignored.
            if (!float.TryParse(strValue, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out newValue))
            {
                return;
            }
            // Rounds before clamping: "0.1234" becomes 61.7, then 62, and is shown as "0.124"; "1"
            // becomes 500 and is clamped to 250.
            SetNewValue((int)System.Math.Round(newValue * 500.0f));
        }

        #endregion
    }
}
