/*
 * Gathers the drawing layers' sub-view-models in one view model. The grid, limit and rules layers
 * cast this object to the interface they need in InitViewModel and store their own view model in
 * the matching property. The other properties serve the remaining interfaces.
 */
using WPFShared;
using VisualisationControlBase;
using DataViewControlsDrawingLayers;
using Rules;
using DataViewControlLayering;

namespace MapGridControlLibrary
{
    // here we join all the viewmodels together
    public class MapGridViewModel : VisualisationControlBaseVM,
        IGridViewModel, IMapAreaCursorViewModel, IMapLineCursorViewModel, IInsideRulesViewModel,
        ILimitViewModel, IMapPositionsViewModel, IMouseCatchingViewModel
    {
        public ViewModelBase GridViewModel { get; set; }
        public ViewModelBase AreaCursorViewModel { get; set; }
        public ViewModelBase LineCursorViewModel { get; set; }
        public ViewModelBase InsideRulesViewModel { get; set; }
        public ViewModelBase LimitViewModel { get; set; }
        public ViewModelBase DataPositionsVM { get; set; }
        public ViewModelBase MouseCatchingViewModel { get; set; }
    }
}
