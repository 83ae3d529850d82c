namespace MiraNeoParameters
{
    /// <summary>
    /// Перечень типов панелей в просмотровом окне карты поверхности сканирования
    /// </summary>
    public enum MapPanelEnum { OFF, DATA, GRID, CONFIG, SETTINGS, REPORTING }
}
