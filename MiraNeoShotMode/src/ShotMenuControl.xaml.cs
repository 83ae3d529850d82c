using System.Windows.Controls;

namespace MiraNeoShotMode
{
    /// <summary>
    /// Interaction logic for ShotMenuControl.xaml
    /// </summary>
    public partial class ShotMenuControl : UserControl
    {
        /// <summary>
        /// Loads the XAML-defined layout of the side menu.
        /// </summary>
        public ShotMenuControl()
        {
            InitializeComponent();
        }
    }
}
