/*
 * Contract for a stepwise adjustable vector length with a default and a current ADC frequency.
 */
using System;

namespace MiraNeoParameters
{
    public interface IVectorLengthItem
    {
        int VectorLength { get; }
        string ToString();

        int ADCFrequency_Hz_Default { get; }
        int ADCFrequency_Hz { get; }
        string ADCFrequency_MHz_str { get; }

        void TryToDecrement();
        void TryToIncrement();

        void SetDefaultValue();
        void SetNewValue(int newValue);

        /// <summary>
        /// A plain Action with no arguments, so handlers re-read the properties.
        /// </summary>
        event Action ParameterChangedEvent;
    }
}
