namespace MiraNeoParameters
{
    /// <summary>
    /// Перечень возможных направлений смещения оси сканирования
    /// </summary>
    public enum ScanDirectionEnum { INPLACE, UP, DOWN, LEFT, RIGHT };
}
