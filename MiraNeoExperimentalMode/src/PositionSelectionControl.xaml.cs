/*
 * Code-behind that only loads the layout declared in the matching XAML through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace MiraNeoExperimentalMode
{
    /// <summary>
    /// Interaction logic for PositionSelectionControl.xaml
    /// </summary>
    public partial class PositionSelectionControl : UserControl
    {
        public PositionSelectionControl()
        {
            InitializeComponent();
        }
    }
}
