/*
 * Declares one settable ViewModelBase slot named Gates2ViewModel for implementers.
 */
using WPFShared;

namespace SignalViewControlLibrary
{
	public interface IGated2ViewControl
	{
		ViewModelBase Gates2ViewModel { get; set; }
	}
}
