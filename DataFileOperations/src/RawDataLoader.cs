/*
 * Reads back the dataType/N/index.txt layout that RawDataSaver writes. The constructor lists the
 * numbered step directories under dataDirectory/dataType. Each LoadNextDataPacket call loads every
 * numbered file of the next step, skipping a fixed header. Steps are visited in numeric order and
 * wrap around, so repeated calls cycle through them.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

namespace DataFileOperations
{
    public class RawDataLoader
    {
        #region FIELDS

        private readonly string _dataDirectory;
        private readonly string _dataType;
        private List<string> _dataDirs;
        private int _dataCounter;

        /// <summary>
        /// Bytes skipped at the start of each file before the payload.
        /// </summary>
        protected const int HEADER_LENGTH = 16;

        #endregion

        #region CONSTRUCTOR

        public RawDataLoader(string dataDirectory, string dataType)
        {
            _dataDirectory = dataDirectory;
            _dataType = dataType;

            var pathToLoad = Path.Combine(_dataDirectory, _dataType);

            if (!Directory.Exists(pathToLoad))
            {
                throw new DirectoryNotFoundException();
            }

            _dataDirs = EnumerateDataSteps(pathToLoad);
        }

        #endregion

        #region METHODS

        /// <summary>
        /// A name that is not an integer maps to -1. Sorting as integers puts 10 after 9, unlike
        /// string order. Returns null when there are no subdirectories.
        /// </summary>
        private List<string> EnumerateDataSteps(string dirPath)
        {
            var directoryNames = Directory.GetDirectories(dirPath).Select(s =>
            {
                return int.TryParse(Path.GetFileName(s), out int val) ? val : -1;
            }).ToList();

            if (directoryNames.Any())
            {
                directoryNames.Sort();
                return directoryNames.Select(n => Path.Combine(dirPath, n.ToString())).ToList();
            }

            return null;
        }

        public List<RawDataPacket> LoadNextDataPacket()
        {
            if (_dataDirs.Count <= _dataCounter)
            {
                return null;
            }

            var dataDir = _dataDirs[_dataCounter];
            // The modulo wraps the cursor: with 3 steps, after index 2 it returns to 0. The check
            // above therefore returns null only for an empty list.
            _dataCounter = (_dataCounter + 1) % _dataDirs.Count;

            var packet = new List<RawDataPacket>();

            // files starts as the step's subdirectory list and is replaced whenever the step
            // contains files.
            var files = EnumerateDataSteps(dataDir);

            var fileNames = Directory.GetFiles(dataDir).Select(s =>
            {
                return int.TryParse(Path.GetFileNameWithoutExtension(s), out int val) ? val : -1;
            }).ToList();

            if (fileNames.Any())
            {
                fileNames.Sort();
                // Paths are rebuilt in numeric order as "<n>.txt", whatever each file's real
                // extension.
                files = fileNames.Select(n => Path.Combine(dataDir, n.ToString() + ".txt")).ToList();
            }

            foreach (var file in files)
            {
                var dataIndex = int.Parse(Path.GetFileNameWithoutExtension(file));

                var rawData = LoadData(file);

                // Only data and dataIndex are filled; header, dataType and bMaster keep their
                // defaults.
                packet.Add(new RawDataPacket()
                {
                    data = rawData,
                    dataIndex = dataIndex
                });
            }

            return packet;
        }

        private byte[] LoadData(string dataFilePath)
        {
            if (!File.Exists(dataFilePath))
            {
                throw new FileNotFoundException($"File '{dataFilePath}' with raw data is not found");
            }

            byte[] rawData;

            using (BinaryReader dataReader = new BinaryReader(File.OpenRead(dataFilePath)))
            {
                dataReader.BaseStream.Position = HEADER_LENGTH;

                // A 1040-byte file yields 1040 - 16 = 1024 payload bytes. A file shorter than 16
                // bytes gives a negative length, and the allocation throws.
                int dataLength = (int)dataReader.BaseStream.Length - HEADER_LENGTH;

                rawData = new byte[dataLength];

                var len = dataReader.Read(rawData, 0, dataLength);

                // A short read is reported as an exception, not retried.
                if (dataLength != len)
                {
                    throw new InvalidOperationException($"Bytes to read is {dataLength}. Bytes read is {len}");
                }
            }

            return rawData;
        }

        #endregion
    }
}
