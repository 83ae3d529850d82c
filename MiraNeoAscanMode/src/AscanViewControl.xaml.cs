using System.Windows.Controls;

namespace MiraNeoAscanMode
{
    /// <summary>
    /// Interaction logic for AscanViewControl.xaml
    /// </summary>
    public partial class AscanViewControl : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML.
        /// </summary>
        public AscanViewControl()
        {
            InitializeComponent();
        }
    }
}
