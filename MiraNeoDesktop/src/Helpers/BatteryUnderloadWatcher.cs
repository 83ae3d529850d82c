/*
 * Raises a low-battery warning for connected master and slave devices, and repeats it while a
 * level stays low. Each level change recomputes both flags and calls ShowWarning, which raises
 * BatteryLevelWarning at most once per WarningInterval. Timer ticks call ShowWarning again.
 * Without Start no timer exists, so warnings then come only on level changes.
 */
using MiraNeoParameters;
using System;
using System.Timers;

namespace MiraNeoDesktop.Helpers
{
    public delegate void DelegateBatterLevelWarning(bool warningMaster, bool warningSlave);
    public class BatteryUnderloadWatcher : IDisposable
    {
        private readonly ConnectionConfigurationItem _configuration;
        private readonly BatteryInfoItem _batteryInfoItem;

        /// <summary>
        /// Percent threshold, compared strictly: at 10, a level of 9 warns and a level of 10 does
        /// not.
        /// </summary>
        public int CriticalLevel  { get; set; } = 10;
        /// <summary>
        /// Milliseconds, used both as the timer period and as the minimum gap between two warnings.
        /// </summary>
        public int WarningInterval   { get; set; } = 180000;

        private bool _warningMaster;
        private bool _warningSlave;
        private Timer _warningTimer;
        private DateTime _lastShownTime = DateTime.MinValue;
        public event DelegateBatterLevelWarning BatteryLevelWarning;
        
        public BatteryUnderloadWatcher(BatteryInfoItem batteryInfoItem, ConnectionConfigurationItem configuration)
        {
            _batteryInfoItem = batteryInfoItem;
            _configuration = configuration;
            _batteryInfoItem.BatteryLevelChangedEvent += _batteryInfoItem_BatteryLevelChangedEvent;
        }

        /// <summary>
        /// Builds a new timer from the current WarningInterval but leaves it stopped;
        /// StartTimerOnWarning starts it after a warning is raised.
        /// </summary>
        public void Start()
        {
            Stop();
            if (_warningTimer != null)
                _warningTimer.Elapsed -= _warningTimer_Elapsed;

            _warningTimer = new Timer(WarningInterval);
            _warningTimer.Elapsed += _warningTimer_Elapsed;
        }

        public void Stop()
        {
            _warningTimer?.Stop();
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so BatteryLevelWarning
        /// subscribers may be called off the UI thread.
        /// </summary>
        private void _warningTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            ShowWarning();
        }

        private void ShowWarning()
        {
            if (!_warningSlave && !_warningMaster)
                return;

            if ((DateTime.Now - _lastShownTime).TotalMilliseconds > WarningInterval)
            {
                // Stopping before raising and restarting afterwards makes the next tick fall a
                // full interval after this warning.
                _warningTimer?.Stop();
                BatteryLevelWarning?.Invoke(_warningMaster, _warningSlave);
                _lastShownTime = DateTime.Now;
                StartTimerOnWarning();
            }
        }

        protected bool _isMasterExists
        {
            get
            {
                return _configuration.DeviceMaster != null && _configuration.IsConnectedMaster;
            }
        }

        protected bool _isSlaveExists
        {
            get
            {
                return _configuration.DeviceSlave != null && _configuration.IsConnectedSlave;
            }
        }

        /// <summary>
        /// Both flags are cleared first, so a device that disconnects, starts charging or reports
        /// no level stops warning. When CriticalLevel is 10, a non-charging master at 7 percent
        /// sets _warningMaster.
        /// </summary>
        private void _batteryInfoItem_BatteryLevelChangedEvent()
        {
            _warningMaster = false;
            _warningSlave = false;

            if (_isMasterExists && !_batteryInfoItem.IsChargingMaster)
            {
                var levelMaster = _batteryInfoItem.LevelMaster_pc;
                if (levelMaster != null)
                    _warningMaster = levelMaster < CriticalLevel;
            }

            if (_isSlaveExists && !_batteryInfoItem.IsChargingSlave)
            {
                var levelSlave = _batteryInfoItem.LevelSlave_pc;
                if (levelSlave != null)
                    _warningSlave = levelSlave < CriticalLevel;
            }

            ShowWarning();
        }

        private void StartTimerOnWarning()
        {
            if (_warningSlave || _warningMaster)
                _warningTimer?.Start();
            else
                _warningTimer?.Stop();
        }

        public void Dispose()
        {
            Stop();
            if (_warningTimer != null)
            {
                _warningTimer.Dispose();
                _warningTimer = null;
            }
        }
    }
}
