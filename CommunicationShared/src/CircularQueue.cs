using System;

namespace CommunicationShared
{
    /// <summary>
    /// Очередь (FIFO), выполненная на кольцевом буфере.
    /// </summary>
    /// <typeparam name="T">short, byte, etc.</typeparam>
    public partial class CircularQueue<T>
    {
        private T[] _Data;
        private int _Begin;
        private int _End;
        private object _Lock = new object();
        private int _SizeOf_T = 1;

        /// <summary>
        /// size counts elements. t_sizeof_bytes must equal the byte size of T, because
        /// Buffer.BlockCopy works in bytes and needs a primitive T. For short it is 2, so element
        /// 10 starts at byte 20.
        /// </summary>
        public CircularQueue(int size = 1024 * 1024, int t_sizeof_bytes = 1)
        {
            _Data = new T[size];
            _SizeOf_T = t_sizeof_bytes;
        }

        public void Clean()
        {
            // Only the indices are reset, without taking the lock or clearing stored data.
            _Begin = _End = 0;
        }

        /// <summary>
        /// Размер буфера (вместимость очереди)
        /// </summary>
        public int Capacity => _Data.Length;

        /// <summary>
        /// Пуста ли очередь. На кольцевом буфере является необязательным.
        /// </summary>
        public bool IsEmpty()
        {
            return _Begin == _End;
        }

        /// <summary>
        /// Полна ли очередь. Практически всегда возвращает false.
        /// </summary>
        public bool IsFull()
        {
            return _Begin - _End == 1; //Для кольцевого буфера проверка работоспособна, но практически бесполезна  
        }

        /// <summary>
        /// Count of elements in queue
        /// </summary>
        public int Used()
        {
            if (_Begin > _End) // false if also _Begin == _End
            {
                // The used range wraps past the end. With capacity 8, _Begin 6 and _End 2, this
                // gives 8 - 6 + 2 = 4 elements.
                return Capacity - _Begin + _End;
            }
            return _End - _Begin;
        }

        /// <summary>
        /// Количество свободных ячеек
        /// </summary>
        public int Free()
        {
            return Capacity - Used() - 1;
        }

        /// <summary>
        /// Можно ли поставить в очередь все элементы data
        /// </summary>
        public bool CanEnqueue(T[] data)
        {
            return !IsFull() && (Free() >= data.Length);
        }

        /// <summary>
        /// Можно ли взять из очереди count элементов
        /// </summary>
        public bool CanDequeue(int count)
        {
            return Used() >= count;
        }

        /// <summary>
        /// Заполнить полностью
        /// </summary>
        /// <param name="data"></param>
        public void Enqueue(T[] data)
        {
            Enqueue(data, 0, data.Length);
        }

        /// <summary>
        /// Записать count элементов после elementOffset.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="offsetElements"></param>
        /// <param name="elementsCount"></param>
        public void Enqueue(T[] data, int offsetElements, int elementsCount)
        {
            lock (_Lock)
            {
                // When space is short the whole call fails with StackOverflowException. Nothing is
                // written.
                if (IsFull() || Free() < elementsCount) //Evaluated inside monitor
                {
                    throw new StackOverflowException();
                }

                EnqueueInt(data, offsetElements, elementsCount);
            }
        }

        private void EnqueueInt(T[] data, int offsetElements, int elementsCount)
        {
            //Записываем data в буфер по конкретному индексу (записываются все элементы с data по count)
            if (((_End + elementsCount) * _SizeOf_T) < (_Data.Length * _SizeOf_T))
            {
                Buffer.BlockCopy(data, offsetElements * _SizeOf_T, _Data, _End * _SizeOf_T, (elementsCount) * _SizeOf_T);
            }
            else
            {
                Buffer.BlockCopy(data, offsetElements * _SizeOf_T, _Data, _End * _SizeOf_T, (_Data.Length - _End) * _SizeOf_T);
                Buffer.BlockCopy(data, (offsetElements + _Data.Length - _End) * _SizeOf_T, _Data, 0, (elementsCount - _Data.Length + _End) * _SizeOf_T);
            }

            _End = (_End + elementsCount) % _Data.Length;

        }

        /// <summary>
        /// Взять count элементов. Если очередь не содержит нужного количества элементов, будет возвращено null
        /// </summary>
        /// <param name="count"></param>
        public T[] Dequeue(int count)
        {
            return Dequeue(0, count);
        }

        /// <summary>
        /// Взять count элементов, после offset элементов. Если очередь не содержит нужного количества элементов, будет возвращено null
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        public T[] Dequeue(int offset, int count)
        {
            lock (_Lock)
            {
                // Null is returned and nothing is removed when fewer than offset + count elements
                // are stored. On success, the offset elements are discarded along with the
                // returned ones.
                if (Used() < offset + count)
                {
                    return null;
                }

                return DequeueInt(offset, count);
            }
        }

        /// <summary>
        /// Синхронно. Выдает, одним вызовом, и данные (или null, если их недостаточно), и их актуальное количество present.
        /// </summary>
        public T[] Dequeue(int count, out int present)
        {
            lock (_Lock)
            {
                int used = Used();
                // present is the number available up to count, and it is set even when null is
                // returned.
                present = Math.Min(count, used);
                if (used < count)
                {
                    return null;
                }
                return DequeueInt(count);
            }
        }

        /// <summary>
        /// Взять данные между образцами. Синхронно.
        /// </summary>
        public T[] Dequeue(T[] prefix, T[] suffix)
        {
            lock (_Lock)
            {
                // Null is returned if the queue is empty or the front does not match prefix.
                // Otherwise the block runs from the front through the first suffix match, i +
                // suffix.Length elements in all.
                if (IsEmpty()) { return null; }
                if (!IsStartsWith(prefix, _Begin)) { return null; }
                for (int i = 0; i < Used(); i++)
                {
                    if (IsStartsWith(suffix, _Begin + i))
                    {
                        return DequeueInt(i + suffix.Length);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Взять count элементов, после from элементов и вернуть true, если получилось. Если нужных данных пока не нашлось, выдать false, но результат все равно будет сформирован нужного размера (хоть и пустой).
        /// </summary>
        public bool Read(int from, int count, out T[] result)
        {
            // This is a peek: it neither locks nor advances _Begin. When false is returned, result
            // still holds count elements copied from the buffer.
            var read = from + count;
            var completely = read <= Used();
            result = new T[count];
            var start = (from + _Begin) % _Data.Length;

            // Начало считываеммых данных меньше конца буффера
            if (((start + result.Length) * _SizeOf_T) < (_Data.Length * _SizeOf_T))
            {
                Buffer.BlockCopy(_Data, start * _SizeOf_T, result, 0, (result.Length) * _SizeOf_T);
            }
            // Начало считываеммых данных выходит за пределы массива
            else
            {
                Buffer.BlockCopy(_Data, start * _SizeOf_T, result, 0, (_Data.Length - start) * _SizeOf_T);
                Buffer.BlockCopy(_Data, 0, result, (_Data.Length - start) * _SizeOf_T, (count - _Data.Length + start) * _SizeOf_T);
            }

            return completely;
        }

        /// <summary>
        /// Должен вызываться в синхронизированных ограничениях.
        /// </summary>
        private T[] DequeueInt(int count)
        {
            return DequeueInt(0, count);
        }

        /// <summary>
        /// Должен вызываться в синхронизированных ограничениях.
        /// </summary>
        private T[] DequeueInt(int offset, int count)
        {
            var result = new T[count];
            // Wraps the start index. With capacity 8, _Begin 7 and offset 3, reading starts at
            // slot 2.
            var from = (_Begin + offset) % _Data.Length;

            if (((from + count) * _SizeOf_T) < (_Data.Length * _SizeOf_T))
            {
                Buffer.BlockCopy(_Data, from * _SizeOf_T, result, 0, count * _SizeOf_T);
            }
            else
            {
                Buffer.BlockCopy(_Data, from * _SizeOf_T, result, 0, (_Data.Length - from) * _SizeOf_T);
                Buffer.BlockCopy(_Data, 0, result, (_Data.Length - from) * _SizeOf_T, (count - _Data.Length + from) * _SizeOf_T);
            }

            _Begin = (from + count) % _Data.Length;
            return result;
        }
    }
}
