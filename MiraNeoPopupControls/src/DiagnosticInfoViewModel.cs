/*
 * Converts a DiagnosticInfo snapshot into display strings once, in the constructor. Boolean states
 * become "GOOD" or "ERROR", and an INA value of "-" becomes "---". Every other value is copied as
 * it is, and the six calibration results are wrapped in CalibrationResultViewModel instances. The
 * properties have protected setters and raise no change notifications, so showing newer
 * diagnostics needs a new instance.
 */
using CommunicationShared;
using GuiTranslation.Languages;
using SensorControlLibrary;
using System;
using WPFShared;

namespace MiraNeoPopupControls
{
    public class DiagnosticInfoViewModel : ViewModelBase
    {
        /// <summary>
        /// The section titles are fixed literals and are not taken from GuiResource.
        /// </summary>
        public string TextTitelPower
        {
            get
            {
                return "Power";
            }
        }

        // Заголовок INA
        public string TextTitelINA
        {
            get
            {
                return "INA";
            }
        }

        // Заголовок board temperaturer
        public string TextTitelBoardTemperature
        {
            get
            {
                return "Board temperature";
            }
        }

        // Заголовок калибровки
        public string TextTitelCalibration
        {
            get
            {
                return "TextCalibration";
            }
        }

        // AV status
        public string TextAVState { get; protected set; }

        // AV + start time
        public string TextAVTimePlus { get; protected set; }

        // AV - start time
        public string TextAVTimeMinus { get; protected set; }

        // HV status
        public string TextHVState { get; protected set; }

        // HV + start time
        public string TextHVTimePlus { get; protected set; }

        // HV - start time
        public string TextHVTimeMinus { get; protected set; }

        // INA status
        public string TextINAState { get; protected set; }

        // INA status 1
        public string TextINA1State { get; protected set; }

        // INA status 1 - voltage
        public string TextINA1Voltage { get; protected set; }

        // INA status 1 - current
        public string TextINA1Current { get; protected set; }

        // INA status 2
        public string TextINA2State { get; protected set; }

        // INA status 2 - voltage
        public string TextINA2Voltage { get; protected set; }

        // INA status 2 - current
        public string TextINA2Current { get; protected set; }

        // Board temperature
        public string TextBoardTemperature { get; protected set; }

        // FPGA temperaturer
        public string TextFpgaTemperature { get; protected set; }

        // Calibration status
        public string TextCalibrationState { get; protected set; }

        // Calibration count
        public string TextCalibrationCount { get; protected set; }

        // Calibration min 31
        public CalibrationResultViewModel CalibrationMin31 { get; protected set; }

        // Calibration max 31
        public CalibrationResultViewModel CalibrationMax31 { get; protected set; }

        // Calibration min 13
        public CalibrationResultViewModel CalibrationMin13 { get; protected set; }

        // Calibration max 13
        public CalibrationResultViewModel CalibrationMax13 { get; protected set; }

        // Calibration min -5
        public CalibrationResultViewModel CalibrationMinM5 { get; protected set; }

        // Calibration max -5
        public CalibrationResultViewModel CalibrationMaxM5 { get; protected set; }


        /// <summary>
        /// Everything is read from info here, so info must be non-null and later changes to it are
        /// not reflected.
        /// </summary>
        public DiagnosticInfoViewModel(DiagnosticInfo info)
        {
            this.TextAVState = this.CreateStateString(info.AVState);
            // Start times and temperatures come as strings and are shown unchanged.
            this.TextAVTimePlus = info.AVPlusStartTime_ms;
            this.TextAVTimeMinus = info.AVMinusStartTime_ms;

            this.TextHVState = this.CreateStateString(info.HVState);
            this.TextHVTimePlus = info.HVPlusStartTime_ms;
            this.TextHVTimeMinus = info.HVMinusStartTime_ms;

            // The combined INA state is reported separately from the two per-channel states below.
            this.TextINAState = this.CreateStateString(info.INACommonState);

            this.TextINA1State = this.CreateStateString(info.INA1State);
            // Voltage and current go through CreateINAValueString, so a "-" placeholder from the
            // device becomes "---".
            this.TextINA1Voltage = this.CreateINAValueString(info.INA1Voltage_mV);
            this.TextINA1Current = this.CreateINAValueString(info.INA1Current_mA);

            this.TextINA2State = this.CreateStateString(info.INA2State);
            this.TextINA2Voltage = this.CreateINAValueString(info.INA2Voltage_mV);
            this.TextINA2Current = this.CreateINAValueString(info.INA2Current_mA);

            this.TextBoardTemperature = info.BoardTemperature_cg;
            this.TextFpgaTemperature = info.FPGATemperature_cg;

            this.TextCalibrationState = CreateStateString(info.CalibrationState);
            this.TextCalibrationCount = info.CalibrationCount;

            // Each min/max pair is wrapped in its own view model for the group named by the
            // property: 31, 13 and -5.
            this.CalibrationMin31 = new CalibrationResultViewModel(info.CalibrationMin_31);
            this.CalibrationMax31 = new CalibrationResultViewModel(info.CalibrationMax_31);

            this.CalibrationMin13 = new CalibrationResultViewModel(info.CalibrationMin_13);
            this.CalibrationMax13 = new CalibrationResultViewModel(info.CalibrationMax_13);

            this.CalibrationMinM5 = new CalibrationResultViewModel(info.CalibrationMin_m5);
            this.CalibrationMaxM5 = new CalibrationResultViewModel(info.CalibrationMax_m5);
        }

        // Строка состояния
        // Формат: "GOOD" или "ERROR"
        protected string CreateStateString(Boolean state)
        {
            // For example, true gives "GOOD" and false gives "ERROR".
            return (state) ? "GOOD" : "ERROR";
        }

        // Создание строки значения INA
        // Формат: "[value]" или "---"
        // Пример: "1" или "---"
        protected string CreateINAValueString(string value)
        {
            // Only the exact string "-" is replaced. For example, "-" gives "---" and "1" stays
            // "1"; null or any other text passes through unchanged.
            return (value == "-") ? "---" : value;
        }
    }
}
