/*
 * Holds the sizing parameters of a sensor array and derives the GPU buffer sizes from them; the
 * two subclasses differ in how many signal vectors they count, and each offers factories for 8x4
 * and 16x4 layouts. All fields are public and mutable and start at zero, so an instance made with
 * new rather than a factory reports zero sizes until its fields are set.
 */
namespace MiraNeoMatrixShaderLibrary
{
    public abstract class MiraNeoMatrixConstants
    {
        public int SENSOR_COUNT_X;
        public int SENSOR_COUNT_Y;
        public int SENSOR_STEP;
        public int VECTOR_LENGTH;
        public int SIGNIFCANT_LENGTH;
        public int INPUT_DATA_LEVEL;
        public int OUTPUT_DATA_LEVEL;
        public float SAFT_SCALE;
        public int VIEWER_SCALE;

        /// <summary>
        /// Recomputed on every read from the current field values, e.g. 8*4 = 32 sensors;
        /// SENSOR_SIZE_Y multiplies the row count by SENSOR_STEP, 4*25 = 100.
        /// </summary>
        public int SENSOR_COUNT { get { return SENSOR_COUNT_X * SENSOR_COUNT_Y; } }
        public int SENSOR_SIZE_Y { get { return SENSOR_COUNT_Y * SENSOR_STEP; } }
        /// <summary>
        /// Float count of one input frame: with the full layout and 8x4 sensors this is 1024
        /// vectors * 4096 = 4,194,304.
        /// </summary>
        public int INPUT_DATA_SIZE { get { return VECTOR_COUNT * VECTOR_LENGTH; } }
        public abstract int VECTOR_COUNT { get; }
    }

    public class MiraNeoMatrixFullConstants : MiraNeoMatrixConstants
    {
        /// <summary>
        /// Counts every ordered sensor pair, including a sensor paired with itself: 32 sensors give
        /// 1024 vectors, 64 give 4096.
        /// </summary>
        public override int VECTOR_COUNT { get { return SENSOR_COUNT * SENSOR_COUNT; } }

        public static MiraNeoMatrixFullConstants CreateConstants8x4()
        {
            var constants = new MiraNeoMatrixFullConstants();
            constants.SENSOR_COUNT_X = 8;
            constants.SENSOR_COUNT_Y = 4;
            constants.SENSOR_STEP = 25;
            constants.VECTOR_LENGTH = 4096;
            constants.SIGNIFCANT_LENGTH = 1024;
            constants.INPUT_DATA_LEVEL = 2047;
            constants.OUTPUT_DATA_LEVEL = 256;
            constants.SAFT_SCALE = 4.24f;
            constants.VIEWER_SCALE = 128;

            return constants;
        }

        public static MiraNeoMatrixFullConstants CreateConstants16x4()
        {
            var constants = new MiraNeoMatrixFullConstants();
            constants.SENSOR_COUNT_X = 16;
            constants.SENSOR_COUNT_Y = 4;
            constants.SENSOR_STEP = 25;
            constants.VECTOR_LENGTH = 4096;
            constants.SIGNIFCANT_LENGTH = 1024;
            constants.INPUT_DATA_LEVEL = 2047;
            constants.OUTPUT_DATA_LEVEL = 256;
            constants.SAFT_SCALE = 4.24f;
            constants.VIEWER_SCALE = 128;

            return constants;
        }
    }

    public class MiraNeoMatrixTriangleConstants : MiraNeoMatrixConstants
    {
        public override int VECTOR_COUNT
        {
            // Counts each unordered pair of distinct sensors once; the product of two consecutive
            // integers is even, so the division is exact: 32 sensors give 32*31/2 = 496 vectors,
            // 64 give 2016.
            get { return SENSOR_COUNT * (SENSOR_COUNT - 1) / 2; }
        }

        public static MiraNeoMatrixTriangleConstants CreateConstants8x4()
        {
            var constants = new MiraNeoMatrixTriangleConstants();
            constants.SENSOR_COUNT_X = 8;
            constants.SENSOR_COUNT_Y = 4;
            constants.SENSOR_STEP = 25;
            constants.VECTOR_LENGTH = 4096;
            constants.SIGNIFCANT_LENGTH = 1024;
            constants.INPUT_DATA_LEVEL = 2047;
            constants.OUTPUT_DATA_LEVEL = 256;
            // Apart from the vector count, the triangle factories differ from the full ones only
            // in this scale value.
            constants.SAFT_SCALE = 7.35f;
            constants.VIEWER_SCALE = 128;

            return constants;
        }

        public static MiraNeoMatrixTriangleConstants CreateConstants16x4()
        {
            var constants = new MiraNeoMatrixTriangleConstants();
            constants.SENSOR_COUNT_X = 16;
            constants.SENSOR_COUNT_Y = 4;
            constants.SENSOR_STEP = 25;
            constants.VECTOR_LENGTH = 4096;
            constants.SIGNIFCANT_LENGTH = 1024;
            constants.INPUT_DATA_LEVEL = 2047;
            constants.OUTPUT_DATA_LEVEL = 256;
            constants.SAFT_SCALE = 7.35f;
            constants.VIEWER_SCALE = 128;

            return constants;
        }
    }
}
