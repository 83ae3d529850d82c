/*
 * Holds the text of the device commands as public static string fields, in groups: heartbeat,
 * state and LED settings, laser and probe signal settings, gain and time-gain settings,
 * transmitter layouts, averaging and receiving modes, switching of the HV and AV outputs, and
 * queries for their state and for calibration and temperature values. The value, not the field
 * name, is the text in use, so the upper-case "X" in the transmitter strings is significant. These
 * are fields rather than const, so they cannot appear as case labels in a switch.
 */
namespace CommunicationShared.Constants
{
	public static class CommandCommands
	{
        /// <summary>
        /// A bare keyword, with no parameter built into the string.
        /// </summary>
        public static string HEARTBEAT = "HEARTBEAT";
        public static string SET_MAIN_STATE = "MAIN STATE";
        public static string SET_MEASURING_STATE = "MEASURING STATE";
        public static string SET_LED_MASK = "LED MASK";
        public static string SET_LASER = "LASER";
        public static string SET_ZONDER_FREQUENCY = "ZONDER FREQUENCY";
        public static string SET_ZONDER_PERIODS = "ZONDER PERIODS";
		public static string SET_AMP0 = "AMP0";
		public static string SET_AMP20 = "AMP20";
		public static string SET_GAIN = "GAIN";
		/// <summary>
		/// The value is "TGC X 500", not just "TGC", so the extra words are part of the command
		/// text.
		/// </summary>
		public static string SET_TGC = "TGC X 500";
		public static string SET_TGC_DELAY = "TGC DELAY";
        public static string SET_ASCAN_AVERAGING = "ASCAN AVERAGING";
        public static string SET_TRANSMITTER_8x4_SINGLE = "TRANSMITTER 8X4 SINGLE";
        public static string SET_TRANSMITTER_8x4_QUADRO = "TRANSMITTER 8X4 QUADRO";
        public static string SET_TRANSMITTER_16x4_SINGLE = "TRANSMITTER 16X4 SINGLE";
        public static string SET_TRANSMITTER_16x4_QUADRO = "TRANSMITTER 16X4 QUADRO";
		public static string SET_VECTOR_LENGTH = "VECTOR LENGTH";
        public static string SET_LINEAR_AVERAGING = "LINEAR AVERAGING";
        public static string SET_GOLAY_LENGTH = "GOLAY LENGTH";
        public static string SET_PAIR_GATE_TIMES = "PAIR TIMES";
        public static string SET_RECEIVING_AUTO = "RECEIVING AUTO";
        public static string SET_RECEIVING_MANUAL_ON = "RECEIVING MANUAL ON"; 
        public static string SET_RECEIVING_MANUAL_OFF = "RECEIVING MANUAL OFF"; 

        /// <summary>
        /// The enable and disable commands come in separate pairs for HV and AV rather than as one
        /// command with an argument.
        /// </summary>
        public static string SET_ENABLE_HV = "ENABLE HV"; 
        public static string SET_DISABLE_HV = "DISABLE HV"; 
        public static string SET_ENABLE_AV = "ENABLE AV"; 
        public static string SET_DISABLE_AV = "DISABLE AV";
        
        /// <summary>
        /// Query strings reuse the output names with a suffix such as STATE, ERROR or TIMES.
        /// </summary>
        public static string GET_HV_STATE = "HV STATE"; 
        public static string GET_AV_STATE = "AV STATE";
        public static string GET_HV_ERROR = "HV ERROR"; 
        public static string GET_AV_ERROR = "AV ERROR";
        public static string GET_HV_TIMES = "HV TIMES"; 
        public static string GET_AV_TIMES = "AV TIMES";
        public static string GET_INA_STATE = "INA STATE";
        public static string GET_INA_VALUES = "INA VALUES";

        /// <summary>
        /// Calibration and temperature queries, each a fixed keyword with no built-in argument.
        /// </summary>
        public static string GET_CALIBR_ERROR = "CALIBR ERROR";
        public static string GET_CALIBR_COUNT = "CALIBR COUNT";
        public static string GET_CALIBR_VALUES = "CALIBR VALUES";
        public static string GET_FPGA_TEMPERATURE = "FPGA TEMPERATURE";
        public static string GET_BOARD_TEMPERATURE = "BOARD TEMPERATURE";

    }
}
