using System.Windows;
using System.Windows.Controls;

namespace MiraNeoGuiBasic
{
    /// <summary>
    /// Interaction logic for PanelDataControl.xaml
    /// </summary>
    public partial class PanelDataControl : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML markup; it holds no logic.
        /// </summary>
        public PanelDataControl()
        {
            InitializeComponent();
        }
    }
}
