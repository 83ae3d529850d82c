using System.Windows.Controls;

namespace MiraNeoAscanMode
{
    /// <summary>
    /// Interaction logic for MetrologyMenuControl.xaml
    /// </summary>
    public partial class MetrologyMenuControl : UserControl
    {
        /// <summary>
        /// Layout and bindings are defined in the matching XAML file.
        /// </summary>
        public MetrologyMenuControl()
        {
            InitializeComponent();
        }
    }
}
