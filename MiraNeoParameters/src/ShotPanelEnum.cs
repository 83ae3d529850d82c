namespace MiraNeoParameters
{
    /// <summary>
    /// Перечень типов панелей в просмотровом окне текущего кадра сканирования
    /// </summary>
    public enum ShotPanelEnum { OFF, DATA, CONFIG, SETTINGS, REPORTING }
}
