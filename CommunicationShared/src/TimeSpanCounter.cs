/*
 * Times named intervals through a single shared instance and traces the result in milliseconds.
 * StartMeasure creates a Stopwatch entry for a name on first use and starts it, and StopMeasure
 * stops it and logs the elapsed time. A per-entry lock and IsStarted flag make repeated starts or
 * stops have no effect.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace CommunicationShared
{
    public class TimeSpanCounter
    {
        private Dictionary<string, TimerContainer> _timers = new Dictionary<string, TimerContainer>();


        public static TimeSpanCounter Instance
        {
            // Created lazily on first access.
            get { return _Instance ?? (_Instance = new TimeSpanCounter()); }
        }

        public void StartMeasure(string counterName)
        {
            TimerContainer container;
            if (!_timers.TryGetValue(counterName, out container))
            {
                container = new TimerContainer();
                _timers.Add(counterName, container);
            }

            lock (container.Locker)
            {
                // A second start before a stop is ignored, so the interval runs from the first
                // start.
                if (container.IsStarted)
                    return;
                container.IsStarted = true;
            }

            container.Stopwatch.Restart();
        }

        public void StopMeasure(string counterName)
        {
            TimerContainer container;
            if (!_timers.TryGetValue(counterName, out container))
            {
                Trace.TraceWarning("Counter with name '" + counterName + "' not found");
                return;
            }
            // An unknown name only produces a warning. A stop without a running measure returns
            // after stopping the Stopwatch, with nothing logged.
            container.Stopwatch.Stop();
            lock (container.Locker)
            {
                if (!container.IsStarted)
                    return;
                container.IsStarted = false;
            }
            Trace.TraceInformation(string.Format("Interval time for {0}: {1}ms", counterName, container.Stopwatch.ElapsedMilliseconds));
        }

        private class TimerContainer
        {
            public bool IsStarted;
            public object Locker = new object();
            public Stopwatch Stopwatch = new Stopwatch();
        }

        private static TimeSpanCounter _Instance;
    }
}
