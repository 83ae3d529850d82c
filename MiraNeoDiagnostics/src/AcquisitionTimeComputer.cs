/*
 * Measures how long each incoming data block takes to arrive and how many bytes it holds, and
 * smooths both figures over recent blocks. OnDataCame adds each chunk's length to a shared byte
 * count under _locker. When that count is still zero, meaning this is the first chunk of a block,
 * it also restarts the stopwatch. OnBlockReceivingFinished stops the stopwatch, then takes and
 * clears the count under the same lock. If any bytes arrived, it raises TimeForBlockReady with the
 * moving averages of the elapsed milliseconds and the byte count.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace MiraNeoDiagnostics
{
    internal class AcquisitionTimeComputer
    {
        public AcquisitionTimeComputer()
        {
        }

        /// <summary>
        /// Moving average over the most recent values; the queue never keeps more than _average
        /// items.
        /// </summary>
        class Averager
        {
            private readonly int _average;
            private Queue<int> _accumulator;
            private int _counter;

            public Averager(int average = 10)
            {
                _average = average;
                _accumulator = new Queue<int>(_average);
            }

            public int Tick(int value)
            {
                _accumulator.Enqueue(value);
                if (_accumulator.Count > _average)
                {
                    _accumulator.Dequeue();
                }
                // Average returns a double and the cast truncates it. For example, with a window
                // of 3 and ticks 10, 20, 30, 45, the queue ends as 20, 30, 45, whose mean of 31.67
                // is returned as 31.
                return (int)_accumulator.Average();
            }
        }

        int _bytesReceived = 0;
        readonly Object _locker = new Object();
        readonly Stopwatch _stopWatch = new Stopwatch();
        Averager _timeAverager = new Averager(10);
        Averager _bytesAverager = new Averager(10);

        public event Action<TimeForOneDataBlock> TimeForBlockReady;

        public void OnDataCame(byte[] data)
        {
            if (data != null)
            {
                lock (_locker)
                {
                    if (_bytesReceived == 0)
                    {
                        // Later chunks leave the stopwatch running, so the elapsed time counts
                        // from the first chunk of the block.
                        _stopWatch?.Restart();
                    }
                    _bytesReceived += data.Length;
                }
            }
        }

        public void OnBlockReceivingFinished()
        {
            if (_stopWatch != null)
            {
                _stopWatch.Stop();
                var elapsedMs = (int)_stopWatch.ElapsedMilliseconds;
                int bytesReceived;
                lock (_locker)
                {
                    bytesReceived = _bytesReceived;
                    _bytesReceived = 0;
                }
                // A block with no chunks raises no event, so zeros never enter the averages.
                if (bytesReceived > 0)
                {
                    TimeForBlockReady?.Invoke(new TimeForOneDataBlock()
                    {
                        TimeSpent = _timeAverager.Tick(elapsedMs),
                        BytesCount = _bytesAverager.Tick(bytesReceived),
                    });
                }
            }
        }
    }
}
