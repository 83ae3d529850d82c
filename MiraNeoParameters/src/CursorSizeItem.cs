/*
 * Stores a cursor size, starting at 100, and calls OnParameterChanged only when a different value
 * is set.
 */
namespace MiraNeoParameters
{
	public class CursorSizeItem : ParameterBaseItem
	{
		protected float _size = 100;
		public float Size { get { return _size; } }

		public CursorSizeItem() : base() { }

		public void SetNewValue(float size)
		{
			if (_size == size)
			{
				return;
			}
			_size = size;
			OnParameterChanged();
		}
	}
}
