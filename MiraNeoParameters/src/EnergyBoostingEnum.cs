namespace MiraNeoParameters
{
    /// <summary>
    /// Кратность энергетического усиления в логарифмическом масштабе
    /// </summary>
    public enum EnergyBoostingEnum { OFF = 0, WEAK = 16, MEDIUM = 26, STRONG = 32 };
}
