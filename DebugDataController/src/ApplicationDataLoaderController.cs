#define TRACE

#region Using Directives


#endregion

namespace DebugDataController
{
  /// <summary>
  /// Controls the loading of the application data.
  /// </summary>
  public class ApplicationDataLoaderController
  {
    /// <summary>
    /// Gets or sets the loader of the application data.
    /// </summary>
    /// <value>
    /// The data loader.
    /// </value>
    public ApplicationDataLoader DataLoader { get; set; }

    /// <summary>
    /// Initializes an new instance of the <see cref="ApplicationDataLoaderController"/> class.
    /// </summary>
    /// <param name="rootDirectoryToLoad">The root directory to load data from.</param>
    public ApplicationDataLoaderController(string rootDirectoryToLoad)
    {
      // The default loader has empty file names, so only the self-check load returns data until a
      // configured loader replaces it.
      DataLoader = new ApplicationDataLoader(rootDirectoryToLoad);
    }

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
    /// Loads the speed data.
    /// </summary>
    /// <returns>The speed data.</returns>
    public byte[] LoadSpeedData()
    {
      // Returns null when no loader is set, the file name is empty or the file cannot be read.
      return DataLoader?.LoadSpeedData();
    }

    /// <summary>
    /// Loads the linear data.
    /// </summary>
    /// <returns>The linear data.</returns>
    public byte[] LoadLinearData()
    {
      return DataLoader?.LoadLinearData();
    }

    /// <summary>
    /// Loads the matrix data.
    /// </summary>
    /// <returns>The matrix data.</returns>
    public byte[] LoadMatrixData()
    {
      return DataLoader?.LoadMatrixData();
    }

    /// <summary>
    /// Loads the selfcheck data.
    /// </summary>
    /// <returns>The selfcheck data.</returns>
    public byte[] LoadSelfcheckData()
    {
      return DataLoader?.LoadSelfcheckData();
    }
  }
}
