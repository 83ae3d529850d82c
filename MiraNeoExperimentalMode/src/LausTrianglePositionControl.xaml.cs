/*
 * WPF user control code-behind that only loads its XAML layout through InitializeComponent and
 * adds no logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace MiraNeoExperimentalMode
{
    /// <summary>
    /// Логика взаимодействия для LausTrianglePositionControl.xaml
    /// </summary>
    public partial class LausTrianglePositionControl : UserControl
    {
        public LausTrianglePositionControl()
        {
            InitializeComponent();
        }
    }
}
