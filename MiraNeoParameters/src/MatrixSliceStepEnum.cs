namespace MiraNeoParameters
{
    /// <summary>
    /// Перечень шагов виртуального пьезоэлектрического преобразователя в матричном режиме ввода УЗК
    /// </summary>
    public enum MatrixSliceStepEnum { ZERO, TWO_AND_HALF, FIVE };
}
