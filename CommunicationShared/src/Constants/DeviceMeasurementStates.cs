/*
 * Integer codes for the device's measuring states. The values are not contiguous, so code that
 * needs a dense index must map them and cannot use them as array positions.
 */
namespace CommunicationShared.Constants
{
	public static class DeviceMeasurementStates
	{
        /// <summary>
        /// IDLE is 0, which is also the default value of an uninitialised int field.
        /// </summary>
        public const int IDLE = 0;
        public const int SELFCHECK_ACTIVE = 9;
        public const int SELFCHECK_PASSIVE = 10;
        public const int LEDS_ACTIVE = 11;
        public const int LEDS_PASSIVE = 12;
        public const int ASCAN_LINEAR = 41;
        public const int ASCAN_MATRIX = 42;
        public const int ASCAN_METROLOGY = 45;
        public const int BSCAN_LINEAR = 51;
        public const int BSCAN_GOLAY = 52;
        public const int BSCAN_MATRIX = 55;
        public const int LAUS_TFM_BASIC = 63;
        public const int LAUS_TFM_GOLAY = 64;
        public const int LAUS_PLAIN_BASIC = 65;
        public const int LAUS_PLAIN_GOLAY = 66;
        public const int LAUS_SPHERIC_BASIC = 67;
        public const int LAUS_SPHERIC_GOLAY = 68;
    }
}
