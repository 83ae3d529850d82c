/*
 * Four A-scan algorithm choices: PEAK, FRONT, and a distance variant of each.
 */
namespace MiraNeoParameters
{
    public enum AscanAlgorithmEnum
    {
        PEAK,
        FRONT,
        DISTANCE_PEAK,
        DISTANCE_FRONT
    }
}
