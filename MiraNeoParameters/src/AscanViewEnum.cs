/*
 * A-scan view choices are OFF or the EMPTY and FILLED styles, numbered 0 to 2.
 */
namespace MiraNeoParameters
{
    public enum AscanViewEnum
    {
        OFF,
        EMPTY,
        FILLED
    }
}
