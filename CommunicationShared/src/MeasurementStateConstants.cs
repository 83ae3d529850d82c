/*
 * Integer codes that name measurement modes: idle, A-scan analysis, sector scans, self-check and
 * LED tests, metrology, and the LAUS modes.
 */
namespace CommunicationShared
{
    public class MeasurementStateConstants
    {
        /// <summary>
        /// The codes are not contiguous: 3, 4, 8 and 14–20 are unassigned, so code must not treat
        /// them as a dense range.
        /// </summary>
        public const int IDLE = 0;

        public const int ASCAN_ANALYSIS_SINGLE = 1;
        public const int ASCAN_ANALYSIS_QUADRO = 2;

        public const int SECTOR_LINEAR = 5;
        public const int SECTOR_GOLAY = 6;
        public const int SECTOR_MATRIX = 7;

        public const int SELFCHECK_MASTER = 9; // Увеличена на 1, за счет добавления LED тестов.
        public const int SELFCHECK_SLAVE = 10;
        public const int LED_TEST_MASTER = 11;
        public const int LED_TEST_SLAVE = 12;
        public const int ASCAN_METROLOGY = 13; // Увеличена на 1, за счет добавления LED тестов.

        public const int LAUS_TFM_LINEAR = 21;
        public const int LAUS_TFM_GOLAY = 22;
        public const int LAUS_PLAIN_SINGLE = 23;
        public const int LAUS_PLAIN_GOLAY = 24;

    }
}
