/*
 * Holds the array geometry and data ranges shared by the processing steps; the two factory methods
 * differ only in sensor count. VECTOR_COUNT is the number of sensor pairs, one vector per pair,
 * and INPUT_DATA_SIZE is the total sample count of a frame.
 */
namespace MiraNeoLinearCpuLibrary
{
    public class MiraNeoLinearCpuConstants
    {
        public int SENSOR_COUNT;
        public int SENSOR_STEP; // mm
        /// <summary>
        /// 8 sensors give 28 vectors, and 16 give 120.
        /// </summary>
        public int VECTOR_COUNT { get { return (SENSOR_COUNT * (SENSOR_COUNT - 1)) / 2; } }
        public int VECTOR_LENGTH; // points
        public int SIGNIFCANT_LENGTH; // points
        public int VELOCITY_MIN; // m/s * 1000
        public int VELOCITY_MAX; // m/s * 1000
        /// <summary>
        /// Inputs at -INPUT_DATA_LEVEL - 1 or at INPUT_DATA_LEVEL count toward clipping.
        /// </summary>
        public int INPUT_DATA_LEVEL; // ADC range
        /// <summary>
        /// With 4096 points per vector this is 114688 samples for 8 sensors and 491520 for 16.
        /// </summary>
        public int INPUT_DATA_SIZE { get { return VECTOR_COUNT * VECTOR_LENGTH; } }
        public int OUTPUT_DATA_LEVEL; // image range
        public int VIEWER_SCALE;

        public static MiraNeoLinearCpuConstants CreateConstants8x4()
        {
            MiraNeoLinearCpuConstants constants = new MiraNeoLinearCpuConstants() 
            {
                SENSOR_COUNT = 8,
                SENSOR_STEP = 25,
                VECTOR_LENGTH = 4096,
                SIGNIFCANT_LENGTH = 1024,
                VELOCITY_MIN = 1000,
                VELOCITY_MAX = 10000,
                INPUT_DATA_LEVEL = 2047,
                OUTPUT_DATA_LEVEL = 256,
                VIEWER_SCALE = 128
            };

            return constants;
        }

        public static MiraNeoLinearCpuConstants CreateConstants16x4()
        {
            MiraNeoLinearCpuConstants constants = new MiraNeoLinearCpuConstants()
            {
                SENSOR_COUNT = 16,
                SENSOR_STEP = 25,
                VECTOR_LENGTH = 4096,
                SIGNIFCANT_LENGTH = 1024,
                VELOCITY_MIN = 1000,
                VELOCITY_MAX = 10000,
                INPUT_DATA_LEVEL = 2047,
                OUTPUT_DATA_LEVEL = 256,
                VIEWER_SCALE = 128
            };

            return constants;
        }
    }
}
