namespace MiraNeoParameters
{
    /// <summary>
    /// Перечень типов визуализации 3D-объёмов результатов сканирования
    /// </summary>
    public enum RenderingTypeEnum { MIP, TEXTURE, ISO, SLICE, }
}
