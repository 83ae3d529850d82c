using MiraNeoGuiBasic;
using MiraNeoParameters;

namespace DataManagement
{
    /// <summary>
    /// popisuje co se deje a obsahuje retezec messageError
    /// </summary>
    public class DataOperationResult : IDataOperationResult
    {
        /// <summary>
        /// rika data operation type
        /// </summary>
        public DataOperationTypeEnum DataOperationType { get; set; }

        /// <summary>
        /// radkac, kde je popis akce, resp. result
        /// </summary>
        public IDataItemModel DataItem { get; set; }
    }
}
