namespace MiraNeoParameters
{
    /// <summary>
    /// Единицы измерения для отображения линейных геометрических величин
    /// </summary>
    public enum MeasureUnitEnum { MM, INCH };
}
