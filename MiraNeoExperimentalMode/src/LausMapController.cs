/*
 * Models a pair of positions, Tx before Rx, among Count numbered positions, either over the whole
 * range (TRIANGLE) or inside a sliding window of Length positions starting at Offset (WINDOW).
 * Setters validate input and return silently when a value is unchanged or out of range, and
 * MakeStep walks the pair through every ordering in turn. After most changes OnStateChanged
 * rebuilds a compact display list, _elements, and raises StateChangedEvent. The per-cell query
 * methods then read that list by display index.
 */
using System;
using System.Collections.Generic;

namespace MiraNeoExperimentalMode
{
    public class LausMapController
    {
        /// <summary>
        /// Most display cells CreateElements produces; above this Count the list is shortened with
        /// -1 gap markers.
        /// </summary>
        protected const int COUNT = 13;

        public event Action StateChangedEvent;

        public int Count { get; protected set; }
        public string Count_str { get => Count.ToString(); }

        public int Offset { get; protected set; }
        public string Offset_str { get => Offset.ToString(); }
        public int Length { get; protected set; }
        public string Length_str { get => Length.ToString(); }
        public int Tx { get; protected set; }
        /// <summary>
        /// Tx and Rx are stored zero-based; the _str forms show them one-based, so Tx 0 displays as
        /// "1".
        /// </summary>
        public string Tx_str { get => (Tx + 1).ToString(); }
        public int Rx { get; protected set; }
        public string Rx_str { get => (Rx + 1).ToString(); }

        protected enum Type { TRIANGLE, WINDOW }
        /// <summary>
        /// Not initialised, so it starts as TRIANGLE, the enum's first value.
        /// </summary>
        protected Type _type;

        public LausMapController()
        {
            Count = 2;
            Offset = 0;

            Length = Count;

            Tx = Offset;
            Rx = Tx + 1;

            CreateElements();
        }

        public void Reset()
        {
            Count = 2;
            Offset = 0;

            Length = Count;

            Tx = Offset;
            Rx = Tx + 1;

            OnStateChanged();
        }

        /// <summary>
        /// Any change of Count resets the window and the pair to (0, 1) but keeps the current type.
        /// </summary>
        public void SetCount(int n)
        {
            if (Count == n)
                return;

            Count = n;
            Offset = 0;

            Length = Count;

            Tx = Offset;
            Rx = Tx + 1;

            OnStateChanged();
        }

        public void SetOffset(int off)
        {
            if (_type != Type.WINDOW)
                return;

            if (Offset == off)
                return;

            // Keeps at least two positions after Offset so the window can hold both Tx and Rx;
            // Length is then clamped to fit, e.g. Count 10, Length 8, off 5 gives Length 5.
            if (off >= Count - 1)
                return;

            Offset = off;
            Length  = Math.Min(Length, Count - Offset);
            Tx = Offset;
            Rx = Tx + 1;
            OnStateChanged();
        }

        public void SetLength(int len)
        {
            if (_type != Type.WINDOW)
                return;

            if (Length == len)
                return;

            if (len < 2)
                return;

            // The window may not run past the last position.
            if (len > Count - Offset)
                return;

            Length = len;
            Tx = Offset;
            Rx = Tx + 1;
            OnStateChanged();
        }

        public void SetTx(int tx)
        {
            if (Tx == tx)
                return;

            int min = _type == Type.TRIANGLE ? 0 : Offset;
            int len = _type == Type.TRIANGLE ? Count : Length;

            if (tx < min)
                return;

            // Leaves room for Rx = Tx + 1 inside the range, e.g. TRIANGLE with Count 5 accepts tx
            // 0 to 3.
            if (tx + 1 >= min + len)
                return;

            Tx = tx;
            Rx = Tx + 1;
            OnStateChanged();
        }

        public void SetRx(int rx)
        {
            if (Rx == rx)
                return;

            if (rx <= Tx)
                return;

            // Rx must lie strictly after Tx and before the end of the active range.
            if (rx >= ((_type == Type.TRIANGLE) ? Count : Offset + Length))
                return;

            Rx = rx;
            OnStateChanged();
        }

        public void SetTriangleType()
        {
            if (_type == Type.TRIANGLE)
                return;

            // Resets the window to cover all positions and raises the event directly, without
            // calling CreateElements; Tx and Rx keep their values.
            _type = Type.TRIANGLE;

            Offset = 0;
            Length = Count;

            StateChangedEvent?.Invoke();
        }

        public void SetWindowType()
        {
            if (_type == Type.WINDOW)
                return;

            _type = Type.WINDOW;

            Offset = 0;
            Length = Count;

            StateChangedEvent?.Invoke();
        }

        /// <summary>
        /// Advances to the next pair and returns false when there is none: Rx moves first, then Tx
        /// steps with Rx right after it, and in WINDOW mode the window then slides by one. Count 3
        /// in TRIANGLE gives (0,1), (0,2), (1,2), then false; WINDOW with Count 4, Length 2 gives
        /// (0,1), (1,2), (2,3), then false.
        /// </summary>
        public bool MakeStep()
        {
            if (_type == Type.TRIANGLE)
            {
                if (Rx + 1 < Count)
                {
                    Rx++;
                    OnStateChanged();
                    return true;
                }
                else if (Tx + 2 < Count)
                {
                    Tx++;
                    Rx = Tx + 1;
                    OnStateChanged();
                    return true;
                }
                else
                    return false;
            }
            else if (_type == Type.WINDOW)
            {
                if (Rx + 1 < Offset + Length)
                {
                    Rx++;
                    OnStateChanged();
                    return true;
                }
                else if (Tx + 2 < Offset + Length)
                {
                    Tx++;
                    Rx = Tx + 1;
                    OnStateChanged();
                    return true;
                }
                else if (Offset + Length < Count)
                {
                    Offset++;

                    Tx = Offset;
                    Rx = Tx + 1;
                    OnStateChanged();
                    return true;
                }
                else
                    return false;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// CreateElements must run before the event so listeners read the updated list.
        /// </summary>
        protected void OnStateChanged()
        {
            CreateElements();
            StateChangedEvent?.Invoke();
        }

        protected void CreateElements()
        {
            _elements.Clear();

            // Short ranges show every position with no gaps.
            if (Count <= COUNT)
            {
                for (int n = 0; n < Count; n++)
                {
                    _elements.Add(n);
                }
                
                return;
            }

            // Template of up to four groups separated by -1 gap markers: the first two positions,
            // Tx with its neighbours, Rx with its neighbours, and the last two positions.
            int[] x = new int[COUNT];

            x[0] = 0;
            x[1] = 1;
            x[2] = -1;
            x[3] = Tx - 1;
            x[4] = Tx;
            x[5] = Tx + 1;
            x[6] = -1;
            x[7] = Rx - 1;
            x[8] = Rx;
            x[9] = Rx + 1;
            x[10] = -1;
            x[11] = Count - 2;
            x[12] = Count - 1;

            // Merges the start group with the Tx group when they would touch; this also overwrites
            // x[3] = -1 when Tx is 0, since 3 >= -1.
            if (x[1] + 2 >= x[3])
            {
                x[2] = 2;
                x[3] = 3;
                x[4] = 4;
                x[5] = 5;
            }

            if (x[9] + 2 >= x[11])
            {
                x[7] = Count - 6;
                x[8] = Count - 5;
                x[9] = Count - 4;
                x[10] = Count - 3;
            }

            // Joins the Tx and Rx groups into one run after x[5], shifting it to end at Count - 3
            // if it then meets the last group. Count 20, Tx 8, Rx 9 gives 0, 1, gap, 7 to 13, gap,
            // 18, 19.
            if (x[5] + 2 >= x[7])
            {
                int val = x[5];
                x[6] = val + 1;
                x[7] = val + 2;
                x[8] = val + 3;
                x[9] = val + 4;
                if (x[9] + 2 >= x[11])
                {
                    x[3] = Count - 10;
                    x[4] = Count - 9;
                    x[5] = Count - 8;
                    x[6] = Count - 7;
                    x[7] = Count - 6;
                    x[8] = Count - 5;
                    x[9] = Count - 4;
                    x[10] = Count - 3;
                }
            }

            // Finds the first gap marker; the first group is then filled as a contiguous run up to
            // the value just before it.
            int i = 0;
            for (; i < COUNT; i++)
            {
                if (x[i] == -1)
                    break;
            }

            for (int n = 0; n < x[i - 1] + 1; n++)
            {
                _elements.Add(n);
            }

            _elements.Add(-1);

            // The value after a marker starts the next run; reaching COUNT without another marker
            // means the run goes to the last position. Count 20, Tx 0, Rx 1 gives 0 to 9, gap, 18,
            // 19.
            int next = x[i + 1];
            i++;
            for (; i < COUNT; i++)
            {
                if (x[i] == -1)
                    break;
            }

            if (i == COUNT)
            {
                for (int n = next; n < Count; n++)
                {
                    _elements.Add(n);
                }

                return;
            }

            for (int n = next; n < x[i - 1] + 1; n++)
            {
                _elements.Add(n);
            }

            _elements.Add(-1);

            next = x[i + 1];
            i++;
            for (; i < COUNT; i++)
            {
                if (x[i] == -1)
                    break;
            }

            if (i == COUNT)
            {
                for (int n = next; n < Count; n++)
                {
                    _elements.Add(n);
                }

                return;
            }

            for (int n = next; n < x[i - 1] + 1; n++)
            {
                _elements.Add(n);
            }

            _elements.Add(-1);

            next = x[i + 1];
            for (int n = next; n < Count; n++)
            {
                _elements.Add(n);
            }
        }

        /// <summary>
        /// Display list: position numbers in screen order, with -1 for a gap cell.
        /// </summary>
        protected List<int> _elements = new List<int>();

        /// <summary>
        /// Indexes past the list's end are treated as empty cells rather than throwing.
        /// </summary>
        public bool IsPositionState(int index)
        {
            return (index < _elements.Count) && (_elements[index] != -1);
        }

        public bool IsDotState(int index)
        {
            return (index < _elements.Count) && (_elements[index] == -1);
        }

        public string GetIndex(int index)
        {
            if ((index < _elements.Count) && (_elements[index] != -1))
                return (_elements[index] + 1).ToString();
            else
                return "";
        }

        public string GetLabel(int index)
        {
            if ((index < _elements.Count) && (_elements[index] != -1))
            {
                if (_elements[index] == Tx)
                    return "Tx";
                else if (_elements[index] == Rx)
                    return "Rx";
                else
                    return "";
            }
            else
                return "";
        }

        public bool IsOccupiedState(int index)
        {
            return (index < _elements.Count) && (_elements[index] != -1) &&
                ((_elements[index] == Tx) || (_elements[index] == Rx));
        }

        /// <summary>
        /// A position strictly between Tx and Rx.
        /// </summary>
        public bool IsDoneState(int index)
        {
            return (index < _elements.Count) && (_elements[index] != -1) &&
                (Tx < _elements[index]) && (_elements[index] < Rx);
        }

        public bool IsTopVisible(int index)
        {
            // True for cells inside the window, and only in WINDOW mode.
            return (_type == Type.WINDOW) && (index < _elements.Count) && (_elements[index] != -1) &&
                (Offset <= _elements[index]) && (_elements[index] < Offset + Length);
        }

        public bool IsBottomVisible(int index)
        {
            return (_type == Type.WINDOW) && (index < _elements.Count) && (_elements[index] != -1) &&
                (Offset <= _elements[index]) && (_elements[index] < Offset + Length);
        }

        /// <summary>
        /// Marks the window's first position; IsRightVisible marks its last, Offset + Length - 1.
        /// </summary>
        public bool IsLeftVisible(int index)
        {
            return (_type == Type.WINDOW) && (index < _elements.Count) && (_elements[index] != -1) &&
                (_elements[index] == Offset);
        }

        public bool IsRightVisible(int index)
        {
            return (_type == Type.WINDOW) && (index < _elements.Count) && (_elements[index] != -1) &&
                (_elements[index] == Offset + Length - 1);
        }

        public string GetPositionStr()
        {
            // Uses zero-based values and "-" in place of Offset in TRIANGLE mode, e.g.
            // "laus_-_0_1_".
            return "laus_" + ((_type == Type.TRIANGLE) ? "-" : Offset.ToString()) + "_" + Tx.ToString() + "_" + Rx.ToString() + "_";
        }
    }
}
