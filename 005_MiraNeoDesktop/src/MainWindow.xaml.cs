using System.Windows;
using System.Windows.Controls;

namespace MiraNeoDesktop
{
    /// <summary>
    /// Логика взаимодействия для MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
           
            // Loads the XAML, which defines only the empty ControlToRender grid.
            InitializeComponent();
         }
    }
}
