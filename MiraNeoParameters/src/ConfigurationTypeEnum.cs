/*
 * Three configuration types; TYPE_8x4 is pinned to 0, and the others follow as 1 and 2.
 */
namespace MiraNeoParameters
{
    public enum ConfigurationTypeEnum
    {
        TYPE_8x4 = 0,
        TYPE_16x4,
        TYPE_8x8
    }
}
