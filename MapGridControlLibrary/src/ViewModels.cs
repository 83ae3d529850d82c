/*
 * Declares four interfaces, each with one settable sub-view-model property. MapGridViewModel
 * implements all four, and the limit layer looks for ILimitViewModel.
 */
using WPFShared;

namespace MapGridControlLibrary
{
    public interface IMapPositionsViewModel { ViewModelBase DataPositionsVM { get; set; } }
    public interface ILimitViewModel { ViewModelBase LimitViewModel { get; set; } }
	public interface IMapLineCursorViewModel { ViewModelBase LineCursorViewModel { get; set; } }
	public interface IMapAreaCursorViewModel { ViewModelBase AreaCursorViewModel { get; set; } }
}
