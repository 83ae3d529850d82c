using System;

namespace MiraNeoParameters
{
    /// <summary>
    /// An A-scan gate: from and to in microseconds and the level in percent of full scale; a
    /// negative level marks a gate on the negative half-wave.
    /// </summary>
    [Serializable]
    public class GateDescriptionItem : ParameterBaseItem
    {
        public float From_mcs { get; protected set; }
        public float To_mcs { get; protected set; }
        public float Level_pc { get; protected set; }

        public GateDescriptionItem(float from_mcs, float to_mcs, float level_pc)
        {
            From_mcs = from_mcs;
            To_mcs = to_mcs;
            Level_pc = level_pc;
        }

        public void SetNewValue(float from_mcs, float to_mcs, float level_pc)
        {
            if (From_mcs == from_mcs && To_mcs == to_mcs && Level_pc == level_pc) return;

            From_mcs = from_mcs;
            To_mcs = to_mcs;
            Level_pc = level_pc;
            OnParameterChanged();
        }
    }
}
