#define TRACE

#region Using Directives


#endregion

namespace DebugDataController
{
  /// <summary>
  /// Controls the saving of the application data.
  /// </summary>
  public class ApplicationDataSaverController
  {
    /// <summary>
    /// Gets or sets the saver of the application data.
    /// </summary>
    /// <value>
    /// The data saver.
    /// </value>
    public ApplicationDataSaver DataSaver { get; set; }

    /// <summary>
    /// Inits this instance.
    /// </summary>
    public void Init()
    {
    }

    /// <summary>
    /// Disposes this instance.
    /// </summary>
    public void Dispose()
    {
    }

    /// <summary>
    /// Saves the B-scan inear data.
    /// </summary>
    /// <param name="speedData">The speed data.</param>
    /// <param name="linearData">The raw data.</param>
    public void SaveBscanLinearData(byte[] speedData, byte[] linearData)
    {
      // With no saver assigned yet, the data is silently dropped.
      DataSaver?.SaveBscanLinearData(speedData, linearData);
    }

    /// <summary>
    /// Saves the B-scan matrix data.
    /// </summary>
    /// <param name="speedData">The speed data.</param>
    /// <param name="matrixData">The raw data.</param>
    public void SaveBscanMatrixData(byte[] speedData, byte[] matrixData)
    {
      DataSaver?.SaveBscanMatrixData(speedData, matrixData);
    }

    /// <summary>
    /// Saves the sensor selfcheck data.
    /// </summary>
    /// <param name="data">The data to save.</param>
    public void SaveSensorCheckData(byte[] data)
    {
      // The sensor-check file name is fixed and does not depend on the configuration.
      DataSaver?.SaveSensorCheckData(data);
    }
  }
}
