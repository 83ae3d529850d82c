/*
 * Code-behind for a WPF user control; its constructor only loads the XAML layout.
 */
using System.Windows.Controls;

namespace MiraNeoDesktop
{
    public partial class Pair16x4SensorSelectionControl : UserControl
    {
        public Pair16x4SensorSelectionControl()
        {
            InitializeComponent();
        }
    }
}
