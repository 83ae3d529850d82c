using GuiTranslation.Languages;

namespace MiraNeoParameters
{
  /// <summary>
  /// Параметр - скорость звука (500 - 10000 м/с)
  /// </summary>
  public class MaterialVelocityItem : ConfirmIntegerParameterItem
  {
    /// <summary>
    /// Скорость
    /// </summary>
    public int Velocity { get { return _value; } }

    /// <summary>
    /// Значение по умолчанию
    /// </summary>
    override protected int VALUE_DEFAULT
    {
      // The default of 2600 lies inside 500 to 10000. With a step of 1, that range allows 9501
      // distinct values.
      get { return 2600; }
    }

    /// <summary>
    /// Минимальное значение
    /// </summary>
    override protected int VALUE_MIN
    {
      // The lower bound is 500; the documentation above gives the same range in m/s.
      get { return 500; }
    }

    /// <summary>
    /// Максимальное значение
    /// </summary>
    override protected int VALUE_MAX
    {
      get { return 10000; }
    }

    /// <summary>
    /// Шаг
    /// </summary>
    override protected int VALUE_STEP
    {
      // A step of 1 means going from the default to the maximum takes 7400 increments; use
      // TryToSetNewValue for large jumps.
      get { return 1; }
    }

    /// <summary>
    /// Имя
    /// </summary>
    public override string Name
    {
      get { return GuiResource.Velocity; }
    }

    /// <summary>
    /// Единица измерения
    /// </summary>
    public override string Unit
    {
      get { return GuiResource.m_per_s; }
    }
    public MaterialVelocityItem() : base() { }
  }
}
