#region Using Directives


#endregion

namespace DebugDataController
{
  /// <summary>
  /// ApplicationDataLoader for 16x4 configuration.
  /// </summary>
  public class ApplicationDataLoader16x4 : ApplicationDataLoader
  {
    /// <summary>   
    /// Initializes an new instance of the <see cref="ApplicationDataLoader16x4"/> class.
    /// </summary>
    /// <param name="rootDirectoryToLoad">Directory to load data.</param>
    public ApplicationDataLoader16x4(string rootDirectoryToLoad)
      : base(rootDirectoryToLoad)
    {
      // Must mirror ApplicationDataSaver16x4 so loads find the files that were saved.
      FileSpeed = ApplicationDataNames.FileSpeed16x4;
      FileMatrix = ApplicationDataNames.FileMatrix16x4;
      FileLinear = ApplicationDataNames.FileLinear16x4;
    }
  }
}
