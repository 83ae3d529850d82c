/*
 * Declares one settable ViewModelBase slot named TgcRuleViewModel for implementers.
 */
using WPFShared;

namespace SignalViewControlLibrary
{
	public interface ITgcRuleViewModel
	{
		ViewModelBase TgcRuleViewModel { get; set; }
	}
}
