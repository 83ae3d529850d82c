/*
 * Holder for one sorted record; dataType is an integer code that SortedDataSaver matches.
 */
namespace DataFileOperations
{
    public class SortedDataPacket
    {
        public bool bMaster;
        public int dataType;
        public int dataIndex;
        public byte[] data;
    }
}
