/*
 * A-scan placement is OFF or PLOT_LEFT, and OFF is the zero default.
 */
namespace MiraNeoParameters
{
    public enum AscanPositionEnum
    {
        OFF,
        PLOT_LEFT
    }
}
