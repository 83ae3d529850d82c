using GuiTranslation.Languages;

namespace MiraNeoParameters
{

  /// <summary>
  /// Параметр - стандартная задержка призмы, вычисляемая с учетом эквивалентного акустического пуи
  /// чувствительность зависит от схемы прозвучивания (отражение, или эхо-эхо, или через 0)
  /// диапазон (0 - 50)
  /// </summary>
  public class DPYDelayItem : ConfirmIntegerParameterItem
  {
    /// <summary>
    /// Задержка
    /// </summary>
    public int Delay { get { return _value; } }

    /// <summary>
    /// Значение по умолчанию
    /// </summary>
    override protected int VALUE_DEFAULT
    {
      // The default of 35 lies inside the range of 0 to 50, leaving 15 steps up and 35 steps down.
      get { return 35; }
    }

    /// <summary>
    /// Минимальное значение
    /// </summary>
    override protected int VALUE_MIN
    {
      // Zero is an allowed value.
      get { return 0; }
    }

    /// <summary>
    /// Максимальное значение
    /// </summary>
    override protected int VALUE_MAX
    {
      // The upper bound of 50 matches the range stated in the class summary.
      get { return 50; }
    }

    /// <summary>
    /// Шаг
    /// </summary>
    override protected int VALUE_STEP
    {
      // With a step of 1, the range 0 to 50 allows 51 distinct values.
      get { return 1; }
    }

    /// <summary>
    /// Имя
    /// </summary>
    public override string Name
    {
      get { return GuiResource.DPYDelay; }
    }

    /// <summary>
    /// Единица измерения
    /// </summary>
    public override string Unit
    {
      get { return GuiResource.mus; }
    }

    public DPYDelayItem() : base() { }
  }
}
