/*
 * Code-behind for a WPF user control; the constructor only loads its XAML.
 */
using System.Windows.Controls;

namespace MiraNeoDesktop
{
    public partial class ModeTabsControl : UserControl
    {
        public ModeTabsControl()
        {
            InitializeComponent();
        }
    }
}
