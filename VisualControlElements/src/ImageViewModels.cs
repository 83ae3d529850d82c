using System.Windows;
using System.Windows.Media;
using WPFShared;

namespace VisualControlElements
{
    /// <summary>
    /// An image a view shows stretched over its area.
    /// </summary>
    public class ImageViewVM : ViewModelBase
    {
        private ImageSource _ImageSource;
        public ImageSource ImageSource { get { return _ImageSource; } set { Set(ref _ImageSource, value); } }
    }

    /// <summary>
    /// A rendered bitmap, made at the size of the view.
    /// </summary>
    public class BitmapImageViewVM : ImageViewVM
    {
    }

    /// <summary>
    /// A fixed image of which the view shows the part ViewRect (in image pixels).
    /// </summary>
    public class ClippedImageViewVM : ImageViewVM
    {
        private Int32Rect _ViewRect;
        public Int32Rect ViewRect { get { return _ViewRect; } set { Set(ref _ViewRect, value); } }
    }
}
