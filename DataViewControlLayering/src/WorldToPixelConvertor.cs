/*
 * Static linear mappings between a world viewport and a bitmap measured in pixels. Position
 * conversions add or subtract the viewport's Left and Top, while distance and size conversions
 * only scale. The world-to-pixel position and distance methods return (0,0) when the viewport's
 * width or height is zero, NaN or infinite.
 */
using System;
using System.Windows;

namespace DataViewControlLayering
{
	public class WorldToPixelConvertor
	{
		public static Point ConvertPositionPixel2World(Viewport bounds, Size window_pix, Point p_px)
		{
			var x = (p_px.X * bounds.Width / window_pix.Width) + bounds.Left;
			var y = (p_px.Y * bounds.Height / window_pix.Height) + bounds.Top;
			return new Point(x, y);
		}

		private static bool CheckBoundsValid(Viewport bounds)
		{
			return bounds.Width != 0 && bounds.Height != 0 && !double.IsNaN(bounds.Width) && !double.IsInfinity(bounds.Width) && !double.IsNaN(bounds.Height) && !double.IsInfinity(bounds.Height);
		}

		public static Point ConvertPositionWorld2Pixel(Viewport bounds, Size window_pix, Point p_w)
		{
			if (!CheckBoundsValid(bounds)) return new Point();
			// Example: with Left 100, width 200 and a bitmap 400 wide, world x 150 becomes
			// (150-100)*400/200 = 100 pixels.
			var x = ((p_w.X - bounds.Left) * window_pix.Width) / bounds.Width;
			var y = ((p_w.Y - bounds.Top) * window_pix.Height) / bounds.Height;
			return new Point(x, y);
		}

		public static Point ConvertDistancePixel2World(Viewport bounds, Size window_pix, Point s_px)
		{
			var w = (s_px.X * bounds.Width) / window_pix.Width;
			var h = (s_px.Y * bounds.Height) / window_pix.Height;
			return new Point(w, h);
		}

		public static Point ConvertDistanceWorld2Pixel(Viewport bounds, Size window_pix, Point s_w)
		{
			if (!CheckBoundsValid(bounds)) return new Point();
			var w = (s_w.X * window_pix.Width) / bounds.Width;
			var h = (s_w.Y * window_pix.Height) / bounds.Height;
			return new Point(w, h);
		}

		public static Size ConvertSizeWorld2Pixel(Viewport bounds, Size window_pix, Size s_w)
		{
			var w = (s_w.Width * window_pix.Width) / bounds.Width;
			var h = (s_w.Height * window_pix.Height) / bounds.Height;
			// Abs drops the sign that a reversed viewport would give.
			return new Size(Math.Abs(w), Math.Abs(h));
		}

		public static Rect ConvertRectWorld2Pixel(Viewport bounds, Size window_pix, Rect r_w)
		{
			var p = ConvertPositionWorld2Pixel(bounds, window_pix, r_w.TopLeft);
			var p2 = ConvertPositionWorld2Pixel(bounds, window_pix, r_w.BottomRight);
			// The Rect is built from two converted corners, and Rect(Point, Point) orders them, so
			// a reversed viewport still gives a positive size.
			return new Rect(p, p2);
		}

	}
}
