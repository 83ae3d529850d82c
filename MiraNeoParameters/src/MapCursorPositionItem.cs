/*
 * Cursor on a 1-based grid with separate X and Y coordinates. Stepping one axis past a bound wraps
 * it and moves the other axis by one; a limit of 0 means that axis has no upper bound. Every
 * change raises ParameterChangedEvent first, then the event of each axis that moved. Coordinates
 * are clamped only from below, and no upper bound is stored.
 */
using System;

namespace MiraNeoParameters
{
    public class MapCursorPositionItem : ParameterBaseItem
    {
        protected int _valueX;
        protected int _valueY;

        /// <summary>
        /// Lowest coordinate on both axes; the constructor places the cursor at (1, 1).
        /// </summary>
        protected int VALUE_MIN { get { return 1; } }

        public event Action PositionXChangedEvent;
        public event Action PositionYChangedEvent;

        public int PositionX
        {
            get
            {
                return _valueX;
            }
        }

        public int PositionY
        {
            get
            {
                return _valueY;
            }
        }

        public MapCursorPositionItem()
        {
            _valueX = VALUE_MIN;
            _valueY = VALUE_MIN;
        }

        #region Interfaces
        public string XToString()
        {
            return _valueX.ToString();
        }

        public string YToString()
        {
            return _valueY.ToString();
        }

        #endregion

        /// <summary>
        /// At X = 1 with a nonzero limit, X jumps to limit and Y increases by one; with limit 0 the
        /// call does nothing. Example: limit 4 turns (1, 2) into (4, 3).
        /// </summary>
        public void DecrementPositionX(int limit)
        {
            if (_valueX == VALUE_MIN)
            {
                if (limit == 0)
                {
                    return;
                }

                _valueY += 1;
                _valueX = limit;

                OnParameterChanged();

                if (PositionXChangedEvent != null) { PositionXChangedEvent(); }
                if (PositionYChangedEvent != null) { PositionYChangedEvent(); }
            }
            else
            {
                _valueX -= 1;
                OnParameterChanged();

                if (PositionXChangedEvent != null) { PositionXChangedEvent(); }
            }
        }

        /// <summary>
        /// Limit 0 lets X grow without bound; otherwise at X = limit it wraps to 1 and Y advances,
        /// so limit 4 turns (4, 2) into (1, 3).
        /// </summary>
        public void IncrementPositionX(int limit)
        {
            if (limit == 0 || _valueX < limit)
            {
                _valueX += 1;
                OnParameterChanged();

                if (PositionXChangedEvent != null) { PositionXChangedEvent(); }
            }
            else
            {
                _valueY += 1;
                _valueX = VALUE_MIN;

                OnParameterChanged();

                if (PositionXChangedEvent != null) { PositionXChangedEvent(); }
                if (PositionYChangedEvent != null) { PositionYChangedEvent(); }
            }
        }

        /// <summary>
        /// Same as DecrementPositionX with the axes swapped: at Y = 1 with a nonzero limit, Y
        /// becomes limit and X increases by one.
        /// </summary>
        public void DecrementPositionY(int limit)
        {
            if (_valueY == VALUE_MIN)
            {
                if (limit == 0)
                {
                    return;
                }

                _valueX += 1;
                _valueY = limit;

                OnParameterChanged();

                if (PositionXChangedEvent != null) { PositionXChangedEvent(); }
                if (PositionYChangedEvent != null) { PositionYChangedEvent(); }
            }
            else
            {
                _valueY -= 1;
                OnParameterChanged();

                if (PositionYChangedEvent != null) { PositionYChangedEvent(); }
            }
        }

        /// <summary>
        /// Same as IncrementPositionX with the axes swapped: at the limit, Y wraps to 1 and X
        /// advances.
        /// </summary>
        public void IncrementPositionY(int limit)
        {
            if (limit == 0 || _valueY < limit)
            {
                _valueY += 1;
                OnParameterChanged();

                if (PositionYChangedEvent != null) { PositionYChangedEvent(); }
            }
            else
            {
                _valueX += 1;
                _valueY = VALUE_MIN;

                OnParameterChanged();

                if (PositionXChangedEvent != null) { PositionXChangedEvent(); }
                if (PositionYChangedEvent != null) { PositionYChangedEvent(); }
            }
        }


        /// <summary>
        /// Clamps below 1 only, and raises events only on a real change.
        /// </summary>
        public void SetNewValueX(int newValue)
        {
            if (newValue < VALUE_MIN)
            {
                newValue = VALUE_MIN;
            }

            if (_valueX == newValue)
            {
                return;
            }

            _valueX = newValue;
            OnParameterChanged();

            if (PositionXChangedEvent != null) { PositionXChangedEvent(); }
        }

        public void SetNewValueY(int newValue)
        {
            if (newValue < VALUE_MIN)
            {
                newValue = VALUE_MIN;
            }

            if (_valueY == newValue)
            {
                return;
            }

            _valueY = newValue;
            OnParameterChanged();

            if (PositionYChangedEvent != null) { PositionYChangedEvent(); }
        }

        /// <summary>
        /// Sets both coordinates at once so listeners see one ParameterChangedEvent instead of two;
        /// both axis events fire whenever either coordinate changed.
        /// </summary>
        public void SetNewValue(int newValueX, int newValueY)
        {
            if (newValueX < VALUE_MIN)
            {
                newValueX = VALUE_MIN;
            }

            if (newValueY < VALUE_MIN)
            {
                newValueY = VALUE_MIN;
            }

            if (_valueX == newValueX && _valueY == newValueY)
            {
                return;
            }
            _valueX = newValueX;
            _valueY = newValueY;

            OnParameterChanged();

            if (PositionXChangedEvent != null) { PositionXChangedEvent(); }
            if (PositionYChangedEvent != null) { PositionYChangedEvent(); }
        }
    }
}
