/*
 * Selects one sensor of a fixed grid by column and row, with the grid size set by subclasses. Both
 * setters clamp to the grid and fire the change event only on a real move. Stepping walks the flat
 * index, so it runs along a row and wraps into the next one. The string form is one-based and text
 * input is ignored.
 */
using System;
using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    /// <summary>
    /// One sensor of a grid of columns and rows; Sensor is its flat index row * columns + column.
    /// </summary>
    [Serializable]
    public abstract class SingleSensorItem : ParameterItem
    {
        /// <summary>
        /// Both indices start at 0 and, after any SetNewValue, stay inside the grid.
        /// </summary>
        protected int _rowInd;
        protected int _columnInd;

        protected abstract int COLUMN_COUNT { get; }
        protected abstract int ROW_COUNT { get; }

        public int Column { get { return _columnInd; } }
        public int Row { get { return _rowInd; } }
        /// <summary>
        /// E.g. on an 8x4 grid, column 3, row 2 gives 2 * 8 + 3 = 19.
        /// </summary>
        public int Sensor { get { return _rowInd * COLUMN_COUNT + _columnInd; } }

        public override string Unit { get { return ""; } }
        public override bool IsImageRepresentation { get { return false; } }
        public override bool IsStringRepresentation { get { return true; } }

        public override string ToString()
        {
            return ToString(_columnInd, _rowInd);
        }

        /// <summary>
        /// One-based label "column.row": column 0, row 0 gives "1.1".
        /// </summary>
        public static string ToString(int columnInd, int rowInd)
        {
            return (columnInd + 1) + "." + (rowInd + 1);
        }

        /// <summary>
        /// Out-of-range input is clamped; the event fires only when the sensor changes.
        /// </summary>
        public void SetNewValue(int column, int row)
        {
            // E.g. on 8x4, column 10 becomes 7 and row -1 becomes 0.
            column = Math.Max(0, Math.Min(COLUMN_COUNT - 1, column));
            row = Math.Max(0, Math.Min(ROW_COUNT - 1, row));

            // Compared after clamping, so a request that clamps onto the current sensor raises no
            // event.
            if (_columnInd == column && _rowInd == row) return;

            _columnInd = column;
            _rowInd = row;
            OnParameterChanged();
        }

        /// <summary>
        /// Takes the flat sensor index.
        /// </summary>
        public void SetNewValue(int sensor)
        {
            // Clamping the flat index first holds stepping at the grid ends: decrementing sensor 0
            // stays at 0 and incrementing the last sensor stays there.
            sensor = Math.Max(0, Math.Min(COLUMN_COUNT * ROW_COUNT - 1, sensor));
            // On 8x4, sensor 19 splits into column 19 % 8 = 3 and row 19 / 8 = 2.
            SetNewValue(sensor % COLUMN_COUNT, sensor / COLUMN_COUNT);
        }

        public override void TryToDecrement()
        {
            SetNewValue(Sensor - 1);
        }

        public override void TryToIncrement()
        {
            // Incrementing past the end of a row moves to the next row's first column, e.g. 7
            // (column 7, row 0) to 8 (column 0, row 1).
            SetNewValue(Sensor + 1);
        }

        public override void TryToSetNewValue(string strValue)
        {
            // Method intentionally left empty.
        }

        public override void SetDefaultValue()
        {
            SetNewValue(0, 0);
        }
    }

    [Serializable]
    public abstract class Single8x4SensorItem : SingleSensorItem
    {
        protected override int COLUMN_COUNT { get { return 8; } }
        protected override int ROW_COUNT { get { return 4; } }
    }

    [Serializable]
    public abstract class Single16x4SensorItem : SingleSensorItem
    {
        protected override int COLUMN_COUNT { get { return 16; } }
        protected override int ROW_COUNT { get { return 4; } }
    }

    [Serializable]
    public class Single8x4TransmitterItem : Single8x4SensorItem
    {
        public override string Name { get { return GuiResource.Transmitter; } }
    }

    [Serializable]
    public class Single8x4ReceiverItem : Single8x4SensorItem
    {
        public override string Name { get { return GuiResource.Receiver; } }
    }

    [Serializable]
    public class Single16x4TransmitterItem : Single16x4SensorItem
    {
        public override string Name { get { return GuiResource.Transmitter; } }
    }

    [Serializable]
    public class Single16x4ReceiverItem : Single16x4SensorItem
    {
        public override string Name { get { return GuiResource.Receiver; } }
    }
}
