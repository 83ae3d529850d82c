/*
 * Traces how long a measurement takes, from the start event of the SET_BUTTON_SHORT_PRESS command
 * to the next EventFullDataReceived. A single Duration object holds the active flag and the begin
 * time, and both handlers lock it. Only one measurement runs at a time. A repeat press while one
 * is active is traced and ignored, and completion data with none active is traced and dropped. The
 * constructor subscribes; Dispose unsubscribes.
 */
using log4net;
using PubSub;
using System;
using System.Diagnostics;
using System.Windows;

namespace MiraNeoDiagnostics
{
    public class MeasurementDurationWatcher
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(MeasurementDurationWatcher));

        protected class Duration
        {
            public bool IsActive = false;

            public DateTime BeginTime;
        }

        private readonly Hub _pubsubhub;
        protected Duration _duration = new Duration();

        public MeasurementDurationWatcher(Hub pubsubhub)
        {
            _pubsubhub = pubsubhub;
            SubscribeToEvents();
        }

        protected void SubscribeToEvents()
        {
            if (_pubsubhub != null)
            {
                _pubsubhub.Subscribe<EventCommandExecutionStarted>(this, OnEventCommandExecutionStarted);
                _pubsubhub.Subscribe<EventFullDataReceived>(this, OnEventFullDataReceived);
            }
        }

        public void UnsubscribeFromEvents()
        {
            _pubsubhub?.Unsubscribe(this);
        }

        public void Dispose()
        {
            UnsubscribeFromEvents();
        }

        private void OnEventCommandExecutionStarted(EventCommandExecutionStarted arguments)
        {
            if (arguments == null) { return; }

            // String.Compare is case-sensitive, and any other command name is ignored.
            if (String.Compare(arguments.CommandName, CommunicationShared.Constants.MainButtonCommands.SET_BUTTON_SHORT_PRESS) != 0)
            {
                return;
            }

            lock (_duration)
            {
                if (_duration.IsActive)
                {
                    Trace.WriteLine("Measurement is already started");
                    // The original start time is kept.
                    return;
                }
                _duration.IsActive = true;
                _duration.BeginTime = arguments.TimeStamp;
            }
            Trace.WriteLine("Measurement started");
        }

        private void OnEventFullDataReceived(EventFullDataReceived arguments)
        {
            if (arguments == null) { return; }
            DateTime measurementStarted;
            lock (_duration)
            {
                if (!_duration.IsActive)
                {
                    Trace.WriteLine("Unable to find start time for measurement");
                    return;
                }
                measurementStarted = _duration.BeginTime;
                // Clearing the flag lets the next short press begin a new measurement.
                _duration.IsActive = false;
            }
            var timeSpan = arguments.TimeStamp - measurementStarted;
            // For example, a start at 10:00:00.000 and full data at 10:00:02.500 give 2500ms.
            Trace.WriteLine($"Measurement lasted {timeSpan.TotalMilliseconds}ms");
        }
    }
}
