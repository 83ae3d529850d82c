namespace MiraNeoParameters
{
    /// <summary>
    /// Перечень команд клавиатуры
    /// </summary>
    public enum KeyboardCommands { Capital, Left, Right, Insert, Delete, Backspace, Enter };
}
