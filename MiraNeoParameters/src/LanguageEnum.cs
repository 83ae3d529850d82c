namespace MiraNeoParameters
{
    /// <summary>
    /// Перечень языков отображения графического интерфейса пользователя
    /// </summary>
    public enum LanguageEnum { ENGLISH, RUSSIAN }
}
