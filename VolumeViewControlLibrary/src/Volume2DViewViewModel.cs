namespace VolumeViewControlLibrary
{
    using DataViewControlLayering;

    using DataViewControlsDrawingLayers;

    using Rules;

    using VisualisationControlBase;

    using WPFShared;

    /// <summary>
    /// View model for 2D volume views.
    /// </summary>
    public class Volume2DViewViewModel : VisualisationControlBaseVM, IImageViewControl, IInsideRulesViewModel, ICrossCursorViewModel, IMouseCatchingViewModel
    {
        /// <summary>
        /// view renderer ModelView
        /// </summary>
        public ViewModelBase ImageViewModel { get; set; }

        /// <summary>
        /// view renderer ModelView
        /// </summary>
        public ViewModelBase InsideRulesViewModel { get; set; }

        /// <summary>
        /// view renderer ModelView
        /// </summary>
        public ViewModelBase CrossCursorViewModel { get; set; }

        /// <summary>
        /// mouse catching ModelView
        /// </summary>
        public ViewModelBase MouseCatchingViewModel { get; set; }
    }
}
