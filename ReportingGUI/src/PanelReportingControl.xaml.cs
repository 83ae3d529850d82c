/*
 * Code-behind for the reporting panel control; it only loads the XAML-defined layout.
 */
namespace ReportingGUI
{
    using System.Windows;
    using System.Windows.Controls;

    public partial class PanelReportingControl : UserControl
    {
        public PanelReportingControl()
        {
            InitializeComponent();
        }
    }
}
