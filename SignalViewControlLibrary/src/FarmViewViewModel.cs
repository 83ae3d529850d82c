/*
 * Holds one child view model per layer interface it implements (image, zoom area, cross cursor and
 * mouse catching), each a settable ViewModelBase property.
 */
using DataViewControlsDrawingLayers;
using DataViewControlLayering;
using GraphicTypes;
using VisualControlElements;
using VisualisationControlBase;
using WPFShared;

namespace SignalViewControlLibrary
{
    public class FarmViewViewModel : VisualisationControlBaseVM,
        IImageViewControl,
        IZoomAreaViewModel,
        ICrossCursorViewModel,
        IMouseCatchingViewModel
    {
        public ViewModelBase ImageViewModel { get; set; }
        public ViewModelBase ZoomAreaViewModel { get; set; }

        public ViewModelBase CrossCursorViewModel { get; set; }
        public ViewModelBase MouseCatchingViewModel { get; set; }
    }
}
