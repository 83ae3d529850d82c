namespace DebugDataController
{
  /// <summary>
  /// Structure of the data packet for Matrix B-scan
  /// </summary>
  public class DataToSaveMatrix : DataToSave
  {
  }
}
