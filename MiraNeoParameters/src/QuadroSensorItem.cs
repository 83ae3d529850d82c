/*
 * Selects a sensor column as an integer from 0 up to a maximum set per grid size, 7 for 8x4 and 15
 * for 16x4, and shows it one-based.
 */
using System;
using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    /// <summary>
    /// One column of four sensors fired together; Sensor is the column index.
    /// </summary>
    [Serializable]
    public abstract class QuadroSensorItem : IntegerParameterItem
    {
        /// <summary>
        /// VALUE_MAX is left to the grid subclasses, so this class stays abstract.
        /// </summary>
        protected override int VALUE_DEFAULT { get { return 0; } }
        protected override int VALUE_MIN { get { return 0; } }
        protected override int VALUE_STEP { get { return 1; } }

        public int Sensor { get { return _value; } }

        public override string Name { get { return GuiResource.Transmitter; } }
        public override string Unit { get { return ""; } }

        public override string ToString()
        {
            // Display is one-based: index 0 shows "1", index 15 on a 16x4 grid shows "16".
            return (_value + 1).ToString();
        }
    }

    [Serializable]
    public abstract class Quadro8x4SensorItem : QuadroSensorItem
    {
        protected override int VALUE_MAX { get { return 7; } }
    }

    [Serializable]
    public abstract class Quadro16x4SensorItem : QuadroSensorItem
    {
        protected override int VALUE_MAX { get { return 15; } }
    }

    [Serializable]
    public class Quadro8x4TransmitterItem : Quadro8x4SensorItem
    {
    }

    [Serializable]
    public class Quadro16x4TransmitterItem : Quadro16x4SensorItem
    {
    }
}
