/*
 * View-model data bound by the view area: two size commands, a background brush, and the child
 * view models for mouse input and the shown image.
 */
using WPFShared;
using System.Windows.Media;
using VisualControlElements;
using System.Windows.Input;

namespace SimpleInteractableView
{
    public class ViewAreaViewModel : ViewModelBase
    {
        public ICommand SizeChangedCommand { get; set; }
        public ICommand SetSizeOnLoadedCommand { get; set; }

        public Brush BackgroundColor { get; set; }
        public MouseEventCatcherWrapperViewModel MouseVM { get; set; }
        public BitmapImageViewVM ImageVM { get; set; }
    }
}
