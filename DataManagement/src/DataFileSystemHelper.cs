/*
 * Builds the folder path for each measurement mode under one base data path. Each private path
 * property joins BaseDataPath with one folder-name constant. Each public getter passes that result
 * through GetPathForMode, which returns it unchanged. The joins are redone on every call, so
 * setting BaseDataPath after construction moves every later path. Nothing here creates or checks
 * the folders.
 */
using System.IO;


namespace DataManagement
{
    public class DataFileSystemHelper
    {
        private const string ASCAN_FOLDER = "ASCAN";
        private const string METROLOGY_FOLDER = "METROLOGY";
        private const string BSCAN_FOLDER = "BSCAN";
        private const string CRACK_FOLDER = "CRACK";
        private const string MAP_FOLDER = "MAP";
        private const string SELFCHECK_FOLDER = "SELFCHECK";
        private const string FLATWAVE_FOLDER = "FLATWAVE";
        private const string CHIRP_FOLDER = "CHIRP";
        private const string LAUS_FOLDER = "LAUS";

        /// <summary>
        /// dataPath is not checked; if it is null, every later Path.Combine throws
        /// ArgumentNullException.
        /// </summary>
        public DataFileSystemHelper(string dataPath)
        {
            BaseDataPath = dataPath;
        }

        /// <summary>
        /// Read afresh by every path property, so the getters always reflect the current value, not
        /// the one passed to the constructor.
        /// </summary>
        public string BaseDataPath { get; set; }

        private string ASCAN_PATH
        {
            // Example: with BaseDataPath "D:\data" this gives "D:\data\ASCAN" on Windows; the
            // other eight properties follow the same pattern with their own constant.
            get { return Path.Combine(BaseDataPath, ASCAN_FOLDER); }
        }

        private string METROLOGY_PATH
        {
            get { return Path.Combine(BaseDataPath, METROLOGY_FOLDER); }
        }

        private string BSCAN_PATH
        {
            get { return Path.Combine(BaseDataPath, BSCAN_FOLDER); }
        }

        private string CRACK_PATH
        {
            get { return Path.Combine(BaseDataPath, CRACK_FOLDER); }
        }

        private string MAP_PATH
        {
            get { return Path.Combine(BaseDataPath, MAP_FOLDER); }
        }

        private string SELFCHECK_PATH
        {
            get { return Path.Combine(BaseDataPath, SELFCHECK_FOLDER); }
        }

        private string FLATWAVE_PATH
        {
            get { return Path.Combine(BaseDataPath, FLATWAVE_FOLDER); }
        }

        private string CHIRP_PATH
        {
            get { return Path.Combine(BaseDataPath, CHIRP_FOLDER); }
        }

        private string LAUS_PATH
        {
            get { return Path.Combine(BaseDataPath, LAUS_FOLDER); }
        }

        /// <summary>
        /// An identity pass-through; because it is not virtual, a derived class cannot use it to
        /// change what the public getters return.
        /// </summary>
        protected string GetPathForMode(string modePath)
        {
            return modePath;
        }

        public string GetAscanPath()
        {
            return GetPathForMode(ASCAN_PATH);
        }

        public string GetMetrologyPath()
        {
            return GetPathForMode(METROLOGY_PATH);
        }

        public string GetBscanPath()
        {
            return GetPathForMode(BSCAN_PATH);
        }

        public string GetCrackPath()
        {
            return GetPathForMode(CRACK_PATH);
        }

        public string GetMapPath()
        {
            return GetPathForMode(MAP_PATH);
        }

        public string GetSelfcheckPath()
        {
            return GetPathForMode(SELFCHECK_PATH);
        }

        public string GetFlatwavePath()
        {
            return GetPathForMode(FLATWAVE_PATH);
        }

        public string GetChirpPath()
        {
            return GetPathForMode(CHIRP_PATH);
        }

        public string GetLausPath()
        {
            return GetPathForMode(LAUS_PATH);
        }
    }
}
