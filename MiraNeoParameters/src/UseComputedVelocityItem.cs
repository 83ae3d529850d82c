using GuiTranslation.Languages;

namespace MiraNeoParameters
{
  /// <summary>
  /// Параметр - автоматический расчет скорости
  /// </summary>
  public class UseComputedVelocityItem : ConfirmSwitcherItem
  {
    /// <summary>
    /// Значение по умолчанию
    /// </summary>
    override protected bool VALUE_DEFAULT
    {
      // The velocity entered by the operator is used by default; automatic calculation starts off.
      get { return false; }
    }

    /// <summary>
    /// Имя
    /// </summary>
    public override string Name
    {
      get { return GuiResource.AutomaticVelocityCalibration; }
    }

    public UseComputedVelocityItem() : base() { }
  }
}
