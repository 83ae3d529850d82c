namespace VolumeViewControlLibrary
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for Volume2DWrappedViewControl.xaml
    /// </summary>
    public partial class Volume2DWrappedViewControl : UserControl
    {
        /// <summary>
        /// Simple initialization constructor.
        /// </summary>
        public Volume2DWrappedViewControl()
        {
            // Loads the markup from Volume2DWrappedViewControl.xaml, which declares no child
            // elements.
            this.InitializeComponent();
        }
    }
}
