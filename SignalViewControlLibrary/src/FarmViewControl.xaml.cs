using System.Windows.Controls;

namespace SignalViewControlLibrary
{
    /// <summary>
    /// Interaction logic for FarmViewControl.xaml
    /// </summary>
    public partial class FarmViewControl : UserControl
    {
        /// <summary>
        /// Empty control; the view is built from the layers the controller supplies.
        /// </summary>
        public FarmViewControl()
        {
            InitializeComponent();
        }
    }
}
