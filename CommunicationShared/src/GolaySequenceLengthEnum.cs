namespace CommunicationShared
{
	/// <summary>
	/// Перечисление возможных длин кода Голея.
	/// </summary>
	public enum GolaySequenceLengthEnum
	{
		/// <summary>
		/// The numeric values are the code lengths, and None is zero.
		/// </summary>
		None = 0,
		Golay16 = 16,
		Golay26 = 26,
		Golay32 = 32
	}
}
