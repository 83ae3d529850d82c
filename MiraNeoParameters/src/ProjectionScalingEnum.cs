namespace MiraNeoParameters
{
    /// <summary>
    /// Перечень возможных вариантов масштабирования проекционных максимумов в окне B-скана
    /// </summary>
    public enum ProjectionScalingEnum { SCROLLING, PROPORTIONAL, STRETCHING }
}
