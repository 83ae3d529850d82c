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
            // Once loaded, the grid is handed to the program as the control that screenshots render.
            Loaded += (sender, e) => (DataContext as MainViewModel)?.LoadedCommand?.Execute(ControlToRender);
         }
    }
}
