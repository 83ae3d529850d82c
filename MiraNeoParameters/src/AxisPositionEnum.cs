/*
 * Axis placement is HIDDEN, TOP or BOTTOM, and HIDDEN is the zero value.
 */
namespace MiraNeoParameters
{
    public enum AxisPositionEnum
    {
        HIDDEN,
        TOP,
        BOTTOM
    }
}
