namespace DebugDataController
{
  /// <summary>
  /// Structure of the data packet for Linear B-scan
  /// </summary>
  public class DataToSaveLinear : DataToSave
  {
  }
}
