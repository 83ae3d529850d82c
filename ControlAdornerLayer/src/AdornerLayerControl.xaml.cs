using System.Windows.Controls;

namespace ControlAdornerLayer
{
    /// <summary>
    /// View of <see cref="AdornerLayerViewModel"/>: a shade over the window that takes the outside
    /// clicks, with the popup's view model shown on it.
    /// </summary>
    public partial class AdornerLayerControl : UserControl
    {
        public AdornerLayerControl()
        {
            InitializeComponent();
        }
    }
}
