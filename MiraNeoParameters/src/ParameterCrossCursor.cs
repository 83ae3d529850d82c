/*
 * Three cursor parameters, named X, Y and Z, share one float position in millimetres shown with
 * one decimal. Each calls OnParameterChanged only when a different value is set.
 */
using System.Globalization;
using static GuiTranslation.Languages.GuiResource;

namespace MiraNeoParameters
{
	public abstract class CrossCursorItem : ParameterNamedItem
	{
		protected float _position = 0;
		public float Position { get { return _position; } }
		public CrossCursorItem() : base() { }

		/// <summary>
		/// The unit is the translated "mm" string from GuiResource.
		/// </summary>
		public override string Unit { get { return mm; } }

		public override string ToString() => _position.ToString("F1", CultureInfo.InvariantCulture);

		public void SetNewValue(float position)
		{
			// An exact float comparison, so only a bit-identical value is treated as unchanged.
			if (_position == position)
			{
				return;
			}
			_position = position;
			OnParameterChanged();
		}
	}

	public class XCrossCursorItem : CrossCursorItem
	{
		public override string Name { get { return "X"; } }
	}

	public class YCrossCursorItem : CrossCursorItem
	{
		public override string Name { get { return "Y"; } }
	}

	public class ZCrossCursorItem : CrossCursorItem
	{
		public override string Name { get { return "Z"; } }
	}
}
