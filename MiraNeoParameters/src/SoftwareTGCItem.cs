/*
 * A software TGC setting stored as an integer in thousandths, from -1000 to 1000, and shown as a
 * three-decimal value in GuiResource.dB per GuiResource.mus. Every change, by step or by typed
 * text, goes through a ConfirmationHelper that exists only after ConfirmationRquest has been
 * assigned. Until then, the change methods only trace a warning and return.
 */
using GuiTranslation.Languages;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading.Tasks;

namespace MiraNeoParameters
{
    public class SoftwareTGCItem : IntegerParameterItem
    {
        ConfirmationHelper _confirmationHelper;
        public bool ConfirmationRequired = false;

        protected override int VALUE_DEFAULT => 0;
        protected override int VALUE_MIN => -1000;
        protected override int VALUE_MAX => 1000;
        protected override int VALUE_STEP => 1;

        /// <summary>
        /// For example, a stored 125 reads as 0.125 and prints as "0.125" in the invariant culture.
        /// </summary>
        public float TGC => _value / 1000.0f;
        public override string Name => GuiResource.TGCSoft;
        public override string Unit => GuiResource.dB + "/" + GuiResource.mus;

        public override string ToString()
        {
            return TGC.ToString("F3", CultureInfo.InvariantCulture);
        }

        protected void TryToSetNewValueInternal(string strValue)
        {
            if (!float.TryParse(strValue, NumberStyles.Any, CultureInfo.InvariantCulture, out var value))
                return;
            // Typed text is parsed with the invariant culture and scaled back, so "0.25" becomes
            // 250; text that does not parse is dropped without a change.
            SetNewValue((int) Math.Round(value * 1000.0f));
        }

        private Func<Task<bool>> _confirmationRquest;

        public Func<Task<bool>> ConfirmationRquest
        {
            get => _confirmationRquest;
            set
            {
                _confirmationRquest = value;

                // Only the first assignment creates the helper with that request; later
                // assignments update this property's stored value but not the helper.
                if (_confirmationHelper == null)
                {
                    _confirmationHelper = new ConfirmationHelper
                    {
                        ConfirmationRequest = _confirmationRquest
                    };
                }
            }
        }

        public override void TryToDecrement()
        {
            if (_confirmationHelper == null)
            {
                Trace.TraceWarning("_confirmationHelper == null");
                return;
            }
            // Copies the public flag to the helper before each change, so the flag can be toggled
            // between calls.
            _confirmationHelper.ConfirmationRequired = ConfirmationRequired;
            _confirmationHelper.PerformParameterChangeWithConfirmation(base.TryToDecrement);
        }

        public override void TryToIncrement()
        {
            if (_confirmationHelper == null)
            {
                Trace.TraceWarning("_confirmationHelper == null");
                return;
            }
            _confirmationHelper.ConfirmationRequired = ConfirmationRequired;
            _confirmationHelper.PerformParameterChangeWithConfirmation(base.TryToIncrement);
        }

        public override void TryToSetNewValue(string strValue)
        {
            if (_confirmationHelper == null)
            {
                Trace.TraceWarning("_confirmationHelper == null");
                return;
            }
            _confirmationHelper.ConfirmationRequired = ConfirmationRequired;
            _confirmationHelper.PerformParameterChangeWithConfirmation(()=> TryToSetNewValueInternal(strValue));
        }
    }
}
