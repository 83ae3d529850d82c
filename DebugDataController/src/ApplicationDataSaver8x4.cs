#region Using Directives


#endregion

namespace DebugDataController
{
  /// <summary>
  /// ApplicationDataSaver for 8x4 configuration.
  /// </summary>
  public class ApplicationDataSaver8x4 : ApplicationDataSaver
  {
    /// <summary>   
    /// Initializes an new instance of the <see cref="ApplicationDataSaver8x4"/> class.
    /// </summary>
    /// <param name="rootDirectoryToSave">The root directory to save data.</param>
    public ApplicationDataSaver8x4(string rootDirectoryToSave)
      : base(rootDirectoryToSave)
    {
      // The sensor-check name is not set here; the base class always uses one fixed name.
      FileSpeed = ApplicationDataNames.FileSpeed8x4;
      FileLinear = ApplicationDataNames.FileLinear8x4;
      FileMatrix = ApplicationDataNames.FileMatrix8x4;
    }
  }
}
