using System.Windows.Controls;

namespace MiraNeoGuiBasic
{
    /// <summary>
    /// Interaction logic for DataListControl.xaml
    /// </summary>
    public partial class DataListControl : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML markup; it holds no logic.
        /// </summary>
        public DataListControl()
        {
            InitializeComponent();
        }
    }
}
