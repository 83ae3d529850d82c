#region Using Directives


#endregion

namespace DebugDataController
{
  /// <summary>
  /// ApplicationDataSaver for 16x4 configuration.
  /// </summary>
  public class ApplicationDataSaver16x4 : ApplicationDataSaver
  {
    /// <summary>   
    /// Initializes an new instance of the <see cref="ApplicationDataSaver16x4"/> class.
    /// </summary>
    /// <param name="rootDirectoryToSave">The root directory to save data.</param>
    public ApplicationDataSaver16x4(string rootDirectoryToSave)
      : base(rootDirectoryToSave)
    {
      // Without these names the base class skips speed, linear and matrix saves.
      FileSpeed = ApplicationDataNames.FileSpeed16x4;
      FileLinear = ApplicationDataNames.FileLinear16x4;
      FileMatrix = ApplicationDataNames.FileMatrix16x4;
    }
  }
}
