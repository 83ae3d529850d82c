/*
 * Keeps the application's live parameter objects, inherited from ParameterSetExt, in step with two
 * stores: application settings and measurement settings. Init loads both stores, applies the
 * derived view and lock states once, and then subscribes handlers so later parameter changes keep
 * those states current. The _isParametersInternal flag records whether the live measurement values
 * are the user's own set or were overwritten from a loaded shot or map record; the first switch to
 * external saves the own set, and the switch back reloads it. Layered Get/Set methods copy values
 * between parameters and records (base shot, then map, then measurement), and the Get*Parameters
 * methods render the same values as "name : value" text lines. The Map* properties work out
 * overflow, velocity and delay at the map cursor according to the compound mode.
 */
using CommunicationShared;
using MiraNeoParameters;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DataManagement
{
    /// <summary>
    /// Derives from ParameterSetExt, whose parameter members (Language, ArrayMode, MapShots and the
    /// rest) are read and written throughout this class.
    /// </summary>
    public class ParameterConfig : ParameterSetExt
    {
        /// <summary>
        /// Persists the AppParametersConfiguration record; it is created in Init, so Init must run
        /// before any save or load method.
        /// </summary>
        protected ApplicationParametersManager _managerAppParams;
        /// <summary>
        /// Persists the MeasurementConfiguration record, which holds the user's own measurement set
        /// while an external configuration is shown.
        /// </summary>
        protected MeasurementParametersManager _managerMeasurementParams;

        /// <summary>
        /// True while the live measurement values are the user's own set; false after
        /// SetExternalParameters has applied a shot or map record. It starts true, so the first
        /// switch to external saves the own set before overwriting it.
        /// </summary>
        protected bool _isParametersInternal = true;

        /// <summary>
        /// Order matters here: the managers must exist before the loads, and the loads run before
        /// the handlers are attached.
        /// </summary>
        public void Init()
        {
            _managerAppParams = new ApplicationParametersManager();
            _managerMeasurementParams = new MeasurementParametersManager();

            LoadAppParameters();
            LoadMeasurementParameters();

            // The handlers are called once by hand so the slice, lock and subnet states match the
            // values just loaded, before any change event has arrived.
            ShotSingleChangedEvent();
            MapSingleChangedEvent();

            UseComputedVelocity_ParameterChangedEvent();

            AccessPointType_ParameterChangedEvent();

            // Of the application settings, only a change of MainViewMode writes them back to
            // storage from here.
            MainViewMode.ParameterChangedEvent += AppParameters_ParameterChangedEvent;

            // ArrayMode feeds both slice flags; the map flag also depends on the shots, the
            // compound mode and the cursor, because IsMapSingle reads all of them.
            ArrayMode.ParameterChangedEvent += ShotSingleChangedEvent;
            ArrayMode.ParameterChangedEvent += MapSingleChangedEvent;
            MapShots.ParameterChangedEvent += MapSingleChangedEvent;
            MapCompound.ParameterChangedEvent += MapSingleChangedEvent;
            MapCursorPosition.ParameterChangedEvent += MapSingleChangedEvent;

            // Keeps MaterialVelocity and CombinedDelay editable only while computed velocity is
            // off.
            UseComputedVelocity.ParameterChangedEvent += UseComputedVelocity_ParameterChangedEvent;

            AccessPointType.ParameterChangedEvent += AccessPointType_ParameterChangedEvent;
        }

        private void AppParameters_ParameterChangedEvent()
        {
            SaveAppParameters();
        }

        /// <summary>
        /// The shot view and its rendering type are sliced together exactly when the array is
        /// LINEAR; MATRIX clears both flags.
        /// </summary>
        private void ShotSingleChangedEvent() =>
            BscanVolumeView.IsSlice = BscanRenderingType.IsSlice = ArrayMode.Mode == ArrayModeEnum.LINEAR;

        /// <summary>
        /// Gives the map view and the map rendering type the same slice flag, taken from
        /// IsMapSingle.
        /// </summary>
        private void MapSingleChangedEvent() =>
            MapVolumeView.IsSlice = MapRenderingType.IsSlice = IsMapSingle();

        /// <summary>
        /// When computed velocity is on, the manual velocity and combined delay are frozen and
        /// CombinedDelay is told to compute its value; turning it off reverses all three.
        /// </summary>
        private void UseComputedVelocity_ParameterChangedEvent()
        {
            MaterialVelocity.IsChangable = !UseComputedVelocity.State;
            CombinedDelay.IsChangable = !UseComputedVelocity.State;

            CombinedDelay.Compute = UseComputedVelocity.State;
        }

        /// <summary>
        /// The subnet can be edited only for the WIFI access point type; any other type locks it.
        /// </summary>
        private void AccessPointType_ParameterChangedEvent()
        {
            AccessPointSubnet.IsChangable = AccessPointType.APType == AccessPointTypeEnum.WIFI;
        }

        /// <summary>
        /// Takes a snapshot of every application setting into one record. Enums are stored as ints,
        /// and the master and slave devices are stored as space-separated text that
        /// LoadAppParameters parses back.
        /// </summary>
        public void SaveAppParameters()
        {
            // Joins IP, MAC and SN with single spaces; a null device becomes an empty string,
            // which the loader turns back into null.
            string DeviceDescriptionString(DeviceDescription device)
            {
                if (device == null)
                    return "";

                return String.Format("{0} {1} {2}", device.IP, device.MAC, device.SN);
            }

            // The crack mode is never restored on start. It is saved as plain BSCAN, so the next
            // start opens in the shot view.
            var main_state = MainViewMode.Mode;
            if (main_state == MainViewModeEnum.CRACK)
                main_state = MainViewModeEnum.BSCAN;
            if (main_state == MainViewModeEnum.CRACK)
                main_state = MainViewModeEnum.BSCAN;

            // PulseRepetitionRate.Rate is written as read, while LoadAppParameters passes
            // ascan_repetition * 100 to SetNewValue, so the two directions use different scales.
            var config = new AppParametersConfiguration()
            {
                language = (int)Language.Language,
                measure_units = (int)MeasureUnit.MeasureUnit,

                main_state = (int)main_state,
                ascan_view = (int)AscanView.AscanView,
                tgc_visibility = AscanTGCVisibility.State,
                axis_position = (int)AxisPosition.Position,
                cursor_type = (int)CursorType.CursorType,
                farm_visibility = FarmSwitcher.State,

                ascan_representatin = (int)AscanRepresentation.Representation,
                ascan_algorthm = (int)AscanAlgorithm.Algorithm,

                ascan_range = AscanInitRange.Range,
                ascan_repetition = PulseRepetitionRate.Rate,

                metrology_algorithm = (int)MetrologyAlgorithm.Algorithm,

                map_size_x = MapSizeX.Size,
                map_size_y = MapSizeY.Size,
                map_direction = (int)MapDirection.ScanDirection,
                map_compound = (int)MapCompound.Compound,

                laser = Laser.State,
                sound_daq = SoundDaq.State,
                save_screenshot = SaveScreenshot.State,

                data_path = DataFolder.Path,

                access_point_type = (int)AccessPointType.APType,
                access_point_subnet = AccessPointSubnet.Subnet,
                access_point_ssid = SSIDParameters.SSID,
                access_point_password = SSIDParameters.Password,
                is_access_point_turn_on = SSIDParameters.IsAccessPointTurnedOn,

                configuration_type = (int)ConnectionConfiguration.ConfigurationType,
                device_master = DeviceDescriptionString(ConnectionConfiguration.DeviceMaster),
                device_slave = DeviceDescriptionString(ConnectionConfiguration.DeviceSlave)
            };

            // Replaces the stored application settings with this snapshot.
            _managerAppParams.SaveParameters(config);
        }

        public delegate List<DeviceDescription> DelegateRefreshDeviceDescriptions(List<DeviceDescription> deviceDescriptions);
        public event DelegateRefreshDeviceDescriptions RefreshDeviceDescriptions;

        /// <summary>
        /// A null record returns at once and leaves every current value as it is. Otherwise the
        /// stored ints are cast straight back to the enums they were saved from.
        /// </summary>
        public void LoadAppParameters()
        {
            // Reverses DeviceDescriptionString: null or empty text gives null, fewer than three
            // space-separated parts gives null (for example "a b"), and any parts after the third
            // are ignored.
            DeviceDescription DeviceDescriptionFromString(string str)
            {
                if (String.IsNullOrEmpty(str))
                    return null;

                var spl = str.Split(' ');
                if (spl.Length < 3)
                    return null;

                return new DeviceDescription()
                {
                    IP = spl[0],
                    MAC = spl[1],
                    SN = spl[2]
                };
            }

            var config = _managerAppParams.LoadParameters();
            if (config == null)
                return;

            Language.SetNewValue((LanguageEnum)config.language);
            MeasureUnit.SetNewValue((MeasureUnitEnum)config.measure_units);

            MainViewMode.SetNewValue((MainViewModeEnum)config.main_state);
            AscanView.SetNewValue((AscanViewEnum)config.ascan_view);
            AscanTGCVisibility.SetNewValue(config.tgc_visibility);
            AxisPosition.SetNewValue((AxisPositionEnum)config.axis_position);
            CursorType.SetNewValue((CursorTypeEnum)config.cursor_type);
            FarmSwitcher.SetNewValue(config.farm_visibility);

            AscanRepresentation.SetNewValue((AscanRepresentationEnum)config.ascan_representatin);
            AscanAlgorithm.SetNewValue((AscanAlgorithmEnum)config.ascan_algorthm);

            AscanInitRange.SetNewValue(config.ascan_range);
            // Scales the stored rate by 100 and truncates it to int; for example 2.5 is passed on
            // as 250.
            PulseRepetitionRate.SetNewValue((int)(config.ascan_repetition * 100));

            // The metrology algorithm is cast to AscanAlgorithmEnum, the same enum used for the
            // A-scan algorithm above.
            MetrologyAlgorithm.SetNewValue((AscanAlgorithmEnum)config.metrology_algorithm);

            MapSizeX.SetNewValue(config.map_size_x);
            MapSizeY.SetNewValue(config.map_size_y);
            MapDirection.SetNewValue((ScanDirectionEnum)config.map_direction);
            MapCompound.SetNewValue((MapCompoundEnum)config.map_compound);

            Laser.SetNewValue(config.laser);
            SoundDaq.SetNewValue(config.sound_daq);
            SaveScreenshot.SetNewValue(config.save_screenshot);

            DataFolder.SetNewValue(config.data_path);

            AccessPointType.SetNewValue((AccessPointTypeEnum)config.access_point_type);
            AccessPointSubnet.SetNewValue(config.access_point_subnet);
            // The SSID values are assigned directly rather than through SetNewValue.
            SSIDParameters.SSID = config.access_point_ssid;
            SSIDParameters.Password = config.access_point_password;
            SSIDParameters.IsAccessPointTurnedOn = config.is_access_point_turn_on;

            // The configuration type is set before the devices are passed to
            // ConnectionConfiguration.
            ConnectionConfiguration.SetNewConfigurationType((ConfigurationTypeEnum)config.configuration_type);
            var deviceMaster = DeviceDescriptionFromString(config.device_master);
            var deviceSlave = DeviceDescriptionFromString(config.device_slave);
            // The parsed devices themselves serve as the lookup list, so each parsed device is
            // matched by its own SN before the pair is handed to ConnectionConfiguration.
            var deviceDescriptions = new List<DeviceDescription>() { deviceMaster, deviceSlave };
            SetMasterSlaveFromDescriptions(ref deviceMaster, ref deviceSlave, deviceDescriptions);
        }

        /// <summary>
        /// Re-resolves the current master and slave against a fresh list of descriptions. A device
        /// whose SN appears in the list is replaced by that entry, so its IP and MAC are refreshed;
        /// a device with no match is kept as it is.
        /// </summary>
        public void RefreshMasterSlaveFromDescriptions(List<DeviceDescription> descriptions)
        {
            var deviceMaster = ConnectionConfiguration.DeviceMaster;
            var deviceSlave = ConnectionConfiguration.DeviceSlave;
            SetMasterSlaveFromDescriptions(ref deviceMaster, ref deviceSlave, descriptions);
        }

        /// <summary>
        /// Updates the ref arguments in place and always ends by applying them. A null list leaves
        /// both devices unchanged, and a null device stays null. Matching is by SN only, and the
        /// first match wins: a master with SN S1 and a list entry with SN S1 and a new IP gives
        /// that entry as the master.
        /// </summary>
        private void SetMasterSlaveFromDescriptions(ref DeviceDescription deviceMaster, ref DeviceDescription deviceSlave, List<DeviceDescription> descriptions)
        {
            if (descriptions != null)
            {
                // The copy lets the lookup fall back to the original device when no entry has the
                // same SN.
                var master = deviceMaster;
                if (master != null)
                {
                    master = descriptions.FirstOrDefault(d => d.SN == master.SN);
                    if (master != null)
                        deviceMaster = master;
                }

                var slave = deviceSlave;
                if (deviceSlave != null)
                {
                    slave = descriptions.FirstOrDefault(d => d.SN == slave.SN);
                    if (slave != null)
                        deviceSlave = slave;
                }
            }

            // Runs even when the list is null, so the current pair is always pushed to
            // ConnectionConfiguration.
            ConnectionConfiguration.SetNewDevices(deviceMaster, deviceSlave);
        }

        /// <summary>
        /// Returns the live values to the user's own set. It unlocks every time, but reloads the
        /// saved set only when an external record had replaced it, so a repeated call does not
        /// reload anything.
        /// </summary>
        public void SetInternalParameters()
        {
            UnlockParameters();

            // The stored measurement set is the one saved by the first SetExternalParameters call.
            if (!_isParametersInternal)
                LoadMeasurementParameters();

            _isParametersInternal = true;
        }

        /// <summary>
        /// Applies a shot record as the live values and locks the hardware parameters.
        /// </summary>
        public void SetExternalParameters(ShotConfiguration config, bool isCrack)
        {
            // Only the first switch away from the own set saves it. When the values are already
            // external, saving would overwrite the stored own set with loaded values, so this path
            // only releases the lock before the new record is applied.
            if (_isParametersInternal)
                SaveMeasurementParameters();
            else
                UnlockParameters();

            SetShotConfiguration(config, isCrack);

            LockParameters();

            _isParametersInternal = false;
        }

        /// <summary>
        /// Same switching sequence as the shot overload, applying a map record instead.
        /// </summary>
        public void SetExternalParameters(MapConfiguration config)
        {
            if (_isParametersInternal)
                SaveMeasurementParameters();
            else
                UnlockParameters();

            SetMapConfiguration(config);

            LockParameters();

            _isParametersInternal = false;
        }

        public void LockParameters() => SetParametersOffline(true);
        public void UnlockParameters() => SetParametersOffline(false);

        /// <summary>
        /// b = true marks the hardware, array and map geometry parameters offline and false marks
        /// them online.
        /// </summary>
        protected void SetParametersOffline(bool b)
        {
            Amplification.IsOffline = b;

            AnalogGain.IsOffline = b;

            OperatingFrequency.IsOffline = b;
            PeriodCount.IsOffline = b;

            HardwareTGC.IsOffline = b;
            HardwareTGCDelay.IsOffline = b;

            ArrayMode.IsOffline = b;

            LinearAveraging.IsOffline = b;
            EnergyBoosting.IsOffline = b;

            // The software processing parameters ask for confirmation only in CRACK view mode. In
            // any other mode they are forced to false whatever b is. The mode is read at the time
            // of the call, so a later change of view mode does not reapply these flags.
            if (MainViewMode.Mode == MainViewModeEnum.CRACK)
            {
                SoftwareTGC.ConfirmationRequired = b;
                SoftwareTGCDelay.ConfirmationRequired = b;

                FilterBandwidth.ConfirmationRequired = b;
                SWfiltering.ConfirmationRequired = b;

                MaterialVelocity.ConfirmationRequired = b;
                DPYDelay.ConfirmationRequired = b;
                UseComputedVelocity.ConfirmationRequired = b;

                ImageQuality.ConfirmationRequired = b;
                ImageSmoothing.ConfirmationRequired = b;

            }
            else
            {
                SoftwareTGC.ConfirmationRequired = false;
                SoftwareTGCDelay.ConfirmationRequired = false;

                FilterBandwidth.ConfirmationRequired = false;
                SWfiltering.ConfirmationRequired = false;

                MaterialVelocity.ConfirmationRequired = false;
                DPYDelay.ConfirmationRequired = false;
                UseComputedVelocity.ConfirmationRequired = false;

                ImageQuality.ConfirmationRequired = false;
                ImageSmoothing.ConfirmationRequired = false;
            }

            // The map origin and step follow the same offline state as the hardware parameters.
            MapOriginX.IsOffline = b;
            MapOriginY.IsOffline = b;

            MapStepX.IsOffline = b;
            MapStepY.IsOffline = b;
        }

        /// <summary>
        /// Stores the full live measurement set: measurement-only fields plus the base map and shot
        /// fields.
        /// </summary>
        public void SaveMeasurementParameters()
        {
            var config = GetMeasurementConfiguration();

            _managerMeasurementParams.SaveParameters(config);
        }

        /// <summary>
        /// A missing stored record leaves the live values untouched.
        /// </summary>
        public void LoadMeasurementParameters()
        {
            var config = _managerMeasurementParams.LoadParameters();

            if (config != null)
            {
                SetMeasurementConfiguration(config);
            }
        }

        /// <summary>
        /// Fills a caller-supplied record and does nothing for null. Map and measurement records
        /// are filled by passing them here, because they extend BaseShotConfiguration.
        /// </summary>
        protected void GetBaseShotConfiguration(BaseShotConfiguration config, bool isCrack)
        {
            if (config == null)
                return;

            config.configuration_type = (int)ConnectionConfiguration.ConfigurationType;

            config.analog_gain = AnalogGain.Gain;

            config.operating_frequency = OperatingFrequency.Frequency;
            config.period_count = PeriodCount.PeriodCount;

            config.hardware_tgc = HardwareTGC.TGC;
            config.hardware_tgc_delay = HardwareTGCDelay.Delay;

            // In crack mode the array mode is always recorded as MATRIX, whatever the live
            // ArrayMode is.
            config.array_mode = (isCrack) ? (int)ArrayModeEnum.MATRIX : (int)ArrayMode.Mode;

            config.vector_length = VectorLength.VectorLength;

            config.linear_averaging = LinearAveraging.Averaging;
            config.energy_boosting = (int)EnergyBoosting.EBoosting;

            config.software_tgc = SoftwareTGC.TGC;
            config.software_tgc_delay = SoftwareTGCDelay.Delay;

            config.filter_bandwidth = FilterBandwidth.Frequency;
            config.do_sw_compensation = SWfiltering.State;

            config.dpy_delay = DPYDelay.Delay;

            config.material_velocity = MaterialVelocity.Velocity;
            config.use_computed_velocity = UseComputedVelocity.State;

            config.image_quality = (int)ImageQuality.Quality;
            config.image_smoothing = (int)ImageSmoothing.Filter;

            config.matrix_step = (int)MatrixStep.Step;

            config.color_gain = ColorGain.Gain;

            config.zoom_factor = SectorZoom.ZoomFactor;

            config.pan_index = SectorPan.PanIndex;
        }
        /// <summary>
        /// The reverse of GetBaseShotConfiguration and a no-op for null. Several stored values are
        /// scaled before SetNewValue, so the read and write sides use different units.
        /// </summary>
        protected void SetBaseShotConfiguration(BaseShotConfiguration config, bool isCrack)
        {
            if (config == null)
                return;

            ConnectionConfiguration.SetNewConfigurationType((ConfigurationTypeEnum)config.configuration_type);

            AnalogGain.SetNewValue(config.analog_gain);

            OperatingFrequency.SetNewValue(config.operating_frequency);
            // Doubles the stored period count and truncates it; for example 1.5 gives 3.
            PeriodCount.SetNewValue((int)(config.period_count * 2));

            // Multiplies the stored hardware TGC by 500 and truncates it; for example 0.5 gives
            // 250.
            HardwareTGC.SetNewValue((int)(config.hardware_tgc * 500));
            HardwareTGCDelay.SetNewValue(config.hardware_tgc_delay);

            // In crack mode the stored array mode (written as MATRIX) is not applied, and the live
            // ArrayMode is kept.
            if (!isCrack)
                ArrayMode.SetNewValue((ArrayModeEnum)config.array_mode);

            VectorLength.SetNewValue(config.vector_length);

            LinearAveraging.SetNewValue(config.linear_averaging);
            // Energy boosting is applied only when the EBoosting feature is licensed; without it
            // the current value stays.
            if (FeaturesContainer.HasFeature(LicensingEngine.FeatureType.EBoosting))
                EnergyBoosting.SetNewValue((EnergyBoostingEnum)config.energy_boosting);

            // Multiplies by 1000 and truncates; for example 0.5 gives 500.
            SoftwareTGC.SetNewValue((int)(config.software_tgc * 1000));
            SoftwareTGCDelay.SetNewValue(config.software_tgc_delay);

            FilterBandwidth.SetNewValue(config.filter_bandwidth);
            SWfiltering.SetNewValue(config.do_sw_compensation);

            DPYDelay.SetNewValue(config.dpy_delay);

            MaterialVelocity.SetNewValue(config.material_velocity);
            UseComputedVelocity.SetNewValue(config.use_computed_velocity);

            ImageQuality.SetNewValue((ImageQualityEnum)config.image_quality);
            ImageSmoothing.SetNewValue((ImageSmoothingEnum)config.image_smoothing);

            MatrixStep.SetNewValue((MatrixSliceStepEnum)config.matrix_step);

            ColorGain.SetNewValue(config.color_gain);

            SectorZoom.SetNewValue(config.zoom_factor);

            SectorPan.SetNewValue(config.pan_index);
        }

        /// <summary>
        /// Builds human-readable "name : value" lines from the live parameters. Values with a fixed
        /// number of decimals use InvariantCulture, so they always have a '.' separator, while
        /// plain ToString calls follow the current culture.
        /// </summary>
        protected List<string> GetBaseShotParameters(bool isCrack)
        {
            string config = "";
            // The configuration text stays empty when neither type matches. If both checks were
            // true, the 16x4 check runs later and wins.
            if (ConnectionConfiguration.IsType8x4)
                config = "8x4";
            if (ConnectionConfiguration.IsType16x4)
                config = "16x4";

            string array_mode = "";
            switch (ArrayMode.Mode)
            {
                case ArrayModeEnum.LINEAR: array_mode = "linear"; break;
                case ArrayModeEnum.MATRIX: array_mode = "matrix"; break;
            }

            // A linear shot is written as 1 frame with a step of 0.0.
            int frames = 1;
            float frame_step = 0.0f;
            // isCrack forces the multi-frame branch even when ArrayMode is LINEAR.
            if (ArrayMode.Mode == ArrayModeEnum.MATRIX | isCrack)
            {
                frame_step = MatrixStep.Step_mm;
                // Frame count covers 100 mm at the matrix step, counting both ends: a 2.5 mm step
                // gives (int)(100 / 2.5) + 1 = 41 frames.
                frames = (int)(100.0f / frame_step) + 1;
            }

            string image_smoothing = "";
            switch (ImageSmoothing.Filter)
            {
                case ImageSmoothingEnum.OFF: image_smoothing = "off"; break;
                case ImageSmoothingEnum.WEAK: image_smoothing = "weak"; break;
                case ImageSmoothingEnum.MEDIUM: image_smoothing = "medium"; break;
                case ImageSmoothingEnum.STRONG: image_smoothing = "strong"; break;
            }

            string image_quality = "";
            switch (ImageQuality.Quality)
            {
                case ImageQualityEnum.LOW: image_quality = "low"; break;
                case ImageQualityEnum.AVERAGE: image_quality = "average"; break;
                case ImageQualityEnum.HIGH: image_quality = "high"; break;
            }

            // Frame right is the pan window's left edge plus the zoom window width; for example
            // left 10.00 and width 50.00 gives 60.00. Frame top is fixed at 0.00, and frame bottom
            // is the zoom window height.
            return new List<string>()
            {
                "version : 1.5",
                "configuration : " + config,
                "adc frequency [MHz] : " + VectorLength.ADCFrequency_MHz_str,
                "array : " + array_mode,
                "analog gain [dB] : " + AnalogGain.Gain.ToString(),
                "operating frequency [kHz] : " + OperatingFrequency.Frequency.ToString(),
                "period count : " + PeriodCount.PeriodCount.ToString("F1", System.Globalization.CultureInfo.InvariantCulture),
                "hardware tgc [dB/mus] : " + HardwareTGC.TGC.ToString("F3", System.Globalization.CultureInfo.InvariantCulture),
                "hardware tgc delay [mus] : " + HardwareTGCDelay.Delay.ToString(),
                "material velocity [m/s] : " + MaterialVelocity.Velocity.ToString(),
                "dpy delay [mus] : " + DPYDelay.Delay.ToString(),
                "software tgc [dB/mus] : " + (SoftwareTGC.TGC.ToString("F3", System.Globalization.CultureInfo.InvariantCulture)),
                "software tgc delay [mus] : " + SoftwareTGCDelay.Delay.ToString(),
                "filter bandwidth [kHz] : " + FilterBandwidth.Frequency.ToString(),
                "sw compensation : " + (SWfiltering.State ? "true" : "false"),
                "compute velocity : " + (UseComputedVelocity.State ? "true" : "false"),
                "image quality : " + image_quality,
                "image smoothing : " + image_smoothing,
                "color gain [dB] : " + ColorGain.Gain.ToString(),
                "frame width [pt] : " + 928.ToString(),
                "frame height [pt] : " + 416.ToString(),
                "frame count : " + frames.ToString(),
                "frame step [mm] : " + frame_step.ToString("F1", System.Globalization.CultureInfo.InvariantCulture),
                "frame left [mm] : " + SectorPan.WindowLeft_mm.ToString("F2", System.Globalization.CultureInfo.InvariantCulture),
                "frame right [mm] : " + (SectorPan.WindowLeft_mm + SectorZoom.WindowWidth_mm).ToString("F2", System.Globalization.CultureInfo.InvariantCulture),
                "frame top [mm] : 0.00",
                "frame bottom [mm] : " + SectorZoom.WindowHeight_mm.ToString("F2", System.Globalization.CultureInfo.InvariantCulture)
            };
        }

        /// <summary>
        /// Wraps the base shot fields together with the current processing results (overflow,
        /// computed velocity and delay).
        /// </summary>
        public ShotConfiguration GetShotConfiguration(bool isCrack)
        {
            var bc = new BaseShotConfiguration();
            GetBaseShotConfiguration(bc, isCrack);

            var config = new ShotConfiguration()
            {
                config = bc,
                overflow = ProcessingOverflow.Overflow,
                computed_velocity = ProcessingVelocity.Velocity,
                computed_delay = ProcessingDelay.Delay
            };
            return config;
        }

        /// <summary>
        /// config must be non-null; a null inner config only skips the base part, because
        /// SetBaseShotConfiguration returns on null.
        /// </summary>
        public void SetShotConfiguration(ShotConfiguration config, bool isCrack)
        {
            SetBaseShotConfiguration(config.config, isCrack);

            ProcessingOverflow.SetNewValue(config.overflow);
            ProcessingVelocity.SetNewValue(config.computed_velocity);
            ProcessingDelay.SetNewValue(config.computed_delay);
        }

        /// <summary>
        /// Base lines followed by three lines with the processing results.
        /// </summary>
        public string[] GetShotParameters(bool isCrack)
        {
            var config = GetBaseShotParameters(isCrack);

            config.Add("overflow : " + (ProcessingOverflow.Overflow ? "true" : "false"));
            config.Add("computed velocity [m/s] : " + ProcessingVelocity.Velocity);
            config.Add("computed delay [smp] : " + ProcessingDelay.Delay.ToString());

            return config.ToArray();
        }

        /// <summary>
        /// Map records always take the non-crack path, so the live ArrayMode is recorded.
        /// </summary>
        protected void GetBaseMapConfiguration(BaseMapConfiguration config)
        {
            GetBaseShotConfiguration(config, false);

            config.origin_x = MapOriginX.Origin;
            config.origin_y = MapOriginY.Origin;
            config.step_x = MapStepX.Step;
            config.step_y = MapStepY.Step;
        }

        /// <summary>
        /// Null-tolerant: for a null record the base part is skipped and the map falls back to
        /// origin 0 and step 1.
        /// </summary>
        protected void SetBaseMapConfiguration(BaseMapConfiguration config)
        {
            SetBaseShotConfiguration(config, false);

            MapOriginX.SetNewValue(config?.origin_x ?? 0);
            MapOriginY.SetNewValue(config?.origin_y ?? 0);
            MapStepX.SetNewValue(config?.step_x ?? 1);
            MapStepY.SetNewValue(config?.step_y ?? 1);
        }

        /// <summary>
        /// Adds the map geometry to the base lines; these numbers use current-culture formatting.
        /// </summary>
        protected List<string> GetBaseMapParameters()
        {
            var config = GetBaseShotParameters(false);

            config.Add("origin x [mm] : " + MapOriginX.Origin);
            config.Add("origin y [mm] : " + MapOriginY.Origin);
            config.Add("step x [mm] : " + MapStepX.Step);
            config.Add("step y [mm] : " + MapStepY.Step);

            return config;
        }

        /// <summary>
        /// Each shot is keyed by its coordinates, for example x 3, y 4 gives "[3,4]". Two shots
        /// with the same coordinates would make Dictionary.Add throw ArgumentException.
        /// </summary>
        public MapConfiguration GetMapConfiguration()
        {
            var bc = new BaseMapConfiguration();
            GetBaseMapConfiguration(bc);

            Dictionary<string, MapItemConfiguration> items = new Dictionary<string, MapItemConfiguration>();
            foreach(var shot in MapShots.Shots)
                items.Add($"[{shot.x},{shot.y}]", shot);

            var config = new MapConfiguration()
            {
                config = bc,
                items = items
            };
            return config;
        }

        /// <summary>
        /// Only the dictionary values are applied and the coordinate keys are ignored; a null
        /// record or null items passes null to MapShots.
        /// </summary>
        public void SetMapConfiguration(MapConfiguration config)
        {
            SetBaseMapConfiguration(config?.config);

            MapShots.SetNewValue(config?.items?.Values?.ToList());
        }

        /// <summary>
        /// After the base map lines, adds three lines per shot, each prefixed with "(x,y)" in
        /// parentheses rather than the brackets used in the dictionary keys.
        /// </summary>
        public string[] GetMapParameters()
        {
            var config = GetBaseMapParameters();

            foreach (var shot in MapShots.Shots)
            {
                config.Add($"({shot.x},{shot.y})" + " overflow : " + (shot.overflow ? "true" : "false"));
                config.Add($"({shot.x},{shot.y})" + " computed velocity [m/s] : " + shot.computed_velocity);
                config.Add($"({shot.x},{shot.y})" + " computed delay [smp] : " + shot.computed_delay);
            }
            return config.ToArray();
        }

        /// <summary>
        /// Collects the measurement-only values first, then fills the same object's map and shot
        /// fields, since MeasurementConfiguration is passed where a BaseMapConfiguration is
        /// expected.
        /// </summary>
        protected MeasurementConfiguration GetMeasurementConfiguration()
        {
            var config = new MeasurementConfiguration()
            {
                amplification = Amplification.State,
                ascan_averaging = AscanAveraging.Averaging,

                single_8x4_transmitter_column = Single8x4Transmitter.Column,
                single_8x4_transmitter_row = Single8x4Transmitter.Row,
                single_8x4_receiver_column = Single8x4Receiver.Column,
                single_8x4_receiver_row = Single8x4Receiver.Row,

                quadro_8x4_transmitter = Quadro8x4Transmitter.Sensor,

                pair_8x4_sensor_column = Pair8x4Sensor.Column,
                pair_8x4_sensor_row = Pair8x4Sensor.Row,

                single_16x4_transmitter_column = Single16x4Transmitter.Column,
                single_16x4_transmitter_row = Single16x4Transmitter.Row,
                single_16x4_receiver_column = Single16x4Receiver.Column,
                single_16x4_receiver_row = Single16x4Receiver.Row,

                quadro_16x4_transmitter = Quadro16x4Transmitter.Sensor,

                gate_first_from = AscanGateFirst.From_mcs,
                gate_first_to = AscanGateFirst.To_mcs,
                gate_first_level = AscanGateFirst.Level_pc,

                gate_second_from = AscanGateSecond.From_mcs,
                gate_second_to = AscanGateSecond.To_mcs,
                gate_second_level = AscanGateSecond.Level_pc,

                metrology_window_begin = MetrologyWindowBegin.Time,
                metrology_window_length = MetrologyWindowLength.Time,
            };

            GetBaseMapConfiguration(config);

            return config;
        }

        /// <summary>
        /// Applies the map and shot layer first, then the measurement-only fields.
        /// </summary>
        protected void SetMeasurementConfiguration(MeasurementConfiguration config)
        {
            SetBaseMapConfiguration(config);

            Amplification.SetNewValue(config.amplification);
            AscanAveraging.SetNewValue(config.ascan_averaging);

            Single8x4Transmitter.SetNewValue(config.single_8x4_transmitter_column, config.single_8x4_transmitter_row);
            Single8x4Receiver.SetNewValue(config.single_8x4_receiver_column, config.single_8x4_receiver_row);
            Quadro8x4Transmitter.SetNewValue(config.quadro_8x4_transmitter);
            Pair8x4Sensor.SetNewValue(config.pair_8x4_sensor_column, config.pair_8x4_sensor_row);

            Single16x4Transmitter.SetNewValue(config.single_16x4_transmitter_column, config.single_16x4_transmitter_row);
            Single16x4Receiver.SetNewValue(config.single_16x4_receiver_column, config.single_16x4_receiver_row);
            Quadro16x4Transmitter.SetNewValue(config.quadro_16x4_transmitter);

            AscanGateFirst.SetNewValue(config.gate_first_from, config.gate_first_to, config.gate_first_level);
            AscanGateSecond.SetNewValue(config.gate_second_from, config.gate_second_to, config.gate_second_level);

            MetrologyWindowBegin.SetNewValue(config.metrology_window_begin);
            MetrologyWindowLength.SetNewValue(config.metrology_window_length);
        }

        /// <summary>
        /// Resets the shot-level parameters to their defaults.
        /// </summary>
        public void SetShotDefaultParameters()
        {
            VectorLength.SetDefaultValue();
            Amplification.SetDefaultValue();
            AnalogGain.SetDefaultValue();
            HardwareTGC.SetDefaultValue();
            HardwareTGCDelay.SetDefaultValue();
            OperatingFrequency.SetDefaultValue();
            PeriodCount.SetDefaultValue();
            ArrayMode.SetDefaultValue();
            LinearAveraging.SetDefaultValue();
            EnergyBoosting.SetDefaultValue();
            SoftwareTGC.SetDefaultValue();
            SoftwareTGCDelay.SetDefaultValue();
            SWfiltering.SetDefaultValue();
            UseComputedVelocity.SetDefaultValue();
            MaterialVelocity.SetDefaultValue();
            DPYDelay.SetDefaultValue();
            FilterBandwidth.SetDefaultValue();
            ImageQuality.SetDefaultValue();
            ImageSmoothing.SetDefaultValue();
            MatrixStep.SetDefaultValue();
            SectorZoom.SetDefaultValue();
            SectorPan.SetDefaultValue();
        }
        /// <summary>
        /// Shot defaults followed by the map geometry defaults.
        /// </summary>
        public void SetMapDefaultParameters()
        {
            SetShotDefaultParameters();

            MapOriginX.SetDefaultValue();
            MapOriginY.SetDefaultValue();
            MapStepX.SetDefaultValue();
            MapStepY.SetDefaultValue();
        }

        /// <summary>
        /// Runs only while an external record is shown. It copies the live shot fields into the
        /// stored own set and saves it, so the external settings become the user's set when
        /// SetInternalParameters reloads. Measurement-only and map fields keep their stored values.
        /// </summary>
        public void CloneShotParameters(bool isCrack)
        {
            if (_isParametersInternal)
                return;

            // The stored record is edited field by field, so the fields not copied below are kept.
            var config = _managerMeasurementParams.LoadParameters();

            // The fields below match those written by GetBaseShotConfiguration, crack rule for the
            // array mode included.
            config.configuration_type = (int)ConnectionConfiguration.ConfigurationType;

            config.analog_gain = AnalogGain.Gain;

            config.operating_frequency = OperatingFrequency.Frequency;
            config.period_count = PeriodCount.PeriodCount;

            config.hardware_tgc = HardwareTGC.TGC;
            config.hardware_tgc_delay = HardwareTGCDelay.Delay;

            config.array_mode = (isCrack) ? (int)ArrayModeEnum.MATRIX : (int)ArrayMode.Mode;

            config.vector_length = VectorLength.VectorLength;

            config.linear_averaging = LinearAveraging.Averaging;
            config.energy_boosting = (int)EnergyBoosting.EBoosting;

            config.software_tgc = SoftwareTGC.TGC;
            config.software_tgc_delay = SoftwareTGCDelay.Delay;

            config.filter_bandwidth = FilterBandwidth.Frequency;
            config.do_sw_compensation = SWfiltering.State;

            config.dpy_delay = DPYDelay.Delay;

            config.material_velocity = MaterialVelocity.Velocity;
            config.use_computed_velocity = UseComputedVelocity.State;

            config.image_quality = (int)ImageQuality.Quality;
            config.image_smoothing = (int)ImageSmoothing.Filter;

            config.matrix_step = (int)MatrixStep.Step;

            config.color_gain = ColorGain.Gain;

            config.zoom_factor = SectorZoom.ZoomFactor;

            config.pan_index = SectorPan.PanIndex;

            _managerMeasurementParams.SaveParameters(config);
        }

        /// <summary>
        /// Like CloneShotParameters, but it also copies the map origin and step.
        /// </summary>
        public void CloneMapParameters()
        {
            if (_isParametersInternal)
                return;

            var config = _managerMeasurementParams.LoadParameters();

            config.configuration_type = (int)ConnectionConfiguration.ConfigurationType;

            config.analog_gain = AnalogGain.Gain;

            config.operating_frequency = OperatingFrequency.Frequency;
            config.period_count = PeriodCount.PeriodCount;

            config.hardware_tgc = HardwareTGC.TGC;
            config.hardware_tgc_delay = HardwareTGCDelay.Delay;

            // No crack case here: the live ArrayMode is stored as it is.
            config.array_mode = (int)ArrayMode.Mode;

            config.vector_length = VectorLength.VectorLength;

            config.linear_averaging = LinearAveraging.Averaging;
            config.energy_boosting = (int)EnergyBoosting.EBoosting;

            config.software_tgc = SoftwareTGC.TGC;
            config.software_tgc_delay = SoftwareTGCDelay.Delay;

            config.filter_bandwidth = FilterBandwidth.Frequency;
            config.do_sw_compensation = SWfiltering.State;

            config.dpy_delay = DPYDelay.Delay;

            config.material_velocity = MaterialVelocity.Velocity;
            config.use_computed_velocity = UseComputedVelocity.State;

            config.image_quality = (int)ImageQuality.Quality;
            config.image_smoothing = (int)ImageSmoothing.Filter;

            config.matrix_step = (int)MatrixStep.Step;

            config.color_gain = ColorGain.Gain;

            config.zoom_factor = SectorZoom.ZoomFactor;

            config.pan_index = SectorPan.PanIndex;

            config.origin_x = MapOriginX.Origin;
            config.origin_y = MapOriginY.Origin;

            config.step_x = MapStepX.Step;
            config.step_y = MapStepY.Step;

            _managerMeasurementParams.SaveParameters(config);
        }

        /// <summary>
        /// Reports whether any shot in the area chosen by the compound mode, around the cursor, has
        /// overflow. Shots missing from MapShots are skipped. Only SINGLE can return null, when no
        /// shot exists at the cursor.
        /// </summary>
        public bool? MapOverflow
        {
            get
            {
                int pos_x = MapCursorPosition.PositionX;
                int pos_y = MapCursorPosition.PositionY;
                int left, right, top, bottom;

                switch (MapCompound.Compound)
                {
                    case MapCompoundEnum.SINGLE:
                        var s0 = MapShots.Get(pos_x, pos_y);
                        return s0?.overflow;

                    case MapCompoundEnum.WIDE:
                        // WIDE scans the cursor's row between the bounds from ComputeAreaX; for
                        // example cursor (2,5) with bounds 0 and 3 checks (0,5) through (3,5).
                        MapShots.ComputeAreaX(pos_y, out left, out right);

                        for (int i = left; i <= right; i++)
                        {
                            var s1 = MapShots.Get(i, pos_y);
                            if ((s1 != null) && (s1.overflow))
                                return true;
                        }
                        return false;

                    case MapCompoundEnum.DEEP:
                        // DEEP scans the cursor's column between the bounds from ComputeAreaY.
                        MapShots.ComputeAreaY(pos_x, out top, out bottom);

                        for (int j = top; j <= bottom; j++)
                        {
                            var s2 = MapShots.Get(pos_x, j);
                            if ((s2 != null) && (s2.overflow))
                                return true;
                        }
                        return false;

                    // ALL scans the whole bounding box of the shots, stopping at the first
                    // overflow.
                    case MapCompoundEnum.ALL:
                        left = MapShots.Left;
                        right = MapShots.Right;
                        top = MapShots.Top;
                        bottom = MapShots.Bottom;

                        for (int i = left; i <= right; i++)
                        {
                            for (int j = top; j <= bottom; j++)
                            {
                                var s3 = MapShots.Get(i, j);
                                if ((s3 != null) && (s3.overflow))
                                    return true;
                            }
                        }
                        return false;
                    default:
                        // Any compound value not handled above throws.
                        throw new Exception();
                }
            }
        }

        /// <summary>
        /// Gives a value only in SINGLE mode, from the shot at the cursor. The result is null with
        /// no shot there, and null in every other mode even when shots exist.
        /// </summary>
        public int? MapComputedVelocity
        {
            get
            {
                if (MapCompound.Compound == MapCompoundEnum.SINGLE)
                    return MapShots.Get(MapCursorPosition.PositionX, MapCursorPosition.PositionY)?.computed_velocity;

                return null;
            }
        }

        /// <summary>
        /// Same rule as MapComputedVelocity, applied to the computed delay.
        /// </summary>
        public int? MapComputedDelay
        {
            get
            {
                if (MapCompound.Compound == MapCompoundEnum.SINGLE)
                    return MapShots.Get(MapCursorPosition.PositionX, MapCursorPosition.PositionY)?.computed_delay;

                return null;
            }
        }

        /// <summary>
        /// Decides whether the map shows one slice. MATRIX is never a single slice. SINGLE and WIDE
        /// always are. ALL and DEEP are single only when the covered rows do not extend past one
        /// row.
        /// </summary>
        protected bool IsMapSingle()
        {
            if (ArrayMode.Mode == ArrayModeEnum.MATRIX)
                return false;

            if ((MapCompound.Compound == MapCompoundEnum.SINGLE) || (MapCompound.Compound == MapCompoundEnum.WIDE))
                return true;

            // Top 2 and Bottom 2 give true; Top 1 and Bottom 3 give false.
            if ((MapCompound.Compound == MapCompoundEnum.ALL))
                return (MapShots.Top >= MapShots.Bottom);

            // DEEP checks only the column at the cursor's x position.
            MapShots.ComputeAreaY(MapCursorPosition.PositionX, out int top, out int bottom);
            return top >= bottom;
        }
    }
}
