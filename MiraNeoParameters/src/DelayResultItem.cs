/*
 * Holds an optional integer delay result and shows it as text with no unit: "---" until a value is
 * set, otherwise the number.
 */
using GuiTranslation.Languages;
using System.Collections.Generic;

namespace MiraNeoParameters
{
    public class DelayResultItem : ParameterNamedItem
    {
        protected int? _delay;

        public bool HasValue => _delay.HasValue;

        /// <summary>
        /// Reads 0 when no value is set, so check HasValue to tell that apart from a real zero.
        /// </summary>
        public int Delay => _delay.GetValueOrDefault();

        public DelayResultItem()
        {
            _delay = null;
        }

        public override string Name => GuiResource.Delay;
        public override string Unit => "";

        public override string ToString()
        {
            if (!_delay.HasValue)
                return "---";

            return _delay.Value.ToString();
        }

        /// <summary>
        /// Stores the value, or null to clear it, and calls OnParameterChanged even when the value
        /// is unchanged.
        /// </summary>
        public void SetNewValue(int? delay)
        {
            _delay = delay;
            OnParameterChanged();
        }
    }
}
