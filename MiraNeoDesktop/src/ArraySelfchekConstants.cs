/*
 * Holds fixed integer sizes as compile-time constants; SENSOR_COUNT, 32, equals SENSOR_COUNT_X
 * times SENSOR_COUNT_Y, 8 by 4.
 */
namespace MiraNeoDesktop
{
    public static class ArraySelfchekConstants
    {
        public const int VECTOR_LENGTH = 4096;
        public const int SENSOR_COUNT_X = 8;
        public const int SENSOR_COUNT_Y = 4;
        public const int SENSOR_COUNT = 32;
        public const int NOISE_COUNT = 9;
        public const int DATA_LENGTH = 5373952;
    }
}
