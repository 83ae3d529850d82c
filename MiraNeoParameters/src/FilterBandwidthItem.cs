using GuiTranslation.Languages;

namespace MiraNeoParameters
{
  /// <summary>
  /// Параметр - ширина полосы фильтра
  /// </summary>
  public class FilterBandwidthItem : ConfirmIntegerParameterItem
  {
    /// <summary>
    /// Частота
    /// </summary>
    public int Frequency { get { return _value; } }

    /// <summary>
    /// Значение по умолчанию
    /// </summary>
    override protected int VALUE_DEFAULT
    {
      // The default equals VALUE_MAX, so from the default only a decrement can change the value.
      get { return 25; }
    }

    /// <summary>
    /// Минимальное значение
    /// </summary>
    override protected int VALUE_MIN
    {
      // The range 15 to 25 with a step of 1 allows 11 values.
      get { return 15; }
    }

    /// <summary>
    /// Максимальное значение
    /// </summary>
    override protected int VALUE_MAX
    {
      // The upper bound equals the default of 25.
      get { return 25; }
    }

    /// <summary>
    /// Шаг
    /// </summary>
    override protected int VALUE_STEP
    {
      get { return 1; }
    }

    /// <summary>
    /// Имя
    /// </summary>
    public override string Name
    {
      get { return GuiResource.FilterBandwidth; }
    }

    /// <summary>
    /// Единица измерения
    /// </summary>
    public override string Unit
    {
      // The unit comes from the translation resources, so the label follows the selected language.
      get { return GuiResource.kHz; }
    }

    public FilterBandwidthItem() : base() { }
  }
}
