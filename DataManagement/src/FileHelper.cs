/*
 * File read and write helpers that catch every exception and send it to Trace instead of throwing.
 * Callers therefore see a failure only as a null or empty result, or as a file that was not
 * written. Bytes, text and streams are written with FileMode.Create, which replaces any existing
 * file. The text and stream writers first create the parent folder through FileSystemHelper, and
 * objects are stored as one line of SerializerHelper text.
 */
using System.Diagnostics;
using System.IO;

namespace DataManagement
{
    public static class FileHelper
    {
        /// <summary>
        /// Unlike the writers below, this does not create the parent folder, so a missing directory
        /// is only traced and nothing is written.
        /// </summary>
        public static void SaveDataToFile(string filePath, byte[] data)
        {
            try
            {
                using (Stream fileStream = new FileStream(filePath, FileMode.Create))
                {
                    fileStream.Write(data, 0, data.Length);
                }
            }
            catch (System.Exception e)
            {
                Trace.WriteLine(e);
            }
        }

        /// <summary>
        /// Returns null when the file cannot be read, including when it does not exist.
        /// </summary>
        public static byte[] LoadDataFromFile(string filePath)
        {
            byte[] data = null;
            try
            {
                data = File.ReadAllBytes(filePath);
            }
            catch (System.Exception e)
            {
                Trace.WriteLine(e);
            }
            return data;
        }

        public static void SerializeToFile<TType>(string filePath, TType data)
        {
            // The reader takes back only the first line, so the round trip works only if the
            // serialized text has no line breaks.
            string str = SerializerHelper.Serialize(data, false);
            SaveStringToFile(filePath, str);
        }

        private static void SaveStringToFile(string filePath, string str)
        {
            try
            {
                string directory = Path.GetDirectoryName(filePath);
                if (!string.IsNullOrEmpty(directory))
                {
                    FileSystemHelper.CreateDirectoryIfNotExists(directory);
                }

                using (Stream fileStream = new FileStream(filePath, FileMode.Create))
                {
                    using (StreamWriter sw = new StreamWriter(fileStream))
                    {
                        sw.WriteLine(str);
                    }
                }
            }
            catch (System.Exception e)
            {
                Trace.WriteLine(e);
            }
        }

        /// <summary>
        /// Returns null if the file is missing, empty or unreadable, or if deserialization throws;
        /// the class constraint is what allows null as a result.
        /// </summary>
        public static TType DeserializeFromFile<TType>(string filePath) where TType : class
        {
            string str = LoadStringFormFile(filePath);

            try
            {
                if (!string.IsNullOrEmpty(str))
                {
                    return SerializerHelper.Deserialize<TType>(str);
                }
            }
            catch (System.Exception e)
            {
                Trace.WriteLine(e);
            }
            return null;
        }

        /// <summary>
        /// Returns "" for a missing file, and ReadLine gives null for a zero-length file; the
        /// caller's IsNullOrEmpty check covers both.
        /// </summary>
        private static string LoadStringFormFile(string filePath)
        {
            var str = "";
            try
            {
                if (File.Exists(filePath))
                {
                    using (Stream fileStream = new FileStream(filePath, FileMode.Open))
                    {
                        using (StreamReader sr = new StreamReader(fileStream))
                        {
                            str = sr.ReadLine();
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                Trace.WriteLine(e);
            }
            return str;
        }

        public static void SaveContentToFile(string filePath, string[] content)
        {
            try
            {
                string directory = Path.GetDirectoryName(filePath);
                if (!string.IsNullOrEmpty(directory))
                {
                    FileSystemHelper.CreateDirectoryIfNotExists(directory);
                }

                // Writes each array element as its own line and replaces any existing file.
                File.WriteAllLines(filePath, content);
            }
            catch (System.Exception e)
            {
                Trace.WriteLine(e);
            }
        }

        public static void SaveStreamToFile(string filePath, Stream content)
        {
            try
            {
                string directory = Path.GetDirectoryName(filePath);
                if (!string.IsNullOrEmpty(directory))
                {
                    FileSystemHelper.CreateDirectoryIfNotExists(directory);
                }

                using (Stream fileStream = new FileStream(filePath, FileMode.Create))
                {
                    // Rewinds the source so the whole stream is copied whatever its position; a
                    // non-seekable stream throws here and is traced. The source stream is not
                    // disposed here.
                    content.Seek(0, SeekOrigin.Begin);
                    content.CopyTo(fileStream);
                }
            }
            catch (System.Exception e)
            {
                Trace.WriteLine(e);
            }
        }
    }
}
