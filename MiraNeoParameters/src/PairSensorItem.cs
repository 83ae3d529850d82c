/*
 * Selects one pair of adjacent sensors on a grid by a column and a row index, each kept between 0
 * and a maximum the subclass supplies. Sensor1 and Sensor2 turn the position into flat sensor
 * indices, and the ToString helpers turn it into 1-based labels. Stepping walks the rows within a
 * column before moving to the next column. Every actual change of position raises the change
 * event.
 */
using System;


namespace MiraNeoParameters
{
    [Serializable]
    public abstract class PairSensorItem : ParameterItem
    {
        protected int _rowInd;
        protected int _columnInd;

        protected int COLUMN_MIN
        {
            get
            {
                return 0;
            }
        }

        protected abstract int COLUMN_MAX
        {
            get;
        }

        protected int ROW_MIN
        {
            get
            {
                return 0;
            }
        }

        protected abstract int ROW_MAX
        {
            get;
        }

        public int Column
        {
            get
            {
                return _columnInd;
            }
        }

        public int Row
        {
            get
            {
                return _rowInd;
            }
        }

        /// <summary>
        /// Each row holds two sensors per pair column, giving row * 2 * columns + 2 * column.
        /// Example with 4 pair columns: column 2 row 1 gives 1*8 + 4 = 12, and Sensor2 gives 13.
        /// </summary>
        public int Sensor1
        {
            get
            {
                return _rowInd * 2 * (COLUMN_MAX - COLUMN_MIN + 1) + 2 * _columnInd;
            }
        }

        public int Sensor2
        {
            get
            {
                return _rowInd * 2 * (COLUMN_MAX - COLUMN_MIN + 1) + 2 * _columnInd + 1;
            }
        }

        public PairSensorItem()
            : base()
        {
            _rowInd = 0;
            _columnInd = 0;
        }

        public override string Name
        {
            get
            {
                return "Tx / Rx";
            }
        }

        public override string Unit
        {
            get
            {
                return "";
            }
        }

        public override bool IsImageRepresentation
        {
            get
            {
                return false;
            }
        }

        public override bool IsStringRepresentation
        {
            get
            {
                return true;
            }
        }

        public override string ToString()
        {
            return Sensor1ToString() + " - " + Sensor2ToString();
        }

        public string Sensor1ToString()
        {
            return Sensor1ToString(_columnInd, _rowInd);
        }

        public string Sensor2ToString()
        {
            return Sensor2ToString(_columnInd, _rowInd);
        }

        /// <summary>
        /// The first sensor of a pair gets an odd number, and rows count from 1. Example: column 2
        /// row 1 gives "5.2", and Sensor2ToString gives "6.2".
        /// </summary>
        public static string Sensor1ToString(int columnInd, int rowInd)
        {
            return (2 * columnInd + 1) + "."
                + (rowInd + 1);
        }

        public static string Sensor2ToString(int columnInd, int rowInd)
        {
            return (2 * columnInd + 2) + "."
                + (rowInd + 1);
        }

        /// <summary>
        /// At column 0 row 0 it returns without raising a change. From row 0 it wraps to the last
        /// row of the previous column, for example from (1,0) to (0,ROW_MAX).
        /// </summary>
        public override void TryToDecrement()
        {
            if (_columnInd == COLUMN_MIN && _rowInd == ROW_MIN) return;

            if (_rowInd == ROW_MIN)
            {
                --_columnInd;
                _rowInd = ROW_MAX;
            }
            else
                --_rowInd;

            OnParameterChanged();
        }

        /// <summary>
        /// Mirror of TryToDecrement: with 4 rows, (0,3) steps to (1,0), and the last position
        /// returns without an event.
        /// </summary>
        public override void TryToIncrement()
        {
            if (_columnInd == COLUMN_MAX && _rowInd == ROW_MAX) return;

            if (_rowInd == ROW_MAX)
            {
                ++_columnInd;
                _rowInd = ROW_MIN;
            }
            else
                ++_rowInd;

            OnParameterChanged();
        }

        /// <summary>
        /// Out-of-range arguments are clamped rather than rejected, so on the 8x4 item (10,-2)
        /// becomes (3,0). Setting the current position raises no event.
        /// </summary>
        public void SetNewValue(int column, int row)
        {
            if (column < COLUMN_MIN) column = COLUMN_MIN;
            if (column > COLUMN_MAX) column = COLUMN_MAX;

            if (row < ROW_MIN) row = ROW_MIN;
            if (row > ROW_MAX) row = ROW_MAX;

            if (_columnInd == column && _rowInd == row) return;

            _columnInd = column;
            _rowInd = row;

            OnParameterChanged();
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
}
