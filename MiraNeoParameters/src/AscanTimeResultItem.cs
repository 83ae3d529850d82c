/*
 * Holds measured echo times as whole microseconds; the two subclasses reuse the value under A and
 * B names.
 */
using System;
using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    /// <summary>
    /// Measured echo time in microseconds; null while no echo was found.
    /// </summary>
    [Serializable]
    public class AscanTimeResultItem : ParameterNamedItem
    {
        protected int? _time;

        public int? Time => _time;

        public override string Name => GuiResource.Time;
        public override string Unit => GuiResource.mus;

        public override string ToString()
        {
            // No echo shows as three dashes, as the amplitude result does.
            return _time.HasValue ? _time.Value.ToString() : "---";
        }

        public void SetNewValue(int? time)
        {
            // Each call raises the change event, even for an unchanged value or null.
            _time = time;
            OnParameterChanged();
        }
    }

    [Serializable]
    public class AnalysisTimeFirstResultItem : AscanTimeResultItem
    {
        public override string Name => base.Name + " A";
    }

    [Serializable]
    public class AnalysisTimeSecondResultItem : AscanTimeResultItem
    {
        public override string Name => base.Name + " B";
    }
}
