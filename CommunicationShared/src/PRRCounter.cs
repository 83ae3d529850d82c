/*
 * Measures event rates over fixed reporting intervals. PRRCounter<T> owns a System.Timers.Timer
 * and a Stopwatch. Callers call Start, then Tick from any thread to add to a shared accumulator
 * guarded by _tickLocker. On each timer interval the accumulator is read, reset to its default and
 * passed, with the elapsed milliseconds, to the subclass's Report. PRRCounterTicks turns an int
 * count into a per-second rate, and PRRCounterMilliseconds averages summed float durations per
 * Tick call.
 */
using System;
using System.Diagnostics;
using System.Timers;

namespace CommunicationShared
{
    /// <summary>
    /// Each Tick adds one duration and counts one event under the same lock, so the sum and the
    /// count stay paired.
    /// </summary>
    public class PRRCounterMilliseconds : PRRCounter<float>
    {
        #region Fields

        private int _eventsCount;
        #endregion

        #region inits and finals

        public PRRCounterMilliseconds(string counterName, int reportIntervalMs) : base(counterName, reportIntervalMs)
        {
        }

        #endregion
        #region base overrides

        protected override void IncrementValuesCounted(float valueIncrement)
        {
            lock (this._tickLocker)
            {
                this._ticks += valueIncrement;
                _eventsCount++;
            }
        }

        #endregion

        #region Events

        public event Action<string> ReportReady;

        #endregion

        /// <summary>
        /// Example: Tick(2), Tick(3) and Tick(4) in one interval give ticks 9 and _eventsCount 3,
        /// reported as "name: (3.0 ms/event)". The ms argument is not used here.
        /// </summary>
        protected override void Report(long ms, float ticks)
        {
            if (ticks > 0)
            {
                var msg = String.Format("{0}: ({1:F1} ms/event)", CounterName, ticks / _eventsCount);
                if (ReportReady != null)
                    this.ReportReady(msg);
                else
                    Trace.TraceInformation(msg);
            }
            // The count is cleared after every interval, even an empty one, to match the sum that
            // T_Elapsed has just reset.
            _eventsCount = 0;
        }
    }

    public class PRRCounterTicks : PRRCounter<int>
    {
        private readonly string _units;

        #region inits and finals

        public PRRCounterTicks(string counterName, int reportIntervalMs, string units = "ticks") : base(counterName, reportIntervalMs)
        {
            _units = units;
        }

        #endregion

        #region base overrides
        /// <summary>
        /// Clears any count left over before the Stopwatch starts, so the first report covers only
        /// the new run.
        /// </summary>
        protected override void StartInt()
        {
            AssignValuesCounted(0);
        }

        
        #endregion

        #region Events

        public event Action<string> ReportReady;
        protected void OnReportReady(string reportMessage)
        {
            if (ReportReady != null)
                this.ReportReady(reportMessage);
            else
                Trace.TraceInformation(reportMessage);
        }

        #endregion

        protected override void Report(long ms, int ticks)
        {
            if (ticks > 0)
            {
                // Example: 500 ticks over 2000 ms give "name: 500 ticks in 2sec (250.0
                // ticks/sec)". An interval with no ticks produces no message.
                var msg = String.Format("{0}: {1} {2} in {3}sec ({4:F1} {5}/sec)", CounterName, ticks, _units, ms / 1000f, (float)ticks / ms * 1000, _units);
                OnReportReady(msg);
            }
        }

        protected override void IncrementValuesCounted(int valueIncrement)
        {
            lock (this._tickLocker)
            {
                this._ticks += valueIncrement;
            }
        }
    }

    public abstract class PRRCounter<T>
    {
        #region Props
        public string CounterName
        {
            get;
        }
        public int ReportIntervalMs
        {
            get;
        }

        #endregion
        #region Fields
        protected T _ticks;
        private Timer _timer;
        private bool _started;
        protected readonly object _tickLocker = new object();
        private readonly Stopwatch _stopwatch = new Stopwatch();

        #endregion

        #region inits & finals
        protected PRRCounter(string counterName, int reportIntervalMs)
        {
            this.CounterName = counterName;
            this.ReportIntervalMs = reportIntervalMs;
        }
        #endregion

        #region public functions
        /// <summary>
        /// A second Start while running does nothing. StartInt runs between the Stopwatch reset and
        /// its start, so any set-up time is not counted in the first interval.
        /// </summary>
        public void Start()
        {
            if (_started) return;
            _started = true;
            _timer = new Timer(this.ReportIntervalMs);
            _timer.Elapsed += this.T_Elapsed;
            _stopwatch.Reset();
            StartInt();
            _stopwatch.Start();
            _timer.Start();
        }

        protected virtual void StartInt()
        {
        }

        protected void AssignValuesCounted(T value)
        {
            lock (_tickLocker)
            {
                _ticks = value;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread on each interval. The accumulator is read and reset inside
        /// one lock, so no Tick is lost between the two steps. Report is called outside the lock so
        /// that its handlers do not block Tick.
        /// </summary>
        private void T_Elapsed(object sender, ElapsedEventArgs e)
        {
            var elapsedMilliseconds = _stopwatch.ElapsedMilliseconds;
            _stopwatch.Restart();
            T ticksCounted;
            lock (_tickLocker)
            {
                ticksCounted = this._ticks;
                // AssignValuesCounted takes _tickLocker again, which is allowed because Monitor
                // locks are re-entrant on the same thread.
                AssignValuesCounted(default(T));
            }
            this.Report(elapsedMilliseconds, ticksCounted);
        }

        /// <summary>
        /// Only the timer is torn down. A later Start creates a fresh timer and resets the
        /// Stopwatch.
        /// </summary>
        public void Stop()
        {
            if (!_started) return;
            _started = false;
            if (this._timer != null)
            {
                this._timer.Elapsed -= this.T_Elapsed;
                this._timer.Stop();
                this._timer.Dispose();
                this._timer = null;
            }


        }

        public void Tick(T eventsCount)
        {
            this.IncrementValuesCounted(eventsCount);
        }

        protected abstract void IncrementValuesCounted(T valueIncrement);

        protected abstract void Report(long ms, T ticks);
    }
    #endregion
}
