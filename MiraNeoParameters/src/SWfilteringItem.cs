using GuiTranslation.Languages;

namespace MiraNeoParameters
{
  /// <summary>
  /// Параметр - ограничиватель с целью уменьшения поверхностной волны
  /// </summary>
  public class SWfilteringItem : ConfirmSwitcherItem
  {
    /// <summary>
    /// Значение по умолчанию
    /// </summary>
    override protected bool VALUE_DEFAULT
    {
      // Surface-wave filtering starts off; turning it on goes through confirmation when that is
      // required.
      get { return false; }
    }

    /// <summary>
    /// Имя
    /// </summary>
    public override string Name
    {
      get { return GuiResource.SurfaceWaveFiltering; }
    }

    public SWfilteringItem() : base() { }
  }
}
