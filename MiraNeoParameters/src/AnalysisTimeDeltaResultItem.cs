/*
 * Keeps all AscanTimeResultItem behaviour and only changes the display name, putting "Δ " in front
 * of the base name.
 */
using System;

namespace MiraNeoParameters
{
    [Serializable]
    public class AnalysisTimeDeltaResultItem : AscanTimeResultItem
    {
        public override string Name
        {
            get
            {
                return "Δ " + base.Name;
            }
        }

        public AnalysisTimeDeltaResultItem()
            : base()
        { }
    }
}
