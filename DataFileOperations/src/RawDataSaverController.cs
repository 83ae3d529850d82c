/*
 * Controller that creates a RawDataSaver and queues raw packets for it. The master and slave
 * methods differ only in bMaster. RawDataSaver never reads that flag, so both kinds land in the
 * same dataType directories.
 */
namespace DataFileOperations
{
    public class RawDataSaverController : IndexedDataSaverController<RawDataPacket>
    {
        #region CONSTRUCTORS

        public RawDataSaverController(string rootDirectoryToSave) : base(rootDirectoryToSave)
        {
        }

        #endregion

        #region METHODS

        protected override void CreateDataSaver(string rootDirectoryToSave)
        {
            _dataSaver = new RawDataSaver(rootDirectoryToSave);
        }

        /// <summary>
        /// The header and data arrays are queued by reference and written later by the worker, so
        /// callers must not change them after the call.
        /// </summary>
        public void SaveMasterRawData(string dataType, int dataIndex, byte[] header, byte[] data)
        {
            SaveData(new RawDataPacket()
            {
                bMaster = true,
                header = header,
                data = data,
                dataType = dataType,
                dataIndex = dataIndex,
            });
        }

        public void SaveSlaveRawData(string dataType, int dataIndex, byte[] header, byte[] data)
        {
            SaveData(new RawDataPacket()
            {
                bMaster = false,
                header = header,
                data = data,
                dataType = dataType,
                dataIndex = dataIndex,
            });
        }

        #endregion


    }
}
