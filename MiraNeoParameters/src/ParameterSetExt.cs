namespace MiraNeoParameters
{
  /// <summary>
  /// Расширенный класс набора параметров
  /// параметры выполняющие определенную работу - геометрия и т.д.
  /// </summary>
  public class ParameterSetExt : ParameterSet
  {
    /// <summary>
    /// Калькулятор геометрии
    /// </summary>
    public DataGeometryCalculator Calculator { get; protected set; }

    public ParameterSetExt()
    {
      // Calculator receives this object during construction, before CreateParameters has run, so
      // every parameter field is still null at this point. The calculator must not read parameters
      // from its constructor.
      Calculator = new DataGeometryCalculator(this);
    }
  }
}
