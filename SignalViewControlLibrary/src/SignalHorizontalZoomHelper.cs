/*
 * Sets a horizontal zoom from a world X range or from a preset factor, moving the zoom window left
 * edge while keeping the initial viewport's top.
 */
using DataViewControlLayering;
using GraphicTypes;
using System.Windows;

namespace SignalViewControlLibrary
{
	public class SignalHorizontalZoomHelper : ZoomActiveXPassiveYHelper
	{
		protected float _initZoomFactorX = 1;
		public SignalHorizontalZoomHelper() { }

		public void ChangeZoom(double left, double right)
		{
			double w = right - left;
			// E.g. an initial width of 1000 and a range from 200 to 450 give w 250 and factor 4.
			_currentZoomFactorX = (float)(_initViewport.Width / w);
			Point newTopLeft = new Point(left, _initViewport.Top);
			SetNewWindowBounds(new Viewport(newTopLeft, CurrentZoomWindowSize));
		}

		public float InitZoomFactorX
		{
			set { _initZoomFactorX = value; }
		}
		public void SetInitZoom()
		{
			// Uses 1 unless InitZoomFactorX was set first.
			_currentZoomFactorX = _initZoomFactorX;
			Point newTopLeft = new Point(_initViewport.Left, _initViewport.Top);
			SetNewWindowBounds(new Viewport(newTopLeft, CurrentZoomWindowSize));
		}
	}
}
