/*
 * Declares one settable ViewModelBase slot named Gates1ViewModel for implementers.
 */
using WPFShared;

namespace SignalViewControlLibrary
{
	public interface IGated1ViewControl
	{
		ViewModelBase Gates1ViewModel { get; set; }
	}
}
