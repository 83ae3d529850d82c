/*
 * Names the two access point types, DEVICE and WIFI, with default enum values.
 */
namespace MiraNeoParameters
{
    public enum AccessPointTypeEnum
    {
        DEVICE,
        WIFI
    }
}
