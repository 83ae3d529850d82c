/*
 * Mutable rectangle in world coordinates, stored as four edges and built from a corner plus a
 * size. Width and Height are signed differences, so edges given in reversed order produce negative
 * extents.
 */
using System.Windows;

namespace DataViewControlLayering
{
	public struct Viewport
	{
		private double _Top;
		private double _Bottom;
		private double _Left;
		private double _Right;

		public Viewport(Point p, System.Windows.Size size)
		{
			_Left = p.X;
			_Top = p.Y;
			_Right = p.X + size.Width;
			_Bottom = p.Y + size.Height;
		}

		public Viewport(Point p, GraphicTypes.SizeS size)
		{
			_Left = p.X;
			_Top = p.Y;
			_Right = p.X + size.Width;
			_Bottom = p.Y + size.Height;
		}

		public Point TopLeft
		{
			get { return new Point(_Left, _Top); }
			// Setting one corner leaves the opposite edges unchanged, so Width and Height change
			// with it.
			set
			{
				_Top = value.Y;
				_Left = value.X;
			}
		}
		public Point BottomRight
		{
			get { return new Point(_Right, _Bottom); }
			set
			{
				_Bottom = value.Y;
				_Right = value.X;
			}
		}

		public double Left { get => _Left; }
		public double Top { get => _Top; }
		public double Right { get => _Right; }
		public double Bottom { get => _Bottom; }

		public double Width { get => _Right - _Left; }
		public double Height { get => _Bottom - _Top; }

		public GraphicTypes.SizeS Size { get => new GraphicTypes.SizeS(Width, Height); }

		public double CenterX => _Left + Width / 2;
		public double CenterY => _Top + Height / 2;

		public Point CenterPoint => new Point(CenterX, CenterY);

		public bool Contains(Point p)
		{
			// Either edge order is accepted: with Left 10 and Right 0, a point at x 5 passes the
			// second branch. Edges are inclusive, and a span of zero width fails both branches, so
			// it contains no point.
			var xCheck = _Left < _Right && _Left <= p.X && p.X <= _Right || _Left > _Right && _Left >= p.X && p.X >= _Right;
			var yCheck = _Top < _Bottom && _Top <= p.Y && p.Y <= _Bottom || _Top > _Bottom && _Top >= p.Y && p.Y >= _Bottom;
			return xCheck && yCheck;
		}

		public override string ToString()
		{
			return $"({_Left}:{_Right}, {_Top}:{_Bottom})";
		}
	}
}
