using System.Windows;

namespace LicensingGUI
{
    /// <summary>
    /// Activation window; its DataContext is a <see cref="LicenseActivationViewModel"/>.
    /// </summary>
    public partial class LicensingWindow : Window
    {
        public LicensingWindow()
        {
            InitializeComponent();
        }
    }
}
