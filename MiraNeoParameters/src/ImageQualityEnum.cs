namespace MiraNeoParameters
{
    /// <summary>
    /// Уровень качества изображения
    /// </summary>
    public enum ImageQualityEnum { LOW, AVERAGE, HIGH };
}
