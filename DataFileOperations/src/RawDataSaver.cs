/*
 * Writes raw packets to root/dataType/N/index.txt, header bytes first, then data bytes. N is a
 * per-dataType directory counter. It starts after the highest numbered directory already on disk
 * and advances whenever an index does not exceed the previous one, so each ascending run of
 * indexes gets its own directory.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DataFileOperations
{
    public class RawDataSaver : IndexedDataSaver<RawDataPacket>
    {
        #region FIELDS

        /// <summary>
        /// Per-dataType state. Being a struct, it is copied out of the dictionary, so changes must
        /// be stored back.
        /// </summary>
        private struct DataDirectoryHelper
        {
            public int LastDataIndex;
            public int DirectoryCounter;
        }

        private Dictionary<string, DataDirectoryHelper> _dataTypeDirectoriesCounter = new Dictionary<string, DataDirectoryHelper>();

        #endregion


        #region CONSTRUCTOR

        public RawDataSaver(string rootDirectoryToSave) : base(rootDirectoryToSave)
        {

        }

        #endregion

        #region METHODS

        public override void SaveData(RawDataPacket obj)
        {
            SaveRawData(obj.dataType, obj.dataIndex, new byte[][] { obj.header, obj.data });
        }


        /// <summary>
        /// Returns the highest numeric subdirectory name, counting non-numeric names as -1. Returns
        /// -1 when the folder has none or was just created.
        /// </summary>
        private int InitDirectoryCounter(string dataType)
        {
            var path = Path.Combine(_rootDirectoryToSave, dataType);

            if(!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);

                return -1;
            }

            var dirNames = Directory.GetDirectories(path).Select(s =>
            {
                return int.TryParse(Path.GetFileName(s), out int val) ? val : -1;
            }).ToList();

            if(dirNames.Any())
            {
                return dirNames.Max();
            }

            //Directory with data does not exist or invalid. Start counter from the beginning
            return -1;
        }

        /// <summary>
        /// Saves raw data in files. Raw data ordered by dataType (package name).
        /// Each time dataIndex is not greater than the previous one, a new dir for data will be created
        /// </summary>
        public void SaveRawData(string dataType, int dataIndex, params byte[][] data)
        {
            if(!_dataTypeDirectoriesCounter.TryGetValue(dataType, out DataDirectoryHelper currentHelper))
            {
                currentHelper = new DataDirectoryHelper()
                {
                    DirectoryCounter = InitDirectoryCounter(dataType),
                    LastDataIndex = dataIndex
                };

                _dataTypeDirectoriesCounter[dataType] = currentHelper;
            }

            // On first use LastDataIndex equals dataIndex, so the counter always increments here.
            // With dirs 0..2 on disk the first packet goes to 3, and a new folder starts at 0.
            // Later indexes 5, 6, 7 stay in 3, and a following 2 moves to 4.
            if (currentHelper.LastDataIndex >= dataIndex)
            {
                currentHelper.DirectoryCounter++;
            }

            currentHelper.LastDataIndex = dataIndex;

            // Stores the modified copy back; without it the counter and last index would not
            // persist.
            _dataTypeDirectoriesCounter[dataType] = currentHelper;

            var path = Path.Combine(_rootDirectoryToSave, dataType, currentHelper.DirectoryCounter.ToString());
            var fileName = $"{dataIndex}.txt";

            SaveFile(path, fileName, data);
        }

        #endregion


    }
}
