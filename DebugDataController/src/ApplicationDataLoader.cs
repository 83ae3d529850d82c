#define TRACE

#region Using Directives

using System;
using System.IO;
using System.Diagnostics;

#endregion

namespace DebugDataController
{
  /// <summary>
  /// Application data loader.
  /// </summary>
  public class ApplicationDataLoader
  {
    /// <summary>
    /// Directory to load data.
    /// </summary>
    protected readonly string _rootDirectoryToLoad;

    /// <summary>
    /// The file name of speed data.
    /// </summary>
    public string FileSpeed = "";

    /// <summary>
    /// The file name of linear data.
    /// </summary>
    public string FileLinear = "";

    /// <summary>
    /// The file name of matrix data.
    /// </summary>
    public string FileMatrix = "";

    /// <summary>
    /// Initializes an new instance of the <see cref="ApplicationDataLoader"/> class.
    /// </summary>
    /// <param name="rootDirectoryToLoad">Directory to load data.</param>
    public ApplicationDataLoader(string rootDirectoryToLoad)
    {
      _rootDirectoryToLoad = rootDirectoryToLoad;
    }

    /// <summary>
    /// Loads the file.
    /// </summary>
    /// <param name="dirToLoad">The dir to load.</param>
    /// <param name="fileName">Name of the file.</param>
    /// <returns>
    /// Array of bytes.
    /// </returns>
    protected byte[] LoadFile(string dirToLoad, string fileName)
    {
      try
      {
        var filePath = Path.Combine(dirToLoad, fileName);

        // A missing file gives null, not an exception; read errors are traced and also give null.
        return File.Exists(filePath) ? File.ReadAllBytes(filePath) : null;
      }
      catch (Exception ex)
      {
        Trace.TraceError("Loading data caused an exception: " + ex.Message);
        return null;
      }
    }

    /// <summary>
    /// Loads the speed data.
    /// </summary>
    /// <returns>The speed data.</returns>
    public byte[] LoadSpeedData()
    {
      return LoadFromFile(FileSpeed);
    }

    /// <summary>
    /// Loads the linear data.
    /// </summary>
    /// <returns>The linear data.</returns>
    public byte[] LoadLinearData()
    {
      return LoadFromFile(FileLinear);
    }

    /// <summary>
    /// Loads the matrix data.
    /// </summary>
    /// <returns>The matrix data.</returns>
    public byte[] LoadMatrixData()
    {
      return LoadFromFile(FileMatrix);
    }

    /// <summary>
    /// Loads from file.
    /// </summary>
    /// <param name="fileName">Name of the file.</param>
    /// <returns>The data from file.</returns>
    private byte[] LoadFromFile(string fileName)
    {
      // An empty name means no layout has been set.
      if (string.IsNullOrEmpty(fileName))
      {
        return null;
      }

      return LoadFile(_rootDirectoryToLoad, fileName);
    }

    /// <summary>
    /// Loads the selfcheck data.
    /// </summary>
    /// <returns>The selfcheck data.</returns>
    public byte[] LoadSelfcheckData()
    {
      // The self-check file name is shared by every layout.
      var fileName = ApplicationDataNames.FileSensorCheck8x4;
      return LoadFile(_rootDirectoryToLoad, fileName);
    }
  }
}
