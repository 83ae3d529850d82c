/*
 * Subclasses AmplitudeResultItem without adding or overriding any member.
 */
namespace MiraNeoParameters
{
    public class SectorAmplitudeResultItem : AmplitudeResultItem
    {
    }
}
