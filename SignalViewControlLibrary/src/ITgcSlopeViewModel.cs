/*
 * Declares one settable ViewModelBase slot named TgcSlopeViewModel for implementers.
 */
using WPFShared;

namespace SignalViewControlLibrary
{
	public interface ITgcSlopeViewModel
	{
		ViewModelBase TgcSlopeViewModel { get; set; }
	}
}
