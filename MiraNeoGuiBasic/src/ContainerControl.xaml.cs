using System.Windows.Controls;

namespace MiraNeoGuiBasic
{
    /// <summary>
    /// Interaction logic for ContainerControl.xaml
    /// </summary>
    public partial class ContainerControl : UserControl
    {
        public ContainerControl()
        {
            InitializeComponent();
        }
    }


}
