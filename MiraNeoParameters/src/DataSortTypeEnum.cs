/*
 * Four sort orders: by name or by date, each ascending or descending.
 */
namespace MiraNeoParameters
{
    public enum DataSortTypeEnum
    {
        NAME_ASCENDING,
        NAME_DESCENDING,
        DATE_ASCENDING,
        DATE_DESCENDING
    }
}
