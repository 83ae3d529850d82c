/*
 * Plain holder of zoom bounds on both axes, built from a corner plus a size or set field by field.
 * LengthX and LengthY are absolute differences narrowed to float, so they lose precision for large
 * coordinates.
 */
using System;
using System.Windows;

namespace DataViewControlLayering
{
	public class ZoomArgs
	{
		public double xMax;
		public double xMin;
		public double yMax;
		public double yMin;

		public ZoomArgs() { }

		public ZoomArgs(Point p, Size size)
		{
			xMin = p.X;
			yMin = p.Y;
			xMax = p.X + size.Width;
			yMax = p.Y + size.Height;
		}

		public Point Origin => new Point(xMin, yMin);
		public Point CenterPoint => new Point(xMin + LengthX / 2, yMin + LengthY / 2);

		public Size Size => new Size(LengthX, LengthY);
		public float LengthX => (float)Math.Abs(xMax - xMin);
		public float LengthY => (float)Math.Abs(yMax - yMin);
		public Rect Bounds => new Rect(new Point(xMin, yMin), new Point(xMax, yMax));
	}
}
