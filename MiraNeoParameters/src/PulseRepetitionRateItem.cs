/*
 * Steps the repetition rate in hundredths, from 100 to 3000 in steps of 100, so the shown rate
 * runs from 1 to 30 per second in whole steps.
 */
using System.Globalization;
using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    /// <summary>
    /// A-scan repetition rate in shots per second, held in hundredths (1500 is 15 per second).
    /// </summary>
    public class PulseRepetitionRateItem : IntegerParameterItem
    {
        protected override int VALUE_DEFAULT { get { return 1500; } }
        protected override int VALUE_MIN { get { return 100; } }
        protected override int VALUE_MAX { get { return 3000; } }
        protected override int VALUE_STEP { get { return 100; } }

        public float Rate { get { return _value / 100f; } }

        public override string Name { get { return GuiResource.PulseRepetitionRate; } }
        public override string Unit { get { return "1/s"; } }

        public override string ToString()
        {
            // F0 with invariant culture shows a whole number; e.g. 1500 gives Rate 15 and "15".
            return Rate.ToString("F0", CultureInfo.InvariantCulture);
        }
    }
}
