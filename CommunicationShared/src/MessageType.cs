/*
 * Lists the kinds of message with fixed integer codes, and holds the device version string the
 * code supports.
 */
namespace CommunicationShared
{
    public enum MessageType
    {
        /// <summary>
        /// NotSet is 0, so a MessageType field that was never assigned reads as NotSet.
        /// </summary>
        NotSet = 0,

        StartCommunication  = 1,
        FinishCommunication = 2,

        HeartbeatMaster = 3,
        HeartbeatSlave = 4,

        IdentRequest = 5,

        SetMainState = 6,
        SetMeasuringState = 7,

        SetContinious = 8,

        SetLaser = 9,

        SetLedMask = 10,

        GetDiagnosticInfo = 11,

        SetPulseRepetitionRate = 12,

        SetAmplification = 13,

        SetGain = 14,

        SetTGC = 15,

        SetTGCDelay = 16,


        SetSingle8x4Transmitter = 17,
        SetQuadro8x4Transmitter = 18,

        SetSingle16x4Transmitter = 19,
        SetQuadro16x4Transmitter = 20,

        SetAscanAveraging = 21,

        SetLinearAveraging = 22,

        SetOperatingFreqency  = 23,
        SetPeriods            = 24,
        SetVectorLength       = 25,
        SetEnergyBoosting     = 26,

        SetPairGateTimes      = 27,

        GetBatteryInfo = 28,
        /// <summary>
        /// The master and slave battery queries have their own codes, apart from the plain
        /// GetBatteryInfo.
        /// </summary>
        GetBatteryInfoMaster = 29,
        GetBatteryInfoSlave = 30,

        SetButton = 31,
    }

    public static class SupportedDeviceVersion
    {
        /// <summary>
        /// A const string, so its value is compiled into any assembly that references it.
        /// </summary>
        public const string Version = "3.25.3";
    }
}
