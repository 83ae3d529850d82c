#define TRACE

#region Using Directives

using System;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;

#endregion

namespace DebugDataController
{
  /// <summary>
  /// Loads the emulator data.
  /// </summary>
  public class EmulatorDataLoader
  {
    /// <summary>
    /// The cases corresponding to the directories containing data.
    /// </summary>
    public enum DataCaseEnum
    {
      /// <summary>The cases are undefined.</summary>
      None,

      /// <summary>For 1 x 2 MHz</summary>
      S8x4,

      /// <summary>For 2 x 2 MHz</summary>
      D16x4,

      /// <summary>For linear B-scan</summary>
      Linear,

      /// <summary>For matrix B-scan</summary>
      Matrix
    }

    /// <summary>
    /// Directory to load data.
    /// </summary>
    protected readonly string _rootDirectoryToLoad;

    /// <summary>
    /// The map sizes for various tests.
    /// </summary>
    protected Dictionary<ValueTuple<DataCaseEnum, DataCaseEnum>, ValueTuple<int, int>> _mapSizes;

    /// <summary>
    /// The name for speed data file.
    /// </summary>
    protected string FileSpeed = "vel_data.bin";

    /// <summary>
    /// The name for raw data file.
    /// </summary>
    protected string FileRaw = "raw_data.bin";

    /// <summary>
    /// Initializes a new instance of the <see cref="EmulatorDataLoader"/> class.
    /// </summary>
    /// <param name="rootDirectoryToLoad">The root directory to load.</param>
    public EmulatorDataLoader(string rootDirectoryToLoad)
    {
      _rootDirectoryToLoad = rootDirectoryToLoad;

      // Runs in the constructor; a non-numeric subfolder name makes construction throw.
      GetMapSizes();
    }

    /// <summary>
    /// Gets the map sizes.
    /// </summary>
    protected void GetMapSizes()
    {
      _mapSizes = new Dictionary<ValueTuple<DataCaseEnum, DataCaseEnum>, ValueTuple<int, int>>();
      // For each type of sensor and scan
      _mapSizes.Add(new ValueTuple<DataCaseEnum, DataCaseEnum>(DataCaseEnum.S8x4, DataCaseEnum.Linear), GetMapSize(DataCaseEnum.S8x4, DataCaseEnum.Linear));
      _mapSizes.Add(new ValueTuple<DataCaseEnum, DataCaseEnum>(DataCaseEnum.S8x4, DataCaseEnum.Matrix), GetMapSize(DataCaseEnum.S8x4, DataCaseEnum.Matrix));
      _mapSizes.Add(new ValueTuple<DataCaseEnum, DataCaseEnum>(DataCaseEnum.D16x4, DataCaseEnum.Linear), GetMapSize(DataCaseEnum.D16x4, DataCaseEnum.Linear));
      _mapSizes.Add(new ValueTuple<DataCaseEnum, DataCaseEnum>(DataCaseEnum.D16x4, DataCaseEnum.Matrix), GetMapSize(DataCaseEnum.D16x4, DataCaseEnum.Matrix));
    }

    /// <summary>
    /// Gets the map size.
    /// </summary>
    /// <param name="c1">The c1.</param>
    /// <param name="c2">The c2.</param>
    /// <returns>The size of the map.</returns>
    protected ValueTuple<int, int> GetMapSize(DataCaseEnum c1, DataCaseEnum c2)
    {
      // Find maximum subdirectory numbers.
      var dir = Path.Combine(_rootDirectoryToLoad, "MAP", ConvertToPathPart(c1), ConvertToPathPart(c2));

      if (!Directory.Exists(dir))
      {
        return new ValueTuple<int, int>(0, 0);
      }

      // Subfolders are named "x_y", e.g. "3_5"; the size is the largest x and largest y found,
      // e.g. 3_5 and 4_2 give (4, 5).
      var subdirs = Directory.GetDirectories(dir, "*_*");

      if (subdirs.Length == 0)
      {
        return new ValueTuple<int, int>(0, 0);
      }

      var subdirNames = subdirs.Select(x => Path.GetFileName(x)).ToArray();
      var splitted = subdirNames.Select(x => x.Split('_')).ToArray();
      // A name such as "a_1" matches the pattern but makes Int32.Parse throw.
      var numFiles1 = splitted.Select(x => Int32.Parse(x[0])).ToArray();
      var numFiles2 = splitted.Select(x => Int32.Parse(x[1])).ToArray();

      return new ValueTuple<int, int>(numFiles1.Max(), numFiles2.Max());
    }

    /// <summary>
    /// Load from file.
    /// </summary>
    /// <param name="filePath">The file path.</param>
    /// <returns>The data from file.</returns>
    protected byte[] LoadFromFile(string filePath)
    {
      try
      {
        return File.Exists(filePath) ? File.ReadAllBytes(filePath) : null;
      }
      catch (Exception ex)
      {
        Trace.TraceError("Loading data caused an exception: " + ex.Message);
        return null;
      }
    }

    /// <summary>
    /// Gets B-scan speed data.
    /// </summary>
    /// <param name="c1">First case.</param>
    /// <param name="c2">Second case.</param>
    /// <returns>B-scan speed data.</returns>
    public byte[] GetBscanSpeedData(DataCaseEnum c1, DataCaseEnum c2)
    {
      return LoadFromFile(GetBscanPath(c1, c2, FileSpeed));
    }

    /// <summary>
    /// Gets B-scan raw data.
    /// </summary>
    /// <param name="c1">First case.</param>
    /// <param name="c2">Second case.</param>
    /// <returns>B-scan raw data.</returns>
    public byte[] GetBscanRawData(DataCaseEnum c1, DataCaseEnum c2)
    {
      return LoadFromFile(GetBscanPath(c1, c2, FileRaw));
    }

    /// <summary>
    /// Gets map speed data.
    /// </summary>
    /// <param name="c1">First case.</param>
    /// <param name="c2">Second case.</param>
    /// <param name="x">The x.</param>
    /// <param name="y">The y.</param>
    /// <returns>Map speed data.</returns>
    public byte[] GetMapSpeedData(DataCaseEnum c1, DataCaseEnum c2, int x, int y)
    {
      return LoadFromFile(GetMapPath(c1, c2, x, y, FileSpeed));
    }

    /// <summary>
    /// Gets map raw data.
    /// </summary>
    /// <param name="c1">First case.</param>
    /// <param name="c2">Second case.</param>
    /// <param name="x">The x.</param>
    /// <param name="y">The y.</param>
    /// <returns>Map raw data.</returns>
    public byte[] GetMapRawData(DataCaseEnum c1, DataCaseEnum c2, int x, int y)
    {
      return LoadFromFile(GetMapPath(c1, c2, x, y, FileRaw));
    }

    /// <summary>
    /// Gets the metrology ascan data.
    /// </summary>
    /// <returns>Metrology ascan data.</returns>
    public byte[] GetMetrologyAscanData()
    {
      return LoadFromFile(GetMetrologyPath("ascans.bin"));
    }

    /// <summary>
    /// Gets the metrology gain data.
    /// </summary>
    /// <returns>Metrology gain data.</returns>
    public byte[] GetMetrologyGainData()
    {
      return LoadFromFile(GetMetrologyPath("gain.bin"));
    }

    /// <summary>
    /// Gets B-scan data path.
    /// </summary>
    /// <param name="c1">First case.</param>
    /// <param name="c2">Second case.</param>
    /// <param name="fileName">The filename.</param>
    /// <returns>The full filename.</returns>
    protected string GetBscanPath(DataCaseEnum c1, DataCaseEnum c2, string fileName)
    {
      return Path.Combine(_rootDirectoryToLoad, "BSCAN", ConvertToPathPart(c1), ConvertToPathPart(c2), fileName);
    }

    /// <summary>
    /// Gets the map path.
    /// </summary>
    /// <param name="c1">First case.</param>
    /// <param name="c2">Second case.</param>
    /// <param name="x">The x.</param>
    /// <param name="y">The y.</param>
    /// <param name="fileName">Name of the file.</param>
    /// <returns>Full pathname.</returns>
    protected string GetMapPath(DataCaseEnum c1, DataCaseEnum c2, int x, int y, string fileName)
    {
      var mapSize = _mapSizes[new ValueTuple<DataCaseEnum, DataCaseEnum>(c1, c2)];
      if (mapSize.Item1 == 0 || mapSize.Item2 == 0)
      {
        return null;
      }

      return Path.Combine(_rootDirectoryToLoad, "MAP", ConvertToPathPart(c1), ConvertToPathPart(c2), ConvertToPosPart(c1, c2, x, y), fileName);
    }

    /// <summary>
    /// Gets the metrology path.
    /// </summary>
    /// <param name="fileName">Name of the file.</param>
    /// <returns>Full pathname.</returns>
    protected string GetMetrologyPath(string fileName)
    {
      return Path.Combine(_rootDirectoryToLoad, "METROLOGY", fileName);
    }

    /// <summary>
    /// Converts the data case to the part of the path.
    /// </summary>
    /// <param name="c">The data case to convert.</param>
    /// <returns>The path part.</returns>
    protected string ConvertToPathPart(DataCaseEnum c)
    {
      switch (c)
      {
        case DataCaseEnum.S8x4:
          return "8x4";

        case DataCaseEnum.D16x4:
          return "16x4";

        case DataCaseEnum.Linear:
          return "linear";

        case DataCaseEnum.Matrix:
          return "matrix";

        default:
          // None gives an empty part, which Path.Combine skips, so the path loses a level.
          return "";
      }

    }

    /// <summary>
    /// Converts the data cases and positions to the part of the path.
    /// </summary>
    /// <param name="c1">The c1.</param>
    /// <param name="c2">The c2.</param>
    /// <param name="x">The x.</param>
    /// <param name="y">The y.</param>
    /// <returns>The position path part.</returns>
    protected string ConvertToPosPart(DataCaseEnum c1, DataCaseEnum c2, int x, int y)
    {
      var mapSize = _mapSizes[new ValueTuple<DataCaseEnum, DataCaseEnum>(c1, c2)];
      // The position wraps into 1..size, e.g. size 4: x=5 gives 1 and x=4 stays 4. x=0 gives 0,
      // and a size of 0 throws.
      x = (x - 1) % mapSize.Item1 + 1;
      y = (y - 1) % mapSize.Item2 + 1;
      return x + "_" + y;
    }
  }
}
