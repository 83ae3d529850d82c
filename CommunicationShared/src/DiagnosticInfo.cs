/*
 * Carries one diagnostic snapshot: on/off states as booleans, and measured values, start times and
 * calibration data as strings.
 */
namespace CommunicationShared 
{
    public class DiagnosticInfo 
	{
		public bool AVState;
		public bool HVState;
		public string AVPlusStartTime_ms;
		public string AVMinusStartTime_ms;
		public string HVPlusStartTime_ms;
		public string HVMinusStartTime_ms;
		public bool INACommonState;
		public bool INA1State;
		public bool INA2State;
		public string INA1Voltage_mV;
		public string INA1Current_mA;
		public string INA2Voltage_mV;
		public string INA2Current_mA;
		public string FPGATemperature_cg;
		public string BoardTemperature_cg;
		public bool CalibrationState;
		public string CalibrationCount;
		/// <summary>
		/// Six arrays of 32 entries hold the minimum and maximum for each of the three calibration
		/// sets, and they start filled with nulls.
		/// </summary>
		public string[] CalibrationMin_31 = new string[32];
		public string[] CalibrationMax_31 = new string[32];
		public string[] CalibrationMin_13 = new string[32];
		public string[] CalibrationMax_13 = new string[32];
		public string[] CalibrationMin_m5 = new string[32];
		public string[] CalibrationMax_m5 = new string[32];
	}
}
