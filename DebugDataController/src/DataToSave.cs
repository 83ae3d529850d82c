namespace DebugDataController
{
  /// <summary>
  /// A base class for classes of data packets to save.
  /// </summary>
  public abstract class DataToSave
  {
    /// <summary>
    /// Does the scanner configuration with 8 x 4 sensors.
    /// </summary>
    /// <value>
    ///   <c>true</c> if the scanner is configured with 8 x 4 sensors; otherwise, <c>false</c>.
    /// </value>
    public bool Is8x4 { get; set; }

    /// <summary>
    /// Does the scanner configuration with 16 x 4 sensors.
    /// </summary>
    /// <value>
    ///   <c>true</c> if the scanner is configured with 16 x 4 sensors; otherwise, <c>false</c>.
    /// </value>
    public bool Is16x4 { get; set; }

    /// <summary>
    /// Gets or sets the speed data.
    /// </summary>
    /// <value>
    /// The speed data.
    /// </value>
    public short[] SpeedData { get; set; }

    /// <summary>
    /// Gets or sets the raw data.
    /// </summary>
    /// <value>
    /// The raw data.
    /// </value>
    public short[] RawData { get; set; }
  }
}
