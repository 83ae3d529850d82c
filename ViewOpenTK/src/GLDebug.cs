using System.Collections.Generic;

namespace ViewOpenTK
{
	/// <summary>
	/// A static list to collect debug information.
	/// </summary>
	public static class GLDebug
	{
		/// <summary>
		/// Shared and unsynchronised; the list only grows and is never cleared here.
		/// </summary>
		public static List<string> Data = new List<string>();

		public static void AddCommment(string comment)
		{
			Data.Add(comment);
		}
	}
}
