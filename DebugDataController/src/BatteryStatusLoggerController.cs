#define TRACE

#region Using Directives

using System;
using System.IO;
using System.Diagnostics;

#endregion

namespace DebugDataController
{
  /// <summary>
  /// Controls the logging of the battery status
  /// </summary>
  public class BatteryStatusLoggerController
  {
    /// <summary>
    /// Destination folder
    /// </summary>
    protected readonly string _rootDirectoryToSave;

    /// <summary>
    /// Files name prefix
    /// </summary>
    protected const string _filePrefix = "ascan_times_";

    /// <summary>
    /// File path
    /// </summary>
    protected string _filePath;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="rootDirectoryToSave">Root directory to save data.</param>
    public BatteryStatusLoggerController(string rootDirectoryToSave)
    {
      _rootDirectoryToSave = rootDirectoryToSave;
    }

    /// <summary>
    /// Init
    /// </summary>
    public void Init()
    {
      try
      {
        // If there is no such directory, then create it
        if (!Directory.Exists(_rootDirectoryToSave))
        {
          Trace.TraceInformation("Directory to save data does not exist. Create '" + _rootDirectoryToSave + "'");
          Directory.CreateDirectory(_rootDirectoryToSave);
        }
      }
      catch (Exception ex)
      {
        // The message names BaseDataSaver but is raised in this class.
        Trace.TraceError("An exception occured in constructor of BaseDataSaver: " + ex.Message);
      }
    }

    /// <summary>
    /// Initializes the file path
    /// </summary>
    /// <param name="fileName"></param>
    private void InitFilePath(string fileName)
    {
      _filePath = Path.Combine(_rootDirectoryToSave, fileName);
    }

    /// <summary>
    /// Resets the log. Forces the new log file to be created
    /// </summary>
    /// <param name="sn">String to id the log file</param>
    public void Reset(string sn)
    {
      // Each serial number has its own file, e.g. sn "42" gives "ascan_times_42.txt".
      InitFilePath(_filePrefix + sn + ".txt");
      var path = _filePath;
      try
      {
        // Creating the file empties any existing log of the same name.
        File.Create(path).Dispose();
      }
      catch (Exception ex)
      {
        Trace.TraceWarning("BatteryStatusLoggerController: Unable to create file " + path + ". Exception: " + ex.Message);
      }
    }

    /// <summary>
    /// Adds the Ascan log
    /// </summary>
    /// <param name="batteryInfo">The string to log</param>
    public void AddLog(BatteryInfo batteryInfo)
    {
      // Only the time of day is written, with no date, so entries from different days cannot be
      // told apart.
      var txt = string.Format("time: {0}, battery_level_percent: {1}; {2}",
        DateTime.Now.ToLongTimeString(), batteryInfo.Level_pc, batteryInfo.TemperatureString);
      // Throws if Reset was never called, because the path is still null; write errors are not
      // caught here.
      File.AppendAllText(_filePath, txt + Environment.NewLine);
    }

    /// <summary>
    /// This class keeps the info about battery status
    /// </summary>
    public class BatteryInfo
    {
      /// <summary>
      /// The battery charge level
      /// </summary>
      public int Level_pc;
      /// <summary>
      /// The battery temperature string
      /// </summary>
      public string TemperatureString;
    }
  }
}
