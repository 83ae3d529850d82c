namespace MiraNeoParameters
{
    /// <summary>
    /// Перечень возможных конфигураций компоновки 2D и 3D окон визуализации
    /// объёма данных, получаемых в результате сканирования
    /// </summary>
    public enum VolumeViewEnum { B, C, D, V, BCDV };
}
