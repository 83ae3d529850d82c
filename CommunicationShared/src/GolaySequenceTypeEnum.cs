namespace CommunicationShared
{
	/// <summary>
	/// Тип последовательности Голея
	/// </summary>
	public enum GolaySequenceTypeEnum
	{
		/// <summary>
		/// Explicit values for the two sequence types.
		/// </summary>
		A = 0,
		B = 1
	}
}
