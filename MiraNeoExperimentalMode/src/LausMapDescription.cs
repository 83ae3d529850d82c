/*
 * Keeps a window of points from _offset up to End (exclusive), at most COUNT wide, and a Tx/Rx
 * pair inside it with Tx at or after the start and Rx after Tx. The TryTo* methods move the
 * offset, length, Tx or Rx by one and do nothing when the move would break these bounds. Changes
 * to offset or length put Tx back at the window start and Rx right after it. MakeStep walks
 * through the pairs in order, and GetPositionState labels one index for display.
 */
using System;
using System.Windows;

namespace MiraNeoExperimentalMode
{
    public class LausMapDescription
    {
        //задает максимальное число точек через которые мы можем пройти.
        protected const int COUNT = 10;
        //задает начало отрезка по которому мы можем пройти.
        protected int _offset;
        /// <summary>
        /// Number of points in the window, at least 2; the increment methods and MakeStep keep
        /// _offset + _length at most COUNT.
        /// </summary>
        protected int _length;

        /// <summary>
        /// Raised after each change that actually happens; a refused TryTo* call or a false
        /// MakeStep raises nothing.
        /// </summary>
        public event Action MapStateChangedEvent;

        //tx
        public int Tx
        {
            get; protected set;
        }
        //rx
        public int Rx
        {
            get; protected set;
        }
        public LausMapDescription()
        {
            _offset = 0;
            _length = COUNT;
            // Start pair: Tx is the first point of the window and Rx is the next one.
            Tx = _offset;
            Rx = Tx + 1;
        }
        public int Begin
        {
            get
            {
                return _offset;
            }
        }
        public int End
        {
            get
            {
                return _offset + _length;
            }
        }
        public string Offset_str //это для gui
        {
            get
            {
                return (_offset).ToString();
            }
        }
        public string Length_str //это для gui
        {
            get
            {
                return _length.ToString();
            }
        }
        public string Tx_str //это для gui
        {
            get
            {
                // Shown one-based, so Tx 0 is displayed as "1".
                return (Tx + 1).ToString();
            }
        }
        public string Rx_str //это для gui
        {
            get
            {
                return (Rx + 1).ToString();
            }
        }
        public string GetPositionStr()
        {
            // Uses zero-based values, e.g. "laus_0_0_1_" right after construction.
            return "laus_" + _offset.ToString() + "_" + Tx.ToString() + "_" + Rx.ToString() + "_";
        }
        public void Reset() //сброс настроек в том числе при выборе точек в картинке
        {
            _offset = 0;
            _length = COUNT;
            Tx = _offset;
            Rx = Tx + 1;

            MapStateChangedEvent?.Invoke();
        }
        public void TryToDecOffset()
        {
            if (_offset == 0)
            {
                return;
            }
            _offset--;
            Tx = _offset;
            Rx = Tx + 1;
            MapStateChangedEvent?.Invoke();
        }
        public void TryToIncOffset()
        {
            // An offset of at most 8 leaves at least COUNT - 8 = 2 points for Tx and Rx.
            if (_offset >= 8) //для того чтобы tx и rx оставались в начале
            {
                return;
            }
            _offset++;
            // Shrinks the length so the window end stays at COUNT; e.g. offset 1 with length 10
            // gives length 9.
            if (_offset + _length > COUNT)
            {
                _length = COUNT - _offset;
            }
            Tx = _offset;
            Rx = Tx + 1;
            MapStateChangedEvent?.Invoke();
        }
        public void TryToDecLength()
        {
            // At least two points must stay in the window for Tx and Rx.
            if (_length <= 2)
            {
                return;
            }
            _length--;
            Tx = _offset;
            Rx = Tx + 1;
            MapStateChangedEvent?.Invoke();
        }
        public void TryToIncLength()
        {
            // The window end may not pass COUNT.
            if (_offset + _length >= COUNT)
            {
                return;
            }
            _length++;
            Tx = _offset;
            Rx = Tx + 1;
            MapStateChangedEvent?.Invoke();
        }
        public void TryToDecTx()
        {
            if (Tx <= _offset)
            {
                return;
            }
            Tx--;
            Rx = Tx + 1;
            MapStateChangedEvent?.Invoke();
        }
        public void TryToIncTx()
        {
            // Leaves room for Rx = Tx + 1 before End; with offset 0 and length 10, Tx stops at 8.
            if (Tx + 2 >= _offset + _length)
            {
                return;
            }
            Tx++;
            Rx = Tx + 1;
            MapStateChangedEvent?.Invoke();
        }
        public void TryToDecRx()
        {
            if (Rx <= Tx + 1)
            {
                return;
            }
            Rx--;
            MapStateChangedEvent?.Invoke();
        }
        public void TryToIncRx()
        {
            if (Rx + 1 >= _offset + _length)
            {
                return;
            }
            Rx++;
            MapStateChangedEvent?.Invoke();
        }
        public bool MakeStep() //сделать шаг - для обмера
        {
            /*если перемещение сделать нельзя, возвращает false*/

            if (Rx + 1 < _offset + _length)
            {
                // Rx advances first. In the full window this gives Tx 0 with Rx 1..9, then Tx 1
                // with Rx 2..9, and so on up to the pair 8, 9.
                Rx++;
                MapStateChangedEvent?.Invoke();
                return true;
            }

            if (Tx + 2 < _offset + _length)
            {
                Tx++;
                Rx = Tx + 1;
                MapStateChangedEvent?.Invoke();
                return true;
            }

            // Only after every pair is used does the window slide, keeping its length. A full
            // window at offset 0 therefore returns false after the pair 8, 9.
            if (_offset + _length < COUNT)
            {
                _offset++;
                Tx = _offset;
                Rx = Tx + 1;
                MapStateChangedEvent?.Invoke();
                return true;
            }

            return false;
        }

        public PositionStateEnum GetPositionState(int index) //выделение для интерфейса
        {
            // Tx is checked before Rx. Indices strictly between them are Done, and all others,
            // including the rest of the window, are None.
            if (index == Tx)
            {
                return PositionStateEnum.Tx;
            }
            if (index == Rx)
            {
                return PositionStateEnum.Rx;
            }
            if (Tx < index && index < Rx)
            {
                return PositionStateEnum.Done;
            }
            return PositionStateEnum.None;
        }
    }
}
