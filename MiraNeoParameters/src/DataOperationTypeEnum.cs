/*
 * A select or unselect operation, with explicit values SELECT = 0 and UNSELECT = 1.
 */
namespace MiraNeoParameters
{
    public enum DataOperationTypeEnum
    {
        SELECT = 0,
        UNSELECT = 1
    }
}
