/*
 * Reads and writes the files of one shot measurement inside a caller-given folder, each kind of
 * data under its own fixed file name. The three byte-array kinds share SaveData and LoadData,
 * which only join the folder and file name and hand off to FileHelper. Configuration and
 * parameters first delete any existing file, then write the new one. LoadConfiguration reads the
 * configuration file twice: once to learn its version, then again as the type matching that
 * version, converting it to the current ShotConfiguration. No state is kept between calls, so
 * every call needs the folder path.
 */
using System.IO;
using MiraNeoParameters;

namespace DataManagement
{
    /// <summary>
    /// Class that provides write and read operations for files of shot measurements.
    /// </summary>
    public class ShotFileOperations
    {
        /// <summary>
        /// Saves and loads of the same kind meet only through these fixed names, so changing one
        /// stops older folders from being read.
        /// </summary>
        protected string CONFIG_FILE { get => "config.m3d"; }
        protected string SPEED_DATA_FILE { get => "vel_data.bin"; }
        protected string RAW_DATA_FILE { get => "raw_data.bin"; }
        protected string SAFT_DATA_FILE { get => "saft_data.bin"; }
        protected string PARAMS_FILE { get => "params.txt"; }
        protected string IMAGE_FILE { get => "rec_image.jpg"; }

        public void SaveConfiguration(string folderPath, ShotConfiguration config)
        {
            string path = Path.Combine(folderPath, CONFIG_FILE);
            // Any earlier configuration file is removed before serializing; the parameters file
            // follows the same delete-then-write order.
            if (File.Exists(path))
                File.Delete(path);
            FileHelper.SerializeToFile(path, config);
        }
        public void SaveSpeedData(string folderPath, byte[] data)
        {
            SaveData(folderPath, SPEED_DATA_FILE, data);
        }
        public void SaveRawData(string folderPath, byte[] data)
        {
            SaveData(folderPath, RAW_DATA_FILE, data);
        }
        public void SaveSaftData(string folderPath, byte[] data)
        {
            SaveData(folderPath, SAFT_DATA_FILE, data);
        }
        /// <summary>
        /// The speed, raw and SAFT savers differ only in the file name they pass here.
        /// </summary>
        protected void SaveData(string folderPath, string fileName, byte[] data)
        {
            FileHelper.SaveDataToFile(Path.Combine(folderPath, fileName), data);
        }

        public void SaveParameters(string folderPath, string[] content)
        {
            string path = Path.Combine(folderPath, PARAMS_FILE);
            if (File.Exists(path))
                File.Delete(path);
            FileHelper.SaveContentToFile(path, content);
        }
        public void SaveScreenshot(string folderPath, Stream screenshot)
        {
            // With no screenshot, no image file is written and an image already in the folder is
            // left in place.
            if (screenshot == null)
                return;
            FileHelper.SaveStreamToFile(Path.Combine(folderPath, IMAGE_FILE), screenshot);
        }

        public ShotConfiguration LoadConfiguration(string folderPath)
        {
            // This first read only probes the version; a missing file or missing config section
            // makes the method return null.
            ShotVersionConfiguration ver = FileHelper.DeserializeFromFile<ShotVersionConfiguration>
                (Path.Combine(folderPath, CONFIG_FILE));

            if (ver?.config == null)
                return null;

            // Versions are compared as exact strings, so "1.3" is read as ShotConfiguration_1p3
            // and converted by ToCurrentVersion, while "1.30" would fall through.
            if (ver.config.version == "1.0")
            {
                var conf = FileHelper.DeserializeFromFile<ShotConfiguration_1p0>
                    (Path.Combine(folderPath, CONFIG_FILE));
                return conf.ToCurrentVersion();
            }
            if (ver.config.version == "1.1")
            {
                var conf = FileHelper.DeserializeFromFile<ShotConfiguration_1p1>
                    (Path.Combine(folderPath, CONFIG_FILE));
                return conf.ToCurrentVersion();
            }
            if (ver.config.version == "1.2")
            {
                var conf = FileHelper.DeserializeFromFile<ShotConfiguration_1p2>
                    (Path.Combine(folderPath, CONFIG_FILE));
                return conf.ToCurrentVersion();
            }
            if (ver.config.version == "1.3")
            {
                var conf = FileHelper.DeserializeFromFile<ShotConfiguration_1p3>
                    (Path.Combine(folderPath, CONFIG_FILE));
                return conf.ToCurrentVersion();
            }
            if (ver.config.version == "1.4")
            {
                var conf = FileHelper.DeserializeFromFile<ShotConfiguration_1p4>
                    (Path.Combine(folderPath, CONFIG_FILE));
                return conf.ToCurrentVersion();
            }

            // Any other version string, the current one included, is deserialized straight into
            // ShotConfiguration without conversion.
            ShotConfiguration config = FileHelper.DeserializeFromFile<ShotConfiguration>
                (Path.Combine(folderPath, CONFIG_FILE));
            return config;
        }

        public byte[] LoadSpeedData(string folderPath)
        {    
            return LoadData(folderPath, SPEED_DATA_FILE);
        }
        public byte[] LoadRawData(string folderPath)
        {
            return LoadData(folderPath, RAW_DATA_FILE);
        }
        public byte[] LoadSaftData(string folderPath)
        {
            return LoadData(folderPath, SAFT_DATA_FILE);
        }
        /// <summary>
        /// Shared by the three byte-array loaders, which differ only in file name.
        /// </summary>
        protected byte[] LoadData(string folderPath, string fileName)
        {
            return FileHelper.LoadDataFromFile(Path.Combine(folderPath, fileName));
        }
    }
}
