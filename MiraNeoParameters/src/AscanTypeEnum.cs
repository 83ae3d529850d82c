/*
 * Two A-scan drawing styles, EMPTY and FILLED, numbered 0 and 1.
 */
namespace MiraNeoParameters
{
    public enum AscanTypeEnum
    {
        EMPTY,
        FILLED
    }
}
