/*
 * Presents six metrology results as the six read-only columns of an InfoViewModel. The columns are
 * forward amplitude, forward time, backward amplitude, backward time, amplitude delta and time
 * delta. Each column's name, unit and value text are read straight from the ParameterSet every
 * time the binding asks. RegisterEvents subscribes to each result's change event, and each handler
 * re-notifies only the matching LabelValue property. The constructor subscribes nothing, so a
 * caller must call RegisterEvents to get live updates and UnregisterEvents to detach them. Names
 * and units are never re-notified.
 */
using MiraNeoParameters;
using System.Windows;
using System.Windows.Media;

namespace MiraNeoGuiBasic
{
    /// <summary>
    /// Simple Readonly Parameter Info Item
    /// </summary>
    public class MetrologyInfoViewModel : InfoViewModel
    {
        /// <summary>
        /// The source of all six columns. It is assigned once in the constructor.
        /// </summary>
        protected ParameterSet _config;

        //-----------------------------------------



        public override Brush Background1 => SelectBackground(false);

        /// <summary>
        /// Column 1 shows the forward amplitude result. Its value text comes from the result's
        /// ToString.
        /// </summary>
        public override string LabelName1 => _config.MetrologyForwardAmplitudeResult.Name;

        public override string LabelUnit1 => _config.MetrologyForwardAmplitudeResult.Unit;

        public override string LabelValue1 => _config.MetrologyForwardAmplitudeResult.ToString();

        /// <summary>
        /// All six columns use the same Width(4) and SelectBackground(false) from the base class.
        /// </summary>
        public override int Width1 => Width(4);

        public override Brush Background2 => SelectBackground(false);

        /// <summary>
        /// Column 2 shows the forward time result.
        /// </summary>
        public override string LabelName2 => _config.MetrologyForwardTimeResult.Name;

        public override string LabelUnit2 => _config.MetrologyForwardTimeResult.Unit;

        public override string LabelValue2 => _config.MetrologyForwardTimeResult.ToString();

        public override int Width2 => Width(4);

        public override Brush Background3 => SelectBackground(false);

        /// <summary>
        /// Column 3 shows the backward amplitude result.
        /// </summary>
        public override string LabelName3 => _config.MetrologyBackwardAmplitudeResult.Name;

        public override string LabelUnit3 => _config.MetrologyBackwardAmplitudeResult.Unit;

        public override string LabelValue3 => _config.MetrologyBackwardAmplitudeResult.ToString();

        public override int Width3 => Width(4);

        public override Brush Background4 => SelectBackground(false);

        /// <summary>
        /// Column 4 shows the backward time result.
        /// </summary>
        public override string LabelName4 => _config.MetrologyBackwardTimeResult.Name;

        public override string LabelUnit4 => _config.MetrologyBackwardTimeResult.Unit;

        public override string LabelValue4 => _config.MetrologyBackwardTimeResult.ToString();

        public override int Width4 => Width(4);

        public override Brush Background5 => SelectBackground(false);

        /// <summary>
        /// Column 5 shows the amplitude delta result.
        /// </summary>
        public override string LabelName5 => _config.MetrologyAmplitudeDeltaResult.Name;

        public override string LabelUnit5 => _config.MetrologyAmplitudeDeltaResult.Unit;

        public override string LabelValue5 => _config.MetrologyAmplitudeDeltaResult.ToString();

        public override int Width5 => Width(4);

        public override Brush Background6 => SelectBackground(false);

        /// <summary>
        /// Column 6 shows the time delta result.
        /// </summary>
        public override string LabelName6 => _config.MetrologyTimeDeltaResult.Name;

        public override string LabelUnit6 => _config.MetrologyTimeDeltaResult.Unit;

        public override string LabelValue6 => _config.MetrologyTimeDeltaResult.ToString();

        public override int Width6 => Width(4);


        //-----------------------------------------
        public override void RegisterEvents()
        {
            // Each subscription pairs one result with one column handler. Calling this twice
            // without UnregisterEvents attaches each handler twice.
            _config.MetrologyForwardAmplitudeResult.ParameterChangedEvent += MetrologyForwardAmplitudeResult_ParameterChangedEvent;
            _config.MetrologyForwardTimeResult.ParameterChangedEvent += MetrologyForwardTimeResult_ParameterChangedEvent;

            _config.MetrologyBackwardAmplitudeResult.ParameterChangedEvent += MetrologyBackwardAmplitudeResult_ParameterChangedEvent;
            _config.MetrologyBackwardTimeResult.ParameterChangedEvent += MetrologyBackwardTimeResult_ParameterChangedEvent;

            _config.MetrologyAmplitudeDeltaResult.ParameterChangedEvent += MetrologyAmplitudeDeltaResult_ParameterChangedEvent;
            _config.MetrologyTimeDeltaResult.ParameterChangedEvent += MetrologyTimeDeltaResult_ParameterChangedEvent;
        }

        /// <summary>
        /// Must remove exactly the handlers added in RegisterEvents. Otherwise the results keep
        /// this view model alive and keep notifying it.
        /// </summary>
        public override void UnregisterEvents()
        {
            _config.MetrologyForwardAmplitudeResult.ParameterChangedEvent -= MetrologyForwardAmplitudeResult_ParameterChangedEvent;
            _config.MetrologyForwardTimeResult.ParameterChangedEvent -= MetrologyForwardTimeResult_ParameterChangedEvent;

            _config.MetrologyBackwardAmplitudeResult.ParameterChangedEvent -= MetrologyBackwardAmplitudeResult_ParameterChangedEvent;
            _config.MetrologyBackwardTimeResult.ParameterChangedEvent -= MetrologyBackwardTimeResult_ParameterChangedEvent;

            _config.MetrologyAmplitudeDeltaResult.ParameterChangedEvent -= MetrologyAmplitudeDeltaResult_ParameterChangedEvent;
            _config.MetrologyTimeDeltaResult.ParameterChangedEvent -= MetrologyTimeDeltaResult_ParameterChangedEvent;
        }

        /// <summary>
        /// Only stores the set. Event wiring is left to RegisterEvents.
        /// </summary>
        public MetrologyInfoViewModel(ParameterSet config)
        {
            _config = config;
        }

        #region Events

        /// <summary>
        /// Only the value text changes per event, so only LabelValue1 is raised. Handlers 2 to 6
        /// follow the same pattern for their columns.
        /// </summary>
        void MetrologyForwardAmplitudeResult_ParameterChangedEvent()
        {
            OnPropertyChanged(nameof(LabelValue1));
        }

        void MetrologyForwardTimeResult_ParameterChangedEvent()
        {
            OnPropertyChanged(nameof(LabelValue2));
        }

        void MetrologyBackwardAmplitudeResult_ParameterChangedEvent()
        {
            OnPropertyChanged(nameof(LabelValue3));
        }

        void MetrologyBackwardTimeResult_ParameterChangedEvent()
        {
            OnPropertyChanged(nameof(LabelValue4));
        }

        void MetrologyAmplitudeDeltaResult_ParameterChangedEvent()
        {
            OnPropertyChanged(nameof(LabelValue5));
        }

        void MetrologyTimeDeltaResult_ParameterChangedEvent()
        {
            OnPropertyChanged(nameof(LabelValue6));
        }


        #endregion
    }

}
