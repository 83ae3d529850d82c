/*
 * Holds an optional overflow flag. Overflow reads false until a value is set, and the text form is
 * always "?" whatever the flag holds.
 */
using System.Collections.Generic;

namespace MiraNeoParameters
{
    public class OverflowResultItem : ParameterBaseItem
    {
        protected bool? _overflow;

        public bool HasValue => _overflow.HasValue;

        public bool Overflow => _overflow.GetValueOrDefault();

        public OverflowResultItem()
        {
            _overflow = null;
        }

        public override string ToString()
        {
            return "?";
        }

        /// <summary>
        /// Calls OnParameterChanged on every call, even when the flag does not change.
        /// </summary>
        public void SetNewValue(bool? overflow)
        {
            _overflow = overflow;
            OnParameterChanged();
        }
    }
}
