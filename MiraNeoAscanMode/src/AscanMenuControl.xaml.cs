using System.Windows.Controls;

namespace MiraNeoAscanMode
{
    /// <summary>
    /// Interaction logic for AscanMenuControl.xaml
    /// </summary>
    public partial class AscanMenuControl : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML.
        /// </summary>
        public AscanMenuControl()
        {
            InitializeComponent();
        }
    }
}
