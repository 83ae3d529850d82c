/*
 * Maps world coordinates onto integer sample indices of a data grid, using ratios derived from the
 * initial viewport and the data size. Refresh must run after either input changes, because the
 * conversions read the cached RatioX and RatioY rather than recomputing them.
 */
using System;
using System.Windows;

namespace DataViewControlLayering
{
	public class WorldSampleConvertor : ISampleCoordinateConvertor
	{
		public Viewport InitViewport { private get; set; }
		public Size DataSize{ private get; set; }

		#region Ratios
		private double RatioX { get; set; }
		private double RatioY { get; set; }

		public void Refresh()
		{
			// When both extents are zero, the previous ratios are kept.
			if (InitViewport.Width == 0 && InitViewport.Height == 0 || DataSize == null)
				return;

			// The viewport span maps to the last index, not to the count: a data width of 101 over
			// a viewport width of 50 gives RatioX 2, so world Left+50 lands on sample 100. A zero
			// extent gives a ratio of 0, which collapses that axis to index 0.
			RatioX = InitViewport.Width == 0 ? 0 : (DataSize.Width - 1) / InitViewport.Width;
			RatioY = InitViewport.Height == 0 ? 0 : (DataSize.Height - 1) / InitViewport.Height;
		}
		#endregion Ratios

		#region Viewport convertion
		public Rect ConvertWindowParametersToSamples(Viewport borders)
		{
			return ConvertRectWorld2Samples(borders.Left, borders.Width, borders.Top, borders.Height);
		}

		public Rect ConvertWindowParametersToSamples_Transposed(Viewport borders)
		{
			var smp_coords = ConvertRectWorld2Samples(borders.Left, borders.Width, borders.Top, borders.Height);
			// Swaps X with Y and width with height, for data stored transposed.
			return new Rect(smp_coords.Top, smp_coords.Left, smp_coords.Height, smp_coords.Width);
		}
		#endregion

		#region Point Convertion: World->Samples, Samples->World
		public Point ConvertPositionWorld2Samples(Point pos_w)
		{
			// The int cast truncates toward zero, so an offset between -1 and 0 samples maps to
			// index 0 rather than -1.
			int X = (int)((pos_w.X - InitViewport.Left) * RatioX);
			int Y = (int)((pos_w.Y - InitViewport.Top) * RatioY);
			return new Point(X, Y);
		}

		public Point ConvertPositionSamples2World(Point pos_smp)
		{
			double x = InitViewport.Left + pos_smp.X / RatioX;
			double y = InitViewport.Top + pos_smp.Y / RatioY;
			return new Point(x, y);
		}
		#endregion

		#region Size Convertion: World->Samples, Samples->World
		#region Rects
		public Rect ConvertRectWorld2Samples(Rect rect)
		{
			return ConvertRectWorld2Samples(rect.Left, rect.Width, rect.Top, rect.Height);
		}

		public Rect ConvertRectWorld2Samples(double left, double width, double top, double height)
		{
			int dLeft = (int)((left - InitViewport.Left) * RatioX);
			// One is added so the span covers both end samples: width 10 at RatioX 2 spans 21
			// samples. Math.Abs keeps sizes non-negative for reversed spans.
			int dWidth = (int)((width) * RatioX) + 1;

			int dTop = (int)((top - InitViewport.Top) * RatioY);
			int dHeight = (int)(height * RatioY) + 1;
			return new Rect(dLeft, dTop, Math.Abs(dWidth), Math.Abs(dHeight));
		}
		#endregion

		public Size ConvertSizeWorld2Samples(Size size_w)
		{
			int dWidth = (int)(size_w.Width * RatioX) + 1;
			int dHeight = (int)(size_w.Height * RatioY) + 1;
			return new Size(dWidth, dHeight);
		}
		#endregion
	}
}
