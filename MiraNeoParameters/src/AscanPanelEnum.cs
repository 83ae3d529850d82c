/*
 * Three A-scan panel states, OFF, CONFIG and REPORTING, numbered from 0.
 */
namespace MiraNeoParameters
{
    public enum AscanPanelEnum
    {
        OFF,
        CONFIG,
        REPORTING
    }
}
