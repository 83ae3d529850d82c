using System.Windows.Controls;

namespace MiraNeoGuiBasic
{
    /// <summary>
    /// Interaction logic for BatteryControl.xaml
    /// </summary>
    public partial class BatteryControl : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML markup; it holds no logic.
        /// </summary>
        public BatteryControl()
        {
            InitializeComponent();
        }
    }
}
