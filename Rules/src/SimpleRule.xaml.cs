using System.Windows;
using System.Windows.Controls;

namespace Rules
{
    /// <summary>
    /// Interaction logic for SimpleRule.xaml
    /// </summary>
    public partial class SimpleRule : UserControl
    {
        /// <summary>
        /// Empty host control for a ruler; all content comes from binding.
        /// </summary>
        public SimpleRule()
        {
            InitializeComponent();
        }
    }
}
