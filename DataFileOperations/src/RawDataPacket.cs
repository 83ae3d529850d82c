/*
 * Plain holder for one raw record: header and payload bytes plus routing fields.
 */
namespace DataFileOperations
{
    public class RawDataPacket
    {
        public bool bMaster;
        public string dataType;
        public int dataIndex;
        public byte[] header;
        public byte[] data;
    }
}
