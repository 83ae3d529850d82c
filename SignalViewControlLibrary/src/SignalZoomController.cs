/*
 * Adds horizontal zoom calls to ZoomController by forwarding them to the
 * SignalHorizontalZoomHelper it was built with; only a viewport's left and right edges are used.
 */
using DataViewControlLayering;
using DataViewControlLayering.Zoom;

namespace SignalViewControlLibrary
{
	public class SignalZoomController : ZoomController
	{
		protected SignalHorizontalZoomHelper _helper;

		public SignalZoomController(SignalHorizontalZoomHelper helper) : base(helper)
		{
			_helper = helper;
		}

		public void ChangeZoom(Viewport vp)
		{
			_helper.ChangeZoom(vp.Left, vp.Right);
		}
		public float InitZoomFactorX
		{
			set { _helper.InitZoomFactorX = value; }
		}
		public void SetInitZoom()
		{
			_helper.SetInitZoom();
		}
	}
}
