namespace MiraNeoParameters
{
    /// <summary>
    /// Перечень составляющих просмотрового окна поверхности сканирования - Карты поверхности сканирования
    /// </summary>
    public enum MapCompoundEnum { SINGLE, WIDE, DEEP, ALL }
}
