/*
 * Transmitter pulse sequence length stored as half periods from 1 to 20, default 2, and shown as
 * periods with one decimal, so 3 displays as "1.5"; typed text is ignored.
 */
using GuiTranslation.Languages;
using System.Globalization;

namespace MiraNeoParameters
{
    public class PeriodsCountItem : IntegerParameterItem
    {
        protected override int VALUE_DEFAULT { get { return 2; } }
        protected override int VALUE_MIN { get { return 1; } }
        protected override int VALUE_MAX { get { return 20; } }
        protected override int VALUE_STEP { get { return 1; } }

        /// <summary>
        /// Halves the stored value, so the range 1 to 20 displays as 0.5 to 10.0.
        /// </summary>
        public float PeriodCount { get { return _value / 2.0f; } }
        public int HalfPeriodCount { get { return _value; } }

        public override string Name { get { return GuiResource.TransmitterPulseSequence; } }
        public override string Unit { get { return ""; } }

        public override string ToString()
        {
            return PeriodCount.ToString("F1", CultureInfo.InvariantCulture);
        }

        public override void TryToSetNewValue(string strValue)
        {
            // ничего не делаем
        }
    }
}
