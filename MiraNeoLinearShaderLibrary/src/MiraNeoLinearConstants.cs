namespace MiraNeoLinearShaderLibrary
{
    /// <summary>
    /// Holds the sizing and range presets that every stage bakes into its shader source at Init, so
    /// changing a field after stages are initialized has no effect until Initialize runs again.
    /// </summary>
    public class MiraNeoLinearConstants
    {
        /// <summary>
        /// The sensor count. Ex: 4, 8, 16, 32, 64, 128
        /// </summary>
        public int SENSOR_COUNT;
        /// <summary>
        /// The sensor step (related to 10^-3 m).
        /// </summary>
        public int SENSOR_STEP;
        /// <summary>
        /// The vector length. 2^n
        /// </summary>
        public int VECTOR_LENGTH;
        /// <summary>
        /// The level on data to compute speed and normalize it.
        /// </summary>
        public int SIGNIFCANT_LENGTH;
        /// <summary>
        /// The ADC levels.
        /// </summary>
        public int INPUT_DATA_LEVEL;
        /// <summary>
        /// The output data levels.
        /// </summary>
        public int OUTPUT_DATA_LEVEL;
        /// <summary>
        /// The viewer scale.
        /// </summary>
        public int VIEWER_SCALE;
        /// <summary>
        /// The minimum speed.
        /// </summary>
        public int VELOCITY_MIN;
        /// <summary>
        /// The maximum speed.
        /// </summary>
        public int VELOCITY_MAX;
        // can compute
        /// <summary>
        /// Gets the count of A-Scans (the count of unique vectors).
        /// </summary>
        public int VECTOR_COUNT { get { return SENSOR_COUNT * (SENSOR_COUNT - 1) / 2; } }
        /// <summary>
        /// The size of the only one one-dimensional array, that is the count of Float's that the linear A-Scans for one sensor consists of.
        /// </summary>
        public int INPUT_DATA_SIZE { get { return VECTOR_COUNT * VECTOR_LENGTH; } }

        /// <summary>
        /// Returns presets for 8 channels
        /// </summary>
        /// <returns></returns>
        public static MiraNeoLinearConstants CreateConstants8x4()
        {
            // With 8 sensors there are 8*7/2 = 28 unique vectors, so INPUT_DATA_SIZE is 28*4096 =
            // 114688 floats.
            return new MiraNeoLinearConstants()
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
        }

        /// <summary>
        /// Returns presets for 16 channels
        /// </summary>
        /// <returns></returns>
        public static MiraNeoLinearConstants CreateConstants16x4()
        {
            // With 16 sensors there are 16*15/2 = 120 vectors, so INPUT_DATA_SIZE is 120*4096 =
            // 491520 floats.
            return new MiraNeoLinearConstants()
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
        }
    }



}
