namespace MiraNeoParameters
{
    /// <summary>
    /// Перечень режимов сканирования и одновременного сбора и отображения данных УЗК
    /// </summary>
    public enum MeasuringModeEnum { BSCAN, MAP, ASCAN_ANALYSIS, ASCAN_DIAGNOSTIC }
}
