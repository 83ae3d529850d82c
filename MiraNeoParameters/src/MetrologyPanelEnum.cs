namespace MiraNeoParameters
{
    /// <summary>
    /// Перечень типов панелей в просмотровом окне метрологии
    /// </summary>
    public enum MetrologyPanelEnum { OFF, CONFIG, PROTOCOL, REPORTING }
}
