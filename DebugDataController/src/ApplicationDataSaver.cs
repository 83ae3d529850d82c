#define TRACE

#region Using Directives

using DataFileOperations;

#endregion

namespace DebugDataController
{
  /// <summary>
  /// Saves the application data.
  /// </summary>
  public class ApplicationDataSaver: BaseDataSaver
  {
    /// <summary>
    /// The file name of speed data.
    /// </summary>
    protected string FileSpeed = "";

    /// <summary>
    /// The file name of linear data.
    /// </summary>
    protected string FileLinear = "";

    /// <summary>
    /// The file name of matrix data.
    /// </summary>
    protected string FileMatrix = "";

    /// <summary>   
    /// Initializes an new instance of the <see cref="ApplicationDataSaver"/> class.
    /// </summary>
    /// <param name="rootDirectoryToSave">The root directory to save data.</param>
    public ApplicationDataSaver(string rootDirectoryToSave)
      : base(rootDirectoryToSave)
    {
    }

    /// <summary>
    /// Saves the B-scan inear data.
    /// </summary>
    /// <param name="speedData">The speed data.</param>
    /// <param name="linearData">The raw data.</param>
    public void SaveBscanLinearData(byte[] speedData, byte[] linearData)
    {
      // An empty name means no layout has been chosen, so the save is skipped rather than writing
      // a nameless file.
      if (!string.IsNullOrEmpty(FileSpeed))
      {
        // Speed data goes to the same file for linear and matrix scans, so the later save
        // overwrites the earlier one.
        SaveFile(_rootDirectoryToSave, FileSpeed, new byte[][] { speedData });
      }

      if (!string.IsNullOrEmpty(FileLinear))
      {
        SaveFile(_rootDirectoryToSave, FileLinear, new byte[][] { linearData });
      }
    }

    /// <summary>
    /// Saves the B-scan matrix data.
    /// </summary>
    /// <param name="speedData">The speed data.</param>
    /// <param name="matrixData">The raw data.</param>
    public void SaveBscanMatrixData(byte[] speedData, byte[] matrixData)
    {
      if (!string.IsNullOrEmpty(FileSpeed))
      {
        SaveFile(_rootDirectoryToSave, FileSpeed, new byte[][] { speedData });
      }

      if (!string.IsNullOrEmpty(FileMatrix))
      {
        SaveFile(_rootDirectoryToSave, FileMatrix, new byte[][] { matrixData });
      }
    }

    /// <summary>
    /// Saves the sensor check.
    /// </summary>
    /// <param name="data">The data to save.</param>
    public void SaveSensorCheckData(byte[] data)
    {
      // Always written, with no check on a configured layout.
      SaveFile(_rootDirectoryToSave, ApplicationDataNames.FileSensorCheck8x4, new byte[][] { data });
    }
  }
}
