/*
 * Wraps a System.Timers.Timer that raises TimerEvent after the interval, by default once per
 * Start. Start is ignored while the timer is marked running. In one-shot mode the Elapsed handler
 * clears that mark so Start can arm the timer again, and TimerEvent can optionally also fire
 * synchronously on Start.
 */
using System;
using System.Timers;
using Timer = System.Timers.Timer;

namespace MiraNeoDesktop
{
    public class TimerHelper : IDisposable
    {
        private readonly bool _callEventOnStartTimer;
        private readonly Timer _timer;
        private bool _timerWorking;

        public event Action TimerEvent;

        protected virtual void OnTimerEvent()
        {
            TimerEvent?.Invoke();
        }

        public TimerHelper(int interval = 2000, bool callEventOnStartTimer = false, bool autoReset = false)
        {
            _callEventOnStartTimer = callEventOnStartTimer;
            _timer = new Timer(interval) { AutoReset = autoReset };
            _timer.Elapsed += Timer_Elapsed;
        }

        /// <summary>
        /// Elapsed is raised on a thread-pool thread, so TimerEvent handlers do not run on the UI
        /// thread.
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (!_timer.AutoReset)
            {
                _timerWorking = false;
            }

            OnTimerEvent();
        }

        /// <summary>
        /// Stop followed by Start resets the countdown to the full interval.
        /// </summary>
        public void Restart()
        {
            Stop();
            Start();
        }

        public void Start()
        {
            if (!_timerWorking)
            {
                if (_callEventOnStartTimer)
                {
                    // Fires on the caller's thread before the timer starts counting.
                    OnTimerEvent();
                }

                _timerWorking = true;
                _timer?.Start();
            }
        }

        public void Stop()
        {
            if (_timerWorking)
            {
                _timerWorking = false;
                _timer?.Stop();
            }
        }

        public void Dispose()
        {
            Stop();

            if (_timer != null)
            {
                _timer.Elapsed -= Timer_Elapsed;
                _timer.Dispose();
            }
        }
    }
}
