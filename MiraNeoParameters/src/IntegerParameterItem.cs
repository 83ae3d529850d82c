/*
 * Base for integer parameters bounded by VALUE_MIN and VALUE_MAX and stepped by VALUE_STEP, all
 * supplied by subclasses as properties. Every route that changes the value (stepping, text entry,
 * reset to default) goes through SetNewValue, which clamps into range and raises
 * ParameterChangedEvent only when the stored value actually changes.
 */
namespace MiraNeoParameters
{
    /// <summary>
    /// Provides basic ParameterItem interface implementation.
    /// </summary>
    public abstract class IntegerParameterItem : ParameterItem
    {
        // Parameter quantitative values
        protected abstract int VALUE_DEFAULT { get; }
        protected abstract int VALUE_MIN { get; }
        protected abstract int VALUE_MAX { get; }
        protected abstract int VALUE_STEP { get; }

        // Current value
        protected int _value;


        /// <summary>
        /// Calls the overridden VALUE_DEFAULT before derived constructors run; this works because
        /// the overrides shown return constants instead of reading fields.
        /// </summary>
        public IntegerParameterItem()
        {
            _value = VALUE_DEFAULT;
        }

        public override bool IsImageRepresentation { get { return false; } }
        public override bool IsStringRepresentation { get { return true; } }

        #region Interface

        public override string ToString()
        {
            return _value.ToString();
        }

        /// <summary>
        /// Getter for textbox's TEXT property
        /// </summary>
        /// <returns></returns>
        public virtual string ToEditString()
        {
            return ToString();
        }

        public override void TryToDecrement()
        {
            // The guard only blocks stepping once the value is at a bound; overshoot is clamped,
            // so 98 plus a step of 5 with a maximum of 100 stores 100.
            if (_value > VALUE_MIN)
            {
                SetNewValue(_value - VALUE_STEP);
            }
        }

        public override void TryToIncrement()
        {
            if (_value < VALUE_MAX)
            {
                SetNewValue(_value + VALUE_STEP);
            }
        }

        public void SetNewValue(int newValue)
        {
            if (newValue < VALUE_MIN)
            {
                newValue = VALUE_MIN;
            }

            if (newValue > VALUE_MAX)
            {
                newValue = VALUE_MAX;
            }

            // Compared after clamping, so a request outside the range while already at that bound
            // raises no event.
            if (_value == newValue)
            {
                return;
            }

            _value = newValue;

            OnParameterChanged();
        }

        public override void TryToSetNewValue(string strValue)
        {
            int newValue;
            // Parses with the current culture; text that is not an integer is silently ignored.
            if (!int.TryParse(strValue, out newValue))
            {
                return;
            }

            SetNewValue(newValue);
        }

        public override void SetDefaultValue()
        {
            SetNewValue(VALUE_DEFAULT);
        }

        #endregion
    }
}
