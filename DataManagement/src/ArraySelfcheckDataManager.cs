/*
 * Writes one self-check result as four raw binary files in one folder. Each array is turned into
 * bytes by DataTypeConvertor and then written by FileHelper under the root path given at
 * construction. A file of the same name is replaced.
 */
using System.IO;

namespace DataManagement
{
    public class ArraySelfcheckDataManager
    {
        protected const string RAW_DATA_FILE = "raw_data.bin";
        protected const string STATUS_FILE = "status.bin";
        protected const string MEDB_FILE = "medb.bin";
        protected const string SIMPC_FILE = "simpc.bin";

        protected string _rootPath;

        public ArraySelfcheckDataManager(string dataPath)
        {
            _rootPath = dataPath;
        }

        /// <summary>
        /// File names are fixed, so a second Save on the same manager overwrites the previous set.
        /// FileHelper catches and traces its own errors, so a failed write does not stop the later
        /// ones.
        /// </summary>
        public void Save(short[] rawData, bool[] status, float[] medb, float[] simpc)
        {
            SaveToFile(RAW_DATA_FILE, DataTypeConvertor.ToBytes(rawData));
            SaveToFile(STATUS_FILE, DataTypeConvertor.ToBytes(status));
            SaveToFile(MEDB_FILE, DataTypeConvertor.ToBytes(medb));
            SaveToFile(SIMPC_FILE, DataTypeConvertor.ToBytes(simpc));
        }

        protected void SaveToFile(string fileName, byte[] data)
        {
            FileHelper.SaveDataToFile(Path.Combine(_rootPath, fileName), data);
        }
    }
}
