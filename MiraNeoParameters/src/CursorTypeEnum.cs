/*
 * Three cursor shapes (full cross, lopped cross and area), numbered 0 to 2.
 */
namespace MiraNeoParameters
{
    public enum CursorTypeEnum
    {
        CROSS_FULL,
        CROSS_LOPPED,
        AREA
    }
}
