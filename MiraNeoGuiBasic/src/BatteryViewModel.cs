/*
 * Exposes battery state from a ParameterSet to the view as BatteryLevel, IsCharging and
 * ShowAdapter. The constructor subscribes to the connection, level and adapter change events, and
 * each handler copies current values in through Set. Dispose detaches those same three handlers.
 * The constructor reads no current values, so the properties keep their defaults (null, false,
 * false) until the first event fires. A null BatteryLevel is what BatteryStatusToImageConverter
 * turns into its "none" image.
 */
using MiraNeoParameters;
using MiraNeoPopupControls;
using System.Windows.Input;
using System.Windows.Threading;
using WPFShared;

namespace MiraNeoGuiBasic
{
    public class BatteryViewModel : ViewModelBase
    {
        /// <summary>
        /// Every event handler and both refresh paths read from this set, so the constructor must
        /// receive a non-null value.
        /// </summary>
        protected ParameterSet _config;
        private int? _batteryLevel;
        protected bool _showAdapter;
        private bool _isCharging;

        public ICommand CommandShowBattery { get; set; }

        public BatteryViewModel(ParameterSet config)
        {
            _config = config;

            _config.ConnectionConfiguration.ConnectionChangedEvent += RefreshBatteryLevel;
            _config.BatteryInfo.BatteryLevelChangedEvent += RefreshBatteryLevel;
            _config.BatteryInfo.AdapterChangedEvent += BatteryInfo_AdapterChangedEvent;
        }

        public override void Dispose()
        {
            if (_config != null)
            {
                _config.ConnectionConfiguration.ConnectionChangedEvent -= RefreshBatteryLevel;
                _config.BatteryInfo.BatteryLevelChangedEvent -= RefreshBatteryLevel;
                _config.BatteryInfo.AdapterChangedEvent -= BatteryInfo_AdapterChangedEvent;
            }

            base.Dispose();
        }


        /// <summary>
        /// One shared handler serves both connection changes and level changes. Because of this, a
        /// disconnect clears the level to null even if BatteryInfo still holds an old reading.
        /// </summary>
        void RefreshBatteryLevel()
        {
            if (_config.ConnectionConfiguration.IsConnected == false)
            {
                BatteryLevel = null;
                return;
            }

            // Only read while connected. Level_pc may itself be null.
            BatteryLevel = _config.BatteryInfo.Level_pc;
        }

        public int? BatteryLevel
        {
            get
            {
                return _batteryLevel;
            }
            set
            {
                Set(ref _batteryLevel, value);
            }
        }

        public bool ShowAdapter
        {
            get
            {
                return _showAdapter;
            }
            set
            {
                Set(ref _showAdapter, value);
            }
        }

        public bool IsCharging
        {
            get
            {
                return _isCharging;
            }
            set
            {
                Set(ref _isCharging, value);
            }
        }



        /// <summary>
        /// The adapter event updates both the charging flag and the adapter-icon flag at the same
        /// time.
        /// </summary>
        private void BatteryInfo_AdapterChangedEvent()
        {
            IsCharging = _config.BatteryInfo.IsCharging;
            // The adapter icon is shown while charging even if IsAdapterConnected reports false.
            ShowAdapter = _config.BatteryInfo.IsCharging || _config.BatteryInfo.IsAdapterConnected;
        }
    }
}
