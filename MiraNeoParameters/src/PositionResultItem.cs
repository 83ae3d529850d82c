/*
 * Holds an optional position result with an empty name and unit, shown with one decimal or as
 * "---" when unset.
 */
using System.Globalization;

namespace MiraNeoParameters
{
	public class PositionResultItem : ParameterNamedItem
	{
		protected float? _position = null;
		public bool HasValue { get { return _position.HasValue; } }
		/// <summary>
		/// Reports 0 when unset, so check HasValue to tell an empty result from a real zero.
		/// </summary>
		public float PositionValue { get { return _position.HasValue ? _position.Value : 0; } }

		public PositionResultItem() : base() { }

		public override string Name { get { return ""; } }
		public override string Unit { get { return ""; } }

		public override string ToString() => _position.HasValue ? _position.Value.ToString("F1", CultureInfo.InvariantCulture) : "---";

		public void SetNewValue(float? position)
		{
			// Nullable equality treats two nulls as equal, so clearing an already-empty result
			// raises no change.
			if (_position == position)
			{
				return;
			}
			_position = position;
			OnParameterChanged();
		}
	}
}
