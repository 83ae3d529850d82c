namespace MiraNeoParameters
{
    /// <summary>
    /// Уровень сглаживания изображения
    /// </summary>
    public enum ImageSmoothingEnum { OFF, WEAK, MEDIUM, STRONG };
}
