using System.Windows.Controls;

namespace MiraNeoDiagnostics.PerformanceEstimation
{
    public partial class PerformanceEstimationControl : UserControl
    {
        /// <summary>
        /// The code-behind only loads the XAML.
        /// </summary>
        public PerformanceEstimationControl()
        {
            InitializeComponent();
        }
    }
}
