/*
 * Controller that creates a SortedDataSaver and queues sorted packets for it. The master and slave
 * methods both pass through SaveSortedData. The only difference is the bMaster flag, which picks
 * the MASTER or SLAVE folder.
 */
namespace DataFileOperations
{
    public class SortedDataSaverController : IndexedDataSaverController<SortedDataPacket>
    {
        #region CONSTRUCTORS

        public SortedDataSaverController(string rootDirectoryToSave) : base(rootDirectoryToSave)
        {
        }

        #endregion

        #region METHODS

        protected override void CreateDataSaver(string rootDirectoryToSave)
        {
            _dataSaver = new SortedDataSaver(rootDirectoryToSave);
        }

        public void SaveMasterSortedData(int dataType, int dataIndex, byte[] data)
        {
            SaveSortedData(true, dataType, dataIndex, data);
        }

        public void SaveSlaveSortedData(int dataType, int dataIndex, byte[] data)
        {
            SaveSortedData(false, dataType, dataIndex, data);
        }


        /// <summary>
        /// The data array is queued by reference and written later on the worker, so it should not
        /// be changed after this call.
        /// </summary>
        protected void SaveSortedData(bool isMaster, int dataType, int dataIndex, byte[] data)
        {
            SaveData(new SortedDataPacket()
            {
                bMaster = isMaster,
                dataType = dataType,
                dataIndex = dataIndex,
                data = data,
            });
        }

        #endregion
    }
}
