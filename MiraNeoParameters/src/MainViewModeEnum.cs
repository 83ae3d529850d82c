namespace MiraNeoParameters
{
    /// <summary>
    /// Перечень режимов, которые определяют содержание и компоновку главного окна отображения
    /// </summary>
    public enum MainViewModeEnum { SETUP, BSCAN, MAP, CRACK, ASCAN, METROLOGY, EXPERIMENTAL }
}
