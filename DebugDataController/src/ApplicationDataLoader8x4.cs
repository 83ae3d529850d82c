#region Using Directives


#endregion

namespace DebugDataController
{
  /// <summary>
  /// ApplicationDataLoader for 8x4 configuration.
  /// </summary>
  public class ApplicationDataLoader8x4 : ApplicationDataLoader
  {
    /// <summary>   
    /// Initializes an new instance of the <see cref="ApplicationDataLoader8x4"/> class.
    /// </summary>
    /// <param name="rootDirectoryToLoad">Directory to load data.</param>
    public ApplicationDataLoader8x4(string rootDirectoryToLoad)
      : base(rootDirectoryToLoad)
    {
      // Must mirror ApplicationDataSaver8x4 so loads find the files that were saved.
      FileSpeed = ApplicationDataNames.FileSpeed8x4;
      FileMatrix = ApplicationDataNames.FileMatrix8x4;
      FileLinear = ApplicationDataNames.FileLinear8x4;
    }
  }
}
