using System.Windows;

namespace MiraNeoDiagnostics
{
    public partial class MiraNeoDiagWindow : Window
    {
        /// <summary>
        /// DiagnosticsController sets the data context before the window is shown.
        /// </summary>
        public MiraNeoDiagWindow()
        {
            InitializeComponent();
        }
    }
}
