/*
 * Declares the ZoomAreaViewModel slot that SignalZoomAreaLayer.InitViewModel fills with its
 * frames.
 */
using WPFShared;

namespace SignalViewControlLibrary
{
	public interface IZoomAreaViewModel
	{
		ViewModelBase ZoomAreaViewModel { get; set; }
	}
}
