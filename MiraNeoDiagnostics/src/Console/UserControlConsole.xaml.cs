/*
 * Code-behind for the console user control; it only loads the XAML.
 */
using System.Windows.Controls;

namespace MiraNeoDiagnostics.Console
{
    public partial class UserControlConsole : UserControl
    {
        public UserControlConsole()
        {
            InitializeComponent();
        } 
    }
}
