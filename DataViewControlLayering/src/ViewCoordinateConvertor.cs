/*
 * Holds the current viewport and bitmap size and passes both to the static WorldToPixelConvertor
 * for each world-pixel conversion. Its properties can only be written from outside;
 * ViewDescriptor's internal event handlers push new values in, so conversions reflect a change
 * only after those handlers have run.
 */
using System.Windows;

namespace DataViewControlLayering
{
	public class ViewCoordinateConvertor : IViewCoordinateConvertor
	{
		public Viewport InitViewport { private get; set; }
		public Viewport CurrentViewport { private get; set; }
		public Size BitmapSize { private get; set; }

		public Point ConvertDistancePixel2World(Point p)
		{
			return WorldToPixelConvertor.ConvertDistancePixel2World(CurrentViewport, BitmapSize, p);
		}

		public Point ConvertDistanceWorld2Pixel(Point p)
		{
			return WorldToPixelConvertor.ConvertDistanceWorld2Pixel(CurrentViewport, BitmapSize, p);
		}

		public Point ConvertPositionPixel2World(Point p)
		{
			return WorldToPixelConvertor.ConvertPositionPixel2World(CurrentViewport, BitmapSize, p);
		}

		public Point ConvertPositionWorld2Pixel(Point p)
		{
			return WorldToPixelConvertor.ConvertPositionWorld2Pixel(CurrentViewport, BitmapSize, p);
		}

		public Rect ConvertRectWorld2Pixel(Rect r)
		{
			return WorldToPixelConvertor.ConvertRectWorld2Pixel(CurrentViewport, BitmapSize, r);
		}
	}
}
