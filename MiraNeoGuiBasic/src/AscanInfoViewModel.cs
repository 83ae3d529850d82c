/*
 * Feeds six labelled readouts from the A-scan results in a shared ParameterSet. Slots 1, 3 and 5
 * show the first, second and delta amplitude, and slots 2, 4 and 6 show the matching times. Every
 * getter reads its parameter item live, so nothing is cached here. After RegisterEvents, a change
 * in one result raises the value notification for its own slot only, while a change in the
 * overflow result re-signals all six backgrounds. Each RegisterEvents call needs a matching
 * UnregisterEvents, or the handlers stay attached to the shared parameter items.
 */
using System.Windows.Media;
using MiraNeoParameters;

namespace MiraNeoGuiBasic
{
    public class AscanInfoViewModel : InfoViewModel
    {
        /// <summary>
        /// Set once by the constructor and never replaced; every getter and subscription below
        /// dereferences it, so it must not be null.
        /// </summary>
        protected ParameterSet _config;

        public override Brush Background1
        {
            // Amplitude slots turn red while the analysis reports overflow and stay black
            // otherwise; slots 3 and 5 use the same rule.
            get => SelectBackground(_config.AnalysisOverflowResult.Overflow);
        }
        public override string LabelName1
        {
            get => _config.AscanAmplitudeFirstResult.Name;
        }
        public override string LabelUnit1
        {
            get => _config.AscanAmplitudeFirstResult.Unit;
        }
        public override string LabelValue1
        {
            // The displayed text is whatever the result item's ToString yields, read again each
            // time OnValue1Change makes the binding refresh.
            get => _config.AscanAmplitudeFirstResult.ToString();
        }
        public override int Width1
        {
            // Width(4) returns 75, room for four digits; all six slots use it.
            get => Width(4);
        }

        public override Brush Background2
        {
            // Time slots never depend on overflow, so SelectBackground(false) keeps them black;
            // slots 4 and 6 do the same.
            get => SelectBackground(false);
        }
        public override string LabelName2
        {
            get => _config.AscanTimeFirstResult.Name;
        }
        public override string LabelUnit2
        {
            get => _config.AscanTimeFirstResult.Unit;
        }
        public override string LabelValue2
        {
            get => _config.AscanTimeFirstResult.ToString();
        }
        public override int Width2
        {
            get => Width(4);
        }

        public override Brush Background3
        {
            get => SelectBackground(_config.AnalysisOverflowResult.Overflow);
        }
        public override string LabelName3
        {
            get => _config.AscanAmplitudeSecondResult.Name;
        }
        public override string LabelUnit3
        {
            get => _config.AscanAmplitudeSecondResult.Unit;
        }
        public override string LabelValue3
        {
            get => _config.AscanAmplitudeSecondResult.ToString();
        }
        public override int Width3
        {
            get => Width(4);
        }

        public override Brush Background4
        {
            get => SelectBackground(false);
        }
        public override string LabelName4
        {
            get => _config.AscanTimeSecondResult.Name;
        }
        public override string LabelUnit4
        {
            get => _config.AscanTimeSecondResult.Unit;
        }
        public override string LabelValue4
        {
            get => _config.AscanTimeSecondResult.ToString();
        }
        public override int Width4
        {
            get => Width(4);
        }

        public override Brush Background5
        {
            get => SelectBackground(_config.AnalysisOverflowResult.Overflow);
        }
        public override string LabelName5
        {
            get => _config.AscanAmplitudeDeltaResult.Name;
        }
        public override string LabelUnit5
        {
            get => _config.AscanAmplitudeDeltaResult.Unit;
        }
        public override string LabelValue5
        {
            get => _config.AscanAmplitudeDeltaResult.ToString();
        }
        public override int Width5
        {
            get => Width(4);
        }

        public override Brush Background6
        {
            get => SelectBackground(false);
        }
        public override string LabelName6
        {
            get => _config.AscanTimeDeltaResult.Name;
        }
        public override string LabelUnit6
        {
            get => _config.AscanTimeDeltaResult.Unit;
        }
        public override string LabelValue6
        {
            get => _config.AscanTimeDeltaResult.ToString();
        }
        public override int Width6
        {
            get => Width(4);
        }

        /// <summary>
        /// Subscribes with named methods rather than lambdas, so that UnregisterEvents can remove
        /// exactly these delegates with -=. The overflow result drives only the backgrounds, and
        /// each of the six results is tied to one value slot, so a time change never refreshes an
        /// amplitude label.
        /// </summary>
        public override void RegisterEvents()
        {
            _config.AnalysisOverflowResult.ParameterChangedEvent += OnBackgroundChanged;
            _config.AscanAmplitudeFirstResult.ParameterChangedEvent += OnAnalysisAmplitudeFirstResultOnParameterChangedEvent;
            _config.AscanTimeFirstResult.ParameterChangedEvent += OnAnalysisTimeFirstResultOnParameterChangedEvent;
            _config.AscanAmplitudeSecondResult.ParameterChangedEvent += OnAnalysisAmplitudeSecondResultOnParameterChangedEvent;
            _config.AscanTimeSecondResult.ParameterChangedEvent += OnAnalysisTimeSecondResultOnParameterChangedEvent;
            _config.AscanAmplitudeDeltaResult.ParameterChangedEvent += OnAnalysisAmplitudeDeltaResultOnParameterChangedEvent;
            _config.AscanTimeDeltaResult.ParameterChangedEvent += OnAnalysisTimeDeltaResultOnParameterChangedEvent;
        }

        /// <summary>
        /// Must detach the same seven handlers that RegisterEvents attached; calling it without a
        /// prior RegisterEvents does no harm, since removing a delegate that was never added does
        /// nothing in C#.
        /// </summary>
        public override void UnregisterEvents()
        {
            _config.AnalysisOverflowResult.ParameterChangedEvent -= OnBackgroundChanged;
            _config.AscanAmplitudeFirstResult.ParameterChangedEvent -= OnAnalysisAmplitudeFirstResultOnParameterChangedEvent;
            _config.AscanTimeFirstResult.ParameterChangedEvent -= OnAnalysisTimeFirstResultOnParameterChangedEvent;
            _config.AscanAmplitudeSecondResult.ParameterChangedEvent -= OnAnalysisAmplitudeSecondResultOnParameterChangedEvent;
            _config.AscanTimeSecondResult.ParameterChangedEvent -= OnAnalysisTimeSecondResultOnParameterChangedEvent;
            _config.AscanAmplitudeDeltaResult.ParameterChangedEvent -= OnAnalysisAmplitudeDeltaResultOnParameterChangedEvent;
            _config.AscanTimeDeltaResult.ParameterChangedEvent -= OnAnalysisTimeDeltaResultOnParameterChangedEvent;
        }

        /// <summary>
        /// Subscribes to nothing; the values stay static in the view until RegisterEvents is
        /// called.
        /// </summary>
        public AscanInfoViewModel(ParameterSet config)
        {
            _config = config;
        }

        /// <summary>
        /// Each handler below forwards one result's change to its slot's value notification: first
        /// amplitude to 1, first time to 2, second amplitude to 3, second time to 4, delta
        /// amplitude to 5 and delta time to 6.
        /// </summary>
        private void OnAnalysisAmplitudeFirstResultOnParameterChangedEvent()
        {
            OnValue1Change();
        }

        private void OnAnalysisTimeFirstResultOnParameterChangedEvent()
        {
            OnValue2Change();
        }

        private void OnAnalysisAmplitudeSecondResultOnParameterChangedEvent()
        {
            OnValue3Change();
        }

        private void OnAnalysisTimeSecondResultOnParameterChangedEvent()
        {
            OnValue4Change();
        }

        private void OnAnalysisAmplitudeDeltaResultOnParameterChangedEvent()
        {
            OnValue5Change();
        }

        private void OnAnalysisTimeDeltaResultOnParameterChangedEvent()
        {
            OnValue6Change();
        }
    }
}
