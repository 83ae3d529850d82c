using System;
using System.IO;
using MiraNeoParameters;
using ProcessingInterfaces;

namespace DataManagement
{
    /// <summary>
    /// Container for storing data of one shot measurement.
    /// Allows implementing save and load operations and their configurations.
    /// </summary>
    public class ShotMeasurementContainer : ISectorDataContainer
    {
        /// <summary>
        /// Set once by the constructor; it maps DataName to the measurement folder for every load,
        /// save and rename.
        /// </summary>
        protected MeasurementOperationsHelper _measurementOperationsHelper;
        /// <summary>
        /// Raised when a data description is changed due to renaming or clearing of Container.
        /// </summary>
        public event Action<DataItemModel> DataDescriptionChanged;

        private DataItemModel _dataDescription;        
        /// <summary>
        /// The arrays are not tied to each other by length. Only null versus non-null matters for
        /// HasRawData and HasSaftData.
        /// </summary>
        protected short[] SpeedData = null;
        protected short[] RawData = null;
        protected ushort[] SaftData = null;
        /// <summary>
        /// After SetScreenshot the container owns this stream. ClearMeasurement releases it, and
        /// SaveMeasurement does too unless told otherwise.
        /// </summary>
        protected Stream Screenshot = null;

        /// <summary>
        /// Creates an instance of the class initializing the required operations helper.
        /// </summary>
        /// <param name="measurementOperationsHelper"></param>
        public ShotMeasurementContainer(MeasurementOperationsHelper measurementOperationsHelper)
        {
            _measurementOperationsHelper = measurementOperationsHelper;
        }

        /// <summary>
        /// Description of the stored measurement data.
        /// Value is null in case it is a runtime only measurement and not yet saved.
        /// </summary>
        /// <remarks>
        /// The DataDescriptionChanged event is raised with the new value.
        /// </remarks>
        public DataItemModel DataDescription
        {
            get => _dataDescription;
            set
            {
                _dataDescription = value;
                DataDescriptionChanged?.Invoke(_dataDescription);
            }
        }

        /// <summary>
        /// Is true in case it is a runtime only measurement and not yet saved.
        /// </summary>
        public bool IsRuntime => DataDescription == null;

        /// <summary>
        /// Is true in case DataDescription is not null and the measurement has been autosaved.
        /// </summary>
        public bool IsAutosaved => DataDescription != null && DataDescription.IsAutoSaved;

        /// <summary>
        /// Is true in case DataDescription is not null and the measurement has been saved
        /// by the user (not autosaved).
        /// </summary>
        public bool IsOffline => DataDescription != null && !DataDescription.IsAutoSaved;

        /// <summary>
        /// Database ID of the measurement.
        /// Value is -1 in case it is a runtime only measurement and not yet saved.
        /// </summary>
        public int ID => DataDescription?.ID ?? -1;

        /// <summary>
        /// User measurement name.
        /// Value is an empty string in case it is a runtime only measurement and not yet saved.
        /// </summary>
        public string DataName => DataDescription?.DataName ?? "";

        /// <summary>
        /// Is true in case the container holds some raw data.
        /// </summary>
        public bool HasRawData => SpeedData != null && RawData != null;

        /// <summary>
        /// Is true in case the container holds the reconstructed image and raw data.
        /// </summary>
        public bool HasSaftData => HasRawData && SaftData != null;

        /// <summary>
        /// Is true in case the container holds the reconstructed image and raw data and speed data.
        /// </summary>
        public bool IsFullMeasurement => HasSaftData;

        /// <summary>
        /// Removes all data from the container.
        /// </summary>
        public void ClearMeasurement()
        {
            // Going through the property raises DataDescriptionChanged with null, and the
            // container becomes a runtime measurement again.
            DataDescription = null;
            SpeedData = null;
            RawData = null;
            SaftData = null;
            ClearScreenshot();
        }

        private void ClearScreenshot()
        {
            if (Screenshot != null)
            {
                Screenshot.Close();
                Screenshot.Dispose();
                Screenshot = null;
            }
        }

        /// <summary>
        /// Sets the container raw data.
        /// </summary>
        /// <param name="speedData">Array of speed data</param>
        /// <param name="rawData">Array of raw data</param>
        public void SetRawData(short[] speedData, short[] rawData)
        {
            // Keeps the caller's arrays without copying, so later writes by the caller to those
            // arrays show up here.
            SpeedData = speedData;
            RawData = rawData;
        }

        /// <summary>
        /// Copies the container raw speed data to a given buffer.
        /// </summary>
        /// <param name="array"></param>
        public void GetSpeedData(short[] array)
        {
            // The target must hold at least SpeedData.Length elements, or BlockCopy throws. If no
            // data is stored, the target stays untouched.
            if (SpeedData != null)
                Buffer.BlockCopy(SpeedData, 0, array, 0, SpeedData.Length * sizeof(short));
        }

        /// <summary>
        /// Copies the container raw data to a given buffer.
        /// </summary>
        /// <param name="array"></param>
        public void GetRawData(short[] array)
        {
            // The target must hold at least RawData.Length elements, or BlockCopy throws. If no
            // data is stored, the target stays untouched.
            if (RawData != null)
                Buffer.BlockCopy(RawData, 0, array, 0, RawData.Length * sizeof(short));
        }

        /// <summary>
        /// Copies the data of the given array into the container reconstruction data,
        /// creating the container array if needed.
        /// </summary>
        /// <param name="array"></param>
        public void SetRecData(ushort[] array)
        {
            int dataLen = array.Length;
            // The existing array is reused when the length matches. Otherwise a new one is
            // allocated, so the caller's array is never kept.
            if(SaftData == null || SaftData.Length != dataLen)
            {
                SaftData = new ushort[dataLen];
            }
            // BlockCopy counts bytes. For example, 1000 values are 2000 bytes.
            Buffer.BlockCopy(array, 0, SaftData, 0, dataLen * sizeof(ushort));
        }

        /// <summary>
        /// Has no effect.
        /// </summary>
        /// <param name="ovf"></param>
        /// <param name="velocity"></param>
        /// <param name="delay"></param>
        public void SetComputedValues(bool ovf, int velocity, int delay)
        {
        }

        /// <summary>
        /// Assigns the screenshot stream for use.
        /// </summary>
        /// <param name="screenshot"></param>
        public void SetScreenshot(Stream screenshot)
        {
            Screenshot = screenshot;
        }

        /// <summary>
        /// Loads the current measurement from the DataDescription DataName.
        /// </summary>
        /// <returns></returns>
        public ShotConfiguration LoadMeasurement()
        {
            string location = _measurementOperationsHelper.GetFullFolderPath(DataName);

            ShotFileOperations operations = new ShotFileOperations();
            // The configuration upgrade below reads RawData.Length, so raw data must already be
            // loaded when it runs.
            ShotConfiguration config = operations.LoadConfiguration(location);
            SpeedData = DataTypeConvertor.ToShorts(operations.LoadSpeedData(location));
            RawData = DataTypeConvertor.ToShorts(operations.LoadRawData(location));
            SaftData = DataTypeConvertor.ToUshorts(operations.LoadSaftData(location));
            Screenshot = null; //no screenshot on loading a product, even if it exists on disk

            if (config != null)
            {
                if (config.config.version == "1.0" || config.config.version == "1.2")
                {
                    // 2048 * 56 = 114,688 samples. Any other raw data length in a version 1.0 or
                    // 1.2 measurement forces configuration_type 1.
                    if (RawData != null && RawData.Length != 2048 * 56)
                        config.config.configuration_type = 1;
                }
            }

            // A load counts only if the configuration, speed, raw and SAFT data are all present.
            // Otherwise everything is cleared, including DataDescription, and null is returned.
            if(config==null || !IsFullMeasurement)
            {
                ClearMeasurement();
                config = null;
            }

            return config;
        }

        /// <summary>
        /// Saves the current measurement to the DataDescription DataName.
        /// </summary>
        /// <param name="config"></param>
        /// <param name="parameters"></param>
        /// <param name="doDisposeScreenshotStream"></param>
        public void SaveMeasurement(ShotConfiguration config, string[] parameters,
            bool doDisposeScreenshotStream = true)
        {
            try
            {
                string location = _measurementOperationsHelper.GetFullFolderPath(DataName);

                ShotFileOperations operations = new ShotFileOperations();
                // The files are written in this order. If a step throws, the later files are not
                // written, but the screenshot is still released in finally.
                operations.SaveConfiguration(location, config);            
                operations.SaveParameters(location, parameters);
                operations.SaveSpeedData(location, DataTypeConvertor.ToBytes(SpeedData));
                operations.SaveRawData(location, DataTypeConvertor.ToBytes(RawData));
                operations.SaveSaftData(location, DataTypeConvertor.ToBytes(SaftData));
                operations.SaveScreenshot(location, Screenshot);
            }
            finally
            {
                // Pass false to keep the stream, for example to save the same screenshot again.
                if (doDisposeScreenshotStream)
                    ClearScreenshot();
            }
        }

        /// <summary>
        /// Re-saves an existing measurement with changed configuration and 
        /// parameters to the same location.
        /// </summary>
        /// <param name="config"></param>
        /// <param name="parameters"></param>
        public void ResaveConfiguration(ShotConfiguration config, string[] parameters)
        {
            string location = _measurementOperationsHelper.GetFullFolderPath(DataName);
            ShotFileOperations operations = new ShotFileOperations();
            operations.SaveConfiguration(location, config);
            operations.SaveParameters(location, parameters);
        }

        /// <summary>
        /// Re-saves an existing measurement with changed configuration, parameters
        /// and the reconstructed data to the same location.
        /// </summary>
        /// <param name="config"></param>
        /// <param name="parameters"></param>
        public void ResaveReconstruction(ShotConfiguration config, string[] parameters)
        {
            string location = _measurementOperationsHelper.GetFullFolderPath(DataName);
            ShotFileOperations operations = new ShotFileOperations();
            operations.SaveConfiguration(location, config);
            operations.SaveParameters(location, parameters);
            operations.SaveSaftData(location, DataTypeConvertor.ToBytes(SaftData));
        }

        /// <summary>
        /// Sets the measurement name by assigning a name a tmp folder for autosaved measurments or by
        /// renaming an already saved measurement.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool SetMeasurementName(string name)
        {
            if(IsAutosaved)
            {
                // The helper supplies a new DataDescription. Assigning it raises
                // DataDescriptionChanged.
                DataDescription = _measurementOperationsHelper.RenameTmpFolder(name);
                return true;
            }
            else
            {
                if (_measurementOperationsHelper.RenameMeasurementFolder(DataName, name))
                {
                    // This changes the existing object instead of assigning the property, so
                    // DataDescriptionChanged is not raised here.
                    DataDescription.DataName = name;
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Creates data arrays for each sector and assigns the corresponding data of SaftData.
        /// They are normalized in the next processing step for display.
        /// </summary>
        /// <param name="sectorWidth"></param>
        /// <param name="sectorHeight"></param>
        /// <param name="sectorCount"></param>
        /// <returns>Two dimensional array: dim1: sector index, dim2: denomalized sector data</returns>
        public ushort[][] CreateScreenData(int sectorWidth, int sectorHeight, int sectorCount)
        {
            // Sectors lie back to back in SaftData. For example, 100x50 sectors give 5000 values
            // each, and sector 2 starts at element 10000.
            int sectorLength = sectorWidth * sectorHeight;
            ushort[][] dataArray = new ushort[sectorCount][];

            for (int i = 0; i < sectorCount; i++)
            {
                dataArray[i] = new ushort[sectorLength];
                // A sector that SaftData does not fully cover is left all zero, with no partial
                // copy. For 3 such sectors, SaftData needs at least 15000 values.
                if(SaftData != null && SaftData.Length >= i * sectorLength + sectorLength)
                    Buffer.BlockCopy(SaftData, i * sectorLength * sizeof(ushort), 
                        dataArray[i], 0, sectorLength * sizeof(ushort));
            }
            return dataArray;
        }
    }
}
