using System;
using System.Diagnostics;
using System.IO;
using MiraNeoParameters;

namespace DataManagement
{
    /// <summary>
    /// implem ukladani kontejneru do souboru pro mapu
    /// </summary>
    public class MapFileOperations
    {
        /// <summary>
        /// jmeno souboru s config daty
        /// </summary>
        protected const string CONFIG_FILE = "config.m3d";
        /// <summary>
        /// data soubor
        /// </summary>
        protected const string SPEED_DATA_FILE = "vel_data.bin";
        /// <summary>
        /// raw data
        /// </summary>
        protected const string RAW_DATA_FILE = "raw_data.bin";

        /// <summary>
        /// spocitana data
        /// </summary>
        protected const string SAFT_DATA_FILE = "saft_data.bin";

        /// <summary>
        /// hodnoty parametru
        /// </summary>
        protected const string PARAMS_FILE = "params.txt";

        /// <summary>
        /// screenshot
        /// </summary>
        protected const string IMAGE_FILE = "rec_image.jpg";

        /// <summary>
        /// ulozit config do souboru .m3d
        /// </summary>
        /// <param name="folderPath"></param>
        /// <param name="config"></param>
        public void SaveConfiguration(string folderPath, MapConfiguration config)
        {
            FileHelper.SerializeToFile(Path.Combine(folderPath, CONFIG_FILE), config);
        }

        /// <summary>
        /// ulozit speed data to binaryfile
        /// </summary>
        /// <param name="folderPath"></param>
        /// <param name="data"></param>
        public void SaveSpeedData(string folderPath, byte[] data)
        {
            SaveData(folderPath, SPEED_DATA_FILE, data);
        }
        /// <summary>
        /// ulozit Raw data to binaryfile
        /// </summary>
        /// <param name="folderPath"></param>
        /// <param name="data"></param>
        public void SaveRawData(string folderPath, byte[] data)
        {
            SaveData(folderPath, RAW_DATA_FILE, data);
        }
        /// <summary>
        /// ulozit spocitana data to binaryfile
        /// </summary>
        /// <param name="folderPath"></param>
        /// <param name="data"></param>
        public void SaveSaftData(string folderPath, byte[] data)
        {
            SaveData(folderPath, SAFT_DATA_FILE, data);
        }

        /// <summary>
        /// ulozit data do souboru (neco.bin) do adresare "neco"
        /// dirs se vytvori pokud neexistuji
        /// </summary>
        protected void SaveData(string folderPath, string fileName, byte[] data)
        {
            FileHelper.SaveDataToFile(Path.Combine(folderPath, fileName), data);
        }

        /// <summary>
        /// ulozi parametry z main boxu, ktere jsou pouzity pri mereni a je to text po radkach v poli stringu
        /// </summary>
        /// <param name="folderPath"></param>
        /// <param name="content"></param>
        public void SaveParameters(string folderPath, string[] content)
        {
            // Any old file is deleted first; a failed delete is only logged and the write still
            // goes ahead.
            string paramsFilePath = Path.Combine(folderPath, PARAMS_FILE);
            try
            {
                //delete old params file
                if (File.Exists(paramsFilePath))
                {
                    File.Delete(paramsFilePath);
                }
            }
            catch (Exception e)
            {
                Trace.TraceError($"Error deleting file {paramsFilePath} : {e}");
            }
            FileHelper.SaveContentToFile(paramsFilePath, content);
        }

        /// <summary>
        /// ulozit screenshot GUI
        /// </summary>
        /// <param name="folderPath"></param>
        /// <param name="screenshot"></param>
        public void SaveScreenshot(string folderPath, Stream screenshot)
        {
            if (screenshot == null)
                return;

            FileHelper.SaveStreamToFile(Path.Combine(folderPath, IMAGE_FILE), screenshot);
        }


        /// <summary>
        /// nacist konfiguraci
        /// </summary>
        /// <param name="folderPath"></param>
        /// <returns></returns>
        public MapConfiguration LoadConfiguration(string folderPath)
        {
            string path = Path.Combine(folderPath, CONFIG_FILE);

            // The file is first read only for its version field, then read again with the matching
            // type and converted to the current layout.
            var ver = FileHelper.DeserializeFromFile<MapVersionConfiguration>(path);
            if (ver?.config is null)
                return null;

            if (ver.config.version == "1.0")
                return FileHelper.DeserializeFromFile<MapConfiguration_1p0>(path).ToCurrentVersion();
            else if (ver.config.version == "1.1")
                return FileHelper.DeserializeFromFile<MapConfiguration_1p1>(path).ToCurrentVersion();
            else if (ver.config.version == "1.2")
                return FileHelper.DeserializeFromFile<MapConfiguration_1p2>(path).ToCurrentVersion();
            else if (ver.config.version == "1.3")
                return FileHelper.DeserializeFromFile<MapConfiguration_1p3>(path).ToCurrentVersion();
            else if (ver.config.version == "1.4")
                return FileHelper.DeserializeFromFile<MapConfiguration_1p4>(path).ToCurrentVersion();
            else
                return FileHelper.DeserializeFromFile<MapConfiguration>(path);
        }

        /// <summary>
        /// nacist speed data
        /// </summary>
        /// <param name="folderPath"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public byte[] LoadSpeedData(string folderPath, int x, int y)
        {
            return LoadData(folderPath, x, y, SPEED_DATA_FILE);
        }
        /// <summary>
        /// nacist raw data
        /// </summary>
        /// <param name="folderPath"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public byte[] LoadRawData(string folderPath, int x, int y)
        {
            return LoadData(folderPath, x, y, RAW_DATA_FILE);
        }
        /// <summary>
        /// nacist spocitana data
        /// </summary>
        /// <param name="folderPath"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public byte[] LoadSaftData(string folderPath, int x, int y)
        {
            return LoadData(folderPath, x, y, SAFT_DATA_FILE);
        }

        /// <summary>
        /// nacist data
        /// </summary>
        /// <param name="folderPath"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        protected byte[] LoadData(string folderPath, int x, int y, string fileName)
        {
            // Shot subfolders are named "x_y", matching CreateMapShotFolder.
            string curFolder = $"{x}_{y}";
            return FileHelper.LoadDataFromFile(Path.Combine(folderPath, Path.Combine(curFolder, fileName)));
        }
    }
}
