/*
 * Holds the geometry and level settings shared by all stages. Fields are public and set through
 * object initializers in the factories. Derived values are computed on each read, so VECTOR_COUNT
 * and INPUT_DATA_SIZE follow SENSOR_COUNT_X and SENSOR_COUNT_Y. The two subclasses differ in how
 * many pair vectors a frame holds and in SAFT_SCALE.
 */
namespace MiraNeoMatrixCpuLibrary
{
    public abstract class MiraNeoMatrixCpuConstants
    {
        public abstract int VECTOR_COUNT { get; }

        public int VECTOR_LENGTH;
        public int SIGNIFCANT_LENGTH;
        public int INPUT_DATA_LEVEL;
        public int OUTPUT_DATA_LEVEL;

        /// <summary>
        /// Example: full 8×4 gives 1024 vectors of 4096, so 4,194,304 floats per buffer.
        /// </summary>
        public int INPUT_DATA_SIZE { get { return VECTOR_COUNT * VECTOR_LENGTH; } }

        public float SAFT_SCALE;
        public int VIEWER_SCALE;
        public int SENSOR_COUNT_X;
        public int SENSOR_COUNT_Y;
        public int SENSOR_COUNT { get { return SENSOR_COUNT_X * SENSOR_COUNT_Y; } }
        public int SENSOR_STEP;
        /// <summary>
        /// This is 4 rows × 25 = 100 with the shipped factories; SaftMath spreads its images across
        /// this span.
        /// </summary>
        public int SENSOR_SIZE_Y { get { return SENSOR_COUNT_Y * SENSOR_STEP; } }
    }

    public class MiraNeoMatrixCpuFullConstants : MiraNeoMatrixCpuConstants
    {
        /// <summary>
        /// Counts every ordered sensor pair, self-pairs included: 32 sensors give 1024 vectors and
        /// 64 give 4096, matching SaftMath's pair index j1 × SENSOR_COUNT + j2.
        /// </summary>
        public override int VECTOR_COUNT { get { return SENSOR_COUNT * SENSOR_COUNT; } }

        public static MiraNeoMatrixCpuFullConstants CreateConstants8x4()
        {
            return new MiraNeoMatrixCpuFullConstants()
            {
                SENSOR_COUNT_X = 8,
                SENSOR_COUNT_Y = 4,
                SENSOR_STEP = 25,
                VECTOR_LENGTH = 4096,
                SIGNIFCANT_LENGTH = 1024,
                INPUT_DATA_LEVEL = 2047,
                OUTPUT_DATA_LEVEL = 256,
                SAFT_SCALE = 4.24f,
                VIEWER_SCALE = 128
            };
        }

        public static MiraNeoMatrixCpuFullConstants CreateConstants16x4()
        {
            return new MiraNeoMatrixCpuFullConstants()
            {
                SENSOR_COUNT_X = 16,
                SENSOR_COUNT_Y = 4,
                SENSOR_STEP = 25,
                VECTOR_LENGTH = 4096,
                SIGNIFCANT_LENGTH = 1024,
                INPUT_DATA_LEVEL = 2047,
                OUTPUT_DATA_LEVEL = 256,
                SAFT_SCALE = 4.24f,
                VIEWER_SCALE = 128
            };
        }
    }

    public class MiraNeoMatrixCpuTriangleConstants : MiraNeoMatrixCpuConstants
    {
        /// <summary>
        /// Counts each unordered pair of distinct sensors once: 32 sensors give 496 vectors and 64
        /// give 2016.
        /// </summary>
        public override int VECTOR_COUNT { get { return SENSOR_COUNT * (SENSOR_COUNT - 1) / 2; } }

        public static MiraNeoMatrixCpuTriangleConstants CreateConstants8x4()
        {
            return new MiraNeoMatrixCpuTriangleConstants()
            {
                SENSOR_COUNT_X = 8,
                SENSOR_COUNT_Y = 4,
                SENSOR_STEP = 25,
                VECTOR_LENGTH = 4096,
                SIGNIFCANT_LENGTH = 1024,
                INPUT_DATA_LEVEL = 2047,
                OUTPUT_DATA_LEVEL = 256,
                SAFT_SCALE = 7.35f,
                VIEWER_SCALE = 128
            };
        }

        public static MiraNeoMatrixCpuTriangleConstants CreateConstants16x4()
        {
            return new MiraNeoMatrixCpuTriangleConstants()
            {
                SENSOR_COUNT_X = 16,
                SENSOR_COUNT_Y = 4,
                SENSOR_STEP = 25,
                VECTOR_LENGTH = 4096,
                SIGNIFCANT_LENGTH = 1024,
                INPUT_DATA_LEVEL = 2047,
                OUTPUT_DATA_LEVEL = 256,
                SAFT_SCALE = 7.35f,
                VIEWER_SCALE = 128
            };
        }
    }
}
