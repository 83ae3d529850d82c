/*
 * Writes each sorted packet's data to root/<type folder>/<MASTER or SLAVE>/index.bin, with the
 * type folder chosen from the integer dataType. Check records go to root/CHECK and are kept only
 * from the master. Unknown codes and slave check records are dropped without any trace.
 */
using System.IO;

namespace DataFileOperations
{
    public class SortedDataSaver : IndexedDataSaver<SortedDataPacket>
    {
        private const int DATATYPE_LINEAR = 5;
        private const int DATATYPE_LINEAR_PROCESSED = 6;
        private const int DATATYPE_MATRIX = 7;
        private const int DATATYPE_MATRIX_PROCESSED = 8;
        private const int DATATYPE_CHECK = 9;

        /// <summary>
        /// The folder names are protected and writable, so a subclass can change the layout.
        /// </summary>
        protected string _linearFolder = "LINEAR";
        protected string _linearProcessedFolder = "LINEAR_PROCESSED";
        protected string _matrixFolder = "MATRIX";
        protected string _matrixProcessedFolder = "MATRIX_PROCESSED";

        protected string _sensorCheckFolder = "CHECK";

        protected string _masterFolder = "MASTER";
        protected string _slaveFolder = "SLAVE";

        public SortedDataSaver(string rootDirectoryToSave) : base(rootDirectoryToSave)
        {

        }

        public override void SaveData(SortedDataPacket obj)
        {
            var masterOrSlavePath = obj.bMaster ? _masterFolder : _slaveFolder;
            var directory = "";

            // Example: a slave packet with dataType 7 (DATATYPE_MATRIX) and index 12 goes to
            // root/MATRIX/SLAVE/12.bin.
            switch(obj.dataType)
            {
                case DATATYPE_LINEAR:
                    directory = Path.Combine(_linearFolder, masterOrSlavePath);
                    break;

                case DATATYPE_LINEAR_PROCESSED:
                    directory = Path.Combine(_linearProcessedFolder, masterOrSlavePath);
                    break;

                case DATATYPE_MATRIX:
                    directory = Path.Combine(_matrixFolder, masterOrSlavePath);
                    break;

                case DATATYPE_MATRIX_PROCESSED:
                    directory = Path.Combine(_matrixProcessedFolder, masterOrSlavePath);
                    break;

                case DATATYPE_CHECK:
                    if(obj.bMaster)
                    {
                        directory = _sensorCheckFolder;
                        break;
                    }
                    else
                    {
                        return;
                    }
                    

                default:
                    return;
            }

            var path = Path.Combine(_rootDirectoryToSave, directory);
            // The name depends only on dataIndex, so a repeated index in the same folder
            // overwrites the earlier file.
            var fileName = $"{obj.dataIndex}.bin";

            // Only the data array is written; unlike RawDataSaver, there is no header.
            SaveFile(path, fileName, new byte[][] { obj.data });

        }


    }
}
