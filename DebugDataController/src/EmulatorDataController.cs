#region Using Directives


#endregion

namespace DebugDataController
{
  /// <summary>
  /// The emulator data controller.
  /// </summary>
  public class EmulatorDataController
  {
    /// <summary>
    /// The emulator data loader.
    /// </summary>
    protected EmulatorDataLoader DataLoader;

    /// <summary>
    /// Initializes a new instance of the <see cref="EmulatorDataController"/> class.
    /// </summary>
    /// <param name="rootDirectoryToLoad">The root directory to load.</param>
    public EmulatorDataController(string rootDirectoryToLoad)
    {
      // Map sizes are read from disk now, so MAP folders added later are not seen by this
      // instance.
      DataLoader = new EmulatorDataLoader(rootDirectoryToLoad);
    }

    /// <summary>
    /// Initializes an instance of class.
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
    /// Gets the bscan speed data.
    /// </summary>
    /// <param name="c1">First type.</param>
    /// <param name="c2">Second type.</param>
    /// <returns>Speed data.</returns>
    public byte[] GetBscanSpeedData(EmulatorDataLoader.DataCaseEnum c1, EmulatorDataLoader.DataCaseEnum c2)
    {
      // Null when the case folder or file is missing.
      return DataLoader.GetBscanSpeedData(c1, c2);
    }

    /// <summary>
    /// Gets the bscan raw data.
    /// </summary>
    /// <param name="c1">First type.</param>
    /// <param name="c2">Second type.</param>
    /// <returns>Raw data.</returns>
    public byte[] GetBscanRawData(EmulatorDataLoader.DataCaseEnum c1, EmulatorDataLoader.DataCaseEnum c2)
    {
      return DataLoader.GetBscanRawData(c1, c2);
    }

    /// <summary>
    /// Gets the map speed data.
    /// </summary>
    /// <param name="c1">The first type.</param>
    /// <param name="c2">The second type.</param>
    /// <param name="x">The x.</param>
    /// <param name="y">The y.</param>
    /// <returns>The speed data.</returns>
    public byte[] GetMapSpeedData(EmulatorDataLoader.DataCaseEnum c1, EmulatorDataLoader.DataCaseEnum c2, int x, int y)
    {
      // Throws when the case pair is not one of the four recorded pairs, or its map folder is
      // empty (division by zero).
      return DataLoader.GetMapSpeedData(c1, c2, x, y);
    }

    /// <summary>
    /// Gets the map raw data.
    /// </summary>
    /// <param name="c1">The first type.</param>
    /// <param name="c2">The second type.</param>
    /// <param name="x">The x.</param>
    /// <param name="y">The y.</param>
    /// <returns>The raw data.</returns>
    public byte[] GetMapRawData(EmulatorDataLoader.DataCaseEnum c1, EmulatorDataLoader.DataCaseEnum c2, int x, int y)
    {
      return DataLoader.GetMapRawData(c1, c2, x, y);
    }

    /// <summary>
    /// Gets the metrology ascan data.
    /// </summary>
    /// <returns>The ascan data.</returns>
    public byte[] GetMetrologyAscanData()
    {
      return DataLoader.GetMetrologyAscanData();
    }

    /// <summary>
    /// Gets the metrology gain data.
    /// </summary>
    /// <returns>The gain data.</returns>
    public byte[] GetMetrologyGainData()
    {
      return DataLoader.GetMetrologyGainData();
    }
  }
}
