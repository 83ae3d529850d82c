/*
 * Turns raw status reports from two battery units, master and slave, into levels, time left,
 * charging state, wear, temperature text and per-pack errors for display, where each unit reports
 * a left and a right pack. Callers hand a new BatteryInfo to SetNewMasterInfo or SetNewSlaveInfo,
 * or clear one unit with a Reset method. The item stores the info in its nested BatteryCalculator
 * and recomputes every value from whichever infos are present. It then raises UpdateEvent each
 * time, and raises the level and adapter events only when those values moved. A one-shot 30-second
 * timer per unit clears that unit's IsTimeValid flag after each adapter change and sets it again
 * when it fires.
 */
using CommunicationShared;
using System;
using System.Timers;

namespace MiraNeoParameters {
    public class BatteryInfoItem {
        /// <summary>
        /// Holds all derived state; every public property reads from it, and within this class only
        /// the Set and Reset methods change it.
        /// </summary>
        protected BatteryCalculator _calculator;

        /// <summary>
        /// Raised when the combined Level_pc differs after a recompute, and unconditionally on
        /// reset.
        /// </summary>
        public event Action BatteryLevelChangedEvent;
        /// <summary>
        /// Raised when the updated unit's adapter flag or charge-done flag toggles, and
        /// unconditionally on reset.
        /// </summary>
        public event Action AdapterChangedEvent;
        /// <summary>
        /// Raised after every recompute, before the other two events.
        /// </summary>
        public event Action UpdateEvent;

        /// <summary>
        /// False from an adapter change on the master until its 30-second timer fires; true while
        /// no master info is held.
        /// </summary>
        public bool IsTimeValidMaster {
            get { return _calculator.IsTimeValidMaster; }
        }
        /// <summary>
        /// Same rule as IsTimeValidMaster, for the slave unit and its own timer.
        /// </summary>
        public bool IsTimeValidSlave {
            get { return _calculator.IsTimeValidSlave; }
        }

        /// <summary>
        /// Combined level: the lower of the two units when both are present, otherwise the present
        /// unit's level, and 0 when neither is.
        /// </summary>
        public int Level_pc {
            get { return _calculator.Level_pc; }
        }
        /// <summary>
        /// Null when no master info is held, so callers can tell a missing unit from an empty one.
        /// </summary>
        public int? LevelMaster_pc {
            get { return _calculator.LevelMaster_pc; }
        }
        public int? LevelSlave_pc {
            get { return _calculator.LevelSlave_pc; }
        }
        /// <summary>
        /// The lower of the two units' estimates; a unit that is not discharging reports
        /// int.MaxValue, so it never wins the minimum over one that is.
        /// </summary>
        public int TimeLeft_min {
            get { return _calculator.TimeLeft_min; }
        }
        /// <summary>
        /// 0 when no master info is held, int.MaxValue when the master is present but not
        /// discharging.
        /// </summary>
        public int TimeLeftMaster_min {
            get { return _calculator.TimeLeftMaster_min; }
        }
        public int TimeLeftSlave_min {
            get { return _calculator.TimeLeftSlave_min; }
        }

        /// <summary>
        /// True if either unit has its adapter connected and has not reported charge done.
        /// </summary>
        public bool IsCharging {
            get { return _calculator.ChargingMaster || _calculator.ChargingSlave; }
        }
        public bool IsChargingMaster {
            get { return _calculator.ChargingMaster; }
        }
        public bool IsChargingSlave {
            get { return _calculator.ChargingSlave; }
        }
        /// <summary>
        /// True if either unit reports an adapter, whether or not charging has finished.
        /// </summary>
        public bool IsAdapterConnected {
            get { return _calculator.AdapterConnectedMaster || _calculator.AdapterConnectedSlave; }
        }
        /// <summary>
        /// With both adapters connected this is the longer of the two units' times; otherwise it is
        /// the connected unit's time, or 0.
        /// </summary>
        public int ChargingTime_min {
            get { return _calculator.ChargingTime_min; }
        }
        public int ChargingTimeMaster_min {
            get { return _calculator.ChargingTimeMaster_min; }
        }
        public int ChargingTimeSlave_min {
            get { return _calculator.ChargingTimeSlave_min; }
        }

        /// <summary>
        /// Charge capacity as a percentage of design capacity, summed over the unit's valid packs;
        /// 0 for an absent unit.
        /// </summary>
        public int WearLevelMaster_pc {
            get { return _calculator.WearLevelMaster_pc; }
        }
        public int WearLevelSlave_pc {
            get { return _calculator.WearLevelSlave_pc; }
        }

        /// <summary>
        /// Holds one unit's text alone, both units' texts prefixed with MASTER and SLAVE, or an
        /// empty string once Calculate runs with neither unit present.
        /// </summary>
        public string TemperatureString {
            get { return _calculator.Temperature_str; }
        }

        /// <summary>
        /// Each of the four error properties is None for a unit with no info.
        /// </summary>
        public BatteryCalculator.ErrorEnum ErrorMasterLeft {
            get { return _calculator.ErrorMasterLeft; }
        }
        public BatteryCalculator.ErrorEnum ErrorMasterRight {
            get { return _calculator.ErrorMasterRight; }
        }
        public BatteryCalculator.ErrorEnum ErrorSlaveLeft {
            get { return _calculator.ErrorSlaveLeft; }
        }
        public BatteryCalculator.ErrorEnum ErrorSlaveRight {
            get { return _calculator.ErrorSlaveRight; }
        }

        /// <summary>
        /// True if any of the four packs has a condition; Calculate forces the sides without info
        /// to None, so a missing unit never counts as an error here.
        /// </summary>
        public bool IsError {
            get { return (_calculator.ErrorMasterLeft != BatteryCalculator.ErrorEnum.None) ||
                        (_calculator.ErrorMasterRight != BatteryCalculator.ErrorEnum.None) ||
                        (_calculator.ErrorSlaveLeft != BatteryCalculator.ErrorEnum.None) ||
                        (_calculator.ErrorSlaveRight != BatteryCalculator.ErrorEnum.None); }
        }

        /// <summary>
        /// Calculate is not run here, so until the first Set or Reset call every value holds its
        /// type default (false, 0 or null).
        /// </summary>
        public BatteryInfoItem() {
            _calculator = new BatteryCalculator();
        }

        /// <summary>
        /// Drops the master info and recomputes; all three events fire because no old values are
        /// captured for comparison. If slave info is also absent, every value returns to zero and
        /// both time-valid flags become true.
        /// </summary>
        public void ResetMaster() {
            _calculator.MasterInfo = null;
            _calculator.Calculate();

            UpdateEvent?.Invoke();
            BatteryLevelChangedEvent?.Invoke();
            AdapterChangedEvent?.Invoke();
        }
        public void ResetSlave() {
            _calculator.SlaveInfo = null;
            _calculator.Calculate();

            UpdateEvent?.Invoke();
            BatteryLevelChangedEvent?.Invoke();
            AdapterChangedEvent?.Invoke();
        }

        /// <summary>
        /// Snapshots the level, adapter and charge-done values before Calculate overwrites them, so
        /// the events below fire only on change. The level is the combined value, so new master
        /// data can leave it unchanged when the slave is lower.
        /// </summary>
        public void SetNewMasterInfo(BatteryInfo bi) {
            int oldLevel = _calculator.Level_pc;
            bool oldAdapterConnected = _calculator.AdapterConnectedMaster;
            bool oldChargingDone = _calculator.ChargingDoneMaster;

            _calculator.MasterInfo = bi;
            _calculator.Calculate();

            UpdateEvent?.Invoke();
            if (_calculator.Level_pc != oldLevel) {
                BatteryLevelChangedEvent?.Invoke();
            }
            // A move from charging to charge-done while the adapter stays in also counts as an
            // adapter change.
            if (_calculator.AdapterConnectedMaster != oldAdapterConnected ||
                    _calculator.ChargingDoneMaster != oldChargingDone) {
                AdapterChangedEvent?.Invoke();
            }
        }
        /// <summary>
        /// Mirror of SetNewMasterInfo for the slave unit, comparing the slave's adapter and
        /// charge-done flags.
        /// </summary>
        public void SetNewSlaveInfo(BatteryInfo bi) {
            int oldLevel = _calculator.Level_pc;
            bool oldAdapterConnected = _calculator.AdapterConnectedSlave;
            bool oldChargingDone = _calculator.ChargingDoneSlave;

            _calculator.SlaveInfo = bi;
            _calculator.Calculate();

            UpdateEvent?.Invoke();
            if (_calculator.Level_pc != oldLevel) {
                BatteryLevelChangedEvent?.Invoke();
            }
            if (_calculator.AdapterConnectedSlave != oldAdapterConnected ||
                    _calculator.ChargingDoneSlave != oldChargingDone) {
                AdapterChangedEvent?.Invoke();
            }
        }

        /// <summary>
        /// Holds the current master and slave infos plus every derived value. Setting MasterInfo or
        /// SlaveInfo alone changes none of the outputs until Calculate is called.
        /// </summary>
        public class BatteryCalculator {
            /// <summary>
            /// One-shot timers, one per unit, that end the invalid-time window after an adapter
            /// change.
            /// </summary>
            protected Timer _timerMaster;
            protected Timer _timerSlave;

            public BatteryInfo MasterInfo { get; set; }
            public BatteryInfo SlaveInfo { get; set; }
            /// <summary>
            /// Cleared by Calculate when a unit's adapter state flips, and set true by the timer's
            /// Elapsed handler, which System.Timers.Timer raises on a thread-pool thread.
            /// </summary>
            public bool IsTimeValidMaster { get; set; }
            public bool IsTimeValidSlave { get; set; }

            public ErrorEnum ErrorMasterLeft { get; set; }
            public ErrorEnum ErrorMasterRight { get; set; }
            public ErrorEnum ErrorSlaveLeft { get; set; }
            public ErrorEnum ErrorSlaveRight { get; set; }

            public int? LevelMaster_pc { get; set; }
            public int? LevelSlave_pc { get; set; }
            public int Level_pc { get; set; }
            public int TimeLeftMaster_min { get; set; }
            public int TimeLeftSlave_min { get; set; }
            public int TimeLeft_min { get; set; }

            public bool AdapterConnectedMaster { get; set; }
            public bool AdapterConnectedSlave { get; set; }
            public bool ChargingDoneMaster { get; set; }
            public bool ChargingDoneSlave { get; set; }
            /// <summary>
            /// With no master info both inputs are false, so this is false.
            /// </summary>
            public bool ChargingMaster {
                get { return (AdapterConnectedMaster && !ChargingDoneMaster); }
            }
            public bool ChargingSlave {
                get { return (AdapterConnectedSlave && !ChargingDoneSlave); }
            }
            public int ChargingTimeMaster_min { get; set; }
            public int ChargingTimeSlave_min { get; set; }
            public int ChargingTime_min { get; set; }

            public int WearLevelMaster_pc { get; set; }
            public int WearLevelSlave_pc { get; set; }

            public string Temperature_str { get; set; }

            public BatteryCalculator() {
                MasterInfo = null;
                SlaveInfo = null;
                // 30000 ms with AutoReset off, so each Start produces a single Elapsed about 30
                // seconds later.
                _timerMaster = new Timer(30000) { AutoReset = false };
                _timerSlave = new Timer(30000) { AutoReset = false };
                _timerMaster.Elapsed += TimerMaster_Elapsed;
                _timerSlave.Elapsed += TimerSlave_Elapsed;
            }

            private void TimerMaster_Elapsed(object sender, ElapsedEventArgs e) {
                IsTimeValidMaster = true;
            }

            private void TimerSlave_Elapsed(object sender, ElapsedEventArgs e) {
                IsTimeValidSlave = true;
            }

            /// <summary>
            /// Chooses one of four paths by which infos are present: neither, slave only, master
            /// only, or both. Each path writes every output property. The only values carried over
            /// from the previous call are the AdapterConnected flags, which the adapter comparisons
            /// read before they are overwritten.
            /// </summary>
            public void Calculate() {
                // With no info, every value is reset, both time flags are valid and both timers
                // are stopped.
                if (MasterInfo == null && SlaveInfo == null) {
                    IsTimeValidMaster = true;
                    IsTimeValidSlave = true;
                    _timerMaster.Stop();
                    _timerSlave.Stop();

                    ErrorMasterLeft = ErrorEnum.None;
                    ErrorMasterRight = ErrorEnum.None;
                    ErrorSlaveLeft = ErrorEnum.None;
                    ErrorSlaveRight = ErrorEnum.None;

                    LevelMaster_pc = null;
                    LevelSlave_pc = null;
                    Level_pc = 0;
                    TimeLeftMaster_min = 0;
                    TimeLeftSlave_min = 0;
                    TimeLeft_min = 0;

                    AdapterConnectedMaster = false;
                    AdapterConnectedSlave = false;
                    ChargingDoneMaster = false;
                    ChargingDoneSlave = false;
                    ChargingTimeMaster_min = 0;
                    ChargingTimeSlave_min = 0;
                    ChargingTime_min = 0;

                    WearLevelMaster_pc = 0;
                    WearLevelSlave_pc = 0;
                    Temperature_str = "";
                    return;
                }

                if (MasterInfo == null) {
                    var resultSlave = Calculate(SlaveInfo);

                    // An absent master has no adapter state to settle, so its flag is valid and
                    // its timer is stopped.
                    IsTimeValidMaster = true;
                    _timerMaster.Stop();
                    // Compares against the value from the previous call, which is why this runs
                    // before AdapterConnectedSlave is assigned below; e.g. false before and true
                    // now clears IsTimeValidSlave and starts its timer.
                    if (resultSlave.AdapterConnected != AdapterConnectedSlave) {
                        IsTimeValidSlave = false;
                        _timerSlave.Start();
                    }

                    ErrorMasterLeft = ErrorEnum.None;
                    ErrorMasterRight = ErrorEnum.None;
                    ErrorSlaveLeft = resultSlave.ErrorLeft;
                    ErrorSlaveRight = resultSlave.ErrorRight;

                    LevelMaster_pc = null;
                    LevelSlave_pc = resultSlave.Level_pc;
                    Level_pc = resultSlave.Level_pc;
                    TimeLeftMaster_min = 0;
                    TimeLeftSlave_min = resultSlave.TimeLeft_min;
                    TimeLeft_min = resultSlave.TimeLeft_min;

                    AdapterConnectedMaster = false;
                    AdapterConnectedSlave = resultSlave.AdapterConnected;
                    ChargingDoneMaster = false;
                    ChargingDoneSlave = resultSlave.ChargingDone;
                    ChargingTimeMaster_min = 0;
                    ChargingTimeSlave_min = resultSlave.ChargingTime_min;
                    ChargingTime_min = resultSlave.ChargingTime_min;

                    WearLevelMaster_pc = 0;
                    WearLevelSlave_pc = resultSlave.WearLevel_pc;
                    Temperature_str = resultSlave.Temperature_str;
                    return;
                }
                if (SlaveInfo == null) {
                    var resultMaster = Calculate(MasterInfo);

                    // An absent slave likewise gets a valid flag and a stopped timer.
                    IsTimeValidSlave = true;
                    _timerSlave.Stop();
                    // Same ordering rule as the slave-only path: the old AdapterConnectedMaster is
                    // read before it is reassigned below.
                    if (resultMaster.AdapterConnected != AdapterConnectedMaster) {
                        IsTimeValidMaster = false;
                        _timerMaster.Start();
                    }

                    ErrorMasterLeft = resultMaster.ErrorLeft;
                    ErrorMasterRight = resultMaster.ErrorRight;
                    ErrorSlaveLeft = ErrorEnum.None;
                    ErrorSlaveRight = ErrorEnum.None;

                    LevelMaster_pc = resultMaster.Level_pc;
                    LevelSlave_pc = null;
                    Level_pc = resultMaster.Level_pc;
                    TimeLeftMaster_min = resultMaster.TimeLeft_min;
                    TimeLeftSlave_min = 0;
                    TimeLeft_min = resultMaster.TimeLeft_min;

                    AdapterConnectedMaster = resultMaster.AdapterConnected;
                    AdapterConnectedSlave = false;
                    ChargingDoneMaster = resultMaster.ChargingDone;
                    ChargingDoneSlave = false;
                    ChargingTimeMaster_min = resultMaster.ChargingTime_min;
                    ChargingTimeSlave_min = 0;
                    ChargingTime_min = resultMaster.ChargingTime_min;

                    WearLevelMaster_pc = resultMaster.WearLevel_pc;
                    WearLevelSlave_pc = 0;
                    Temperature_str = resultMaster.Temperature_str;
                    return;
                }
                var resultMasterBoth = Calculate(MasterInfo);
                var resultSlaveBoth = Calculate(SlaveInfo);

                // Each unit's adapter comparison runs independently, so both timers can be running
                // at once.
                if (resultMasterBoth.AdapterConnected != AdapterConnectedMaster) {
                    IsTimeValidMaster = false;
                    _timerMaster.Start();
                }
                if (resultSlaveBoth.AdapterConnected != AdapterConnectedSlave) {
                    IsTimeValidSlave = false;
                    _timerSlave.Start();
                }

                ErrorMasterLeft = resultMasterBoth.ErrorLeft;
                ErrorMasterRight = resultMasterBoth.ErrorRight;
                ErrorSlaveLeft = resultSlaveBoth.ErrorLeft;
                ErrorSlaveRight = resultSlaveBoth.ErrorRight;

                LevelMaster_pc = resultMasterBoth.Level_pc;
                LevelSlave_pc = resultSlaveBoth.Level_pc;
                // E.g. master 80 and slave 45 give 45.
                Level_pc = Math.Min(resultMasterBoth.Level_pc, resultSlaveBoth.Level_pc);
                TimeLeftMaster_min = resultMasterBoth.TimeLeft_min;
                TimeLeftSlave_min = resultSlaveBoth.TimeLeft_min;
                // E.g. a master that is not discharging (int.MaxValue) and a slave at 90 give 90.
                TimeLeft_min = Math.Min(resultMasterBoth.TimeLeft_min, resultSlaveBoth.TimeLeft_min);

                AdapterConnectedMaster = resultMasterBoth.AdapterConnected;
                AdapterConnectedSlave = resultSlaveBoth.AdapterConnected;
                ChargingDoneMaster = resultMasterBoth.ChargingDone;
                ChargingDoneSlave = resultSlaveBoth.ChargingDone;
                ChargingTimeMaster_min = resultMasterBoth.ChargingTime_min;
                ChargingTimeSlave_min = resultSlaveBoth.ChargingTime_min;
                // Starts at 0 so that with no adapter on either unit the combined time is 0; e.g.
                // both connected at 40 and 25 give 40, and only the slave connected at 25 gives
                // 25.
                ChargingTime_min = 0;
                if (AdapterConnectedMaster && AdapterConnectedSlave) {
                    ChargingTime_min = Math.Max(ChargingTimeMaster_min, ChargingTimeSlave_min);
                } else if (AdapterConnectedMaster) {
                    ChargingTime_min = ChargingTimeMaster_min;
                } else if (AdapterConnectedSlave) {
                    ChargingTime_min = ChargingTimeSlave_min;
                }

                WearLevelMaster_pc = resultMasterBoth.WearLevel_pc;
                WearLevelSlave_pc = resultSlaveBoth.WearLevel_pc;
                // Joins both units' texts into one string, each keeping its own left and right
                // values.
                Temperature_str = "MASTER: " + resultMasterBoth.Temperature_str + "; SLAVE: " + resultSlaveBoth.Temperature_str;
            }

            /// <summary>
            /// Reduces one unit's report, with its left and right packs, to a BatteryResult. A pack
            /// is valid when its detected bit is set and its error bit is clear; only valid packs
            /// feed level, current, capacities, adapter, charge-done and temperature, and with no
            /// valid pack these come out as 0 or false. The parameterless Calculate only calls it
            /// with a non-null info.
            /// </summary>
            protected BatteryResult Calculate(BatteryInfo bi) {
                // Bits 8 to 11 of Status describe the left pack and bits 12 to 15 the right, as
                // the constants below lay out.
                int Status = bi.Status;
                bool AccumLeftDetected = (Status & STATUS_ACCUM_LEFT_DETECTED) == STATUS_ACCUM_LEFT_DETECTED;
                bool AccumLeftError = (Status & STATUS_ACCUM_LEFT_ERROR) == STATUS_ACCUM_LEFT_ERROR;
                bool AccumLeftWarning = (Status & STATUS_ACCUM_LEFT_WARNING) == STATUS_ACCUM_LEFT_WARNING;
                bool AccumLeftSafety = (Status & STATUS_ACCUM_LEFT_SAFETY) == STATUS_ACCUM_LEFT_SAFETY;
                bool AccumRightDetected = (Status & STATUS_ACCUM_RIGHT_DETECTED) == STATUS_ACCUM_RIGHT_DETECTED;
                bool AccumRightError = (Status & STATUS_ACCUM_RIGHT_ERROR) == STATUS_ACCUM_RIGHT_ERROR;
                bool AccumRightWarning = (Status & STATUS_ACCUM_RIGHT_WARNING) == STATUS_ACCUM_RIGHT_WARNING;
                bool AccumRightSafety = (Status & STATUS_ACCUM_RIGHT_SAFETY) == STATUS_ACCUM_RIGHT_SAFETY;

                // The first matching flag wins, in this order: not detected, cell error, warning,
                // safety; e.g. a pack with both warning and safety bits reports only the warning.
                ErrorEnum errorLeft = ErrorEnum.None;
                if (!AccumLeftDetected) {
                    errorLeft = ErrorEnum.NotFound;
                } else if (AccumLeftError) {
                    errorLeft = ErrorEnum.CellError;
                } else if (AccumLeftWarning) {
                    errorLeft = GetWarningError(bi.ConditionLeft);
                } else if (AccumLeftSafety) {
                    errorLeft = GetSafetyError(bi.SafetyLeft);
                }
                ErrorEnum errorRight = ErrorEnum.None;
                if (!AccumRightDetected) {
                    errorRight = ErrorEnum.NotFound;
                } else if (AccumRightError) {
                    errorRight = ErrorEnum.CellError;
                } else if (AccumRightWarning) {
                    errorRight = GetWarningError(bi.ConditionRight);
                } else if (AccumRightSafety) {
                    errorRight = GetSafetyError(bi.SafetyRight);
                }

                // Warning and safety flags do not invalidate a pack, so its readings still count.
                bool validLeft = AccumLeftDetected && !AccumLeftError;
                bool validRight = AccumRightDetected && !AccumRightError;
                int level = ComputeLevel(validLeft, validRight, bi.LevelLeft, bi.LevelRight);
                int current = ComputeCurrent(validLeft, validRight, bi.CurrentLeft, bi.CurrentRight);
                int remainingCapacity = ComputeCapacity(validLeft, validRight, bi.RemainingCapacityLeft, bi.RemainingCapacityRight);

                // Only a negative current yields an estimate; e.g. remaining 3000 and current
                // -1500 give -3000 * 60 / -1500 = 120. Zero or positive current gives
                // int.MaxValue, which also avoids dividing by zero.
                int timeLeft_min = current < 0 ? -remainingCapacity * 60 / current : int.MaxValue;

                int conditionLeft = bi.ConditionLeft;
                int conditionRight = bi.ConditionRight;
                // Bit 3 of each pack's condition word marks the adapter; with two valid packs
                // either one is enough.
                bool isAdapterConnectedLeft = (conditionLeft & CONDITION_IS_POWER_ADAPTER) == CONDITION_IS_POWER_ADAPTER;
                bool isAdapterConnectedRight = (conditionRight & CONDITION_IS_POWER_ADAPTER) == CONDITION_IS_POWER_ADAPTER;
                bool isAdapterConnected = false;
                if (validLeft && validRight) {
                    isAdapterConnected = isAdapterConnectedLeft || isAdapterConnectedRight;
                } else if (validLeft) {
                    isAdapterConnected = isAdapterConnectedLeft;
                } else if (validRight) {
                    isAdapterConnected = isAdapterConnectedRight;
                }
                // Bit 7 marks charge done; with two valid packs both must report it.
                bool isChargeDoneLeft = (conditionLeft & CONDITION_CHARGE_DONE) == CONDITION_CHARGE_DONE;
                bool isChargeDoneRight = (conditionRight & CONDITION_CHARGE_DONE) == CONDITION_CHARGE_DONE;
                bool isChargeDone = false;
                if (validLeft && validRight) {
                    isChargeDone = isChargeDoneLeft && isChargeDoneRight;
                } else if (validLeft) {
                    isChargeDone = isChargeDoneLeft;
                } else if (validRight) {
                    isChargeDone = isChargeDoneRight;
                }
                // Zero unless the adapter is in and charging is unfinished; otherwise the longer
                // of the valid packs' times.
                int chargingTime = !isAdapterConnected || isChargeDone ? 0 : ComputeMax(validLeft, validRight, bi.ChargingTimeLeft, bi.ChargingTimeRight);

                int chargeCapacity = ComputeCapacity(validLeft, validRight, bi.ChargeCapacityLeft, bi.ChargeCapacityRight);
                int designCapacity = ComputeCapacity(validLeft, validRight, bi.DesignCapacityLeft, bi.DesignCapacityRight);
                // Ratio of summed charge capacity to summed design capacity, e.g. 4200 of 5000
                // gives 84; a zero design capacity, as with no valid pack, gives 0.
                int wearLevel = designCapacity != 0 ? 100 * chargeCapacity / designCapacity : 0;

                // Integer arithmetic: a reading of 2982 gives (2982 + 5 - 2732) / 10 = 25; an
                // invalid pack shows 0.
                int temperature_left_centigrades = validLeft ? (bi.TemperatureLeft + 5 - 2732) / 10 : 0;
                int temperature_right_centigrades = validRight ? (bi.TemperatureRight + 5 - 2732) / 10 : 0;
                string temperature_str = string.Format("temp_battery_left_centigrades: {0}, temp_battery_right_centigrades: {1}", temperature_left_centigrades, temperature_right_centigrades);
                return new BatteryResult() {
                    ErrorLeft = errorLeft,
                    ErrorRight = errorRight,
                    Level_pc = level,
                    TimeLeft_min = timeLeft_min,
                    AdapterConnected = isAdapterConnected,
                    ChargingDone = isChargeDone,
                    ChargingTime_min = chargingTime,
                    WearLevel_pc = wearLevel,
                    Temperature_str = temperature_str,
                };
            }

            /// <summary>
            /// Reads the low three bits of the pack's condition word: 0 maps to LowTemperature, 6
            /// to HighTemperature, any other value to UnknownWarning.
            /// </summary>
            protected ErrorEnum GetWarningError(int iCondition) {
                int warning = iCondition & 0x7;
                if (warning == 0) {
                    return ErrorEnum.LowTemperature;
                }
                if (warning == 6) {
                    return ErrorEnum.HighTemperature;
                }
                return ErrorEnum.UnknownWarning;
            }

            /// <summary>
            /// Reads the low two bits of the safety word: 1, 2 and 3 map to Overdischarge,
            /// Overcharge and CellExchange, and 0 falls through to UknonwSafty.
            /// </summary>
            protected ErrorEnum GetSafetyError(int iSafetyStatus) {
                int safety = iSafetyStatus & 0x3;
                if (safety == 1) {
                    return ErrorEnum.Overdischarge;
                }
                if (safety == 2) {
                    return ErrorEnum.Overcharge;
                }
                if (safety == 3) {
                    return ErrorEnum.CellExchange;
                }
                return ErrorEnum.UknonwSafty;
            }

            /// <summary>
            /// Averages two valid levels with integer division, e.g. 80 and 61 give 70, then clamps
            /// the result to 0..100; no valid pack gives 0.
            /// </summary>
            protected int ComputeLevel(bool bLeftValid, bool bRightValid, int iLeftLevel, int iRightLevel) {
                int level = 0;
                if (bLeftValid && bRightValid) {
                    level = (iLeftLevel + iRightLevel) / 2;
                } else if (bLeftValid) {
                    level = iLeftLevel;
                } else if (bRightValid) {
                    level = iRightLevel;
                }
                if (level < 0) {
                    level = 0;
                }
                if (level > 100) {
                    level = 100;
                }
                return level;
            }

            /// <summary>
            /// Sums both valid capacities or takes the single valid one; 0 when neither is valid.
            /// </summary>
            protected int ComputeCapacity(bool bLeftValid, bool bRightValid, int iLeftCapacity, int iRightCapacity) {
                int capacity = 0;
                if (bLeftValid && bRightValid) {
                    capacity = iLeftCapacity + iRightCapacity;
                } else if (bLeftValid) {
                    capacity = iLeftCapacity;
                } else if (bRightValid) {
                    capacity = iRightCapacity;
                }
                return capacity;
            }

            /// <summary>
            /// Sums currents the same way, so a charging pack and a discharging pack can offset
            /// each other, e.g. +500 and -800 give -300.
            /// </summary>
            protected int ComputeCurrent(bool bLeftValid, bool bRightValid, int iLeftCurrent, int iRightCurrent) {
                int current = 0;
                if (bLeftValid && bRightValid) {
                    current = iLeftCurrent + iRightCurrent;
                } else if (bLeftValid) {
                    current = iLeftCurrent;
                } else if (bRightValid) {
                    current = iRightCurrent;
                }
                return current;
            }

            /// <summary>
            /// Takes the larger value when both are valid, else the valid one, else 0.
            /// </summary>
            protected int ComputeMax(bool bLeftValid, bool bRightValid, int iLeftValue, int iRightValue) {
                int max = 0;
                if (bLeftValid && bRightValid) {
                    max = Math.Max(iLeftValue, iRightValue);
                } else if (bLeftValid) {
                    max = iLeftValue;
                } else if (bRightValid) {
                    max = iRightValue;
                }
                return max;
            }

            /// <summary>
            /// Per-unit intermediate result that the parameterless Calculate combines into the
            /// public properties.
            /// </summary>
            protected class BatteryResult {
                public ErrorEnum ErrorLeft;
                public ErrorEnum ErrorRight;
                public int Level_pc; //zbývající kapacita 
                public int TimeLeft_min; //predikovaný zvýbyající čas baterie
                public bool AdapterConnected;
                public bool ChargingDone;
                public int ChargingTime_min; //do plna
                public int WearLevel_pc; //opotřebení baterie vuči originální kapacitě
                public string Temperature_str; //text s teplotou 
            }

            /// <summary>
            /// NotFound and CellError come from status bits, LowTemperature through UnknownWarning
            /// from GetWarningError, and Overdischarge through UknonwSafty from GetSafetyError.
            /// </summary>
            public enum ErrorEnum {
                None = 0,
                NotFound = 1,
                CellError = 2,
                LowTemperature = 3,
                HighTemperature = 4,
                UnknownWarning = 5,
                Overdischarge = 6,
                Overcharge = 7,
                CellExchange = 8,
                UknonwSafty = 9
            }

            /// <summary>
            /// Left pack flags occupy bits 8 to 11 of Status and right pack flags bits 12 to 15, in
            /// the same order: detected, error, warning, safety.
            /// </summary>
            private int STATUS_ACCUM_LEFT_DETECTED = 0b0000_0001_0000_0000;
            private int STATUS_ACCUM_LEFT_ERROR = 0b0000_0010_0000_0000;
            private int STATUS_ACCUM_LEFT_WARNING = 0b0000_0100_0000_0000;
            private int STATUS_ACCUM_LEFT_SAFETY = 0b0000_1000_0000_0000;
            private int STATUS_ACCUM_RIGHT_DETECTED = 0b0001_0000_0000_0000;
            private int STATUS_ACCUM_RIGHT_ERROR = 0b0010_0000_0000_0000;
            private int STATUS_ACCUM_RIGHT_WARNING = 0b0100_0000_0000_0000;
            private int STATUS_ACCUM_RIGHT_SAFETY = 0b1000_0000_0000_0000;

            /// <summary>
            /// Bits tested in each pack's condition word; the low three bits of the same word carry
            /// the warning code.
            /// </summary>
            private int CONDITION_IS_POWER_ADAPTER = 0b00001000;
            private int CONDITION_CHARGE_DONE = 0b1000_0000;
        }
    }
}
