#define TRACE

#region Using Directives

using System;
using System.IO;
using System.Diagnostics;


#endregion

namespace DebugDataController
{
  /// <summary>
  /// The debug data controller.
  /// </summary>
  public class DebugDataController
  {
    /// <summary>
    /// The connection configuration.
    /// </summary>
    public class ConnectionConfiguration
    {
      public bool Is8x4 { get; set; }

      public bool Is16x4 { get; set; }

      public bool Is8x8 { get; set; }
    }

    /// <summary>
    /// Gets or sets the debug folder.
    /// </summary>
    /// <value>
    /// The debug folder.
    /// </value>
    public string DebugFolder { get; set; }

    /// <summary>
    /// Gets the Raw debug folder.
    /// </summary>
    /// <value>
    /// The Raw debug folder.
    /// </value>
    protected string _rawFolder => Path.Combine(DebugFolder, "RAW");

    /// <summary>
    /// Gets the Sorted debug folder.
    /// </summary>
    /// <value>
    /// The Sorted debug folder.
    /// </value>
    protected string _sortedFolder => Path.Combine(DebugFolder, "SORTED");

    /// <summary>
    /// Gets the Application debug folder.
    /// </summary>
    /// <value>
    /// The Application debug folder.
    /// </value>
    protected string _applicationFolder => Path.Combine(DebugFolder, "APP");

    /// <summary>
    /// Gets the log folder.
    /// </summary>
    /// <value>
    /// The log folder.
    /// </value>
    protected string _logFolder => Path.Combine(DebugFolder, "LOG");

    /// <summary>
    /// Gets the emulator folder.
    /// </summary>
    /// <value>
    /// The emulator folder.
    /// </value>
    protected string _emulatorFolder => Path.Combine(DebugFolder, "EMULATOR");

    /// <summary>
    /// true - Do save raw data
    /// </summary>
    public bool DoSaveRawData;

    /// <summary>
    /// true - Do save sorted data
    /// </summary>
    public bool DoSaveSortedData;

    /// <summary>
    /// true - Do save application data
    /// </summary>
    public bool DoSaveApplicationData;

    /// <summary>
    /// true - Do log ascan
    /// </summary>
    public bool DoLogAscan;

    /// <summary>
    /// The raw data saver.
    /// </summary>
    protected DataFileOperations.RawDataSaverController RawDataSaver;

    /// <summary>
    /// The sorted data saver.
    /// </summary>
    protected DataFileOperations.SortedDataSaverController SortedDataSaver;

    /// <summary>
    /// The application data saver.
    /// </summary>
    protected ApplicationDataSaverController ApplicationDataSaver;

    /// <summary>
    /// The application data loader.
    /// </summary>
    protected ApplicationDataLoaderController ApplicationDataLoader;

    /// <summary>
    /// The ascan data logger
    /// </summary>
    protected BatteryStatusLoggerController AscanDataLogger;

    /// <summary>
    /// The emulator data loader.
    /// </summary>
    protected EmulatorDataController EmulatorDataLoader;

    /// <summary>
    /// Initialises this instance.
    /// </summary>
    public void Init()
    {
      // Subscribing comes before the folder and savers exist, so a packet published during Init
      // finds a null saver and is dropped by the null-conditional calls.
      PubSub.Hub.Default.Subscribe<DataToSaveLinear>(this, SaveBscanLinearData);
      PubSub.Hub.Default.Subscribe<DataToSaveMatrix>(this, SaveBscanMatrixData);

      try
      {
        // A failure here is only traced; the sub-savers still get their paths and may hit the same
        // error later.
        if (!Directory.Exists(DebugFolder))
        {
          Directory.CreateDirectory(DebugFolder);
        }
      }
      catch (Exception ex)
      {
        Trace.TraceWarning("DebugDataController.Init(): Unable to create directory " + DebugFolder + ", exception " + ex.Message);
      }

      // Each saver and logger is created only when its Do flag is set, so the flags must be
      // assigned before Init; setting them afterwards has no effect.
      InitRawDataSaver();
      InitSortedDataSaver();
      InitApplicationDataSaver();
      InitApplicationDataLoader();
      InitAscanDataLogger();
      InitEmulatorDataLoader();
    }

    /// <summary>
    /// Sets the connection configuration.
    /// </summary>
    /// <param name="connectionConfiguration">The connection configuration.</param>
    public void SetConnectionConfiguration(ConnectionConfiguration connectionConfiguration)
    {
      // Is8x4 wins when both flags are set. Is8x8, or neither flag, leaves the current saver and
      // loader unchanged.
      if (connectionConfiguration.Is8x4)
      {
        if (ApplicationDataSaver != null)
        {
          // The controller's saver has no file names until this runs, so B-scan and sensor-check
          // saves are skipped before a configuration is set.
          ApplicationDataSaver.DataSaver = new ApplicationDataSaver8x4(_applicationFolder);
        }

        if (ApplicationDataLoader != null)
        {
          // This replaces the loader's default, whose file names are empty and whose speed, linear
          // and matrix loads return null.
          ApplicationDataLoader.DataLoader = new ApplicationDataLoader8x4(_applicationFolder);
        }
      }
      else if (connectionConfiguration.Is16x4)
      {
        if (ApplicationDataSaver != null)
        {
          ApplicationDataSaver.DataSaver = new ApplicationDataSaver16x4(_applicationFolder);
        }

        if (ApplicationDataLoader != null)
        {
          ApplicationDataLoader.DataLoader = new ApplicationDataLoader16x4(_applicationFolder);
        }
      }
    }

    /// <summary>
    /// Init raw data saver.
    /// </summary>
    protected void InitRawDataSaver()
    {
      if (DoSaveRawData)
      {
        RawDataSaver = new DataFileOperations.RawDataSaverController(_rawFolder);
        RawDataSaver.Init();
      }
    }

    /// <summary>
    /// Init sorted data saver.
    /// </summary>
    protected void InitSortedDataSaver()
    {
      if (DoSaveSortedData)
      {
        SortedDataSaver = new DataFileOperations.SortedDataSaverController(_sortedFolder);
        SortedDataSaver.Init();
      }
    }

    /// <summary>
    /// Init application data saver.
    /// </summary>
    protected void InitApplicationDataSaver()
    {
      if (DoSaveApplicationData)
      {
        // Set the default saver. It could be changed later
        ApplicationDataSaver = new ApplicationDataSaverController();
        // DataSaver is left null here; SetConnectionConfiguration supplies it.
        ApplicationDataSaver.Init();
      }
    }

    /// <summary>
    /// Init application data loader.
    /// </summary>
    protected void InitApplicationDataLoader()
    {
      // Set the default loader. It could be changed later
      ApplicationDataLoader = new ApplicationDataLoaderController(_applicationFolder);
      // The loader is always created, whatever the flags, so the Load methods reach it and its own
      // null checks.
      ApplicationDataLoader.Init();
    }

    /// <summary>
    /// Initcializes the ascan data logger
    /// </summary>
    protected void InitAscanDataLogger()
    {
      if (DoLogAscan)
      {
        AscanDataLogger = new BatteryStatusLoggerController(_logFolder);
        AscanDataLogger.Init();
      }
    }

    /// <summary>
    /// Initializes the emulator data loader
    /// </summary>
    protected void InitEmulatorDataLoader()
    {
      // The emulator loader is always created; its constructor scans the MAP folder straight away.
      EmulatorDataLoader = new EmulatorDataController(_emulatorFolder);
      EmulatorDataLoader.Init();
    }

    /// <summary>
    /// Disposes the instance.
    /// </summary>
    public void Dispose()
    {
      // The battery logger is not disposed here.
      PubSub.Hub.Default.Unsubscribe(this);
      RawDataSaver?.Dispose();
      SortedDataSaver?.Dispose();
      ApplicationDataSaver?.Dispose();
      ApplicationDataLoader?.Dispose();
      EmulatorDataLoader?.Dispose();
    }

    /// <summary>
    /// Converts the array to the bytes.
    /// </summary>
    /// <param name="dataShort">The array of short.</param>
    /// <returns>Array of bytes.</returns>
    protected byte[] ConvertArrayToBytes(short[] dataShort)
    {
      // Each short becomes two bytes in machine byte order, e.g. 3 shorts give 6 bytes. A null
      // array throws.
      var outData = new byte[dataShort.Length * 2];
      Buffer.BlockCopy(dataShort, 0, outData, 0, outData.Length);
      return outData;
    }

    /// <summary>
    /// Converts the bytes to the array of short.
    /// </summary>
    /// <param name="dataByte">The array of bytes.</param>
    /// <returns>Array of short.</returns>
    protected short[] ConvertArrayToShorts(byte[] dataByte)
    {
      // An odd trailing byte has no room in the shorter array, so BlockCopy throws; e.g. 7 bytes
      // make a 3-short array but copying 7 bytes overflows it.
      var outData = new short[dataByte.Length / 2];
      Buffer.BlockCopy(dataByte, 0, outData, 0, dataByte.Length);
      return outData;
    }

    /// <summary>
    /// Saves the raw data acquired by Master board.
    /// </summary>
    /// <param name="dataType">The data type.</param>
    /// <param name="dataIndex">The index.</param>
    /// <param name="header">The data packet header.</param>
    /// <param name="data">The data to be saved.</param>
    public void SaveMasterRawData(string dataType, int dataIndex, byte[] header, byte[] data)
    {
      RawDataSaver?.SaveMasterRawData(dataType, dataIndex, header, data);
    }

    /// <summary>
    /// Saves the raw data acquired by Slave board.
    /// </summary>
    /// <param name="dataType">The data type.</param>
    /// <param name="dataIndex">The index.</param>
    /// <param name="header">The data packet header.</param>
    /// <param name="data">The data to be saved.</param>
    public void SaveSlaveRawData(string dataType, int dataIndex, byte[] header, byte[] data)
    {
      RawDataSaver?.SaveSlaveRawData(dataType, dataIndex, header, data);
    }

    /// <summary>
    /// Save the sorted data acquired by Master board.
    /// </summary>
    /// <param name="dataType">The type of data.</param>
    /// <param name="dataIndex">The index.</param>
    /// <param name="data">The data to be saved.</param>
    public void SaveMasterSortedData(int dataType, int dataIndex, short[] data)
    {
      // The bytes are converted even when sorting saves are off, and a null array throws before
      // the null check on the saver.
      SortedDataSaver?.SaveMasterSortedData(dataType, dataIndex, ConvertArrayToBytes(data));
    }

    /// <summary>
    /// Save the sorted data acquired by Slave board.
    /// </summary>
    /// <param name="dataType">The type of data.</param>
    /// <param name="dataIndex">The index.</param>
    /// <param name="data">The data to be saved.</param>
    public void SaveSlaveSortedData(int dataType, int dataIndex, short[] data)
    {
      SortedDataSaver?.SaveSlaveSortedData(dataType, dataIndex, ConvertArrayToBytes(data));
    }

    /// <summary>
    /// Saves the speed and raw data for a Linear B-scan
    /// </summary>
    /// <param name="dataToSave">The data packet to save.</param>
    public void SaveBscanLinearData(DataToSaveLinear dataToSave)
    {
      if (dataToSave == null)
      {
        return;
      }

      // Null SpeedData or RawData throws during conversion; only a null packet is ignored.
      ApplicationDataSaver?.SaveBscanLinearData(ConvertArrayToBytes(dataToSave.SpeedData), ConvertArrayToBytes(dataToSave.RawData));
    }

    /// <summary>
    /// Saves the speed and raw data for a Matrix B-scan
    /// </summary>
    /// <param name="dataToSave">The data packet to save.</param>
    public void SaveBscanMatrixData(DataToSaveMatrix dataToSave)
    {
      if (dataToSave == null)
      {
        return;
      }

      ApplicationDataSaver?.SaveBscanMatrixData(ConvertArrayToBytes(dataToSave.SpeedData), ConvertArrayToBytes(dataToSave.RawData));
    }

    /// <summary>
    /// Saves the sensor selfcheck data.
    /// </summary>
    /// <param name="data">The data to save.</param>
    public void SaveSensorCheckData(short[] data)
    {
      ApplicationDataSaver?.SaveSensorCheckData(ConvertArrayToBytes(data));  
    }

    /// <summary>
    /// Loads speed data for B-scan.
    /// </summary>
    /// <returns>The Speed data.</returns>
    public short[] LoadSpeedData()
    {
      var dataByte = ApplicationDataLoader?.LoadSpeedData();

      // A missing file, empty file name or load error all come back as null rather than an empty
      // array.
      return dataByte == null ? null : ConvertArrayToShorts(dataByte);
    }

    /// <summary>
    /// Loads linear data for B-scan.
    /// </summary>
    /// <returns>The Linear data.</returns>
    public short[] LoadLinearData()
    {
      var dataByte = ApplicationDataLoader?.LoadLinearData();

      return dataByte == null ? null : ConvertArrayToShorts(dataByte);
    }

    /// <summary>
    /// Loads the matrix data for B-scan.
    /// </summary>
    /// <returns>The Matrix data.</returns>
    public short[] LoadMatrixData()
    {
      var dataByte = ApplicationDataLoader?.LoadMatrixData();

      return dataByte == null ? null : ConvertArrayToShorts(dataByte);
    }

    /// <summary>
    /// Loads the selfcheck data.
    /// </summary>
    /// <returns>The selfcheck data.</returns>
    public short[] LoadSelfcheckData()
    {
      var dataByte = ApplicationDataLoader?.LoadSelfcheckData();

      return dataByte == null ? null : ConvertArrayToShorts(dataByte);
    }

    /// <summary>
    /// Resets the ascan log file.
    /// </summary>
    /// <param name="SN">Id string of the log file.</param>
    public void ResetAscanLog(string SN)
    {
      AscanDataLogger?.Reset(SN);
    }

    /// <summary>
    /// Add a string to the ascan log file.
    /// </summary>
    /// <param name="batteryInfo">The string that contains info</param>
    private void AddAscanLog(BatteryStatusLoggerController.BatteryInfo batteryInfo)
    {
      // The file must first be chosen by ResetAscanLog; otherwise AddLog writes to a null path.
      AscanDataLogger?.AddLog(batteryInfo);
    }

    /// <summary>
    /// Gets the bscan speed data.
    /// </summary>
    /// <param name="c1">First type.</param>
    /// <param name="c2">Second type.</param>
    /// <returns>Speed data.</returns>
    public short[] GetBscanSpeedData(EmulatorDataLoader.DataCaseEnum c1, EmulatorDataLoader.DataCaseEnum c2)
    {
      // Unlike the savers, the emulator loader is used without a null check, so Init must have run
      // first.
      var data = EmulatorDataLoader.GetBscanSpeedData(c1, c2);

      return data == null ? null : ConvertArrayToShorts(data);
    }

    /// <summary>
    /// Gets the bscan raw data.
    /// </summary>
    /// <param name="c1">First type.</param>
    /// <param name="c2">Second type.</param>
    /// <returns>Raw data.</returns>
    public short[] GetBscanRawData(EmulatorDataLoader.DataCaseEnum c1, EmulatorDataLoader.DataCaseEnum c2)
    {
      var data = EmulatorDataLoader.GetBscanRawData(c1, c2);

      return data == null ? null : ConvertArrayToShorts(data);
    }

    /// <summary>
    /// Gets the map speed data.
    /// </summary>
    /// <param name="c1">The first type.</param>
    /// <param name="c2">The second type.</param>
    /// <param name="x">The x.</param>
    /// <param name="y">The y.</param>
    /// <returns>The speed data.</returns>
    public short[] GetMapSpeedData(EmulatorDataLoader.DataCaseEnum c1, EmulatorDataLoader.DataCaseEnum c2, int x, int y)
    {
      // x and y wrap around the recorded map size; see ConvertToPosPart.
      var data = EmulatorDataLoader.GetMapSpeedData(c1, c2, x, y);

      return data == null ? null : ConvertArrayToShorts(data);
    }

    /// <summary>
    /// Gets the map raw data.
    /// </summary>
    /// <param name="c1">The first type.</param>
    /// <param name="c2">The second type.</param>
    /// <param name="x">The x.</param>
    /// <param name="y">The y.</param>
    /// <returns>The raw data.</returns>
    public short[] GetMapRawData(EmulatorDataLoader.DataCaseEnum c1, EmulatorDataLoader.DataCaseEnum c2, int x, int y)
    {
      var data = EmulatorDataLoader.GetMapRawData(c1, c2, x, y);

      return data == null ? null : ConvertArrayToShorts(data);
    }

    /// <summary>
    /// Gets the metrology ascan data.
    /// </summary>
    /// <returns>The ascan data.</returns>
    public short[] GetMetrologyAscanData()
    {
      var data = EmulatorDataLoader.GetMetrologyAscanData();

      return data == null ? null : ConvertArrayToShorts(data);
    }

    /// <summary>
    /// Gets the metrology gain data.
    /// </summary>
    /// <returns>The gain data.</returns>
    public short[] GetMetrologyGainData()
    {
      var data = EmulatorDataLoader.GetMetrologyGainData();

      return data == null ? null : ConvertArrayToShorts(data);
    }
  }
}
