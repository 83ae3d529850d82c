/*
 * Holds measured amplitudes shown with one decimal; the subclasses only rename the same value for
 * the A and B readings and their difference.
 */
using System;
using System.Globalization;
using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    /// <summary>
    /// Measured amplitude in dB; null while no echo was found.
    /// </summary>
    [Serializable]
    public class AmplitudeResultItem : ParameterNamedItem
    {
        protected float? _amplitude;

        public float? Amplitude => _amplitude;

        public override string Name => GuiResource.Amplitude;
        public override string Unit => GuiResource.dB;

        public override string ToString()
        {
            // Invariant culture keeps the decimal point whatever the UI language, e.g. -6.27 shows
            // as "-6.3".
            return _amplitude.HasValue ? _amplitude.Value.ToString("F1", CultureInfo.InvariantCulture) : "---";
        }

        public void SetNewValue(float? amplitude)
        {
            // No equality check is made: every call, even with the same value or null, raises the
            // change event.
            _amplitude = amplitude;
            OnParameterChanged();
        }
    }

    [Serializable]
    public class AnalysisAmplitudeFirstResultItem : AmplitudeResultItem
    {
        public override string Name => base.Name + " A";
    }

    [Serializable]
    public class AnalysisAmplitudeSecondResultItem : AmplitudeResultItem
    {
        public override string Name => base.Name + " B";
    }

    [Serializable]
    public class AnalysisAmplitudeDeltaResultItem : AmplitudeResultItem
    {
        public override string Name => "Δ " + base.Name;
    }
}
