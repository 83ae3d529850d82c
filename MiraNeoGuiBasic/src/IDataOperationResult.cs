/*
 * Declares the contract for a data operation result: an operation type paired with a data item
 * that carries an ID, a name and a timestamp.
 */
using MiraNeoParameters;
using System;

namespace MiraNeoGuiBasic
{
    public interface IDataOperationResult
    {
        DataOperationTypeEnum DataOperationType { get; set; }
        IDataItemModel DataItem { get; set; }
    }

    public interface IDataItemModel
    {
        int ID { get; set; }
        string DataName { get; set; }
        DateTime DateTime { get; set; }
    }
}
