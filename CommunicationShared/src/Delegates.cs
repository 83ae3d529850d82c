/*
 * Callback signatures for handing on data blocks and saving raw or sorted data.
 */
namespace CommunicationShared
{
    public delegate void DelegateNewDataBlock(byte[] header, byte[] buffer);

    public delegate void DelegateSaveRawData(string dataType, int dataIndex, byte[] header, byte[] data);

    public delegate void DelegateSaveSortedData(int dataType, int dataIndex, short[] data);
}
