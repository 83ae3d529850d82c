/*
 * Measures the same span as MeasurementDurationWatcher, from a short-press start to full data
 * received, but shows the result in a view model instead of tracing it. Init must run before
 * GetViewModel or any event, because it creates the view model the handlers write to. Both
 * handlers first set the value to 0, so the panel shows 0 while a measurement is pending or after
 * an unmatched event. Once a start and a finish are matched, it shows the elapsed milliseconds.
 */
using System;
using WPFShared;

namespace MiraNeoDiagnostics.PerformanceEstimation
{
    using PubSub;
    class PerformanceEstimationController
    {
        protected class Duration
        {
            public bool IsActive = false;

            public DateTime BeginTime;
        }

        private readonly Hub _pubsubhub;
        protected PerformanceEstimationViewModel _viewModel;
        protected Duration _duration = new Duration();

        public PerformanceEstimationController(Hub pubsubhub)
        {
            _pubsubhub = pubsubhub;
        }

        public ViewModelBase GetViewModel()
        {
            // Each time the view model is handed out, its displayed time is reset to 0.
            _viewModel.ValueMeasurementTime = 0.0f;
            return _viewModel;
        }

        public void Init()
        {
            _viewModel = new PerformanceEstimationViewModel();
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

        protected void UnsubscribeFromEvents()
        {
            _pubsubhub?.Unsubscribe(this);
        }

        private void OnEventCommandExecutionStarted(EventCommandExecutionStarted arguments)
        {
            if (arguments == null) { return; }

            if (String.Compare(arguments.CommandName, CommunicationShared.Constants.MainButtonCommands.SET_BUTTON_SHORT_PRESS) != 0)
            {
                return;
            }

            // This resets the value even when a measurement is already active and the press is
            // ignored below.
            _viewModel.ValueMeasurementTime = 0.0f;

            lock (_duration)
            {
                if (_duration.IsActive)
                {
                    return;
                }
                _duration.IsActive = true;
                _duration.BeginTime = arguments.TimeStamp;
            }
        }

        private void OnEventFullDataReceived(EventFullDataReceived arguments)
        {
            // The value is cleared before the null check, so even a null event zeroes it.
            _viewModel.ValueMeasurementTime = 0.0f;

            if (arguments == null) { return; }
            DateTime measurementStarted;
            lock (_duration)
            {
                if (!_duration.IsActive)
                {
                    return;
                }
                measurementStarted = _duration.BeginTime;
                _duration.IsActive = false;
            }
            var timeSpan = arguments.TimeStamp - measurementStarted;
            // For example, 1.5 seconds between the timestamps is shown as 1500.
            _viewModel.ValueMeasurementTime = (float) timeSpan.TotalMilliseconds;
        }

        public void Dispose()
        {
            UnsubscribeFromEvents();
        }
    }
}
