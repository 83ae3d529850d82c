#region Using Directives


#endregion

namespace DebugDataController
{
  /// <summary>
  /// Contains names of application data files.
  /// </summary>
  public class ApplicationDataNames
  {
    /// <summary>
    /// Name of sensor check file.
    /// </summary>
    public static string FileSensorCheck8x4 = "sensor_check.bin";

    /// <summary>
    /// Name of speed file.
    /// </summary>
    public static string FileSpeed8x4 = "speed_8x4.bin";

    /// <summary>
    /// Name of linear file.
    /// </summary>
    public static string FileLinear8x4 = "linear_8x4.bin";

    /// <summary>
    /// Name of matrix file.
    /// </summary>
    public static string FileMatrix8x4 = "matrix_8x4.bin";

    /// <summary>
    /// Name of speed file.
    /// </summary>
    public static string FileSpeed16x4 = "speed_16x4.bin";

    /// <summary>
    /// Name of linear file.
    /// </summary>
    public static string FileLinear16x4 = "linear_16x4.bin";

    /// <summary>
    /// Name of matrix file.
    /// </summary>
    public static string FileMatrix16x4 = "matrix_16x4.bin";
  }
}
