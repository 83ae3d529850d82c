/*
 * Fixed geometry and scaling values shared by all handlers, as expression-bodied properties
 * recomputed on each read. Derived counts follow the sensor grid: 8x4 gives 32 sensors and 16x4
 * gives 64.
 */
namespace MiraNeoProcessing
{
    public static class MIRANEOConstants
    {
        public static int SensorCountX_8x4 => 8;
        public static int SensorCountX_16x4 => 16;
        public static int SensorCountY => 4;

        public static int SensorCount_8x4 => SensorCountX_8x4 * SensorCountY;
        public static int SensorCount_16x4 => SensorCountX_16x4 * SensorCountY;

        public static int SensorStep => 25;
        public static int SensorSizeY => SensorCountY * SensorStep;

        /// <summary>
        /// n(n-1)/2 distinct sensor pairs in one row: 8 * 7 / 2 = 28 and 16 * 15 / 2 = 120.
        /// </summary>
        public static int VectorCountLinear_8x4 => SensorCountX_8x4 * (SensorCountX_8x4 - 1) / 2;
        public static int VectorCountLinear_16x4 => SensorCountX_16x4 * (SensorCountX_16x4 - 1) / 2;

        /// <summary>
        /// Every ordered sensor pair, including a sensor with itself: 32 * 32 = 1024 and 64 * 64 =
        /// 4096.
        /// </summary>
        public static int VectorCountMatrix_8x4 => SensorCount_8x4 * SensorCount_8x4;
        public static int VectorCountMatrix_16x4 => SensorCount_16x4 * SensorCount_16x4;

        /// <summary>
        /// Same length as SIGNAL_LENGTH in AscanEnvelope and AscanOverflow.
        /// </summary>
        public static int VectorLength => 4096;
        public static int SignificantLength => 1024;

        /// <summary>
        /// Same value as AscanOverflow.INPUT_DATA_LEVEL.
        /// </summary>
        public static short MaxRawSignalLevel => 2047;

        public static int VelocityMin => 500;
        public static int VelocityMax => 10000;

        public static int ViewerScale => 128;
        public static int MaxSaftLevel => 256;
        public static float SaftScaleMatrix => 7.35f;
    }
}
