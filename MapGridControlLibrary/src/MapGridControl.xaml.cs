using System.Windows.Controls;

namespace MapGridControlLibrary
{
    /// <summary>
    /// Interaction logic for MapGridControl.xaml
    /// </summary>
    public partial class MapGridControl : UserControl
    {
        /// <summary>
        /// Builds the visual tree declared in the XAML.
        /// </summary>
        public MapGridControl()
        {
            InitializeComponent();
        }
    }
}
